/*
 * Overridable buff that lowers the target's Health.DamageDealAmplifier by a flat value, or in
 * percent mode by a negative percent modifier. Deactivation restores it with the mirrored
 * operation. It adds no tag and no visual effect.
 */
using toa;
using UnityEngine;

namespace toa
{
	public class BuffProtect : Buff
	{
		public static string BuffID = "Protect";
		
		private bool mIsPercentage;
		private float mValue;
		
		public BuffProtect(float aValue, bool aIsPercentage = false)
			: base(EBuffType.Overridable, BuffID)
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
					// Percent mode stores -mValue, so OnDeactivate must pass the same negated
					// value to RemovePercentModifier to match it.
					mTarget.Health.DamageDealAmplifier.AddPercentModifier(-mValue);
				}
				else
				{
					mTarget.Health.DamageDealAmplifier.Decrease(mValue);
				}
			}
		}

		protected override void OnDeactivate()
		{
			if (mTarget != null)
			{
				if (mIsPercentage)
				{
					mTarget.Health.DamageDealAmplifier.RemovePercentModifier(-mValue);
				}
				else
				{
					mTarget.Health.DamageDealAmplifier.Increase(mValue);
				}
			}
		}
	}
}
