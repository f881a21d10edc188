/*
 * Loads the player's currency entities from the server and sends currency purchases. When
 * ConnectionManager reports no connection, either request is deferred to its reconnection queue.
 * Load clears mIsLoaded and calls LoadCurrencyList. The flag becomes true only after the
 * LoadCurrencyList reply is reconstructed, so IsLoaded stays false while the request is queued or
 * in flight.
 */
using com.garrarel.entitysystem.entity.messaging;
using com.garrarel.snowstorm.core.module;
using com.garrarel.snowstorm.rpc.attributes;
using com.garrarel.snowstorm.rpc.request;
using FrimaEngine;
using allalor.common.patterns;
using com.garrarel.entitysystem.prefab;
using System.Collections.Generic;

namespace com.garrarel.snowstorm.toa.module.currency
{
	public class CurrencyModule : BaseModule, global::toa.IModuleLoad
	{
		private bool mIsLoaded;

		public CurrencyModule()
		{
		}

		public bool IsLoaded()
		{
			return mIsLoaded;
		}

		public void Load()
		{
			mIsLoaded = false;
			LoadCurrencyList();
		}

		public void LoadCurrencyList()
		{
			if(MonoSingleton<ConnectionManager>.Instance.IsConnected)
			{
				RPC(RequestInfo.OnlineOnly("LoadCurrencyList"));
			}
			else
			{
				// Queues a delegate to this same method, so after reconnection the connection
				// check runs again and may queue the request once more.
				MonoSingleton<ConnectionManager>.Instance.AddActionToReconnectionQueue(new global::toa.NoParamAction(LoadCurrencyList));
			}
		}

		[Response("LoadCurrencyList")]
		private void OnLoadCurrencyList(List<TransportEntity> aCurrencyList)
		{
			Singleton<PrefabManager>.Instance.Reconstruct(aCurrencyList);
			mIsLoaded = true;
		}

		/// <summary>
		/// The four ints are sent unchanged in this order. When offline, BuyCurrencyAction keeps
		/// them in the same order for the replay.
		/// </summary>
		public void BuyCurrency(int aCurrencyUsed, int aCurrencyAdded, int aQuantityUsed, int aQuantityAdded)
		{
			if(MonoSingleton<ConnectionManager>.Instance.IsConnected)
			{
				RPC(RequestInfo.OnlineOnly("BuyCurrency", aCurrencyUsed, aCurrencyAdded, aQuantityUsed, aQuantityAdded));
			}
			else
			{
				MonoSingleton<ConnectionManager>.Instance.AddActionToReconnectionQueue(new global::toa.BuyCurrencyAction(BuyCurrency, aCurrencyUsed, aCurrencyAdded, aQuantityUsed, aQuantityAdded));
			}
		}

		/// <summary>
		/// Empty handler: this reply changes no local state, so no currency entity is rebuilt here.
		/// </summary>
		[Response("BuyCurrency")]
		private void OnBuyCurrency()
		{
		}

	}
}
