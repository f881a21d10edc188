/*
 * Stuns a target for a fixed duration each time the global stun event names the owner as the
 * source. Init tags the owner and stores the duration; readiness subscribes and unhooks itself,
 * and death or Clean unsubscribes.
 */
namespace toa
{
    using com.garrarel.snowstorm.toa.module.card.component.data;

    using FrimaEngine;

    public class StunTrigger : EffectTrigger
    {
        private float mDuration;

        public StunTrigger()
        {

        }

        public override void Init(com.garrarel.snowstorm.toa.module.card.component.data.Effect aEffectInfo)
        {
            mOwner.Tag.AddTag(Tags.InflictStun);
            mDuration = aEffectInfo.duration;
            mOwner.OnReady += OnActorReady;
            mOwner.Health.OnAfterDeath += OnActorDeath;
        }


        private void OnActorReady()
        {
            MonoSingleton<EventManager>.Instance.AddListener<Actor, Actor>(EGlobalEvent.OnStunTrigger, OnStun);
            mOwner.OnReady -= OnActorReady;
        }


        private void OnActorDeath()
        {
            MonoSingleton<EventManager>.Instance.RemoveListener<Actor, Actor>(EGlobalEvent.OnStunTrigger, OnStun);
            mOwner.Health.OnAfterDeath -= OnActorDeath;
        }

        private void OnStun(Actor aActorOwner, Actor aActorTarget)
        {
            // The event reaches every subscribed instance, so only stuns sourced from this owner
            // apply here.
            if (aActorOwner == mOwner)
            {
                Buff tBuff = FactoryBuff.CreateStun(aActorTarget, mDuration);
                aActorTarget.Buffs.Add(tBuff);
            }
        }



        public override void Clean()
        {
            MonoSingleton<EventManager>.Instance.RemoveListener<Actor, Actor>(EGlobalEvent.OnStunTrigger, OnStun);
        }


    }
}
