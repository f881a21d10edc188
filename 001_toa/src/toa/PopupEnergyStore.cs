/*
 * Shows the energy refill popup. Every frame it recomputes the energy missing up to the maximum
 * and prices the refill. Buying spends through the data manager. On failure it opens the currency
 * store on the hard tab, and on success it closes itself. It announces currency-popup opened in
 * Awake and closed in OnDestroy.
 */
using System;
using FrimaEngine;
using UnityEngine;
using UnityEngine.UI;

namespace toa
{
    public class PopupEnergyStore : UIScreen
    {
        [SerializeField] private ButtonIgloo m_BtnBuy;
        [SerializeField] private ButtonIgloo m_BtnEnergy;
        [SerializeField] private TMPro.TextMeshProUGUI m_HardCurrencyAmount;
        [SerializeField] private TMPro.TextMeshProUGUI m_TextBtnBuy;
        [SerializeField] private TMPro.TextMeshProUGUI m_Title;

        private int mCurrentMissingEnergy;

        public PopupEnergyStore()
        {

        }

        private void OnDestroy()
        {
            base.OnDestroy();
            MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnCurrencyPopupClosed);
        }

        public override void InitInfos(System.Object aInfos)
        {
            // The info object must be a string. It becomes the title.
            m_Title.text = (string)aInfos;
        }

        public void Awake()
        {
            // The -1 start makes the first RefreshUI write the button text whenever energy is at
            // or below the maximum.
            mCurrentMissingEnergy = -1;
            RefreshUI();

            if(m_BtnEnergy)
            { 
                m_BtnEnergy.interactable = false;
            }

            MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnCurrencyPopupOpened);
        }

        public void OnBtnCurrencyStore()
        {
            MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_ButtonPressed.ToString(), 1f, 0f, 0f);
            MonoSingleton<SceneManager>.Instance.ShowScreenWithInfo(EScreen.POPUP_CurrencyStore, ECurrency.HARD);
        }

        public void OnBuyEnergy()
        {
            MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_ButtonPressed.ToString(), 1f, 0f, 0f);
            // The purchase covers the full missing amount stored by the last RefreshUI.
            if (MonoSingleton<DataManager>.Instance.BuyEnergy(mCurrentMissingEnergy))
            {
                MonoSingleton<SceneManager>.Instance.HideScreen(EScreen.POPUP_Energy);
            }
            else
            {
                MonoSingleton<SceneManager>.Instance.ShowScreenWithInfo(EScreen.POPUP_CurrencyStore, ECurrency.HARD);
            }
        }

        public void OnClosePressed()
        {
            MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_ButtonPressed.ToString(), 1f, 0f, 0f);
            MonoSingleton<SceneManager>.Instance.HideScreen(EScreen.POPUP_Energy);
        }

        private void RefreshUI()
        {
            int tMax = MonoSingleton<ParameterManager>.Instance.GetMaximumEnergy();
            int tCurPlayerEnergy = MonoSingleton<DataManager>.Instance.GetEnergyAmount();
            int tMissingEnergy = tMax - tCurPlayerEnergy;

            // Updates the button only when the missing amount changes. For example, a maximum of
            // 20 and 14 owned leaves 6 missing, and at 5 per unit the button shows 30. With 0
            // missing, the button is disabled.
            if (mCurrentMissingEnergy != tMissingEnergy)
            {
                mCurrentMissingEnergy = tMissingEnergy;
                m_BtnBuy.interactable = (mCurrentMissingEnergy != 0);

                int tEnergyCost = MonoSingleton<ParameterManager>.Instance.GetEnergyCost();
                int tTotalCost = mCurrentMissingEnergy * tEnergyCost;

                m_TextBtnBuy.text = tTotalCost.ToString();
            }
        }

        private void Update()
        {
            RefreshUI();
        }
    }
}
