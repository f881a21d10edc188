/*
 * Shows the end-of-match PvP result and then animates the player's rank change. A StateMachine
 * runs the states in a fixed chain: ShowResult, WaitInputToContinue, ShowReward, ShowRank,
 * ShowElo, ShowProgress, and finally WaitInputToClose. InitInfos loads the match reward, computes
 * the start and target fill of the rank circle, sets the rating text and plays the victory or
 * defeat sound; Start enters the first state and Update drives the machine each frame. Most
 * transitions wait for an Animator to reach an idle state or for a timer, and the two wait states
 * need a tap handled by OnMouseDown. During ShowProgress the fill is interpolated toward the
 * target, and crossing a threshold moves to ShowRankAnimation, which IncreaseRank or DecreaseRank
 * leave by shifting both fill values one rank over so the interpolation carries on inside the new
 * rank.
 */
using com.garrarel.snowstorm.toa.module.pvp.component.data;
using com.garrarel.snowstorm.toa.module.pvp.configuration;
using com.garrarel.snowstorm.toa.module.pvp.messaging;

using FrimaEngine;

using I2.Loc;

using System;
using System.Collections;

using TMPro;

using UnityEngine;

namespace toa
{
    public class PopupPvpReward : UIScreen
    {
        /// <summary>
        /// Arguments passed to InitInfos; mCallbackResultClosed is invoked on the closing tap, and
        /// mIsWin selects the sounds, the rating text format, the fill threshold and which screen
        /// is hidden.
        /// </summary>
        public struct SPopupConfig
        {
            public Action mCallbackResultClosed;
            public bool mIsWin;
            public GameReward mReward;
        }

        /// <summary>
        /// Steps of the popup in the order they run; mRewardStep mirrors the current one so
        /// OnMouseDown can tell which wait is active.
        /// </summary>
        private enum EState
        {
            ShowResult,
            WaitInputToContinue,
            ShowReward,
            ShowRank,
            ShowElo,
            ShowProgress,
            ShowRankAnimation,
            WaitInputToClose
        }

        [Serializable]
        public struct Animators
        {
            public Animator m_FirstTimeBonusAnimator;
            public Animator m_GachaAnimator;
            public Animator m_MasterAnimator;
            public Animator m_RankAnimator;
            public Animator m_SkipAnimator;
            public Animator m_VictoryPointsAnimator;
        }

        [SerializeField]
        private Animators m_Animators;

        [SerializeField]
        private TextMeshProUGUI m_FirstTimeBonusText;

        [SerializeField]
        private TextMeshProUGUI m_FirstTimeBonusValue;

        /// <summary>
        /// Fraction of one fill pass covered per second of game time; at 0.3 a pass from start to
        /// target takes about 3.3 seconds.
        /// </summary>
        [SerializeField]
        private float m_FillSpeed = 0.3f;

        [SerializeField]
        private RankDisplay m_Rank;

        [SerializeField]
        private TextMeshProUGUI m_VictoryPoints;

        [SerializeField]
        private TextMeshProUGUI m_VictoryPointsShadow;

        private readonly string IS_VISIBLE = "isVisible";

        private readonly string REULT_VISIBLE = "ResultVisible";

        /// <summary>
        /// Best rank read once in InitInfos; while it equals mCurrentRank, ShowProgress skips the
        /// fill animation.
        /// </summary>
        private int mBestPvpRank;

        /// <summary>
        /// mStartFill, mCurrentFill and mTargetFill share rank-circle units in which 0.88 is one
        /// rank, so a target above or below the thresholds lies in another rank.
        /// </summary>
        private float mCurrentFill;

        private int mCurrentRank;

        private float mElapsed;

        private PopupPvpReward.SPopupConfig mPopupConfig;

        private EState mRewardStep;

        /// <summary>
        /// Keeps the progress-bar sound to one play per popup, since ShowProgress is entered again
        /// after each rank step.
        /// </summary>
        private bool mRankProgressSfxPlayed;

        private float mStartFill;

        private StateMachine mStateMachine;

        private float mTargetFill = 1f;

        /// <summary>
        /// Lerp parameter for the current fill pass, reset to 0 whenever a pass starts.
        /// </summary>
        private float mTime;

        /// <summary>
        /// Set by the closing tap so later taps do nothing.
        /// </summary>
        public bool mIsClosing;

        /// <summary>
        /// Set by the first wait state and never cleared, so taps before then are ignored.
        /// </summary>
        public bool mIsPopupReady;

        public void Awake()
        {
            // The wait states and ShowRankAnimation register no Update handler, so the machine
            // stays in them until a tap or a rank call changes state; both wait states share one
            // OnEnter handler.
            mStateMachine = new StateMachine();
            mStateMachine.Register(EState.ShowResult, EStateAction.OnEnter, StateShowResultEnter);
            mStateMachine.Register(EState.ShowResult, EStateAction.Update, StateShowResultUpdate);
            mStateMachine.Register(EState.WaitInputToContinue, EStateAction.OnEnter, StateWaitInputEnter);
            mStateMachine.Register(EState.ShowReward, EStateAction.OnEnter, StateShowRewardEnter);
            mStateMachine.Register(EState.ShowReward, EStateAction.Update, StateShowRewardUpdate);
            mStateMachine.Register(EState.ShowRank, EStateAction.OnEnter, StateShowRankEnter);
            mStateMachine.Register(EState.ShowRank, EStateAction.Update, StateShowRankUpdate);
            mStateMachine.Register(EState.ShowElo, EStateAction.OnEnter, StateShowEloEnter);
            mStateMachine.Register(EState.ShowElo, EStateAction.Update, StateShowEloUpdate);
            mStateMachine.Register(EState.ShowProgress, EStateAction.OnEnter, StateShowProgressEnter);
            mStateMachine.Register(EState.ShowProgress, EStateAction.Update, StateShowProgressUpdate);
            mStateMachine.Register(EState.ShowRankAnimation, EStateAction.OnEnter, StateShowRankAnimationEnter);
            mStateMachine.Register(EState.WaitInputToClose, EStateAction.OnEnter, StateWaitInputEnter);
        }

        /// <summary>
        /// Steps the display down one rank after a rank-down; adding 0.88 to both fills keeps the
        /// remaining distance, e.g. current 0.06 and target -0.5 become 0.94 and 0.38, so the next
        /// pass resumes near the top of the lower rank.
        /// </summary>
        public void DecreaseRank()
        {
            mCurrentFill += 0.88f;
            mTargetFill += 0.88f;
            mStartFill = mCurrentFill;
            mTime = 0f;

            mCurrentRank--;
            m_Rank.DisplayRank(mCurrentRank, mPopupConfig.mReward.selrofenRankAfter);

            var tRankBefore = MonoSingleton<ParameterManager>.Instance.GetPvpRank(mPopupConfig.mReward.rankBefore);
            var tRankAfter = MonoSingleton<ParameterManager>.Instance.GetPvpRank(mPopupConfig.mReward.rankAfter);

            //Gacha feature
            if (tRankBefore.rankType > tRankAfter.rankType)
            {
                // Compares the match's overall before and after ranks, not this single step, so
                // this fires on every downward step of a match whose rank type dropped; here the
                // notification shows at once.
                m_Animators.m_GachaAnimator.SetBool("ShowNotification", true);
            }

            ChangeState(EState.ShowProgress);
        }

        /// <summary>
        /// Win counterpart of DecreaseRank: subtracting 0.88 from both fills, e.g. 0.94 and 1.18
        /// become 0.06 and 0.30, restarts the pass near the bottom of the next rank with the same
        /// distance left.
        /// </summary>
        public void IncreaseRank()
        {
            mCurrentFill -= 0.88f;
            mTargetFill -= 0.88f;
            mStartFill = mCurrentFill;
            mTime = 0f;

            mCurrentRank++;
            m_Rank.DisplayRank(mCurrentRank, mPopupConfig.mReward.selrofenRankAfter);

            var tRankBefore = MonoSingleton<ParameterManager>.Instance.GetPvpRank(mPopupConfig.mReward.rankBefore);
            var tRankAfter = MonoSingleton<ParameterManager>.Instance.GetPvpRank(mPopupConfig.mReward.rankAfter);

            // Gacha Feature
            if (tRankBefore.rankType < tRankAfter.rankType)
            {
                StartCoroutine(ShowGachaNotification());
            }

            // A positive newBestRankObtained turns on the first-time bonus; the Master text is
            // chosen when the best rank read at open is not above it.
            int tNewBestRank = mPopupConfig.mReward.newBestRankObtained;
            if (tNewBestRank > 0)
            {
                if (mBestPvpRank <= tNewBestRank)
                {
                    m_FirstTimeBonusText.text = ScriptLocalization.Get("UI/POPUP/POPUP_PvpReward_FirstTimeRankBonus_Master");
                }
                else
                {
                    m_FirstTimeBonusText.text = ScriptLocalization.Get("UI/POPUP/POPUP_PvpReward_FirstTimeRankBonus");
                }

                // The count is formatted only if the localized text has a placeholder, and it uses
                // the best rank read now rather than the cached mBestPvpRank.
                if (m_FirstTimeBonusText.text.Contains("{0}"))
                {
                    m_FirstTimeBonusText.text = string.Format(m_FirstTimeBonusText.text, MonoSingleton<ParameterManager>.Instance.GetBestPvpRank() - tNewBestRank);
                }

                m_FirstTimeBonusValue.text = "x" + mPopupConfig.mReward.hardCurrencyWonFromNewBestRank.ToString();

                // Both bonus labels are filled before the coroutine shows the notification 0.8
                // seconds later.
                StartCoroutine(ShowFirstTimeNotification());
            }

            ChangeState(EState.ShowProgress);
        }

        /// <summary>
        /// Unboxes the config, so an argument that is not an SPopupConfig throws; every value
        /// ShowProgress reads is set here.
        /// </summary>
        public override void InitInfos(object aInfos)
        {
            mPopupConfig = (SPopupConfig)aInfos;

            mBestPvpRank = MonoSingleton<ParameterManager>.Instance.GetBestPvpRank();

            // The start fill is the progress within the rank held before the match.
            mStartFill = MonoSingleton<DataManager>.Instance.GetRankProgression(mPopupConfig.mReward.ratingBefore, mPopupConfig.mReward.rankBefore);
            mCurrentFill = mStartFill;

            mTargetFill = (mPopupConfig.mReward.rankAfter - mPopupConfig.mReward.rankBefore) * 0.88f;     // Convert rank difference (eg. from 3 to 1) to circle fill.
            mTargetFill += MonoSingleton<DataManager>.Instance.GetRankProgression(mPopupConfig.mReward.ratingAfter, mPopupConfig.mReward.rankAfter);     // Add Elo progress within that rank.
            
            // Draws the starting fill at once so the circle is right before ShowProgress runs.
            m_Rank.UpdateRankProgress(mStartFill);

            MonoSingleton<DataManager>.Instance.PlayerNewComerBonusReceived = false;

            double tEloChange = mPopupConfig.mReward.ratingAfter - mPopupConfig.mReward.ratingBefore;
            if (mPopupConfig.mIsWin)
            {
                MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_Victory.ToString());
                // The cast truncates toward zero, e.g. a change of 12.7 shows as +12.
                m_VictoryPoints.text = "+" + ((int)tEloChange).ToString();
                m_VictoryPointsShadow.text = m_VictoryPoints.text;
            }
            else
            {
                MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_Defeat.ToString());

                // A zero change would print plain 0, so a minus sign is added to show -0; a
                // negative change already carries its own sign.
                if (tEloChange == 0)
                {
                    m_VictoryPoints.text = "-" + ((int)tEloChange).ToString();
                }
                else
                {
                    m_VictoryPoints.text = ((int)tEloChange).ToString();
                }

                m_VictoryPointsShadow.text = m_VictoryPoints.text;
            }

            // Counting starts at the pre-match rank and moves one rank per IncreaseRank or
            // DecreaseRank until it equals rankAfter.
            mCurrentRank = mPopupConfig.mReward.rankBefore;
            m_Rank.DisplayRank(mCurrentRank, mPopupConfig.mReward.selrofenRankAfter);

            // Analytics events go out only on wins: the daily reward when quest currency was
            // earned, and the newcomer reward while games played is within the beginner count.
            if (mPopupConfig.mIsWin)
            {
                if (mPopupConfig.mReward.hardCurrencyWonFromDailyQuest > 0)
                {
                    // send delta dna event
                    MonoSingleton<DeltaDNAManager>.Instance.SendPvPDailyReward((int)mPopupConfig.mReward.hardCurrencyWonFromDailyQuest);
                }

                DPvpStats tStats = MonoSingleton<DataManager>.Instance.GetPVPStats();
                int tBeginnerGameCount = MonoSingleton<ParameterManager>.Instance.GetPvpGamesForBeginnerReward();
                if (tStats.numberOfGamesPlayed <= tBeginnerGameCount)
                {
                    // send delta dna event
                    MonoSingleton<DeltaDNAManager>.Instance.SendPvPNewcomerReward();
                }
            }
        }

        public void OnMouseDown()
        {
            // Only the two wait steps react to a tap; in any other step the tap falls through even
            // when mIsPopupReady is true.
            if (!mIsClosing && mIsPopupReady)
            {
                if (mRewardStep == EState.WaitInputToContinue)
                {
                    ChangeState(EState.ShowReward);
                }
                else if (mRewardStep == EState.WaitInputToClose)
                {
                    // Set before the callback and the hide so a second tap cannot close twice.
                    mIsClosing = true;

                    if (mPopupConfig.mCallbackResultClosed != null)
                    {
                        mPopupConfig.mCallbackResultClosed();
                    }

                    // The same class serves the victory and defeat screens, so the result decides
                    // which one to hide.
                    if (mPopupConfig.mIsWin)
                    {
                        MonoSingleton<SceneManager>.Instance.HideScreen(EScreen.POPUP_PvpVictory);
                    }
                    else
                    {
                        MonoSingleton<SceneManager>.Instance.HideScreen(EScreen.POPUP_PvpDefeat);
                    }
                }
            }
        }

        public void Start()
        {
            mIsClosing = false;
            mIsPopupReady = false;
            ChangeState(EState.ShowResult);
        }

        public void Update()
        {
            mStateMachine.Update();
        }

        private void ChangeState(EState aNewStep)
        {
            // Every state change in this class goes through here, which keeps mRewardStep equal to
            // the machine's state.
            mStateMachine.ChangeState(aNewStep);
            mRewardStep = aNewStep;
        }

        private IEnumerator ShowFirstTimeNotification()
        {
            float tTime = 0f;
            // Waits 0.8 seconds of scaled game time; Time.deltaTime does not advance while the
            // time scale is 0.
            while (tTime < 0.8f)
            {
                tTime += Time.deltaTime;
                yield return null;
            }

            m_Animators.m_FirstTimeBonusAnimator.SetBool("ShowNotification", true);

            yield return null;
        }

        private IEnumerator ShowGachaNotification()
        {
            float tTime = 0f;
            while (tTime < 0.2f)
            {
                tTime += Time.deltaTime;
                yield return null;
            }

            m_Animators.m_GachaAnimator.SetBool("ShowNotification", true);

            yield return null;
        }

        private void StateShowEloEnter()
        {
            m_Animators.m_VictoryPointsAnimator.SetBool(IS_VISIBLE, true);
        }

        private void StateShowEloUpdate()
        {
            // Starts the fill only once the points animator reports Idle.
            if (m_Animators.m_VictoryPointsAnimator.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
            {
                ChangeState(EState.ShowProgress);
            }
        }

        private void StateShowProgressEnter()
        {
            mTime = 0f;
            m_Animators.m_RankAnimator.SetBool("Fill", true);

            double tEloChange = mPopupConfig.mReward.ratingAfter - mPopupConfig.mReward.ratingBefore;
            // The sound is skipped when the rating did not change or the current rank equals the
            // stored best rank.
            if (!mRankProgressSfxPlayed && mCurrentRank != MonoSingleton<ParameterManager>.Instance.GetBestPvpRank() && tEloChange != 0)
            {
                mRankProgressSfxPlayed = true;
                if (mPopupConfig.mIsWin)
                {
                    MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_ProgressBar_Up.ToString());
                }
                else
                {
                    MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_ProgressBar_Down.ToString());
                }
            }
        }

        private void StateShowProgressUpdate()
        {
            // When the current rank equals the best rank cached at open, nothing is animated and
            // the popup goes straight to the closing wait.
            if (mBestPvpRank != mCurrentRank)
            {
                // Lerp clamps its parameter to 1, so once mTime reaches 1 the fill equals the
                // target exactly and the equality test below succeeds.
                mTime += Time.deltaTime * m_FillSpeed;
                mCurrentFill = Mathf.Lerp(mStartFill, mTargetFill, mTime);

                // Finishes only when the fill has reached the target and the displayed rank is the
                // match's final rank.
                if (UnityUtils.CompareFloat(mTargetFill, mCurrentFill, 0.00001f) == 0 && mCurrentRank == mPopupConfig.mReward.rankAfter)
                {
                    m_Animators.m_RankAnimator.SetBool("Fill", false);
                    ChangeState(EState.WaitInputToClose);
                }
                else if (mPopupConfig.mIsWin && UnityUtils.CompareFloat(mCurrentFill, 0.94f, 0.00001f) >= 0)
                {
                    // On a win, reaching 0.94 starts the rank-up animation.
                    MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_RankingUp.ToString());
                    m_Animators.m_RankAnimator.SetBool("RankUp", true);
                    ChangeState(EState.ShowRankAnimation);
                }
                else if (!mPopupConfig.mIsWin && UnityUtils.CompareFloat(0.06f, mCurrentFill, 0.00001f) >= 0)
                {
                    // On a loss, falling to 0.06 or below starts the rank-down animation.
                    MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_RankingDown.ToString());
                    m_Animators.m_RankAnimator.SetBool("RankDown", true);
                    ChangeState(EState.ShowRankAnimation);
                }

                // The circle is redrawn every frame, including the frame that changes state.
                m_Rank.UpdateRankProgress(mCurrentFill);
            }
            else
            {
                ChangeState(EState.WaitInputToClose);
            }
        }

        /// <summary>
        /// Does nothing, and no Update handler is registered, so this state ends only when
        /// IncreaseRank or DecreaseRank is called.
        /// </summary>
        private void StateShowRankAnimationEnter()
        {
            
        }

        private void StateShowRankEnter()
        {
            m_Animators.m_RankAnimator.SetBool(IS_VISIBLE, true);
        }

        private void StateShowRankUpdate()
        {
            // Moves on once the rank animator reports Idle.
            if (m_Animators.m_RankAnimator.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
            {
                ChangeState(EState.ShowElo);
            }
        }

        private void StateShowResultEnter()
        {
            m_Animators.m_MasterAnimator.SetBool(REULT_VISIBLE, true);
        }

        private void StateShowResultUpdate()
        {
            // Moves on once the master animator reaches TokenIdle, then waits for a tap.
            if (m_Animators.m_MasterAnimator.GetCurrentAnimatorStateInfo(0).IsName("TokenIdle"))
            {
                ChangeState(EState.WaitInputToContinue);
            }
        }

        private void StateShowRewardEnter()
        {
            MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_ResultsPanel.ToString());
            // Hides the result panel and the skip prompt, then times a fixed pause.
            m_Animators.m_MasterAnimator.SetBool(REULT_VISIBLE, false);
            m_Animators.m_SkipAnimator.SetBool(IS_VISIBLE, false);
            mElapsed = 0f;
        }

        private void StateShowRewardUpdate()
        {
            // The increment comes after the check, so the pause ends on the first frame more than
            // 2 seconds past entry.
            if (UnityUtils.CompareFloat(mElapsed, 2f, 0.00001f) > 0)
            {
                ChangeState(EState.ShowRank);
            }
            else
            {
                mElapsed += Time.deltaTime;
            }
        }

        private void StateWaitInputEnter()
        {
            // Shows the skip prompt and enables taps.
            m_Animators.m_SkipAnimator.SetBool(IS_VISIBLE, true);
            mIsPopupReady = true;
        }
    }
}
