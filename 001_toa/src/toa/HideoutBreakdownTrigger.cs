/*
 * Drives a hideout's damaged and destroyed visuals. Once the owner is ready it watches damage, and
 * the first time health is above zero but at or below the configured percentage, both the main
 * animation and the front part switch to idle_02 and the damage handler detaches. On death it
 * plays the template's death sound, the death animation on both parts, and three explosions 0.3
 * seconds apart around the owner. The owner is cast to Hideout, so it has to be one.
 */
using System.Collections;
using UnityEngine;
using com.garrarel.snowstorm.toa.module.card.component.data;

using FrimaEngine;

namespace toa
{
    public class HideoutBreakdownTrigger : EffectTrigger
    {
        private float mPercentageHealth;
        /// <summary>
        /// Radius of the random scatter around the explosion anchor point.
        /// </summary>
        private float mDeathFxSpawnRadius = 2.0f;
        public HideoutBreakdownTrigger()
        {

        }

        public override void Init(com.garrarel.snowstorm.toa.module.card.component.data.Effect aEffectInfo)
        {
            mPercentageHealth = aEffectInfo.stat;
            mOwner.OnReady += OnActorReady;
        }

        private void OnActorReady()
        {
            mOwner.Health.OnDamage += OnHealthHaveChanged;
            mOwner.Health.OnAfterDeath += OnDeath;
            mOwner.OnReady -= OnActorReady;
        }

		void OnDeath()
		{
			ActorTemplate template = MonoSingleton<DataManager>.Instance.GetActorTemplate(mOwner.ActorTemplateId);
			MonoSingleton<AudioManager>.Instance.PlaySound(template.sfxDeath);
			mOwner.UMCAnimation.Play("death");
			(mOwner as Hideout).GetFrontPart().Play("death");

			mOwner.Health.OnAfterDeath -= OnDeath;

			mOwner.StartCoroutine(PlayDeathFx());
        }

		private IEnumerator PlayDeathFx()
		{
			CreateDeathFx();
			yield return new WaitForSeconds(0.3f);
			CreateDeathFx();
			yield return new WaitForSeconds(0.3f);
			CreateDeathFx();
		}

		private void CreateDeathFx()
		{
			FxParticle tDeathParticle = GameController.MGRFx.GetFromFxParticlePool(EFxParticle.Explosion_Basic);
			tDeathParticle.transform.SetParent(mOwner.transform);
			Vector3 tOffset = new Vector3 (0.0f, 2.0f, 0.0f);
			// Each explosion is parented to the owner, 2 units above its origin plus a random
			// point inside a sphere of mDeathFxSpawnRadius.
			tDeathParticle.transform.localPosition = tOffset + Random.insideUnitSphere * mDeathFxSpawnRadius;		
		}

        private void OnHealthHaveChanged(float aValue)
        {
            // Requiring health above zero leaves the killing blow to the death handler instead of
            // this switch.
            if (mOwner.Health.Value > 0 && mOwner.Health.HealthPercentage() <= mPercentageHealth)
            {
                mOwner.UMCAnimation.Play("idle_02");
                (mOwner as Hideout).GetFrontPart().Play("idle_02");

                mOwner.Health.OnDamage -= OnHealthHaveChanged;
            }
        }

        public override void Clean()
        {
            mOwner.Health.OnDamage -= OnHealthHaveChanged;
            mOwner.Health.OnAfterDeath -= OnDeath;
        }


    }
}
