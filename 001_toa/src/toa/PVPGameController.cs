/*
 * Runs a ranked match that pairs with a remote player over Photon or, when matchmaking finds no
 * opponent, falls back to a local AI match. Deck selection opens the matchmaking popup, and
 * closing it advances to the stored next state. WaitForPlayer enters matchmaking and waits for
 * OnMatchmakerResult, which either connects to the returned room or builds the local player and AI
 * at once and sets IsPlayingVersusIA. In the networked path the controller waits, under time
 * limits, for both network players to be ready, loads the opponent deck, and in WaitForPlayerReady
 * runs hand-confirmation and begin handshakes before spawning a missing opponent trainer itself.
 * Rewards, rank-change analytics and popups close the match, and Close tears down networking only
 * after a networked match.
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
using com.garrarel.snowstorm.toa.module.matchmaking;
using com.garrarel.snowstorm.toa.module.deck.messaging;
using com.garrarel.snowstorm.toa.module.player.component;
using com.garrarel.snowstorm.toa.module.pvp.messaging;
using com.garrarel.snowstorm.toa.module.ai.component.data;
using com.garrarel.snowstorm.toa.module.trainer.component;
using com.garrarel.snowstorm.toa.module.trainer.component.data;

namespace toa
{
    public class PVPGameController : GameController
    {
		// == PRIVATE CONSTS ==
		private const int MAX_PLAYER_COUNT = 2;
		
		// == PRIVATE MEMBERS ==
        [SerializeField]
        private PunNetworkManager m_PunManager                  = null;

		/// <summary>
		/// Local side in a networked match, decided in OnLocalPlayerReady from master-client
		/// status. Player_01 is the default.
		/// </summary>
		private EPlayer mPlayerSide                             = EPlayer.Player_01;

        /// <summary>
        /// Used only in the AI fallback created by OnMatchmakerResult.
        /// </summary>
        private GameObject mSelrofenObject                         = null;
        private SelrofenPlayer mAiPlayer                           = null;
        /// <summary>
        /// Guards OnLocalPlayerReady so it initializes the player once per match. Close resets it.
        /// </summary>
        private bool mPlayerInitialized                         = false;
		
		/// <summary>
		/// Polled by WaitForPlayer and set last in OnMatchmakerResult, after either branch has
		/// finished.
		/// </summary>
		private bool mMatchMakingCompleted						= false;
        /// <summary>
        /// Owner id of the reconstructed opponent deck. Close uses it to drop that deck from the
        /// cache.
        /// </summary>
        private EntityId mOpponentId							= null;

        /// <summary>
        /// Set by OnOpponentDeckLoaded. WaitForPlayer will not finish a networked match until it is
        /// true.
        /// </summary>
        private bool mOppponentDeckLoaded						= false;
        private GameObject mPlayerObjectVersusAI				= null;
        /// <summary>
        /// Matchmaking result. Its unique match id tags start and end analytics, and its opponent
        /// deck id is the fallback when the ready wait times out.
        /// </summary>
        private MatchmakingModule.MatchInfo mMatchInfo;
        private System.Action mRewardCallback					= null;
        /// <summary>
        /// Next state kept by InternalDeckSelected until the matchmaking popup calls back.
        /// </summary>
        private EGameState mNextState                           = EGameState.Loading;
		
		// == MonoBehaviour METHODS ==
		public override void Awake()
		{
			base.Awake();

            // Listens for a cancel during matchmaking. Close removes the listener.
            MonoSingleton<EventManager>.Instance.AddListener(EGlobalEvent.OnMatchmakingCancelled, OnMatchmakingCancelled);
        }

		public void Start()
		{
			IsPvp = true;
			PunNetworkManager.OnPunPlayerConnected += OnPunPlayerConnected;
			PunNetworkManager.OnPunPlayerDisconnected += OnPunPlayerDisconnected;
		}

        private void OnPunPlayerDisconnected(PhotonPlayer aPlayer, bool aIsYou)
        {
            if(aIsYou)
            {
                
            }
        }

        private void OnPunPlayerConnected(PhotonPlayer aPlayer, bool aIsYou)
        {
            if(aIsYou)
            {
                
            }
        }

		protected override void Close()
		{
            MonoSingleton<EventManager>.Instance.RemoveListener(EGlobalEvent.OnMatchmakingCancelled, OnMatchmakingCancelled);

            PunNetworkPlayer.LocalPlayerReady   -= OnLocalPlayerReady;

            mPlayerInitialized                  = false;

			// The AI fallback opens no network session, so disconnecting, network-player cleanup
			// and the opponent deck cache are handled only after networked matches.
			if (!IsPlayingVersusIA)
			{
                MonoSingleton<DataManager>.Instance.RemoveOpponentDeckFromCache(mOpponentId);

                m_PunManager.Disconnect();
				PunNetworkPlayer.Close();
                Player.Close();
            }

            IsPlaying = false;
        }

		protected override void Concede()
		{
            mHasConceded = true;

            if (IsPlayingVersusIA)
			{
                MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnGameOver, false);
                MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnFinalDeathCompleted, EMatchResult.LOOSER);
            }
			else
			{
                // A networked concede goes through the command facade with the local side as an
                // int, not as a local game-over dispatch.
                MonoSingleton<CommandFacade>.Instance.Concede((int)Player.CurrentPlayer.PlayerSide);
			}
		}

		protected override void GenerateReward(System.Action aCallback, EMatchResult aVictoryStatus)
		{
            mRewardCallback = aCallback;
            mVictoryStatus  = aVictoryStatus;
			// The full match result is passed here, not just a win flag as in the PVE controller.
			MonoSingleton<DataManager>.Instance.CompletePvpFight(OnRewardCompleted, aVictoryStatus);
        }

		protected override void LoadingComplete()
		{
			if (IsPlayingVersusIA)
			{
				// Only the AI path sets up the battleground here. The networked path does it in
				// OnLocalPlayerReady with a neutral faction.
				MonoSingleton<Battleground>.Instance.LoadBattlegroundSetup(EPlayer.Player_01, MonoSingleton<ParameterManager>.Instance.GetPvpTrainerSpawnDistance(), (EFaction)mAiPlayer.TrainerInfo.faction, true);
                MonoSingleton<Battleground>.Instance.ActivateTouch(false);
			}

			MonoSingleton<SceneManager>.Instance.HideScreen(EScreen.POPUP_Matchmaking);
            MonoSingleton<SceneManager>.Instance.HideScreen(EScreen.SCREEN_Pvp);
        }

		protected override IEnumerator WaitForPlayer()
		{
            // Subscribed before matchmaking starts so the local ready event cannot be missed.
            // Close unsubscribes.
            PunNetworkPlayer.LocalPlayerReady   += OnLocalPlayerReady;
			mMatchMakingCompleted				 = false;
			// Records when matchmaking began in the inherited delay field.
			mMatchMakingDelay					 = Time.time;

			MonoSingleton<DataManager>.Instance.EnterMatchmaking(OnMatchmakerResult, mSelectedDeck);

            // Yields one frame after entering matchmaking and before sending the request
            // analytics.
            yield return null;

            SendBattleRequestAnalytics(EGameMode.PVP);

            while (!mMatchMakingCompleted)
			{
				yield return null;
			}
			
			if (!IsPlayingVersusIA)
			{
                // Waits until the local network player exists before checking readiness.
                while (PunNetworkPlayer.Current == null)
                {
                    yield return null;
                }

				mOppponentDeckLoaded			 = false;

                // The timestamp is divided by 1000 with truncation. Starting at 1000, the loop
                // keeps going while the difference is at most 10, so it stops by 1011 at the
                // latest.
                long tInitialTime                = TimeUtils.CurrentTimeStamp / 1000;
                long tCurrentTime                = tInitialTime;
                int tTimerLimit                  = 10;
                while (!CheckPlayerReady() && (tCurrentTime - tInitialTime) <= tTimerLimit)
                {
                    tCurrentTime                = TimeUtils.CurrentTimeStamp / 1000;
                    yield return null;
                }
				
				// Time failed: load the opponent deck given by the matchmaking
				if ((tCurrentTime - tInitialTime) > tTimerLimit)
                {
					// After a timeout the opponent deck id comes from matchmaking instead of from
					// the opponent's network data.
					MonoSingleton<DataManager>.Instance.LoadOpponentDeckByDatabaseId(mMatchInfo.mOpponentDeckId, OnOpponentDeckLoaded);
				}
				else if (PunNetworkPlayer.Opponent != null && !mOppponentDeckLoaded && !string.IsNullOrEmpty(PunNetworkPlayer.Opponent.DeckDataID))
				{
                    // Otherwise the deck id the opponent announced over the network is used, but
                    // only if it is non-empty and not yet loaded.
                    MonoSingleton<DataManager>.Instance.LoadOpponentDeckByDatabaseId(PunNetworkPlayer.Opponent.DeckDataID, OnOpponentDeckLoaded);
                }
				
				while (!mOppponentDeckLoaded)
				{
					yield return null;
				}
			}
		}
		
		protected override IEnumerator WaitForPlayerReady(System.Action aCallback)
		{
            int tPlayerLevel = (int)MonoSingleton<DataManager>.Instance.GetPlayerLevel().dLevel.level;

            if (IsPlayingVersusIA)
			{
                MonoSingleton<CommandFacade>.Instance.SpawnTrainer(Player.CurrentPlayer.Deck.DeckData.TrainerId, Player.CurrentSide, tPlayerLevel, 5);
                MonoSingleton<CommandFacade>.Instance.SpawnTrainer(mAiPlayer.TrainerInfo, mAiPlayer.Side, mAiPlayer.TrainerLevel, 5);
                
				while (!mCardReplaced)
				{
					yield return null;
				}
				
				mAiPlayer.Begin();
			}
			else
			{
				// The local trainer is spawned only once the Photon room has been joined.
				while (!m_PunManager.IsInARoom())
				{
					yield return null;
				}

                MonoSingleton<CommandFacade>.Instance.SpawnTrainer(Player.CurrentPlayer.Deck.DeckData.TrainerId, Player.CurrentSide, tPlayerLevel, 5);

                while (!mCardReplaced)
				{
					yield return null;
				}

				// Get time
                long tInitialTime = TimeUtils.CurrentTimeStamp / 1000;
                long tCurrentTime = tInitialTime;
                // Hand-selection limit from the parameter manager, compared in the same divided
                // timestamp units as above.
                int tTimerLimit = MonoSingleton<ParameterManager>.Instance.GetPvpHandSelectionTimer();

				// Check if both players has confirmed
				bool tBothPlayerConfirmed	= CheckPlayerConfirm();
				while (!tBothPlayerConfirmed && (tCurrentTime - tInitialTime) <= tTimerLimit)
				{
					tBothPlayerConfirmed = CheckPlayerConfirm();
					tCurrentTime		 = TimeUtils.CurrentTimeStamp / 1000;
					yield return null;
				}
				
				// Validate player to send BEGIN CONFIRMATION
				PunNetworkPlayer.Current.ReadyToBeginMatch();

				// If both player has confirmed
				// Wait for both players to be READY TO BEGIN
				// Else
				// Spawn the opponent trainer

				if (tBothPlayerConfirmed)
				{
					tInitialTime	= TimeUtils.CurrentTimeStamp / 1000;
					tCurrentTime	= tInitialTime;
					
					// Second wait with a fresh start time and the same limit. It ends early once
					// every network player is ready to begin.
					while (!CheckPlayerReadyToBegin() && (tCurrentTime - tInitialTime) <= tTimerLimit)
					{
						tCurrentTime = TimeUtils.CurrentTimeStamp / 1000;
						yield return null;
					}
				}

				if (!tBothPlayerConfirmed)
				{
                    // If the opponent's trainer never appeared in time, this client spawns it from
                    // mOpponentData, which was filled by matchmaking or OnOpponentDeckLoaded.
                    MonoSingleton<CommandFacade>.Instance.SpawnTrainer(mOpponentData.mTrainerTemplate, Player.OpponentSide, mOpponentData.mLevel, 5);
				}
			}
			
			if (aCallback != null)
			{
				aCallback();
			}
		}

		#region CHECK PLAYER RDY

		// Check if both trainers are on the battleground //
		private bool CheckPlayerConfirm()
		{
			if (MonoSingleton<Battleground>.Instance != null)
			{
				List<Actor> rPlayerTrainerList			= MonoSingleton<Battleground>.Instance.GetActors(ETagFilter.ANY, Tags.Trainer);
				// Any trainer-tagged actor counts, so two or more means both sides are present.
				return rPlayerTrainerList.Count >= 2;
			}
			else
			{
				return false;
			}
		}

		// Wait both player to be ready //
		private bool CheckPlayerReady()
		{
			// Every listed player must be ready. With two players and one not ready the result is
			// false, and fewer than two entries is always false.
			if (PunNetworkPlayer.mPlayers.Count >= 2)
			{
				for (int i = 0; i < PunNetworkPlayer.mPlayers.Count; ++i)
				{
					if (!PunNetworkPlayer.mPlayers[i].IsReadyToPlay)
					{
						return false;
					}
				}
				
				return true;
			}
			else
			{
				return false;
			}
		}

		// Wait both player to be ready to begin //
		private bool CheckPlayerReadyToBegin()
		{
			// Same rule as CheckPlayerReady, applied to the begin flag.
			if (PunNetworkPlayer.mPlayers.Count >= 2)
			{
				for (int i = 0; i < PunNetworkPlayer.mPlayers.Count; ++i)
				{
					if (!PunNetworkPlayer.mPlayers[i].IsReadyToBegin)
					{
						return false;
					}
				}
				
				return true;
			}
			else
			{
				return false;
			}
		}

		#endregion
		
		private void OnLocalPlayerReady(Player aPlayer, PunNetworkPlayer aNetPlayer)
		{
            if (!mPlayerInitialized)
			{
                mPlayerInitialized					 = true;
				// Announces the selected deck's database id. The opponent's WaitForPlayer can then
				// load it.
				aNetPlayer.ReadyToPlay(mSelectedDeck.databaseId.ValueOf());

				// The master client plays the first side
				mPlayerSide							= PhotonNetwork.isMasterClient ? EPlayer.Player_01 : EPlayer.Player_02;

				// The battleground is set up for the local side before the player is initialized
				// with that side below.
				MonoSingleton<Battleground>.Instance.LoadBattlegroundSetup(mPlayerSide, MonoSingleton<ParameterManager>.Instance.GetPvpTrainerSpawnDistance(), EFaction.Neutral, true);
                MonoSingleton<Battleground>.Instance.ActivateTouch(false);
				
				SendBattleStartAnalytics(EGameMode.PVP, mMatchInfo.mUniqueMatchId);

				aPlayer.Initialize(mSelectedDeck, mPlayerSide);
			}
		}

		private void OnMatchmakerResult(MatchmakingModule.MatchInfo aMatchInfo)
		{
			mMatchInfo                          = aMatchInfo;
			// Rank and name come from matchmaking first. OnOpponentDeckLoaded may later overwrite
			// them.
			mOpponentData.mPvpRank				= mMatchInfo.mOpponentRank;
			mOpponentData.mName					= mMatchInfo.mOpponentName;

            // Dispatched in both branches, so the opponent display updates even for the AI
            // fallback.
            MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnOpponentFound, mMatchInfo.mOpponentTrainerImage, mMatchInfo.mOpponentName);

            if (mMatchInfo.mOpponentFound)
            {
                IsPlayingVersusIA               = false;
                m_PunManager.Connect(mMatchInfo.mRoomName);
            }
            else
            {
                // Start player instance
                var rPlayerPrefab               = Resources.Load(PrefabMap.GetValue(EPrefab.Player)) as GameObject;
                mPlayerObjectVersusAI           = GameObject.Instantiate(rPlayerPrefab);
                var rPlayer                     = mPlayerObjectVersusAI.GetComponent<Player>();
                rPlayer.Initialize(mSelectedDeck, EPlayer.Player_01);
                Player.CurrentPlayer            = rPlayer;

                // Start AI instance
                var rSelrofen                      = Resources.Load(PrefabMap.GetValue(EPrefab.Selrofen)) as GameObject;
                mSelrofenObject                    = GameObject.Instantiate(rSelrofen);
				mAiPlayer                       = mSelrofenObject.GetComponent<SelrofenPlayer>();
                IADeck rDeck                    = TemplateManager.Instance.GetTemplate<IADeck>(mMatchInfo.mCombatId);
                mAiPlayer.InitDeck(rDeck);
                mAiPlayer.Side                  = EPlayer.Player_02;
                
                // A null or empty behaviour id selects the default AI template.
                mAiPlayer.InitializeGame(string.IsNullOrEmpty(mMatchInfo.mAiBehaviorId) ? MonoSingleton<DataManager>.Instance.GetAiTemplate() : MonoSingleton<DataManager>.Instance.GetAiTemplate(mMatchInfo.mAiBehaviorId));
                
                IsPlayingVersusIA               = true;

                // Opponent data
                mOpponentData.mLevel            = rDeck.trainerLevel;
                mOpponentData.mTrainerTemplate  = TemplateManager.Instance.GetTemplate<TTrainer>(rDeck.trainerId);

                SendBattleStartAnalytics(EGameMode.PVP, mMatchInfo.mUniqueMatchId);
            }
			
			// Set last, so WaitForPlayer resumes with IsPlayingVersusIA already decided.
			mMatchMakingCompleted				= true;
		}

        protected override void SendBattleEndAnalytics(bool aWin)
        {
            DeltaDNAManager.BattleInfo battleInfo = new DeltaDNAManager.BattleInfo();

			battleInfo.GameMode					= EGameMode.PVP;
			battleInfo.BattleId                 = mMatchInfo.mUniqueMatchId;
			// Networked matches report "-1" since there is no AI deck.
			battleInfo.AiDeckName				= !IsPlayingVersusIA ? "-1" : MonoSingleton<DataManager>.Instance.GetDeckTemplate(mAiPlayer.DeckId).Name;
			battleInfo.Win						= !aWin ? 0 : 1;
			battleInfo.Lost						= aWin ? 0 : 1;
			battleInfo.HasConceded				= !mHasConceded ? 0 : 1;
			battleInfo.BattleDuration			= (int)(Time.time - mBattleTime);
			battleInfo.AiDifficulty				= "-1";
			battleInfo.HasNoMoreCard			= Player.CurrentPlayer.GetCurrentDeckCount() != 0 ? 0 : 1;
			// Rating gained or lost, cast to int: 1200 before and 1215 after gives 15, and a loss
			// gives a negative value.
			battleInfo.MatchVictoryPoint		= (int)(mGameReward.ratingAfter - mGameReward.ratingBefore);
			
			MonoSingleton<DeltaDNAManager>.Instance.SendBattleEnd(battleInfo);
        }

        protected override void OnStartPlaying()
        {
            base.OnStartPlaying();
            // The match's end returns to the PVP scene.
            mDestinationScene = EScene.GamePVP;
        }

        private void OnMatchmakingCancelled()
        {
            MonoSingleton<SceneManager>.Instance.HideScreen(EScreen.POPUP_Matchmaking);

            // Cancelling closes the controller and returns the player to the PVP scene.
            mDestinationScene = EScene.GamePVP;
            // Cancelling closes the controller. The destination set above sends the player back to
            // the PVP scene.
            ChangeState(EGameState.Closing);
        }

        protected override void InternalDeckSelected(EGameState aNextState)
        {
            mNextState          = aNextState;

            // Deck selection first shows the matchmaking popup. Its callback applies the stored
            // next state.
            MonoSingleton<SceneManager>.Instance.ShowScreenWithInfo(EScreen.POPUP_Matchmaking, mSelectedDeck, false, OnMatchMakerPopup);
        }

        private void OnMatchMakerPopup()
        {
            ChangeState(mNextState);
        }
		
		private void OnOpponentDeckLoaded(OpponentData aOpponentDeck)
		{
			// The deck entity is rebuilt from the received data so its owner id and card pool can
			// be read from CDeck.
			IEntity rOpponentEntity              = PrefabManager.Instance.Reconstruct(aOpponentDeck.deck);
			CDeck rOpponentDeck                  = rOpponentEntity.gameObject().GetComponent<CDeck>();
			mOpponentId							 = rOpponentDeck.GetOwnerId();
			mOppponentDeckLoaded				 = true;

			Deck.CreatePoolFromDeck(rOpponentDeck);
			
			mOpponentData.mPvpRank				 = aOpponentDeck.rank;
			mOpponentData.mName					 = aOpponentDeck.playerName;
            mOpponentData.mLevel                 = aOpponentDeck.level;
            // The trainer template is read from a separately reconstructed trainer entity.
            mOpponentData.mTrainerTemplate       = PrefabManager.Instance.Reconstruct(aOpponentDeck.trainer).GetComponentByType<CTrainer>().TTrainer;
        }

        private void OnRewardCallback()
        {
            if (mRewardCallback != null)
            {
                mRewardCallback();
            }
        }

        protected override void OnRewardCompleted(GameReward aReward)
        {
            // Base
            base.OnRewardCompleted(aReward);

            // Send rank changed
            if (aReward.rankAfter != aReward.rankBefore)
            {
                // Sends true when the rank value went up and false when it went down. An unchanged
                // rank sends nothing.
                MonoSingleton<DeltaDNAManager>.Instance.SendRankChange(aReward.rankAfter > aReward.rankBefore);
            }

            PopupPvpReward.SPopupConfig tRewardPopupConfig  = new PopupPvpReward.SPopupConfig();
            tRewardPopupConfig.mCallbackResultClosed        = OnRewardCallback;
			tRewardPopupConfig.mReward						= aReward;

            if(mVictoryStatus == EMatchResult.WINNER)
            {
                tRewardPopupConfig.mIsWin                   = true;
                MonoSingleton<SceneManager>.Instance.ShowScreenWithInfo(EScreen.POPUP_PvpVictory, tRewardPopupConfig);
            }
            else if (mVictoryStatus == EMatchResult.DISCONNECTED)
            {
                // Show no popup since the player has been disconnected and no reward has been set
                OnRewardCallback();
            }
			else
			{
                tRewardPopupConfig.mIsWin                   = false;
                MonoSingleton<SceneManager>.Instance.ShowScreenWithInfo(EScreen.POPUP_PvpDefeat, tRewardPopupConfig);
            }
        }
    }
}
