/*
 * Abstract effect that raises the owner's damage scale once it has kept moving for the effect's
 * duration. The bonus drops when a double-damage event names this owner, when the owner dies, or
 * on Clean. Init tags the owner InflictDoubleDamage so EffectTrigger.Trigger can dispatch that
 * event, and the per-update timer starts only once the owner is ready. Subclasses supply the
 * visuals through SpawnFx, UpdateFx and UnspawnFx.
 */
using FrimaEngine;
namespace toa {
    public abstract class DoubleDamageTrigger : EffectTrigger {
        private bool mIsDoubleDamageActive;
 
        private float mModifier;
        private float mElapsedTime;

        public override void Clean() {
            RemoveDoubleDamage();
            mOwner.OnReady -= OnActorReady;
            mOwner.OnUpdateTriggers -= TriggerUpdate;
            mOwner.Health.OnAfterDeath -= OnActorDeath;
            MonoSingleton<EventManager>.Instance.RemoveListener<Actor, Actor>(EGlobalEvent.OnDoubleDamageTrigger, OnRemoveDoubleDamage);
        }

        public override void Init(com.garrarel.snowstorm.toa.module.card.component.data.Effect aEffectInfo) {
            mEffect = aEffectInfo;
            // The stat acts as a multiplier: a stat of 2 adds 1 to Damage.Scale while the bonus is
            // active.
            mModifier = aEffectInfo.stat - 1;
            mOwner.Tag.AddTag(Tags.InflictDoubleDamage);
            mOwner.OnReady += OnActorReady;
            mOwner.Health.OnAfterDeath += OnActorDeath;
        }

        protected abstract void SpawnFx();

        protected abstract void UnspawnFx();

        protected abstract void UpdateFx();

        protected void ResetTimer() {
            mElapsedTime = 0f;
        }

        private void ApplyDoubleDamage() {
            mIsDoubleDamageActive = true;
            SpawnFx();
            mOwner.Damage.Scale += mModifier;
            // The removal listener exists only while the bonus is on and is removed along with it.
            MonoSingleton<EventManager>.Instance.AddListener<Actor, Actor>(EGlobalEvent.OnDoubleDamageTrigger, OnRemoveDoubleDamage);
        }

        private void OnActorDeath() {
            mOwner.Health.OnAfterDeath -= OnActorDeath;
            RemoveDoubleDamage();
        }

        private void OnActorReady() {
            mOwner.OnReady -= OnActorReady;
            mOwner.OnUpdateTriggers += TriggerUpdate;
            mIsDoubleDamageActive = false;
            ResetTimer();
        }

		private void OnRemoveDoubleDamage(Actor aActorOwner, Actor aActorTarget) {
			if (aActorOwner == mOwner) {
				RemoveDoubleDamage();
			}
		}

        private void RemoveDoubleDamage() {
            // The flag ensures the modifier is subtracted at most once for each application.
            if (mIsDoubleDamageActive) {
                UnspawnFx();
                ResetTimer();
                MonoSingleton<EventManager>.Instance.RemoveListener<Actor, Actor>(EGlobalEvent.OnDoubleDamageTrigger, OnRemoveDoubleDamage);
                mOwner.Damage.Scale -= mModifier;
                mIsDoubleDamageActive = false;
            }
        }

        private void TriggerUpdate() {
            if (!mIsDoubleDamageActive) {
                // Any frame without movement restarts the count. With a duration of 3, moving for
                // 2 seconds, stopping, then moving again needs another full 3 seconds.
                if (mOwner.Locomotion.IsMoving) {
                    mElapsedTime += UnityEngine.Time.deltaTime;
                    if (mElapsedTime >= mEffect.duration) {
                        ApplyDoubleDamage();
                    }
                } else {
                    ResetTimer();
                }
            } else {
                UpdateFx();
            }
        }
    }
}
