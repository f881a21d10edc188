/*
 * Applies a speed buff to the caster's own actors while they stand in the spell's area, with top,
 * floor and particle effects playing meanwhile. AoeSpell reports actors entering and leaving the
 * area, and each event adds or removes the buff by its ID. OnDone strips the buff from anyone
 * still inside and ends the effects. The bonus is computed once from the card's quadratic stats at
 * the card level.
 */
using com.garrarel.snowstorm.toa.statbuff.component.buff;
using FrimaEngine;
using UnityEngine;

namespace toa
{
	public class Haste : AoeSpell
	{
		private FxAnim mSpellAnimFloor;
		private FxAnim mSpellAnimTop;
		private FxParticle mSpellFxParticle;
		private float mSpeedBonus;

		#region Spell State

		public void Awake()
		{
			GameController.MGRFx.CreateFxAnimPool(EFxAnim.HasteTop);
			GameController.MGRFx.CreateFxAnimPool(EFxAnim.HasteFloor);
			GameController.MGRFx.CreateFxParticlePool(EFxParticle.Haste);
			base.Awake();
		}

		protected override void Initialize()
		{
			base.Initialize();

			// Example: statA 0, statB 5 and statC 10 at level 3 give 25; statType decides in
			// OnEnterActor whether this is a flat or percentage bonus.
			mSpeedBonus = GetQuadraticValue(mInfo.statA, mInfo.statB, mInfo.statC, mCardLevel);

			mTargetSide = mOwner; //Never hits hideout.

			mSpellAnimTop = CreateFxAnim(EFxAnim.HasteTop);
			mSpellAnimFloor = CreateFxAnim(EFxAnim.HasteFloor);

			GameController.MGRFx.FxOffsetFront(mSpellAnimTop.transform);

			mSpellAnimTop.PlayStartAnim();
			mSpellAnimFloor.PlayStartAnim();

			mSpellFxParticle = GameController.MGRFx.GetFromFxParticlePool(EFxParticle.Haste);
			mSpellFxParticle.transform.SetParent(transform);
			mSpellFxParticle.transform.localPosition = Vector3.zero;

			ActivateTick();

			AudioManager.Instance.PlaySound(ESfx.SFX_Battle_Spell_Haste.ToString());
		}

		protected override void OnDone()
		{
			// Remove buff for all actor in area.
			for (var i = 0; i < mActorInArea.Count; i++)
			{
				if (mActorInArea[i] != null)
				{
					mActorInArea[i].Buffs.Remove(BuffHaste.BuffID);
				}
			}

			mSpellAnimTop.PlayEndAnim();
			mSpellAnimFloor.PlayEndAnim();
			mSpellFxParticle.StopParticles();

			AudioManager.Instance.StopSound(ESfx.SFX_Battle_Spell_Haste.ToString());
		}

		#endregion

		#region Specific Spell Behaviour

		/// <summary>
		/// Left empty because the whole effect lives in the buff added on entry.
		/// </summary>
		protected override void OnTick()
		{
		}

		protected override void OnEnterActor(Actor aActor)
		{
			var lHaste = FactoryBuff.CreateHaste(aActor, mSpeedBonus, mInfo.statType == (int)EStatType.Percent);
			aActor.Buffs.Add(lHaste);
		}

		protected override void OnLeaveActor(Actor aActor)
		{
			aActor.Buffs.Remove(BuffHaste.BuffID);
		}

		#endregion

		protected override void RegisteredSpellDestroyed()
		{
			// The particle is not in the registered animation list, so it is torn down here before
			// the spell goes back to the manager.
			mSpellFxParticle.ForceDestroy();

			GameController.Spell.Destroy(this);
		}
	}
}
