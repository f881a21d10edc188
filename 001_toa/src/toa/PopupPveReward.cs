/*
 * Drives the post-battle reward screen as one sequence. After the result animation it fills the
 * player XP bar, pausing for a level-up popup each time the bar passes full. It then reveals the
 * currency text, the currency, the card text and each reward card in turn, and closes on a final
 * tap. InitInfos stores the config and must run before Start, whose coroutine waits two seconds,
 * builds the StateMachine and then prepares the card slots and XP values over the following
 * frames. Update runs the state machine's per-state updates and advances the timed steps with a
 * shared elapsed counter, while OnMouseDown moves on the steps that wait for a tap.
 */
namespace toa
{
    using UnityEngine;
    using FrimaEngine;
    using AllalorEngine = FrimaEngine;
    using System.Collections;
    using System.Collections.Generic;
    using com.garrarel.snowstorm.toa.module.card.component.data;
    using com.garrarel.snowstorm.toa.module.pvp.messaging;

    public class PopupPveReward : UIScreen
    {
        /// <summary>
        /// Duration in seconds of one full pass of the XP lerp; StateXpAnimEnter replaces it with
        /// its reciprocal, so during the XP step it holds a rate, e.g. 2 becomes 0.5 per second.
        /// </summary>
        [SerializeField]
        private float m_FillTime = 2f;
        // Level Up Token
        [SerializeField]
        private GameObject m_LevelMaxedToken;
        [SerializeField]
        private GameObject m_XpBarMaxed;
        // Cards
        [SerializeField]
        private GameObject m_CardsContainer;

        [SerializeField]
        private Animator m_CardTextAnimator;

        // Level
        [SerializeField]
        private Animator m_CurrencyAnimator;
        [SerializeField]
        private Animator m_CurrencyTextAnimator;
        [SerializeField]
        private Animator m_LevelUpAnimator;
        [SerializeField]
        private Animator m_MasterAnimator;
        /// <summary>
        /// Seconds Update waits in STEP_RESSOURCE_ANIM before moving to STEP_TXT_CARD_ANIM.
        /// </summary>
        [SerializeField]
        private float m_RessourceAnimDelay = 2f;
        /// <summary>
        /// Seconds Update waits in STEP_RESULT_ANIM_END before moving to STEP_TXT_RESSOURCE_ANIM.
        /// </summary>
        [SerializeField]
        private float m_ResultAnimEndDelay = 2f;

        // Common
        [SerializeField]
        private float m_TxtCardAnimDelay = 2f;
        /// <summary>
        /// Seconds Update waits in STEP_TXT_RESSOURCE_ANIM before moving to STEP_RESSOURCE_ANIM.
        /// </summary>
        [SerializeField]
        private float m_TxtRessourceAnimDelay = 2f;

        [SerializeField]
        private ImageIgloo m_PlayerXpBar;
        [SerializeField]
        private Animator m_SkipAnimator;
        [SerializeField]
        private TMPro.TextMeshProUGUI m_TextCurrencyWon;
        [SerializeField]
        private TMPro.TextMeshProUGUI m_TextCurrencyWonShadow;
        [SerializeField]
        private TMPro.TextMeshProUGUI m_TextPlayerLevel;
        [SerializeField]
        private TMPro.TextMeshProUGUI m_TextPlayerXp;
        /// <summary>
        /// Reward slots in display order, cards first and then currencies, built by
        /// InitializeCardAndCurrencyPositions.
        /// </summary>
        private CardReward[] mCardDisplayed;
        /// <summary>
        /// Target bar fill in level units: the integer part counts the level-ups still to show and
        /// the fraction is the fill within the final level; one is subtracted at each level-up.
        /// </summary>
        private float mXpTargetFill = 1f;
        /// <summary>
        /// Shared timer, reset at each timed transition in Update and when a tap leaves the XP
        /// step.
        /// </summary>
        private float mElapsed;
        /// <summary>
        /// Set when the bar passes full and cleared by the level-up popup's close callback; while
        /// it is set, StateXpAnimUpdate does not advance the bar.
        /// </summary>
        private bool mIsLevelingUp;
        /// <summary>
        /// Slot currently being revealed; StateCardAnimEnter moves to STEP_DONE once it reaches the
        /// array length.
        /// </summary>
        private int mNextCardDisplayedIndex;
        private System.Action mResultCallback;
        /// <summary>
        /// Mirrors the state machine's state for the switches in Update and OnMouseDown. The first
        /// entry into STEP_RESULT_ANIM leaves it at its default, which is that first enum value.
        /// </summary>
        private ERewardStep mRewardStep;
        private StateMachine mStateMachine;
        private float mXpCurrentFill;
        /// <summary>
        /// Lerp parameter for the bar, advanced by deltaTime times the fill rate and reset to 0 at
        /// each level-up.
        /// </summary>
        private float mXpRefillTime;
        private float mXpStartFill;

        /// <summary>
        /// X position of the first slot; the slots are spaced mCardContainerWidth apart.
        /// </summary>
        private float mCardInitialPosition;
        private float mCardContainerWidth;
        /// <summary>
        /// Number shown as the current XP, counted up alongside the bar and capped at mXpTargetMax.
        /// </summary>
        private float mXpCounter;
        /// <summary>
        /// XP added to the counter over one full fill duration, which sets the counter's pace.
        /// </summary>
        private float mXpTarget;
        private float mXpTargetMax;
        /// <summary>
        /// Denominator shown in the XP text.
        /// </summary>
        private long mXpToNextLevel;

        /// <summary>
        /// Set by InitInfos and read by StartPveReward, StateXpAnimEnter and IncreaseLevel.
        /// </summary>
        private SPopupPveRewardConfig mConfig;

        private struct CurrencyRewardInfo
        {
            public int mAmount;
            public ECurrency mType;
        }

        public enum ERewardStep
        {
            /// <summary>
            /// Show victory animation
            /// </summary>
            STEP_RESULT_ANIM,

            /// <summary>
            /// Show xp bar gain
            /// </summary>
            STEP_XP_PROGRESS_ANIM,

            /// <summary>
            /// Show victory animation out
            /// </summary>
            STEP_RESULT_ANIM_END,

            /// <summary>
            /// Currency animation text
            /// </summary>
            STEP_TXT_RESSOURCE_ANIM,

            /// <summary>
            /// Currency animation
            /// </summary>
            STEP_RESSOURCE_ANIM,

            /// <summary>
            /// Card animation text
            /// </summary>
            STEP_TXT_CARD_ANIM,

            /// <summary>
            /// Card animation
            /// </summary>
            STEP_CARD_ANIM,

            /// <summary>
            /// New Card animation
            /// </summary>
            STEP_NEW_CARD_ANIM,

            /// <summary>
            /// End of reward animation
            /// </summary>
            STEP_DONE,
            /// <summary>
            /// Entered after the final tap; its enter handler is empty and OnMouseDown ignores it,
            /// so further taps do nothing.
            /// </summary>
            STEP_CLOSING,
            STEP_COUNT,
        }

        public struct SPopupPveRewardConfig
        {
            public GameReward mReward;
            public bool mWinStatus;
            public System.Action mRewardCallback;
        }

        /// <summary>
        /// Handles OnLevelUpAnimationDone, registered in StateXpAnimUpdate when the bar passes
        /// full; it removes itself first, so each registration handles the event once. The level
        /// text jumps straight to levelAfter even when several levels were gained, and the bar
        /// shows the already-wrapped fill. The level-up popup opens after one second, and its close
        /// callback clears mIsLevelingUp so the bar can resume.
        /// </summary>
        public void IncreaseLevel()
        {
            MonoSingleton<EventManager>.Instance.RemoveListener(EGlobalEvent.OnLevelUpAnimationDone, IncreaseLevel);

            this.m_TextPlayerLevel.text = this.mConfig.mReward.levelAfter.ToString();

            // The XP text restarts at 0 over the requirement for levelAfter, matching the counter
            // reset in StateXpAnimUpdate.
            this.mXpToNextLevel = MonoSingleton<ParameterManager>.Instance.GetXpToReachNextLevel(this.mConfig.mReward.levelAfter);
            this.m_TextPlayerXp.text = "0/" + this.mXpToNextLevel.ToString();
            this.m_PlayerXpBar.fillAmount = this.mXpCurrentFill;

            PopupLevelUp.SPopupLevelUpConfig lPopupConfig = default(PopupLevelUp.SPopupLevelUpConfig);
            lPopupConfig.mCallback = OnLevelUpPopupCLosed;
            lPopupConfig.mPlayerLevel = this.m_TextPlayerLevel.text;

            this.StartCoroutine(this.ShowLevelUpPopup(lPopupConfig));
        }

        /// <summary>
        /// Removes the card-popup listener added in InitInfos.
        /// </summary>
        protected void OnDestroy()
        {
            base.OnDestroy();
            MonoSingleton<EventManager>.Instance.RemoveListener<CardReward>(EGlobalEvent.OnRewardCardPopupClosed, OnRewardCardPopupClosed);
        }

        IEnumerator ShowLevelUpPopup(PopupLevelUp.SPopupLevelUpConfig aConfig)
        {
            yield return new WaitForSeconds(1f);
            MonoSingleton<SceneManager>.Instance.ShowScreenWithInfo(EScreen.POPUP_LevelUp, aConfig, true);
        }

        public override void InitInfos(object aInfos)
        {
            // This subscription is removed in OnDestroy.
            MonoSingleton<EventManager>.Instance.AddListener<CardReward>(EGlobalEvent.OnRewardCardPopupClosed, OnRewardCardPopupClosed);
            // Unboxing cast: a null aInfos or one of another type throws.
            this.mConfig = (SPopupPveRewardConfig)aInfos;
        }

        public void Start()
        {
            this.StartCoroutine(this.StartPveReward());
        }

        IEnumerator StartPveReward()
        {
            MonoSingleton<AllalorEngine.AudioManager>.Instance.PlaySound(ESfx.SFX_Victory.ToString());
            // Compares the level held by DataManager now, not a level from the reward.
            if (MonoSingleton<DataManager>.Instance.GetPlayerLevel().dLevel.level == MonoSingleton<ParameterManager>.Instance.GetMaximumPlayerLevel())
            {
                this.m_LevelMaxedToken.SetActive(true);
                this.m_XpBarMaxed.SetActive(true);
            }
            yield return this.InitializeAnimators(this.mConfig.mReward, this.mConfig.mWinStatus, this.mConfig.mRewardCallback);
        }

        /// <summary>
        /// Called when the new-card popup closes with the card it showed. The card is reparented
        /// into the container at the slot for mNextCardDisplayedIndex, using the same spacing as
        /// InitializeCardAndCurrencyPositions. It is then shown without a flip, and
        /// OnRewardDisplayed advances to the next slot.
        /// </summary>
        void OnRewardCardPopupClosed(CardReward aCardReward)
        {
            aCardReward.transform.SetParent(this.m_CardsContainer.transform);
            aCardReward.transform.localScale = Vector3.one;
            aCardReward.transform.localPosition = new Vector3(this.mCardInitialPosition + this.mNextCardDisplayedIndex * this.mCardContainerWidth, 0);

            aCardReward.DisplayRewardNoFlip();
            this.OnRewardDisplayed();
        }

        /// <summary>
        /// Close callback passed to the level-up popup; clearing the flag lets StateXpAnimUpdate
        /// continue the bar.
        /// </summary>
        public void OnLevelUpPopupCLosed()
        {
            this.mIsLevelingUp = false;
        }

        /// <summary>
        /// Taps advance only the steps that wait for input; the timed steps listed at the end
        /// ignore them.
        /// </summary>
        public void OnMouseDown()
        {
            switch (this.mRewardStep)
            {
                case ERewardStep.STEP_XP_PROGRESS_ANIM:
                    // Only once the bar has reached its target, after all level-ups; earlier taps
                    // do nothing.
                    if (UnityUtils.CompareFloat(mXpCurrentFill, this.mXpTargetFill, 1e-05f) == 0)
                    {
                        // Resets the timer that STEP_RESULT_ANIM_END counts in Update.
                        this.mElapsed = 0;
                        this.m_SkipAnimator.SetBool("isVisible", false);
                        this.m_LevelUpAnimator.SetBool("isVisible", false);
                        this.ChangeState(ERewardStep.STEP_RESULT_ANIM_END);
                    }
                    break;
                case ERewardStep.STEP_DONE:
                    // Hides the screen, runs the result callback and moves to STEP_CLOSING, so
                    // this branch runs once.
                    MonoSingleton<SceneManager>.Instance.HideScreen(EScreen.POPUP_PveVictory);

                    if (MonoSingleton<TutorialManager>.Instance.Step == TutorialManager.ETutorialStep.STEP_STAGE_02_IN_GAME)
                    {
                        MonoSingleton<DeltaDNAManager>.Instance.SendFTUECompletedStep(EAnalyticTutorialStep.pveBackMainMenu, "None");
                    }

                    if (this.mResultCallback != null)
                    {
                        this.mResultCallback();
                    }
                    this.ChangeState(ERewardStep.STEP_CLOSING);
                    break;
                case ERewardStep.STEP_NEW_CARD_ANIM:
                    // Flips the current card once its display is complete; a new card also opens
                    // the card popup, whose close event comes back through
                    // OnRewardCardPopupClosed.
                    if (this.mCardDisplayed[this.mNextCardDisplayedIndex].IsDisplayCompleted())
                    {
                        this.m_SkipAnimator.SetBool("isVisible", false);
                        this.mCardDisplayed[this.mNextCardDisplayedIndex].FlipCard(new System.Action(OnCardFlipped));
                        if (this.mCardDisplayed[this.mNextCardDisplayedIndex].IsANewCard())
                        {
                            MonoSingleton<SceneManager>.Instance.ShowScreenWithInfo(EScreen.POPUP_CardPveReward, this.mCardDisplayed[this.mNextCardDisplayedIndex], true);
                        }
                    }
                    break;
                case ERewardStep.STEP_CARD_ANIM:
                    // The bounds check covers the index having moved past the last slot.
                    if ((this.mNextCardDisplayedIndex < this.mCardDisplayed.Length) && (this.mCardDisplayed[this.mNextCardDisplayedIndex].IsDisplayCompleted()))
                    {
                        this.m_SkipAnimator.SetBool("isVisible", false);
                        this.mCardDisplayed[this.mNextCardDisplayedIndex].FlipCard(new System.Action(OnCardFlipped));
                        if (this.mCardDisplayed[this.mNextCardDisplayedIndex].IsANewCard())
                        {
                            MonoSingleton<SceneManager>.Instance.ShowScreenWithInfo(EScreen.POPUP_CardPveReward, this.mCardDisplayed[this.mNextCardDisplayedIndex], true);
                        }
                    }
                    break;
                case ERewardStep.STEP_TXT_RESSOURCE_ANIM:
                case ERewardStep.STEP_TXT_CARD_ANIM:
                case ERewardStep.STEP_RESSOURCE_ANIM:
                case ERewardStep.STEP_RESULT_ANIM:
                case ERewardStep.STEP_RESULT_ANIM_END:
                    break;
            }
        }

        /// <summary>
        /// Flip callback that switches the slot to card mode; the rarity sound plays only for cards
        /// that are not new.
        /// </summary>
        private void OnCardFlipped()
        {
            this.mCardDisplayed[this.mNextCardDisplayedIndex].SetMode(ECardMode.Card);
            CardReward currentCard = this.mCardDisplayed[this.mNextCardDisplayedIndex];
            if (!currentCard.IsANewCard())
            {
                currentCard.PlayRaritySfx();
            }
        }

        /// <summary>
        /// mStateMachine stays null until InitializeStateMachine runs, two seconds into
        /// StartPveReward, so nothing happens before then. The state machine's Update handlers run
        /// first, followed by the timed chain. In that chain each step adds deltaTime to mElapsed
        /// until it exceeds the step's delay, then resets the timer and moves on; a 2 s delay
        /// advances after a little over two seconds.
        /// </summary>
        public void Update()
        {
            if (this.mStateMachine != null)
            {
                this.mStateMachine.Update();

                switch (this.mRewardStep)
                {
                    case ERewardStep.STEP_RESULT_ANIM_END:
                        if (UnityUtils.CompareFloat(this.mElapsed, this.m_ResultAnimEndDelay, 1e-05f) > 0)
                        {
                            this.mElapsed = 0;
                            this.ChangeState(ERewardStep.STEP_TXT_RESSOURCE_ANIM);
                        }
                        else
                        {
                            this.mElapsed += UnityEngine.Time.deltaTime;
                        }
                        break;
                    case ERewardStep.STEP_TXT_RESSOURCE_ANIM:
                        if (UnityUtils.CompareFloat(this.mElapsed, this.m_TxtRessourceAnimDelay, 1e-05f) > 0)
                        {
                            this.mElapsed = 0;
                            this.ChangeState(ERewardStep.STEP_RESSOURCE_ANIM);
                        }
                        else
                        {
                            this.mElapsed += UnityEngine.Time.deltaTime;
                        }
                        break;

                    case ERewardStep.STEP_RESSOURCE_ANIM:
                        if (UnityUtils.CompareFloat(this.mElapsed, this.m_RessourceAnimDelay, 1e-05f) > 0)
                        {
                            this.mElapsed = 0;
                            this.ChangeState(ERewardStep.STEP_TXT_CARD_ANIM);
                        }
                        else
                        {
                            this.mElapsed += UnityEngine.Time.deltaTime;
                        }
                        break;
                    case ERewardStep.STEP_TXT_CARD_ANIM:
                        if (UnityUtils.CompareFloat(this.mElapsed, this.m_TxtCardAnimDelay, 1e-05f) > 0)
                        {
                            this.mElapsed = 0;
                            this.ChangeState(ERewardStep.STEP_CARD_ANIM);
                        }
                        else
                        {
                            this.mElapsed += UnityEngine.Time.deltaTime;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Builds the currency slot list with the soft amounts first and then the hard amounts,
        /// skipping either list when it is null or empty. Soft [10, 20] with hard [5] gives three
        /// slots in that order. As a side effect it writes softCurrencyWon into both currency
        /// texts.
        /// </summary>
        private List<CurrencyRewardInfo> CalculateSoftCurrencyRewards(GameReward aReward)
        {
            List<CurrencyRewardInfo> softCurrencyList = new List<CurrencyRewardInfo>();
            if (aReward.softCurrency != null && aReward.softCurrency.Count > 0)
            {
                for (int i = 0; i < aReward.softCurrency.Count; i++)
                {

                    CurrencyRewardInfo lestCurrency;
                    lestCurrency.mAmount = aReward.softCurrency[i];
                    lestCurrency.mType = ECurrency.SOFT;
                    softCurrencyList.Add(lestCurrency);
                }
            }
            this.m_TextCurrencyWon.text = aReward.softCurrencyWon.ToString();
            this.m_TextCurrencyWonShadow.text = aReward.softCurrencyWon.ToString();
            if (aReward.hardCurrency != null && aReward.hardCurrency.Count > 0)
            {
                for (int j = 0; j < aReward.hardCurrency.Count; j++)
                {
                    CurrencyRewardInfo lestCurrency;
                    lestCurrency.mAmount = aReward.hardCurrency[j];
                    lestCurrency.mType = ECurrency.HARD;
                    softCurrencyList.Add(lestCurrency);
                }
            }

            return softCurrencyList;
        }

        /// <summary>
        /// Keeps mRewardStep and the state machine in step; every transition after the first goes
        /// through here.
        /// </summary>
        private void ChangeState(ERewardStep aNewStep)
        {
            this.mRewardStep = aNewStep;
            this.mStateMachine.ChangeState(this.mRewardStep, false);
        }

        /// <summary>
        /// Shows the result panel, waits two seconds and starts the state machine. It then prepares
        /// the rewards over the following frames, yielding one frame per card template it loads.
        /// The XP values set by InitializeLevelData are used by the XP step, which begins only when
        /// the master animator reaches TokenIdle.
        /// </summary>
        private IEnumerator InitializeAnimators(GameReward aReward, bool aWin, System.Action aRewardCallback)
        {
            yield return UnityUtils.SetBoolAnimator(this.m_MasterAnimator, "ResultVisible", true);
            yield return UnityUtils.SetBoolAnimator(this.m_LevelUpAnimator, "isVisible", false);
            yield return new WaitForSeconds(2);
            this.InitializeStateMachine();

            yield return null;
            this.mResultCallback = aRewardCallback;

            List<CurrencyRewardInfo> currencyList = this.CalculateSoftCurrencyRewards(aReward);
            List<TCard> cardList = new List<TCard>();
            for (int i = 0; i < aReward.cardTemplateIdListWon.Count; i++)
            {
                yield return null;
                cardList.Add(MonoSingleton<DataManager>.Instance.GetCardTemplate(aReward.cardTemplateIdListWon[i]));
            }

            this.InitializeCardAndCurrencyPositions(cardList, currencyList);
            yield return null;
            this.InitializeLevelData(aReward);
            yield return null;

            if (MonoSingleton<TutorialManager>.Instance.Step == TutorialManager.ETutorialStep.STEP_STAGE_01_IN_GAME)
            {
                MonoSingleton<DeltaDNAManager>.Instance.SendFTUECompletedStep(EAnalyticTutorialStep.stage1RewardScreenShow, "None");
            }
            else if (MonoSingleton<TutorialManager>.Instance.Step == TutorialManager.ETutorialStep.STEP_STAGE_02_IN_GAME)
            {
                MonoSingleton<DeltaDNAManager>.Instance.SendFTUECompletedStep(EAnalyticTutorialStep.stage2RewardScreenShow, "None");
            }
        }

        /// <summary>
        /// Creates one CardReward prefab instance per card and per currency and lines them up
        /// horizontally, centred in the container and one container width apart. With a width of
        /// 200 and three slots, the total is 600 and the first x is -300 + 100 = -200, so the slots
        /// sit at -200, 0 and 200. Slots below the card count get card templates; the rest take the
        /// currency entry at index minus the card count, flagged as hard or not.
        /// </summary>
        private void InitializeCardAndCurrencyPositions(List<TCard> aCardList, List<CurrencyRewardInfo> aCurrencyList)
        {
            RectTransform lTransformContainer = this.m_CardsContainer.GetComponent<RectTransform>();
            GameObject lCard = Resources.Load<GameObject>(PrefabMap.GetValue(EPrefab.CardReward));
            int lSize = aCardList.Count + aCurrencyList.Count;
            mCardContainerWidth = lTransformContainer.rect.width;
            float lTotalWidth = mCardContainerWidth * lSize;
            this.mCardDisplayed = new CardReward[lSize];
            this.mCardInitialPosition = -(lTotalWidth / 2.0f) + (mCardContainerWidth / 2.0f);
            for (int index = 0; index < lSize; index++)
            {
                GameObject card = GameObject.Instantiate(lCard);
                card.transform.SetParent(this.m_CardsContainer.transform);
                card.transform.localScale = Vector3.one;
                card.transform.localPosition = new Vector3(this.mCardInitialPosition + index * mCardContainerWidth, 0);

                this.mCardDisplayed[index] = card.GetComponent<CardReward>();

                if (index < aCardList.Count)
                {
                    this.mCardDisplayed[index].InitializeCardReward(aCardList[index]);
                }
                else
                {
                    this.mCardDisplayed[index].InitializeCurrencyReward(aCurrencyList[index - aCardList.Count].mAmount.ToString(), aCurrencyList[index - aCardList.Count].mType == ECurrency.HARD);
                }
            }
        }

        /// <summary>
        /// Expresses XP as bar fill in level units. Below the maximum level, the start is xpBefore
        /// over the XP needed at levelBefore, and the target is the levels gained plus xpAfter over
        /// the need at levelAfter. Level 3 at 50/100 rising to level 4 at 30/200 gives a start of
        /// 0.5 and a target of 1.15, so the bar fills, wraps, then reaches 0.15. Reaching the
        /// maximum level sets the target to 1 and shows levelAfter at once; starting at the maximum
        /// sets the current and target fill to 0.
        /// </summary>
        private void InitializeLevelData(GameReward aReward)
        {
            this.m_TextPlayerLevel.text = aReward.levelBefore.ToString();
            if (aReward.levelBefore < MonoSingleton<ParameterManager>.Instance.GetMaximumPlayerLevel())
            {
                this.mXpStartFill = aReward.xpBefore / (float)MonoSingleton<ParameterManager>.Instance.GetXpToReachNextLevel(aReward.levelBefore);
                this.mXpCurrentFill = this.mXpStartFill;
                if (aReward.levelAfter < MonoSingleton<ParameterManager>.Instance.GetMaximumPlayerLevel())
                {
                    this.mXpTargetFill = aReward.levelAfter - aReward.levelBefore;
                    this.mXpTargetFill += (float)aReward.xpAfter / MonoSingleton<ParameterManager>.Instance.GetXpToReachNextLevel(aReward.levelAfter);
                }
                else
                {
                    this.mXpTargetFill = 1;
                    this.m_TextPlayerLevel.text = aReward.levelAfter.ToString();
                }
            }
            else
            {
                this.mXpCurrentFill = 0;
                this.mXpTargetFill = 0;
            }
            this.m_PlayerXpBar.fillAmount = this.mXpStartFill;
            this.mXpRefillTime = 0;
        }

        /// <summary>
        /// Registers the enter and update handlers. Only STEP_RESULT_ANIM and STEP_XP_PROGRESS_ANIM
        /// get Update handlers, because the timed steps are counted in this class's Update instead.
        /// </summary>
        private void InitializeStateMachine()
        {
            this.mStateMachine = new StateMachine();
            this.mStateMachine.Register(ERewardStep.STEP_RESULT_ANIM, EStateAction.OnEnter, this.StateResultAnimEnter);
            this.mStateMachine.Register(ERewardStep.STEP_RESULT_ANIM, EStateAction.Update, this.StateResultAnimUpdate);

            this.mStateMachine.Register(ERewardStep.STEP_XP_PROGRESS_ANIM, EStateAction.OnEnter, this.StateXpAnimEnter);
            this.mStateMachine.Register(ERewardStep.STEP_XP_PROGRESS_ANIM, EStateAction.Update, this.StateXpAnimUpdate);

            this.mStateMachine.Register(ERewardStep.STEP_RESULT_ANIM_END, EStateAction.OnEnter, this.StateResultAnimEndEnter);

            this.mStateMachine.Register(ERewardStep.STEP_TXT_RESSOURCE_ANIM, EStateAction.OnEnter, this.StateTxtRessourceAnimEnter);

            this.mStateMachine.Register(ERewardStep.STEP_RESSOURCE_ANIM, EStateAction.OnEnter, this.StateRessourceAnimEnter);

            this.mStateMachine.Register(ERewardStep.STEP_TXT_CARD_ANIM, EStateAction.OnEnter, this.StateTxtCardAnimEnter);

            this.mStateMachine.Register(ERewardStep.STEP_CARD_ANIM, EStateAction.OnEnter, this.StateCardAnimEnter);

            this.mStateMachine.Register(ERewardStep.STEP_NEW_CARD_ANIM, EStateAction.OnEnter, this.StateNewCardAnimEnter);

            this.mStateMachine.Register(ERewardStep.STEP_DONE, EStateAction.OnEnter, this.StateDoneEnter);

            this.mStateMachine.Register(ERewardStep.STEP_CLOSING, EStateAction.OnEnter, this.StateClosingEnter);

            this.mElapsed = 0;
            this.mStateMachine.ChangeState(ERewardStep.STEP_RESULT_ANIM, false);
        }

        /// <summary>
        /// Completion callback of a new card's DisplayReward: shows the skip hint, returns to
        /// STEP_CARD_ANIM and advances the slot index.
        /// </summary>
        private void OnNewCardAnimationCompleted()
        {
            this.m_SkipAnimator.SetBool("isVisible", true);
            this.ChangeState(ERewardStep.STEP_CARD_ANIM);
            this.mNextCardDisplayedIndex++;
        }

        /// <summary>
        /// Completion callback for cards that are not new, also reached from
        /// OnRewardCardPopupClosed.
        /// </summary>
        private void OnRewardDisplayed()
        {
            this.ChangeState(ERewardStep.STEP_CARD_ANIM);
            this.mNextCardDisplayedIndex++;
        }

        /// <summary>
        /// Reveals the slot at mNextCardDisplayedIndex. New cards go through STEP_NEW_CARD_ANIM
        /// with OnNewCardAnimationCompleted as their callback, and the others use
        /// OnRewardDisplayed. With no slots left, or none at all, it moves to STEP_DONE.
        /// </summary>
        private void StateCardAnimEnter()
        {
            if (this.mCardDisplayed != null && this.mNextCardDisplayedIndex < this.mCardDisplayed.Length)
            {
                this.m_SkipAnimator.SetBool("isVisible", true);

                if (this.mCardDisplayed[this.mNextCardDisplayedIndex].IsANewCard())
                {
                    this.ChangeState(ERewardStep.STEP_NEW_CARD_ANIM);
                    this.mCardDisplayed[this.mNextCardDisplayedIndex].DisplayReward(new System.Action(OnNewCardAnimationCompleted));
                }
                else
                {
                    this.mCardDisplayed[this.mNextCardDisplayedIndex].DisplayReward(new System.Action(OnRewardDisplayed));
                }
            }
            else
            {
                this.ChangeState(ERewardStep.STEP_DONE);
            }
        }

        /// <summary>
        /// Shows the skip hint that invites the closing tap.
        /// </summary>
        private void StateDoneEnter()
        {
            this.m_SkipAnimator.SetBool("isVisible", true);
        }

        private void StateNewCardAnimEnter()
        {
        }

        private void StateRessourceAnimEnter()
        {
            this.m_CurrencyAnimator.SetBool("isVisible", true);
            MonoSingleton<AllalorEngine.AudioManager>.Instance.PlaySound(ESfx.SFX_Purchase.ToString());
        }

        /// <summary>
        /// Entered by the tap that ends the XP step; hides the result panel.
        /// </summary>
        private void StateResultAnimEndEnter()
        {
            this.m_MasterAnimator.SetBool("ResultVisible", false);
            MonoSingleton<AllalorEngine.AudioManager>.Instance.PlaySound(ESfx.SFX_ResultsPanel.ToString());
        }

        private void StateResultAnimEnter()
        {
        }

        /// <summary>
        /// Polls the master animator's base layer each frame and leaves the result step once it
        /// reaches TokenIdle.
        /// </summary>
        private void StateResultAnimUpdate()
        {
            if (this.m_MasterAnimator.GetCurrentAnimatorStateInfo(0).IsName("TokenIdle"))
            {
                this.ChangeState(ERewardStep.STEP_XP_PROGRESS_ANIM);
            }
        }

        private void StateTxtCardAnimEnter()
        {
            if (this.m_CurrencyTextAnimator.isInitialized)
            {
                this.m_CardTextAnimator.SetBool("isVisible", true);
            }
        }

        private void StateTxtRessourceAnimEnter()
        {
            if (this.m_CurrencyTextAnimator.isInitialized)
            {
                this.m_CurrencyTextAnimator.SetBool("isVisible", true);
            }
        }

        /// <summary>
        /// Turns m_FillTime into a rate and sets up the XP counter. With no level change, the
        /// counter runs up from xpBefore by the XP gained, capped at xpAfter. With a level change,
        /// its pace and cap are the requirement of levelBefore, which is also the denominator
        /// shown.
        /// </summary>
        private void StateXpAnimEnter()
        {
            if (this.m_LevelUpAnimator.isInitialized)
            {
                this.m_LevelUpAnimator.SetBool("isVisible", true);
                this.m_LevelUpAnimator.SetBool("Fill", true);
            }

            this.m_FillTime = 1 / this.m_FillTime;

            this.mXpCounter = this.mConfig.mReward.xpBefore;
            if (this.mConfig.mReward.levelBefore == this.mConfig.mReward.levelAfter)
            {
                this.mXpTarget = this.mConfig.mReward.xpAfter - this.mConfig.mReward.xpBefore;
                this.mXpTargetMax = this.mConfig.mReward.xpAfter;
            }
            else
            {
                this.mXpTarget = MonoSingleton<ParameterManager>.Instance.GetXpToReachNextLevel(this.mConfig.mReward.levelBefore);
                this.mXpTargetMax = this.mXpTarget;
            }

            this.mXpToNextLevel = MonoSingleton<ParameterManager>.Instance.GetXpToReachNextLevel(this.mConfig.mReward.levelBefore);
        }

        /// <summary>
        /// Advances only while the level-up animator's base layer is Idle and no level-up popup is
        /// pending; otherwise mElapsed accumulates. Each frame the lerp parameter grows by
        /// deltaTime times the rate, so the default 2 s takes the bar from start to target in two
        /// seconds, with Mathf.Lerp clamping at the target.
        /// </summary>
        private void StateXpAnimUpdate()
        {
            if (this.m_LevelUpAnimator.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
            {
                if (mIsLevelingUp == false)
                {
                    // At the target, shows the skip hint and stops the Fill animation, leaving
                    // OnMouseDown to move on.
                    if (UnityUtils.CompareFloat(mXpCurrentFill, this.mXpTargetFill, 1e-05f) == 0)
                    {
                        this.m_SkipAnimator.SetBool("isVisible", true);
                        this.m_LevelUpAnimator.SetBool("Fill", false);
                    }
                    else
                    {
                        this.mXpRefillTime += UnityEngine.Time.deltaTime * this.m_FillTime;
                        this.mXpCurrentFill = UnityEngine.Mathf.Lerp(this.mXpStartFill, this.mXpTargetFill, this.mXpRefillTime);
                        // Passing full consumes one level by subtracting 1 from the current and
                        // target fill, restarting the lerp from the wrapped value and restarting
                        // the counter at 0 toward xpAfter. A current fill of 1.02 with a target of
                        // 1.15 becomes 0.02 toward 0.15. The bar is redrawn in IncreaseLevel, not
                        // here.
                        if (UnityUtils.CompareFloat(this.mXpCurrentFill, 1f, 1e-05f) >= 0)
                        {
                            // IncreaseLevel removes this listener when the event arrives.
                            MonoSingleton<EventManager>.Instance.AddListener(EGlobalEvent.OnLevelUpAnimationDone, IncreaseLevel);

                            MonoSingleton<AllalorEngine.AudioManager>.Instance.PlaySound(ESfx.SFX_RankingUp.ToString());
                            MonoSingleton<LocalNotification>.Instance.CancelEnergyNotification();

                            this.m_LevelUpAnimator.SetBool("LevelUp", true);
                            this.mIsLevelingUp = true;
                            this.mXpCurrentFill--;
                            this.mXpTargetFill--;
                            mXpStartFill = mXpCurrentFill;
                            this.mXpRefillTime = 0;
                            this.mXpCounter = 0;
                            this.mXpTarget = this.mConfig.mReward.xpAfter;
                        }
                        else
                        {
                            // The counter gains mXpTarget per full fill duration to match the
                            // bar's pace; 50 XP gained over 2 s adds 25 per second.
                            this.mXpCounter += UnityEngine.Time.deltaTime * this.mXpTarget * this.m_FillTime;
                            if (this.mXpCounter > this.mXpTargetMax)
                            {
                                this.mXpCounter = this.mXpTargetMax;
                            }

                            this.m_TextPlayerXp.text = UnityEngine.Mathf.RoundToInt(this.mXpCounter) + "/" + this.mXpToNextLevel;
                            this.m_PlayerXpBar.fillAmount = this.mXpCurrentFill;
                        }
                    }
                }
            }
            else
            {
                this.mElapsed += UnityEngine.Time.deltaTime;
            }
        }

        private void StateClosingEnter()
        {
        }
    }
}
