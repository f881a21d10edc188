/*
 * When the owner dies by anything but a brutal kill, this plays the frost blast top and floor
 * animations at its position. It then gives each enemy in range tagged Minion or Trainer a frost
 * buff lasting the effect's duration. CreateFxPool has to run before any death so the pools hold
 * these animations. NAME is the key the factory registers this class under.
 */
using UnityEngine;
using FrimaEngine;
namespace toa {
    public class DeathFreeze : EffectTrigger {
        public const string NAME = "Effect_Undead_Infantry_05_DeathFreeze";
        private float mRange;
        private float mDuration;

		public static void CreateFxPool() {
			GameController.MGRFx.CreateFxAnimPool(EFxAnim.FrostBlastEffect);
			GameController.MGRFx.CreateFxAnimPool(EFxAnim.FrostBlastFloor);
			GameController.MGRFx.CreateFxAnimPool(EFxAnim.FrostBlastTop);
		}


		public override void Init(com.garrarel.snowstorm.toa.module.card.component.data.Effect aEffectInfo) {
			mDuration = aEffectInfo.duration;
			mRange = aEffectInfo.range;
			mOwner.Health.OnAfterDeath += OnActorDeath;
        }

        private void OnActorDeath()
        {
			mOwner.Health.OnAfterDeath -= OnActorDeath;
			if (!mOwner.IsBrutalKill) {
				FxAnim lFX = GameController.MGRFx.GetFromFxAnimPool(EFxAnim.FrostBlastTop);
				lFX.transform.position = mOwner.GetPosition();
				lFX.PlayStartAnim();
				lFX = GameController.MGRFx.GetFromFxAnimPool(EFxAnim.FrostBlastFloor);
				lFX.transform.position = mOwner.GetPosition();
				lFX.PlayStartAnim();

				System.Collections.Generic.List<Actor> lTargets = MonoSingleton<Battleground>.Instance.GetActorsEnemyInRange(
					mOwner, mRange, ETagFilter.ANY, Tags.Minion, Tags.Trainer);
				if (lTargets != null) {
					for (int i = 0; i < lTargets.Count; ++i) {
						Buff lBuff = FactoryBuff.CreateFrostBuff(lTargets[i], mDuration);
						lTargets[i].Buffs.Add(lBuff);
					}
				}
			}
        }
    }
}
