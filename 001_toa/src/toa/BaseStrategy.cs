/*
 * Shared base for an actor's combat strategy. Init stores the owner, and subclasses supply
 * targeting, attack updates and brain states. The base class provides a death sound with a faction
 * particle, a facing-based behind test, and no-op defaults for waiting and area damage.
 */
using FrimaEngine;
using Snowstorm.Template.ToA;
using UnityEngine;

namespace toa {
    public abstract class BaseStrategy {
        protected Actor mOwner;

        public bool Owner {
            get { return mOwner; }
        }

        public virtual void Init(Actor aOwner) {
            mOwner = aOwner;
        }

        public abstract bool IsValidTarget(Actor aTarget);
        public abstract EBrainState AttackUpdate(Actor aOwner, Actor aTarget);

        public virtual void PlayFrameEventDeath(Actor aOwner) {
            MonoSingleton<AudioManager>.Instance.PlaySound(SfxUtil.ValidateSfxName(ESfx.SFX_Battle_Death.ToString()), 1f, 0f, 0f);
            FxParticle _fxDeath = null;
            // Only Selrofen, Nature and Undead get a death particle; any other faction leaves it
            // null.
            switch (aOwner.Faction) {
                case EFaction.Selrofen:
                    _fxDeath = GameController.MGRFx.GetFromFxParticlePool(EFxParticle.Death_Selrofen); break;
                case EFaction.Nature:
                    _fxDeath = GameController.MGRFx.GetFromFxParticlePool(EFxParticle.Death_Nature); break;
                case EFaction.Undead:
                    _fxDeath = GameController.MGRFx.GetFromFxParticlePool(EFxParticle.Death_Undead); break;
            }

            // The position is set only when a particle was obtained, which also covers factions
            // that have no death effect.
            if (_fxDeath)
                _fxDeath.transform.position = aOwner.GetShadowPosition();
        }

        public virtual bool NeedToWait(Actor aOwner) {
            return false;
        }
        /// <summary>
        /// With Flip set, the other actor counts as behind when its x is smaller; otherwise it
        /// counts when its x is larger. With the actor at x 5 and the other at x 3, this gives true
        /// if flipped and false if not. Equal x gives false either way.
        /// </summary>
        public bool IsBehindOf(Actor aActor, Actor aActorBehind) {
            float actorX;
            float behindX;
            actorX = aActor.GetPosition(ECoordSpace.Global).x;
            behindX = aActorBehind.GetPosition(ECoordSpace.Global).x;
            if (aActor.UMCAnimation.Flip) {
                if (actorX > behindX) {
                    return true;
                }
            }
            else {
                if (actorX < behindX) {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Does nothing by default; subclasses override it to apply area damage.
        /// </summary>
        public virtual void AOEDamage(Actor aOwner, Vector3 aPosition,  Actor aTarget) { }
        public abstract EBrainState GetDefaultState();
        public abstract EBrainState ReachEnter(Actor aOwner);
    }
}
