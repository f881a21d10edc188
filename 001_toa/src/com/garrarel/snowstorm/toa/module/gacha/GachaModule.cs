/*
 * Sends gacha draws to the server and hands the result to the caller's callback. UseGacha and
 * UsePvpGacha store the callback in one shared field and send an online-only RPC. When
 * disconnected, they instead queue a GachaAction that calls the same method again with the same
 * template id and callback. Each response rebuilds the created cards and other updated entities,
 * then calls the stored callback once and clears it; only the regular draw also dispatches a
 * currency update event.
 */
using com.garrarel.entitysystem.entity.collection;
using com.garrarel.entitysystem.prefab;
using com.garrarel.snowstorm.core.module;
using com.garrarel.snowstorm.rpc.attributes;
using com.garrarel.snowstorm.rpc.request;
using com.garrarel.snowstorm.toa.module.deck;
using com.garrarel.snowstorm.toa.module.inventory;
using com.garrarel.snowstorm.toa.module.player;
using com.garrarel.snowstorm.toa.module.pvp.messaging;
using com.garrarel.snowstorm.toa.module.trainer;
using allalor.common.patterns;
using FrimaEngine;
using System;
using toa;

namespace com.garrarel.snowstorm.toa.module.gacha
{
	public class GachaModule : BaseModule, IModuleLoad
	{
		private bool mIsLoaded;

		/// <summary>
		/// One slot is shared by both draw kinds. A second request sent before the first response
		/// overwrites the earlier callback, and the first response then consumes the later one.
		/// </summary>
		private Action<GameReward> mGachaCallback;

		public GachaModule()
		{
		}

		public bool IsLoaded()
		{
			return this.mIsLoaded;
		}

		public void Load()
		{
			// Nothing is fetched, so the module reports itself loaded as soon as Load is called.
			this.mIsLoaded = true;
		}

		public void UseGacha(string aGachaTemplateId, Action<GameReward> aCallback)
		{
			if (MonoSingleton<ConnectionManager>.Instance.IsConnected)
			{
				// Stored only on the connected path; on the queued path it is set when the action
				// replays this method.
				this.mGachaCallback = aCallback;
				base.RPC(RequestInfo.OnlineOnly("UseGacha", new object[]
				{
					aGachaTemplateId
				}));
				// The tutorial step is saved right after the request is sent, without waiting for
				// the response.
				if (MonoSingleton<TutorialManager>.Instance.IsInTutorial)
				{
					MonoSingleton<DataManager>.Instance.SaveStep((int)TutorialManager.ETutorialStep.STEP_GACHA_DRAW);
				}
			}
			else
			{
				// The callback travels inside the queued action instead of the field, so a pending
				// callback from another draw is not overwritten yet.
				MonoSingleton<ConnectionManager>.Instance.AddActionToReconnectionQueue(new GachaAction(new Action<string, Action<GameReward>>(this.UseGacha), aGachaTemplateId, aCallback));
			}
		}

		public void UsePvpGacha(string aGachaTemplateId, Action<GameReward> aCallback)
		{
			if (MonoSingleton<ConnectionManager>.Instance.IsConnected)
			{
				this.mGachaCallback = aCallback;
				base.RPC(RequestInfo.OnlineOnly("UsePvpGacha", new object[]
				{
					aGachaTemplateId
				}));
			}
			else
			{
				MonoSingleton<ConnectionManager>.Instance.AddActionToReconnectionQueue(new GachaAction(new Action<string, Action<GameReward>>(this.UsePvpGacha), aGachaTemplateId, aCallback));
			}
		}

		[ResponseAttribute("UseGacha")]
		private void OnUseGacha(GameReward aGameReward)
		{
			Singleton<PrefabManager>.Instance.Reconstruct(aGameReward.cardListCreated);
			Singleton<PrefabManager>.Instance.Reconstruct(aGameReward.otherEntitiesUpdated);
			MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnCurrencyUpdated, new object[0]);
			if (this.mGachaCallback != null)
			{
				this.mGachaCallback(aGameReward);
				// Cleared after the call so a later response with no pending request invokes
				// nothing.
				this.mGachaCallback = null;
			}
		}

		[ResponseAttribute("UsePvpGacha")]
		private void OnUsePvpGacha(GameReward aGameReward)
		{
			Singleton<PrefabManager>.Instance.Reconstruct(aGameReward.cardListCreated);
			// Unlike the regular draw, no currency update event is dispatched here.
			Singleton<PrefabManager>.Instance.Reconstruct(aGameReward.otherEntitiesUpdated);
			if (this.mGachaCallback != null)
			{
				this.mGachaCallback(aGameReward);
				this.mGachaCallback = null;
			}
		}
	}
}
