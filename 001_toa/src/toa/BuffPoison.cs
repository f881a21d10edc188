/*
 * Stackable damage-over-time buff in which each application runs independently. On activation it
 * splits its total damage into a per-tick amount. On every tick it deals that amount through
 * CommandFacade, reduced by the target's spellReduction.
 */
using toa;
using UnityEngine;
using FrimaEngine;

namespace toa
{
	public class BuffPoison : Buff
	{
		public static string BuffID = "poison";
		
		private float mTotalDamage;
		private float mDamagePerTicks;
		private FxAnim mEffect;
		
		protected float mTicks = 0.5f;

		public BuffPoison(float aTotalDamage)
			: base(EBuffType.Stackable, BuffID)
		{
			mTotalDamage = aTotalDamage;
		}

		protected override void OnActivate()
		{
			if (mTarget != null)
			{
				mEffect = CreateFxAnim(EFxAnim.PoisonEffect);
				GameController.MGRFx.FxOffsetFront(mEffect.transform);
				mEffect.PlayStartAnim();

				// Example: with mTicks 0.5, a total of 100 and mTimerDelay holding 4, each tick
				// deals 100 * 0.5 / 4 = 12.5. A zero mTimerDelay would make the per-tick amount
				// infinite.
				mDamagePerTicks = (mTotalDamage * mTicks) / mTimerDelay;
			}
		}

		protected override void OnDeactivate()
		{
			if (mTarget != null && mEffect != null)
			{
				mEffect.PlayEndAnim();
			}
		}

		protected override void OnTicks()
		{
			if (mTarget != null)
			{
				// spellReduction acts as a fraction of the tick. For example, 0.25 turns 12.5 into
				// 12.5 - 3.125 = 9.375.
				float damage = mDamagePerTicks - (mDamagePerTicks * mTarget.Info.spellReduction);
				MonoSingleton<CommandFacade>.Instance.DamageCommand(mTarget, damage);
			}
		}
	}
}
