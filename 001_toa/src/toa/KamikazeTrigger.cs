/*
 * Makes the owner explode as it is about to die. Unless the kill is brutal, it plays sound, an
 * explosion effect and a camera shake, then deals the owner's rounded damage to each enemy within
 * its area range that is tagged Ground or Hideout. The handler always returns false.
 */
using UnityEngine;

namespace toa
{
    using System.Collections.Generic;
    using FrimaEngine;

    public class KamikazeTrigger : EffectTrigger
    {
        public KamikazeTrigger()
        {

        }

        public override void Init(com.garrarel.snowstorm.toa.module.card.component.data.Effect aEffectInfo)
        {
            mOwner.Health.OnBeforeDeath += OnActorDeath;
            mOwner.Tag.AddTag(Tags.Kamikaze);
        }

        /// <summary>
        /// Virtual so a subclass can replace the sound, effect and shake while keeping the damage.
        /// </summary>
        protected virtual void PlayDeathAnimation()
        {
	        MonoSingleton<FrimaEngine.AudioManager>.Instance.PlaySound(SfxUtil.ValidateSfxName(mOwner.Info.sfxDeath));
            FxManager.ExplosionFX(mOwner.Faction, mOwner.GetPosition(ECoordSpace.Global));
			MonoSingleton<Battleground>.Instance.CameraShake(new Vector3(0.2f,0.2f,0.2f), 1f, 0.35f, -1f);
        }

        bool OnActorDeath()
        {
            // Detaching first means a repeated death notice cannot trigger a second explosion.
            mOwner.Health.OnBeforeDeath -= OnActorDeath;
            if (mOwner.IsBrutalKill == false)
            {
                PlayDeathAnimation();

                List<Actor> tTargets = MonoSingleton<Battleground>.Instance.GetActorsEnemyInRange(mOwner, mOwner.Info.areaRange,
                    ETagFilter.ANY, new string[] { Tags.Ground, Tags.Hideout });
                
                for (int i = 0; i < tTargets.Count; ++i)
                {
                    MonoSingleton<CommandFacade>.Instance.DamageCommand(tTargets[i], mOwner.Damage.GetRoundedValue());
                }
            }

	        return false;
        
        }

    }
}
