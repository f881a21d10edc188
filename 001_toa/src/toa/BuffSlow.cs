/*
 * Resetable buff that changes WalkSpeed and AttackDelay, tags the target Slowed, adds the Slowed
 * overlay and tints any MeshRenderer blue. Deactivation undoes each step and sets the tint to
 * white. Activation is skipped for dead targets, while deactivation runs whenever a target exists.
 */
using toa;
using UnityEngine;

namespace toa
{
	public class BuffSlow : Buff
	{
		public static string BuffID = "Slow";
		
		private float mValue;
		private bool mIsPercentage;
		
		public BuffSlow(float aValue, bool aIsPercentage = false)
			: base(EBuffType.Resetable, BuffID)
		{
			mValue = aValue;
			mIsPercentage = aIsPercentage;
		}

		protected override void OnActivate()
		{
			if (mTarget != null && !mTarget.Health.IsDead)
			{
				if (mIsPercentage)
				{
					// In both modes WalkSpeed receives mValue unchanged while AttackDelay receives
					// its negation, so the sign of the caller's value decides the direction. For
					// example, -0.3 in percent mode gives -30% speed and +30% delay.
					mTarget.WalkSpeed.AddPercentModifier(mValue);
					mTarget.AttackDelay.AddPercentModifier(-mValue);
				}
				else
				{
					mTarget.WalkSpeed.Increase(mValue);
					mTarget.AttackDelay.Increase(-mValue);
				}

				mTarget.Tag.AddTag(Tags.Slowed);
				
				// The new WalkSpeed value is copied into Locomotion, since changing the stat alone
				// does not reach movement in this code.
				float finalSpeedValue = mTarget.WalkSpeed.GetValue();
				mTarget.Locomotion.SetMaxSpeed(finalSpeedValue);

				mTarget.OverlayController.AddOverlay(EOverlayType.Slowed);

				MeshRenderer ren = mTarget.GetComponent<MeshRenderer>();
				if (ren != null)
				{
					ren.material.color = Color.blue;
				}
			}
		}

		protected override void OnDeactivate()
		{
			if (mTarget != null)
			{
				mTarget.Tag.RemoveTag(Tags.Slowed);

				if (mIsPercentage)
				{
					mTarget.WalkSpeed.RemovePercentModifier(mValue);
					mTarget.AttackDelay.RemovePercentModifier(-mValue);

				}
				else
				{
					// Each call mirrors its activation counterpart with the same signed argument;
					// for example, Decrease(-mValue) undoes Increase(-mValue).
					mTarget.WalkSpeed.Decrease(mValue);
					mTarget.AttackDelay.Decrease(-mValue);
				}

				float finalSpeedValue = mTarget.WalkSpeed.GetValue();
				mTarget.Locomotion.SetMaxSpeed(finalSpeedValue);

				mTarget.OverlayController.RemoveOverlay(EOverlayType.Slowed);

				MeshRenderer ren = mTarget.GetComponent<MeshRenderer>();
				if (ren != null)
				{
					// The tint is set to white, not restored to any stored earlier color.
					ren.material.color = Color.white;
				}
			}
		}
	}
}
