/*
 * Weakens a target while active. It lowers the target's Damage stat and raises its
 * Health.DamageDealAmplifier by the same amount, either flat or as a percentage, and reverses both
 * changes on deactivation.
 */
using UnityEngine;

namespace toa
{
    public class BuffCurse : Buff
    {
        public static string BuffID = "Curse";

        bool mIsPercentage;
        float mValue;

        public BuffCurse(float aValue, bool aIsPercentage = false) : base(EBuffType.Overridable, BuffID)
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
                    // Percent mode gives Damage the negated value and the amplifier the plain
                    // value, so a value of 20 adds a -20 modifier and a +20 modifier.
                    mTarget.Damage.AddPercentModifier(-mValue);
                    mTarget.Health.DamageDealAmplifier.AddPercentModifier(mValue);
                }
                else
                {
                    mTarget.Damage.Decrease(mValue);
                    mTarget.Health.DamageDealAmplifier.Increase(mValue);
                }
            }
        }

        protected override void OnDeactivate()
        {
            if (mTarget != null)
            {
                if (mIsPercentage)
                {
                    // Removal passes the same signed values as activation, including -mValue, so
                    // each removed modifier matches the one that was added.
                    mTarget.Damage.RemovePercentModifier(-mValue);
                    mTarget.Health.DamageDealAmplifier.RemovePercentModifier(mValue);
                }
                else
                {
                    mTarget.Damage.Increase(mValue);
                    mTarget.Health.DamageDealAmplifier.Decrease(mValue);
                }

            }
        }
    }
}
