/*
 * Shows overall and per-faction card collection progress each time the object is enabled. OnEnable
 * asks DataManager for the owned unique and total card counts of the three factions, fills the
 * three faction widgets, and sums the counts into one overall ratio. UpdateAnim then fills the
 * slider from zero to that ratio while the text shows the percentage.
 */
using System.Collections;
using System.Collections.Generic;
using FrimaEngine;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ValsaLin.Games.Toa;

namespace toa
{
    public class CollectionModule : UnityBehaviour 
    {
        [SerializeField]
        private Slider m_CollectionProgressSlider;
        [SerializeField]
        private TextMeshProUGUI m_CollectionProgressionTextField;
        [SerializeField]
        private ImageIgloo m_CollectionPregressHandle;
        [SerializeField]
        private FactionCollectionProgress m_NatureCollectionFilling;
        [SerializeField]
        private FactionCollectionProgress m_UndeadCollectionFilling;
        [SerializeField]
        private FactionCollectionProgress m_SelrofenCollectionFilling;


        /// <summary>
        /// Target slider value: owned unique cards divided by all cards of the three factions.
        /// </summary>
        private float mSliderValue;

        /// <summary>
        /// Seconds the slider takes to fill from zero to its target.
        /// </summary>
        [SerializeField]
        private float m_SliderTweenTime = 2f;

        private float mLerpTime = 0;

        void OnEnable()
        {
            mLerpTime = 0;
            mSliderValue = 0;
            m_CollectionProgressSlider.value = 0;

            int tNatureUniqueCardOwned = MonoSingleton<DataManager>.Instance.GetUniqueCardsOwnedByFaction(EFaction.Nature);
            int tNatureTotalCards = MonoSingleton<DataManager>.Instance.GetTotalCardsByFaction(EFaction.Nature);
            m_NatureCollectionFilling.SetProgression(tNatureUniqueCardOwned, tNatureTotalCards);

            int tUndeadUniqueCardOwned = MonoSingleton<DataManager>.Instance.GetUniqueCardsOwnedByFaction(EFaction.Undead);
            int tUndeadTotalCards = MonoSingleton<DataManager>.Instance.GetTotalCardsByFaction(EFaction.Undead);
            m_UndeadCollectionFilling.SetProgression(tUndeadUniqueCardOwned, tUndeadTotalCards);

            int tAbfaOrderUniqueCardOwned = MonoSingleton<DataManager>.Instance.GetUniqueCardsOwnedByFaction(EFaction.Selrofen);
            int tSelrofenOrderTotalCards = MonoSingleton<DataManager>.Instance.GetTotalCardsByFaction(EFaction.Selrofen);
            m_SelrofenCollectionFilling.SetProgression(tAbfaOrderUniqueCardOwned, tSelrofenOrderTotalCards);

            int tCurrentUniqueCardOwned = tNatureUniqueCardOwned + tUndeadUniqueCardOwned + tAbfaOrderUniqueCardOwned;
            int tTotalCards = tNatureTotalCards + tUndeadTotalCards + tSelrofenOrderTotalCards;
            // For example, 30 owned out of 120 total gives 0.25.
            mSliderValue = (float)tCurrentUniqueCardOwned / (float)tTotalCards;

            m_CollectionProgressionTextField.text = "0%";

            StartCoroutine(UpdateAnim());
        }

        /// <summary>
        /// Advances the Lerp factor by deltaTime scaled to the tween time, so with 2 seconds it
        /// grows by 0.5 per second and the slider reaches any target after 2 seconds. Mathf.Lerp
        /// clamps the factor at 1, which lands the value exactly on the target and ends the loop.
        /// The text truncates, so 0.456 shows 45%. A target of 0 skips the loop and leaves the text
        /// at 0%.
        /// </summary>
        private IEnumerator UpdateAnim()
        {
            mLerpTime = 0;
            float tAnimTime = 1 / m_SliderTweenTime;

            while (m_CollectionProgressSlider.value < mSliderValue)
            {
                mLerpTime += Time.deltaTime * tAnimTime;
                m_CollectionProgressSlider.value = Mathf.Lerp(0, mSliderValue, mLerpTime);
                m_CollectionProgressionTextField.text = ((int)(m_CollectionProgressSlider.value * 100f)).ToString() + "%";

                // The handle is hidden only when the slider is completely full.
                if (m_CollectionProgressSlider.value == 1)
                {
                    m_CollectionPregressHandle.gameObject.SetActive(false);
                }

                yield return null;
            }
        }
    }
}
