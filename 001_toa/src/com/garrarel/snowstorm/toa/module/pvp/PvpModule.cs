/*
 * Client side of the PvP RPC calls: disconnection and reconnection notices, finishing a fight,
 * loading stats and checking for an unfinished game. Every request follows one pattern. When
 * ConnectionManager reports a connection, it sends an online-only RPC; otherwise it queues an
 * action that reruns the same method. Load clears the loaded flag, then sends LoadPvpStats and
 * CheckExistingGame. Response handlers rebuild the returned entities through PrefabManager. The
 * fight response also hands the reward to the stored callback once.
 */
using System;

namespace com.garrarel.snowstorm.toa.module.pvp {
	using FrimaEngine;
	using allalor.common.patterns;
	using com.garrarel.snowstorm.core.module;
	using com.garrarel.snowstorm.rpc.attributes;
	using com.garrarel.snowstorm.rpc.request;
	using com.garrarel.entitysystem.prefab;
	using com.garrarel.entitysystem.entity.messaging;
	using com.garrarel.snowstorm.toa.module.pvp.messaging;

	/// <summary>
	/// Pvp module.
	/// </summary>
	public class PvpModule : BaseModule, global::toa.IModuleLoad {

		#region Fields

		/// <summary>
		/// False from Load until OnLoadPvpStats has rebuilt the stats entity; IsLoaded returns it.
		/// </summary>
		private bool mIsLoaded;
		private Action<GameReward> mRewardCallback;

		#endregion

		#region Public

		public void Disconnection() {
			if (MonoSingleton<ConnectionManager>.Instance.IsConnected) {
				RPC(RequestInfo.OnlineOnly("Disconnection"));
			}
			else {
				MonoSingleton<ConnectionManager>.Instance.AddActionToReconnectionQueue(
					new global::toa.NoParamAction(
						Disconnection));
			}
		}

		public void Reconnection() {
			if (MonoSingleton<ConnectionManager>.Instance.IsConnected) {
				RPC(RequestInfo.OnlineOnly("Reconnection"));
			}
			else {
				MonoSingleton<ConnectionManager>.Instance.AddActionToReconnectionQueue(
					new global::toa.NoParamAction(
						Reconnection));
			}
		}

		public void CompletePvpFight(Action<GameReward> aCallback, EMatchResult aVictoryResult) {
			// Only the latest callback is kept, so a second call before the response replaces the
			// first.
			mRewardCallback = aCallback;
			if (MonoSingleton<ConnectionManager>.Instance.IsConnected) {
				// The match result goes over the wire as its integer enum value.
				RPC(RequestInfo.OnlineOnly(
						"CompletePvpFight",
							(int)aVictoryResult));
			}
			else {
				MonoSingleton<ConnectionManager>.Instance.AddActionToReconnectionQueue(new global::toa.CompletePvpFightAction(
					CompletePvpFight,
					aCallback,
					aVictoryResult));
			}
		}

		public bool IsLoaded() {
			return mIsLoaded;
		}

		public void CheckExistingGame() {
			if (MonoSingleton<ConnectionManager>.Instance.IsConnected) {
				RPC(RequestInfo.OnlineOnly("CheckExistingGame"));
			}
			else {
				MonoSingleton<ConnectionManager>.Instance.AddActionToReconnectionQueue(new global::toa.NoParamAction(CheckExistingGame));
			}
		}

		[Response("CheckExistingGame")]
		void OnCheckExistingGame(GameReward aReward) {
			if (aReward.cardListCreated != null &&
			    aReward.cardListCreated.Count > 0) {
				Singleton<PrefabManager>.Instance.Reconstruct(aReward.cardListCreated);
			}

			if (aReward.otherEntitiesUpdated != null && aReward.otherEntitiesUpdated.Count > 0) {
				Singleton<PrefabManager>.Instance.Reconstruct(aReward.otherEntitiesUpdated);
			}
		}

		public void Load() {
			// Reset first so IsLoaded stays false until this load's LoadPvpStats answer arrives,
			// even if an earlier load had finished.
			mIsLoaded = false;

			LoadPvpStats();
			CheckExistingGame();
		}

		#endregion

		#region Private

		private void LoadPvpStats() {
			if (MonoSingleton<ConnectionManager>.Instance.IsConnected) {
				RPC(RequestInfo.OnlineOnly("LoadPvpStats"));
			}
			else {
				MonoSingleton<ConnectionManager>.Instance.AddActionToReconnectionQueue(new global::toa.NoParamAction(
					LoadPvpStats));
			}
		}

		#endregion

		#region Response

		[Response("CompletePvpFight")]
		private void OnCompletePvpFight(GameReward aReward) {
			if (aReward.cardListCreated != null &&
			    aReward.cardListCreated.Count > 0) {
				Singleton<PrefabManager>.Instance.Reconstruct(aReward.cardListCreated);
			}

			if (aReward.otherEntitiesUpdated != null && aReward.otherEntitiesUpdated.Count > 0) {
				Singleton<PrefabManager>.Instance.Reconstruct(aReward.otherEntitiesUpdated);
			}

			// A positive daily-quest hard-currency amount sets a DataManager flag saying the last
			// match earned the daily reward.
			if (aReward.hardCurrencyWonFromDailyQuest > 0) {
				MonoSingleton<DataManager>.Instance.PlayerHasWonDailyRewardLastMatch = true;
				}

			if (mRewardCallback != null) {
				mRewardCallback(aReward);
				// Cleared after one use, so a later response with no pending call runs no
				// callback.
				mRewardCallback = null;
			}
		}

		[Response("Disconnection")]
		private void OnDisconnection() {}

		[Response("Reconnection")]
		private void OnReconnection() {}

		[Response("LoadPvpStats")]
		private void OnLoadPvpStats(TransportEntity aPvpStats) {
			Singleton<PrefabManager>.Instance.Reconstruct(aPvpStats);
			mIsLoaded = true;
		}

		#endregion

	}

}
