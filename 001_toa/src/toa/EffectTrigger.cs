/*
 * Base class for per-actor effect triggers: the factory sets mOwner and calls Init, and Clean
 * detaches what a subclass hooked up. The static Trigger turns a tag on an actor into a global
 * event.
 */
using com.garrarel.snowstorm.toa.module.card.component.data;
using System.Collections.Generic;
using FrimaEngine;
namespace toa {
    public abstract class EffectTrigger {
        protected Effect mEffect;
        protected Actor mOwner;
        private static Dictionary<string, EGlobalEvent> mEventMap;

        protected EffectTrigger() {
            // Each constructor call rebuilds the shared static map with the same four entries.
            mEventMap = new Dictionary<string, EGlobalEvent>();
            mEventMap.Add(Tags.InflictStun, EGlobalEvent.OnStunTrigger);
            mEventMap.Add(Tags.InflictSlow, EGlobalEvent.OnSlowTrigger);
            mEventMap.Add(Tags.HealOnDamage, EGlobalEvent.OnHealOnDamageTrigger);
            mEventMap.Add(Tags.InflictDoubleDamage, EGlobalEvent.OnDoubleDamageTrigger);
        }

        public abstract void Init(Effect aEffectInfo);

        public static void Trigger(string aTag, Actor aActor, Actor aTarget) {
            // It dispatches only when the actor carries the tag and the tag is mapped. For
            // example, an actor tagged InflictDoubleDamage fires OnDoubleDamageTrigger with itself
            // and the target.
            if (aActor != null && aActor.Tag.HasTag(aTag) && mEventMap.ContainsKey(aTag)) {
                MonoSingleton<EventManager>.Instance.Dispatch(mEventMap[aTag], aActor, aTarget);
            }
        }        

        public virtual void Clean() {
        }

        public void SetOwner(Actor aOwner) {
            mOwner = aOwner;
        }
    }
}
