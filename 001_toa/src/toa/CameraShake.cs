using FrimaEngine;
using UnityEngine;

namespace toa
{
    /// <summary>
    /// Shakes the camera it sits on: each frame, for the given time, the camera is offset along
    /// the shake direction by a random amount up to the current strength, and the offset is taken
    /// back the next frame, so whatever else moves the camera is kept.
    /// </summary>
    public class CameraShake : UnityBehaviour
    {
        private Vector3 mDirection;
        private float mMaxOffset;
        private float mDuration;
        private float mElapsed;
        private float mPercentDecayPerSec;
        private float mStrength;
        private Vector3 mCurrentOffset = Vector3.zero;
        private bool mIsShaking = false;

        /// <summary>
        /// aDirection scales the offset per axis (e.g. (0, 0.2, 0) shakes up and down only), and
        /// aMaxShakeOffset is the largest offset at full strength. With aPercentDecayPerSec below
        /// 0 the strength falls linearly to 0 over aTime; otherwise it loses that percentage each
        /// second (50 halves it every second) and the shake still stops after aTime. A new shake
        /// replaces the one in progress.
        /// </summary>
        public void Shake(Vector3 aDirection, float aMaxShakeOffset, float aTime, float aPercentDecayPerSec = -1f)
        {
            RemoveOffset();
            mDirection = aDirection;
            mMaxOffset = aMaxShakeOffset;
            mDuration = aTime;
            mPercentDecayPerSec = aPercentDecayPerSec;
            mElapsed = 0f;
            mStrength = 1f;
            mIsShaking = aTime > 0f;
        }

        public void LateUpdate()
        {
            if (!mIsShaking)
            {
                return;
            }

            RemoveOffset();

            mElapsed += Time.deltaTime;
            if (mElapsed >= mDuration)
            {
                mIsShaking = false;
                return;
            }

            if (mPercentDecayPerSec < 0f)
            {
                mStrength = 1f - (mElapsed / mDuration);
            }
            else
            {
                mStrength *= Mathf.Pow(Mathf.Clamp01(1f - mPercentDecayPerSec / 100f), Time.deltaTime);
            }

            float tAmount = mMaxOffset * mStrength;
            mCurrentOffset = new Vector3(
                mDirection.x * Random.Range(-tAmount, tAmount),
                mDirection.y * Random.Range(-tAmount, tAmount),
                mDirection.z * Random.Range(-tAmount, tAmount));
            transform.localPosition += mCurrentOffset;
        }

        public void OnDisable()
        {
            RemoveOffset();
            mIsShaking = false;
        }

        private void RemoveOffset()
        {
            transform.localPosition -= mCurrentOffset;
            mCurrentOffset = Vector3.zero;
        }
    }
}
