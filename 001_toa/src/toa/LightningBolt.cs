/*
 * Strikes a single enemy in range with damage from the card's quadratic stats. Initialize gathers
 * candidates, drops a hideout when other targets exist, sorts them by health and moves the bolt
 * animation onto the first actor. The damage lands when that animation fires its impact frame
 * event.
 */
using System;
using System.Collections.Generic;
using FrimaEngine;
using UnityEngine;

namespace toa
{
	public class LightningBolt : Spell
	{
		private float mDamageAmount;
		private List<Actor> mActorList = new List<Actor>();

		#region Spell State

		public void Awake()
		{
			GameController.MGRFx.CreateFxAnimPool(EFxAnim.LightningBolt);
			base.Awake();
		}

		protected override void Initialize()
		{
			// Rounded to a whole number, e.g. 12.6 becomes 13.
			mDamageAmount = Mathf.Round(GetQuadraticValue(mInfo.statA, mInfo.statB, mInfo.statC, mCardLevel));

			var lFxAnim = CreateFxAnim(EFxAnim.LightningBolt);

			mActorList.Clear();
			mActorList = MonoSingleton<Battleground>.Instance.GetActorsEnemyInRange(mOwner,
				transform.position,
				mInfo.targetScale,
				ETagFilter.ANY,
				new[] {Tags.Minion, Tags.Trainer, Tags.Hideout});

			PrioritizeMinionOverHideout();

			if (mActorList.Count > 0)
			{
				// Sort by health.
				mActorList.Sort(delegate(Actor aActorA, Actor aActorB)
				{
					var lAHealth = aActorA.Health.Value;
					var lBHealth = aActorB.Health.Value;

					// The negated comparison sorts descending, so index 0 is the actor with the
					// most health.
					return -lAHealth.CompareTo(lBHealth);
				});

				lFxAnim.transform.position = mActorList[0].transform.position;
			}

			GameController.MGRFx.FxOffsetFront(lFxAnim.transform);
			lFxAnim.OnFrameEvent += OnLightningImpact;

			lFxAnim.PlayStartAnim();
		}

		private void PrioritizeMinionOverHideout()
		{
			// Only the first hideout found is removed, and only when something else remains, so a
			// lone hideout stays targetable. Example: [hideout, minion] becomes [minion].
			var lHideoutIdx = -1;
			for (var i = 0; i < mActorList.Count; i++)
			{
				if (mActorList[i].Tag.HasTag(Tags.Hideout))
				{
					lHideoutIdx = i;
					break;
				}
			}

			if (lHideoutIdx > -1 && mActorList.Count > 1)
			{
				mActorList.RemoveAt(lHideoutIdx);
			}
		}

		protected override void RegisteredSpellDestroyed()
		{
			mActorList.Clear();

			GameController.Spell.Destroy(this);
		}

		#endregion

		#region Events

		private void OnLightningImpact(FxAnim aSpellAnimation, string aName)
		{
			if (aName.Equals("fe_lightningbolt_01"))
			{
				aSpellAnimation.transform.SetParent(null);

				// With no target the bolt still plays at the cast point but deals no damage.
				if (mActorList.Count > 0 && mActorList[0] != null)
				{
					var lDamageAmount = mDamageAmount - mDamageAmount*mActorList[0].Info.spellReduction;

					CommandFacade.Instance.DamageCommand(mActorList[0], lDamageAmount);
				}

				// Unsubscribing makes the impact apply once per cast.
				aSpellAnimation.OnFrameEvent -= OnLightningImpact;

				AudioManager.Instance.PlaySound(ESfx.SFX_Battle_Spell_LightningBolt.ToString());
			}
		}

		#endregion
	}
}
