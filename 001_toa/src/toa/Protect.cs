/*
 * Grants a damage-reduction buff to the caster's own actors while they are inside the area, never
 * to the hideout. The reduction is computed once from the card's quadratic stats. OnEnterActor
 * adds the buff, and OnLeaveActor and OnDone remove it by BuffProtect.BuffID.
 */
using com.garrarel.snowstorm.toa.statbuff.component.buff;
using FrimaEngine;
using UnityEngine;

namespace toa
{
	public class Protect : AoeSpell
	{
		private FxAnim mSpellAnim;
		private float mDamageReduction;

		#region Spell State

		public void Awake()
		{
			GameController.MGRFx.CreateFxAnimPool(EFxAnim.Protect);
			base.Awake();
		}

		protected override void Initialize()
		{
			base.Initialize();

			mDamageReduction = GetQuadraticValue(mInfo.statA, mInfo.statB, mInfo.statC, mCardLevel);

			mTargetSide = mOwner; //Never target hideout
			mCanTargetHideout = false;

			mSpellAnim = CreateFxAnim(EFxAnim.Protect);

			mSpellAnim.PlayStartAnim();

			ActivateTick();

			AudioManager.Instance.PlaySound(ESfx.SFX_Battle_Spell_Protect.ToString());
		}

		protected override void OnDone()
		{
			// Remove buff for all actor in area.
			for (var i = 0; i < mActorInArea.Count; i++)
			{
				if (mActorInArea[i] != null)
				{
					mActorInArea[i].Buffs.Remove(BuffProtect.BuffID);
				}
			}

			mSpellAnim.PlayEndAnim();

			AudioManager.Instance.StopSound(ESfx.SFX_Battle_Spell_Protect.ToString());
		}

		#endregion

		#region Specific Spell Behaviour

		protected override void OnTick()
		{
		}

		protected override void OnEnterActor(Actor aActor)
		{
			// statType decides whether mDamageReduction is applied as a percentage or a flat
			// amount.
			var lProtectBuff = FactoryBuff.CreateProtect(aActor, mDamageReduction, mInfo.statType == (int)EStatType.Percent);
			aActor.Buffs.Add(lProtectBuff);
		}

		protected override void OnLeaveActor(Actor aActor)
		{
			aActor.Buffs.Remove(BuffProtect.BuffID);
		}

		#endregion

		/// <summary>
		/// With no particle to clean up, the spell just returns to the manager once its one
		/// registered animation is gone.
		/// </summary>
		protected override void RegisteredSpellDestroyed()
		{
			GameController.Spell.Destroy(this);
		}
	}
}
