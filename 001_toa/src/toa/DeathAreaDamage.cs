/*
 * When the owner dies by anything but a brutal kill, this plays an explosion and a camera shake.
 * It then sends a damage command, with the effect's stat as the amount, to every enemy in range
 * tagged Ground.
 */
using UnityEngine;
using FrimaEngine;
using com.garrarel.snowstorm.toa.module.card.component.data;
using System.Collections.Generic;

namespace toa
{
    public class DeathAreaDamage : EffectTrigger
    {
        private float mDamage;
        private float mRange;

		public override void Init(Effect aEffectInfo) {
			mDamage = aEffectInfo.stat;
			mRange = aEffectInfo.range;
			mOwner.Health.OnAfterDeath += OnActorDeath;
        }

		private void OnActorDeath() {
			// It unsubscribes first, so the blast fires only once per owner.
			mOwner.Health.OnAfterDeath -= OnActorDeath;

			if (!mOwner.IsBrutalKill) {
				FxManager.ExplosionFX(mOwner.Faction, mOwner.GetPosition());
				
				MonoSingleton<Battleground>.Instance.CameraShake(
					new Vector3(0.2f, 0.2f, 0.2f), 0.5f, 0.2f, -1);

				List<Actor> lActorList = MonoSingleton<Battleground>.Instance.GetActorsEnemyInRange(
					mOwner, mRange, ETagFilter.ALL, Tags.Ground);
				
				for (int i = 0; i < lActorList.Count; ++i) {
					MonoSingleton<CommandFacade>.Instance.DamageCommand(lActorList[i], mDamage);
				}
			}
        }

    }
}
