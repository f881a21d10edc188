/*
 * Owns spell instances: it maps spell names to ESpell entries, builds pools on demand, hands out
 * instances to play and takes them back. When enabled it uses a PoolGroup named "Spell"; when
 * disabled it instantiates prefabs from Resources and destroys them on release. Callers create
 * pools, call Load, and can check IsPoolLoaded before playing. Spells call Destroy on themselves
 * when finished, which removes them from the active list and returns them.
 */
using System.Collections.Generic;
using FrimaEngine;
using UnityEngine;

namespace toa
{
	public class SpellManager
	{
		private List<Spell> mActiveSpells = new List<Spell>();

		private Dictionary<string, ESpell> mIndexFinder = new Dictionary<string, ESpell>();

		private bool mIsNeedLoad;
		private bool mIsContainCreatedPool;
		private int mNbSpells;
		private PoolGroup mPoolGroup;
		private IPoolOption mPoolOption;

		public SpellManager(bool aIsEnabled = true)
		{
			IsEnabled = aIsEnabled;

			mPoolGroup = MonoSingleton<PoolManager>.Instance.GetPoolGroup("Spell");

			mPoolOption = new BasicPoolOption(typeof(BasicPool), true, 5, new Vector3(-50000, -50000, -50000));

			// The loop casts each index to ESpell, so it relies on the enum values running from 0
			// without gaps; when two entries share a name, the first keeps it.
			mNbSpells = System.Enum.GetNames(typeof(ESpell)).Length;

			for (var i = 0; i < mNbSpells; i++)
			{
				var lSpellName = SpellMap.GetValue((ESpell) i).m_Name;
				if (mIndexFinder.ContainsKey(lSpellName) == false)
				{
					mIndexFinder.Add(lSpellName, (ESpell) i);
				}
			}
		}

		public List<Spell> ActiveSpells { get { return mActiveSpells; }}

		public bool IsEnabled { get; private set; }

		public bool Contains(Spell aSpell)
		{
			return mActiveSpells.Contains(aSpell);
		}

		public void CreatePool(string aSpellName)
		{
			// Null, empty and unknown names and already pooled spells are ignored; a new pool
			// marks the group as needing Load.
			if (string.IsNullOrEmpty(aSpellName) == false)
			{
				if (mIndexFinder.ContainsKey(aSpellName))
				{
					var lSpellData = SpellMap.GetValue(mIndexFinder[aSpellName]);

					if (mPoolGroup.HasPool(lSpellData.m_Spell) == false)
					{
						mPoolGroup.AddPool(lSpellData.m_Spell, lSpellData.m_PoolSize, mPoolOption);
						mIsNeedLoad = true;

						mIsContainCreatedPool = true;
					}
				}
			}
		}

		public void CreateAllPools()
		{
			foreach (var lSpellName in mIndexFinder.Keys)
			{
				CreatePool(lSpellName);
			}
		}

		public void Destroy(Spell aSpell, bool aReplaceInPool = true)
		{
			// Only spells still active are released, so a second call for the same spell does
			// nothing.
			if (mActiveSpells.Contains(aSpell))
			{
				mActiveSpells.Remove(aSpell);
				SetInPool(aSpell.gameObject);
			}
		}

		public void DoPlaySpellAt(string aSpellId, Vector3 aLocation, int aCardLevel, int aPlayerSide)
		{
			var lTemplate = allalor.common.patterns.Singleton<com.garrarel.snowstorm.template.TemplateManager>.Instance.GetTemplate<com.garrarel.snowstorm.toa.module.card.component.data.SpellTemplate>(aSpellId);

			// GetFromPool returns null for an unknown name or an empty pool, and nothing is played
			// then.
			var lSpell = GetFromPool(lTemplate.Name);
			if (lSpell == null)
			{
				return;
			}
			mActiveSpells.Add(lSpell);

			// Position is set before Play because Initialize reads transform.position.
			lSpell.transform.position = aLocation;
			lSpell.Play(lTemplate, aCardLevel, aPlayerSide);
		}

		public void DoPlaySpellOn(string aSpellId, int aActorId, int aCardLevel, int aPlayerSide)
		{
			var lTemplate = allalor.common.patterns.Singleton<com.garrarel.snowstorm.template.TemplateManager>.Instance.GetTemplate<com.garrarel.snowstorm.toa.module.card.component.data.SpellTemplate>(aSpellId);

			var lActor = MonoSingleton<Battleground>.Instance.GetActorByID(aActorId);

			var lSpell = GetFromPool(lTemplate.Name);
			if (lSpell == null)
			{
				return;
			}
			mActiveSpells.Add(lSpell);
			// Parented to the target actor with zero offset, so the spell follows that actor.
			lSpell.transform.parent = lActor.transform;
			lSpell.transform.localPosition = Vector3.zero;
			lSpell.Play(lTemplate, aCardLevel, aPlayerSide, lActor);
		}

		public bool IsPoolLoaded()
		{
			// With no pool ever created there is nothing to wait for, so this reports true.
			return mIsContainCreatedPool ? mPoolGroup.IsLoaded : true;
		}

		public void Load()
		{
			if (mIsNeedLoad)
			{
				mPoolGroup.Load(OnPoolReady);
				// The flag is cleared right after the load starts, so pools created later need
				// another Load call.
				mIsNeedLoad = false;
			}
		}

		// Searching through the pool for the spell.
		private Spell GetFromPool(string aSpellName)
		{
			if (mIndexFinder.ContainsKey(aSpellName))
			{
				var lSpellData = SpellMap.GetValue(mIndexFinder[aSpellName]);

				if (IsEnabled)
				{
					if (mPoolGroup)
					{
						if (lSpellData.m_Spell != null)
						{
							var lGO = mPoolGroup.GetInstance(lSpellData.m_Spell);
							if (lGO)
							{
								var lSpell = lGO.GetComponent<Spell>();
								if (lSpell)
								{
									return lSpell;
								}
							}
						}
					}
				}
				else
				{
					// Disabled mode skips pooling entirely and builds a fresh instance from the
					// prefab's resource name.
					var lPrefab = Resources.Load<GameObject>(lSpellData.m_Spell.ResourcesName);
					if (lPrefab)
					{
						var lSpell = Object.Instantiate(lPrefab).GetComponent<Spell>();
						if (lSpell)
						{
							lSpell.gameObject.SetActive(true);
							return lSpell;
						}
					}
				}
			}

			return null;
		}

		private void OnPoolReady(PoolGroup aPoolGroup)
		{
		}

		private void SetInPool(GameObject aGO)
		{
			if (IsEnabled)
			{
				// Mirrors GetFromPool: pooled instances go back to the group, and unpooled ones
				// are destroyed.
				mPoolGroup.ReleaseInstance(aGO);
			}
			else
			{
				aGO.SetActive(false);
				Object.Destroy(aGO);
			}
		}

		public void Unload()
		{
			mPoolGroup.Clear();

			// The group is destroyed only if the PoolManager singleton still exists.
			if (MonoSingleton<PoolManager>.IsInstantiated)
			{
				MonoSingleton<PoolManager>.Instance.DestroyPoolGroup(mPoolGroup);
			}
		}
	}
}
