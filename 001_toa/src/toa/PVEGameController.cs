/*
 * Runs a single-player fight against an AI opponent taken from a selected combat pool. Awake
 * starts listening for the pool-selection event, and WaitForPlayer then spawns the local player,
 * asks the data manager to start a match for that pool, and yields until OnPveCombatFound has
 * created the AI and its deck and loot. WaitForPlayerReady spawns both trainers, starts the AI
 * once cards are replaced, and calls the caller's callback. At the end GenerateReward reports the
 * result, OnRewardCompleted shows a victory or defeat popup, and the stored reward callback waits
 * until pending card-played analytics have gone out. Close destroys both spawned objects and
 * removes the listener.
 */
using FrimaEngine;
using allalor.common.patterns;
using allalor.common.time;
using System.Collections;
using System.Collections.Generic;
using com.garrarel.entitysystem.entity;
using com.garrarel.snowstorm.template;
using com.garrarel.snowstorm.toa.module.deck.component;
using com.garrarel.snowstorm.toa.module.deck.component.data;
using UnityEngine;
using com.garrarel.entitysystem.prefab;
using com.garrarel.snowstorm.toa.module.deck.messaging;
using com.garrarel.snowstorm.toa.module.player.component;
using com.garrarel.snowstorm.toa.module.pve.component.data;
using com.garrarel.snowstorm.toa.module.pvp.messaging;
using com.garrarel.snowstorm.toa.module.ai.component.data;
using com.garrarel.snowstorm.toa.module.pve.messaging;
using com.garrarel.snowstorm.toa.module.trainer.component.data;

namespace toa
{
    /// <summary>
    /// Runs a fight against an SelrofenPlayer AI whose combat comes from the selected pool, shows a
    /// victory or defeat popup, and sends battle analytics.
    /// </summary>
    public class PVEGameController : GameController
    {		
		// == PRIVATE MEMBERS ==
        private GameObject mSelrofenObject			= null;
        /// <summary>
        /// AI component on mSelrofenObject. It stays null until OnPveCombatFound runs, and
        /// LoadingComplete, WaitForPlayerReady and the end analytics all read it.
        /// </summary>
        private SelrofenPlayer mAiPlayer			= null;
        /// <summary>
        /// Built from the combat info returned when the match starts. Its CombatUniqueID identifies
        /// both the start and the end analytics events.
        /// </summary>
        private PveCombatLoot mLoot				= null;
		/// <summary>
		/// Set only by the pool-selected event. It must be set before WaitForPlayer passes it to
		/// StartPVEMatch, and end analytics read its level requirement.
		/// </summary>
		private PveCombatPool mCombatPool		= null;
        /// <summary>
        /// Gate polled by WaitForPlayer. It is cleared before each match request and set by
        /// OnPveCombatFound.
        /// </summary>
        private bool mIADeckLoaded				= false;
        private GameObject mPlayerObject		= null;
		private PveCombat mPveCombatSelected	= null;
		/// <summary>
		/// Stored by GenerateReward and invoked once the popup closes, either at once or later
		/// through OnCardsPlayedSent.
		/// </summary>
		private System.Action mRewardCallback	= null;

		// == MonoBehaviour METHODS ==
		public override void Awake()
		{
			base.Awake();

            // Registered in Awake so a pool chosen before Start is still captured. Close removes
            // it again.
            MonoSingleton<EventManager>.Instance.AddListener<PveCombatPool>(EGlobalEvent.OnPoolSelected, OnCombatPoolSelected);
        }

		public void Start()
		{
            IsPvp = false;
		}

		protected override void Close()
		{
            IsPlaying = false;
            Destroy(mPlayerObject);
            Destroy(mSelrofenObject);
            MonoSingleton<EventManager>.Instance.RemoveListener<PveCombatPool>(EGlobalEvent.OnPoolSelected, OnCombatPoolSelected);
        }

		protected override void Concede()
		{
            mHasConceded = true;
            // A concede is resolved locally as a loss: game over, then final death with LOOSER.
            // There is no server command.
            MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnGameOver, false);
            MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnFinalDeathCompleted, EMatchResult.LOOSER);
        }

		protected override void GenerateReward(System.Action aCallback, EMatchResult aVictoryStatus)
		{
            mRewardCallback = aCallback;
            mVictoryStatus = aVictoryStatus;
            // Only a win flag goes to the server, so every result other than WINNER counts as a
            // loss here. The reward comes back through OnRewardCompleted.
            MonoSingleton<DataManager>.Instance.CompletePveFight(OnRewardCompleted, (aVictoryStatus == EMatchResult.WINNER));
        }

		protected override void LoadingComplete()
		{
            // The AI trainer's faction value is cast to EFaction to set up the opponent's side of
            // the battleground.
            MonoSingleton<Battleground>.Instance.LoadBattlegroundSetup(EPlayer.Player_01, mPveCombatSelected, (EFaction)mAiPlayer.TrainerInfo.faction, true);
            MonoSingleton<Battleground>.Instance.CreateLootSystem(mLoot);
            MonoSingleton<Battleground>.Instance.ActivateTouch(false);
        }

        protected override void OnRewardCompleted(GameReward aReward)
        {
            base.OnRewardCompleted(aReward);

            // mVictoryStatus was stored by GenerateReward before the server request, so it matches
            // the result that produced this reward.
            if (mVictoryStatus == EMatchResult.WINNER)
            {
                PopupPveReward.SPopupPveRewardConfig rPopupConfig = new PopupPveReward.SPopupPveRewardConfig();
                rPopupConfig.mReward = aReward;
                rPopupConfig.mRewardCallback = OnRewardCallback;
                rPopupConfig.mWinStatus = true;

                MonoSingleton<SceneManager>.Instance.ShowScreenWithInfo(EScreen.POPUP_PveVictory, rPopupConfig);
            }
            else
            {
                PopupPveRewardDefeat.SPopupConfig rPopupConfig = new PopupPveRewardDefeat.SPopupConfig();
                rPopupConfig.mReward = mGameReward;
                rPopupConfig.mCallbackResultClosed = OnRewardCallback;
                rPopupConfig.mLoot = mLoot;

                MonoSingleton<SceneManager>.Instance.ShowScreenWithInfo(EScreen.POPUP_PveDefeat, rPopupConfig);
            }
        }

        private void OnCardsPlayedSent()
        {
            // Unsubscribes before invoking, so a single subscription fires the reward callback at
            // most once.
            MonoSingleton<DeltaDNAManager>.Instance.OnCardsPlayedSent -= OnCardsPlayedSent;

            if (mRewardCallback != null)
            {
                mRewardCallback();
            }
        }

        protected override void SendBattleEndAnalytics(bool aWin)
        {
            DeltaDNAManager.BattleInfo battleInfo = new DeltaDNAManager.BattleInfo();

            battleInfo.GameMode					= EGameMode.PVE;
			battleInfo.BattleId                 = mLoot.CombatUniqueID;
            battleInfo.AiDeckName               = MonoSingleton<DataManager>.Instance.GetDeckTemplate(mPveCombatSelected.deckId).Name;
			// Booleans become 0/1 ints: a win gives Win 1 and Lost 0, and a loss gives the
			// reverse.
			battleInfo.Win						= !aWin ? 0 : 1;
			battleInfo.Lost						= aWin ? 0 : 1;
			battleInfo.HasConceded				= !mHasConceded ? 0 : 1;
			// Elapsed seconds since mBattleTime, truncated: 93.7 minus 10.2 is 83.5, which is sent
			// as 83.
			battleInfo.BattleDuration			= (int)(Time.time - mBattleTime);
			battleInfo.AiDifficulty				= mCombatPool.levelRequirement.ToString();
			// Reports 1 only when the local player's deck count has reached zero.
			battleInfo.HasNoMoreCard			= Player.CurrentPlayer.GetCurrentDeckCount() != 0 ? 0 : 1;
			battleInfo.MatchVictoryPoint		= 0;

			MonoSingleton<DeltaDNAManager>.Instance.SendBattleEnd(battleInfo);
		}
		
		protected override IEnumerator WaitForPlayer()
		{
			var rPlayerPrefab 					= Resources.Load(PrefabMap.GetValue(EPrefab.Player)) as GameObject;
            mPlayerObject 						= GameObject.Instantiate(rPlayerPrefab);
			
			var rPlayer							= mPlayerObject.GetComponent<Player>();
			rPlayer.Initialize(mSelectedDeck, EPlayer.Player_01);
			Player.CurrentPlayer				= rPlayer;

			// Cleared before the request so the loop below waits for this match's callback and not
			// an earlier one.
			mIADeckLoaded						= false;
            SendBattleRequestAnalytics(EGameMode.PVE);

            MonoSingleton<DataManager>.Instance.StartPVEMatch(OnPveCombatFound, mCombatPool);

            // There is no time limit here. The coroutine ends only when OnPveCombatFound sets the
            // flag.
            while (!mIADeckLoaded)
			{
				yield return null;
			}
		}
		
		protected override IEnumerator WaitForPlayerReady(System.Action aCallback)
		{
            int tPlayerLevel = (int)MonoSingleton<DataManager>.Instance.GetPlayerLevel().dLevel.level;

            MonoSingleton<CommandFacade>.Instance.SpawnTrainer(Player.CurrentPlayer.Deck.DeckData.TrainerId, Player.CurrentSide, tPlayerLevel, 5);
            MonoSingleton<CommandFacade>.Instance.SpawnTrainer(mAiPlayer.TrainerInfo, mAiPlayer.Side, mAiPlayer.TrainerLevel, 5);

            // The behaviour template is chosen by the selected combat. InitializeGame runs after
            // both trainers are spawned.
            var rAiBehaviour = MonoSingleton<DataManager>.Instance.GetAiTemplate(mPveCombatSelected.iaBehavior);
            mAiPlayer.InitializeGame(rAiBehaviour);
            
			// The AI begins only once the inherited mCardReplaced flag is true, and the caller's
			// callback runs after that.
			while (!mCardReplaced)
			{
				yield return null;
			}
			
			mAiPlayer.Begin();
			
			if (aCallback != null)
			{
				aCallback();
			}
		}

        private void OnCombatPoolSelected(PveCombatPool aCombatPool)
        {
            mCombatPool = aCombatPool;
        }

        private void OnPveCombatFound(PveCombat aPveCombat, CombatInfo aCombatInfo)
        {
            // The rest of this method runs synchronously, so the opponent data written after
            // mIADeckLoaded is already in place when WaitForPlayer resumes on a later frame.
            mPveCombatSelected        = aPveCombat;
            mLoot                     = new PveCombatLoot(aCombatInfo);
            var rSelrofen                = Resources.Load(PrefabMap.GetValue(EPrefab.Selrofen)) as GameObject;
            mSelrofenObject              = GameObject.Instantiate(rSelrofen);
            mAiPlayer                 = mSelrofenObject.GetComponent<SelrofenPlayer>();
            IADeck rDeck              = TemplateManager.Instance.GetTemplate<IADeck>(aPveCombat.deckId);
            mAiPlayer.InitDeck(rDeck);
            mAiPlayer.Side            = EPlayer.Player_02;
            mIADeckLoaded             = true;
            mOpponentData.mLevel      = rDeck.trainerLevel;
            mOpponentData.mTrainerTemplate = TemplateManager.Instance.GetTemplate<TTrainer>(rDeck.trainerId);

            SendBattleStartAnalytics(EGameMode.PVE, mLoot.CombatUniqueID);
        }

        private void OnRewardCallback()
        {
            // deltaDNA's BattleEnd event must be sent AFTER deltaDNA's CardPlayed events -> OnCardsPlayedSent()
            if (!MonoSingleton<DeltaDNAManager>.Instance.CoroutineDone)
            {
                // Analytics are still busy, so the callback is deferred to OnCardsPlayedSent. The
                // return keeps it from also firing now.
                MonoSingleton<DeltaDNAManager>.Instance.OnCardsPlayedSent += OnCardsPlayedSent;
                return;
            }

            if (mRewardCallback != null)
            {
                mRewardCallback();
            }
        }
    }
}
