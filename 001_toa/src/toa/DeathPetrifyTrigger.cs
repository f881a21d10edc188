/*
 * Lets the owner survive its first death by petrifying it, with the effect's stat as its health.
 * When it really dies, its death sound plays unless the kill is brutal.
 */
using UnityEngine;
using FrimaEngine;
using com.garrarel.snowstorm.toa.module.card.component.data;
using com.garrarel.snowstorm.toa.module.battleground.component.data;

namespace toa
{
	public class DeathPetrifyTrigger : EffectTrigger
	{
		private bool mExecuted;
		private float mHealthPetrify;
		
		public override void Init(Effect aEffectInfo)
		{
			mExecuted = false;
			mHealthPetrify = aEffectInfo.stat;
			mOwner.Health.OnBeforeDeath += OnPreDeath;
			mOwner.Health.OnAfterDeath += OnActorDeath;
		}

		private bool OnPreDeath()
		{
			// mExecuted allows the rescue only once. The next call unsubscribes and returns false,
			// so death goes ahead.
			if (!mExecuted && mOwner.Health.Value <= 0)
			{
				mExecuted = true;
				mOwner.Brain.Petrify(mHealthPetrify);
				return true; // prevent death
			}
            mOwner.Health.OnBeforeDeath -= OnPreDeath;
			return false;
		}

		private void OnActorDeath() {
			mOwner.Health.OnAfterDeath -= OnActorDeath;
			if (!mOwner.IsBrutalKill) {
				MonoSingleton<AudioManager>.Instance.PlaySound(SfxUtil.ValidateSfxName(mOwner.Info.sfxDeath));
			}
		}
	}
}
