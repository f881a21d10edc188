/*
 * Shows the level-up popup. InitInfos plays the sound and stores the level text and an optional
 * callback. Start runs a coroutine that fills the texts, sends analytics and shows the max-level
 * token. Closing only works after Update has set the skip animator's isVisible flag; it then hides
 * the popup and invokes the callback.
 */
using System;
using System.Collections;
using FrimaEngine;
using TMPro;
using UnityEngine;

namespace toa
{
    public class PopupLevelUp : UIScreen
    {
        public struct SPopupLevelUpConfig
        {
            public Action mCallback;
            public string mPlayerLevel;
        }

        private SPopupLevelUpConfig mConfig;

        [SerializeField]
        private GameObject m_LevelMaxedToken;

        [SerializeField]
        private Animator m_SkipAnimator;

        [SerializeField]
        private TextMeshProUGUI m_PlayerLevel;

        [SerializeField]
        private TextMeshProUGUI m_PlayerLevelShadow;

        public override void InitInfos(object aInfos)
        {
            MonoSingleton<FrimaEngine.AudioManager>.Instance.PlaySound(ESfx.SFX_PlayerLevelUp.ToString(), 1f, 0f, 0f);
            // An unboxing cast; anything other than SPopupLevelUpConfig throws.
            this.mConfig = (SPopupLevelUpConfig)aInfos;
        }

        public void Start()
        {
            StartCoroutine(this.InitializePopup());
        }

        private IEnumerator InitializePopup()
        {
            this.m_PlayerLevel.text = this.mConfig.mPlayerLevel;
            this.m_PlayerLevelShadow.text = this.mConfig.mPlayerLevel;
            // During stage 2 of the tutorial, an extra analytics step is sent before the regular
            // level-up event.
            if (MonoSingleton<TutorialManager>.Instance.Step == TutorialManager.ETutorialStep.STEP_STAGE_02_IN_GAME)
            {
                MonoSingleton<DeltaDNAManager>.Instance.SendFTUECompletedStep(EAnalyticTutorialStep.stage2LevelUp, "None");
                yield return null;
            }
            MonoSingleton<DeltaDNAManager>.Instance.SendLevelUp();
            yield return null;
            // The token is shown only when the level equals the maximum exactly.
            if (MonoSingleton<DataManager>.Instance.GetPlayerLevel().dLevel.level == MonoSingleton<ParameterManager>.Instance.GetMaximumPlayerLevel())
            {
                this.m_LevelMaxedToken.SetActive(true);
            }
            // Nothing runs after this wait.
            yield return new WaitForSeconds(1f);
        }

        public void OnPopupClosed()
        {
            // Close presses are ignored until isVisible is true.
            if (this.m_SkipAnimator.GetBool("isVisible"))
            {
                MonoSingleton<SceneManager>.Instance.HideScreen(EScreen.POPUP_LevelUp);
                if (this.mConfig.mCallback != null)
                {
                    this.mConfig.mCallback();
                }
            }
        }

        public void Update()
        {
            // Sets isVisible once the animator is initialized, so closing becomes possible from
            // that frame on.
            if (this.m_SkipAnimator.isInitialized && !this.m_SkipAnimator.GetBool("isVisible"))
            {
                this.m_SkipAnimator.SetBool("isVisible", true);
            }
        }
    }
}
