/*
 * Asks the player to rate the app, recording when the prompt was shown and saving the answer in
 * UserSavedInfo. Each button hides the popup; only Rate and No Thanks set saved flags, while Later
 * and Close leave them unchanged.
 */
using I2.Loc;

using System;

using TMPro;

using UnityEngine;

namespace toa
{
    public class PopupRate : FrimaEngine.UIScreen
    {
        [SerializeField]
        private TextMeshProUGUI m_TitleText;

        [SerializeField]
        private TextMeshProUGUI m_DescriptionText;

        [SerializeField]
        private TextMeshProUGUI m_NoButtonText;

        [SerializeField]
        private TextMeshProUGUI m_LaterButtonText;

        [SerializeField]
        private TextMeshProUGUI m_RateButtonText;

        private void Start()
        {
            // The shown time is saved as soon as the popup starts, whatever button is pressed
            // later.
            UserSavedInfo.mCurrent.AppRatePopupLastTimeShown = DateTime.Now;
            UserSavedInfo.Save();
            LocalizeTextfields();
        }

        private void LocalizeTextfields()
        {
            m_TitleText.text = ScriptLocalization.Get("UI/POPUP/POPUP_RateApp_Title");
            m_DescriptionText.text = ScriptLocalization.Get("UI/POPUP/POPUP_RateApp_Desc");
            m_NoButtonText.text = ScriptLocalization.Get("UI/BUTTON/BTN_RateNo");
            m_LaterButtonText.text = ScriptLocalization.Get("UI/BUTTON/BTN_RateLater");
            m_RateButtonText.text = ScriptLocalization.Get("UI/BUTTON/BTN_RateNow");
        }

        public void OnClosePressed()
        {
            FrimaEngine.MonoSingleton<SceneManager>.Instance.HideScreen(EScreen.POPUP_Rate);
        }

        public void OnRatePressed()
        {
            Application.OpenURL(@"https://play.google.com/store/apps/details?id=com.example.game");
            // The rated flag is set and saved right after the store page is requested, before the
            // popup hides.
            UserSavedInfo.mCurrent.AppHasBeenRated = true;
            UserSavedInfo.Save();
            FrimaEngine.MonoSingleton<SceneManager>.Instance.HideScreen(EScreen.POPUP_Rate);
        }

        public void OnNoThanksPressed()
        {
            // Saving the refusal here is the only place this popup records a denial.
            UserSavedInfo.mCurrent.UserDeniedAppRating = true;
            UserSavedInfo.Save();
            FrimaEngine.MonoSingleton<SceneManager>.Instance.HideScreen(EScreen.POPUP_Rate);
        }

        public void OnLaterPressed()
        {
            FrimaEngine.MonoSingleton<SceneManager>.Instance.HideScreen(EScreen.POPUP_Rate);
        }
    }
}
