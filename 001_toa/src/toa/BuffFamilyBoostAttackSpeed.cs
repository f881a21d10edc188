/*
 * Resetable family buff that plays a speed-boost effect and adds a percent modifier to the
 * target's AttackDelay while active. Activation and deactivation add and remove the same tag and
 * the same modifier value, so the two cancel out.
 */
using toa;
using UnityEngine;

namespace toa
{
	public class BuffFamilyBoostAttackSpeed : Buff
	{
		public static string BuffID = "FamilyBoostAttackSpeed";
		
		private float     mAttackSpeed;
		private FxAnim    mEffect;

		public BuffFamilyBoostAttackSpeed(float aAttackSpeedBoost)
			: base(EBuffType.Resetable, BuffID)
		{
			mAttackSpeed = aAttackSpeedBoost;
		}

		protected override void OnActivate()
		{
			if (mTarget != null)
			{
				mEffect = CreateFxAnim(EFxAnim.SpeedBoost);
				GameController.MGRFx.FxOffsetFront(mEffect.transform);
				mEffect.PlayStartAnim();

				mTarget.Tag.AddTag(Tags.FamilyAttackSpeedBuff);
				// mAttackSpeed is set only in the constructor, so RemovePercentModifier later
				// receives exactly the value added here.
				mTarget.AttackDelay.AddPercentModifier(mAttackSpeed);
			}
		}

		protected override void OnDeactivate()
		{
			if (mTarget != null)
			{
				mTarget.Tag.RemoveTag(Tags.FamilyAttackSpeedBuff);
				mTarget.AttackDelay.RemovePercentModifier(mAttackSpeed);

				if (mEffect != null)
				{
					mEffect.PlayEndAnim();
				}
			}
		}
	}
}
