/*
 * Changes a target's walk speed by a flat or percentage amount while the buff is active, copies
 * the resulting speed into the target's locomotion max speed, and shows a slowed overlay.
 * Deactivation undoes each of these steps.
 */
using UnityEngine;

namespace toa {

    public class BuffBlizzardSlow : Buff
    {
        public static string BuffID = "blizzardSlow";
        /// <summary>
        /// Set once in the constructor, so deactivation removes the same kind and size of modifier
        /// that activation added.
        /// </summary>
        bool mIsPercentage;
        float mValue;

        public BuffBlizzardSlow(float aValue, bool aIsPercentage = false) : base(EBuffType.Reference, BuffID) 
        {
            mIsPercentage = aIsPercentage;
            mValue = aValue;
        }

        protected override void OnActivate()
        {
            if (mTarget != null)
            {
                if (mIsPercentage)
                {
                    mTarget.WalkSpeed.AddPercentModifier(mValue);                
                }
                else
                {
                    mTarget.WalkSpeed.Increase(mValue);
                }


                // The speed is read back from the stat after the change, so the locomotion limit
                // reflects every modifier on WalkSpeed, not only this one.
                float walkSpeed = mTarget.WalkSpeed.GetValue();

                mTarget.Locomotion.SetMaxSpeed(walkSpeed);

                mTarget.OverlayController.AddOverlay(EOverlayType.Slowed);
            }
        }

        protected override void OnDeactivate()
        {
            if (mTarget != null)
            {
                if (mIsPercentage)
                {
                    mTarget.WalkSpeed.RemovePercentModifier(mValue);                
                }
                else
                {
                    mTarget.WalkSpeed.Decrease(mValue);
                }

                // The speed is re-read after removal so the locomotion limit returns to whatever
                // the remaining modifiers give.
                float walkSpeed = mTarget.WalkSpeed.GetValue();
                mTarget.Locomotion.SetMaxSpeed(walkSpeed);
                mTarget.OverlayController.RemoveOverlay(EOverlayType.Slowed);
            }
        }
    }
}
