/*
 * Periodically spawns minions near the owning actor. Once the owner is ready, a coroutine counts
 * unpaused play time and, every mDelay seconds, spawns mNbCreature minions from a fixed template
 * at the owner's level; death and Clean stop it. Subclasses can replace the readiness step and the
 * spawn itself.
 */
using UnityEngine;
using System.Collections;

namespace toa
{
    using System.Collections.Generic;
    using FrimaEngine;
	using com.garrarel.snowstorm.toa.module.card.component.data;

	public class SpawnSkeletonTrigger : EffectTrigger
    {
        private float mDelay;
		protected int  mNbCreature;
        private IEnumerator mSpawnRoutine;


        public SpawnSkeletonTrigger()
        {

        }

        public override void Clean()
        {
            mOwner.StopCoroutine(mSpawnRoutine);
        }

        public override void Init(com.garrarel.snowstorm.toa.module.card.component.data.Effect aEffectInfo)
        {
			mNbCreature = (int)aEffectInfo.stat;
            mDelay = aEffectInfo.duration;
            mOwner.OnReady += OnActorReady;
            mOwner.Health.OnAfterDeath += OnActorDeath;

        }

        private void OnActorDeath()
        {
            mOwner.StopCoroutine(mSpawnRoutine);
            mOwner.Health.OnAfterDeath -= OnActorDeath;
        }

        protected virtual void OnActorReady()
        {
            mSpawnRoutine = SpawnCreatureRoutine();
            mOwner.StartCoroutine(mSpawnRoutine);
        }

		protected virtual void SpawnCreature(Vector3 aPosition)
		{
			MonoSingleton<CommandFacade>.Instance.SpawnMinion(mOwner.PlayerSide, aPosition, null, MonoSingleton<DataManager>.Instance.GetActorTemplate("570e6099002e1f0e00000064"), mOwner.GetLevel());
			FxManager.SpawnFX(mOwner.Faction, aPosition, ESfx.SFX_Battle_CreatureSpawn);
		}

		private IEnumerator SpawnCreatureRoutine()
        {
            bool tCanSpawn = true;
            float tElapsedTime = 0;
            // In a PvP match against a human, an actor not owned locally never spawns, and its
            // loop ends the first time the delay elapses.
            if(GameController.IsPvp && !GameController.IsPlayingVersusIA && !mOwner.IsMine)
            {
                tCanSpawn = false;
            }

			// Half the separation border bounds the random offset along z.
			float tBorderDistance = MonoSingleton<ParameterManager>.Instance.GetSeparationBorder() * 0.5f;
			while (true)
            {
                yield return null;
				if (GameController.mGamePaused == false && GameController.IsPlaying == true)
				{
					tElapsedTime += UnityEngine.Time.deltaTime;
					// Time accrues only while playing and unpaused; with mDelay 5 the first batch
					// comes after 5 seconds of play.
					if (tElapsedTime >= mDelay)
					{
						// A missing or dead owner, or a blocked remote actor, ends the loop for
						// good.
						if (mOwner != null && mOwner.Health.IsDead == false && tCanSpawn != false)
						{
							for (int i = 0; i < mNbCreature; ++i)
							{
								Vector3 tSpawnPos = mOwner.GetPosition(ECoordSpace.Global);

								tSpawnPos.z += UnityEngine.Random.Range(-tBorderDistance, tBorderDistance);
								// Each creature lands 1 to 4 units along x, positive for Player_02
								// and negative otherwise; a roll of 2.5 gives +3.5 or -3.5.
								if (mOwner.PlayerSide == EPlayer.Player_02)
								{
									tSpawnPos.x += (UnityEngine.Random.Range(0.0f, 3.0f) + 1.0f);
								}
								else
								{
									tSpawnPos.x += ((UnityEngine.Random.Range(0.0f, 3.0f) + 1.0f) * -1.0f);
								}

								SpawnCreature(tSpawnPos);
							}
						}
						else
						{
							break;
						}

						// Reset to zero, discarding any overshoot past mDelay.
						tElapsedTime = 0;
					}
				}
			}
        }
    }
}
