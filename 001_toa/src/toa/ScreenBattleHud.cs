/*
 * Drives the in-battle HUD. It shows the current player's essence tank as a number, a radial fill
 * and separators that depend on the tank's Cap, turns the draw button on or off from essence and
 * hand and deck limits, and fires the static draw event. Awake adds the tutorial listeners and
 * caches the current player if it has an essence tank. Start adds the gameplay listeners, begins
 * the player's game, and loads the tank electricity clip, whose callback lets the essence refresh
 * drive the tank effects. Each unpaused Update refreshes essence and the draw button, and tutorial
 * steps decide whether draw presses, the upgrade animation and the tap finger are active.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace toa
{
    public class ScreenBattleHud : ToaUIScreen
    {
        /// <summary>
        /// This is static, so it outlives any one HUD and destroying the screen never clears its
        /// subscribers. It fires only from OnDrawPressed, and in the tutorial only in the first
        /// battle's play and once past STEP_STAGE_02_ESSENCE.
        /// </summary>
        public static Action OnDrawPressedEvent;

        #region Serialized fields
        [SerializeField]
        private ButtonIgloo m_AutoCameraButton;
        [SerializeField]
        private ButtonIgloo m_DrawButton;
        [SerializeField]
        private TMPro.TextMeshProUGUI m_DrawCostText;

        [SerializeField]
        private TMPro.TextMeshProUGUI m_EssenceAmount;
        [SerializeField]
        private Animator m_EssenceAnimator;
        [SerializeField]
        private ImageIgloo m_EssenceFill;
        [SerializeField]
        private ImageIgloo m_EssenceUnderFill;
        [SerializeField]
        private TutorialBlockerParenting m_EssenceTutorialBlocker;

        [SerializeField]
        private HudTrainerHealthBar m_OpponentHealthBar;
        [SerializeField]
        private ButtonIgloo m_PauseButton;

        [SerializeField]
        private TutorialBlockerCanvas m_PlayCardTutorialBlocker;

        [SerializeField]
        private HudTrainerHealthBar m_PlayerHealthBar;
        [SerializeField]
        private GameObject m_SeparatorContainer;
        [SerializeField]
        private GameObject m_SeparatorTemplate;

        [SerializeField]
        private Animator m_TankAnimator;

        [SerializeField]
        private EssenceTankUI m_TankUi;

        [SerializeField]
        private ImageIgloo m_TankUpgradeIcon;

        [SerializeField]
        private TutorialBlockerParenting m_UpgradeEssenceTutorialBlocker;

        [SerializeField]
        private UMCAnimation m_TankElectricity;

        [SerializeField]
        private TextPromptAnimator m_CardsLeftTextAnimator;
        #endregion

        #region Instance fields
        /// <summary>
        /// Set in Awake only when both Player.CurrentPlayer and its EssenceTank are non-null. While
        /// it is null, Start does not begin the game and Update does nothing past the base call.
        /// </summary>
        private Player mCurrentPlayer;
        /// <summary>
        /// Holds the Time.time of the last upgrade press. It stays 0 until the first press, which
        /// makes OnUpgradePressed report a delay of 0 that time.
        /// </summary>
        private float mEssenceUpgradeDelay;
        private List<GameObject> mSeparators;
        /// <summary>
        /// OnCardDrawn clears mCanCheckDrawValidity when the deck is empty or the hand is full, so
        /// UpdateDrawButton stops re-enabling the button. OnPlayerDeath clears
        /// mCanRegenerateEssence, which stops Update's essence refresh.
        /// </summary>
        private bool mCanCheckDrawValidity = true, mCanRegenerateEssence = true;

        /// <summary>
        /// Assigned only when Start begins battle music in an early tutorial battle. OnPlayerDeath
        /// sets its volume, and falls back to AudioController's current music when it is null.
        /// </summary>
        private FrimaEngine.IAudioObject mBattleGroundMusicObject;

        /// <summary>
        /// mElectricityAnimLoaded becomes true in OnElectricityReady, and tank effects run only
        /// after that. mElectricityFxPlaying records whether the idle electricity loop is on, so
        /// Play and Stop are not called again every frame.
        /// </summary>
        private bool mElectricityAnimLoaded, mElectricityFxPlaying;
        #endregion

        /// <summary>
        /// Removes all seven EventManager listeners added in Awake (the three tutorial events) and
        /// in Start (auto camera, card drawn, player death, not enough essence), so the manager
        /// holds no handlers of a destroyed HUD.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            FrimaEngine.MonoSingleton<EventManager>.Instance.RemoveListener<bool>(EGlobalEvent.OnEssenceTutorial, OnEssenceTutorial);
            FrimaEngine.MonoSingleton<EventManager>.Instance.RemoveListener<bool>(EGlobalEvent.OnCardTutorial, OnCardTutorial);
            FrimaEngine.MonoSingleton<EventManager>.Instance.RemoveListener<bool>(EGlobalEvent.OnUpgradeTutorial, OnUpgradeTutorial);

            FrimaEngine.MonoSingleton<EventManager>.Instance.RemoveListener<bool>(EGlobalEvent.OnShowAutoCamera, OnShowAutoCamera);
            FrimaEngine.MonoSingleton<EventManager>.Instance.RemoveListener<int, int>(EGlobalEvent.OnCardDrawn, OnCardDrawn);
            FrimaEngine.MonoSingleton<EventManager>.Instance.RemoveListener(EGlobalEvent.OnPlayerDeath, OnPlayerDeath);
            FrimaEngine.MonoSingleton<EventManager>.Instance.RemoveListener(EGlobalEvent.OnNotEnoughEssence, OnNotEnoughEssence);
        }

        #region Unity method overrides
        public void Awake()
        {
            // Tutorial listeners are registered in Awake, so tutorial events dispatched before
            // Start already reach this screen.
            FrimaEngine.MonoSingleton<EventManager>.Instance.AddListener<bool>(EGlobalEvent.OnEssenceTutorial, OnEssenceTutorial);
            FrimaEngine.MonoSingleton<EventManager>.Instance.AddListener<bool>(EGlobalEvent.OnCardTutorial, OnCardTutorial);
            FrimaEngine.MonoSingleton<EventManager>.Instance.AddListener<bool>(EGlobalEvent.OnUpgradeTutorial, OnUpgradeTutorial);

            mSeparators = new List<GameObject>();

            // mCurrentPlayer is cached only when the player's essence tank also exists. The
            // OnDataReset handler rebuilds the separators each time the tank data resets.
            if(Player.CurrentPlayer != null)
            {
                if(Player.CurrentPlayer.EssenceTank != null)
                {
                    mCurrentPlayer = Player.CurrentPlayer;
                    mCurrentPlayer.EssenceTank.OnDataReset += OnEssenceDataReset;
                }
            }
            
            // Both health bars take a level and a trainer template: the player's bar uses the data
            // manager level and the deck's trainer, and the opponent's bar uses the data from
            // GameController.
            var playerLevel = FrimaEngine.MonoSingleton<DataManager>.Instance.GetPlayerLevel();
            this.m_PlayerHealthBar.Init(playerLevel.Level, mCurrentPlayer.Deck.TrainerTemplate);

            GameController.PlayerData mOpponentInfo = GameController.GetOpponentData();
            this.m_OpponentHealthBar.Init(mOpponentInfo.mLevel, mOpponentInfo.mTrainerTemplate);

            // The pause button is hidden during the tutorial, and OnBackPressed also refuses to
            // pause there.
            if(TutorialManager.Instance.IsInTutorial)
            {
                this.m_PauseButton.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Turns auto-camera mode on and hides this button until OnShowAutoCamera shows it again.
        /// </summary>
        public void OnAutoCameraBtnPress()
        {
            FrimaEngine.MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnEnableAutoCameraMode, true);
            m_AutoCameraButton.gameObject.SetActive(false);
        }

        public void OnDrawPressed()
        {
            // The deck count is checked at exactly 10 and 5. For example, 10 cards shows "10 "
            // followed by the localized counter text. This prompt appears even when the tutorial
            // gate below blocks the draw.
            if (Player.CurrentPlayer.Deck.Count == 10)
                this.m_CardsLeftTextAnimator.ShowText("10 " + I2.Loc.ScriptLocalization.Get("UI/SCREEN/SCREEN_BattleHud_CardCounter"));
            else if (Player.CurrentPlayer.Deck.Count == 5)
                this.m_CardsLeftTextAnimator.ShowText("5 " + I2.Loc.ScriptLocalization.Get("UI/SCREEN/SCREEN_BattleHud_CardCounter"));

            // Draw presses are ignored in the tutorial's scripted steps: allowed in the first
            // battle's play (where Update shows the finger on this button) and past the essence step.
            if (OnDrawPressedEvent!=null && (TutorialManager.Instance.Step > TutorialManager.ETutorialStep.STEP_STAGE_02_ESSENCE || TutorialManager.Instance.Step == TutorialManager.ETutorialStep.STEP_STAGE_01_IN_GAME))
            {
                // The sound plays only together with the event, so a blocked press makes no sound.
                FrimaEngine.MonoSingleton<FrimaEngine.AudioManager>.Instance.PlaySound(ESfx.SFX_DrawSound.ToString(), 1f, 0f, 0f);
                OnDrawPressedEvent();
            }
                
        }

        public void OnPausePressed()
        {
            // In PvP the game keeps running and only the pause popup opens. Otherwise
            // CommandFacade pauses the game first.
            if (!GameController.IsPvp)
                CommandFacade.Instance.PauseGame();

            FrimaEngine.MonoSingleton<FrimaEngine.AudioManager>.Instance.PlaySound(ESfx.SFX_ButtonPressed.ToString(), 1f, 0f, 0f);
            FrimaEngine.MonoSingleton<SceneManager>.Instance.ShowScreen(EScreen.POPUP_Pause, true);
        }

        protected override void OnBackPressed()
        {
            // Pause opens from the back button only outside the tutorial, only during the Playing
            // state, and only when the pause popup is not already open. A second back press
            // therefore does not call OnPausePressed again.
            if ( !TutorialManager.Instance.IsInTutorial && !FrimaEngine.MonoSingleton<SceneManager>.Instance.IsScreenOpened(EScreen.POPUP_Pause) && GameController.CurrentState == GameController.EGameState.Playing)
                OnPausePressed();
        }


        //---------------------------------


        protected override void Start()
        {
            base.Start();

            FrimaEngine.MonoSingleton<EventManager>.Instance.AddListener<bool>(EGlobalEvent.OnShowAutoCamera, OnShowAutoCamera);
            FrimaEngine.MonoSingleton<EventManager>.Instance.AddListener<int, int>(EGlobalEvent.OnCardDrawn, OnCardDrawn);
            FrimaEngine.MonoSingleton<EventManager>.Instance.AddListener(EGlobalEvent.OnPlayerDeath, OnPlayerDeath);
            FrimaEngine.MonoSingleton<EventManager>.Instance.AddListener(EGlobalEvent.OnNotEnoughEssence, this.OnNotEnoughEssence);

            // Upgrade presses on the tank UI go to OnUpgradePressed, which replays the effects,
            // rebuilds the separators for the new Cap and resizes the under-fill.
            m_TankUi.OnUpgradePressed += OnUpgradePressed;

            // The draw cost label is set only here. UpdateDrawButton re-reads the cost every frame
            // for its own check.
            m_DrawCostText.text = FrimaEngine.MonoSingleton<ParameterManager>.Instance.GetCardDrawCost().ToString();

            m_TankAnimator.SetBool("ShowTank", true);

            if(mCurrentPlayer != null)
            {
                // The player's game begins before the first essence readout below.
                mCurrentPlayer.BeginGame();
            }
            UpdateEssenceLevel();

            if (TutorialManager.Instance.IsInTutorial)
            {
                // Tutorial battle music starts only before STEP_INVENTORY and only if the audio
                // manager is instantiated. The handle is kept so OnPlayerDeath can lower its
                // volume.
                if(FrimaEngine.AudioManager.IsInstantiated && TutorialManager.Instance.Step < TutorialManager.ETutorialStep.STEP_INVENTORY)
                {
                    ScreenMainMenu.mIsPlaying = false;
                    this.mBattleGroundMusicObject = FrimaEngine.MonoSingleton<FrimaEngine.AudioManager>.Instance.PlayMusic(ESounds.MUSIC_Battle.ToString(), 1f, 0f, 0f);
                }


                // Past the essence step, the upgrade animation is enabled straight away. Earlier
                // steps place the tap finger on the draw button with X mirrored and hide it at
                // once, leaving Update to show it when the tank is full and the hand is empty.
                if(TutorialManager.Instance.Step > TutorialManager.ETutorialStep.STEP_STAGE_02_ESSENCE)
                {
                    m_EssenceAnimator.SetBool("EnableUpgrade", true);
                }
                else
                {
                    TutorialManager.Instance.PlayTapFinger(this.m_DrawButton.gameObject, new Vector3(-1f, 1f, 1f), Vector3.zero, 0);
                    TutorialManager.Instance.HideTapFinger();
                }
            }
            else
            {
                // Outside the tutorial the upgrade animation starts cancelled. UpdateTankFx
                // enables it when essence reaches one below the cap.
                CancelUpgrades();
            }

            // The under-fill runs counter-clockwise, and UpdateEssenceUpgradeIndicator sizes it to
            // one slice of the tank.
            this.m_EssenceUnderFill.fillClockwise = false;
            UpdateEssenceUpgradeIndicator();

            // When loading finishes, OnElectricityReady runs and sets the flag that lets
            // UpdateEssenceLevel call UpdateTankFx.
            m_TankElectricity.Create(m_TankElectricity.GetComponent<FrimaEngine.RuntimeMovieClip>(), OnElectricityReady);
        }

        private void OnNotEnoughEssence()
        {
            // Reuses the cards-left prompt to show the not-enough-essence message.
            this.m_CardsLeftTextAnimator.ShowText(I2.Loc.ScriptLocalization.Get("UI/SCREEN/SCREEN_BattleHud_NotEnoughEssence"));
        }

        private void CancelUpgrades()
        {
            // Sets both the bool and the trigger. OnUpgradeFxSetup and UpdateTankFx use the same
            // pair.
            m_EssenceAnimator.SetBool("EnableUpgrade", false);
            m_EssenceAnimator.SetTrigger("CancelUpgrade");
        }

        private void OnElectricityReady(FrimaEngine.MovieClipSkeleton aMovieClip)
        {
            this.mElectricityAnimLoaded = true;
            // If the clip loads while the tutorial is on STEP_STAGE_02_ESSENCE, the idle loop
            // starts whatever the essence level is.
            if(TutorialManager.Instance.Step == TutorialManager.ETutorialStep.STEP_STAGE_02_ESSENCE)
            {
                this.mElectricityFxPlaying = true;
                m_TankElectricity.gameObject.SetActive(true);
                m_TankElectricity.Play("idle", true);
            }
        }

        private void OnPlayerDeath()
        {
            // Freezes the essence readout and sets the music volume to 0.5.
            mCanRegenerateEssence = false;
            if(this.mBattleGroundMusicObject != null)
                this.mBattleGroundMusicObject.Volume = 0.5f;
            else
                AudioController.GetCurrentMusic().Volume = 0.5f;
        }

        #endregion

        private void UpdateEssenceUpgradeIndicator()
        {
            // An UpgradeCost of -1 or lower hides the under-fill and the upgrade icon. Otherwise
            // the under-fill covers one slice: with Cap 5, amount is 72, rotationOffset is 288 and
            // fillAmount is 1 - 288/360 = 0.2, which equals 1/Cap.
            if (mCurrentPlayer.EssenceTank.UpgradeCost > -1)
            {
                float divisions = mCurrentPlayer.EssenceTank.Cap;
                float amount = 360f / divisions;
                float rotationOffset = amount * (divisions - 1);
                m_EssenceUnderFill.fillAmount = 1 - (rotationOffset) / 360f;
            }
            else
            {
                m_EssenceUnderFill.gameObject.SetActive(false);
                m_TankUpgradeIcon.gameObject.SetActive(false);
            }
        }

        protected override void Update()
        {
            base.Update();

            // Paused frames and a null player skip all work. After death the essence display stops
            // updating, but the draw button still does.
            if (!GameController.mGamePaused && mCurrentPlayer != null)
            {
                if (mCanRegenerateEssence)
                    UpdateEssenceLevel();

                UpdateDrawButton();

                // In the first tutorial battle, the draw-button finger shows when the tank is full
                // and the hand is empty, and hides when the tank is not full. With a full tank and
                // cards in hand it is left as it is, and ScreenCards handles that case.
                if (TutorialManager.Instance.Step == TutorialManager.ETutorialStep.STEP_STAGE_01_IN_GAME)
                {
                    if (mCurrentPlayer.EssenceTank.IsFull)
                    {
                        if (mCurrentPlayer.IsHandEmpty)
                        {
                            TutorialManager.Instance.ShowTapFinger();
                        }
                    }
                    else
                    {
                        TutorialManager.Instance.HideTapFinger();
                    }
                }
            }
        }

        private void OnCardDrawn(int aCardInHand, int aCardInDeck)
        {
            // An empty deck, or a hand at or above the maximum, disables drawing and keeps it
            // disabled. A later draw event under both limits resumes the essence check. For
            // example, with a maximum of 5, five cards in hand disables the button, and four in
            // hand with three in the deck resumes the check.
            if (aCardInDeck == 0 || aCardInHand >= FrimaEngine.MonoSingleton<ParameterManager>.Instance.GetCardHandMaxQty())
            {
                m_DrawButton.interactable = false;
                mCanCheckDrawValidity = false;
            }
            else
            {
                mCanCheckDrawValidity = true;
            }
        }

        private void OnCardTutorial(bool aOpen)
        {
            // Closing the card tutorial lifts the blocker and advances the tutorial step, while
            // opening only raises the blocker. ScreenCards also handles this event.
            if (!aOpen)
            {
                m_PlayCardTutorialBlocker.EnableTutorial(false);
                TutorialManager.Instance.NextStep();
            }
            else
            {
                m_PlayCardTutorialBlocker.EnableTutorial(true);
            }
        }

        private void OnEssenceDataReset()
        {
            // Separators depend on Cap, so they are rebuilt on every tank data reset.
            UpdateSeparators();
        }

        private void OnEssenceTutorial(bool aOpen)
        {
            if (!aOpen)
            {
                m_EssenceTutorialBlocker.DisableTutorial();
            }
            else
            {
                m_EssenceTutorialBlocker.EnableTutorial();
            }
        }

        private void OnShowAutoCamera(bool aShow)
        {
            m_AutoCameraButton.gameObject.SetActive(aShow);
        }

        private void OnUpgradePressed()
        {
            // The steps run in this order: effects, separators for the current Cap, analytics,
            // then the under-fill. The analytics delay is the whole seconds since the previous
            // press; for example, presses at 12.4 s and 30.1 s send 17. Tutorial presses are not
            // reported but still update the timestamp.
            OnUpgradeFxSetup();

            UpdateSeparators();

            if (!TutorialManager.Instance.IsInTutorial)
            {
                int delay = mEssenceUpgradeDelay > 0 ? (int)(Time.time - mEssenceUpgradeDelay) : 0;
                DeltaDNAManager.Instance.SendEssenceUpgrade(delay);
            }
            mEssenceUpgradeDelay = Time.time;
            UpdateEssenceUpgradeIndicator();
        }

        private void OnUpgradeFxSetup()
        {
            // Cancels the upgrade animation with the same bool and trigger pair, then loops the
            // electricity "out" clip without changing mElectricityFxPlaying.
            m_EssenceAnimator.SetBool("EnableUpgrade", false);
            m_EssenceAnimator.SetTrigger("CancelUpgrade");
            m_TankElectricity.gameObject.SetActive(true);
            m_TankElectricity.Play("out", true);
        }

        private void OnUpgradeTutorial(bool aOpen)
        {
            // Closing advances the tutorial and hides the finger. Opening points the finger at the
            // tank with X mirrored.
            if (!aOpen)
            {
                m_UpgradeEssenceTutorialBlocker.DisableTutorial();
                TutorialManager.Instance.NextStep();
                TutorialManager.Instance.HideTapFinger();
            }
            else
            {
                m_UpgradeEssenceTutorialBlocker.EnableTutorial();
                TutorialManager.Instance.PlayTapFinger(m_TankAnimator.gameObject, new Vector3(-1f, 1f, 1f), Vector3.zero, 0f);
            }
        }

        private void UpdateDrawButton()
        {
            // Essence is floored before the comparison, so 2.9 essence against a cost of 3 keeps
            // the button disabled. While mCanCheckDrawValidity is false, the button keeps the
            // state OnCardDrawn gave it.
            int intEssence = Mathf.FloorToInt(mCurrentPlayer.EssenceTank.Essence);
            int cardDrawCost = FrimaEngine.MonoSingleton<ParameterManager>.Instance.GetCardDrawCost();

            if (mCanCheckDrawValidity == true)
            {
                if (cardDrawCost > intEssence)
                {
                    m_DrawButton.interactable = false;
                }
                else
                {
                    m_DrawButton.interactable = true;
                }
            }
        }

        private void UpdateEssenceLevel()
        {
            // Shows floored essence over floored cap, so 3.7 of 5 reads "3/5".
            int intEssence = Mathf.FloorToInt(mCurrentPlayer.EssenceTank.Essence);
            int intCap = Mathf.FloorToInt(mCurrentPlayer.EssenceTank.Cap);

            m_EssenceAmount.text = string.Format("{0}/{1}", intEssence, intCap);

            // The fill ratio and the radial fill update only while essence is below the cap, so a
            // full tank keeps its last fill.
            if (intEssence < intCap)
            {
                mCurrentPlayer.EssenceTank.UpdateFillRatio();
                m_EssenceFill.fillAmount = mCurrentPlayer.EssenceTank.GetFillRatio();
            }

            if (mElectricityAnimLoaded)
                UpdateTankFx(intEssence, intCap);
        }

        private void UpdateTankFx(int aEssence, int aCap)
        {
            // Before the essence tutorial step, the upgrade animation is cancelled again on every
            // frame.
            if (TutorialManager.Instance.IsInTutorial && TutorialManager.Instance.Step < TutorialManager.ETutorialStep.STEP_STAGE_02_ESSENCE)
            {
                CancelUpgrades();
            }
            else
            {
                // With Cap 5 and an upgrade available, essence 4 turns on both the upgrade
                // animation and the idle electricity. With no upgrade left, only a full 5 starts
                // the electricity. At 5 with an upgrade available, neither branch runs and the
                // current state stays.
                if (mCurrentPlayer.EssenceTank.UpgradeCost > -1 && aEssence == (aCap - 1))
                {
                    if (m_EssenceAnimator.GetBool("EnableUpgrade") == false)
                    {
                        m_EssenceAnimator.SetBool("EnableUpgrade", true);
                    }

                    if (mElectricityFxPlaying == false)
                    {
                        mElectricityFxPlaying = true;
                        m_TankElectricity.gameObject.SetActive(true);
                        m_TankElectricity.Play("idle", true);
                    }
                }
                else if (mCurrentPlayer.EssenceTank.UpgradeCost == -1 && aEssence == aCap && mElectricityFxPlaying == false)
                {
                    mElectricityFxPlaying = true;
                    m_TankElectricity.gameObject.SetActive(true);
                    m_TankElectricity.Play("idle", true);
                }

                // Dropping below cap - 1 turns off both the electricity and the upgrade animation.
                // For example, 3 of 5 does this.
                if (aEssence < (aCap - 1))
                {
                    if (mElectricityFxPlaying == true)
                    {
                        mElectricityFxPlaying = false;
                        m_TankElectricity.Stop();
                        m_TankElectricity.gameObject.SetActive(false);
                    }

                    if (m_EssenceAnimator.GetBool("EnableUpgrade") == true)
                    {
                        m_EssenceAnimator.SetBool("EnableUpgrade", false);
                        m_EssenceAnimator.SetTrigger("CancelUpgrade");
                    }
                }
            }
        }

        private void UpdateSeparators()
        {
            // Old separators are destroyed before new ones are built, so rebuilds never leave
            // duplicates.
            foreach (GameObject sprite in mSeparators)
            {
                Destroy(sprite);
            }
            mSeparators.Clear();

            if (mCurrentPlayer != null)
            {
                float divisions = mCurrentPlayer.EssenceTank.Cap;
                float amount = 360f / divisions;
                float rotationOffset = amount;
                // Places Cap - 1 copies, rotated in steps of 360/Cap, each keeping the template's
                // local position and scale. For example, Cap 4 gives three copies at 90, 180 and
                // 270 degrees.
                for (int i = 0; i < divisions - 1; i++)
                {
                    GameObject instance = Instantiate(m_SeparatorTemplate) as GameObject;
                    instance.transform.SetParent(m_SeparatorContainer.transform);
                    instance.transform.localPosition = m_SeparatorTemplate.transform.localPosition;
                    instance.transform.localScale = m_SeparatorTemplate.transform.localScale;
                    instance.transform.localRotation = Quaternion.Euler(0f, 0f, rotationOffset);
                    mSeparators.Add(instance);
                    rotationOffset += amount;
                }
            }
        }
    }
}
