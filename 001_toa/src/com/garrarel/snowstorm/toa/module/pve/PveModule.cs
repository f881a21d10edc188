/*
 * Sends the two PvE combat requests to the server and hands the answers back to the caller.
 * StartPveCombat and CompletePveCombat each store the caller's callback in a field. When connected
 * they send an online-only RPC; otherwise they queue an action that calls the same method again
 * later. The handlers tied to each request name run the stored callback once and then clear it. A
 * second call made before the answer arrives replaces the first callback.
 */
namespace com.garrarel.snowstorm.toa.module.pve {
	using System;
	using FrimaEngine;
	using com.garrarel.snowstorm.rpc;
	using allalor.common.patterns;
	using com.garrarel.snowstorm.core.module;
	using com.garrarel.snowstorm.rpc.request;
	using com.garrarel.snowstorm.rpc.attributes;
	using com.garrarel.snowstorm.template;
	using com.garrarel.entitysystem.prefab;
	using com.garrarel.snowstorm.toa.module.pve.messaging;
	using com.garrarel.snowstorm.toa.module.pve.component.data;
	using com.garrarel.snowstorm.toa.module.pve.exception;
	using com.garrarel.snowstorm.toa.module.pvp.messaging;

	public class PveModule : BaseModule {

		private Action<GameReward> mRewardCallback;
		private Action<PveCombat, CombatInfo> mStartCallback;

		public void CompletePveCombat(Action<GameReward> aCallback, bool aVictoryResult) {
			mRewardCallback = aCallback;
			if (MonoSingleton<ConnectionManager>.Instance.IsConnected) {
				RPC(RequestInfo.OnlineOnly(
						"CompletePveCombat",
							aVictoryResult));
			}
			else {
				MonoSingleton<ConnectionManager>.Instance.AddActionToReconnectionQueue(
					new global::toa.CompletePveCombatAction(
						CompletePveCombat,
						aCallback,
						aVictoryResult));
			}
		}

		public void StartPveCombat(Action<PveCombat, CombatInfo> aCallback, string aCombatPoolId) {
			mStartCallback = aCallback;
			if (MonoSingleton<ConnectionManager>.Instance.IsConnected) {
				RPC(RequestInfo.OnlineOnly(
						"PreparePveCombat",
							aCombatPoolId));
			}
			else {
				MonoSingleton<ConnectionManager>.Instance.AddActionToReconnectionQueue(
					new global::toa.StartPveCombatAction(
						StartPveCombat,
						aCallback,
						aCombatPoolId));
			}
		}

		[Response("CompletePveCombat")]
		private void OnCompletePveCombat(GameReward aReward) {
			// Created cards and other updated entities are rebuilt before the callback runs, so
			// the callback sees the updated entities; a null or empty list is skipped.
			if (aReward.cardListCreated != null &&
			    aReward.cardListCreated.Count > 0) {
				Singleton<PrefabManager>.Instance.Reconstruct(aReward.cardListCreated);
			}

			if (aReward.otherEntitiesUpdated != null && aReward.otherEntitiesUpdated.Count > 0) {
				Singleton<PrefabManager>.Instance.Reconstruct(aReward.otherEntitiesUpdated);
			}

			if (mRewardCallback != null) {
				mRewardCallback(aReward);
				mRewardCallback = null;
			}
		}

		[Response("PreparePveCombat")]
		private void OnStartPveCombat(CombatInfo aCombatInfo) {

			if (mStartCallback != null) {
				// The response carries only a combat id, so the full PveCombat is fetched from
				// TemplateManager by that id and passed along with the raw info.
				mStartCallback(
					Singleton<TemplateManager>.Instance.GetTemplate<PveCombat>(
						aCombatInfo.mCombatId),
					aCombatInfo);
				mStartCallback = null;
			}
		}

		#region Exception

		[ExceptionHandler("PreparePveCombat")]
		protected void OnNotEnoughEnergyException(NotEnoughEnergyException aException) {
		}

		#endregion

	}

}
