/*
 * Shows the victory or defeat token after a battle, plays the matching sound and hides the player
 * level in PvP. InitInfos must receive an SPopupConfig before Start. A click hides the popup and
 * passes the win flag to the optional close callback.
 */
using System;
using FrimaEngine;
using UnityEngine;

namespace toa
{
    public class PopupBattleResult : UIScreen
    {
    	[SerializeField] private GameObject m_PlayerLevel;
        [SerializeField] private GameObject m_TokenDefeat;
        [SerializeField] private GameObject m_TokenVictory;
        private SPopupConfig mPopupConfig;
        public override void InitInfos(object aInfos)
        {
            this.mPopupConfig = (SPopupConfig)aInfos;
        }
        public void Start()
        {
            if (this.mPopupConfig.mHaveWin)
            {
                MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_Victory.ToString(), 1f, 0f, 0f);
            }
            else
            {
                MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_Defeat.ToString(), 1f, 0f, 0f);
                // The tutorial analytics step is sent only for a defeat during tutorial stage 2.
                if (MonoSingleton<TutorialManager>.Instance.Step == TutorialManager.ETutorialStep.STEP_STAGE_02_IN_GAME)
                {
                	MonoSingleton<DeltaDNAManager>.Instance.SendFTUECompletedStep(EAnalyticTutorialStep.stage2ConditionalDefeatScreenShow);
                }
            }
            this.m_TokenVictory.SetActive(this.mPopupConfig.mHaveWin);
            this.m_TokenDefeat.SetActive(!this.mPopupConfig.mHaveWin);
            this.m_PlayerLevel.SetActive(!GameController.IsPvp);
        }
        public void OnMouseDown()
        {
            // The screen is hidden before the callback runs, so the callback can open another
            // screen.
            MonoSingleton<SceneManager>.Instance.HideScreen(toa.EScreen.POPUP_BattleResult);
            if (this.mPopupConfig.mCallbackResultClosed != null)
            {
                this.mPopupConfig.mCallbackResultClosed(this.mPopupConfig.mHaveWin);
            }
        }
        public struct SPopupConfig
        {
            public bool mHaveWin;
            public Action<bool> mCallbackResultClosed;
        }
    }
}
