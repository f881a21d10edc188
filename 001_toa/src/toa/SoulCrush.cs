/*
 * Deals a fixed damage pool split evenly across all enemies in range, hideouts included.
 * Initialize only starts the animations. Targets are gathered and hit when the top animation fires
 * its frame event, so actors that move in or out before that moment are counted accordingly. Each
 * target gets its own effect animation from the pool.
 */
using System;
using System.Collections.Generic;
using FrimaEngine;
using UnityEngine;

namespace toa
{
	public class SoulCrush : Spell
	{
		private float mDamageAmount;
		private List<Actor> mActorList = new List<Actor>();

		#region Spell State

		public void Awake()
		{
			GameController.MGRFx.CreateFxAnimPool(EFxAnim.SoulCrushTop);
			GameController.MGRFx.CreateFxAnimPool(EFxAnim.SoulCrushFloor);
			GameController.MGRFx.CreateFxAnimPool(EFxAnim.SoulCrushEffect);

			base.Awake();
		}

		protected override void Initialize()
		{
			mDamageAmount = Mathf.Round(GetQuadraticValue(mInfo.statA, mInfo.statB, mInfo.statC, mCardLevel));

			mActorList.Clear();

			var lFxAnimTop = CreateFxAnim(EFxAnim.SoulCrushTop);
			var lFxAnimFloor = CreateFxAnim(EFxAnim.SoulCrushFloor);

			GameController.MGRFx.FxOffsetFront(lFxAnimTop.transform);

			lFxAnimTop.OnFrameEvent += OnSoulOut;

			lFxAnimTop.PlayStartAnim();
			lFxAnimFloor.PlayStartAnim();

			AudioManager.Instance.PlaySound(ESfx.SFX_Battle_Spell_SoulCrush.ToString());
		}

		protected override void RegisteredSpellDestroyed()
		{
			mActorList.Clear();

			GameController.Spell.Destroy(this);
		}

		#endregion

		#region Events

		private void OnSoulOut(FxAnim aSpellAnimation, string aName)
		{
			if (aName.Equals("fe_soulcrush_01"))
			{
				aSpellAnimation.transform.SetParent(null);

				mActorList = MonoSingleton<Battleground>.Instance.GetActorsEnemyInRange(mOwner,
					transform.position,
					mInfo.targetScale,
					ETagFilter.ANY,
					new[] {Tags.Minion, Tags.Trainer, Tags.Hideout});

				if (mActorList.Count > 0)
				{
					// Splitting keeps the total fixed: 90 damage over 3 targets is 30 each before
					// reduction, so more targets means less damage per target.
					var lDamagePerTarget = mDamageAmount/mActorList.Count;

					for (var i = 0; i < mActorList.Count; i++)
					{
						// These effect animations are taken straight from the pool and not
						// registered, so they do not keep the spell alive.
						var lFxAnimEffect = GameController.MGRFx.GetFromFxAnimPool(EFxAnim.SoulCrushEffect);
						lFxAnimEffect.transform.position = mActorList[i].transform.position;

						GameController.MGRFx.FxOffsetFront(lFxAnimEffect.transform);

						lFxAnimEffect.PlayStartAnim();

						var lDamageAmount = lDamagePerTarget - lDamagePerTarget*mActorList[i].Info.spellReduction;
						CommandFacade.Instance.DamageCommand(mActorList[i], lDamageAmount);
					}
				}

				// Removing the handler limits the hit to once per cast.
				aSpellAnimation.OnFrameEvent -= OnSoulOut;
			}
		}

		#endregion
	}
}
