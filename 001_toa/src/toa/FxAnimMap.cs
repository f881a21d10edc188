using System.Collections.Generic;
using FrimaEngine;

namespace toa
{
	/// <summary>
	/// Pool of each animated effect (EFxAnim).
	/// Resources paths: every effect's prefab is "Prefabs/Fx/Anims/&lt;EFxAnim name&gt;" (for example
	/// "Prefabs/Fx/Anims/CardPlayed"); each pool starts with POOL_SIZE instances. None has no prefab
	/// (null m_RData), so no pool is made for it.
	/// </summary>
	public static class FxAnimMap
	{
		private const string PATH = "Prefabs/Fx/Anims/";
		private const int POOL_SIZE = 5;

		private static readonly Dictionary<EFxAnim, PoolData> sValues = new Dictionary<EFxAnim, PoolData>();

		public static PoolData GetValue(EFxAnim aFxAnim)
		{
			PoolData lData;
			if (!sValues.TryGetValue(aFxAnim, out lData))
			{
				lData = new PoolData();
				lData.m_RData = aFxAnim == EFxAnim.None ? null : new RData(PATH + aFxAnim.ToString());
				lData.m_PoolSize = POOL_SIZE;
				sValues.Add(aFxAnim, lData);
			}
			return lData;
		}
	}
}
