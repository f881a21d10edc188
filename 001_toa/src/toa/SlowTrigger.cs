/*
 * Slows a target each time the global slow event names the owner as the source. Init tags the
 * owner and stores the duration, percentage flag and negated stat; readiness subscribes and
 * unhooks itself, and death or Clean unsubscribes.
 */
namespace toa
{
    using FrimaEngine;

    public class SlowTrigger : EffectTrigger
    {
        private float mDuration;
        private bool mPercentage;
        private float mValue;

        public SlowTrigger()
        {

        }

        public override void Init(com.garrarel.snowstorm.toa.module.card.component.data.Effect aEffectInfo)
        {
            mOwner.Tag.AddTag(Tags.InflictSlow);
            mDuration = aEffectInfo.duration;
            mPercentage = aEffectInfo.statType == (int)EStatType.Percent;
            // A stat of 0.25 becomes -0.25 when passed to CreateSlow.
            mValue = -aEffectInfo.stat;
            mOwner.OnReady += OnActorReady;
            mOwner.Health.OnAfterDeath += OnActorDeath;
        }

        private void OnActorReady()
        {
            MonoSingleton<EventManager>.Instance.AddListener<Actor,Actor>(EGlobalEvent.OnSlowTrigger, OnSlow);
            mOwner.OnReady -= OnActorReady;
        }

        private void OnActorDeath()
        {
            mOwner.Health.OnAfterDeath -= OnActorDeath;
            MonoSingleton<EventManager>.Instance.RemoveListener<Actor, Actor>(EGlobalEvent.OnSlowTrigger, OnSlow);
        }

        private void OnSlow(Actor aActorOwner, Actor aActorTarget)
        {
            // Every subscribed instance hears each event, so this check limits the slow to hits
            // sourced from this owner.
            if (aActorOwner == mOwner)
            {
                Buff tBuff = FactoryBuff.CreateSlow(aActorTarget, mDuration, mValue, mPercentage);
                aActorTarget.Buffs.Add(tBuff);
            }
        }

        public override void Clean()
        {
            MonoSingleton<EventManager>.Instance.RemoveListener<Actor, Actor>(EGlobalEvent.OnSlowTrigger, OnSlow);
        }

    }
}
