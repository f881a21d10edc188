using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace toa
{
	/// <summary>
	/// Timed effect on one actor. Reference buffs count stacks and end only when the count reaches
	/// zero; other types end on the first Deactivate.
	/// </summary>
	public abstract class Buff
	{
		protected Actor mTarget;
		protected float mTimerDelay;

		private EBuffType mBuffType;
		private float mElapsedTime;
		private float mIntervals;
		private bool mIsActive;
		private string mName;
		private int mReferenceCount;
		private List<FxAnim> mFxAnimationList = new List<FxAnim>(0);
		private bool mTimerStop;

		public Buff(EBuffType aBuffType, string aName)
		{
			mBuffType = aBuffType;
			mName = aName;
			mReferenceCount = 1;
		}

		public EBuffType BuffType { get { return this.mBuffType; } }
		public string Name { get { return this.mName; } }
		public int References { get { return this.mReferenceCount; } }

		// Activate this buff on the current target
		public void Activate()
		{
			mIsActive = true;
			OnActivate();

			// With no positive delay, the buff lasts until it is deactivated.
			if (mTimerDelay > 0)
			{
				StartTimer();
			}
		}
		
		abstract protected void OnActivate();

		// Add reference to this buff instance
		public void AddReference()
		{
			mReferenceCount++;
		}

		/// <summary>
		/// Stops the timer and releases FX without calling OnDeactivate; the count goes back to 1
		/// and mIsActive is left as it was.
		/// </summary>
		public void Clear()
		{
			mTimerStop = true;
			mReferenceCount = 1;

			// Delete all FX attached to this buff
			if (mFxAnimationList != null)
			{
				for (int i = 0; i < mFxAnimationList.Count; ++i)
				{
					if (mFxAnimationList[i])
					{
						mFxAnimationList[i].DestroyAnimation();
					}
				}
				mFxAnimationList.Clear();
			}

			OnClear();
		}

		// Deactivate the buff from the current target.
		public int Deactivate()
		{
			// Returns the remaining references; for non-reference buffs this is always 0.
			if (mBuffType == EBuffType.Reference)
			{
				mReferenceCount--;
				if (mReferenceCount <= 0)
				{
					mIsActive = false;
					mTimerStop = true;
					OnDeactivate();
				}
				return mReferenceCount;
			}

			mIsActive = false;
			mTimerStop = true;
			OnDeactivate();
			return 0;
		}

		abstract protected void OnDeactivate();

		protected virtual void OnReset() {	}

		public bool IsActive() { return mIsActive; }

		// Reset the timer
		public void Reset()
		{
			// Restarts the running duration; the interval phase is kept.
			mElapsedTime = 0f;
			OnReset();
		}

		// Set target for this buff
		public void SetTarget(Actor aTarget) {	mTarget = aTarget; }

		// Set the timer duration and intervals before ticks
		public void SetTimer(float aDelay, float aInterval = 0f)
		{
			mTimerDelay = aDelay;
			mIntervals = aInterval;
		}

		// Show or hide the FX of this buff
		public virtual void Show(bool aShow)
		{
			for (int i = 0; i < mFxAnimationList.Count; ++i)
			{
				if (mFxAnimationList[i]) { mFxAnimationList[i].Show(aShow); }
			}
		}

		public virtual void Update() { }

		protected FxAnim CreateFxAnim(EFxAnim aFxAnim)
		{
			FxAnim aNewFxAnim = GameController.MGRFx.GetFromFxAnimPool(aFxAnim);
			// Parented at the target's origin so the FX follows it.
			aNewFxAnim.transform.SetParent(mTarget.transform);
			aNewFxAnim.transform.localPosition = Vector3.zero;
			mFxAnimationList.Add(aNewFxAnim);
			return aNewFxAnim;
		}

		virtual protected void OnClear() { }

		virtual protected void OnTicks() { }

		protected void StartTimer()
		{
			if (mTimerDelay > 0)
			{
				// Runs on the target, so the timer ends if the target object is deactivated or
				// destroyed.
				mTarget.StartCoroutine(WaitBuffTimer());
			}
		}

		private IEnumerator WaitBuffTimer()
		{
			mElapsedTime = 0f;
			mTimerStop = false;

			// Starting at mIntervals makes the first tick fire on the first unpaused frame. With
			// delay 3 and interval 1, ticks fire at about 0, 1 and 2 seconds, then the buff ends.
			float tIntervalElapsed = mIntervals;
			while (mElapsedTime < mTimerDelay)
			{
				// Break timer if it's stopped
				if (mTimerStop) { break; }

				// Only add to the parts below if the game is not paused
				if (!GameController.mGamePaused)
				{
					tIntervalElapsed += Time.deltaTime;

					if (tIntervalElapsed >= mIntervals)
					{
						// Ticks and add the time to the main timer
						OnTicks();

						if (mIntervals > 0)
						{
							mElapsedTime += mIntervals;
						}
						else
						{
							mElapsedTime += tIntervalElapsed;
						}
						tIntervalElapsed = 0f;
					}
				}

				yield return null;
			}

			// Only deactivate the buff if it's not stopped manually
			if (!mTimerStop)
			{
				// Forces the count to 1 so an expiring Reference buff ends fully instead of losing
				// one stack.
				mReferenceCount = 1;
				Deactivate();
			}
		}
	}
}
