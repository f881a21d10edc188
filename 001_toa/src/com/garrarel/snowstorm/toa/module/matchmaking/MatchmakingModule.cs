/*
 * Handles the client side of matchmaking: starting a search, leaving it and checking for a match
 * the client may have missed. StartMatchmaking stores the caller's result callback first. Any of
 * three inbound paths, the OpponentFound or NoOpponentFound notifications or the
 * CheckCurrentPvpGame response, then builds a MatchInfo, calls that callback once and clears it.
 * Against the AI the opponent rank is the player's own rank and the trainer image comes from the
 * AI deck's trainer template; against a person both come from the server. Every request falls back
 * to the reconnection queue when disconnected.
 */
using com.garrarel.entitysystem.entity;
using com.garrarel.snowstorm.core.module;
using com.garrarel.snowstorm.rpc.attributes;
using com.garrarel.snowstorm.rpc.request;
using com.garrarel.snowstorm.template;
using com.garrarel.snowstorm.toa.module.deck.component.data;
using com.garrarel.snowstorm.toa.module.matchmaking.messaging;
using com.garrarel.snowstorm.toa.module.pvp.component.data;
using com.garrarel.snowstorm.toa.module.trainer.component.data;
using allalor.common.patterns;
using FrimaEngine;
using System;
using System.Runtime.CompilerServices;
using toa;

namespace com.garrarel.snowstorm.toa.module.matchmaking
{
	public class MatchmakingModule : BaseModule
	{
		/// <summary>
		/// Pending match callback. Null means no search is waiting, which makes CheckMissedPvpGame
		/// and all three result paths do nothing.
		/// </summary>
		private Action<MatchmakingModule.MatchInfo> OnMatchResult;

		/// <summary>
		/// Pending leave callback, set only when the leave request is actually sent.
		/// </summary>
		private Action<bool> mCancelCallback;

		public MatchmakingModule()
		{
		}

		public void CheckMissedPvpGame()
		{
			// With no pending search there is no caller to hand a missed match to, so nothing is
			// sent or queued.
			if (this.OnMatchResult != null)
			{
				if (MonoSingleton<ConnectionManager>.Instance.IsConnected)
				{
					base.RPC(RequestInfo.OnlineOnly("CheckCurrentPvpGame", new object[0]));
				}
				else
				{
					MonoSingleton<ConnectionManager>.Instance.AddActionToReconnectionQueue(new NoParamAction(new Action(this.CheckMissedPvpGame)));
				}
			}
		}

		public void LeaveMatchmaking(Action<bool> aCallback)
		{
			if (MonoSingleton<ConnectionManager>.Instance.IsConnected)
			{
				this.mCancelCallback = aCallback;
				base.RPC(RequestInfo.OnlineOnly("LeaveMatchmaking", new object[0]));
			}
			else
			{
				MonoSingleton<ConnectionManager>.Instance.AddActionToReconnectionQueue(new CancelMatchMakingAction(new Action<Action<bool>>(this.LeaveMatchmaking), aCallback));
			}
		}

		[ResponseAttribute("CheckCurrentPvpGame")]
		public void OnCheckCurrentPvpGame(PvpMatchAndOpponent aResult)
		{
			// A found match with no pending callback is dropped, as is any result with matchFound
			// false.
			if (aResult.matchFound && this.OnMatchResult != null)
			{
				MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_OpponentFound.ToString(), 1f, 0f, 0f);
				MatchmakingModule.MatchInfo lMatchInfo = default(MatchmakingModule.MatchInfo);
				lMatchInfo.mRoomName = aResult.roomName;
				// True only for a human opponent; an AI match sets it false even though a match
				// exists.
				lMatchInfo.mOpponentFound = !aResult.isVersusAi;
				lMatchInfo.mUniqueMatchId = aResult.matchId;
				lMatchInfo.mOpponentName = aResult.opponentName;
				if (aResult.isVersusAi)
				{
					// For AI matches the opponent deck id doubles as the combat id, and
					// mOpponentDeckId stays null.
					lMatchInfo.mCombatId = aResult.opponentDeckId;
					lMatchInfo.mAiBehaviorId = aResult.opponentBehavior;
					DPvpStats dPvpStats = MonoSingleton<DataManager>.Instance.GetPVPStats();
					// AI opponents are shown at the player's own rank.
					lMatchInfo.mOpponentRank = dPvpStats.rank;
					IADeck lAiDeck = Singleton<TemplateManager>.Instance.GetTemplate<IADeck>(aResult.opponentDeckId);
					// Both templates must exist; a missing deck or trainer template leaves
					// lAiDeck or lTrainerTemplate null.
					TTrainer lTrainerTemplate = Singleton<TemplateManager>.Instance.GetTemplate<TTrainer>(lAiDeck.trainerId);
					lMatchInfo.mOpponentTrainerImage = lTrainerTemplate.matchImg;
				}
				else
				{
					// Human matches leave mAiBehaviorId null and get their rank and image from the
					// server result.
					lMatchInfo.mCombatId = string.Empty;
					lMatchInfo.mOpponentRank = aResult.opponentRank;
					lMatchInfo.mOpponentTrainerImage = aResult.opponentTrainerImage;
					lMatchInfo.mOpponentDeckId = aResult.opponentDeckId;
				}
				this.OnMatchResult(lMatchInfo);
				// Cleared after the call so a later notification for the same search is ignored.
				this.OnMatchResult = null;
			}
		}

		[ResponseAttribute("LeaveMatchmaking")]
		public void OnLeaveMatchmaking(bool aResult)
		{
			if (this.mCancelCallback != null)
			{
				this.mCancelCallback(aResult);
				this.mCancelCallback = null;
			}
		}

		public void StartMatchmaking(Action<MatchmakingModule.MatchInfo> aCallback, EntityId aDeckId)
		{
			// Set before the connection check so a missed-game check can already run while the
			// start request is still queued; the replayed call sets the same callback again.
			this.OnMatchResult = aCallback;
			if (MonoSingleton<ConnectionManager>.Instance.IsConnected)
			{
				base.RPC(RequestInfo.OnlineOnly("StartMatchmaking", new object[]
				{
					aDeckId
				}));
			}
			else
			{
				MonoSingleton<ConnectionManager>.Instance.AddActionToReconnectionQueue(new StartMachmakingAction(new Action<Action<MatchmakingModule.MatchInfo>, EntityId>(this.StartMatchmaking), aCallback, aDeckId));
			}
		}

		[NotificationAttribute("NoOpponentFound")]
		private void OnNoOpponentFound(string aMatchId, string aCombatId, string aName, string aBehavior)
		{
			// The sound plays even when no callback is pending, unlike the CheckCurrentPvpGame
			// path.
			MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_OpponentFound.ToString(), 1f, 0f, 0f);
			if (this.OnMatchResult != null)
			{
				MatchmakingModule.MatchInfo lMatchInfo = default(MatchmakingModule.MatchInfo);
				// AI match: there is no room, the combat id names the AI deck looked up below, and
				// mOpponentDeckId stays null.
				lMatchInfo.mRoomName = string.Empty;
				lMatchInfo.mOpponentFound = false;
				lMatchInfo.mCombatId = aCombatId;
				lMatchInfo.mUniqueMatchId = aMatchId;
				lMatchInfo.mOpponentName = aName;
				lMatchInfo.mAiBehaviorId = aBehavior;
				DPvpStats dPvpStats = MonoSingleton<DataManager>.Instance.GetPVPStats();
				lMatchInfo.mOpponentRank = dPvpStats.rank;
				// Same requirement as in the check response: both the deck and its trainer
				// template must resolve.
				IADeck lAiDeck = Singleton<TemplateManager>.Instance.GetTemplate<IADeck>(aCombatId);
				TTrainer lTrainerTemplate = Singleton<TemplateManager>.Instance.GetTemplate<TTrainer>(lAiDeck.trainerId);
				lMatchInfo.mOpponentTrainerImage = lTrainerTemplate.matchImg;
				this.OnMatchResult(lMatchInfo);
				this.OnMatchResult = null;
			}
		}

		[NotificationAttribute("OpponentFound")]
		private void OnOpponentFound(string aMatchId, string aRoomName, string aOpponentName, int aOpponentRank, string aOpponentTrainerImage, string aOpponentDeckId)
		{
			MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_OpponentFound.ToString(), 1f, 0f, 0f);
			if (this.OnMatchResult != null)
			{
				MatchmakingModule.MatchInfo lMatchInfo = default(MatchmakingModule.MatchInfo);
				lMatchInfo.mRoomName = aRoomName;
				lMatchInfo.mOpponentFound = true;
				// Human match: there is no combat id and no AI behavior; the rank, trainer image
				// and deck id come from the notification.
				lMatchInfo.mCombatId = string.Empty;
				lMatchInfo.mUniqueMatchId = aMatchId;
				lMatchInfo.mOpponentName = aOpponentName;
				lMatchInfo.mOpponentRank = aOpponentRank;
				lMatchInfo.mOpponentTrainerImage = aOpponentTrainerImage;
				lMatchInfo.mOpponentDeckId = aOpponentDeckId;
				this.OnMatchResult(lMatchInfo);
				this.OnMatchResult = null;
			}
		}

		[ResponseAttribute("StartMatchmaking")]
		private void OnStartMatchmaking()
		{
		}

		/// <summary>
		/// Value type copied into each callback; string fields that are not set stay null.
		/// </summary>
		public struct MatchInfo
		{
			public string mUniqueMatchId;

			public bool mOpponentFound;

			public string mRoomName;

			public string mCombatId;

			public string mOpponentName;

			public int mOpponentRank;

			public string mOpponentTrainerImage;

			public string mOpponentDeckId;

			public string mAiBehaviorId;
		}
	}
}
