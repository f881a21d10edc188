/*
 * Runs the starting-hand confirmation popup. Awake picks one setup: in PvP a countdown starts from
 * a parameter value; in the stage 01 essence tutorial step the glow and subtitle are hidden; in
 * the stage 02 replace step it waits for a card-removal event. Battle music starts in every case.
 * Confirmation comes from the button or, in PvP, from Update when the countdown runs out, and
 * mPlayerConfirmed stops the timer from confirming a second time.
 */
using FrimaEngine;
using FrimaTools;
using I2.Loc;
using rnd = UnityEngine.Random;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using frima = allalor;

namespace toa
{
    public class PopupStartingHand : UIScreen
    {
		#region Inspector Fields

        [SerializeField] private GameObject m_ConfirmButton;
        [SerializeField] private GameObject m_ConfirmGlow;
        [SerializeField] private TextMeshProUGUI m_HandConfirmationTimer;
        [SerializeField] private TextMeshProUGUI m_TextConfirmButton;
        [SerializeField] private TextMeshProUGUI m_TextPopupSubTitle;
        [SerializeField] private TutorialBlockerParenting m_TutorialBlocker;
        [SerializeField] private GameObject m_WaitingMessage;

		#endregion

		#region Fields

        private int mTimerLimit;
        private bool mPlayerConfirmed = false;
        /// <summary>
        /// -1 means there is no countdown. Only the PvP branch of Awake sets a real start time, and
        /// Update does nothing until then.
        /// </summary>
        private long mStartingTimer = -1;

		#endregion


		#region Methods

        public void Awake()
        {
            if (GameController.IsPvp)
            {
                mPlayerConfirmed = false;
                m_HandConfirmationTimer.gameObject.SetActive(true);
                // Integer division by 1000 truncates the timestamp, so the start time and the
                // current time are compared in the same whole units that the seconds label counts.
                mStartingTimer = frima.common.time.TimeUtils.CurrentTimeStamp / 1000;
                mTimerLimit = MonoSingleton<ParameterManager>.Instance.GetPvpHandSelectionTimer();
                m_HandConfirmationTimer.text = string.Format("{0}{1}", mTimerLimit.ToString("0"), ScriptLocalization.Get("UI/POPUP/POPUP_Second"));
            }
            else if (MonoSingleton<TutorialManager>.Instance.Step == TutorialManager.ETutorialStep.STEP_STAGE_01_ESSENCE)
            {
                m_ConfirmGlow.SetActive(false);
                m_TextPopupSubTitle.gameObject.SetActive(false);
            }
            else if (MonoSingleton<TutorialManager>.Instance.Step == TutorialManager.ETutorialStep.STEP_STAGE_02_REPLACE)
            {
                MonoSingleton<EventManager>.Instance.AddListener(EGlobalEvent.OnCardRemovedTutorial, OnCardRemovedTutorial);
            }

            // play battle music here so that player data is loaded
            ScreenMainMenu.mIsPlaying = false;
            MonoSingleton<AudioManager>.Instance.PlayMusic(ESounds.MUSIC_Battle.ToString(), 1f, 0f, 0f);
        }

        private void OnCardRemovedTutorial()
        {
            // The listener is removed first, so the tutorial advances only once per popup even if
            // the event is dispatched again.
            MonoSingleton<EventManager>.Instance.RemoveListener(EGlobalEvent.OnCardRemovedTutorial, OnCardRemovedTutorial);
            MonoSingleton<TutorialManager>.Instance.NextStep();
            m_TutorialBlocker.EnableTutorial();
        }

        /// <summary>
        /// Player Confirm Start Hand
        /// </summary>
        public void OnConfirmPressed()
        {
            // In the tutorial confirm step, confirming also advances the tutorial and removes its
            // blocker and tap hint.
            if(MonoSingleton<TutorialManager>.Instance.Step == TutorialManager.ETutorialStep.STEP_STAGE_02_CONFIRM)
            {
                //Tutorial Confirm
                MonoSingleton<DeltaDNAManager>.Instance.SendFTUECompletedStep(EAnalyticTutorialStep.stage2StartingHandConfirm, "None");
                MonoSingleton<TutorialManager>.Instance.NextStep();
                m_TutorialBlocker.DisableTutorial();
                MonoSingleton<TutorialManager>.Instance.HideTapFinger();
            }
            
            // Once this is set, Update no longer calls this method when the timer expires.
            mPlayerConfirmed = true;
            MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnConfirmHand);
            m_ConfirmButton.SetActive(false);
            m_ConfirmGlow.SetActive(false);
            if (GameController.IsPvp)
                m_WaitingMessage.SetActive(true);
        }

        /// <summary>
        /// Show the confirmation button, triggered from the PopupDraft
        /// </summary>
        public void ShowConfirmButton()
        {
            m_ConfirmButton.SetActive(true);
            m_ConfirmGlow.SetActive(true);

            // In the essence step the button is relabelled and the waiting message is left as it
            // is. In every other step the waiting message is hidden.
            if (MonoSingleton<TutorialManager>.Instance.Step == TutorialManager.ETutorialStep.STEP_STAGE_01_ESSENCE)
            {
                LocUtils.SetTextFromLoc(m_TextConfirmButton, "UI/BUTTON/BTN_BATTLE", "Loc Missing!!!");
            }
            if (MonoSingleton<TutorialManager>.Instance.Step != TutorialManager.ETutorialStep.STEP_STAGE_01_ESSENCE)
            {
                m_WaitingMessage.SetActive(false);
            }

            // Only tutorial game 2 raises the starting-hand tutorial event.
            if (MonoSingleton<TutorialManager>.Instance.IsInTutorial && MonoSingleton<TutorialManager>.Instance.GameID == 2)
            {
                MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnStartingHandTutorial);
            }
        }

        public void Update()
        {
            // only update the timer if this a PvP match
            if (GameController.IsPvp && mStartingTimer != -1 && m_HandConfirmationTimer.IsActive())
            {
                long timeStamp = frima.common.time.TimeUtils.CurrentTimeStamp / 1000;
                // Example: a limit of 20 and a start of 1000 leave 12 at 1008. At 1020 or later
                // the timer is hidden and, if the hand is not yet confirmed, it is confirmed
                // automatically. Hiding the timer makes IsActive false, so this block stops
                // running after that.
                long timer = mTimerLimit - (timeStamp - mStartingTimer);
                if (timer <= 0)
                {
                    m_HandConfirmationTimer.gameObject.SetActive(false);
                    if (!mPlayerConfirmed)
                    {
                        OnConfirmPressed();
                    }
                }
                m_HandConfirmationTimer.text = string.Format("{0}{1}", timer.ToString("0"), ScriptLocalization.Get("UI/POPUP/POPUP_Second"));
            }
        }
        #endregion
    }
}
