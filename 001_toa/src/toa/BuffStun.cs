/*
 * Resetable buff that tags the target Stunned and incapacitates its Brain. For actors whose role
 * is not HIDEOUT it also shows a stun effect sized from the actor's size. Activation is skipped
 * for dead targets.
 */
using toa;
using UnityEngine;

namespace toa
{
	public class BuffStun : Buff
	{
		public static string BuffID = "Stun";
		
		private FxAnim mEffect;
		
		public BuffStun()
			: base(EBuffType.Resetable, BuffID)
		{
		}

		protected override void OnActivate()
		{
			if (mTarget != null && ! mTarget.Health.IsDead)
			{
				mTarget.Tag.AddTag(Tags.Stunned);
				mTarget.Brain.SetIncapacitated(true);

				if (mTarget.Info.role != (int)EActorRole.HIDEOUT)
				{
					mEffect = CreateFxAnim(EFxAnim.Stun);
                    GameController.MGRFx.FxResizeFromSize(mTarget.Info.size, mEffect.transform);
					GameController.MGRFx.FxOffsetFront(mEffect.transform);
					mEffect.PlayStartAnim();
				}
			}
		}

		protected override void OnDeactivate()
		{
			if (mTarget != null)
			{
				mTarget.Tag.RemoveTag(Tags.Stunned);
				mTarget.Brain.SetIncapacitated(false);

				// A living target lets the effect play its end animation, while a dead one has the
				// effect destroyed directly. HIDEOUT actors are skipped because they never
				// received an effect.
				if (mEffect != null && mTarget.Info.role != (int)EActorRole.HIDEOUT)
				{
					if (!mTarget.Health.IsDead)
						mEffect.PlayEndAnim();
					else
						mEffect.DestroyAnimation();
				}
			}
		}
	}
}
