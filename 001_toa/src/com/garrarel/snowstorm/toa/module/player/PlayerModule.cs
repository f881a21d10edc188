/*
 * Sends the player's name, social data and client version to the server. Each update sends an
 * online-only RPC when connected and otherwise queues an action that calls the same method again
 * with the same arguments. The name and version updates share StringAction, while the social
 * update uses UpdateSocialDataAction to carry both strings. The three response handlers are empty,
 * so callers get no result back and no local state changes.
 */
using com.garrarel.entitysystem.entity.collection;
using com.garrarel.snowstorm.core.module;
using com.garrarel.snowstorm.rpc.attributes;
using com.garrarel.snowstorm.rpc.request;
using com.garrarel.snowstorm.toa.module.matchmaking;
using FrimaEngine;
using System;
using toa;

namespace com.garrarel.snowstorm.toa.module.player
{
	public class PlayerModule : BaseModule
	{
		public PlayerModule()
		{
		}

		public void UpdatePlayerName(string aPlayerName)
		{
			if (MonoSingleton<ConnectionManager>.Instance.IsConnected)
			{
				base.RPC(RequestInfo.OnlineOnly("UpdatePlayerName", new object[]
				{
					aPlayerName
				}));
			}
			else
			{
				MonoSingleton<ConnectionManager>.Instance.AddActionToReconnectionQueue(new StringAction(new Action<string>(this.UpdatePlayerName), aPlayerName));
			}
		}

		public void UpdatePlayerSocialData(string aPlayerName, string aSocialId)
		{
			if (MonoSingleton<ConnectionManager>.Instance.IsConnected)
			{
				base.RPC(RequestInfo.OnlineOnly("UpdatePlayerSocialData", new object[]
				{
					aPlayerName,
					aSocialId
				}));
			}
			else
			{
				// Both strings are captured together, so the replay sends them in one request in
				// the same order.
				MonoSingleton<ConnectionManager>.Instance.AddActionToReconnectionQueue(new UpdateSocialDataAction(new Action<string, string>(this.UpdatePlayerSocialData), aPlayerName, aSocialId));
			}
		}

		public void UpdatePlayerVersion(string aVersion)
		{
			if (MonoSingleton<ConnectionManager>.Instance.IsConnected)
			{
				base.RPC(RequestInfo.OnlineOnly("UpdatePlayerVersion", new object[]
				{
					aVersion
				}));
			}
			else
			{
				MonoSingleton<ConnectionManager>.Instance.AddActionToReconnectionQueue(new StringAction(new Action<string>(this.UpdatePlayerVersion), aVersion));
			}
		}

		[ResponseAttribute("UpdatePlayerName")]
		public void OnUpdatePlayerName()
		{
		}

		[ResponseAttribute("UpdatePlayerSocialData")]
		public void OnUpdatePlayerSocialData()
		{
		}

		[ResponseAttribute("UpdatePlayerVersion")]
		public void OnUpdatePlayerVersion()
		{
		}
	}
}
