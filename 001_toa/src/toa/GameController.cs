/*
 * Runs one card battle as a state machine: deck selection, a loading coroutine that brings up the
 * battleground, pool manager, card screen and effect pools, an optional starting-hand
 * confirmation, a ready wait, play, and a win or lose step that generates a reward before closing
 * to a destination scene. Derived controllers supply the mode-specific steps (closing, conceding,
 * waiting for players, reward generation) through the abstract methods. Global events both trigger
 * transitions and are subscribed per state, with listeners added on entry and removed on exit, in
 * OnGameOver or in Closing. Static properties expose the current state, the play flags and the FX,
 * projectile and spell managers, which Awake creates, WaitForPools loads and OnDestroy unloads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.garrarel.entitysystem.entity;
using com.garrarel.snowstorm.toa.module.pvp.messaging;
using com.garrarel.snowstorm.toa.module.trainer.component.data;
using FrimaEngine;
using UnityEngine;
using Object = UnityEngine.Object;

namespace toa
{
    public abstract class GameController : UnityBehaviour
    {
        /// <summary>
        /// Declaration order is not transition order; states change only through ChangeState,
        /// driven by events and coroutines.
        /// </summary>
        public enum EGameState
        {
            WaitingForDeck,
            WaitingForReady,
            Closing,
            Loading,
            ConfirmHand,
            Playing,
            Win,
            Lose
        }

        /// <summary>
        /// Opponent summary returned by GetOpponentData; derived controllers fill it through the
        /// protected static mOpponentData.
        /// </summary>
        public struct PlayerData
        {
            public int mLevel;
            public string mName;
            public int mPvpRank;
            public TTrainer mTrainerTemplate;
        }

        /// <summary>
        /// Assigned only in ChangeState after mStateMachine.ChangeState returns, so any handler run
        /// synchronously by that call still reads the previous state here.
        /// </summary>
        public static GameController.EGameState CurrentState
        {
            get;
            private set;
        }

        public static bool IsPlaying
        {
            get;
            protected set;
        }

        public static bool IsPlayingVersusIA
        {
            get;
            protected set;
        }

        public static bool IsPvp
        {
            get;
            protected set;
        }

        public static bool IsGameOver
        {
            get;
            protected set;
        }

        /// <summary>
        /// The three managers are static, so each Awake replaces the instances created by any
        /// earlier controller.
        /// </summary>
        public static FxManager MGRFx
        {
            get;
            private set;
        }

        public static ProjectileManager MGRProjectile
        {
            get;
            private set;
        }

        public static SpellManager Spell
        {
            get;
            private set;
        }

        /// <summary>
        /// The four anchors stay null until WaitForCardScreen copies them from the card screen
        /// during loading.
        /// </summary>
        public static Transform mDeckObject = null;

        public static Transform mGraveyardObject = null;

        public static Transform mHandObject = null;

        public static Transform mMulliganObject = null;

        protected static GameController.PlayerData mOpponentData;

        /// <summary>
        /// Tracks the MovieClipSystem time scale: DoPauseGame sets it with scale 0, while
        /// DoResumeGame, Playing entry and Closing clear it with scale 1.
        /// </summary>
        public static bool mGamePaused = false;

        /// <summary>
        /// Time.time at the start of play, stamped by OnStartPlaying.
        /// </summary>
        protected float mBattleTime;

        /// <summary>
        /// False while a starting-hand replacement is pending; set true by the ReplaceSelectedCards
        /// callback, or directly when the confirm step is bypassed.
        /// </summary>
        protected bool mCardReplaced;

        /// <summary>
        /// Scene loaded on Closing; when it is still None, StateClosingEnter picks the game scene
        /// of the current mode.
        /// </summary>
        protected EScene mDestinationScene;

        protected GameReward mGameReward;

        protected bool mHasConceded;

        /// <summary>
        /// Starts true but is overwritten in WaitForLoading from the tutorial manager; it decides
        /// whether the starting-hand popup is hidden and ConfirmHand called later.
        /// </summary>
        private bool mSkipConfirmHand = true;

        private Guid mBattleId;

        /// <summary>
        /// Holds a Time.time stamp; SendBattleStartAnalytics subtracts it from the current time to
        /// get the matchmaking duration.
        /// </summary>
        protected float mMatchMakingDelay;

        protected EntityId mSelectedDeck;

        /// <summary>
        /// Seconds between the game-over event and entering Win or Lose.
        /// </summary>
        private float mShowResultDelay = 1.25f;

        private StateMachine mStateMachine;

        protected EMatchResult mVictoryStatus;
        
        /// <summary>
        /// Kept so StateClosingEnter can stop a loading run that is still in progress.
        /// </summary>
        private IEnumerator mCoroutineLoading;

        /// <summary>
        /// Time scale 0 freezes movie clip animation; the event lets other systems react to the
        /// pause.
        /// </summary>
        public static void DoPauseGame()
        {
            MovieClipSystem.instance.timeScale = 0;
            mGamePaused = true;
            MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnGamePaused, new object[0]);
        }

        public static void DoResumeGame()
        {
            MovieClipSystem.instance.timeScale = 1;
            mGamePaused = false;
            MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnGameResumed, new object[0]);
        }

        public static GameController.PlayerData GetOpponentData()
        {
            return mOpponentData;
        }

        /// <summary>
        /// Returns true for every actor, including null.
        /// </summary>
        public static bool HasControlOf(Actor aActor)
        {
            return true;
        }

        /// <summary>
        /// The state machine is built first because the deck-selection listener calls ChangeState,
        /// which needs it.
        /// </summary>
        public virtual void Awake()
        {
            InitializeStateMachine();
            MonoSingleton<EventManager>.Instance.AddListener(EGlobalEvent.OnDeckSelectionOpened, OnDeckSelectionOpened);
            IsGameOver = false;
            GameController.Spell = new SpellManager(true);
            GameController.MGRProjectile = new ProjectileManager(10, true);
            GameController.MGRFx = new FxManager(true, false);
            MonoSingleton<EventManager>.Instance.AddListener(EGlobalEvent.OnCloseGameMode, OnCloseGameMode);
        }

        /// <summary>
        /// Releases the shared managers created in Awake.
        /// </summary>
        public void OnDestroy()
        {
            GameController.MGRFx.Unload();
            GameController.Spell.Unload();
            GameController.MGRProjectile.Unload();
        }

        /// <summary>
        /// Forwards each frame to the state machine.
        /// </summary>
        public void Update()
        {
            mStateMachine.Update();
        }

        protected abstract void Close();

        protected abstract void Concede();

        protected abstract void LoadingComplete();

        protected abstract IEnumerator WaitForPlayer();

        protected abstract IEnumerator WaitForPlayerReady(Action aCallback);

        protected void ChangeState(GameController.EGameState aGameState)
        {
            mStateMachine.ChangeState(aGameState, false);
            CurrentState = aGameState;
        }

        protected abstract void GenerateReward(Action aCallback, EMatchResult aVictoryStatus);

        /// <summary>
        /// Forcing Menu keeps StateClosingEnter from choosing the game scene of the current mode.
        /// </summary>
        protected void OnCloseGameMode()
        {
            mDestinationScene = EScene.Menu;
            ChangeState(EGameState.Closing);
        }

        /// <summary>
        /// Both outcomes end in GenerateReward with OnRewardGenerated as callback, which moves to
        /// Closing; here the loss path stays overridable.
        /// </summary>
        protected virtual void OnLose()
        {
            GenerateReward(OnRewardGenerated, mVictoryStatus);
        }

        /// <summary>
        /// Not invoked in this class; it stores the reward and sends end-of-battle analytics with
        /// the win flag and concede flag.
        /// </summary>
        protected virtual void OnRewardCompleted(GameReward aGameReward)
        {
            mGameReward = aGameReward;
            SendBattleEndAnalytics(mVictoryStatus == EMatchResult.WINNER);
            MonoSingleton<DeltaDNAManager>.Instance.SendCardPlay(mVictoryStatus == EMatchResult.WINNER, mHasConceded);
        }

        /// <summary>
        /// Registers the game-over listener that StateConfirmHandEnter would otherwise add, since
        /// that state is bypassed when the first hand is skipped.
        /// </summary>
        protected virtual void OnSkipStartingHand()
        {
            MonoSingleton<EventManager>.Instance.AddListener<EMatchResult>(EGlobalEvent.OnFinalDeathCompleted, OnGameOver);
        }

        protected virtual void OnStartingHand()
        {
        }

        /// <summary>
        /// Reached from WaitForStartingScreen once the starting-hand popup is active; with no
        /// current player nothing is drawn.
        /// </summary>
        protected virtual void OnStartingHandReady()
        {
            if (Player.CurrentPlayer != null)
            {
                Player.CurrentPlayer.DrawStartingHand();
            }
        }

        protected virtual void OnStartPlaying()
        {
            mDestinationScene = EScene.GamePVE;
            mBattleTime = Time.time;
        }

        protected virtual void OnWin()
        {
        }

        protected virtual void SendBattleEndAnalytics(bool aWin)
        {
        }

        /// <summary>
        /// Sends a battle request with fixed id and error fields, since no battle id is known yet.
        /// </summary>
        protected void SendBattleRequestAnalytics(EGameMode aGameMode)
        {
            DeltaDNAManager.BattleInfo battleInfo;
            battleInfo = default(DeltaDNAManager.BattleInfo);
            battleInfo.GameMode = aGameMode;
            battleInfo.BattleId = "-1";
            battleInfo.Error = -1;
            battleInfo.ErrorMessage = "N/A";
            MonoSingleton<DeltaDNAManager>.Instance.SendBattleRequest(battleInfo);
        }

        /// <summary>
        /// Stores the id on the current player, which must be non-null. Example: LastGameTime 100
        /// and Time.time 160.7 give DelayBetweenGame 60; with mMatchMakingDelay 155.5, PVP reports
        /// (int)(5.2 × 1000) = 5200 ms, and every other mode reports 0.
        /// </summary>
        protected void SendBattleStartAnalytics(EGameMode aGameMode, string aBattleId)
        {
            Player.CurrentPlayer.CurrentBattleId = aBattleId;
            DeltaDNAManager.BattleInfo battleInfo;
            battleInfo = default(DeltaDNAManager.BattleInfo);
            battleInfo.GameMode = aGameMode;
            battleInfo.BattleId = aBattleId;
            if (MonoSingleton<DataManager>.Instance.LastGameTime > 0)
            {
                battleInfo.DelayBetweenGame = (int)(Time.time - MonoSingleton<DataManager>.Instance.LastGameTime);
            }
            float i_sMatchMakingDelay = (Time.time - this.mMatchMakingDelay);
            battleInfo.MatchmakingDelay = ((aGameMode != EGameMode.PVP) ? 0 : ((int)(i_sMatchMakingDelay * 1000f)));
            MonoSingleton<DeltaDNAManager>.Instance.SendBattleStart(battleInfo);
        }

        protected virtual void StartLoadBattleground()
        {
            MonoSingleton<SceneManager>.Instance.ShowScreen(EScreen.SCREEN_Battleground, true);
        }

        /// <summary>
        /// Hook between deck selection and the next state; the base version changes state at once.
        /// </summary>
        protected virtual void InternalDeckSelected(EGameState aNextState)
        {
            ChangeState(aNextState);
        }

        /// <summary>
        /// Every state has an OnEnter handler; only WaitingForDeck, ConfirmHand and Playing have
        /// OnExit handlers, so listeners added elsewhere are removed by other code.
        /// </summary>
        private void InitializeStateMachine()
        {
            mStateMachine = new StateMachine();
            mStateMachine.Register(EGameState.WaitingForDeck, EStateAction.OnEnter, StateWaitingForDeckEnter);
            mStateMachine.Register(EGameState.WaitingForDeck, EStateAction.OnExit, StateWaitingForDeckExit);
            mStateMachine.Register(EGameState.Closing, EStateAction.OnEnter, StateClosingEnter);
            mStateMachine.Register(EGameState.Loading, EStateAction.OnEnter, StateLoadingEnter);
            mStateMachine.Register(EGameState.WaitingForReady, EStateAction.OnEnter, StateWaitingForReadyEnter);
            mStateMachine.Register(EGameState.ConfirmHand, EStateAction.OnEnter, StateConfirmHandEnter);
            mStateMachine.Register(EGameState.ConfirmHand, EStateAction.OnExit, StateConfirmHandExit);
            mStateMachine.Register(EGameState.Playing, EStateAction.OnEnter, StatePlayingEnter);
            mStateMachine.Register(EGameState.Playing, EStateAction.OnExit, StatePlayingExit);
            mStateMachine.Register(EGameState.Win, EStateAction.OnEnter, StateWinEnter);
            mStateMachine.Register(EGameState.Lose, EStateAction.OnEnter, StateLoseEnter);
        }

        private void OnApplicationFocus(bool aFocus)
        {
        }
        
        private void OnCardReplaced()
        {
            mCardReplaced = true;
        }

        /// <summary>
        /// Ignored while already Loading, so a repeated selection cannot start a second load, and
        /// during the tutorial. It is subscribed only while in WaitingForDeck.
        /// </summary>
        private void OnDeckSelected(EntityId aDeckId)
        {
            if (CurrentState != GameController.EGameState.Loading && !MonoSingleton<TutorialManager>.Instance.IsInTutorial)
            {
                mSelectedDeck = aDeckId;
                InternalDeckSelected(EGameState.Loading);
            }
        }

        private void OnDeckSelectionOpened()
        {
            ChangeState(EGameState.WaitingForDeck);
        }

        /// <summary>
        /// Removing itself makes the result sequence run once even if the final-death event
        /// repeats; LastGameTime feeds DelayBetweenGame of the next battle.
        /// </summary>
        private void OnGameOver(EMatchResult aMatchResult)
        {
            IsPlaying = false;
            IsGameOver = true;
            MonoSingleton<EventManager>.Instance.RemoveListener<EMatchResult>(EGlobalEvent.OnFinalDeathCompleted, OnGameOver);
            MonoSingleton<DataManager>.Instance.LastGameTime = Time.time;
            mVictoryStatus = aMatchResult;
            StartCoroutine(ShowGameResult());
        }

        /// <summary>
        /// Any result other than WINNER leads to Lose.
        /// </summary>
        private IEnumerator ShowGameResult()
        {
            yield return new WaitForSeconds(mShowResultDelay);
            if (mVictoryStatus == EMatchResult.WINNER)
            {
                ChangeState(EGameState.Win);
            }
            else
            {
                ChangeState(EGameState.Lose);
            }
        }

        /// <summary>
        /// mCardReplaced is reset before the replacement so its callback can mark completion; the
        /// state moves to WaitingForReady whether or not a player exists.
        /// </summary>
        private void OnHandConfirmed()
        {
            if (Player.CurrentPlayer != null)
            {
                this.mCardReplaced = false;
                Player.CurrentPlayer.ReplaceSelectedCards(this.OnCardReplaced);
            }
            ChangeState(GameController.EGameState.WaitingForReady);
        }

        /// <summary>
        /// With a current player, the HUD is shown and WaitForBattleHud moves to Playing once it
        /// loads; without one, play starts immediately.
        /// </summary>
        private void OnPlayerReady()
        {
            if (!mSkipConfirmHand)
            {
                MonoSingleton<SceneManager>.Instance.HideScreen(EScreen.POPUP_StartingHand);
            }
            if (Player.CurrentPlayer != null)
            {
                MonoSingleton<SceneManager>.Instance.ShowScreen(EScreen.SCREEN_BattleHud, true);
                StartCoroutine(WaitForBattleHud());
            }
            else
            {
                ChangeState(EGameState.Playing);
            }
        }

        private void OnRewardGenerated()
        {
            ChangeState(EGameState.Closing);
        }

        /// <summary>
        /// The loading coroutine is stopped first so it cannot change state after closing has
        /// begun.
        /// </summary>
        private void StateClosingEnter()
        {
            if (mCoroutineLoading != null)
            {
                StopCoroutine(mCoroutineLoading);
            }
            Close();
            MonoSingleton<SceneManager>.Instance.HideScreen(EScreen.SCREEN_BattleHud);
            MonoSingleton<SceneManager>.Instance.HideScreen(EScreen.SCREEN_Cards);
            MonoSingleton<SceneManager>.Instance.HideScreen(EScreen.POPUP_StartingHand);
            MonoSingleton<SceneManager>.Instance.HideScreen(EScreen.SCREEN_Battleground);
            Player.CurrentPlayer = null;
            Player.CurrentTarget = null;
            // Pause flag and time scale are reset so the next scene does not start frozen.
            mGamePaused= false;
            MovieClipSystem.instance.timeScale = 1;
            // These two listeners were added in Awake and are removed only here.
            MonoSingleton<EventManager>.Instance.RemoveListener(EGlobalEvent.OnCloseGameMode, OnCloseGameMode);
            MonoSingleton<EventManager>.Instance.RemoveListener(EGlobalEvent.OnDeckSelectionOpened, OnDeckSelectionOpened);
            if (mDestinationScene == EScene.None)
            {
                mDestinationScene = (!IsPvp ? EScene.GamePVE : EScene.GamePVP);
            }
            MonoSingleton<AppRating>.Instance.PlayerHasWonLastMatch = mVictoryStatus == EMatchResult.WINNER;
            // At the upgrade-inventory tutorial step the scene change is skipped.
            if (MonoSingleton<TutorialManager>.Instance.Step != TutorialManager.ETutorialStep.STEP_UPGRADE_INVENTORY)
            {
                MonoSingleton<SceneManager>.Instance.ChangeScene(mDestinationScene, true, true);
            }
        }

        /// <summary>
        /// The game-over listener added here is removed by OnGameOver or on leaving Playing.
        /// </summary>
        private void StateConfirmHandEnter()
        {
            MonoSingleton<EventManager>.Instance.AddListener(EGlobalEvent.OnConfirmHand, OnHandConfirmed);
            MonoSingleton<EventManager>.Instance.AddListener<EMatchResult>(EGlobalEvent.OnFinalDeathCompleted, OnGameOver);
            MonoSingleton<SceneManager>.Instance.ShowScreen(EScreen.POPUP_StartingHand, true);
            OnStartingHand();
        }

        private void StateConfirmHandExit()
        {
            MonoSingleton<EventManager>.Instance.RemoveListener(EGlobalEvent.OnConfirmHand, OnHandConfirmed);
        }

        private void StateLoadingEnter()
        {
            mCoroutineLoading = WaitForLoading();
            StartCoroutine(mCoroutineLoading);
        }

        private void StateLoseEnter()
        {
            if (MonoSingleton<TutorialManager>.Instance.Step == TutorialManager.ETutorialStep.STEP_STAGE_01_IN_GAME)
            {
                MonoSingleton<DeltaDNAManager>.Instance.SendFTUECompletedStep(EAnalyticTutorialStep.stage1BattleEnd, "None");
            }
            OnLose();
        }

        /// <summary>
        /// Each actor tagged Trainer must be a Trainer, because the as-cast result is used without
        /// a check before its Brain is started.
        /// </summary>
        private void StatePlayingEnter()
        {
            IsPlaying = true;
            mGamePaused = false;
            MovieClipSystem.instance.timeScale = 1;
            PopupInterruption.ResetTimer();
            List<Actor> tActors = MonoSingleton<Battleground>.Instance.GetActors(ETagFilter.ANY, new string[] { Tags.Trainer });
            for (int i = 0; i < tActors.Count; i++)
            {
                Trainer tTrainer = tActors[i] as Trainer;
                tTrainer.Brain.Start();
            }
            MonoSingleton<Battleground>.Instance.ActivateTouch(true);
            MonoSingleton<EventManager>.Instance.AddListener(EGlobalEvent.OnGameConceded, Concede);
            OnStartPlaying();
        }

        /// <summary>
        /// Removing the game-over listener here also covers leaving Playing without a final death,
        /// such as through Closing.
        /// </summary>
        private void StatePlayingExit()
        {
            MonoSingleton<EventManager>.Instance.RemoveListener<EMatchResult>(EGlobalEvent.OnFinalDeathCompleted, OnGameOver);
            MonoSingleton<EventManager>.Instance.RemoveListener(EGlobalEvent.OnGameConceded, Concede);
        }

        private void StateWaitingForDeckEnter()
        {
            MonoSingleton<EventManager>.Instance.AddListener<EntityId>(EGlobalEvent.OnDeckSelected, OnDeckSelected);
        }

        private void StateWaitingForDeckExit()
        {
            MonoSingleton<EventManager>.Instance.RemoveListener<EntityId>(EGlobalEvent.OnDeckSelected, OnDeckSelected);
        }

        /// <summary>
        /// The derived coroutine calls OnPlayerReady when it finishes.
        /// </summary>
        private void StateWaitingForReadyEnter()
        {
            StartCoroutine(WaitForPlayerReady(OnPlayerReady));
        }

        /// <summary>
        /// The reward is requested before OnWin runs; the tutorial analytics step matches the one
        /// in StateLoseEnter.
        /// </summary>
        private void StateWinEnter()
        {
            if (MonoSingleton<TutorialManager>.Instance.Step == TutorialManager.ETutorialStep.STEP_STAGE_01_IN_GAME)
            {
                MonoSingleton<DeltaDNAManager>.Instance.SendFTUECompletedStep(EAnalyticTutorialStep.stage1BattleEnd, "None");
            }
            GenerateReward(OnRewardGenerated, mVictoryStatus);
            OnWin();
        }

        /// <summary>
        /// Polls once per frame until the battleground screen reports loaded.
        /// </summary>
        private System.Collections.IEnumerator WaitForBattleground()
        {
            while (!MonoSingleton<SceneManager>.Instance.IsScreenLoaded(EScreen.SCREEN_Battleground))
            {
                yield return null;
            }
        }

        /// <summary>
        /// After the HUD loads, waits half a second, confirms the hand when the popup path was
        /// used, then waits one more frame before Playing.
        /// </summary>
        private System.Collections.IEnumerator WaitForBattleHud()
        {
            while (!MonoSingleton<SceneManager>.Instance.IsScreenLoaded(EScreen.SCREEN_BattleHud))
            {
                yield return null;
            }
            yield return new WaitForSeconds(0.5f);
            if (!mSkipConfirmHand)
            {
                Player.CurrentPlayer.ConfirmHand();
            }
            yield return null;
            ChangeState(EGameState.Playing);
        }

        /// <summary>
        /// Resolves the ScreenCards component of the loaded card screen and caches its four anchors
        /// in the static transforms.
        /// </summary>
        private System.Collections.IEnumerator WaitForCardScreen()
        {
            while (!MonoSingleton<SceneManager>.Instance.IsScreenLoaded(EScreen.SCREEN_Cards))
            {
                yield return null;
            }
            RData tRData = ScreenMap.GetValue(EScreen.SCREEN_Cards).m_Screen;
            UIScreen tCardScreen = ScreenManager.Instance.GetScreen(tRData);
            ScreenCards tScreen = tCardScreen.GetComponent<ScreenCards>();
            mDeckObject = tScreen.m_Deck;
            mHandObject = tScreen.m_Hand;
            mMulliganObject = tScreen.m_Mulligan;
            mGraveyardObject = tScreen.m_Graveyard;
        }

        /// <summary>
        /// Each stage waits for the previous one: battleground screen, pool manager, card screen,
        /// manual target, players, then pools. PVE shows the loading screen at the start; PVP shows
        /// it only after players are known and a two-second wait.
        /// </summary>
        private System.Collections.IEnumerator WaitForLoading()
        {
            if (!IsPvp)
            {
                MonoSingleton<SceneManager>.Instance.ShowScreen(EScreen.SCREEN_Loading, true);
                while (!MonoSingleton<SceneManager>.Instance.IsScreenLoaded(EScreen.SCREEN_Loading)) {
                    yield return null;
                }
            }
            yield return new WaitForEndOfFrame();
            StartLoadBattleground();
            yield return null;
            yield return WaitForBattleground();

            // The pool manager prefab is instantiated from Resources, and WaitForPoolManager then
            // waits until its singleton is active and enabled.
            GameObject tPoolManagerPrefab = Resources.Load<GameObject>(PrefabMap.GetValue(EPrefab.PoolManager));
            Instantiate(tPoolManagerPrefab);
            yield return null;
            yield return WaitForPoolManager();
            MonoSingleton<SceneManager>.Instance.ShowScreen(EScreen.SCREEN_Cards, true);
            yield return null;
            yield return WaitForCardScreen();

            GameObject tTargetPrefab = Resources.Load<GameObject>(PrefabMap.GetValue(EPrefab.ManualTarget));
            // The created target becomes Player.CurrentTarget, which StateClosingEnter clears.
            ManualTarget tManualTarget = Instantiate(tTargetPrefab).GetComponent(typeof(ManualTarget)) as ManualTarget;
            Player.CurrentTarget = tManualTarget;
            yield return null;
            yield return WaitForPlayer();
            if (IsPvp)
            {
                yield return new WaitForSeconds(2f);
                MonoSingleton<SceneManager>.Instance.ShowScreen(EScreen.SCREEN_Loading, true);
            }
            else {
                MonoSingleton<SceneManager>.Instance.HideScreen(EScreen.SCREEN_Pve);
            }
            yield return null;
            yield return WaitForPools();
            LoadingComplete();
            // The tutorial decides whether the starting-hand confirmation is skipped for this
            // battle.
            mSkipConfirmHand = MonoSingleton<TutorialManager>.Instance.SkipFirstHand();
            if (Player.CurrentPlayer != null && !mSkipConfirmHand)
            {
                // Drawing the starting hand is deferred until the transition-out event fires and
                // the popup shown by ConfirmHand entry is active.
                MonoSingleton<EventManager>.Instance.AddListener(EGlobalEvent.OnTransitionOutCompleted, OnTransitionOutCompleted);
                ChangeState(EGameState.ConfirmHand);
            }
            else
            {
                // No replacement will happen, so it is marked done here.
                mCardReplaced = true;
                if (mSkipConfirmHand)
                {
                    OnSkipStartingHand();
                }
                ChangeState(EGameState.WaitingForReady);
            }
            // Dispatched in both branches, after the state change.
            MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnTransitionCompleted, new object[0]);
        }

        /// <summary>
        /// One-shot listener: it removes itself before waiting for the starting-hand popup.
        /// </summary>
        private void OnTransitionOutCompleted()
        {
            MonoSingleton<EventManager>.Instance.RemoveListener(EGlobalEvent.OnTransitionOutCompleted, OnTransitionOutCompleted);
            StartCoroutine(WaitForStartingScreen());
        }

        /// <summary>
        /// Application pause and resume are routed through CommandFacade.
        /// </summary>
        private void OnApplicationPause (bool aPaused)
        {
            if (aPaused)
            {
                MonoSingleton<CommandFacade>.Instance.PauseGame();
            }
            else
            {
                MonoSingleton<CommandFacade>.Instance.ResumeGame();
            }
        }

        private System.Collections.IEnumerator WaitForPoolManager()
        {
            while (!MonoSingleton<PoolManager>.Instance.isActiveAndEnabled)
            {
                yield return null;
            }
        }
        
        /// <summary>
        /// Pools load one after another: projectiles, then spells, then FX, with the FX manager
        /// initialised before it loads.
        /// </summary>
        private System.Collections.IEnumerator WaitForPools()
        {
            GameController.MGRProjectile.Load();
            while (!GameController.MGRProjectile.IsPoolLoaded())
            {
                yield return null;
            }
            GameController.Spell.Load();
            while (!GameController.Spell.IsPoolLoaded())
            {
                yield return null;
            }
			GameController.MGRFx.Init();
            GameController.MGRFx.Load();
            while (!GameController.MGRFx.IsPoolLoaded())
            {
                yield return null;
            }
        }

        private System.Collections.IEnumerator WaitForStartingScreen()
        {
            while (!MonoSingleton<SceneManager>.Instance.IsActiveAndEnable(EScreen.POPUP_StartingHand))
            {
                yield return null;
            }
            OnStartingHandReady();
        }
    }
}
