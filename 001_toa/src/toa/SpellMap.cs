using System.Collections.Generic;
using FrimaEngine;

namespace toa
{
	/// <summary>
	/// What SpellMap gives for a spell: the name of its spell template, its prefab and the number
	/// of instances its pool starts with.
	/// </summary>
	public class SpellData
	{
		public string m_Name;
		public RData m_Spell;
		public int m_PoolSize;

		public SpellData(string aName, RData aSpell, int aPoolSize)
		{
			m_Name = aName;
			m_Spell = aSpell;
			m_PoolSize = aPoolSize;
		}
	}

	/// <summary>
	/// Spell of each ESpell; the ESpell names are the spell templates' names.
	/// Resources paths: every spell's prefab is "Prefabs/Spells/&lt;ESpell name&gt;" (for example
	/// "Prefabs/Spells/LightningBolt"); each pool starts with POOL_SIZE instances.
	/// </summary>
	public static class SpellMap
	{
		private const string PATH = "Prefabs/Spells/";
		private const int POOL_SIZE = 3;

		private static readonly Dictionary<ESpell, SpellData> sValues = new Dictionary<ESpell, SpellData>();

		public static SpellData GetValue(ESpell aSpell)
		{
			SpellData lData;
			if (!sValues.TryGetValue(aSpell, out lData))
			{
				string lName = aSpell.ToString();
				lData = new SpellData(lName, new RData(PATH + lName), POOL_SIZE);
				sValues.Add(aSpell, lData);
			}
			return lData;
		}
	}
}
