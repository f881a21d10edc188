using System;
using UnityEngine;

namespace toa
{
    /// <summary>
    /// A serialized move: start position, scales, duration and the easing of each axis, plus a
    /// counter the user advances (Done). The easing functions (SelectTween, InterpolationDelegate)
    /// are Tween's, inherited.
    /// </summary>
    [Serializable]
    public class InterpolationInfo : Tween
    {
        public Vector3 m_StartingPosition;
        public Vector3 m_StartingScale;
        public Vector3 m_EndingScale;
        public float m_Duration;
        public EInterpolation m_XEasing;
        public EInterpolation m_YEasing;

        /// <summary>Progress counter kept by the user of the move.</summary>
        [NonSerialized]
        public int Done;
    }
}
