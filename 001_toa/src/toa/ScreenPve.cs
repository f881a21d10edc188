/*
 * Drives a PvE stage-selection screen. Over several frames it loads the valid combat pools, sorts
 * them by level requirement, fills in the player's name, level and XP bar, and builds one
 * difficulty button per pool inside a snapping horizontal scroller. Whenever the scroller settles
 * on a position, the pool at that index becomes the selection, and the description, energy cost
 * and Play button are refreshed. A static last-known player level survives screen reloads. When
 * the outgoing transition completes and that level has risen, an unlock sequence scrolls to the
 * newly reached pool, unlocks its button and saves its index. Tutorial steps add blockers and tap
 * hints and change what Back does.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using FrimaEngine;

namespace toa
{
    public class ScreenPve : ToaUIScreen
    {
        [SerializeField]
        private GameObject m_LevelMaxedToken;
        [SerializeField]
        private GameObject m_XpBarMaxed;
        [SerializeField]
        private GameObject m_ButtonPrefab;
        [SerializeField]
        private ImageIgloo m_PlayerXpBar;
        [SerializeField]
        private TextMeshProUGUI m_PlayerLevel;
        [SerializeField]
        private TextMeshProUGUI m_PlayerName;
        [SerializeField]
        private TextMeshProUGUI m_EnergyCost;
        [SerializeField]
        private GameObject m_ScrollerContent;
        [SerializeField]
        private ScrollRectSnap m_SnapingManager;
        [SerializeField]
        private ButtonIgloo m_PlayButton;
        [SerializeField]
        private TutorialBlockerParenting m_TutorialPlayBlocker;
        [SerializeField]
        private TutorialBlockerParenting m_TutorialBackBlocker;
        [SerializeField]
        private TextMeshProUGUI m_DescriptionText;

        /// <summary>
        /// Sorted ascending by levelRequirement before use, so button indexes, scroller positions
        /// and the saved LastCombatPoolPlayed all refer to this sorted order.
        /// </summary>
        private List<com.garrarel.snowstorm.toa.module.pve.component.data.PveCombatPool> mCombatPools;
        private int mCurrentIndex;
        /// <summary>
        /// UpdatePoolSelected deselects this button before highlighting the new one, so at most one
        /// button shows as selected.
        /// </summary>
        private DifficultyButton mCurrentSelected;
        /// <summary>
        /// Filled in the same order as mCombatPools, so a pool index is also a button index.
        /// </summary>
        private List<DifficultyButton> mDifficultyButtons;
        /// <summary>
        /// Stays null until the first UpdatePoolSelected call, and UpdatePlayButtonState keeps Play
        /// disabled while it is null.
        /// </summary>
        private com.garrarel.snowstorm.toa.module.pve.component.data.PveCombatPool mPoolSelected;
        /// <summary>
        /// Static, so it outlives this screen instance; -1 means not yet captured. A current level
        /// above this value means a pool unlock is still pending.
        /// </summary>
        static int mLastPlayerLevel = -1;

        protected override void Start()
        {
            base.Start();
            // Only the first instance captures the level; later instances keep the older value so
            // a level gained in between is detected.
            if (mLastPlayerLevel == -1)
            {
                mLastPlayerLevel = MonoSingleton<DataManager>.Instance.GetPlayerLevel().Level;
            }
            // Removed again in OnDestroy; the unlock sequence starts from this callback once the
            // screen transition has finished.
            MonoSingleton<EventManager>.Instance.AddListener(EGlobalEvent.OnTransitionOutCompleted, OnTransitionOutCompleted);
      
            StartCoroutine(InitializeScreenPVE());
        }

        IEnumerator InitializeScreenPVE()
        {
            mCombatPools = MonoSingleton<DataManager>.Instance.GetValidPvePool();
            yield return null;

            // Ascending sort, e.g. requirements 5, 0, 3 become 0, 3, 5, so index 0 is the
            // lowest-level pool.
            mCombatPools.Sort(delegate (com.garrarel.snowstorm.toa.module.pve.component.data.PveCombatPool aPool1, com.garrarel.snowstorm.toa.module.pve.component.data.PveCombatPool aPool2)
            {
                return aPool1.levelRequirement.CompareTo(aPool2.levelRequirement);
            });
            yield return null;

            com.garrarel.snowstorm.toa.module.authentication.component.DLevel tPlayerLevel = MonoSingleton<DataManager>.Instance.GetPlayerLevel().dLevel;
            mCurrentIndex = 0;
            // With positive xp the fill is xp over the xp needed for the next level, e.g. 150 of
            // 600 gives 0.25.
            if (tPlayerLevel.xp <= 0)
            {
                m_PlayerXpBar.fillAmount = 0;
            }
            else
            {
                m_PlayerXpBar.fillAmount = (float)tPlayerLevel.xp / (float)MonoSingleton<ParameterManager>.Instance.GetXpToReachNextLevel(tPlayerLevel.level);
            }

            m_PlayerName.text = ToaConfiguration.LocalUserName;
            m_PlayerLevel.text = MonoSingleton<DataManager>.Instance.GetPlayerLevel().Level.ToString();
            yield return null;

            // Flag shared with ScreenMainMenu so menu music is started only when it is not already
            // playing.
            if (!ScreenMainMenu.mIsPlaying)
            {
                ScreenMainMenu.mIsPlaying = true;
                MonoSingleton<FrimaEngine.AudioManager>.Instance.PlayMusic(ESounds.MUSIC_MainMenu.ToString(), 1.0f, 0, 0);
            }
            yield return null;

            yield return InitializeDifficultyButtons();
            // At this point mPoolSelected is set only if the snap manager branch above selected a
            // pool.
            UpdatePlayButtonState();
            yield return null;

            // In the tutorial's back step the back control is shown through the blocker with a tap
            // finger pointing at it.
            if (MonoSingleton<TutorialManager>.Instance.Step == TutorialManager.ETutorialStep.STEP_STAGE_02_BACK)
            {
                m_TutorialBackBlocker.EnableTutorial();
                MonoSingleton<TutorialManager>.Instance.PlayTapFinger(m_TutorialBackBlocker.GetDisplayedElement(0), Vector3.one, new Vector3(0, 0, 1), 270);
            }
            yield return null;

            // At the maximum level the maxed token and a maxed XP bar overlay are shown.
            if (MonoSingleton<DataManager>.Instance.GetPlayerLevel().dLevel.level == MonoSingleton<ParameterManager>.Instance.GetMaximumPlayerLevel())
            {
                m_LevelMaxedToken.SetActive(true);
                m_XpBarMaxed.SetActive(true);
            }

            yield return new WaitForSeconds(1.0f);
            // Dispatched one second after setup so other listeners see the transition as complete
            // only once the screen is built.
            MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnTransitionCompleted);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            StopAllCoroutines();
            MonoSingleton<EventManager>.Instance.RemoveListener(EGlobalEvent.OnTransitionOutCompleted, OnTransitionOutCompleted);
        }

        void UpdatePlayButtonState()
        {
            // Play is enabled only when a pool is selected and the player's level meets its
            // requirement.
            m_PlayButton.interactable = (mPoolSelected != null && MonoSingleton<DataManager>.Instance.GetPlayerLevel().Level >= mPoolSelected.levelRequirement);
        }

        IEnumerator InitializeDifficultyButtons()
        {
            com.garrarel.snowstorm.toa.module.authentication.component.DLevel tPlayerLevel = MonoSingleton<DataManager>.Instance.GetPlayerLevel().dLevel;
            RectTransform tButtonRect = m_ButtonPrefab.GetComponent<RectTransform>();
            float tButtonWidth = tButtonRect.rect.width;
            float tTotal = tButtonWidth * mCombatPools.Count;
            // Buttons sit side by side, centered on zero: width 200 with 3 pools gives total 600,
            // start -300+100 = -200, positions -200, 0, 200.
            float tPosition = -(tTotal / 2) + (tButtonWidth / 2);
            mDifficultyButtons = new List<DifficultyButton>();

            for(int i = 0; i < mCombatPools.Count; i++)
            {
                yield return null;

                GameObject tButton = GameObject.Instantiate(m_ButtonPrefab);
                tButton.transform.SetParent(m_ScrollerContent.transform);
                tButton.transform.localPosition = new Vector3(tPosition + (i * tButtonWidth), 0);
                tButton.transform.localScale = Vector3.one;

                DifficultyButton tDifficultyButton = tButton.GetComponent<DifficultyButton>();
                tDifficultyButton.Initialize(i, mCombatPools[i].levelRequirement.ToString(), mCombatPools[i].nameLocId);

                // Locks a pool that needs a higher level, or, after a level gain since
                // mLastPlayerLevel, the pool whose requirement equals the new level so the unlock
                // sequence can reveal it. The button at index 0 is never locked.
                if (mCombatPools[i].levelRequirement > tPlayerLevel.level || (mLastPlayerLevel < MonoSingleton<DataManager>.Instance.GetPlayerLevel().Level && GetHighestUnlockedPoolIndex() == i))
                {
                    if (i != 0)
                    {
                        tDifficultyButton.Lock();
                    }
                }

                tDifficultyButton.OnClickedAction = OnDifficultyPressed;
                mDifficultyButtons.Add(tDifficultyButton);

                // In the tutorial play step the pool with requirement 0 is moved to the content
                // centre and exposed through the play blocker with a tap hint.
                if (MonoSingleton<TutorialManager>.Instance.Step == TutorialManager.ETutorialStep.STEP_PVE_PLAY && mCombatPools[i].levelRequirement == 0)
                {
                    m_TutorialPlayBlocker.AddDisplayedElement(tButton, m_ScrollerContent.gameObject, true, false);
                    m_TutorialPlayBlocker.EnableTutorial();
                    tButton.transform.localPosition = Vector3.zero;
                    MonoSingleton<TutorialManager>.Instance.PlayTapFinger(m_TutorialPlayBlocker.GetDisplayedElement(1), Vector3.one, Vector3.zero, 0);
                }
            }
            yield return null;

            RectTransform tContentRect = m_ScrollerContent.GetComponent<RectTransform>();
            // Content is sized to exactly the combined button width so the scroll range matches
            // the pool count.
            tContentRect.sizeDelta = new Vector2(tTotal, tButtonRect.rect.height);

            // Without a snap manager no pool gets selected here, so Play stays disabled.
            if (m_SnapingManager)
            {
                m_SnapingManager.OnPositionChanged = OnSnapingChanged;
                // The tutorial forces the first pool; otherwise the last played pool index from
                // the saved info is restored.
                if (MonoSingleton<TutorialManager>.Instance.IsInTutorial)
                {
                    mCurrentIndex = 0;
                    m_SnapingManager.Initialize(mCombatPools.Count, mCurrentIndex, 0, true);
                    UpdatePoolSelected(mCurrentIndex);
                }
                else
                {
                    mCurrentIndex = UserSavedInfo.mCurrent.LastCombatPoolPlayed;
                    m_SnapingManager.Initialize(mCombatPools.Count, mCurrentIndex, 0, false);
                    UpdatePoolSelected(mCurrentIndex);
                }
            }
            yield return null;
        }

        /// <summary>
        /// Blocks scrolling, waits 0.25s, snaps to the newly reached pool, waits 0.25s, unlocks its
        /// button with a sound, then waits 1s before allowing interaction again.
        /// </summary>
        IEnumerator StartCombatPoolUnlockSequence()
        {
            mCurrentIndex = GetHighestUnlockedPoolIndex();
            m_SnapingManager.EnableInteraction(false);
            yield return new WaitForSeconds(0.25f);

            m_SnapingManager.SelectPosition(mCurrentIndex, 0);
            yield return new WaitForSeconds(0.25f);

            mDifficultyButtons[mCurrentIndex].Unlock();
            MonoSingleton<FrimaEngine.AudioManager>.Instance.PlaySound(ESfx.SFX_Unlock.ToString(), 1.0f, 0, 0);
            yield return new WaitForSeconds(1.0f);

            m_SnapingManager.EnableInteraction(true);

            //We save the pool index cause we reach a new level
            UserSavedInfo.mCurrent.LastCombatPoolPlayed = mCurrentIndex;
            // Saved so the next visit opens on the newly unlocked pool.
            UserSavedInfo.Save();
        }

        /// <summary>
        /// Returns the first pool whose requirement equals the current level exactly, or 0 when
        /// none matches. With requirements 0, 3, 5, level 3 gives 1 and level 4 gives 0.
        /// </summary>
        int GetHighestUnlockedPoolIndex()
        {
            for(int i = 0; i < mCombatPools.Count;i++)
            {
                if (MonoSingleton<DataManager>.Instance.GetPlayerLevel().dLevel.level == mCombatPools[i].levelRequirement)
                {
                    return i;
                }
            }
            return 0;
        }

        protected override void OnBackPressed()
        {
            // Back does nothing while a popup is open. Outside the tutorial it closes the game
            // mode unless deck selection is open; in the tutorial it only advances the back step.
            if (MonoSingleton<PopupManager>.Instance.HavePopupOpen() == false)
            {
   
                MonoSingleton<FrimaEngine.AudioManager>.Instance.PlaySound(ESfx.SFX_ButtonPressed.ToString(), 1.0f, 0, 0);
                if (MonoSingleton<TutorialManager>.Instance.IsInTutorial == false)
                {
                    if (MonoSingleton<SceneManager>.Instance.IsScreenOpened(EScreen.POPUP_DeckSelection) == false)
                    {
                        BackPressed = true;
                        MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnCloseGameMode);
                    }
                }
                else if (MonoSingleton<TutorialManager>.Instance.Step == TutorialManager.ETutorialStep.STEP_STAGE_02_BACK)
                {
                    MonoSingleton<TutorialManager>.Instance.NextStep();
                }
            }
        }

        public void OnPlayPressed()
        {
            MonoSingleton<FrimaEngine.AudioManager>.Instance.PlaySound(ESfx.SFX_ButtonPressed.ToString(), 1.0f, 0, 0);
            // Reads mPoolSelected directly; UpdatePlayButtonState keeps the button
            // non-interactable while it is null. With enough energy the pool's index is cached and
            // deck selection opens; otherwise the energy store opens with a localized title.
            if (MonoSingleton<DataManager>.Instance.GetEnergyAmount() >= mPoolSelected.energyCost)
            {
                MonoSingleton<CacheManager>.Instance.CacheCombatPoolSelected(mCombatPools.IndexOf(mPoolSelected));
                MonoSingleton<SceneManager>.Instance.ShowScreen(EScreen.POPUP_DeckSelection, true);
            }
            else
            {
                MonoSingleton<SceneManager>.Instance.ShowScreenWithInfo(EScreen.POPUP_Energy, I2.Loc.ScriptLocalization.Get("UI/POPUP/POPUP_EnergyStore_Title2", false, 0), true);
            }
            // The tutorial step is reported and advanced whether or not there was enough energy.
            if (MonoSingleton<TutorialManager>.Instance.Step == TutorialManager.ETutorialStep.STEP_PVE_PLAY)
            {
                MonoSingleton<DeltaDNAManager>.Instance.SendFTUECompletedStep(EAnalyticTutorialStep.stage2PVESelect, "None");
                MonoSingleton<TutorialManager>.Instance.NextStep();
            }
        }

        public void OnStorePressed()
        {
            MonoSingleton<FrimaEngine.AudioManager>.Instance.PlaySound(ESfx.SFX_ButtonPressed.ToString(), 1.0f, 0, 0);
            MonoSingleton<SceneManager>.Instance.ShowScreen(EScreen.POPUP_Energy, true);
        }

        void OnTransitionOutCompleted()
        {
            // Runs only when the level rose and the matching pool is not index 0. The static level
            // is updated first so later transitions do not restart the sequence.
            if(mLastPlayerLevel < MonoSingleton<DataManager>.Instance.GetPlayerLevel().Level && GetHighestUnlockedPoolIndex() != 0)
            {
                mLastPlayerLevel = MonoSingleton<DataManager>.Instance.GetPlayerLevel().Level;
                StartCoroutine(StartCombatPoolUnlockSequence());
            }
        }

        void OnDifficultyPressed(int aButtonIndex)
        {
            // Clicks don't select directly; they move the scroller, whose OnPositionChanged
            // callback leads to UpdatePoolSelected.
            if(m_SnapingManager)
            {
                m_SnapingManager.SelectPosition(aButtonIndex, 0);
            }
        }

        void OnSnapingChanged(int aHorizontalPosition, int aVerticalPosition)
        {
            // Only the horizontal position is used, as the pool index.
            UpdatePoolSelected(aHorizontalPosition);
        }

        void UpdatePoolSelected(int aPoolOrderId)
        {
            // An index at or past the pool count leaves the current selection unchanged.
            if (mCombatPools.Count > aPoolOrderId)
            {
                mPoolSelected = mCombatPools[aPoolOrderId];
                // Other listeners receive the newly selected pool as the event payload.
                MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnPoolSelected, mPoolSelected);

                DifficultyButton tDifficultyButton = mDifficultyButtons[aPoolOrderId];
                if (mCurrentSelected != null)
                {
                    mCurrentSelected.Select(false);
                }
                mCurrentSelected = tDifficultyButton;
                tDifficultyButton.Select(true);

                UpdatePlayButtonState();

                // Pools above the player's level show the locked description instead of the battle
                // description.
                if (MonoSingleton<DataManager>.Instance.GetPlayerLevel().Level >= mPoolSelected.levelRequirement)
                {
                    m_DescriptionText.text = I2.Loc.ScriptLocalization.Get("UI/SCREEN/SCREEN_PVE_BattleDesc", false, 0);
                }
                else
                {
                    m_DescriptionText.text = I2.Loc.ScriptLocalization.Get("UI/SCREEN/SCREEN_PVE_BattleLockedDesc", false, 0);
                }

                m_EnergyCost.text = mPoolSelected.energyCost.ToString();
            }
        }
    }
}
