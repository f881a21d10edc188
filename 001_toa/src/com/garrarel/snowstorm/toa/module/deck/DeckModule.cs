/*
 * Sends deck requests to the server: create, update, delete, load the list, fetch an opponent deck
 * and choose a starting faction. Each public request checks ConnectionManager.IsConnected. When
 * offline, the request wraps itself and its arguments in a toa action on the reconnection queue so
 * it reruns later. Replies reach the Response-tagged handlers, which rebuild the returned entities
 * through PrefabManager. GetOpponentDeck and SelectFaction each keep one pending callback, which
 * their reply handler invokes and then clears.
 */
using com.garrarel.snowstorm.core.module;
using com.garrarel.snowstorm.rpc.attributes;
using com.garrarel.snowstorm.rpc.request;
using FrimaEngine;
using allalor.common.patterns;
using com.garrarel.entitysystem.prefab;
using System.Collections.Generic;
using com.garrarel.entitysystem.entity;
using System;
using com.garrarel.snowstorm.toa.module;
using com.garrarel.snowstorm.toa.module.deck.messaging;
using com.garrarel.entitysystem.entity.messaging;
using UnityEngine;

namespace com.garrarel.snowstorm.toa.module.deck
{
	public class DeckModule : BaseModule, global::toa.IModuleLoad
	{
		private bool mIsLoaded;
		/// <summary>
		/// Only one pending callback is held per request type. A later call replaces the stored
		/// one, and the first matching reply runs it and clears it.
		/// </summary>
		private Action<OpponentData> mPvpCallback;
		private Action mSelectFactionCallback;

		public DeckModule()
		{
		}

		/// <summary>
		/// The deck becomes a transport entity only at send time. When queued offline, the IEntity
		/// itself is kept, so edits made before reconnection are included.
		/// </summary>
		public void CreateDeck(com.garrarel.entitysystem.entity.IEntity aDeck)
		{
			if(MonoSingleton<ConnectionManager>.Instance.IsConnected)
			{
				RPC(RequestInfo.OnlineOnly("CreateDeck", aDeck.gameObject().ToTransportEntity()));
			}
			else
			{
				// Reuses UpdateDeckAction because CreateDeck also takes a single IEntity.
				MonoSingleton<ConnectionManager>.Instance.AddActionToReconnectionQueue(new global::toa.UpdateDeckAction(CreateDeck, aDeck));
			}
		}

		public void DeleteDeck(EntityId aDeckId)
		{
			if(MonoSingleton<ConnectionManager>.Instance.IsConnected)
			{
				RPC(RequestInfo.OnlineOnly("DeleteDeck", aDeckId));
			}
			else
			{
				MonoSingleton<ConnectionManager>.Instance.AddActionToReconnectionQueue(new global::toa.EntityIdParamAction(DeleteDeck, aDeckId));
			}
		}

		public void GetOpponentDeck(string databaseId, Action<OpponentData >aCallback)
		{
			if(MonoSingleton<ConnectionManager>.Instance.IsConnected)
			{
				// The callback is stored only when the request is actually sent. When offline, the
				// queued action carries it until the rerun stores it.
				mPvpCallback = aCallback;
				RPC(RequestInfo.OnlineOnly("GetOpponentDeck", databaseId));
			}
			else
			{
				MonoSingleton<ConnectionManager>.Instance.AddActionToReconnectionQueue(new global::toa.GetOpponentDeckAction(GetOpponentDeck, databaseId, aCallback));
			}
		}

		public bool IsLoaded()
		{
			return mIsLoaded;
		}

		public void Load()
		{
			mIsLoaded = false;
			LoadDeckList();
		}

		public void LoadDeckList()
		{
			if(MonoSingleton<ConnectionManager>.Instance.IsConnected)
			{
				RPC(RequestInfo.OnlineOnly("LoadDeckList"));
			}
			else
			{
				MonoSingleton<ConnectionManager>.Instance.AddActionToReconnectionQueue(new global::toa.NoParamAction(LoadDeckList));
			}
		}

		public void SelectFaction(int aFaction, Action aCallback)
		{
			if(MonoSingleton<ConnectionManager>.Instance.IsConnected)
			{
				mSelectFactionCallback = aCallback;
				RPC(RequestInfo.OnlineOnly("SelectFaction", aFaction));
			}
			else
			{
				MonoSingleton<ConnectionManager>.Instance.AddActionToReconnectionQueue(new global::toa.SelectFactionAction(SelectFaction, aFaction, aCallback));
			}
		}

		public void UpdateDeck(com.garrarel.entitysystem.entity.IEntity aDeck)
		{
			if(MonoSingleton<ConnectionManager>.Instance.IsConnected)
			{
				RPC(RequestInfo.OnlineOnly("UpdateDeck", aDeck.gameObject().ToTransportEntity()));
			}
			else
			{
				MonoSingleton<ConnectionManager>.Instance.AddActionToReconnectionQueue(new global::toa.UpdateDeckAction(UpdateDeck, aDeck));
			}
		}

		/// <summary>
		/// The create, delete and update replies change no local state.
		/// </summary>
		[Response("CreateDeck")]
		private void OnCreateDeck()
		{
		}

		[Response("DeleteDeck")]
		private void OnDeleteDeck()
		{
		}

		[Response("GetOpponentDeck")]
		private void OnGetOpponentDeck(OpponentData aOpponentData)
		{
			Singleton<PrefabManager>.Instance.Reconstruct(aOpponentData.cardList);
			Singleton<PrefabManager>.Instance.Reconstruct(aOpponentData.trainer);
			Singleton<PrefabManager>.Instance.Reconstruct(aOpponentData.deck);

			// Reconstruction comes first, so the opponent's entities exist locally when the
			// callback runs. Clearing the callback afterwards means it fires once.
			if(mPvpCallback != null)
			{
				mPvpCallback(aOpponentData);
				mPvpCallback = null;
			}
		}

		/// <summary>
		/// mIsLoaded becomes true only here, after the list is rebuilt. Because Load resets it,
		/// IsLoaded is false during a reload.
		/// </summary>
		[Response("LoadDeckList")]
		private void OnLoadDeckList(List<TransportEntity> aDeckList)
		{
			Singleton<PrefabManager>.Instance.Reconstruct(aDeckList);
			mIsLoaded = true;
		}

		[Response("SelectFaction")]
		private void OnSelectFaction(NewPlayerDeck aDeck)
		{
			Singleton<PrefabManager>.Instance.Reconstruct(aDeck.player);
			Singleton<PrefabManager>.Instance.Reconstruct(aDeck.otherEntitiesList);

			// The player and the other entities are rebuilt before the stored callback runs.
			// Clearing it afterwards stops a repeated reply from calling it again.
			if(mSelectFactionCallback != null)
			{
				mSelectFactionCallback();
				mSelectFactionCallback = null;
			}
		}

		[Response("UpdateDeck")]
		private void OnUpdateDeck()
		{
		}

	}
}
