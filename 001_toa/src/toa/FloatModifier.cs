/*
 * Computes a float stat from a base value, a flat additive modifier and percentage modifiers, then
 * multiplies the result by a scale. Only the largest positive percentage and the most negative
 * percentage count; every added percentage is still kept in a list so the next extreme can be
 * found after a removal. The unscaled result is cached, and each mutator that can change it clears
 * mIsCached so that the next GetValue recomputes it. Reset clears the flat modifier and the scale
 * but leaves the percentage lists and their tracked extremes as they are.
 */
using System.Collections.Generic;


namespace toa
{
    public class FloatModifier
    {
        private float mBaseValue;
        private float mCachedModifier;

        private bool mIsCached;

        private float mModifier;
        /// <summary>
        /// Largest positive percentage currently applied, or 0 when none; percentages are fractions
        /// of the base value, so 0.2 means +20%.
        /// </summary>
        private float mBiggerPercentageIncreaser;
        /// <summary>
        /// Most negative percentage currently applied (the smallest value), or 0 when none.
        /// </summary>
        private float mBiggerPercentageDecreaser;
        private List<float> mPercentageIncreaserList = new List<float>();
        private List<float> mPercentageDecreaserList = new List<float>();

        /// <summary>
        /// Applied after the cache, so changing it needs no cache invalidation.
        /// </summary>
        private float mScale = 1.0f;

        public float BaseValue
        {
            get { return mBaseValue; }
        }
        public float Scale
        {
            get { return mScale; }
            set { mScale = value; }
        }

        public FloatModifier(float aBaseValue)
        {
            mBaseValue = aBaseValue;
        }
        public FloatModifier()
        {
            mBaseValue = 0.0f;
        }

        public void Decrease(float aModifier, bool aClamp = false)
        {
            mModifier -= aModifier;

            // Clamping floors the flat modifier itself at zero, not the final value: with a
            // modifier of 5, Decrease(8, true) leaves 0 rather than -3.
            if (aClamp && mModifier < 0)
            {
                mModifier = 0.0f;
            }

            mIsCached = false;
        }
        public void RemovePercentModifier(float aModifier, bool aClamp = false)
        {
            // Zero and negative values are looked up in the decreaser list, matching how
            // AddPercentModifier stores them.
            if (aModifier > 0)
            {
                for (int i = 0; i < mPercentageIncreaserList.Count; i++)
                {
                    // Removes only the first entry within 0.0001 of the value, so one call undoes
                    // one matching Add.
                    if (UnityUtils.CompareFloat(mPercentageIncreaserList[i], aModifier, 0.0001f) == 0)
                    {
                        mPercentageIncreaserList.RemoveAt(i);
                        break;
                    }
                }

                // The cache only needs invalidating when the removed value was the one in effect;
                // otherwise a new extreme is searched for by rescanning the remaining entries,
                // starting from 0.
                if (UnityUtils.CompareFloat(mBiggerPercentageIncreaser, aModifier, 0.0001f) == 0)
                {
                    mBiggerPercentageIncreaser = 0.0f;

                    for (int i = 0; i < mPercentageIncreaserList.Count; i++)
                    {
                        if (UnityUtils.CompareFloat(mPercentageIncreaserList[i], mBiggerPercentageIncreaser, 0.0001f) == 1)
                        {
                            mBiggerPercentageIncreaser = mPercentageIncreaserList[i];
                        }
                    }

                    mIsCached = false;
                }
            }
            else
            {
                for (int i = 0; i < mPercentageDecreaserList.Count; i++)
                {
                    if (UnityUtils.CompareFloat(mPercentageDecreaserList[i], aModifier, 0.0001f) == 0)
                    {
                        mPercentageDecreaserList.RemoveAt(i);
                        break;
                    }
                }

                if (UnityUtils.CompareFloat(mBiggerPercentageDecreaser, aModifier, 0.0001f) == 0)
                {
                    mBiggerPercentageDecreaser = 0.0f;

                    for (int i = 0; i < mPercentageDecreaserList.Count; i++)
                    {
                        if (UnityUtils.CompareFloat(mPercentageDecreaserList[i], mBiggerPercentageDecreaser, 0.0001f) == -1)
                        {
                            mBiggerPercentageDecreaser = mPercentageDecreaserList[i];
                        }
                    }

                    mIsCached = false;
                }
            }
        }

        public float GetValue()
        {
            if (!mIsCached)
            {
                // Percentages apply to the base value only, not to the flat modifier. For example,
                // base 100, flat +10, increaser 0.2 and decreaser -0.1 give 110 + 100 × 0.1 = 120,
                // which is then multiplied by the scale.
                mCachedModifier = mBaseValue + mModifier;

                float percentModifier = mBiggerPercentageDecreaser + mBiggerPercentageIncreaser;
                if (percentModifier != 0.0f)
                    mCachedModifier += mBaseValue * percentModifier;

                mIsCached = true;
            }

            return mCachedModifier * mScale;
        }
        public float GetRoundedValue()
        {
            return UnityEngine.Mathf.Round(GetValue());
        }

        public void Increase(float aModifier)
        {
            mModifier += aModifier;

            mIsCached = false;
        }
        public void AddPercentModifier(float aModifier)
        {
            if (aModifier > 0)
            {
                // Every positive value is stored even if it is not the largest, so
                // RemovePercentModifier can fall back to it later.
                mPercentageIncreaserList.Add(aModifier);

                if (mBiggerPercentageIncreaser < aModifier)
                {
                    mBiggerPercentageIncreaser = aModifier;
                    mIsCached = false;
                }
            }
            else
            {
                // A zero value lands here but never becomes the tracked decreaser, because 0 is
                // not below the initial 0.
                mPercentageDecreaserList.Add(aModifier);

                if (mBiggerPercentageDecreaser > aModifier)
                {
                    mBiggerPercentageDecreaser = aModifier;
                    mIsCached = false;
                }
            }
        }
        public void Reset()
        {
            mModifier = 0;
            mScale = 1.0f;

            mIsCached = false;
        }
        /// <summary>
        /// Sets a new base after the modifier and scale are reset; the cache is already invalidated
        /// by Reset.
        /// </summary>
        public void Reset(float aValue)
        {
            Reset();
            mBaseValue = aValue;
        }
    }
}
