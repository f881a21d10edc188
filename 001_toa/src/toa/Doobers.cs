/*
 * Plays a reward burst. Play spawns copies of a prefab at a container and tweens them outward to
 * random points within a radius over the spawn duration. It then flies each one to the ending
 * point, starting each flight m_PauseDelay seconds after the previous one. Each arrival raises
 * OnDooberArrive with that doober's share of the value, destroys the object and can play a sound.
 * After the last arrival, OnAllDooberDone fires and Play accepts a new run; calls made while a run
 * is active are ignored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FrimaEngine;
using UnityEngine;

namespace toa
{
    public class Doobers : UnityBehaviour
    {
        public delegate void DooberDelegate();
        public delegate void DooberGenericDelegate(int aValue);

        [SerializeField]
        private int m_DooberCount;

        [SerializeField]
        private float m_SpawnDuration = 1f;

        [SerializeField]
        private float m_TweenDuration = 1f;

        [SerializeField]
        private GameObject m_DooberPrefab;

        [SerializeField]
        private Transform m_EndingPoint;

        [SerializeField]
        private EInterpolation m_IntroTweenX;

        [SerializeField]
        private EInterpolation m_IntroTweenY;

        [SerializeField]
        private float m_PauseDelay = 0f;

        [SerializeField]
        private float m_SpawnRadius;

        [SerializeField]
        private EInterpolation m_TweenX;

        [SerializeField]
        private EInterpolation m_TweenY;

        /// <summary>
        /// Parent for spawned doobers, created in Awake as a child of this object at its local
        /// origin.
        /// </summary>
        private GameObject mContainer;
        /// <summary>
        /// Counts arrivals in the current run and is reset when the intro coroutine starts.
        /// </summary>
        private int mDeletedCount;
        private List<DooberStruct> mDoobers;
        private Tween.InterpolationDelegate mXIntroDelegate;
        private Tween.InterpolationDelegate mXTweenDelegate;
        private Tween.InterpolationDelegate mYIntroDelegate;
        private Tween.InterpolationDelegate mYTweenDelegate;
        private bool mStarted;

        /// <summary>
        /// Once set by PlaySoundOnDestination, it stays on for later runs.
        /// </summary>
        private bool mPlaySoundOnDooberCompleted = false;
        private ESfx mSoundToPlayOnDooberCompleted;

        public event DooberDelegate OnAllDooberDone;

        public event DooberGenericDelegate OnDooberArrive;

        protected void OnDestroy()
        {
            base.OnDestroy();

            OnAllDooberDone = null;
            OnDooberArrive = null;

            mYTweenDelegate = null;
            mYIntroDelegate = null;
            mXTweenDelegate = null;
            mXIntroDelegate = null;

            mDoobers.Clear();
            mDoobers = null;
        }

        public void PlaySoundOnDestination(ESfx aSoundToPlay)
        {
            mPlaySoundOnDooberCompleted = true;
            mSoundToPlayOnDooberCompleted = aSoundToPlay;
        }

        public void Play(int aDooberCount, int aTotalValue)
        {
            if (!mStarted)
            {
                // Integer division: a total of 10 over 3 doobers gives 3 each, so the remainder is
                // never reported, and a count of 0 throws DivideByZeroException.
                int lValue = aTotalValue / aDooberCount;
                Spawn(aDooberCount, m_SpawnRadius, lValue);
                mStarted = true;
                // The delegates are chosen before the coroutine starts moving anything.
                mXIntroDelegate = Tween.SelectTween(m_IntroTweenX);
                mYIntroDelegate = Tween.SelectTween(m_IntroTweenY);
                mXTweenDelegate = Tween.SelectTween(m_TweenX);
                mYTweenDelegate = Tween.SelectTween(m_TweenY);

                StartCoroutine(WaitForTransitionComplete());
            }
        }

        /// <summary>
        /// The interpolation arguments are time, start, distance and duration; a null delegate
        /// leaves that world axis at 0.
        /// </summary>
        private void MoveDoober(DooberStruct aDoober, float aTime, float aDuration, Vector3 aStart, Vector3 aDistance, Tween.InterpolationDelegate aXInterpolation, Tween.InterpolationDelegate aYInterpolation)
        {
            Vector3 lPosition = new Vector3();
            if (aXInterpolation != null)
            {
                lPosition.x = aXInterpolation(aTime, aStart.x, aDistance.x, aDuration);
            }
            if (aYInterpolation != null)
            {
                lPosition.y = aYInterpolation(aTime, aStart.y, aDistance.y, aDuration);
            }

            aDoober.Object.transform.position = lPosition;

            Vector3 lPos = aDoober.Object.transform.localPosition;
            // Local z is forced to -100 every frame, so the z part of the start positions and
            // distances has no effect.
            lPos.z = -100;
            aDoober.Object.transform.localPosition = lPos;
        }

        private void Spawn(int aSpawnCount, float aSpawnRadius, int aValue)
        {
            // Reseeds Unity's global Random from the current millisecond, which affects every
            // other user of UnityEngine.Random.
            UnityEngine.Random.seed = DateTime.Now.Millisecond;

            mDoobers.Clear();
                        
            for (int i = 0; i < aSpawnCount; ++i)
            {
                var lNewDoober = Instantiate(m_DooberPrefab);

                lNewDoober.transform.SetParent(mContainer.transform);
                lNewDoober.transform.position = mContainer.transform.position;
                lNewDoober.transform.localScale = m_DooberPrefab.transform.localScale;
                lNewDoober.name = "doober_" + i;
                var doober = new DooberStruct();
                doober.Object = lNewDoober;
                doober.IntroStartPosition = mContainer.transform.position;
                // The offset lies within a sphere of the spawn radius; with a radius of 2, each
                // doober lands up to 2 units from the container.
                doober.IntroEndPosition = mContainer.transform.position + UnityEngine.Random.insideUnitSphere * aSpawnRadius;
                doober.IntroDistance = doober.IntroEndPosition - doober.IntroStartPosition;

                doober.TweenStartPosition = doober.IntroEndPosition;
                // The ending position is captured at spawn, so if m_EndingPoint moves later,
                // doobers still fly to the old spot.
                doober.TweenEndPosition = m_EndingPoint.transform.position;
                doober.TweenDistance = doober.TweenEndPosition - doober.TweenStartPosition;

                doober.Value = aValue;

                mDoobers.Add(doober);
            }
        }

        private void Awake()
        {
            mDoobers = new List<DooberStruct>();
            mContainer = new GameObject("doobers");
            mContainer.transform.SetParent(gameObject.transform);
            mContainer.transform.localScale = Vector3.one;
            mContainer.transform.localPosition = Vector3.zero;
            mStarted = false;
        }

        private IEnumerator WaitForDoobers(DooberStruct aDoober)
        {
            float lTime = 0;
            // The loop exits before the time reaches the duration, so the last drawn frame is just
            // short of the end point and the object is destroyed right after.
            while (lTime < m_TweenDuration)
            {
                MoveDoober(aDoober, lTime, m_TweenDuration, aDoober.TweenStartPosition, aDoober.TweenDistance, mXTweenDelegate, mYTweenDelegate);
                lTime += Time.deltaTime;

                yield return null;
            }

            if (OnDooberArrive != null)
            {
                OnDooberArrive(aDoober.Value);
            }

            ++mDeletedCount;
            Destroy(aDoober.Object);

            if (mPlaySoundOnDooberCompleted)
            {
                MonoSingleton<AudioManager>.Instance.PlaySound(mSoundToPlayOnDooberCompleted.ToString());
            }

            // mDeletedCount is compared against the list size to detect the last arrival of the
            // run.
            if (mDeletedCount >= mDoobers.Count)
            {
                mStarted = false;

                if (OnAllDooberDone != null)
                {
                    OnAllDooberDone();
                }
            }
        }

        private IEnumerator WaitForTransitionComplete()
        {
            float lTime = 0;
            mDeletedCount = 0;

            // During the intro, all doobers move together on the same clock.
            while (lTime < m_SpawnDuration)
            {
                for (int i = 0; i < mDoobers.Count; ++i)
                {
                    MoveDoober(mDoobers[i], lTime, m_SpawnDuration, mDoobers[i].IntroStartPosition, mDoobers[i].IntroDistance, mXIntroDelegate, mYIntroDelegate);
                }

                lTime += Time.deltaTime;
                yield return null;
            }

            for (int i = 0; i < mDoobers.Count; ++i)
            {
                StartCoroutine(WaitForDoobers(mDoobers[i]));
                yield return new WaitForSeconds(m_PauseDelay);
            }
        }

        /// <summary>
        /// Copied by value into each coroutine, but Object refers to the same scene object.
        /// </summary>
        private struct DooberStruct
        {
            #region public fields

            public Vector3 IntroDistance;
            public Vector3 IntroEndPosition;
            public Vector3 IntroStartPosition;
            public GameObject Object;
            public Vector3 TweenDistance;
            public Vector3 TweenEndPosition;
            public Vector3 TweenStartPosition;
            public int Value;

            #endregion public fields
        }
    }
}
