/*
 * Animates a collection progress bar and its count label from zero up to an amount out of a total;
 * SetProgression resets both and starts the UpdateAnim coroutine.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using AllalorEngine = FrimaEngine;

namespace toa
{
    public class FactionCollectionProgress : AllalorEngine.UnityBehaviour
    {
        [SerializeField]
        ImageIgloo m_ProgressionFilling;

        [SerializeField]
        TextMeshProUGUI m_ProgressionTextfield;

        float mSliderValue = 0;
        float mLerpTime = 0;
        int mTotalCardInCollection = 0;
        int mCurrentProgression = 0;
        float mCardCounter = 0f;

        [SerializeField]
        float m_SliderTweenTime = 2;

        public void SetProgression(int aCurrentProgress, int aMaximum)
        {
            mTotalCardInCollection = aMaximum;
            mCurrentProgression = aCurrentProgress;

            m_ProgressionFilling.fillAmount = 0f;
            mSliderValue = (float) mCurrentProgression / (float) mTotalCardInCollection;
            m_ProgressionTextfield.text = "0/" + mTotalCardInCollection.ToString();
            StartCoroutine(UpdateAnim());
        }

        private IEnumerator UpdateAnim()
        {
            mCardCounter = 0;
            mLerpTime = 0;

            // The lerp time reaches 1 after m_SliderTweenTime seconds. Example: 30 of 120 with a 2
            // second tween gives a 0.25 target; after 1 second the fill is 0.125 and the label
            // reads 15/120. With zero progress the loop never runs.
            float lAnimTime = 1f / m_SliderTweenTime;
            while (m_ProgressionFilling.fillAmount < mSliderValue)
            {
                mLerpTime += Time.deltaTime * lAnimTime;
                mCardCounter += Time.deltaTime * mCurrentProgression * lAnimTime;
                m_ProgressionFilling.fillAmount = Mathf.Lerp(0, mSliderValue, mLerpTime);
                m_ProgressionTextfield.text = ((int)mCardCounter).ToString() + "/" + mTotalCardInCollection.ToString();
                yield return null;
            }
        }
    }
}
