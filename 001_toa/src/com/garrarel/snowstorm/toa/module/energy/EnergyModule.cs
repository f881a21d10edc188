/*
 * Asks the server to load or buy energy and rebuilds the returned energy entity locally. Each
 * request goes out as an online-only RPC when the connection manager reports a connection.
 * Otherwise the same method is wrapped with its argument and put on the reconnection queue, so the
 * queued action calls it again unchanged. Load clears the loaded flag, and IsLoaded only turns
 * true once the LoadEnergy response has been reconstructed.
 */
using com.garrarel.entitysystem.entity;
using com.garrarel.entitysystem.entity.messaging;
using com.garrarel.entitysystem.prefab;
using com.garrarel.snowstorm.core.module;
using com.garrarel.snowstorm.rpc.attributes;
using com.garrarel.snowstorm.rpc.request;
using com.garrarel.snowstorm.template;
using com.garrarel.snowstorm.toa.module.energy.component.collection;
using com.garrarel.snowstorm.toa.module.player.component;
using allalor.common.patterns;
using FrimaEngine;
using System;
using toa;

namespace com.garrarel.snowstorm.toa.module.energy
{
	public class EnergyModule : BaseModule, IModuleLoad
	{
		/// <summary>
		/// False from Load until OnLoadEnergy runs; buying energy never changes it.
		/// </summary>
		private bool mIsLoaded;

		public EnergyModule()
		{
		}

		public void BuyEnergy(int quantity)
		{
			if (MonoSingleton<ConnectionManager>.Instance.IsConnected)
			{
				base.RPC(RequestInfo.OnlineOnly("BuyEnergy", new object[]
				{
					quantity
				}));
			}
			else
			{
				MonoSingleton<ConnectionManager>.Instance.AddActionToReconnectionQueue(new IntParamAction(new Action<int>(this.BuyEnergy), quantity));
			}
		}

		public bool IsLoaded()
		{
			return this.mIsLoaded;
		}

		public void Load()
		{
			// Reset first so IsLoaded reports false while a reload is pending, including when the
			// request is only queued.
			this.mIsLoaded = false;
			this.LoadEnergy();
		}

		public void LoadEnergy()
		{
			if (MonoSingleton<ConnectionManager>.Instance.IsConnected)
			{
				base.RPC(RequestInfo.OnlineOnly("LoadEnergy", new object[0]));
			}
			else
			{
				MonoSingleton<ConnectionManager>.Instance.AddActionToReconnectionQueue(new NoParamAction(new Action(this.LoadEnergy)));
			}
		}

		[ResponseAttribute("BuyEnergy")]
		private void OnBuyEnergy()
		{
		}

		[ResponseAttribute("LoadEnergy")]
		private void OnLoadEnergy(TransportEntity aEnergy)
		{
			// The entity is rebuilt before the flag is set, so a caller that sees IsLoaded true
			// finds the reconstructed energy already in place.
			Singleton<PrefabManager>.Instance.Reconstruct(aEnergy);
			this.mIsLoaded = true;
		}
	}
}
