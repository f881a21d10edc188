/*
 * Runs the tutorial PvE battle on top of GameController. Start registers two listeners, then
 * either starts the stage at once on the replace step or lets TutorialManager load a checkpoint,
 * which can come back through OnNextStepTuto. StartTutoStage chooses a deck and a combat pool and
 * moves to Loading. WaitForPlayer then spawns the player and waits for OnPveCombatFound to build
 * the AI opponent; WaitForPlayerReady spawns both trainers and waits for the card replacement, and
 * LoadingComplete sets up the battleground. After the match, GenerateReward asks DataManager to
 * complete the fight, and OnRewardCompleted either shows the victory popup or goes straight to
 * OnRewardCallback.
 */
using allalor.common.patterns;
using FrimaEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using com.garrarel.snowstorm.toa.module.ai.component.data;
using com.garrarel.snowstorm.toa.module.deck.component;
using com.garrarel.snowstorm.toa.module.deck.component.data;
using com.garrarel.snowstorm.toa.module.pve.component.data;
using com.garrarel.snowstorm.toa.module.pve.messaging;
using com.garrarel.snowstorm.toa.module.trainer.component.data;
using com.garrarel.snowstorm.template;
using UnityEngine;

namespace toa
{
    public class TutorialGameController : GameController
    {
        private GameObject          mSelrofenObject;
        private SelrofenPlayer         mAiPlayer;
        private PveCombatLoot       mLoot;
        private PveCombatPool       mCombatPool;
        /// <summary>
        /// Polled every frame by WaitForPlayer; it is cleared there before the match request and
        /// set by OnPveCombatFound.
        /// </summary>
        private bool                mIADeckLoaded;
        private GameObject          mPlayerObject;
        private PveCombat           mPveCombatSelected;
        /// <summary>
        /// Held from GenerateReward until OnRewardCallback runs it on the defeat path.
        /// </summary>
        private Action              mRewardCallback;

        public void Start()
        {
            // Marks the match as PvE on the shared static before any state change.
            GameController.IsPvp = false;
            RegisterEvents();
            // Only the replace step starts the stage straight away; any other step goes through
            // the saved checkpoint.
            if (MonoSingleton<TutorialManager>.Instance.Step == TutorialManager.ETutorialStep.STEP_STAGE_02_REPLACE)
            {
                StartTutoStage();
            }
            else
            {
                MonoSingleton<TutorialManager>.Instance.LoadCheckpoint();
            }
        }

        protected override void OnStartingHand()
        {
            base.OnStartingHand();
            // The starting-hand help bubble is shown only in tutorial game 2.
            if (MonoSingleton<TutorialManager>.Instance.GameID == 2)
            {
                MonoSingleton<SceneManager>.Instance.ShowScreenWithInfo(EScreen.POPUP_TutorialBattle, ETutorialBubble.STARTING_HAND, true);
            }
        }

        protected override void Close()
        {
            // Destroys the player and AI objects created in WaitForPlayer and OnPveCombatFound,
            // then clears the shared playing flag.
            GameObject.Destroy(this.mPlayerObject);
            GameObject.Destroy(this.mSelrofenObject);
            GameController.IsPlaying = false;
        }

        /// <summary>
        /// The tutorial's listeners go with the controller (a scene change destroys it), so that a
        /// later battle's events do not reach a destroyed controller.
        /// </summary>
        public new void OnDestroy()
        {
            base.OnDestroy();
            UnRegisterEvents();
        }

        /// <summary>
        /// Conceding dispatches the same pair of events as a loss: game over with false, then final
        /// death with LOOSER.
        /// </summary>
        protected override void Concede()
        {
            MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnGameOver, new object[]
            {
                false
            });
            MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnFinalDeathCompleted, new object[]
            {
                EMatchResult.LOOSER
            });
        }

        protected override void GenerateReward(Action aCallback, EMatchResult aVictoryStatus)
        {
            // Stored first because OnRewardCompleted and OnRewardCallback read it when DataManager
            // answers.
            this.mVictoryStatus = aVictoryStatus;
            MonoSingleton<DataManager>.Instance.CompletePveFight(new Action<com.garrarel.snowstorm.toa.module.pvp.messaging.GameReward>(this.OnRewardCompleted), this.mVictoryStatus == EMatchResult.WINNER);
            this.mRewardCallback = aCallback;
            // A step is saved only on a win: the upgrade step when winning during the stage 2
            // battle, the inventory step otherwise.
            if (this.mVictoryStatus == EMatchResult.WINNER)
            {
                if (MonoSingleton<TutorialManager>.Instance.Step == TutorialManager.ETutorialStep.STEP_STAGE_02_IN_GAME)
                {
                    MonoSingleton<DataManager>.Instance.SaveStep((int)TutorialManager.ETutorialStep.STEP_UPGRADE_INVENTORY);
                }
                else
                {
                    MonoSingleton<DataManager>.Instance.SaveStep((int)TutorialManager.ETutorialStep.STEP_INVENTORY);
                }
            }
        }

        /// <summary>
        /// Uses mPveCombatSelected and mAiPlayer from OnPveCombatFound, so it relies on
        /// WaitForPlayer having finished. Touch input stays off and the selection screens are
        /// hidden. The OnCardInHand listener calls OnIntroComplete, which removes itself.
        /// </summary>
        protected override void LoadingComplete()
        {
            ApplicationManager.mIsAppLaunched = true;
            MonoSingleton<Battleground>.Instance.LoadBattlegroundSetup(EPlayer.Player_01, this.mPveCombatSelected, (EFaction)this.mAiPlayer.TrainerInfo.faction, true);
            MonoSingleton<Battleground>.Instance.CreateLootSystem(this.mLoot);
            MonoSingleton<Battleground>.Instance.ActivateTouch(false);
            MonoSingleton<SceneManager>.Instance.HideScreen(EScreen.POPUP_DeckSelection);
            MonoSingleton<SceneManager>.Instance.HideScreen(EScreen.SCREEN_Pve);
            MonoSingleton<SceneManager>.Instance.HideScreen(EScreen.POPUP_FactionSelection);
            MonoSingleton<EventManager>.Instance.AddListener(EGlobalEvent.OnCardInHand, new Action(this.OnIntroComplete));
        }

        protected override void OnSkipStartingHand()
        {
            base.OnSkipStartingHand();
            // After the base handling, the player receives the fixed tutorial hand.
            Player.CurrentPlayer.DrawTutorialHand();
        }

        protected override IEnumerator WaitForPlayer()
        {
            GameObject tPlayerPrefab = Resources.Load<GameObject>(PrefabMap.GetValue(EPrefab.Player));
            this.mPlayerObject = GameObject.Instantiate(tPlayerPrefab);
            Player tPlayer = this.mPlayerObject.GetComponent<Player>();
            tPlayer.InitializeTutorial(this.mSelectedDeck, EPlayer.Player_01, MonoSingleton<TutorialManager>.Instance.GameID);
            Player.CurrentPlayer = tPlayer;
            // Reset before the match request so the loop below waits for this request's own
            // callback.
            this.mIADeckLoaded = false;
            MonoSingleton<DataManager>.Instance.StartPVEMatch(new Action<PveCombat,CombatInfo>(this.OnPveCombatFound), this.mCombatPool);
            // Yields one frame per pass until OnPveCombatFound sets the flag.
            while (!this.mIADeckLoaded)
            {
                yield return null;
            }
            yield break;
        }

        protected override IEnumerator WaitForPlayerReady(Action aCallback)
        {
            // The player's trainer gets the account level from DataManager, and the AI trainer
            // gets the level stored on the AI player.
            int tPlayerLevel = MonoSingleton<DataManager>.Instance.GetPlayerLevel().dLevel.level;
            MonoSingleton<CommandFacade>.Instance.SpawnTrainer(Player.CurrentPlayer.Deck.DeckData.TrainerId, Player.CurrentSide, tPlayerLevel, 5);
            MonoSingleton<CommandFacade>.Instance.SpawnTrainer(this.mAiPlayer.TrainerInfo, this.mAiPlayer.Side, this.mAiPlayer.TrainerLevel, 5);
            // The AI behaviour template is chosen by the iaBehavior of the combat picked in
            // OnPveCombatFound.
            AiTemplate tAiBehaviour = MonoSingleton<DataManager>.Instance.GetAiTemplate(this.mPveCombatSelected.iaBehavior);
            this.mAiPlayer.InitializeGame(tAiBehaviour);
            MonoSingleton<SceneManager>.Instance.HideScreen(EScreen.POPUP_TutorialBattle);
            // mCardReplaced is set in the base controller; aCallback runs only after it turns
            // true, and only if it is not null.
            while (!base.mCardReplaced)
            {
                yield return null;
            }
            if (null != aCallback)
            {
                aCallback();
            }
            yield break;
        }

		private void OnIntroComplete()
        {
            // A fresh Action over the same method and instance compares equal to the one added in
            // LoadingComplete, which lets it be removed here after the first call.
            MonoSingleton<EventManager>.Instance.RemoveListener(EGlobalEvent.OnCardInHand, new Action(this.OnIntroComplete));
            MonoSingleton<TutorialManager>.Instance.IntroCompleted();
        }

        private void OnNextStepTuto(TutorialManager.ETutorialStep aStep)
        {
            // Only STEP_STAGE_01_ESSENCE starts a stage here; every other step is ignored.
            switch (aStep)
            {
                case TutorialManager.ETutorialStep.STEP_STAGE_01_ESSENCE:
                    this.StartTutoStage();
                    break;
            }
        }

        /// <summary>
        /// The AI takes side Player_02 and gets its deck from the IADeck template named by the
        /// combat's deckId. The opponent level and trainer template shown to the player come from
        /// that same deck.
        /// </summary>
        private void OnPveCombatFound(PveCombat aPveCombat, CombatInfo aCombatInfo)
        {
            this.mPveCombatSelected = aPveCombat;
            this.mLoot = new PveCombatLoot(aCombatInfo);
            GameObject tSelrofenPrefab = Resources.Load<GameObject>(PrefabMap.GetValue(EPrefab.Selrofen));
            this.mSelrofenObject = GameObject.Instantiate(tSelrofenPrefab);
            this.mAiPlayer = this.mSelrofenObject.GetComponent<SelrofenPlayer>();
            IADeck tIaDeck = Singleton<TemplateManager>.Instance.GetTemplate<IADeck>(aPveCombat.deckId);
            this.mAiPlayer.InitDeck(tIaDeck);
            this.mAiPlayer.Side = EPlayer.Player_02;
            this.mIADeckLoaded = true;
            GameController.mOpponentData.mLevel = tIaDeck.trainerLevel;
            GameController.mOpponentData.mTrainerTemplate = Singleton<TemplateManager>.Instance.GetTemplate<com.garrarel.snowstorm.toa.module.trainer.component.data.TTrainer>(tIaDeck.trainerId);
        }

        private void OnRewardCallback()
        {
            // A win advances the tutorial. A defeat sends the analytics step, sets STEP_PVE_PLAY
            // and runs the stored callback once, then clears it.
            if (this.mVictoryStatus == EMatchResult.WINNER)
            {
                MonoSingleton<TutorialManager>.Instance.NextStep();
            }
            else
            {
                MonoSingleton<DeltaDNAManager>.Instance.SendFTUECompletedStep(EAnalyticTutorialStep.stage2ConditionalDefeatScreenShow, "None");
                MonoSingleton<TutorialManager>.Instance.SetStep(TutorialManager.ETutorialStep.STEP_PVE_PLAY);
                if (this.mRewardCallback != null)
                {
                    this.mRewardCallback();
                    this.mRewardCallback = null;
                }
            }
        }

        private void OnRewardCompleted(com.garrarel.snowstorm.toa.module.pvp.messaging.GameReward aReward)
        {
            // On a win, OnRewardCallback runs only when the victory popup calls it back; a defeat
            // skips the popup.
            if (this.mVictoryStatus == EMatchResult.WINNER)
            {
                PopupPveReward.SPopupPveRewardConfig sPopupPveRewardConfig = default(PopupPveReward.SPopupPveRewardConfig);
                sPopupPveRewardConfig.mReward = aReward;
                sPopupPveRewardConfig.mRewardCallback = new Action(this.OnRewardCallback);
                sPopupPveRewardConfig.mWinStatus = true;
                MonoSingleton<SceneManager>.Instance.ShowScreenWithInfo(EScreen.POPUP_PveVictory, sPopupPveRewardConfig, true);
            }
            else
            {
                this.OnRewardCallback();
            }
        }

        private void OnStartSelrofenTuto()
        {
            // One-shot: the listener is removed before the AI starts.
            MonoSingleton<EventManager>.Instance.RemoveListener(EGlobalEvent.OnStartSelrofenTuto, new Action(this.OnStartSelrofenTuto));
            this.mAiPlayer.Begin();
        }

        /// <summary>
        /// Must be mirrored by UnRegisterEvents with the same events and handlers.
        /// </summary>
        private void RegisterEvents()
        {
            MonoSingleton<EventManager>.Instance.AddListener(EGlobalEvent.OnStartSelrofenTuto, new Action(this.OnStartSelrofenTuto));
            MonoSingleton<EventManager>.Instance.AddListener<TutorialManager.ETutorialStep>(EGlobalEvent.OnNextStepTuto, new Action<TutorialManager.ETutorialStep>(this.OnNextStepTuto));
        }

        private void StartTutoStage()
        {
            // Takes the first deck whose faction matches the tutorial faction; with no match, the
            // state is not changed.
            bool tCorrespondingDeckFound = false;
            List<CDeck> tAllDecks = MonoSingleton<DataManager>.Instance.GetAllDecks();
            for (int i = 0; i < tAllDecks.Count; i++)
            {
                EFaction tDeckFaction = MonoSingleton<DataManager>.Instance.GetDeckFaction(tAllDecks[i]);
                if (tDeckFaction == MonoSingleton<TutorialManager>.Instance.Faction)
                {
                    this.mSelectedDeck = tAllDecks[i].GetId();
                    this.mCombatPool = MonoSingleton<ParameterManager>.Instance.GetTutorialCombatPool(tDeckFaction);
                    tCorrespondingDeckFound = true;
                    break;
                }
            }
            // Skipped when the state is already Loading, so a repeated step event does not restart
            // loading.
            if (tCorrespondingDeckFound && GameController.CurrentState != GameController.EGameState.Loading)
            {
                base.ChangeState(GameController.EGameState.Loading);
            }
        }

        private void UnRegisterEvents()
        {
            MonoSingleton<EventManager>.Instance.RemoveListener(EGlobalEvent.OnStartSelrofenTuto, new Action(this.OnStartSelrofenTuto));
            MonoSingleton<EventManager>.Instance.RemoveListener<TutorialManager.ETutorialStep>(EGlobalEvent.OnNextStepTuto, new Action<TutorialManager.ETutorialStep>(this.OnNextStepTuto));
        }
    }
}
