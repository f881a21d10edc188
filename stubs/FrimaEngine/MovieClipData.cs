// Stands in for the renderer's movie clip data (not the maker's renderer): the skeletons, bones and timed
// animations the blank clips of MovieClips.cs play; nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FrimaEngine
{
    /// <summary>What a play does to child clips.</summary>
    public enum ActionOnChildren
    {
        NORMAL,
        RESET
    }

    /// <summary>2D transform of a bone (pixels, radians).</summary>
    public struct BoneTransform
    {
        public float x;
        public float y;
        public float rotation;
    }

    /// <summary>A skeleton bone: its pose relative to the origin and to the whole skeleton.</summary>
    public class Bone
    {
        public BoneTransform originTransformBone;
        public BoneTransform globalTransformBone;
    }

    /// <summary>World position and scale of a bone.</summary>
    public struct BoneTransform3D
    {
        public Vector3 m_Position;
        public Vector3 m_Scale;
    }

    /// <summary>One animation of an armature: length, looping and timed frame events.</summary>
    public class MovieClipAnimation
    {
        public string name;
        public float durationMilSec;
        public bool loop;
        public List<MovieClipFrameEventData> frameEvents = new List<MovieClipFrameEventData>();
    }

    /// <summary>
    /// Animation name to id (byte). An open lookup (an armature described without animations)
    /// accepts any name: asking for it adds it with the next id.
    /// </summary>
    public class AnimationLookup : IEnumerable<KeyValuePair<string, byte>>
    {
        private readonly Dictionary<string, byte> mIds = new Dictionary<string, byte>(StringComparer.Ordinal);
        private readonly bool mIsOpen;

        public AnimationLookup(bool aIsOpen)
        {
            mIsOpen = aIsOpen;
        }

        public byte this[string aName]
        {
            get
            {
                byte id;
                if (TryGetValue(aName, out id))
                {
                    return id;
                }
                throw new KeyNotFoundException("No animation '" + aName + "'.");
            }
        }

        public bool ContainsKey(string aName)
        {
            byte id;
            return TryGetValue(aName, out id);
        }

        public bool TryGetValue(string aName, out byte aId)
        {
            if (aName == null)
            {
                aId = 0;
                return false;
            }
            if (mIds.TryGetValue(aName, out aId))
            {
                return true;
            }
            if (mIsOpen && aName.Length > 0 && mIds.Count <= byte.MaxValue)
            {
                aId = Add(aName);
                return true;
            }
            return false;
        }

        internal byte Add(string aName)
        {
            byte id;
            if (!mIds.TryGetValue(aName, out id))
            {
                id = (byte)mIds.Count;
                mIds[aName] = id;
            }
            return id;
        }

        internal string NameOf(byte aId)
        {
            foreach (KeyValuePair<string, byte> pair in mIds)
            {
                if (pair.Value == aId)
                {
                    return pair.Key;
                }
            }
            return null;
        }

        public IEnumerator<KeyValuePair<string, byte>> GetEnumerator()
        {
            return mIds.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// A skeleton's animations and bones. An animation with no description lasts
    /// MovieClipSystem.defaultDurationMilSec and raises the frame event "fe_&lt;name&gt;_01" halfway
    /// (the convention of the game's cues: "fe_hit_01" in "hit", "fe_death_01" in "death").
    /// </summary>
    public class MovieClipArmature
    {
        public AnimationLookup animLookup;
        public List<string> boneNames = new List<string>();

        private readonly Dictionary<byte, MovieClipAnimation> mAnimations = new Dictionary<byte, MovieClipAnimation>();

        public MovieClipArmature(bool aIsOpen)
        {
            animLookup = new AnimationLookup(aIsOpen);
        }

        internal void AddAnimation(MovieClipAnimation aAnimation)
        {
            mAnimations[animLookup.Add(aAnimation.name)] = aAnimation;
        }

        /// <summary>The animation of that id (described, or made by the default rule).</summary>
        public MovieClipAnimation GetAnimation(byte aId)
        {
            MovieClipAnimation animation;
            if (mAnimations.TryGetValue(aId, out animation))
            {
                return animation;
            }
            string animName = animLookup.NameOf(aId);
            if (animName == null)
            {
                return null;
            }
            float duration = MovieClipSystem.instance.defaultDurationMilSec;
            animation = new MovieClipAnimation { name = animName, durationMilSec = duration };
            animation.frameEvents.Add(new MovieClipFrameEventData { m_Name = "fe_" + animName + "_01", m_TimeMilSec = duration * 0.5f });
            mAnimations[aId] = animation;
            return animation;
        }
    }

    /// <summary>The skeletons of a library: armatures by id and their ids by name.</summary>
    public class MovieClipSkeletons
    {
        public MovieClipArmature[] armatures;
        public Dictionary<string, byte> lookup = new Dictionary<string, byte>(StringComparer.Ordinal);
    }

    /// <summary>Data of a movie clip asset.</summary>
    public class MovieClipLibrary
    {
        public MovieClipSkeletons skeletons;

        /// <summary>A library of one open armature named "default".</summary>
        public static MovieClipLibrary CreateDefault()
        {
            var library = new MovieClipLibrary { skeletons = new MovieClipSkeletons() };
            library.skeletons.armatures = new[] { new MovieClipArmature(true) };
            library.skeletons.lookup["default"] = 0;
            return library;
        }
    }

    /// <summary>Serialized frame event: name and time (ms from the start of the animation).</summary>
    [Serializable]
    public class MovieClipFrameEventData
    {
        public string m_Name;
        public float m_TimeMilSec;
    }

    /// <summary>Serialized animation; a zero duration means the default one.</summary>
    [Serializable]
    public class MovieClipAnimationData
    {
        public string m_Name;
        public float m_DurationMilSec;
        public bool m_Loop;
        public List<MovieClipFrameEventData> m_FrameEvents = new List<MovieClipFrameEventData>();
    }

    /// <summary>Serialized armature; without animations any name plays.</summary>
    [Serializable]
    public class MovieClipArmatureData
    {
        public string m_Name;
        public List<MovieClipAnimationData> m_Animations = new List<MovieClipAnimationData>();
        public List<string> m_Bones = new List<string>();
    }

    /// <summary>
    /// A movie clip asset (MovieClips/&lt;name&gt;.json: {"type": "FrimaEngine.MovieClipAsset",
    /// "fields": {"m_Armatures": [...]}}). No armature described gives the default library.
    /// </summary>
    public class MovieClipAsset : ScriptableObject
    {
        public List<MovieClipArmatureData> m_Armatures = new List<MovieClipArmatureData>();

        private MovieClipLibrary mLibrary;

        public MovieClipLibrary library
        {
            get
            {
                if (mLibrary == null)
                {
                    mLibrary = Build(m_Armatures);
                }
                return mLibrary;
            }
        }

        private static MovieClipLibrary Build(List<MovieClipArmatureData> aArmatures)
        {
            if (aArmatures.Count == 0)
            {
                return MovieClipLibrary.CreateDefault();
            }
            var library = new MovieClipLibrary { skeletons = new MovieClipSkeletons() };
            var armatures = new List<MovieClipArmature>();
            foreach (MovieClipArmatureData data in aArmatures)
            {
                var armature = new MovieClipArmature(data.m_Animations.Count == 0);
                armature.boneNames.AddRange(data.m_Bones);
                foreach (MovieClipAnimationData anim in data.m_Animations)
                {
                    var animation = new MovieClipAnimation
                    {
                        name = anim.m_Name,
                        durationMilSec = anim.m_DurationMilSec > 0f ? anim.m_DurationMilSec : MovieClipSystem.instance.defaultDurationMilSec,
                        loop = anim.m_Loop
                    };
                    animation.frameEvents.AddRange(anim.m_FrameEvents);
                    armature.AddAnimation(animation);
                }
                library.skeletons.lookup[data.m_Name] = (byte)armatures.Count;
                armatures.Add(armature);
            }
            library.skeletons.armatures = armatures.ToArray();
            return library;
        }
    }
}
