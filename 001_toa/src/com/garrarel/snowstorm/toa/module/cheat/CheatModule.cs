/*
 * Registers debug cheat entries with the TOACheatManager singleton and sends each chosen cheat to
 * the server as an online-only RPC. Load adds eleven labelled entries, each bound to a private
 * method that wraps a fixed request name and fixed arguments. Replies arrive through methods whose
 * Response attribute names match those request names. Each reply handler rebuilds the returned
 * transport entities through PrefabManager. The currency, ELO, level, max-xp and energy handlers
 * then dispatch a global event so listeners can refresh.
 */
using com.garrarel.entitysystem.entity.messaging;
using com.garrarel.snowstorm.core.module;
using com.garrarel.snowstorm.rpc.attributes;
using com.garrarel.snowstorm.rpc.request;
using FrimaEngine;
using allalor.common.patterns;
using com.garrarel.entitysystem.prefab;
using System.Collections.Generic;

namespace com.garrarel.snowstorm.toa.module.cheat
{
	public class CheatModule : BaseModule, global::toa.IModuleLoad
	{
		/// <summary>
		/// Reported through IsLoaded. Load sets it false first and true only after every AddCheat
		/// call returns, so an exception partway through leaves it false.
		/// </summary>
		private bool mIsLoaded;

		public CheatModule()
		{
		}

		public bool IsLoaded()
		{
			return mIsLoaded;
		}

		public void Load()
		{
			mIsLoaded = false;
			MonoSingleton<global::toa.TOACheatManager>.Instance.AddCheat("Add 1000 hard currency", Add1000HardCurrency);
			MonoSingleton<global::toa.TOACheatManager>.Instance.AddCheat("Add 1000 soft currency", Add1000SoftCurrency);
			MonoSingleton<global::toa.TOACheatManager>.Instance.AddCheat("Add 10 to ELO rating", Add10EloRating);
			MonoSingleton<global::toa.TOACheatManager>.Instance.AddCheat("Add 100 to ELO rating", Add100EloRating);
			MonoSingleton<global::toa.TOACheatManager>.Instance.AddCheat("Add 1000 to ELO rating", Add1000EloRating);
			MonoSingleton<global::toa.TOACheatManager>.Instance.AddCheat("Refill Energy", RefillEnergyToMax);
			MonoSingleton<global::toa.TOACheatManager>.Instance.AddCheat("Add all cards", AddAllCards);
            MonoSingleton<global::toa.TOACheatManager>.Instance.AddCheat("Add one level", Add1Level);
            MonoSingleton<global::toa.TOACheatManager>.Instance.AddCheat("Up all cards", UpAllCards);
			MonoSingleton<global::toa.TOACheatManager>.Instance.AddCheat("Reset Gacha Timer", ResetGachaTimer);
			MonoSingleton<global::toa.TOACheatManager>.Instance.AddCheat("Add Max Xp", MaxXp);

			mIsLoaded = true;
		}

		/// <summary>
		/// The three ELO entries differ only in the fixed amount they pass to AddEloRating.
		/// </summary>
		private void Add1000EloRating()
		{
			AddEloRating(1000);
		}

		/// <summary>
		/// The hard and soft currency entries share AddCurrency and differ only in the ECurrency
		/// value.
		/// </summary>
		private void Add1000HardCurrency()
		{
			AddCurrency(ECurrency.HARD, 1000);
		}

		private void Add1000SoftCurrency()
		{
			AddCurrency(ECurrency.SOFT, 1000);
		}

		private void Add100EloRating()
		{
			AddEloRating(100);
		}

		private void Add10EloRating()
		{
			AddEloRating(10);
		}

        private void Add1Level()
        {
            AddLevel(1);
        }

        /// <summary>
        /// Sends the level count as the only argument of the AddLevel request. The reply is handled
        /// by OnAddLevel.
        /// </summary>
        private void AddLevel(int aLevelQuantity)
        {
            RPC(RequestInfo.OnlineOnly("AddLevel", aLevelQuantity));
        }

        /// <summary>
        /// The request name IncreaseAllCardsLevel differs from the menu label. It must match the
        /// Response attribute on OnIncreaseAllCardsLevel for the reply to be handled.
        /// </summary>
        private void UpAllCards()
        {
            RPC(RequestInfo.OnlineOnly("IncreaseAllCardsLevel"));
        }

        private void AddAllCards()
		{
			RPC(RequestInfo.OnlineOnly("AddAllCards"));
		}

		/// <summary>
		/// The enum is cast to int before sending, so the server receives ECurrency's numeric
		/// value, not its name.
		/// </summary>
		private void AddCurrency(ECurrency aCurrencyType, int aQuantity)
		{
			RPC(RequestInfo.OnlineOnly("AddCurrency", (int) aCurrencyType, aQuantity));
		}

		private void AddEloRating(int aQuantity)
		{
			RPC(RequestInfo.OnlineOnly("AddEloRating", aQuantity));
		}

		private void MaxXp()
		{
			RPC(RequestInfo.OnlineOnly("MaxXp"));
		}

        /// <summary>
        /// Rebuilds every card the server returns. No global event is dispatched after this reply.
        /// </summary>
        [Response("AddAllCards")]
        private void OnAddAllCards(List<TransportEntity> aCardList)
        {
            Singleton<PrefabManager>.Instance.Reconstruct(aCardList);
        }

        [Response("IncreaseAllCardsLevel")]
        private void OnIncreaseAllCardsLevel(List<TransportEntity> aCardList)
        {
            Singleton<PrefabManager>.Instance.Reconstruct(aCardList);
        }

        /// <summary>
        /// Reconstruct runs before Dispatch, so OnCurrencyUpdated listeners see the rebuilt
        /// currency entity.
        /// </summary>
        [Response("AddCurrency")]
		private void OnAddCurrency(TransportEntity aCurrency)
		{
			Singleton<PrefabManager>.Instance.Reconstruct(aCurrency);
			MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnCurrencyUpdated);
		}

		[Response("AddEloRating")]
		private void OnAddEloRating(TransportEntity aPvpStats)
		{
			Singleton<PrefabManager>.Instance.Reconstruct(aPvpStats);
			MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnPvpStatsUpdated);
		}

        [Response("AddLevel")]
        private void OnAddLevel(TransportEntity aPlayer)
        {
            Singleton<PrefabManager>.Instance.Reconstruct(aPlayer);
            MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnPlayerLevelUpdated);
        }

        /// <summary>
        /// MaxXp and AddLevel both reply with a player entity and dispatch the same
        /// OnPlayerLevelUpdated event.
        /// </summary>
        [Response("MaxXp")]
		private void OnMaxXp(TransportEntity aPlayer)
		{
			Singleton<PrefabManager>.Instance.Reconstruct(aPlayer);
			MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnPlayerLevelUpdated);
		}

		[Response("RefillEnergyToMax")]
		private void OnRefillEnergyToMax(TransportEntity aEnergy)
		{
			Singleton<PrefabManager>.Instance.Reconstruct(aEnergy);
			MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnEnergyUpdated);
		}

		/// <summary>
		/// The returned entity is rebuilt without dispatching any event.
		/// </summary>
		[Response("ResetGachaTimer")]
		private void OnResetGachaTimer(TransportEntity aPvpStats)
		{
			Singleton<PrefabManager>.Instance.Reconstruct(aPvpStats);
		}

		/// <summary>
		/// The request name matches this method's name and the Response attribute on
		/// OnRefillEnergyToMax.
		/// </summary>
		private void RefillEnergyToMax()
		{
			RPC(RequestInfo.OnlineOnly("RefillEnergyToMax"));
		}

		private void ResetGachaTimer()
		{
			RPC(RequestInfo.OnlineOnly("ResetGachaTimer"));
		}

	}
}
