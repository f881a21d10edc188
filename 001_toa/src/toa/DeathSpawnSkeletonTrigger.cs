/*
 * When the owner dies by anything but a brutal kill, this plays its death sound and spawns
 * mNbCreature minions just behind its position. The minions come from a fixed actor template at
 * the owner's level, and an explosion and camera shake follow. Subclasses can override
 * OnSpawnCreature to spawn something else at each position.
 */
using UnityEngine;
using FrimaEngine;
using com.garrarel.snowstorm.toa.module.card.component.data;
using com.garrarel.snowstorm.toa.module.actor.component.prefab;

namespace toa
{
	public class DeathSpawnSkeletonTrigger : EffectTrigger
	{
		private int mNbCreature;

		public override void Init(Effect aEffectInfo) 
		{
			// The stat is truncated, so 2.7 gives two creatures.
			mNbCreature = (int) aEffectInfo.stat;
			mOwner.Health.OnAfterDeath += OnActorDeath;
			mOwner.OnReady += OnActorReady;
		}

		protected virtual void OnSpawnCreature(Vector3 aPosition) {
			MonoSingleton<CommandFacade>.Instance.SpawnMinion(mOwner.PlayerSide, aPosition, null,
				MonoSingleton<DataManager>.Instance.GetActorTemplate("570e6099002e1f0e00000064"), mOwner.GetLevel());
		}

		private void OnActorDeath()
		{
			mOwner.Health.OnAfterDeath -= OnActorDeath;
			
			if (!mOwner.IsBrutalKill) {
				MonoSingleton<AudioManager>.Instance.PlaySound(SfxUtil.ValidateSfxName(mOwner.Info.sfxDeath));
				SpawnCreature();
			}
		}
		
		private void OnActorReady() {
			mOwner.OnReady -= OnActorReady;
			mOwner.Brain.PlayDeathFx(false);
		}

		private void SpawnCreature()
		{
			bool __spawn = true;
			// In PvP against another human, only the local player's actor spawns, so each creature
			// is created on one side only.
			if (GameController.IsPvp && GameController.IsPlayingVersusIA == false && mOwner.IsMine == false)
			{
				__spawn = false;
			}

			float __separationBorder = MonoSingleton<ParameterManager>.Instance.GetSeparationBorder() * 0.5f;
			
			if (GameController.mGamePaused == false && mOwner != null  && mOwner.Health.IsDead)
			{
				if(__spawn)
				{				
					for (int i = 0; i < mNbCreature; i++)
					{
						Vector3 __spawnPos = mOwner.GetPosition();
						// z jitters within half the separation border: a border of 4 gives a range
						// of -2 to 2.
						__spawnPos.z = __spawnPos.z + UnityEngine.Random.Range(-__separationBorder, __separationBorder);
						
						// x moves back by 1 to 2 units: positive for Player_02, negative for the
						// other side.
						if (mOwner.PlayerSide == EPlayer.Player_02)
						{
							__spawnPos.x = __spawnPos.x + (UnityEngine.Random.Range(0f, 1f) + 1.0f);
						}
						else
						{
							__spawnPos.x = __spawnPos.x + (UnityEngine.Random.Range(0f, 1f) + 1.0f) * -1f;
						}
						
						OnSpawnCreature(__spawnPos);
					}

					Vector3 __spawnPosition = mOwner.GetPosition();
					FxManager.ExplosionFX(mOwner.Faction, __spawnPosition);
					
					MonoSingleton<Battleground>.Instance.CameraShake(
						new Vector3(0.2f, 0.2f, 0.2f), 0.5f, 0.2f, -1);
				}
			}
		}

	}
}
