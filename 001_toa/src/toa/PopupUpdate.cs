/*
 * A popup shown in one of two modes passed through InitInfos. Update mode shows the first panel,
 * with a button that opens a store page. Reward mode shows the second panel with the configured
 * hard-currency amount. Collecting, or closing in Reward mode, runs GiveReward once. That call
 * records the current app version for the player and plays a doober animation. Each arriving
 * doober raises a hard-currency increment event. When all are done, the popup dispatches a
 * currency update and hides itself.
 */
using System;
using System.Collections.Generic;
using FrimaEngine;
using I2.Loc;
using TMPro;
using UnityEngine;


namespace toa
{
    public class PopupUpdate : UIScreen
    {
        [Serializable]
        private struct SPopupPanel
        {
            public GameObject m_Content;
            public ButtonIgloo m_Button;
        }

        /// <summary>
        /// The mode also selects the panel: Update uses m_PanelList[0] and Reward uses
        /// m_PanelList[1].
        /// </summary>
        public enum EUpdateMode
        {
            Update,
            Reward
        }

		[SerializeField] private List<SPopupPanel>	m_PanelList;
		[SerializeField] private TextMeshProUGUI m_Amount;
		[SerializeField] private TextMeshProUGUI m_AmountShadow;
		[SerializeField] private GameObject m_Currencies;
		[SerializeField] private Doobers 	m_HardCurrencyDoobers;

		private EUpdateMode mCurrentPopupMode;
		private bool mIsGiveReward;

        #region UIScreen

        public void Awake()
		{
			for (int i = 0; i < m_PanelList.Count; i++)
			{
			}
		}

        public void Start()
        {
            // Reset on each Start, so the reward can be granted only once per showing.
            mIsGiveReward = false;

            switch (mCurrentPopupMode)
            {
                case EUpdateMode.Update:
                    ShowUpdatePanel();
                    break;
                case EUpdateMode.Reward:
                    ShowRewardPanel();
                    break;
                default:
                    ShowUpdatePanel();
                    break;
            }
        }

        private void ShowUpdatePanel()
        {
            HideAllPanel();
			// Update mode hides the amount texts and the currency display used by the reward
			// panel.
			m_Amount.gameObject.SetActive(false);
			m_AmountShadow.gameObject.SetActive(false);
			m_Currencies.SetActive(false);
            m_PanelList[0].m_Content.SetActive(true);
        }

        private void ShowRewardPanel()
        {
            HideAllPanel();
            m_PanelList[1].m_Content.SetActive(true);
			m_Currencies.SetActive(true);

			int lAmount = MonoSingleton<ParameterManager>.Instance.GetUpdateRewardQuantity();
			// For example, a quantity of 50 shows as x50 in both the text and its shadow.
			m_Amount.text = "x" + lAmount;
			m_AmountShadow.text = "x" + lAmount;
        }

        private void HideAllPanel()
        {
            for (int i = 0; i < m_PanelList.Count; i++)
                m_PanelList[i].m_Content.SetActive(false);
        }

        public override void InitInfos(object aInfos)
        {
            mCurrentPopupMode = (EUpdateMode) aInfos;
        }

        public void OnBtnGotoUpdatePage()
        {
            AudioManager.Instance.PlaySound(ESfx.SFX_ButtonPressed.ToString());
            string lURL = string.Empty;
			lURL = "https://play.google.com/store/apps/details?id=com.garrarel.toa";
            if (!string.IsNullOrEmpty(lURL))
                Application.OpenURL(lURL);
        }

        public void OnBtnCollectReward()
        {
			AudioManager.Instance.PlaySound(ESfx.SFX_ButtonPressed.ToString());
            GiveReward();
        }

        private void GiveReward()
        {
            // The flag makes the collect button and the close button share one grant. Any later
            // call does nothing.
            if (!mIsGiveReward)
            {
                mIsGiveReward = true;

                m_PanelList[1].m_Button.interactable = false;

				DataManager.Instance.UpdatePlayerVersion(ToaConfiguration.Instance.AppVersion);

				int lAmount = MonoSingleton<ParameterManager>.Instance.GetUpdateRewardQuantity();
				m_HardCurrencyDoobers.OnDooberArrive += OnOnDooberArriveHard;
				m_HardCurrencyDoobers.OnAllDooberDone += OnOnAllDooberDoneHard;
				// Starts the doobers with 6 and lAmount as arguments. The per-arrival values come
				// back through OnOnDooberArriveHard.
				m_HardCurrencyDoobers.Play(6, lAmount);
				AudioManager.Instance.PlaySound(ESfx.SFX_ExplosionGem.ToString());
			}
        }
        
        public void OnClosePressed()
        {
            // In Update mode, closing does nothing and the popup stays open. In Reward mode, it
            // grants the reward, and the popup hides itself once the doobers finish.
            switch (mCurrentPopupMode)
            {
                case EUpdateMode.Update:
                    break;
                case EUpdateMode.Reward:
                    GiveReward();
                    break;
            }
        }

        private void OnOnAllDooberDoneHard()
		{
			// Handlers are detached before hiding, so a later Play on the same doobers does not
			// call back into this screen.
			m_HardCurrencyDoobers.OnDooberArrive -= OnOnDooberArriveHard;
			m_HardCurrencyDoobers.OnAllDooberDone -= OnOnAllDooberDoneHard;

			EventManager.Instance.Dispatch(EGlobalEvent.OnCurrencyUpdated);

			SceneManager.Instance.HideScreen(EScreen.POPUP_Update);
		}

		private void OnOnDooberArriveHard(int aValue)
		{
			EventManager.Instance.Dispatch(EGlobalEvent.OnIncHardCurrency, aValue);
        }
        #endregion
    }
}
