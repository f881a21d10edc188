/*
 * Owns two pool groups taken from PoolManager, one for FxAnim effects and one for FxParticle
 * effects, and hands instances of either out and back. Init registers the standard pools through
 * the Create methods, which only mark work as pending. Load then loads both groups, and Unload
 * clears and destroys them. When pooling for a kind is disabled, the Get methods load the prefab
 * from Resources and instantiate a fresh copy, and the SetIn methods destroy the object instead of
 * releasing it. The static helpers choose faction-specific particles and play them through
 * GameController.MGRFx.
 */
using System.Collections.Generic;
using UnityEngine;
using FrimaEngine;

namespace toa
{
	public class FxManager
	{
		// position off-set for fx
		public readonly Vector3 BACK_POSITION = new Vector3(0f, 0f, -0.5f);
		public readonly Vector3 FRONT_POSITION = new Vector3(0f, 0.25f, -0.7f);
		public readonly Vector3 SCALE_BIG = Vector3.one;
		public readonly Vector3 SCALE_MEDIUM = new Vector3(0.6f, 0.6f, 1f);
		public readonly Vector3 SCALE_SMALL = new Vector3(0.4f, 0.4f, 1f);

		/// <summary>
		/// Maps each registered animation effect to its pool size. A present key is what lets
		/// GetFromFxAnimPool serve that effect while pooling is on.
		/// </summary>
		private Dictionary<EFxAnim, int> mFxAnimFinder;
		private PoolGroup mFxAnimPoolGroup;
		private IPoolOption mFxAnimPoolOption;

		/// <summary>
		/// Used as a set. Unlike the anim map, a key is added before the resource checks, so it is
		/// present even when no pool was added for it.
		/// </summary>
		private Dictionary<EFxParticle, bool> mFxParticleFinder;
		private PoolGroup mFxParticlePoolGroup;
		private IPoolOption mFxParticlePoolOption;
		/// <summary>
		/// Set by either Create method when a pool is added, and cleared by Load.
		/// </summary>
		private bool mIsNeedLoad;

		public FxManager(bool aIsFxAnimEnabled = true, bool aIsFxParticleEnabled = true)
		{
			IsFxAnimEnabled = aIsFxAnimEnabled;
			IsFxParticleEnabled = aIsFxParticleEnabled;

			mFxAnimPoolGroup = MonoSingleton <PoolManager>.Instance.GetPoolGroup("FxAnim");
			mFxParticlePoolGroup = MonoSingleton<PoolManager>.Instance.GetPoolGroup("FxParticle");

			// Each group gets one option object, reused for every pool added to it.
			mFxAnimPoolOption = new BufferedPoolOption(typeof (BufferedPool), false, 10, 10, new Vector3(-50000f, -50000f, -50000f));
			mFxParticlePoolOption = new BasicPoolOption(typeof (BasicPool), true, 10, new Vector3(-50000f, -50000f, -50000f));

			mFxAnimFinder = new Dictionary<EFxAnim, int>();
			mFxParticleFinder = new Dictionary<EFxParticle, bool>();
		}

		public bool IsFxAnimEnabled { get; private set; }
		public bool IsFxParticleEnabled { get; private set; }

		// SPAWN FX BASED ON FACTION AND POSITION
		public static void SpawnFX(EFaction aFaction, Vector3 aPosition, ESfx aSound = ESfx.SFX_Battle_CreatureSpawn)
		{
			EFxParticle lFxParticle = EFxParticle.None;
			switch (aFaction)
			{
				// Any other faction leaves None, and nothing plays.
				case EFaction.Selrofen: lFxParticle = EFxParticle.Spawn_Selrofen; break;
				case EFaction.Nature: lFxParticle = EFxParticle.Spawn_Nature; break;
				case EFaction.Undead: lFxParticle = EFxParticle.Spawn_Undead; break;
			}

			if (lFxParticle != EFxParticle.None)
				PlayParticleAt(lFxParticle, aSound, aPosition);
		}

		// EXPLOSION FX BASED ON ACTOR'S FACTION
		public static void ExplosionFX(EFaction aFaction, Vector3 aPosition)
		{
			EFxParticle lFxParticle = EFxParticle.None;
			switch (aFaction)
			{
				case EFaction.Selrofen: lFxParticle = EFxParticle.Explosion_Basic; break;
				case EFaction.Nature: lFxParticle = EFxParticle.Explosion_Poison; break;
				case EFaction.Undead: lFxParticle = EFxParticle.Explosion_Undead; break;
			}

			if (lFxParticle != EFxParticle.None)
				PlayParticleAt(lFxParticle, ESfx.SFX_None, aPosition);
		}

		// PLAY PARTICLE EFFECT
		public static void PlayParticleAt(EFxParticle aFX, Vector3 aPosition)
		{
			PlayParticleAt(aFX, ESfx.SFX_None, aPosition);
		}

		public static void PlayParticleAt(EFxParticle aFX, ESfx aSound, Vector3 aPosition)
		{
			// Returns null for an effect type that was never registered. The sound below still
			// plays in that case.
			FxParticle lEffect = GameController.MGRFx.GetFromFxParticlePool(aFX);
			if (lEffect)
			{
				lEffect.transform.position = aPosition;
				// Show and Start are called by hand because pooled instances are reused rather
				// than freshly created.
				lEffect.Show(true);
				lEffect.Start();
			}

			// PLAY SOUND IF NOT INSIDE FOG
			if (aSound != ESfx.SFX_None && 
				!MonoSingleton<Battleground>.Instance.IsInsideFog(aPosition))
				AudioManager.Instance.PlaySound(aSound.ToString(), 1f);
		}

		// FX POSITION OFF-SET
		public void FxOffsetBack(Transform aTransform)
		{
			// The offset is negated when the camera faces -z, so the shift stays the same relative
			// to the camera. Rotation is then reset to identity.
			if (Battleground.Instance.ActiveCamera.transform.forward.z > 0)
				aTransform.position += BACK_POSITION;
			else
				aTransform.position += -BACK_POSITION;
			aTransform.rotation = Quaternion.Euler(0f, 0f, 0f);
		}

		public void FxOffsetFront(Transform aTransform)
		{
			if (Battleground.Instance.ActiveCamera.transform.forward.z > 0)
				aTransform.position += FRONT_POSITION;
			else
				aTransform.position += -FRONT_POSITION;
			// Same camera-relative offset as FxOffsetBack, but with a 20-degree tilt about x.
			aTransform.rotation = Quaternion.Euler(20f, 0f, 0f);
		}

		// FX SCALE OFF-SET
		public void FxResizeFromSize(int aSize, Transform aTransform)
		{
			// The int is cast to EBodySize. Values outside SMALL, MEDIUM and BIG leave the scale
			// unchanged.
			switch ((EBodySize) aSize)
			{
				case EBodySize.SMALL: aTransform.localScale = SCALE_SMALL; break;
				case EBodySize.MEDIUM: aTransform.localScale = SCALE_MEDIUM; break;
				case EBodySize.BIG: aTransform.localScale = SCALE_BIG; break;
			}
		}

		#region FX Anim Pool

		public void CreateFxAnimPool(EFxAnim aFxAnim)
		{
			// Repeated requests are ignored. A missing resource or an existing pool returns before
			// the key is added, so GetFromFxAnimPool yields null for that effect while pooling is
			// on.
			if (mFxAnimFinder.ContainsKey(aFxAnim)) return;

			PoolData lPoolData = FxAnimMap.GetValue(aFxAnim);

			if (lPoolData.m_RData == null) return;
			if (mFxAnimPoolGroup.HasPool(lPoolData.m_RData)) return;

			mFxAnimFinder.Add(aFxAnim, lPoolData.m_PoolSize);
			mFxAnimPoolGroup.AddPool(lPoolData.m_RData, lPoolData.m_PoolSize, mFxAnimPoolOption);

			mIsNeedLoad = true;
		}

		public void EnableFxAnimPool(bool aEnable)
		{
			IsFxAnimEnabled = aEnable;
		}
		
		public FxAnim GetFromFxAnimPool(EFxAnim aFxAnim)
		{
			// FX ANIM POOLING ENABLED
			if (IsFxAnimEnabled)
			{
				// IS ALREADY EXIST
				if (mFxAnimFinder.ContainsKey(aFxAnim))
				{
					// Pooled instances are activated here before use.
					FxAnim lEffect = mFxAnimPoolGroup.GetInstance(FxAnimMap.GetValue(aFxAnim).m_RData).GetComponent<FxAnim>();
					lEffect.gameObject.SetActive(true);

					return lEffect;
				}
			}
			else
			{
				GameObject lResource = Resources.Load<GameObject>(FxAnimMap.GetValue(aFxAnim).m_RData.ResourcesName);
				if (lResource)
				{
					FxAnim lFxAnim = Object.Instantiate(lResource).GetComponent<FxAnim>();
					if(lFxAnim)
					{
						// Fresh copies are marked as not pooled through UseInPool(false).
						lFxAnim.UseInPool(false);
						return lFxAnim;
					}
				}
			}
			
			return null;
		}

		public void SetInFxAnimPool(GameObject aGO)
		{
			// Deactivated on both paths. If pooling was turned off after an instance was handed
			// out, returning it destroys it instead of releasing it.
			aGO.SetActive(false);

			if(IsFxAnimEnabled)
				mFxAnimPoolGroup.ReleaseInstance(aGO);
			else
				Object.Destroy(aGO);
		}

		#endregion

		#region Fx Particle Pool

		public void CreateFxParticlePool(EFxParticle aFxParticle)
		{
			if (mFxParticleFinder.ContainsKey(aFxParticle)) return;
			mFxParticleFinder.Add(aFxParticle, true);

			PoolData lPoolData = FxParticleMap.GetValue(aFxParticle);

			if (lPoolData.m_RData == null) return;
			if (mFxParticlePoolGroup.HasPool(lPoolData.m_RData)) return;

			mFxParticlePoolGroup.AddPool(lPoolData.m_RData, lPoolData.m_PoolSize, mFxParticlePoolOption);

			mIsNeedLoad = true;
		}

		public void EnableFxParticlePool(bool aEnable)
		{
			IsFxParticleEnabled = aEnable;
		}
		
		public FxParticle GetFromFxParticlePool(EFxParticle aFxParticle)
		{
			// FX PARTICLE POOLING ENABLED
			if (IsFxParticleEnabled)
			{
				// IS ALREADY EXIST
				if (mFxParticleFinder.ContainsKey(aFxParticle))
				{
					// Unlike the anim path, no activation is done here on the pooled path.
					FxParticle lEffect = mFxParticlePoolGroup.GetInstance(FxParticleMap.GetValue(aFxParticle).m_RData).GetComponent<FxParticle>();
					return lEffect;
				}
			}
			else
			{
				GameObject lResource = Resources.Load<GameObject>(FxParticleMap.GetValue(aFxParticle).m_RData.ResourcesName);
				if (lResource)
				{
					FxParticle lFxParticle = Object.Instantiate(lResource).GetComponent<FxParticle>();
					if (lFxParticle)
					{
						lFxParticle.gameObject.SetActive(true);
						return lFxParticle;
					}
				}
			}

			return null;
		}

		public void SetInFxParticlePool(GameObject aGO)
		{
			if(IsFxParticleEnabled)
				mFxParticlePoolGroup.ReleaseInstance(aGO);
			else
			{
				// Only the non-pooled path deactivates and destroys the object. Pooled objects go
				// straight back to the group.
				aGO.SetActive(false);
				Object.Destroy(aGO);
			}
		}

		#endregion


		public void Init()
		{
			CreateFxParticlePool (EFxParticle.Trail_Basic);
			CreateFxParticlePool (EFxParticle.Trail_Magic_Nature);
			CreateFxParticlePool (EFxParticle.Trail_Magic_Undead);
			CreateFxParticlePool (EFxParticle.Trail_Magic_Selrofen);
			CreateFxParticlePool (EFxParticle.Trail_Magic_Electric);

			CreateFxParticlePool (EFxParticle.Explosion_Basic);
			CreateFxParticlePool (EFxParticle.Explosion_Magic_Nature);
			CreateFxParticlePool (EFxParticle.Explosion_Magic_Undead);
			CreateFxParticlePool (EFxParticle.Explosion_Magic_Selrofen);
			CreateFxParticlePool (EFxParticle.Explosion_Goo);
			CreateFxParticlePool (EFxParticle.Explosion_Nature);
			CreateFxParticlePool (EFxParticle.Explosion_Poison);
			CreateFxParticlePool (EFxParticle.Sword_Selrofen_Infantry05);

			CreateFxAnimPool(EFxAnim.GroundImpact01);
			CreateFxAnimPool(EFxAnim.GroundImpact02);
			CreateFxAnimPool(EFxAnim.GroundImpact03);
			CreateFxAnimPool(EFxAnim.Stun);
			CreateFxAnimPool (EFxAnim.PoisonEffect);
			CreateFxAnimPool (EFxAnim.CardPlayed);
			CreateFxAnimPool (EFxAnim.CardFlipped);
			CreateFxAnimPool (EFxAnim.EnergyImpact);

			CreateFxAnimPool (EFxAnim.DamageBoost);
			CreateFxAnimPool (EFxAnim.DamageReduction);
			CreateFxAnimPool (EFxAnim.SpeedBoost);

			// The spell and faction pools below are registered only when there is no current
			// player.
			if(Player.CurrentPlayer == null)
			{
				// PoisonEffect was registered above, so the key check ignores this call.
				CreateFxAnimPool(EFxAnim.PoisonEffect);

				CreateFxAnimPool(EFxAnim.PoisonTop);
				CreateFxAnimPool(EFxAnim.PoisonFloor);

				CreateFxAnimPool(EFxAnim.TornadoTop);
				CreateFxAnimPool(EFxAnim.LightningBolt);

				CreateFxAnimPool(EFxAnim.HailStoneTop);
				CreateFxAnimPool(EFxAnim.HailStoneDown);
				CreateFxAnimPool(EFxAnim.HailStoneFloor);

				CreateFxAnimPool(EFxAnim.IceBlizzardTop);
				CreateFxAnimPool(EFxAnim.IceBlizzardFloor);

				CreateFxAnimPool(EFxAnim.Protect);

				CreateFxAnimPool(EFxAnim.StalagmiteTop);

				CreateFxAnimPool(EFxAnim.HasteTop);
				CreateFxAnimPool(EFxAnim.HasteFloor);

				CreateFxAnimPool(EFxAnim.CurseTop);

				CreateFxAnimPool(EFxAnim.FrostBlastTop);
				CreateFxAnimPool(EFxAnim.FrostBlastFloor);
				CreateFxAnimPool(EFxAnim.FrostBlastEffect);

				CreateFxAnimPool(EFxAnim.SoulCrushTop);
				CreateFxAnimPool(EFxAnim.SoulCrushFloor);
				CreateFxAnimPool(EFxAnim.SoulCrushEffect);

				CreateFxAnimPool(EFxAnim.CurseFloor);

				CreateFxParticlePool(EFxParticle.Spawn_Selrofen);
				CreateFxParticlePool(EFxParticle.Spawn_Nature);
				CreateFxParticlePool(EFxParticle.Spawn_Undead);

				CreateFxParticlePool(EFxParticle.Death_Selrofen);
				CreateFxParticlePool(EFxParticle.Death_Nature);
				CreateFxParticlePool(EFxParticle.Death_Undead);

				CreateFxParticlePool(EFxParticle.IceBlizzard);
				CreateFxParticlePool(EFxParticle.Curse);
				CreateFxParticlePool(EFxParticle.Tornado);

				CreateFxParticlePool(EFxParticle.Reinforcement);
				CreateFxParticlePool(EFxParticle.Haste);
				CreateFxParticlePool(EFxParticle.Explosion_Undead);
			}
		}

		public bool IsPoolLoaded()
		{
			// Reports only the animation group's state, not the particle group's.
			return mFxAnimPoolGroup.IsLoaded;
		}

		public void Load()
		{
			// Runs only after a Create call added a pool. Clearing the flag makes repeated calls
			// do nothing until another pool is added.
			if (mIsNeedLoad)
			{
				mFxAnimPoolGroup.Load(OnPoolReady);
				mFxParticlePoolGroup.Load(OnPoolReady);
				mIsNeedLoad = false;
			}
		}

		public void Unload()
		{
			// Both groups are cleared before PoolManager is asked to destroy them, and the destroy
			// step is skipped if the PoolManager singleton no longer exists.
			mFxAnimPoolGroup.Clear();
			mFxParticlePoolGroup.Clear();
			
			if (MonoSingleton<PoolManager>.IsInstantiated)
			{
				MonoSingleton<PoolManager>.Instance.DestroyPoolGroup(mFxAnimPoolGroup);
				MonoSingleton<PoolManager>.Instance.DestroyPoolGroup(mFxParticlePoolGroup);
			}
		}

		private void OnPoolReady(PoolGroup aPoolGroup)
		{
		}

		private bool IsNeedExpansion(EFxAnim aFxAnim)
		{
			// True when the registered pool size is 1 or less. An unregistered key throws
			// KeyNotFoundException.
			return mFxAnimFinder[aFxAnim] <= 1;
		}
	}
}
