/*
 * Sends shop purchase requests to the server. BuyItem and BuyLoot each send an online-only RPC
 * when connected, or otherwise queue an action that calls the same method again. The BuyLoot
 * answer rebuilds the modified entity and then raises the currency-updated event. The BuyItem
 * answer does nothing on the client.
 */
using System;

namespace com.garrarel.snowstorm.toa.module.shop {
	using FrimaEngine;
	using com.garrarel.entitysystem.entity.messaging;
	using com.garrarel.entitysystem.prefab;
	using com.garrarel.snowstorm.core.module;
	using com.garrarel.snowstorm.rpc.attributes;
	using com.garrarel.snowstorm.rpc.request;
	using com.garrarel.snowstorm.toa.module.pvp.messaging;
	using allalor.common.patterns;

	/// <summary>
	/// Shop module.
	/// </summary>
	public class ShopModule : BaseModule {

		private Action<GameReward> mRewardCallback;

		public void BuyItem(string shopItemTemplateId) {
			if (MonoSingleton<ConnectionManager>.Instance.IsConnected) {
				RPC(RequestInfo.OnlineOnly("BuyItem", shopItemTemplateId));
			}
			else {
				MonoSingleton<ConnectionManager>.Instance.AddActionToReconnectionQueue(
					new global::toa.BuyItemAction(
						BuyItem,
						shopItemTemplateId));
			}
		}

		/// <summary>
		/// Arguments are sent in this order: loot template id, cost, currency type; the queued
		/// action keeps the same order.
		/// </summary>
		public void BuyLoot(string lootTemplateId, int cost, int currencyType) {
			if (MonoSingleton<ConnectionManager>.Instance.IsConnected) {
				RPC(RequestInfo.OnlineOnly("BuyLoot", lootTemplateId, cost, currencyType));
			}
			else {
				MonoSingleton<ConnectionManager>.Instance.AddActionToReconnectionQueue(
					new global::toa.BuyLootAction(
						BuyLoot,
						lootTemplateId, cost, currencyType));
			}
		}

		#region Response

		[Response("BuyItem")]
		private void OnBuyItem() {}

		[Response("BuyLoot")]
		private void OnBuyLoot(TransportEntity aEntityModified) {
			// Rebuilt before the event is dispatched, so listeners read the updated currency
			// values.
			Singleton<PrefabManager>.Instance.Reconstruct(aEntityModified);

			// OnCurrencyupdated Event needed for game local objects update
			MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnCurrencyUpdated);
		}

		#endregion

	}
}
