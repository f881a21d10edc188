/*
 * Offers to buy missing soft currency with hard currency. InitInfos stores the amount and
 * callback, Start turns the amount into a hard-currency price and shows it, and the buy button
 * either spends that price or falls back to the not-enough-hard-currency popup.
 */
using System;
using FrimaEngine;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace toa
{
    public class PopupNotEnoughSC : UIScreen
    {
        public struct SPopupConfig
        {
            public Action mCallback;
            public int    mSoftCurrency;
        }

        private const int DEFAULT_CONVERSION = 16;

        [SerializeField] private TextMeshProUGUI m_HardCurrencyText;

        private int          mPriceHC;
        private SPopupConfig mPopupConfig;

        public override void InitInfos(object aPopupConfig)
        {
            mPopupConfig = (SPopupConfig) aPopupConfig;
        }

        public void OnBuySoftCurrencyPressed()
        {
            if (MonoSingleton<DataManager>.Instance.GetCurrencyAmount(ECurrency.HARD) >= mPriceHC)
            {
                MonoSingleton<DataManager>.Instance.BuyCurrency(ECurrency.HARD, ECurrency.SOFT, mPriceHC, mPopupConfig.mSoftCurrency);
                if (mPopupConfig.mCallback != null)
                {
                    mPopupConfig.mCallback.Invoke();
                }
            }
            else
            {
                MonoSingleton<SceneManager>.Instance.ShowScreen(EScreen.POPUP_NotEnoughHC, true);
            }

            // This popup is hidden in both branches, after the purchase or after asking for the
            // hard-currency popup.
            MonoSingleton<SceneManager>.Instance.HideScreen(EScreen.POPUP_NotEnoughSC);
        }

        public void OnClosePressed()
        {
            MonoSingleton<SceneManager>.Instance.HideScreen(EScreen.POPUP_NotEnoughSC);
        }

        public void Start()
        {
            int conversion = MonoSingleton<ParameterManager>.Instance.GetHardToSoftCurrencyConversion();

            if (conversion > 0)
            {
                // The price is rounded up: e.g. 100 soft at a conversion of 16 is 6.25, giving 7.
                // A conversion of zero or less uses DEFAULT_CONVERSION instead.
                mPriceHC = Mathf.CeilToInt((float) mPopupConfig.mSoftCurrency/(float) conversion);
            }
            else
            {
                mPriceHC = Mathf.CeilToInt(mPopupConfig.mSoftCurrency/(float) DEFAULT_CONVERSION);
            }

            // A zero price, e.g. from a soft amount of 0 or from no config having been set before
            // Start, is raised to 1.
            if (mPriceHC == 0)
            {
                mPriceHC = 1;
            }

            m_HardCurrencyText.text = mPriceHC.ToString();
        }
    }
}
