/*
 * Lets the player pick a starting faction or skip the tutorial, and waits for DataManager to
 * finish before moving on. Both the faction buttons and the skip path call
 * DataManager.SelectFaction with OnDeckGenerated as the callback. The mIsSkiping flag, set just
 * before that call, decides whether the callback hands the faction to the tutorial or ends the
 * tutorial and loads the menu. When skipping, a faction picked earlier is kept; otherwise Undead
 * is used.
 */
using System;
using FrimaEngine;
using UnityEngine;
using UnityEngine.UI;

namespace toa
{
    public class PopupFactionSelection : UIScreen
    {
        [SerializeField]
        private GameObject m_SkipButton;

        [SerializeField]
        private ButtonIgloo m_NatureButton;

        [SerializeField]
        private ButtonIgloo m_UndeadButton;

        private bool mIsSkiping;

        private EFaction mSelectedFaction;

        /// <summary>
        /// Callback for DataManager.SelectFaction. It reads mIsSkiping when it runs, not when the
        /// request was made, so the last confirm or skip before the reply decides the branch.
        /// </summary>
        public void OnDeckGenerated()
        {
            if (mIsSkiping)
            {
                MonoSingleton<DataManager>.Instance.SkipTutorial();
                MonoSingleton<TutorialManager>.Instance.Skip();
                MonoSingleton<SceneManager>.Instance.HideScreen(EScreen.POPUP_FactionSelection);
                MonoSingleton<SceneManager>.Instance.ChangeScene(EScene.Menu, true, false);
            }
            else
            {
                MonoSingleton<TutorialManager>.Instance.SelectFaction(this.mSelectedFaction);
            }
        }

        public void OnFactionConfirmPressed()
        {
            MonoSingleton<FrimaEngine.AudioManager>.Instance.PlaySound(ESfx.SFX_ButtonPressed.ToString(), 1f, 0f, 0f);
            // A confirm with no faction chosen only plays the click sound.
            if (this.mSelectedFaction != EFaction.Invalid)
            {
                // Both faction buttons are locked so a second press cannot start another
                // SelectFaction request while one is pending; only Start sets them back to
                // interactable.
                this.m_UndeadButton.interactable = false;
                this.m_NatureButton.interactable = false;
                this.mIsSkiping = false;
                MonoSingleton<DataManager>.Instance.SelectFaction(this.mSelectedFaction, new Action(this.OnDeckGenerated));
                MonoSingleton<DeltaDNAManager>.Instance.SendFTUECompletedStep(EAnalyticTutorialStep.chooseFaction, this.mSelectedFaction.ToString());
            }
        }

        public void OnNatureFactionSelected()
        {
            this.mSelectedFaction = EFaction.Nature;
            this.OnFactionConfirmPressed();
        }

        public void OnSkipTutorial()
        {
            this.mIsSkiping = true;
            // With no faction picked yet, skipping falls back to Undead, so SelectFaction always
            // receives a real faction.
            if (this.mSelectedFaction == EFaction.Invalid)
            {
                this.mSelectedFaction = EFaction.Undead;
            }
            MonoSingleton<DataManager>.Instance.SelectFaction(this.mSelectedFaction, new Action(this.OnDeckGenerated));
        }

        public void OnUndeadFactionSelected()
        {
            this.mSelectedFaction = EFaction.Undead;
            this.OnFactionConfirmPressed();
        }

        private void Start()
        {
            this.m_SkipButton.SetActive(false);

			this.m_UndeadButton.interactable = true;
			this.m_NatureButton.interactable = true;
			
            // Sends both events as soon as the popup starts.
            MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnLoadingComplete, new object[0]);
            MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnTransitionCompleted, new object[0]);
        }
    }
}
