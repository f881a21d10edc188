/*
 * Melee combat rules for an actor's brain: each attack plays the owner's attack sound and hits a
 * live target with the owner's rounded damage, splash damage reaches other live enemies in range
 * filtered by the Ground and Hideout tags, and flying actors are refused as targets.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using FrimaEngine;

namespace toa
{
    public class StrategyMelee: BaseStrategy
    {
        public StrategyMelee()
            : base()
        {
        }
        public override EBrainState AttackUpdate(Actor aOwner, Actor aTarget)
        {
            // The sound plays before the target check, so it also plays when the target is null or
            // dead.
            AudioManager.Instance.PlaySound(SfxUtil.ValidateSfxName(aOwner.Info.sfxAttack), 1f, 0f, 0f);
            if (aTarget != null && !aTarget.Health.IsDead)
            {
                CommandFacade.Instance.DamageCommand(aTarget, aOwner.Damage.GetRoundedValue());
                return EBrainState.Attack;
            }
            // A missing or dead target sends the brain back to wandering.
            return EBrainState.Wander;
        }

        public override void AOEDamage(Actor aOwner, Vector3 aPosition, Actor aTarget)
        {
            // An area range of zero or below turns splash damage off.
            if (aOwner.Info.areaRange > 0)
            {
                List<Actor> list = Battleground.Instance.GetActorsEnemyInRange(aOwner.PlayerSide, aPosition,
                        aOwner.Info.areaRange, ETagFilter.ANY, Tags.Ground, Tags.Hideout) ;
                foreach (Actor actor in list)
                {
                    if (actor != null)
                    {
                        // Skipping aTarget keeps the primary target from being damaged twice.
                        if (!actor.Health.IsDead && actor != aTarget)
                        {
                            CommandFacade.Instance.DamageCommand(actor, aOwner.Damage.GetRoundedValue());
                        }
                    }
                }
            }
        }

        public override EBrainState GetDefaultState()
        {
            return EBrainState.Wander;
        }

        public override EBrainState ReachEnter(Actor aOwner)
        {
            return EBrainState.Reach;
        }

        public override bool IsValidTarget(Actor aTarget)
        {
            // Only the FLYING role is rejected; aTarget must not be null.
            if (aTarget.Info.role == (int)EActorRole.FLYING)
                return false;
            else
                return true;
        }
    }
}
