/*
 * Emits a slow aura from the owning actor. Init stores the negated stat with its duration, range
 * and percentage flag; once the owner is ready it hooks the per-frame trigger update. About once a
 * second, each enemy minion or trainer within range gets a slow buff. Death and Clean unhook the
 * update.
 */
namespace toa
{
    using System.Collections.Generic;
    using FrimaEngine;

    public class SlowNearby : EffectTrigger
    {
        private bool mPercentage;
        private float mValue;
        private float mRange;
        private float mDuration;
        /// <summary>
        /// Countdown to the next pulse; it starts at zero, so the first update after readiness
        /// pulses at once.
        /// </summary>
        private float mElapsed;

        public SlowNearby()
        {

        }

        public override void Init(com.garrarel.snowstorm.toa.module.card.component.data.Effect aEffectInfo)
        {
            mPercentage = aEffectInfo.statType == (int)EStatType.Percent;
            // Negated before use: a stat of 0.3 is handed to CreateSlow as -0.3.
            mValue = -aEffectInfo.stat;
            mDuration = aEffectInfo.duration;
            mRange = aEffectInfo.range;
            mOwner.OnReady += OnActorReady;
            mOwner.Health.OnAfterDeath += OnActorDeath;
        }

        public override void Clean()
        {
            mOwner.OnReady -= OnActorReady;
            mOwner.OnUpdateTriggers -= OnUpdateTrigger;
            mOwner.Health.OnAfterDeath -= OnActorDeath;
        }

        private void OnActorReady()
        {
            mOwner.OnReady -= OnActorReady;
            mOwner.OnUpdateTriggers += OnUpdateTrigger;
        }

        private void OnUpdateTrigger()
        {
            mElapsed -= UnityEngine.Time.deltaTime;
            if (mElapsed <= 0)
            {
                List<Actor> tTargets = MonoSingleton<Battleground>.Instance.GetActorsEnemyInRange(mOwner, mRange, ETagFilter.ANY, 
                    new string[] { Tags.Minion, Tags.Trainer });

                if (tTargets != null)
                {
                    for (int i = 0; i < tTargets.Count; ++i)
                    {
                        Buff tSlowBuff = FactoryBuff.CreateSlow(tTargets[i], mDuration, mValue, mPercentage);
                        tTargets[i].Buffs.Add(tSlowBuff);
                    }
                }

                // Reset to a full second whatever the overshoot, so a frame that ends at -0.05
                // still waits one second.
                mElapsed = 1;
            }
        }

        private void OnActorDeath()
        {
            mOwner.Health.OnAfterDeath -= OnActorDeath;
            mOwner.OnUpdateTriggers -= OnUpdateTrigger;
        }



    }

}
