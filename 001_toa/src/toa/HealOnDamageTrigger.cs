/*
 * Heals the owning actor each time the global heal-on-damage event names it as the source. Init
 * tags the owner and keeps the effect data; readiness subscribes to the event and unhooks itself,
 * and death or Clean unsubscribes.
 */
using FrimaEngine;

namespace toa
{
    public class HealOnDamageTrigger : EffectTrigger
    {
        public HealOnDamageTrigger()
        {

        }

        public override void Init(com.garrarel.snowstorm.toa.module.card.component.data.Effect aEffectInfo)
        {
            mOwner.Tag.AddTag(Tags.HealOnDamage);
            mEffect = aEffectInfo;
            mOwner.OnReady += OnActorReady;
            mOwner.Health.OnAfterDeath += OnActorDeath;
        }

        private void OnActorReady()
        {
            MonoSingleton<EventManager>.Instance.AddListener<Actor,Actor>(EGlobalEvent.OnHealOnDamageTrigger, OnHeal);
            mOwner.OnReady -= OnActorReady;
        }

        private void OnActorDeath()
        {
            mOwner.Health.OnAfterDeath -= OnActorDeath;
            MonoSingleton<EventManager>.Instance.RemoveListener<Actor, Actor>(EGlobalEvent.OnHealOnDamageTrigger, OnHeal);
        }

        /// <summary>
        /// The target argument is unused; only the source is matched against the owner.
        /// </summary>
        private void OnHeal(Actor aActorOwner, Actor aTarget)
        {
            if (aActorOwner == mOwner)
            {
                // Percent stats are a fraction of maximum health: with a maximum of 200 and a stat
                // of 0.1 the heal is 20; other stat types heal by the stat itself.
                if (mEffect.statType == (int)EStatType.Percent)
                {
                    float tMaxHealth = mOwner.Health.GetMaximum();
                    float tHeal = tMaxHealth * mEffect.stat;
                    MonoSingleton<CommandFacade>.Instance.HealCommand(mOwner, tHeal);
                }
                else
                {
                    MonoSingleton<CommandFacade>.Instance.HealCommand(mOwner, mEffect.stat);
                }


            }
        }

        public override void Clean()
        {
			MonoSingleton<EventManager>.Instance.RemoveListener<Actor, Actor>(EGlobalEvent.OnHealOnDamageTrigger, OnHeal);
        }

    }
}
