/*
 * Resetable family buff that raises the target's Damage by a percent modifier and plays a
 * damage-boost effect. Deactivation removes both the modifier and the tag.
 */
using toa;
using UnityEngine;

namespace toa
{
	public class BuffFamilyBoostDamage : Buff
	{
		public static string BuffID = "FamilyBoostDamage";
		
		private FxAnim    mEffect;
		private float     mDamageBoost;

		public BuffFamilyBoostDamage(float aDamageBoost)
			: base(EBuffType.Resetable, BuffID)
		{
			mDamageBoost = aDamageBoost;
		}

		protected override void OnActivate()
		{
			if (mTarget != null)
			{
				mEffect = CreateFxAnim(EFxAnim.DamageBoost);
				GameController.MGRFx.FxOffsetFront(mEffect.transform);
				mEffect.PlayStartAnim();

				mTarget.Tag.AddTag(Tags.FamilyDamageBuff);
				// BuffSystem resets an existing Resetable buff with the same ID instead of
				// replacing it. A later boost with a different value therefore leaves this
				// mDamageBoost in force.
				mTarget.Damage.AddPercentModifier(mDamageBoost);
			}
		}

		protected override void OnDeactivate()
		{
			if (mTarget != null)
			{
				mTarget.Tag.RemoveTag(Tags.FamilyDamageBuff);
				mTarget.Damage.RemovePercentModifier(mDamageBoost);

				if (mEffect != null)
				{
					mEffect.PlayEndAnim();
				}
			}
		}
	}
}
