/*
 * Resetable family buff that lowers the target's Health.DamageDealAmplifier and shows a
 * damage-reduction effect. The amount is applied flat or as a percent, depending on mType.
 * OnActivate and OnDeactivate both route through ApplyDamageReduction, which applies or reverses
 * the same value so the amplifier returns to its earlier state.
 */
using toa;
using UnityEngine;

namespace toa
{
	public class BuffFamilyBoostDamageReduction : Buff
	{
		public static string BuffID = "FamilyBoostDamageReduction";
        
		private float     mDamageReductionBoost;
		private FxAnim    mEffect;
		private EStatType mType;

		public BuffFamilyBoostDamageReduction(EStatType aType, float aDamageReductionBoost)
			: base(EBuffType.Resetable, BuffID)
		{
			mType = aType;
			mDamageReductionBoost = aDamageReductionBoost;
		}

		protected override void OnActivate()
		{
			if (mTarget != null)
			{
				mEffect = CreateFxAnim(EFxAnim.DamageReduction);
				GameController.MGRFx.FxOffsetFront(mEffect.transform);
				// For Player_02 actors the effect is turned 180 degrees about Y with a 20 degree
				// tilt on X. Actors on other sides keep the rotation FxOffsetFront left.
				if(mTarget.PlayerSide == EPlayer.Player_02)
				{
					mEffect.transform.rotation = Quaternion.Euler(20f, 180f, 0f);
				}
				mEffect.PlayStartAnim();

				mTarget.Tag.AddTag(Tags.FamilyDamageReductionBuff);
				ApplyDamageReduction(true);
			}
		}

		protected override void OnDeactivate()
		{
			if (mTarget != null)
			{
				mTarget.Tag.RemoveTag(Tags.FamilyDamageReductionBuff);
				ApplyDamageReduction(false);

				if (mEffect != null)
				{
					mEffect.PlayEndAnim();
				}
			}
		}

        /// <summary>
        /// INTEGER subtracts the amount on apply and adds it back on removal. Percent adds a
        /// negative percent modifier and removes that same negative value; for example, 0.2 becomes
        /// a -0.2 modifier. Any other EStatType matches no case and changes nothing.
        /// </summary>
        void ApplyDamageReduction(bool aIsApply)
        {
			switch(mType)
			{
				case EStatType.INTEGER:
				{
					if(aIsApply)
					{
						mTarget.Health.DamageDealAmplifier.Decrease(mDamageReductionBoost);
					}
					else
					{
						mTarget.Health.DamageDealAmplifier.Increase(mDamageReductionBoost);
					}
				}
				break;

				case EStatType.Percent:
				{
					if(aIsApply)
					{
						mTarget.Health.DamageDealAmplifier.AddPercentModifier(-mDamageReductionBoost);
					}
					else
					{
						mTarget.Health.DamageDealAmplifier.RemovePercentModifier(-mDamageReductionBoost);
					}
				}
				break;
			}
        }
	}
}
