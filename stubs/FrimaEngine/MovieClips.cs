// Stands in for the renderer's skeletal movie clips (not the maker's renderer): nothing is drawn; a clip is a
// blank placeholder that plays for a set time and raises Created, Started, its frame events, LoopCompleted
// and Completed, so the game's callbacks run; timeScale 0 pauses it.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FrimaEngine
{
    /// <summary>The handlers of a skeletal movie clip's events, and its playing animation.</summary>
    public class MovieClipSkeleton : UnityBehaviour
    {
        public delegate void EventHandler(MovieClipSkeleton aSender);

        public delegate void FrameEventHandler(MovieClipSkeleton aSender, string aEventName);

        /// <summary>Id of the playing animation in its armature's lookup.</summary>
        public byte animDataId { get; protected set; }
    }

    /// <summary>
    /// A skeletal movie clip. Nothing is drawn; the clip keeps time: a play lasts its animation's
    /// length (scaled by timeScale and MovieClipSystem.timeScale), raises its frame events when
    /// passed, then LoopCompleted (more plays left) or Completed (stopped on the last frame).
    /// The clip is created and initialized from Awake, with its asset's library or the default one.
    /// </summary>
    public class RuntimeMovieClip : MovieClipSkeleton
    {
        [SerializeField]
        private MovieClipAsset m_Asset;

        private MovieClipAnimation mAnimation;
        private int mPlaysLeft;
        private int mPlayGeneration;
        private bool mIsAtStart;
        private EventHandler mOnPlayCompleted;
        private Bone[] mBones = new Bone[0];

        /// <summary>The clip reached the end of its last play.</summary>
        public event EventHandler Completed;

        /// <summary>The clip reached the end of a play and starts over.</summary>
        public event EventHandler LoopCompleted;

        /// <summary>An animation started (GotoAndPlay).</summary>
        public event EventHandler Started;

        /// <summary>The clip was built (Init).</summary>
        public event EventHandler Created;

        /// <summary>A frame event of the playing animation was passed.</summary>
        public event FrameEventHandler FrameEvent;

        public MovieClipLibrary library { get; private set; }

        /// <summary>Runtime id in MovieClipSystem (UInt16.MaxValue when not registered).</summary>
        public ushort skeletonId { get; private set; } = ushort.MaxValue;

        /// <summary>Index of the armature used in the library.</summary>
        public byte skeletonDataId { get; private set; }

        public bool isCreated { get; private set; }

        public bool isInitialized { get; private set; }

        public bool isPlaying { get; private set; }

        public bool flipY { get; set; }

        public float timeScale { get; set; } = 1f;

        public float totalTimeMilSec { get; private set; }

        public float currentTimeMilSec { get; private set; }

        public bool updateWhenOffscreen { get; set; }

        public MaterialPropertyBlock propertyBlock { get; set; }

        public int shaderId { get; set; }


        private void Awake()
        {
            if (library == null)
            {
                Build(m_Asset != null ? m_Asset.library : null, 0);
            }
        }

        protected override void OnDestroy()
        {
            MovieClipSystem.instance.Unregister(skeletonId);
            base.OnDestroy();
        }

        /// <summary>
        /// Builds the clip on an armature of the library and raises Created. The render settings
        /// (frames, layers, sorting, culling) are accepted and not used.
        /// </summary>
        public void Init(MovieClipLibrary aLibrary, byte aSkeletonDataId, int aStartFrame, int aLayer, int aSortingOrder, bool aFlipY, bool aFlipX, bool aAutoPlay, float aPixelScale, int aFrameRate, bool aUseMesh, int aSubMeshCount, bool aCastShadows, bool aReceiveShadows)
        {
            Build(aLibrary, aSkeletonDataId);
            flipY = aFlipY;
            Created?.Invoke(this);
        }

        /// <summary>
        /// Plays an animation from the start. aPlayCount &lt;= 0: forever if the animation loops,
        /// else once. aOnCompleted is called once after Completed. An unknown name is ignored.
        /// </summary>
        public void GotoAndPlay(string aLabel, int aStartFrame, int aEndFrame, float aPlayCount, ActionOnChildren aAction, EventHandler aOnCompleted = null)
        {
            MovieClipArmature armature = Armature;
            byte id;
            if (armature == null || !armature.animLookup.TryGetValue(aLabel, out id))
            {
                Debug.LogWarning("RuntimeMovieClip '" + name + "': no animation '" + aLabel + "'.");
                return;
            }
            mAnimation = armature.GetAnimation(id);
            animDataId = id;
            totalTimeMilSec = mAnimation != null ? Math.Max(0f, mAnimation.durationMilSec) : 0f;
            currentTimeMilSec = 0f;
            mPlaysLeft = aPlayCount > 0f ? (int)Math.Ceiling(aPlayCount) : (mAnimation != null && mAnimation.loop ? -1 : 1);
            mOnPlayCompleted = aOnCompleted;
            mPlayGeneration++;
            mIsAtStart = true;
            isPlaying = true;
            Started?.Invoke(this);
        }

        /// <summary>Resumes the current animation.</summary>
        public void Play()
        {
            if (mAnimation != null && currentTimeMilSec < totalTimeMilSec)
            {
                isPlaying = true;
            }
        }

        public void Stop()
        {
            isPlaying = false;
        }

        public void ResetTimeScale()
        {
            timeScale = 1f;
        }

        public void SetFeatures(string[] aFeatures)
        {
        }

        /// <summary>Index of the named bone in the armature; false (and byte.MaxValue) when none.</summary>
        public bool TryGetBoneId(string aBoneName, out byte aBoneId)
        {
            MovieClipArmature armature = Armature;
            int index = armature != null ? armature.boneNames.IndexOf(aBoneName) : -1;
            if (index >= 0 && index < byte.MaxValue)
            {
                aBoneId = (byte)index;
                return true;
            }
            aBoneId = byte.MaxValue;
            return false;
        }

        /// <summary>World position and scale of the bone: the clip's own (the bones stay at their origin).</summary>
        public BoneTransform3D GetBoneTransformInfo(string aBoneName)
        {
            return new BoneTransform3D { m_Position = transform.position, m_Scale = transform.lossyScale };
        }

        /// <summary>Moves the target onto the bone.</summary>
        public void UpdateTransform(string aBoneName, Transform aTarget, bool aIsOriented, bool aIsScaled)
        {
            if (aTarget == null)
            {
                return;
            }
            BoneTransform3D info = GetBoneTransformInfo(aBoneName);
            aTarget.position = info.m_Position;
            if (aIsScaled)
            {
                aTarget.localScale = info.m_Scale;
            }
        }

        internal Bone[] Bones
        {
            get { return mBones; }
        }

        private MovieClipArmature Armature
        {
            get
            {
                MovieClipArmature[] armatures = library != null && library.skeletons != null ? library.skeletons.armatures : null;
                return armatures != null && skeletonDataId < armatures.Length ? armatures[skeletonDataId] : null;
            }
        }

        private void Build(MovieClipLibrary aLibrary, byte aSkeletonDataId)
        {
            library = aLibrary ?? MovieClipLibrary.CreateDefault();
            MovieClipArmature[] armatures = library.skeletons != null ? library.skeletons.armatures : null;
            skeletonDataId = armatures != null && aSkeletonDataId < armatures.Length ? aSkeletonDataId : (byte)0;
            isPlaying = false;
            mAnimation = null;
            totalTimeMilSec = 0f;
            currentTimeMilSec = 0f;
            mBones = new Bone[Armature.boneNames.Count];
            for (int i = 0; i < mBones.Length; i++)
            {
                mBones[i] = new Bone();
            }
            if (skeletonId == ushort.MaxValue)
            {
                skeletonId = MovieClipSystem.instance.Register(this);
            }
            isCreated = true;
            isInitialized = true;
        }

        private void Update()
        {
            if (!isPlaying || mAnimation == null)
            {
                return;
            }
            float step = Time.deltaTime * 1000f * timeScale * MovieClipSystem.instance.timeScale;
            if (step <= 0f)
            {
                return;
            }
            int generation = mPlayGeneration;
            // Events at time 0 belong to the first step of a play.
            float from = mIsAtStart ? -1f : currentTimeMilSec;
            mIsAtStart = false;
            currentTimeMilSec += step;
            while (isPlaying && generation == mPlayGeneration)
            {
                if (currentTimeMilSec < totalTimeMilSec)
                {
                    FireFrameEvents(from, currentTimeMilSec, generation);
                    return;
                }
                if (!FireFrameEvents(from, totalTimeMilSec, generation))
                {
                    return;
                }
                if (mPlaysLeft > 0)
                {
                    mPlaysLeft--;
                }
                if (mPlaysLeft != 0 && totalTimeMilSec > 0f)
                {
                    currentTimeMilSec -= totalTimeMilSec;
                    from = -1f;
                    LoopCompleted?.Invoke(this);
                    continue;
                }
                currentTimeMilSec = totalTimeMilSec;
                isPlaying = false;
                EventHandler onCompleted = mOnPlayCompleted;
                mOnPlayCompleted = null;
                Completed?.Invoke(this);
                if (onCompleted != null)
                {
                    onCompleted(this);
                }
                return;
            }
        }

        /// <summary>Raises the events with aFrom &lt; time &lt;= aTo; false when a handler changed the play.</summary>
        private bool FireFrameEvents(float aFrom, float aTo, int aGeneration)
        {
            if (mAnimation == null)
            {
                return true;
            }
            foreach (MovieClipFrameEventData frameEvent in mAnimation.frameEvents.ToArray())
            {
                if (frameEvent.m_TimeMilSec > aFrom && frameEvent.m_TimeMilSec <= aTo)
                {
                    FrameEvent?.Invoke(this, frameEvent.m_Name);
                    if (aGeneration != mPlayGeneration || !isPlaying)
                    {
                        return false;
                    }
                }
            }
            return true;
        }
    }

    /// <summary>Shared state of the movie clips: global time scale, shaders, runtime skeletons.</summary>
    public class MovieClipSystem : SmartSingleton<MovieClipSystem>
    {
        private readonly Dictionary<ushort, RuntimeMovieClip> mClips = new Dictionary<ushort, RuntimeMovieClip>();
        private ushort mNextId;

        /// <summary>Multiplies every clip's time (0 pauses them all).</summary>
        public float timeScale = 1f;

        /// <summary>Length of an animation no asset describes, in ms.</summary>
        public float defaultDurationMilSec = 1000f;

        /// <summary>Id of the shader: one for all, as nothing is drawn.</summary>
        public int InitShaders(string aShaderName, bool aIsDefault)
        {
            return 1;
        }

        /// <summary>Drops the skeletons of destroyed clips.</summary>
        public void ClearUnusedCache(bool aForce)
        {
            var dead = new List<ushort>();
            foreach (KeyValuePair<ushort, RuntimeMovieClip> pair in mClips)
            {
                if (pair.Value == null)
                {
                    dead.Add(pair.Key);
                }
            }
            foreach (ushort id in dead)
            {
                mClips.Remove(id);
            }
        }

        /// <summary>Bones of a runtime skeleton (empty when unknown).</summary>
        public Bone[] GetBones(ushort aSkeletonId)
        {
            RuntimeMovieClip clip;
            return mClips.TryGetValue(aSkeletonId, out clip) && clip != null ? clip.Bones : new Bone[0];
        }

        internal ushort Register(RuntimeMovieClip aClip)
        {
            ClearUnusedCache(false);
            while (mClips.ContainsKey(mNextId) || mNextId == ushort.MaxValue)
            {
                mNextId = mNextId == ushort.MaxValue ? (ushort)0 : (ushort)(mNextId + 1);
            }
            ushort id = mNextId;
            mNextId = (ushort)(mNextId + 1);
            mClips[id] = aClip;
            return id;
        }

        internal void Unregister(ushort aSkeletonId)
        {
            mClips.Remove(aSkeletonId);
        }
    }

    /// <summary>
    /// Loads the clip data of its object: loaded one frame after its first activation, then raises
    /// OnLoaded. A handler added while loaded is called at once.
    /// </summary>
    public class MovieClipLoader : UnityBehaviour
    {
        private Action mOnLoaded;

        public event Action OnLoaded
        {
            add
            {
                mOnLoaded += value;
                if (IsLoaded && value != null)
                {
                    value();
                }
            }
            remove
            {
                mOnLoaded -= value;
            }
        }

        public bool IsLoaded { get; private set; }

        private void OnEnable()
        {
            if (IsLoaded)
            {
                return;
            }
            StartCoroutine(LoadNextFrame());
        }

        private IEnumerator LoadNextFrame()
        {
            yield return null;
            IsLoaded = true;
            if (mOnLoaded != null)
            {
                mOnLoaded();
            }
        }
    }
}
