using System;
using UnityEngine;

/// <summary>Easing curves (Penner's), selected in the inspector.</summary>
public enum EInterpolation
{
    None,
    LinearTween,
    EaseInQuadratic,
    EaseOutQuadratic,
    EaseInOutQuadratic,
    EaseInCubic,
    EaseOutCubic,
    EaseInOutCubic,
    EaseInQuartic,
    EaseOutQuartic,
    EaseInOutQuartic,
    EaseInQuintic,
    EaseOutQuintic,
    EaseInOutQuintic,
    EaseInSinusoidal,
    EaseOutSinusoidal,
    EaseInOutSinusoidal,
    EaseInExponential,
    EaseOutExponential,
    EaseInOutExponential,
    EaseInCircular,
    EaseOutCircular,
    EaseInOutCircular
}

namespace FrimaEngine
{
    /// <summary>
    /// A serialized move: start position, scales, duration and the easing of each axis, plus a
    /// counter the user advances (Done). SelectTween gives the easing function of a curve.
    /// </summary>
    [Serializable]
    public class InterpolationInfo
    {
        /// <summary>Value at time t of a curve from b changing by c over duration d.</summary>
        public delegate float InterpolationDelegate(float t, float b, float c, float d);

        public Vector3 m_StartingPosition;
        public Vector3 m_StartingScale;
        public Vector3 m_EndingScale;
        public float m_Duration;
        public EInterpolation m_XEasing;
        public EInterpolation m_YEasing;

        /// <summary>Progress counter kept by the user of the move.</summary>
        [NonSerialized]
        public int Done;

        /// <summary>The easing function of the curve; null for None.</summary>
        public static InterpolationDelegate SelectTween(EInterpolation aInterpolation)
        {
            switch (aInterpolation)
            {
                case EInterpolation.LinearTween:
                    return Linear;
                case EInterpolation.EaseInQuadratic:
                    return (t, b, c, d) => c * Pow(t / d, 2) + b;
                case EInterpolation.EaseOutQuadratic:
                    return (t, b, c, d) => -c * (t / d) * (t / d - 2f) + b;
                case EInterpolation.EaseInOutQuadratic:
                    return (t, b, c, d) => InOut(t, b, c, d, 2);
                case EInterpolation.EaseInCubic:
                    return (t, b, c, d) => c * Pow(t / d, 3) + b;
                case EInterpolation.EaseOutCubic:
                    return (t, b, c, d) => c * (Pow(t / d - 1f, 3) + 1f) + b;
                case EInterpolation.EaseInOutCubic:
                    return (t, b, c, d) => InOut(t, b, c, d, 3);
                case EInterpolation.EaseInQuartic:
                    return (t, b, c, d) => c * Pow(t / d, 4) + b;
                case EInterpolation.EaseOutQuartic:
                    return (t, b, c, d) => -c * (Pow(t / d - 1f, 4) - 1f) + b;
                case EInterpolation.EaseInOutQuartic:
                    return (t, b, c, d) => InOut(t, b, c, d, 4);
                case EInterpolation.EaseInQuintic:
                    return (t, b, c, d) => c * Pow(t / d, 5) + b;
                case EInterpolation.EaseOutQuintic:
                    return (t, b, c, d) => c * (Pow(t / d - 1f, 5) + 1f) + b;
                case EInterpolation.EaseInOutQuintic:
                    return (t, b, c, d) => InOut(t, b, c, d, 5);
                case EInterpolation.EaseInSinusoidal:
                    return (t, b, c, d) => -c * (float)Math.Cos(t / d * (Math.PI / 2)) + c + b;
                case EInterpolation.EaseOutSinusoidal:
                    return (t, b, c, d) => c * (float)Math.Sin(t / d * (Math.PI / 2)) + b;
                case EInterpolation.EaseInOutSinusoidal:
                    return (t, b, c, d) => -c / 2f * ((float)Math.Cos(Math.PI * t / d) - 1f) + b;
                case EInterpolation.EaseInExponential:
                    return (t, b, c, d) => t == 0f ? b : c * (float)Math.Pow(2, 10 * (t / d - 1f)) + b;
                case EInterpolation.EaseOutExponential:
                    return (t, b, c, d) => t == d ? b + c : c * (-(float)Math.Pow(2, -10 * t / d) + 1f) + b;
                case EInterpolation.EaseInOutExponential:
                    return ExponentialInOut;
                case EInterpolation.EaseInCircular:
                    return (t, b, c, d) => -c * ((float)Math.Sqrt(1f - Pow(t / d, 2)) - 1f) + b;
                case EInterpolation.EaseOutCircular:
                    return (t, b, c, d) => c * (float)Math.Sqrt(1f - Pow(t / d - 1f, 2)) + b;
                case EInterpolation.EaseInOutCircular:
                    return CircularInOut;
                default:
                    return null;
            }
        }

        private static float Linear(float t, float b, float c, float d)
        {
            return c * t / d + b;
        }

        private static float Pow(float x, int n)
        {
            float result = 1f;
            for (int i = 0; i < n; i++)
            {
                result *= x;
            }
            return result;
        }

        /// <summary>Polynomial ease in-out of degree n.</summary>
        private static float InOut(float t, float b, float c, float d, int n)
        {
            float x = t / (d / 2f);
            if (x < 1f)
            {
                return c / 2f * Pow(x, n) + b;
            }
            x -= 2f;
            return n % 2 == 0 ? -c / 2f * (Pow(x, n) - 2f) + b : c / 2f * (Pow(x, n) + 2f) + b;
        }

        private static float ExponentialInOut(float t, float b, float c, float d)
        {
            if (t == 0f)
            {
                return b;
            }
            if (t == d)
            {
                return b + c;
            }
            float x = t / (d / 2f);
            if (x < 1f)
            {
                return c / 2f * (float)Math.Pow(2, 10 * (x - 1f)) + b;
            }
            x -= 1f;
            return c / 2f * (-(float)Math.Pow(2, -10 * x) + 2f) + b;
        }

        private static float CircularInOut(float t, float b, float c, float d)
        {
            float x = t / (d / 2f);
            if (x < 1f)
            {
                return -c / 2f * ((float)Math.Sqrt(1f - x * x) - 1f) + b;
            }
            x -= 2f;
            return c / 2f * ((float)Math.Sqrt(1f - x * x) + 1f) + b;
        }
    }
}
