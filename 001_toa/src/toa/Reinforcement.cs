/*
 * Summons two minions beside the cast point at a level derived from the card's stats, then frees
 * itself when its particle effect completes. Spawning runs only on the client whose current side
 * owns the spell, while every client plays the particle and sound. Spawn x positions are clamped
 * so minions stay between a battleground edge and the opponent trainer's position minus the
 * minion's attack range.
 */
using System.Collections.Generic;
using com.garrarel.snowstorm.toa.module.card.component.data;
using FrimaEngine;
using UnityEngine;

namespace toa
{
	public class Reinforcement : Spell
	{
		private int mLevel;
		private List<SSpawnInfo> mSpawnList = new List<SSpawnInfo>();

		#region Spell State

		public void Awake()
		{
			GameController.MGRFx.CreateFxParticlePool(EFxParticle.Reinforcement);

			mSpawnList.Add(new SSpawnInfo(new Vector3(0f, 0f, -1.5f), "570e6099002e1f0e00000064"));
			mSpawnList.Add(new SSpawnInfo(new Vector3(0f, 0f, 1.5f), "570e6099002e1f0e00000064"));

			base.Awake();
		}

		protected override void Initialize()
		{
			// Minion level, rounded to an integer, e.g. 2.6 becomes 3.
			mLevel = Mathf.RoundToInt(GetQuadraticValue(mInfo.statA, mInfo.statB, mInfo.statC, mCardLevel));

			var lFxParticle = GameController.MGRFx.GetFromFxParticlePool(EFxParticle.Reinforcement);
			lFxParticle.transform.SetParent(transform);
			lFxParticle.transform.localPosition = Vector3.zero;

			// This particle, not an FxAnim, decides when the spell returns to the pool, through
			// OnAnimCompleted.
			lFxParticle.OnParticleAnimCompleted += OnAnimCompleted;

			AudioManager.Instance.PlaySound(ESfx.SFX_Battle_Spell_Reinforcement.ToString());

			if (mOwner == Player.CurrentSide)
			{
				// Calc spawn position. This is a hack to prevent the player's summoning pointing to
				// the enemy trainer instead of the player's one.
				var lTrainerA = MonoSingleton<Battleground>.Instance.GetTrainer(Player.OpponentSide);
				var lMinionTemplate = MonoSingleton<DataManager>.Instance.GetActorTemplate("570e6099002e1f0e00000064");

				var lBattlegroundBound = MonoSingleton<Battleground>.Instance.GetBattlegroundLimit();
				lBattlegroundBound.x += MonoSingleton<Battleground>.Instance.gameObject.transform.position.x;
				lBattlegroundBound.y += MonoSingleton<Battleground>.Instance.gameObject.transform.position.x;

				var lMinX = 0f;
				var lMaxX = 0f;

				// Without an opposing trainer, only the battleground limits bound the spawn.
				if (lTrainerA == null)
				{
					lMinX = lBattlegroundBound.x;
					lMaxX = lBattlegroundBound.y;
				}
				else if (Player.CurrentSide == EPlayer.Player_02)
				{
					// For Player_02 the lower bound sits attack range past the opponent trainer,
					// e.g. trainer x 10 and range 2 give minX 12.
					var lPosition = lTrainerA.GetPosition(ECoordSpace.Global);
					lMinX = lPosition.x + lMinionTemplate.attackRange;
					lMaxX = lBattlegroundBound.y;
				}
				else
				{
					lMinX = lBattlegroundBound.x;
					// For the other side the cap sits attack range short of the trainer, e.g.
					// trainer x 10 and range 2 give maxX 8, so a spawn at 9 is clamped to 8.
					lMaxX = lTrainerA.GetPosition(ECoordSpace.Global).x - lMinionTemplate.attackRange;
				}

				var lOrigin = transform.position;
				for (var i = 0; i < mSpawnList.Count; i++)
				{
					var lInfo = mSpawnList[i];
					var lPosition = lInfo.mPos + lOrigin;
					lPosition.x = Mathf.Clamp(lPosition.x, lMinX, lMaxX);

					// The spell's own position moves with each spawn, but every offset is added
					// to the original cast point, which the spell returns to after the loop.
					transform.position = lPosition;

					CommandFacade.Instance.SpawnMinion(mOwner,
						lPosition,
						null,
						MonoSingleton<DataManager>.Instance.GetActorTemplate(mSpawnList[i].mTemplateID),
						mLevel);
				}
				transform.position = lOrigin;
			}
		}

		private void OnAnimCompleted(FxParticle aFxParticle)
		{
			aFxParticle.OnParticleAnimCompleted -= OnAnimCompleted;

			RegisteredSpellDestroyed();
		}

		protected override void RegisteredSpellDestroyed()
		{
			GameController.Spell.Destroy(this);
		}

		#endregion

		/// <summary>
		/// One spawn: an offset added to the cast point, plus an actor template ID that is looked
		/// up at spawn time.
		/// </summary>
		private struct SSpawnInfo
		{
			public Vector3 mPos;
			public string mTemplateID;

			public SSpawnInfo(Vector3 aPos, string aTemplateID)
			{
				mPos = aPos;
				mTemplateID = aTemplateID;
			}
		}
	}
}
