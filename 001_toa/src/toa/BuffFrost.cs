/*
 * Resetable crowd-control buff that marks the target Frozen, incapacitates its Brain, plays a
 * frost effect and adds the Frozen overlay. Deactivation reverses the tag, the incapacitation and
 * the overlay, and plays the effect's end animation.
 */
using toa;
using UnityEngine;

namespace toa
{
	public class BuffFrost : Buff
	{
		public static string BuffID = "Frost";
		
		private FxAnim mEffect;
		
		public BuffFrost()
			: base(EBuffType.Resetable, BuffID)
		{
		}

		protected override void OnActivate()
		{
			if (mTarget != null)
			{
				mTarget.Tag.AddTag(Tags.Frozen);
				mTarget.Brain.SetIncapacitated(true);

				mEffect = CreateFxAnim(EFxAnim.FrostBlastEffect);
				GameController.MGRFx.FxOffsetFront(mEffect.transform);
				mEffect.PlayStartAnim();

				mTarget.OverlayController.AddOverlay(EOverlayType.Frozen);
			}
		}

		protected override void OnDeactivate()
		{
			if (mTarget != null)
			{
				mTarget.Tag.RemoveTag(Tags.Frozen);
				mTarget.Brain.SetIncapacitated(false);

				if (mEffect != null)
				{
					mEffect.PlayEndAnim();
				}

				mTarget.OverlayController.RemoveOverlay(EOverlayType.Frozen);
			}
		}
	}
}
