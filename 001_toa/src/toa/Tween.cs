/*
 * Easing curves that move a value from a start toward start plus a change as elapsed time runs
 * over a duration, each in a float and a Vector3 form. Each method turns time into the fraction f
 * = t/d, puts it through a polynomial, sinusoidal, exponential or circular curve, scales by the
 * change and adds the start. SelectTween maps an EInterpolation value to a delegate bound to the
 * float form. The Vector3 forms apply the same formula to each axis and are called directly. Every
 * member is static and no fields exist, so calls can come in any order.
 */
using UnityEngine;

namespace toa
{
    public class Tween
    {
        /// <summary>
        /// aChange is the distance to travel, not the end value: to go from 3 to 7, pass start 3
        /// and change 4. aTime is expected within 0 to aDuration. A zero aDuration gives infinity
        /// or NaN in float division instead of an exception.
        /// </summary>
        public delegate float InterpolationDelegate (float aTime, float aStart, float aChange, float aDuration);

        /// <summary>
        /// Each case returns a method group that converts to InterpolationDelegate, so the float
        /// overload of that name is bound and the Vector3 overloads cannot come from here. Callers
        /// must check for null, which is returned for None and for any value without a case.
        /// </summary>
        public static InterpolationDelegate SelectTween(EInterpolation aInterpolation)
        {
            switch(aInterpolation)
            {
            case EInterpolation.None :
                return null;
            case EInterpolation.LinearTween :
                return SimpleLinear;
            case EInterpolation.EaseInQuadratic :
                return QuadraticEasingIn;
            case EInterpolation.EaseOutQuadratic :
                return QuadraticEasingOut;
            case EInterpolation.EaseInOutQuadratic :
                return QuadraticEasingInOut;
            case EInterpolation.EaseInCubic :
                return CubicEasingIn;
            case EInterpolation.EaseOutCubic :
                return CubicEasingOut;
            case EInterpolation.EaseInOutCubic :
                return CubicEasingInOut;
            case EInterpolation.EaseInQuartic :
                return QuarticEasingIn;
            case EInterpolation.EaseOutQuartic :
                return QuarticEasingOut;
            case EInterpolation.EaseInOutQuartic :
                return QuarticEasingInOut;
            case EInterpolation.EaseInQuintic :
                return QuinticEasingIn;
            case EInterpolation.EaseOutQuintic :
                return QuinticEasingOut;
            case EInterpolation.EaseInOutQuintic :
                return QuinticEasingInOut;
            case EInterpolation.EaseInSinusoidal :
                return SinusoidalIn;
            case EInterpolation.EaseOutSinusoidal :
                return SinusoidalOut;
            case EInterpolation.EaseInOutSinusoidal :
                return SinusoidalInOut;
            case EInterpolation.EaseInExponential :
                return ExponentialIn;
            case EInterpolation.EaseOutExponential :
                return ExponentialOut;
            case EInterpolation.EaseInOutExponential :
                return ExponentialInOut;
            case EInterpolation.EaseInCircular :
                return CircularIn;
            case EInterpolation.EaseOutCircular :
                return CircularOut;
            case EInterpolation.EaseInOutCircular :
                return CircularInOut;
            default:
                return null;
            }
        }

        /// <summary>
        /// Same curve as the float CircularIn, applied to each axis with the shared fraction. A
        /// time past the duration makes 1 − vTime² negative, and Mathf.Sqrt then returns NaN.
        /// </summary>
        public static Vector3 CircularIn (float aTime, Vector3 aStart, Vector3 aChange, float aDuration)
        {
            float vTime = aTime / aDuration;
            return new Vector3(-aChange.x * (Mathf.Sqrt(1 - vTime * vTime) - 1) + aStart.x,
                               -aChange.y * (Mathf.Sqrt(1 - vTime * vTime) - 1) + aStart.y,
                               -aChange.z * (Mathf.Sqrt(1 - vTime * vTime) - 1) + aStart.z);
        }

        /// <summary>
        /// The value is start + change·(1 − √(1 − f²)): slow at first, steep at the end. For
        /// example, change 10 and f 0.5 give √0.75 ≈ 0.866, so the result is start + 1.34.
        /// </summary>
        public static float CircularIn (float aTime, float aStart, float aChange, float aDuration)
        {
            float vTime = aTime / aDuration;
            return -aChange * (Mathf.Sqrt(1 - vTime * vTime) - 1) + aStart;
        }

        /// <summary>
        /// vTime runs from 0 to 2 over the duration. The first half covers change/2 along the
        /// circular ease-in, so at the midpoint (vTime 1) the value is start + change/2.
        /// </summary>
        public static Vector3 CircularInOut (float aTime, Vector3 aStart, Vector3 aChange, float aDuration)
        {
            float vTime = aTime / (aDuration / 2);
            if (vTime < 1)
            {
                return new Vector3(-aChange.x / 2 * (Mathf.Sqrt(1 - vTime * vTime) - 1) + aStart.x,
                                    -aChange.y / 2 * (Mathf.Sqrt(1 - vTime * vTime) - 1) + aStart.y,
                                    -aChange.z / 2 * (Mathf.Sqrt(1 - vTime * vTime) - 1) + aStart.z);
            }
            // Shifting vTime to −1..0 makes √(1 − vTime²) rise from 0 to 1. The second half
            // therefore climbs from start + change/2 to start + change and joins the first half at
            // the midpoint.
            vTime -= 2;
            return new Vector3(aChange.x / 2 * (Mathf.Sqrt(1 - vTime * vTime) + 1) + aStart.x,
                               aChange.y / 2 * (Mathf.Sqrt(1 - vTime * vTime) + 1) + aStart.y,
                               aChange.z / 2 * (Mathf.Sqrt(1 - vTime * vTime) + 1) + aStart.z);
        }

        /// <summary>
        /// For example, change 10, duration 1 and time 0.25 give vTime 0.5, and the first branch
        /// returns −5·(0.866 − 1) ≈ 0.67.
        /// </summary>
        public static float CircularInOut (float aTime, float aStart, float aChange, float aDuration)
        {
            float vTime = aTime / (aDuration / 2);
            if (vTime < 1)
            {
                return -aChange / 2 * (Mathf.Sqrt(1 - vTime * vTime) - 1) + aStart;
            }
            vTime -= 2;
            return aChange / 2 * (Mathf.Sqrt(1 - vTime * vTime) + 1) + aStart;
        }

        /// <summary>
        /// The reverse of CircularIn for each axis: fast at first, then flattening toward the end.
        /// </summary>
        public static Vector3 CircularOut (float aTime, Vector3 aStart, Vector3 aChange, float aDuration)
        {
            float vTime = aTime / aDuration;
            // With vTime in −1..0, √(1 − vTime²) climbs from 0 to 1. At f 0.5 it is √0.75, so
            // about 87% of the change is already covered.
            vTime = vTime - 1;
            return new Vector3(aChange.x * Mathf.Sqrt(1 - vTime * vTime) + aStart.x,
                               aChange.y * Mathf.Sqrt(1 - vTime * vTime) + aStart.y,
                               aChange.z * Mathf.Sqrt(1 - vTime * vTime) + aStart.z);
        }

        public static float CircularOut (float aTime, float aStart, float aChange, float aDuration)
        {
            float vTime = aTime / aDuration;
            vTime = vTime - 1;
            return aChange * Mathf.Sqrt(1 - vTime * vTime) + aStart;
        }

        /// <summary>
        /// The value is start + change·f³ on each axis.
        /// </summary>
        public static Vector3 CubicEasingIn (float aTime, Vector3 aStart, Vector3 aChange, float aDuration)
        {
            float vTime = aTime / aDuration;
            return new Vector3(aChange.x * vTime * vTime * vTime + aStart.x,
                               aChange.y * vTime * vTime * vTime + aStart.y,
                               aChange.z * vTime * vTime * vTime + aStart.z);
        }

        /// <summary>
        /// For example, change 10 and f 0.5 give 10·0.125 = 1.25, so only an eighth of the change
        /// is covered halfway through.
        /// </summary>
        public static float CubicEasingIn (float aTime, float aStart, float aChange, float aDuration)
        {
            float vTime = aTime / aDuration;
            return aChange * vTime * vTime * vTime + aStart;
        }

        /// <summary>
        /// In the first half, change/2·vTime³ with vTime in 0..1 reaches start + change/2 at the
        /// midpoint.
        /// </summary>
        public static Vector3 CubicEasingInOut (float aTime, Vector3 aStart, Vector3 aChange, float aDuration)
        {
            float vTime = aTime / (aDuration / 2);
            if (vTime < 1)
            {
                return new Vector3(aChange.x / 2 * vTime * vTime * vTime + aStart.x,
                                   aChange.y / 2 * vTime * vTime * vTime + aStart.y,
                                   aChange.z / 2 * vTime * vTime * vTime + aStart.z);
            }
            else
            {
                // The shift to -1..0 makes vTime^3 + 2 run from 1 to 2. Multiplied by change/2,
                // the value goes from start + change/2 to start
                // + change.
                vTime -= 2;
                return new Vector3(aChange.x / 2 * (vTime * vTime * vTime + 2) + aStart.x,
                                   aChange.y / 2 * (vTime * vTime * vTime + 2) + aStart.y,
                                   aChange.z / 2 * (vTime * vTime * vTime + 2) + aStart.z);
            }
        }

        /// <summary>
        /// Same split as the Vector3 form. For example, change 10, duration 1 and time 0.75 give
        /// vTime 1.5, shifted to −0.5, and the result is 5·(−0.125 + 2) = 9.375.
        /// </summary>
        public static float CubicEasingInOut (float aTime, float aStart, float aChange, float aDuration)
        {
            float vTime = aTime / (aDuration / 2);
            if (vTime < 1)
            {
                return aChange / 2 * vTime * vTime * vTime + aStart;
            }
            vTime -= 2;
            return aChange / 2 * (vTime * vTime * vTime + 2) + aStart;
        }

        /// <summary>
        /// Shifting f to −1..0 makes vTime³ + 1 rise from 0 to 1, quickly at first and then
        /// levelling off. For example, change 10 and f 0.5 give 10·(−0.125 + 1) = 8.75.
        /// </summary>
        public static Vector3 CubicEasingOut (float aTime, Vector3 aStart, Vector3 aChange, float aDuration)
        {
            float vTime = aTime / aDuration;
            vTime--;
            return new Vector3(aChange.x * (vTime * vTime * vTime + 1) + aStart.x,
                               aChange.y * (vTime * vTime * vTime + 1) + aStart.y,
                               aChange.z * (vTime * vTime * vTime + 1) + aStart.z);
        }

        public static float CubicEasingOut (float aTime, float aStart, float aChange, float aDuration)
        {
            float vTime = aTime / aDuration;
            vTime--;
            return aChange * (vTime * vTime * vTime + 1) + aStart;
        }

        /// <summary>
        /// The value is start + change·2^(10(f − 1)). Since the power is never zero, time 0 gives
        /// start + change/1024 instead of exactly start. Time equal to the duration gives start +
        /// change.
        /// </summary>
        public static Vector3 ExponentialIn (float aTime, Vector3 aStart, Vector3 aChange, float aDuration)
        {
            return new Vector3(aChange.x * Mathf.Pow(2, 10 * (aTime / aDuration - 1)) + aStart.x,
                               aChange.y * Mathf.Pow(2, 10 * (aTime / aDuration - 1)) + aStart.y,
                               aChange.z * Mathf.Pow(2, 10 * (aTime / aDuration - 1)) + aStart.z);
        }

        public static float ExponentialIn (float aTime, float aStart, float aChange, float aDuration)
        {
            return aChange * Mathf.Pow(2, 10 * (aTime / aDuration - 1)) + aStart;
        }

        /// <summary>
        /// In the first half, change/2·2^(10(vTime − 1)) gives start + change/2048 at time 0 and
        /// start + change/2 at the midpoint.
        /// </summary>
        public static Vector3 ExponentialInOut (float aTime, Vector3 aStart, Vector3 aChange, float aDuration)
        {
            float vTime = aTime / (aDuration / 2);
            if (vTime < 1)
            {
                return new Vector3(aChange.x / 2 * Mathf.Pow(2, 10 * (vTime - 1)) + aStart.x,
                                   aChange.y / 2 * Mathf.Pow(2, 10 * (vTime - 1)) + aStart.y,
                                   aChange.z / 2 * Mathf.Pow(2, 10 * (vTime - 1)) + aStart.z);
            }
            else
            {
                // vTime drops to 0..1, so change/2·(2 − 2^(−10·vTime)) rises from change/2 at the
                // midpoint to change·(1 − 1/2048) at the end.
                vTime--;
                return new Vector3(aChange.x / 2 * (-Mathf.Pow(2, -10 * vTime) + 2) + aStart.x,
                                   aChange.y / 2 * (-Mathf.Pow(2, -10 * vTime) + 2) + aStart.y,
                                   aChange.z / 2 * (-Mathf.Pow(2, -10 * vTime) + 2) + aStart.z);
            }
        }

        /// <summary>
        /// Same two branches as the Vector3 form, applied to a single value.
        /// </summary>
        public static float ExponentialInOut (float aTime, float aStart, float aChange, float aDuration)
        {
            float vTime = aTime / (aDuration / 2);
            if (vTime < 1)
            {
                return aChange / 2 * Mathf.Pow(2, 10 * (vTime - 1)) + aStart;
            }
            vTime--;
            return aChange / 2 * (-Mathf.Pow(2, -10 * vTime) + 2) + aStart;
        }

        /// <summary>
        /// The value is start + change·(1 − 2^(−10f)). It starts exactly at start, covers 31/32 of
        /// the change by f 0.5 and ends at change·(1 − 1/1024) instead of the full change.
        /// </summary>
        public static Vector3 ExponentialOut (float aTime, Vector3 aStart, Vector3 aChange, float aDuration)
        {
            return new Vector3(aChange.x * (-Mathf.Pow(2, -10 * aTime / aDuration) + 1) + aStart.x,
                               aChange.y * (-Mathf.Pow(2, -10 * aTime / aDuration) + 1) + aStart.y,
                               aChange.z * (-Mathf.Pow(2, -10 * aTime / aDuration) + 1) + aStart.z);
        }

        public static float ExponentialOut (float aTime, float aStart, float aChange, float aDuration)
        {
            return aChange * (-Mathf.Pow(2, -10 * aTime / aDuration) + 1) + aStart;
        }

        /// <summary>
        /// The value is start + change·f² on each axis, so f 0.5 covers a quarter of the change.
        /// </summary>
        public static Vector3 QuadraticEasingIn (float aTime, Vector3 aStart, Vector3 aChange, float aDuration)
        {
            float vTime = aTime / aDuration;
            return new Vector3(aChange.x * vTime * vTime + aStart.x,
                               aChange.y * vTime * vTime + aStart.y,
                               aChange.z * vTime * vTime + aStart.z);
        }

        public static float QuadraticEasingIn (float aTime, float aStart, float aChange, float aDuration)
        {
            float vTime = aTime / aDuration;
            return aChange * vTime * vTime + aStart;
        }

        /// <summary>
        /// vTime runs from 0 to 2. Below 1 the value is change/2·vTime², reaching start + change/2
        /// at the midpoint.
        /// </summary>
        public static Vector3 QuadraticEasingInOut (float aTime, Vector3 aStart, Vector3 aChange, float aDuration)
        {
            float vTime = aTime / (aDuration / 2);
            if (vTime < 1)
            {
                return new Vector3(aChange.x / 2 * vTime * vTime + aStart.x,
                                   aChange.y / 2 * vTime * vTime + aStart.y,
                                   aChange.z / 2 * vTime * vTime + aStart.z);
            }
            // After the decrement vTime is in 0..1, and −(vTime(vTime − 2) − 1) = 1 + 2vTime −
            // vTime² rises from 1 to 2. The value therefore goes from change/2 to change.
            vTime--;
            return new Vector3(-aChange.x / 2 * (vTime * (vTime - 2) - 1) + aStart.x,
                               -aChange.y / 2 * (vTime * (vTime - 2) - 1) + aStart.y,
                               -aChange.z / 2 * (vTime * (vTime - 2) - 1) + aStart.z);
        }

        /// <summary>
        /// For example, change 10, duration 1 and time 0.75 give vTime 1.5, which becomes 0.5. The
        /// result is −5·(0.5·(−1.5) − 1) = −5·(−1.75) = 8.75.
        /// </summary>
        public static float QuadraticEasingInOut (float aTime, float aStart, float aChange, float aDuration)
        {
            float vTime = aTime / (aDuration / 2);
            if (vTime < 1)
            {
                return aChange / 2 * vTime * vTime + aStart;
            }
            vTime--;
            return -aChange / 2 * (vTime * (vTime - 2) - 1) + aStart;
        }

        /// <summary>
        /// −f(f − 2) equals 2f − f², which goes from 0 to 1 with a falling slope. For example,
        /// change 10 and f 0.5 give 10·0.75 = 7.5.
        /// </summary>
        public static Vector3 QuadraticEasingOut (float aTime, Vector3 aStart, Vector3 aChange, float aDuration)
        {
            float vTime = aTime / aDuration;
            return new Vector3(-aChange.x * vTime * (vTime - 2) + aStart.x,
                               -aChange.y * vTime * (vTime - 2) + aStart.y,
                               -aChange.z * vTime * (vTime - 2) + aStart.z);
        }

        public static float QuadraticEasingOut (float aTime, float aStart, float aChange, float aDuration)
        {
            float vTime = aTime / aDuration;
            return -aChange * vTime * (vTime - 2) + aStart;
        }

        /// <summary>
        /// The value is start + change·f⁴ on each axis, so f 0.5 covers only 1/16 of the change.
        /// </summary>
        public static Vector3 QuarticEasingIn (float aTime, Vector3 aStart, Vector3 aChange, float aDuration)
        {
            float vTime = aTime / aDuration;
            return new Vector3(aChange.x * vTime * vTime * vTime * vTime + aStart.x,
                               aChange.y * vTime * vTime * vTime * vTime + aStart.y,
                               aChange.z * vTime * vTime * vTime * vTime + aStart.z);
        }

        public static float QuarticEasingIn (float aTime, float aStart, float aChange, float aDuration)
        {
            float vTime = aTime / aDuration;
            return aChange * vTime * vTime * vTime * vTime + aStart;
        }

        public static Vector3 QuarticEasingInOut (float aTime, Vector3 aStart, Vector3 aChange, float aDuration)
        {
            float vTime = aTime / (aDuration / 2);
            if (vTime < 1)
            {
                return new Vector3(aChange.x / 2 * vTime * vTime * vTime * vTime + aStart.x,
                                   aChange.y / 2 * vTime * vTime * vTime * vTime + aStart.y,
                                   aChange.z / 2 * vTime * vTime * vTime * vTime + aStart.z);
            }
            // Shifting vTime to −1..0 makes vTime⁴ − 2 run from −1 to −2. Multiplied by −change/2,
            // the value moves from change/2 to change.
            vTime -= 2;
            return new Vector3(-aChange.x / 2 * (vTime * vTime * vTime * vTime - 2) + aStart.x,
                               -aChange.y / 2 * (vTime * vTime * vTime * vTime - 2) + aStart.y,
                               -aChange.z / 2 * (vTime * vTime * vTime * vTime - 2) + aStart.z);
        }

        /// <summary>
        /// For example, change 10, duration 1 and time 0.75 give vTime 1.5, which becomes −0.5. The
        /// result is −5·(0.0625 − 2) = 9.6875.
        /// </summary>
        public static float QuarticEasingInOut (float aTime, float aStart, float aChange, float aDuration)
        {
            float vTime = aTime / (aDuration / 2);
            if (vTime < 1)
            {
                return aChange / 2 * vTime * vTime * vTime * vTime + aStart;
            }
            vTime -= 2;
            return -aChange / 2 * (vTime * vTime * vTime * vTime - 2) + aStart;
        }

        public static Vector3 QuarticEasingOut (float aTime, Vector3 aStart, Vector3 aChange, float aDuration)
        {
            float vTime = aTime / aDuration;
            // With vTime in −1..0, 1 − vTime⁴ climbs from 0 to 1. For example, change 10 and f 0.5
            // give vTime −0.5 and 10·(1 − 0.0625) = 9.375.
            vTime--;
            return new Vector3(-aChange.x * (vTime * vTime * vTime * vTime - 1) + aStart.x,
                               -aChange.y * (vTime * vTime * vTime * vTime - 1) + aStart.y,
                               -aChange.z * (vTime * vTime * vTime * vTime - 1) + aStart.z);
        }

        public static float QuarticEasingOut (float aTime, float aStart, float aChange, float aDuration)
        {
            float vTime = aTime / aDuration;
            vTime--;
            return -aChange * (vTime * vTime * vTime * vTime - 1) + aStart;
        }

        /// <summary>
        /// The value is start + change·f⁵ on each axis, so f 0.5 covers 1/32 of the change.
        /// </summary>
        public static Vector3 QuinticEasingIn (float aTime, Vector3 aStart, Vector3 aChange, float aDuration)
        {
            float vTime = aTime / aDuration;
            return new Vector3(aChange.x * vTime * vTime * vTime * vTime * vTime + aStart.x,
                               aChange.y * vTime * vTime * vTime * vTime * vTime + aStart.y,
                               aChange.z * vTime * vTime * vTime * vTime * vTime + aStart.z);
        }

        public static float QuinticEasingIn (float aTime, float aStart, float aChange, float aDuration)
        {
            float vTime = aTime / aDuration;
            return aChange * vTime * vTime * vTime * vTime * vTime + aStart;
        }

        public static Vector3 QuinticEasingInOut (float aTime, Vector3 aStart, Vector3 aChange, float aDuration)
        {
            float vTime = aTime / (aDuration / 2);
            if (vTime < 1)
            {
                return new Vector3(aChange.x / 2 * vTime * vTime * vTime * vTime * vTime + aStart.x,
                                   aChange.y / 2 * vTime * vTime * vTime * vTime * vTime + aStart.y,
                                   aChange.z / 2 * vTime * vTime * vTime * vTime * vTime + aStart.z);
            }
            // Shifting vTime to −1..0 makes vTime⁵ + 2 run from 1 to 2, so the second half
            // continues from change/2 to change.
            vTime -= 2;
            return new Vector3(aChange.x / 2 * (vTime * vTime * vTime * vTime * vTime + 2) + aStart.x,
                               aChange.y / 2 * (vTime * vTime * vTime * vTime * vTime + 2) + aStart.y,
                               aChange.z / 2 * (vTime * vTime * vTime * vTime * vTime + 2) + aStart.z);
        }

        public static float QuinticEasingInOut (float aTime, float aStart, float aChange, float aDuration)
        {
            float vTime = aTime / (aDuration / 2);
            if (vTime < 1)
            {
                return aChange / 2 * vTime * vTime * vTime * vTime * vTime + aStart;
            }
            vTime -= 2;
            return aChange / 2 * (vTime * vTime * vTime * vTime * vTime + 2) + aStart;
        }

        /// <summary>
        /// With vTime in −1..0, vTime⁵ + 1 rises from 0 to 1. For example, change 10 and f 0.5 give
        /// 10·(−0.03125 + 1) = 9.6875.
        /// </summary>
        public static Vector3 QuinticEasingOut (float aTime, Vector3 aStart, Vector3 aChange, float aDuration)
        {
            float vTime = aTime / aDuration;
            vTime--;
            return new Vector3(aChange.x * (vTime * vTime * vTime * vTime * vTime + 1) + aStart.x,
                               aChange.y * (vTime * vTime * vTime * vTime * vTime + 1) + aStart.y,
                               aChange.z * (vTime * vTime * vTime * vTime * vTime + 1) + aStart.z);
        }

        public static float QuinticEasingOut (float aTime, float aStart, float aChange, float aDuration)
        {
            float vTime = aTime / aDuration;
            vTime--;
            return aChange * (vTime * vTime * vTime * vTime * vTime + 1) + aStart;
        }

        /// <summary>
        /// Same straight line as the float SimpleLinear, applied to each axis.
        /// </summary>
        public static Vector3 SimpleLinear (float aTime, Vector3 aStart, Vector3 aChange, float aDuration)
        {
            return new Vector3(aChange.x * aTime / aDuration + aStart.x,
                               aChange.y * aTime / aDuration + aStart.y,
                               aChange.z * aTime / aDuration + aStart.z);
        }

        /// <summary>
        /// change·t is computed before dividing by the duration. For example, start 2, change 8,
        /// time 3 and duration 4 give 24/4 + 2 = 8.
        /// </summary>
        public static float SimpleLinear (float aTime, float aStart, float aChange, float aDuration)
        {
            return aChange * aTime / aDuration + aStart;
        }

        /// <summary>
        /// Adds change·(1 − cos(f·π/2)). The cosine falls from 1 at f 0 to 0 at f 1, so the value
        /// runs from start to start + change, slowly at first.
        /// </summary>
        public static Vector3 SinusoidalIn (float aTime, Vector3 aStart, Vector3 aChange, float aDuration)
        {
            return new Vector3(-aChange.x * Mathf.Cos(aTime / aDuration * (Mathf.PI / 2)) + aChange.x + aStart.x,
                               -aChange.y * Mathf.Cos(aTime / aDuration * (Mathf.PI / 2)) + aChange.y + aStart.y,
                               -aChange.z * Mathf.Cos(aTime / aDuration * (Mathf.PI / 2)) + aChange.z + aStart.z);
        }

        public static float SinusoidalIn (float aTime, float aStart, float aChange, float aDuration)
        {
            return -aChange * Mathf.Cos(aTime / aDuration * (Mathf.PI / 2)) + aChange + aStart;
        }

        /// <summary>
        /// (1 − cos(π·f))/2 goes from 0 to 1 and is steepest at f 0.5, where the value is start +
        /// change/2. One cosine covers both halves, so no branch is needed.
        /// </summary>
        public static Vector3 SinusoidalInOut (float aTime, Vector3 aStart, Vector3 aChange, float aDuration)
        {
            return new Vector3(-aChange.x / 2 * (Mathf.Cos(Mathf.PI * aTime / aDuration) - 1) + aStart.x,
                               -aChange.y / 2 * (Mathf.Cos(Mathf.PI * aTime / aDuration) - 1) + aStart.y,
                               -aChange.z / 2 * (Mathf.Cos(Mathf.PI * aTime / aDuration) - 1) + aStart.z);
        }

        public static float SinusoidalInOut (float aTime, float aStart, float aChange, float aDuration)
        {
            return -aChange / 2 * (Mathf.Cos(Mathf.PI * aTime / aDuration) - 1) + aStart;
        }

        /// <summary>
        /// sin(f·π/2) rises from 0 to 1, fastest at the start. For example, change 10 and f 0.5
        /// give sin(π/4) ≈ 0.707, so the value is about start + 7.07.
        /// </summary>
        public static Vector3 SinusoidalOut (float aTime, Vector3 aStart, Vector3 aChange, float aDuration)
        {
            return new Vector3(aChange.x * Mathf.Sin(aTime / aDuration * (Mathf.PI / 2)) + aStart.x,
                               aChange.y * Mathf.Sin(aTime / aDuration * (Mathf.PI / 2)) + aStart.y,
                               aChange.z * Mathf.Sin(aTime / aDuration * (Mathf.PI / 2)) + aStart.z);
        }

        public static float SinusoidalOut (float aTime, float aStart, float aChange, float aDuration)
        {
            return aChange * Mathf.Sin(aTime / aDuration * (Mathf.PI / 2)) + aStart;
        }
    }
}
