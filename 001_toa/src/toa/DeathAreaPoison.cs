/*
 * When the owner dies by anything but a brutal kill, this plays its death sound. It then adds a
 * poison buff, built from the effect's stat and duration, to every enemy in range tagged Ground.
 * The handler unsubscribes itself so it runs only once.
 */
using UnityEngine;
using FrimaEngine;
using com.garrarel.snowstorm.toa.module.card.component.data;
using System.Collections.Generic;


namespace toa
{
    public class DeathAreaPoison : EffectTrigger
    {
        private float mDamage;
        private float mDuration;
        private float mRange;

        public override void Init(Effect aEffectInfo)
        {
            mDamage = aEffectInfo.stat;
            mRange = aEffectInfo.range;
            mDuration = aEffectInfo.duration;
            mOwner.Health.OnAfterDeath += OnActorDeath;
        }

        private void OnActorDeath()
        {
            mOwner.Health.OnAfterDeath -= OnActorDeath; 
            
            if (!mOwner.IsBrutalKill)
            {
                MonoSingleton<AudioManager>.Instance.PlaySound(SfxUtil.ValidateSfxName(mOwner.Info.sfxDeath));
                List<Actor> lActorList = MonoSingleton<Battleground>.Instance.GetActorsEnemyInRange(mOwner, mRange, ETagFilter.ALL, Tags.Ground);
                for (int i = 0; i < lActorList.Count; ++i)
                {
                    // Each target gets its own buff instance, created for that actor.
                    Buff lBuff = FactoryBuff.CreatePoisonBuff(lActorList[i], mDuration, mDamage);
                    lActorList[i].Buffs.Add(lBuff);
                }
            }
        }
    }
}
