/*
 * Damages and slows the caster's opponents, hideout included, while they stay in the area.
 * Entering actors get a 50% slow buff, which leaving or OnDone removes. Each tick deals
 * DamagePerTick, cut by each target's spellReduction. Effects start in Initialize and stop in
 * OnDone, and the particle is force-destroyed once the registered animations are gone.
 */
using com.garrarel.snowstorm.toa.statbuff.component.buff;
using FrimaEngine;
using UnityEngine;

namespace toa
{
	public class IceBlizzard : AoeSpell
	{
		private FxAnim mSpellAnimFloor;
		private FxAnim mSpellAnimTop;
		private FxParticle mSpellFxParticle;

		#region Spell State

		public void Awake()
		{
			GameController.MGRFx.CreateFxAnimPool(EFxAnim.IceBlizzardTop);
			GameController.MGRFx.CreateFxAnimPool(EFxAnim.IceBlizzardFloor);
			GameController.MGRFx.CreateFxParticlePool(EFxParticle.IceBlizzard);
			base.Awake();
		}

		protected override void Initialize()
		{
			base.Initialize();

			// Targets the opposing side, unlike the support spells that target mOwner.
			mTargetSide = EPlayerUtils.GetOpponent(mOwner);
			mCanTargetHideout = true; //Hits hidout.

			mSpellAnimTop = CreateFxAnim(EFxAnim.IceBlizzardTop);
			mSpellAnimFloor = CreateFxAnim(EFxAnim.IceBlizzardFloor);

			GameController.MGRFx.FxOffsetFront(mSpellAnimTop.transform);

			mSpellAnimTop.PlayStartAnim();
			mSpellAnimFloor.PlayStartAnim();

			mSpellFxParticle = GameController.MGRFx.GetFromFxParticlePool(EFxParticle.IceBlizzard);
			mSpellFxParticle.transform.SetParent(transform);
			mSpellFxParticle.transform.localPosition = Vector3.zero;

			ActivateTick();

			AudioManager.Instance.PlaySound(ESfx.SFX_Battle_Spell_Blizzard.ToString());
		}

		protected override void OnDone()
		{
			for (var i = 0; i < mActorInArea.Count; i++)
			{
				if (mActorInArea[i] != null)
				{
					mActorInArea[i].Buffs.Remove(BuffBlizzardSlow.BuffID);
				}
			}

			mSpellAnimTop.PlayEndAnim();
			mSpellAnimFloor.PlayEndAnim();
			mSpellFxParticle.StopParticles();

			AudioManager.Instance.StopSound(ESfx.SFX_Battle_Spell_Blizzard.ToString());
		}

		#endregion

		#region Specific Spell Behaviour

		protected override void OnTick()
		{
			for (var i = 0; i < mActorInArea.Count; i++)
			{
				// Null entries in the area list are skipped here and in OnDone.
				if (mActorInArea[i] != null)
				{
					// Example: DamagePerTick 10 and spellReduction 0.25 give 10 - 2.5 = 7.5 damage
					// this tick; a reduction of 1 cancels it.
					var lDamageAmount = DamagePerTick - DamagePerTick*mActorInArea[i].Info.spellReduction;
					CommandFacade.Instance.DamageCommand(mActorInArea[i], lDamageAmount);
				}
			}
		}

		protected override void OnEnterActor(Actor aActor)
		{
			// A fixed -0.5 flagged as a percentage, not scaled by card level.
			var lBlizzard = FactoryBuff.CreateBlizzardSlow(aActor, -0.5f, true);
			aActor.Buffs.Add(lBlizzard);
		}

		protected override void OnLeaveActor(Actor aActor)
		{
			aActor.Buffs.Remove(BuffBlizzardSlow.BuffID);
		}

		#endregion

		protected override void RegisteredSpellDestroyed()
		{
			mSpellFxParticle.ForceDestroy();

			GameController.Spell.Destroy(this);
		}
	}
}
