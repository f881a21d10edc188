/*
 * Tracks current and maximum health for one Actor, keeping current health between 0 and the
 * maximum. Every change calls Notify, which broadcasts OnHealthChanged to the GameObject and, for
 * a Trainer or Hideout owner, dispatches a global health event. Damage is scaled by
 * DamageDealAmplifier. At zero health, OnDeath lets OnBeforeDeath keep the actor alive, unless the
 * kill is brutal; otherwise it marks the actor dead and raises OnAfterDeath. Set must run before
 * damage or death, because Notify and OnDeath read mOwner.
 */
using UnityEngine;
using FrimaEngine;

namespace toa
{
	public class ActorHealth : UnityBehaviour
	{
		public delegate void HealthDefaultDelegate();
		public event HealthDefaultDelegate OnAfterDeath;
		public delegate bool HealthPreDeathDelegate();
		public event HealthPreDeathDelegate OnBeforeDeath;
		public delegate void HealthChangedDelegate(float aHealth);
		public event HealthChangedDelegate OnDamage;

		public FloatModifier DamageDealAmplifier { get; protected set; }
		public float Value { get { return mCurrentHealth; } }
		public bool IsDead { get { return mIsDead; } }

		[SerializeField]
		private bool m_GodMode = false;

		private float mMaximumHealth = 0f;
		private float mCurrentHealth = 0f;
		private bool mIsDead = false;
		private Actor mOwner;

		public ActorHealth()
		{
			// The amplifier starts from a base of 1.
			DamageDealAmplifier = new FloatModifier(1f);
		}

		public void Kill()
		{
			mCurrentHealth = 0;
			Notify();
			if (!mIsDead)
			{
				OnDeath();
			}
		}

		public void Set(Actor aActor, float aMaximumHealth)
		{
			mOwner = aActor;
			mMaximumHealth = aMaximumHealth;
			mCurrentHealth = aMaximumHealth;
			Notify();
		}

		public float HealthPercentage()
		{
			if (mMaximumHealth > 0f)
			{
				return mCurrentHealth / mMaximumHealth;
			}
			else
			{
				return 0f;
			}
		}

		public float GetMaximum()
		{
			return mMaximumHealth;
		}

		public void SetHealth(float aValue)
		{
			mCurrentHealth = Mathf.Clamp(aValue, 0, mMaximumHealth);
			Notify();
		}

		public void TakeDamage(float aDamage)
		{
			// For example, 20 damage with an amplifier value of 1.5 deals 30. Health of 25 then
			// clamps to 0 and OnDeath runs; OnDamage is not raised on the hit that causes death.
			float tDamageDealt = aDamage * DamageDealAmplifier.GetValue();
			mCurrentHealth = Mathf.Clamp(mCurrentHealth - tDamageDealt, 0, mMaximumHealth);
			Notify();
			if (mCurrentHealth <= 0f && !mIsDead)
			{
				OnDeath();
			}
			else if (OnDamage != null)
			{
				OnDamage(tDamageDealt);
			}
		}

		public void Heal(float aAmount)
		{
			mCurrentHealth = Mathf.Clamp(mCurrentHealth + aAmount, 0, mMaximumHealth);
			Notify();
		}

		public void BrutalKill()
		{
			// Deals the maximum health, scaled by the amplifier, as normal damage.
			TakeDamage(mMaximumHealth);
		}

		private void OnDeath()
		{
			bool tDoKill = false;

			mCurrentHealth = 0;

			if (!mOwner.IsBrutalKill && OnBeforeDeath != null)
			{
				// A true result keeps the actor alive at 0 health with IsDead still false, so a
				// later hit can trigger OnDeath again.
				tDoKill = OnBeforeDeath();
			}

			if (!tDoKill)
			{
				mIsDead = true;
				if (OnAfterDeath != null)
				{
					OnAfterDeath();
				}
			}
		}

		private void Notify()
		{
			// DontRequireReceiver lets the broadcast succeed when no component handles
			// OnHealthChanged.
			gameObject.BroadcastMessage("OnHealthChanged", mCurrentHealth, SendMessageOptions.DontRequireReceiver);
			
			if (mOwner is Trainer || mOwner is Hideout)
			{
				MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnTrainerHealthUpdated, mOwner.PlayerSide, mCurrentHealth);
			}
		}
	}
}
