/*
 * Single-target spell that drops a hailstone on the enemy actor in range with the most health,
 * among those matching the Ground and Hideout tags. Any other actor is preferred over the hideout.
 * The spell follows its target each frame. Damage, reduced by the target's spell reduction, is
 * applied once, on the first impact frame event of either the down or the floor animation.
 */
using System.Collections.Generic;
using UnityEngine;
using AllalorEngine = FrimaEngine;

namespace toa
{
    public class HailStone : Spell
    {
        List<Actor> mActorList = new List<Actor>();
        /// <summary>
        /// Holds the highest health seen so far and its list index; INVALID_INDEX means nothing was
        /// chosen.
        /// </summary>
        SSelection mCurSelection;
        float mDamageAmount;
        bool mDamageApplied;

        const int INVALID_INDEX = -1;

        public HailStone() { }

        public void Awake()
        {
            GameController.MGRFx.CreateFxAnimPool(EFxAnim.HailStoneTop);
            GameController.MGRFx.CreateFxAnimPool(EFxAnim.HailStoneDown);
            GameController.MGRFx.CreateFxAnimPool(EFxAnim.HailStoneFloor);

			base.Awake();
        }

        protected override void Initialize()
        {
            // Reset so that values from an earlier Initialize do not carry over.
            mCurSelection.mHealth = 0;
            mCurSelection.mIndex = INVALID_INDEX;
            mDamageApplied = false;

            mDamageAmount = Mathf.Round(GetQuadraticValue(mInfo.statA, mInfo.statB, mInfo.statC, mCardLevel));

            mActorList.Clear();
            mActorList = AllalorEngine.MonoSingleton<Battleground>.Instance.GetActorsEnemyInRange(mOwner, transform.position, mInfo.targetScale, ETagFilter.ANY,Tags.Ground, Tags.Hideout);
            PrioritizeMinionOverHideout();

            if (mActorList.Count > 0) {
                for (int i = 0; i < mActorList.Count; ++i) {
                    // The comparison is strict, so ties keep the earlier actor, and actors at zero
                    // health or below are never picked. Example: healths 40, 90, 90 select index
                    // 1.
                    if (mActorList[i].Health.Value > mCurSelection.mHealth) {
                        mCurSelection.mHealth =  mActorList[i].Health.Value;
                        mCurSelection.mIndex = i;
                    }
                }
            }

            FxAnim tSpellAnimTop = CreateFxAnim(EFxAnim.HailStoneTop, true);
            FxAnim tSpellAnimDown = CreateFxAnim(EFxAnim.HailStoneDown, true);
            FxAnim tSpellAnimFloor = CreateFxAnim(EFxAnim.HailStoneFloor, true);
            
            if (mCurSelection.mIndex != INVALID_INDEX) {
                // With no selection, mTarget keeps whatever value it already had.
                mTarget = mActorList[mCurSelection.mIndex];
            }

            GameController.MGRFx.FxOffsetFront(tSpellAnimTop.transform);
            GameController.MGRFx.FxOffsetBack(tSpellAnimDown.transform);

            // Both animations share this handler, and mDamageApplied limits the damage to one
            // application.
            tSpellAnimDown.OnFrameEvent += new FxAnim.FxAnimNameEvent(OnFloorImpact);
            tSpellAnimFloor.OnFrameEvent += new FxAnim.FxAnimNameEvent(OnFloorImpact);

            tSpellAnimTop.PlayStartAnim();
            tSpellAnimDown.PlayStartAnim();
            tSpellAnimFloor.PlayStartAnim();

            
        }
        private void PrioritizeMinionOverHideout() {
            /* Find the hideout and remove from list */
            int tHideoutIndex = -1;
            for (int i = 0; i < mActorList.Count; i++) {
                if (mActorList[i].Tag.HasTag(Tags.Hideout)) {
                    tHideoutIndex = i;
                    break;
                }
            }

            // A hideout alone in range stays targetable. When other actors are present, only the
            // first hideout found is dropped.
            if (tHideoutIndex > -1 && mActorList.Count>1) {
                mActorList.RemoveAt(tHideoutIndex);
            }

        }
        protected void Update() {
            /* Update the position of the hailstone based on target position */
            if (mTarget) {
                // Moves this spell to the target's position every frame while a target is set.
                transform.position = mTarget.GetPosition();
            }
        }

        protected override void RegisteredSpellDestroyed()
        {
            mActorList.Clear();
            GameController.Spell.Destroy(this, true);
        }

        private void OnFloorImpact(FxAnim aSpellAnimation, string aName) {
            //Hailstone floor animation
            if (aName.Equals("fe_impact_01")) {
                //Removing parent to make it fade normally
                aSpellAnimation.transform.SetParent(null);

                // The shake and the sound run for each animation that reaches this frame, so they
                // can play twice per cast.
                AllalorEngine.MonoSingleton<Battleground>.Instance.CameraShake(new Vector3(0, 0.2f, 0), 0.5f, 0.2f, -1);

                if (!mDamageApplied) {
                    if (mTarget != null) {
                      // Example: 100 damage with spellReduction 0.25 gives 100 − 25 = 75.
                      float tSpellDamage = mDamageAmount - (mDamageAmount * mTarget.Info.spellReduction);
                      AllalorEngine.MonoSingleton<CommandFacade>.Instance.DamageCommand(mTarget, tSpellDamage);
                    }

                    // Set even when there is no target, so a later impact frame does no damage.
                    mDamageApplied = true;
                }

                // A new delegate for the same method and instance still unsubscribes, so each
                // animation handles the impact only once.
                aSpellAnimation.OnFrameEvent -= new FxAnim.FxAnimNameEvent(OnFloorImpact);


              AllalorEngine.MonoSingleton<AllalorEngine.AudioManager>.Instance.PlaySound(ESfx.SFX_Battle_Spell_Hailstone.ToString(), 1.0f, 0.0f, 0.0f);
            }
        }

        struct SSelection
        {
            public float mHealth;
            public int mIndex;
        }
    }

}
