/*
 * Overridable buff that raises WalkSpeed and shortens AttackDelay by the same value, in flat or
 * percent form. It then pushes the resulting walk speed to Locomotion.
 */
using toa;
using UnityEngine;

namespace toa
{
	public class BuffHaste : Buff
	{
		public static string BuffID = "Haste";
		
		private bool mIsPercentage;
		private float mValue;
		
		public BuffHaste(float aValue, bool aIsPercentage = false)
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
					mTarget.WalkSpeed.AddPercentModifier(mValue);
					// Percent mode adds +mValue to walk speed and -mValue to attack delay. For
					// example, 0.3 gives +30% speed and -30% delay, and OnDeactivate removes the
					// identical signed values.
					mTarget.AttackDelay.AddPercentModifier(-mValue);
					mTarget.UpdateAttackDelay();
				}
				else
				{
					mTarget.WalkSpeed.Increase(mValue);
					mTarget.AttackDelay.Decrease(mValue);
					mTarget.UpdateAttackDelay();
				}

				float finalSpeedValue = mTarget.WalkSpeed.GetValue();
				// Changing WalkSpeed does not reach movement by itself in this code. The
				// recomputed value is copied into Locomotion here and again in OnDeactivate.
				mTarget.Locomotion.SetMaxSpeed(finalSpeedValue);

				mTarget.Tag.AddTag(Tags.Haste);
			}
		}

		protected override void OnDeactivate()
		{
			if (mTarget != null)
			{
				if (mIsPercentage)
				{
					mTarget.WalkSpeed.RemovePercentModifier(mValue);
					mTarget.AttackDelay.RemovePercentModifier(-mValue);
				}
				else
				{
					mTarget.WalkSpeed.Decrease(mValue);
					mTarget.AttackDelay.Increase(mValue);
				}

				float finalSpeedValue = mTarget.WalkSpeed.GetValue();
				mTarget.Locomotion.SetMaxSpeed(finalSpeedValue);

				mTarget.Tag.RemoveTag(Tags.Haste);
			}
		}
	}
}
