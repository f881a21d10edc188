using UnityEngine;

namespace toa
{
	/// <summary>
	/// Tutorial finger that shows a drag: it slides from a start to an end world position at a
	/// given speed, then, when looping, waits a moment at the end and starts over from the start.
	/// </summary>
	public class TutorialFingerDrag : MonoBehaviour
	{
		/// <summary>
		/// World units per second, used when StartAnim is given no positive speed.
		/// </summary>
		[SerializeField]
		private float m_DefaultSpeed = 6.0f;
		/// <summary>
		/// Seconds the finger rests on the end position before a loop starts over.
		/// </summary>
		[SerializeField]
		private float m_PauseAtEnd = 0.5f;

		private Vector3 mStartPosition;
		private Vector3 mEndPosition;
		private bool mIsLooping;
		private float mSpeed;
		private float mPauseTimer;
		private bool mIsPlaying;

		/// <summary>
		/// Places the finger on aStart and slides it to aEnd at aSpeed world units per second.
		/// </summary>
		public void StartAnim(Vector3 aStart, Vector3 aEnd, bool aIsLooping, float aSpeed)
		{
			mStartPosition = aStart;
			mEndPosition = aEnd;
			mIsLooping = aIsLooping;
			mSpeed = aSpeed > 0.0f ? aSpeed : m_DefaultSpeed;
			mPauseTimer = 0.0f;
			mIsPlaying = true;

			transform.position = mStartPosition;
		}

		private void Update()
		{
			if (!mIsPlaying)
			{
				return;
			}

			if (mPauseTimer > 0.0f)
			{
				mPauseTimer -= Time.deltaTime;
				if (mPauseTimer <= 0.0f)
				{
					transform.position = mStartPosition;
				}
				return;
			}

			Vector3 lToEnd = mEndPosition - transform.position;
			float lStep = mSpeed * Time.deltaTime;

			if (lToEnd.magnitude > lStep)
			{
				transform.position += lToEnd.normalized * lStep;
			}
			else
			{
				transform.position = mEndPosition;

				if (mIsLooping)
				{
					// A zero pause still restarts on the next frame, so the end position is shown.
					mPauseTimer = Mathf.Max(m_PauseAtEnd, Mathf.Epsilon);
				}
				else
				{
					mIsPlaying = false;
				}
			}
		}
	}
}
