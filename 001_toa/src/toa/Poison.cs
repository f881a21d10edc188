/*
 * Applies a damage-over-time buff to every enemy minion and trainer in range at cast time;
 * hideouts are excluded. Damage is the rounded quadratic stat, handed to each buff along with the
 * template duration. The spell itself only plays its top and floor animations and returns to the
 * manager once both are destroyed.
 */
using System.Collections.Generic;
using FrimaEngine;
using UnityEngine;

namespace toa
{
	public class Poison : Spell
	{
		private float mDamageAmount;
		private List<Actor> mActorList = new List<Actor>();

		#region Spell State

		public void Awake()
		{
			GameController.MGRFx.CreateFxAnimPool(EFxAnim.PoisonTop);
			GameController.MGRFx.CreateFxAnimPool(EFxAnim.PoisonFloor);
			GameController.MGRFx.CreateFxAnimPool(EFxAnim.PoisonEffect);

			base.Awake();
		}

		protected override void Initialize()
		{
			mDamageAmount = Mathf.Round(GetQuadraticValue(mInfo.statA, mInfo.statB, mInfo.statC, mCardLevel));

			var lSpellAnimTop = CreateFxAnim(EFxAnim.PoisonTop);

			// Shifts the top animation 0.1 units back along the camera's forward axis, toward the
			// viewer.
			var lCameraDirection = MonoSingleton<Battleground>.Instance.ActiveCamera.transform.forward*-0.1f;
			lSpellAnimTop.transform.position += lCameraDirection;

			var lSpellAnimFloor = CreateFxAnim(EFxAnim.PoisonFloor);

			lSpellAnimTop.PlayStartAnim();
			lSpellAnimFloor.PlayStartAnim();

			mActorList.Clear();
			mActorList = MonoSingleton<Battleground>.Instance.GetActorsEnemyInRange(mOwner,
				transform.position,
				mInfo.targetScale,
				ETagFilter.ANY,
				new[] {Tags.Minion, Tags.Trainer});

			if (mActorList.Count > 0)
			{
				for (var i = 0; i < mActorList.Count; i++)
				{
					// The buff deals the damage over mInfo.duration; this spell deals none
					// directly.
					var lPoisonBuff = FactoryBuff.CreatePoisonBuff(mActorList[i], mInfo.duration, mDamageAmount);
					mActorList[i].Buffs.Add(lPoisonBuff);
				}
			}

			AudioManager.Instance.PlaySound(ESfx.SFX_Battle_Spell_PoisonBomb.ToString());
		}

		protected override void RegisteredSpellDestroyed()
		{
			mActorList.Clear();

			GameController.Spell.Destroy(this);
		}

		#endregion
	}
}
