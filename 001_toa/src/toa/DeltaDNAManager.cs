/*
 * Records gameplay, economy and onboarding analytics as DeltaDNA events from a single Unity scene
 * object. Init configures and starts the SDK and creates the card-play buffer. Every Send method
 * then builds one event from its arguments plus live player state read through the private helpers
 * (rank, victory points, data version) and hands it to DDNA.Instance.RecordEvent. Card plays are
 * the one deferred path: AddCardPlay buffers an entry per card during a battle, and SendCardPlay
 * later drains the buffer over several frames through a coroutine, signalling completion through
 * CoroutineDone and OnCardsPlayedSent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using allalor.common.patterns;
using DeltaDNA;
using NoToa.Scripts.Game;
using SimpleJSON;
using toa.Scripts.Game.IAPAnalytics.Data;
using toa.Scripts.Game.TutorialK;
using UnityEngine;
using UnityEngine.Purchasing;
using Logger = DeltaDNA.Logger;
using Product = DeltaDNA.Product;
using AllalorEngine = FrimaEngine;

namespace toa
{
    /// <summary>
    /// A MonoSingleton, so callers reach it through DeltaDNAManager.Instance; its only mutable
    /// state is the card-play buffer and the CoroutineDone flag.
    /// </summary>
    public class DeltaDNAManager : AllalorEngine.MonoSingleton<DeltaDNAManager>
    {
        /// <summary>
        /// Environment key handed to StartSDK; it is assigned only in Init.
        /// </summary>
        private string mKey;
        /// <summary>
        /// Log level applied to the SDK in Init before it starts.
        /// </summary>
        private Logger.Level mLevel;
        
        /// <summary>
        /// Card plays buffered since the last flush; it is created in Init, filled by AddCardPlay
        /// and emptied at the end of DoSendCardPlay.
        /// </summary>
        private List<CardPlayInfo> mCardPlayInfoList;
        /// <summary>
        /// Raised once DoSendCardPlay has recorded every buffered entry; it is not raised when
        /// SendCardPlay finds the buffer empty.
        /// </summary>
        public System.Action OnCardsPlayedSent;

        /// <summary>
        /// Collect and engage endpoints are passed to StartSDK together with the environment key.
        /// </summary>
        private const string COLLECT_URL = "http://collectYOURACCOUNT.deltadna.net/collect/api";
        private const string ENGAGE_URL = "http://engageYOURACCOUNT.deltadna.net";
        
        //LIVE
        private const string ENVIRONMENT_KEY_LIVE = "YOUR_DELTADNA_ENVIRONMENT_KEY";

        /// <summary>
        /// Caller-filled data shared by the battle request, start and end events; each method reads
        /// only the fields it needs, so the others may be left at their defaults.
        /// </summary>
        public struct BattleInfo
        {
            public EGameMode GameMode;
            public string BattleId;
            
            //Error info
            public int Error;
            public string ErrorMessage;
            
            //Battle start info
            public int MatchmakingDelay;
            public int DelayBetweenGame;
            
            //Battle end info
            public string AiDifficulty;
            public string AiDeckName;
            public int BattleDuration;
            public int Win;
            public int Lost;
            public int HasConceded;
            public int HasNoMoreCard;
            public int MatchVictoryPoint;
        }
        
        /// <summary>
        /// Stores one buffered card play; AddCardPlay does not set Win, Lost or Quit, because
        /// DoSendCardPlay takes the outcome from its own arguments at send time.
        /// </summary>
        public struct CardPlayInfo
        {
            public string BattleMode;
            public string BattleID;
            public string CardName;
            public string CardLevel;
            public string CardRarity;
            public string CardType;
            public int CardEssenceCost;
            public int TimeElapsed;
            public int Win;
            public int Lost;
            public int Quit;
        }
        
        /// <summary>
        /// Per-faction, per-rarity card counts built by GetCardsRarityInfo; HasNoCards is true only
        /// when the player owns no card at all.
        /// </summary>
        public struct CardsRarityInfo
        {
            public int NatureCommonCount;
            public int NatureRareCount;
            public int NatureEpicCount;
            public int NatureLegendaryCount;
            public int UndeadCommonCount;
            public int UndeadRareCount;
            public int UndeadEpicCount;
            public int UndeadLegendaryCount;
            public bool HasNoCards;
        }

        /// <summary>
        /// True when the last SendCardPlay had nothing to send or its coroutine has finished; false
        /// while a flush is still running.
        /// </summary>
        public bool CoroutineDone { get; private set; }

        private void OnApplicationQuit()
        {
        }

        private void Start()
        {
        }

        /// <summary>
        /// mCardPlayInfoList is created only here, so AddCardPlay and SendCardPlay throw a
        /// NullReferenceException if called before Init has run.
        /// </summary>
        protected override void Init()
        {
            mKey = ENVIRONMENT_KEY_LIVE;
            mLevel = Logger.Level.ERROR;
            
            // Logging level and client version are set on the SDK before StartSDK is called with
            // the key and endpoints.
            DDNA.Instance.SetLoggingLevel(mLevel);
            DDNA.Instance.ClientVersion = ToaConfiguration.Instance.AppVersion;
            DDNA.Instance.StartSDK(mKey, COLLECT_URL, ENGAGE_URL);

            mCardPlayInfoList = new List<CardPlayInfo>();
        }

        public void SendBattleRequest(BattleInfo aBattleInfo)
        {
            // Flags are sent as integers: aiReplacePlayer is 1 only for a PvP game against the AI,
            // and success is always 1.
            GameEvent gameEvent = new GameEvent("batteRequest")
                .AddParam("battleID", aBattleInfo.BattleId.ToString())
                .AddParam("battleMode", aBattleInfo.GameMode.ToString())
                .AddParam("aiReplacePlayer", IsAiReplacingPlayer())
                .AddParam("error", aBattleInfo.Error)
                .AddParam("errorMessage", aBattleInfo.ErrorMessage)
                .AddParam("victoryPoint", GetVictoryPoint())
                .AddParam("rank", GetRank())
                .AddParam("success", 1)
                .AddParam("clientVersion", ToaConfiguration.Instance.AppVersion)
                .AddParam("dataVersion", GetDataVersion());
            
            DDNA.Instance.RecordEvent(gameEvent);
        }

        /// <summary>
        /// Sends the outcome of a battle; the faction and trainer names come from the trainer that
        /// the current player has selected at the time of the call.
        /// </summary>
        public void SendBattleEnd(BattleInfo aBattleInfo)
        {
            // The win, lost, quit and noMoreCard values are forwarded from the BattleInfo ints
            // exactly as the caller set them.
            GameEvent gameEvent = new GameEvent("battleEnd")
                .AddParam("battleID", aBattleInfo.BattleId)
                .AddParam("aiDeckName", aBattleInfo.AiDeckName)
                .AddParam("aiReplacePlayer", IsAiReplacingPlayer())//0=false
                .AddParam("battleMode", aBattleInfo.GameMode.ToString())
                .AddParam("win", aBattleInfo.Win)
                .AddParam("lost", aBattleInfo.Lost)
                .AddParam("quit", aBattleInfo.HasConceded)
                .AddParam("matchVictoryPoint", aBattleInfo.MatchVictoryPoint)
                .AddParam("battleDuration", aBattleInfo.BattleDuration)
                .AddParam("aiDifficulty", aBattleInfo.AiDifficulty)
                .AddParam("noMoreCard", aBattleInfo.HasNoMoreCard)
                .AddParam("factionName", GetFactionName())
                .AddParam("trainerName", GetTrainerName())
                .AddParam("victoryPoint", GetVictoryPoint())
                .AddParam("rank", GetRank())
                .AddParam("clientVersion", ToaConfiguration.Instance.AppVersion)
                .AddParam("dataVersion", GetDataVersion());
            
            DDNA.Instance.RecordEvent(gameEvent);
        }

        /// <summary>
        /// Reports how long matchmaking took and the gap since the previous game, together with the
        /// player's current rank and victory points.
        /// </summary>
        public void SendBattleStart(BattleInfo aBattleInfo)
        {
            GameEvent gameEvent = new GameEvent("battleStart")
                .AddParam("battleID", aBattleInfo.BattleId)
                .AddParam("battleMode", aBattleInfo.GameMode.ToString())
                .AddParam("delayBetweenGame", aBattleInfo.DelayBetweenGame)
                .AddParam("matchmakingDelay", aBattleInfo.MatchmakingDelay)
                .AddParam("victoryPoint", GetVictoryPoint())
                .AddParam("rank", GetRank())
                .AddParam("aiReplacePlayer", IsAiReplacingPlayer())
                .AddParam("clientVersion", ToaConfiguration.Instance.AppVersion)
                .AddParam("dataVersion", GetDataVersion());
            
            DDNA.Instance.RecordEvent(gameEvent);
        }

        /// <summary>
        /// Buffers one card play for the current battle; nothing is sent until SendCardPlay.
        /// </summary>
        public void AddCardPlay(EGameMode aGameMode, com.garrarel.snowstorm.toa.module.card.component.data.TCard aCardTemplate, int aLevel, string aCardType)
        {
            // The elapsed time stays 0 when DataManager.LastCardPlayed is not positive, which
            // covers the case where no earlier play has been stored.
            int timeElapsed = 0;
            if (DataManager.Instance.LastCardPlayed > 0f)
            {
                // Whole seconds since the previous play, truncated: Time.time 42.7 with
                // LastCardPlayed 30.2 gives 12. This method does not update LastCardPlayed itself.
                timeElapsed = (int)(Time.time - DataManager.Instance.LastCardPlayed);
            }

            CardPlayInfo cardPlayInfo = new CardPlayInfo
            {
                BattleID = Player.CurrentPlayer.CurrentBattleId,
                CardLevel = aLevel.ToString(),
                CardRarity = DataManager.Instance.GetRarity(aCardTemplate).ToString(),
                CardType = aCardType,
                CardEssenceCost = aCardTemplate.cost,
                TimeElapsed = timeElapsed,
                CardName = aCardTemplate.Name,
                BattleMode = aGameMode.ToString()
            };

            // The battle id, rarity and name are captured now, so later changes to the card or
            // battle do not affect the buffered entry.
            mCardPlayInfoList.Add(cardPlayInfo);
        }
        
        /// <summary>
        /// Flushes the buffer with the battle outcome; callers can poll CoroutineDone, since
        /// OnCardsPlayedSent fires only when the coroutine actually runs.
        /// </summary>
        public void SendCardPlay(bool aWin, bool aHasConceded)
        {
            // The flag is set before the coroutine starts, so it reads true at once for an empty
            // buffer and false until the flush ends otherwise.
            CoroutineDone = mCardPlayInfoList.Count == 0;
            if (mCardPlayInfoList.Count > 0)
            {
                StartCoroutine(DoSendCardPlay(aWin, aHasConceded));
            }
        }
        
        /// <summary>
        /// Records one cardPlay event per frame, stamping every entry with the same win, lost and
        /// quit flags.
        /// </summary>
        public IEnumerator DoSendCardPlay(bool aWin, bool aHasConceded)
        {
            // Count is re-read on each pass, so entries added by AddCardPlay while the flush is
            // running are also sent before the clear.
            for (int i = 0; i < mCardPlayInfoList.Count; i++)
            {
                // lost is the complement of win (aWin false gives win 0, lost 1), while quit is
                // set independently from aHasConceded.
                GameEvent gameEvent = new GameEvent("cardPlay")
                    .AddParam("battleID", Player.CurrentPlayer.CurrentBattleId)
                    .AddParam("cardLevel", mCardPlayInfoList[i].CardLevel)
                    .AddParam("cardRarity", mCardPlayInfoList[i].CardRarity)
                    .AddParam("cardType", mCardPlayInfoList[i].CardType)
                    .AddParam("cardEssence", mCardPlayInfoList[i].CardEssenceCost.ToString())
                    .AddParam("timeElapse", mCardPlayInfoList[i].TimeElapsed)
                    .AddParam("cardName", mCardPlayInfoList[i].CardName)
                    .AddParam("battleMode", mCardPlayInfoList[i].BattleMode)
                    .AddParam("win", aWin ? 1 : 0)
                    .AddParam("lost", aWin ? 0 : 1)
                    .AddParam("quit", aHasConceded ? 1 : 0)
                    .AddParam("victoryPoint", GetVictoryPoint())
                    .AddParam("rank", GetRank())
                    .AddParam("clientVersion", ToaConfiguration.Instance.AppVersion)
                    .AddParam("dataVersion", GetDataVersion());
                
                DDNA.Instance.RecordEvent(gameEvent);

                // Yielding here spreads the RecordEvent calls across frames, one per frame,
                // instead of recording them all in a single frame.
                yield return new WaitForEndOfFrame();
            }
            
            // Clearing only after the loop keeps entries in place if the coroutine is stopped
            // early, for example when the object is destroyed.
            mCardPlayInfoList.Clear();
            CoroutineDone = true;
            OnCardsPlayedSent?.Invoke();
        }

        /// <summary>
        /// Sends the delay the caller measured between essence upgrades, tagged with the current
        /// battle id.
        /// </summary>
        public void SendEssenceUpgrade(int aUpgradeDelay)
        {
            var gameEvent = new GameEvent("essenceUpgrade")
                .AddParam("battleID", Player.CurrentPlayer.CurrentBattleId)
                .AddParam("delayBetweenEssenceUpgrade", aUpgradeDelay)
                .AddParam("victoryPoint", GetVictoryPoint())
                .AddParam("rank", GetRank())
                .AddParam("clientVersion", ToaConfiguration.Instance.AppVersion)
                .AddParam("dataVersion", GetDataVersion());
            
            DDNA.Instance.RecordEvent(gameEvent);
        }

        /// <summary>
        /// Snapshot of the player's card collection, level, XP and deck count.
        /// </summary>
        public void SendInventorySummary()
        {
            CardsRarityInfo cardsRarityInfo = GetCardsRarityInfo();

            if (!cardsRarityInfo.HasNoCards) //If there is no card, why bother sending this
            {
                var gameEvent = new GameEvent("inventorySummary")
                    .AddParam("cardNatureCommon", cardsRarityInfo.NatureCommonCount)
                    .AddParam("cardNatureRare", cardsRarityInfo.NatureRareCount)
                    .AddParam("cardNatureEpic", cardsRarityInfo.NatureEpicCount)
                    .AddParam("cardNatureLegendary", cardsRarityInfo.NatureLegendaryCount)
                    .AddParam("cardUndeadCommon", cardsRarityInfo.UndeadCommonCount)
                    .AddParam("cardUndeadRare", cardsRarityInfo.UndeadRareCount)
                    .AddParam("cardUndeadEpic", cardsRarityInfo.UndeadEpicCount)
                    .AddParam("cardUndeadLegendary", cardsRarityInfo.UndeadLegendaryCount)
                    .AddParam("playerLevel", DataManager.Instance.GetPlayerLevel().Level.ToString())
                    .AddParam("playerXp", DataManager.Instance.GetPlayerLevel().Xp.ToString())
                    .AddParam("victoryPoint", GetVictoryPoint())
                    .AddParam("rank", GetRank())
                    .AddParam("clientVersion", ToaConfiguration.Instance.AppVersion)
                    .AddParam("dataVersion", GetDataVersion())
                    .AddParam("deckAmount", DataManager.Instance.GetAllDecks().Count);
                
                DDNA.Instance.RecordEvent(gameEvent);
            }
        }

        /// <summary>
        /// Sends both the numeric value and the enum name of the tutorial step; the specification
        /// defaults to "None".
        /// </summary>
        public void SendFTUECompletedStep(EAnalyticTutorialStep aAnalyticTutorialStep, string aSpecification = "None")
        {
            var gameEvent = new GameEvent("ftueStepComplete")
                .AddParam("step", (int)aAnalyticTutorialStep)
                .AddParam("name", aAnalyticTutorialStep.ToString())
                .AddParam("specification", aSpecification)
                .AddParam("clientVersion", ToaConfiguration.Instance.AppVersion)
                .AddParam("dataVersion", GetDataVersion());
            
            DDNA.Instance.RecordEvent(gameEvent);
        }

        /// <summary>
        /// Unlike the other transaction senders, this one uses the SDK Transaction type rather than
        /// a GameEvent named "transaction".
        /// </summary>
        public void SendGachaTransaction(EGachaPack aGachaPack, int aGachaPrice, List<string> aReceivedCardsName)
        {
            // The currency label is PREMIUM when HasPremiumCurrency reports premium hard currency
            // for the player, and GRIND otherwise.
            var currencyType = DataManager.Instance.HasPremiumCurrency(ECurrency.HARD) ? ECurrencyType.PREMIUM : ECurrencyType.GRIND;

            var productsReceived = new Product();

            // Each received card adds its own item with a quantity of 1, so duplicates appear as
            // separate entries.
            for (var i = 0; i < aReceivedCardsName.Count; i++)
            {
                productsReceived.AddItem(aReceivedCardsName[i], "Card", 1);   
            }

            var productSpent = new Product();
            // The whole gacha price is booked as hard currency under the label chosen above.
            productSpent.AddVirtualCurrency(EItemType.HARD_CURRENCY.ToString(), currencyType.ToString(), aGachaPrice);

            Transaction transaction = new Transaction(aGachaPack.ToString(),
                ETransactionType.PURCHASE.ToString(),
                productsReceived,
                productSpent);
            
            DDNA.Instance.RecordEvent(transaction);
        }

        /// <summary>
        /// The card goes out as the spent item and its sale price comes back as soft currency
        /// labelled GRIND.
        /// </summary>
        public void SendSellCardTransaction(string aCardName, int aPriceSold)
        {
            var productsReceived = new Product();
            productsReceived.AddVirtualCurrency(EItemType.SOFT_CURRENCY.ToString(), ECurrencyType.GRIND.ToString(), aPriceSold);

            var productSpent = new Product();
            productSpent.AddItem(aCardName, "Card", 1);

            var gameEvent = new GameEvent("transaction")
                .AddParam("transactionName", "Sell Card")
                .AddParam("transactionType", ETransactionType.SALE.ToString())
                .AddParam("productsReceived", productsReceived)
                .AddParam("productsSpent", productSpent);

            DDNA.Instance.RecordEvent(gameEvent);
        }

        /// <summary>
        /// A bulk sale is recorded as one item named "MassSellCards" whose quantity is the number
        /// of cards sold, not as one entry per card.
        /// </summary>
        public void SendMassSellCardTransaction(int aPriceSold, int aNumberOfCards)
        {
            var productsReceived = new Product();
            productsReceived.AddVirtualCurrency(EItemType.SOFT_CURRENCY.ToString(), ECurrencyType.GRIND.ToString(), aPriceSold);

            var productSpent = new Product();
            productSpent.AddItem("MassSellCards", "Card", aNumberOfCards);

            var gameEvent = new GameEvent("transaction")
                .AddParam("transactionName", "Mass Sell")
                .AddParam("transactionType", ETransactionType.SALE.ToString())
                .AddParam("productsReceived", productsReceived)
                .AddParam("productsSpent", productSpent);

            DDNA.Instance.RecordEvent(gameEvent);
        }

        /// <summary>
        /// Energy bought with hard currency; the received energy is a single item whose quantity is
        /// the amount refilled.
        /// </summary>
        public void SendRefillEnergyTransaction(int aEnergyQuantity, int aCost)
        {
            var currencyType = DataManager.Instance.HasPremiumCurrency(ECurrency.HARD) ? ECurrencyType.PREMIUM : ECurrencyType.GRIND;
            
            var productsReceived = new Product();
            productsReceived.AddItem("Energy", "Energy", aEnergyQuantity);
            
            var productsSpent = new Product();
            productsSpent.AddVirtualCurrency(EItemType.HARD_CURRENCY.ToString(), currencyType.ToString(), aCost);
            
            var gameEvent = new GameEvent("transaction")
                .AddParam("transactionName", "Energy")
                .AddParam("transactionType", ETransactionType.PURCHASE.ToString())
                .AddParam("productsReceived", productsReceived)
                .AddParam("productsSpent", productsSpent);

            DDNA.Instance.RecordEvent(gameEvent);
        }

        public void SendTrainerBoughtTransaction(EFaction aTrainerFaction, int aCost)
        {
            var currencyType = DataManager.Instance.HasPremiumCurrency(ECurrency.HARD) ? ECurrencyType.PREMIUM : ECurrencyType.GRIND;
            // Any faction other than Nature maps to the undead trainer id, so only these two item
            // names can ever be produced.
            var itemId = aTrainerFaction == EFaction.Nature ? "Nature Trainer Poison" : "Undead Trainer Necromancer";

            var productsReceived = new Product();
            productsReceived.AddItem(itemId, "Trainer", 1);
            
            var productsSpent = new Product();
            productsSpent.AddVirtualCurrency(EItemType.HARD_CURRENCY.ToString(), currencyType.ToString(), aCost);
            
            var gameEvent = new GameEvent("transaction")
                .AddParam("transactionName", itemId)
                .AddParam("transactionType", ETransactionType.PURCHASE.ToString())
                .AddParam("productsReceived", productsReceived)
                .AddParam("productsSpent", productsSpent);

            DDNA.Instance.RecordEvent(gameEvent);
        }

        /// <summary>
        /// Records the paid spin's reward as one card bought with hard currency.
        /// </summary>
        public void SendRouletteSpinBoughtTransaction(string aReceivedCardName, int aCost)
        {
            var currencyType = DataManager.Instance.HasPremiumCurrency(ECurrency.HARD) ? ECurrencyType.PREMIUM : ECurrencyType.GRIND;

            var productsReceived = new Product();
            productsReceived.AddItem(aReceivedCardName, "Card", 1);

            var productsSpent = new Product();
            productsSpent.AddVirtualCurrency(EItemType.HARD_CURRENCY.ToString(), currencyType.ToString(), aCost);

            var gameEvent = new GameEvent("transaction").AddParam("transactionName", "Defeat Spin")
                .AddParam("transactionType", ETransactionType.PURCHASE.ToString())
                .AddParam("productsReceived", productsReceived)
                .AddParam("productsSpent", productsSpent);
            
            DDNA.Instance.RecordEvent(gameEvent);
        }

        /// <summary>
        /// The spent side is booked as soft currency, but its PREMIUM or GRIND label comes from the
        /// hard-currency check.
        /// </summary>
        public void SendCardUpgradeTransaction(string aCardName, int aCost)
        {
            var currencyType = DataManager.Instance.HasPremiumCurrency(ECurrency.HARD) ? ECurrencyType.PREMIUM : ECurrencyType.GRIND;

            var productsReceived = new Product();
            productsReceived.AddItem(aCardName, "Card", 1);

            var productsSpent = new Product();
            productsSpent.AddVirtualCurrency(EItemType.SOFT_CURRENCY.ToString(), currencyType.ToString(), aCost);

            var gameEvent = new GameEvent("transaction")
            .AddParam("transactionName", "Card Upgrade")
            .AddParam("transactionType", ETransactionType.PURCHASE.ToString())
            .AddParam("productsReceived", productsReceived)
            .AddParam("productsSpent", productsSpent);
            
            DDNA.Instance.RecordEvent(gameEvent);
        }

        /// <summary>
        /// Records a shop package bought with in-game currency; the price and name come from the
        /// shop item looked up by the package's template id.
        /// </summary>
        public void SendVirtualCurrencyTransaction(ToaStore.SPackageInfo aPackageInfo)
        {
            var shopItem = DataManager.Instance.GetShopItemByTemplateId(aPackageInfo.mShopItemTemplateId);
            // PREMIUM remains the label for item types other than hard or soft currency.
            var currencyType = ECurrencyType.PREMIUM;//Default

            // The label is decided from the package's item type, checking whether the player holds
            // premium currency of that kind.
            if (aPackageInfo.mItemType == EItemType.HARD_CURRENCY)
            {
                currencyType = DataManager.Instance.HasPremiumCurrency(ECurrency.HARD) ? ECurrencyType.PREMIUM : ECurrencyType.GRIND;
            }else if (aPackageInfo.mItemType == EItemType.SOFT_CURRENCY)
            {
                currencyType = DataManager.Instance.HasPremiumCurrency(ECurrency.SOFT) ? ECurrencyType.PREMIUM : ECurrencyType.GRIND;
            }
            
            var productsReceived = new Product();
            // The received quantity is always labelled PREMIUM, whatever label the spent side
            // gets.
            productsReceived.AddVirtualCurrency(aPackageInfo.mItemType.ToString(), ECurrencyType.PREMIUM.ToString(), aPackageInfo.mQuantity);
            
            var productsSpent = new Product();
            // The shop item's currency type is cast straight to EItemType, and its cost is
            // truncated to an int.
            productsSpent.AddVirtualCurrency(((EItemType)shopItem.currencyType).ToString(), currencyType.ToString(), (int)shopItem.currencyCost);
            
            var gameEvent = new GameEvent("transaction")
                .AddParam("transactionName", shopItem.Name)
                .AddParam("transactionType", ETransactionType.PURCHASE.ToString())
                .AddParam("productsReceived", productsReceived)
                .AddParam("productsSpent", productsSpent);
            
            DDNA.Instance.RecordEvent(gameEvent);
        }

        /// <summary>
        /// Records a store purchase paid with real money, including the receipt and signature taken
        /// from the purchase product.
        /// </summary>
        public void SendRealCurrencyTransaction(UnityEngine.Purchasing.Product aProduct, ToaStore.SPackageInfo aPackageInfo)
        {
            var shopItem = DataManager.Instance.GetShopItemByTemplateId(aPackageInfo.mShopItemTemplateId);

            // Converts the localized price to the currency's smallest unit using
            // GetLowestDenominationByIsoCurrencyCode: 4.99 USD times 100 gives 499.
            float aPrice = (float)aProduct.metadata.localizedPrice * GetLowestDenominationByIsoCurrencyCode(aProduct.metadata.isoCurrencyCode);
            string aSignature;
            // Splits the store receipt into the receipt payload and an optional signature; see
            // ExtractReceiptData.
            string aReceipt = ExtractReceiptData(aProduct.receipt, out aSignature);

            var gameEvent = new GameEvent("transaction");
            gameEvent.AddParam("transactionName", shopItem.Name);
            gameEvent.AddParam("transactionID", aProduct.transactionID);
            gameEvent.AddParam("productID", shopItem.productId);
            gameEvent.AddParam("transactionServer", GetTransactionServer().ToString());
            gameEvent.AddParam("transactionReceipt", aReceipt);
            // The signature parameter is left out entirely when none was found, instead of being
            // sent as an empty string.
            if (!String.IsNullOrEmpty(aSignature))
            {
                gameEvent.AddParam("transactionReceiptSignature", aSignature);
            }

            gameEvent.AddParam("transactionType", ETransactionType.PURCHASE.ToString());
            
            var productsReceived = new Product();
            productsReceived.AddVirtualCurrency(aPackageInfo.mItemType.ToString(), ECurrencyType.PREMIUM.ToString(), aPackageInfo.mQuantity);
            gameEvent.AddParam("productsReceived", productsReceived);

            var productsSpent = new Product();
            // The price computed above is truncated to an int when it is set as the real-currency
            // amount.
            productsSpent.SetRealCurrency(aProduct.metadata.isoCurrencyCode, (int)aPrice);
            gameEvent.AddParam("productsSpent", productsSpent);
            
            DDNA.Instance.RecordEvent(gameEvent);
        }

        /// <summary>
        /// Derives spent currency as the all-time amount minus the current amount: 500 gained with
        /// 120 held reports 380 spent.
        /// </summary>
        public void SendPlayerCurrencySummary()
        {
            var hardCurrency = DataManager.Instance.GetCurrencyByType(ECurrency.HARD);
            var softCurrency = DataManager.Instance.GetCurrencyByType(ECurrency.SOFT);
            var gameEvent = new GameEvent("playerCurrencySummary")
                .AddParam("currentSoftCurrency", (int)softCurrency.Quantity)
                .AddParam("gainedSoftCurrency", (int)softCurrency.AllTimeQuantity)
                .AddParam("spentSoftCurrency", (int)(softCurrency.AllTimeQuantity - softCurrency.Quantity))
                .AddParam("currentHardCurrency", (int)hardCurrency.Quantity)
                .AddParam("gainedHardCurrency", (int)hardCurrency.AllTimeQuantity)
                .AddParam("spentHardCurrency", (int)(hardCurrency.AllTimeQuantity - hardCurrency.Quantity))
                .AddParam("clientVersion", ToaConfiguration.Instance.AppVersion)
                .AddParam("dataVersion", GetDataVersion());
            
            DDNA.Instance.RecordEvent(gameEvent);
        }

        /// <summary>
        /// Uses the reward amount passed in by the caller.
        /// </summary>
        public void SendPvPDailyReward(int aGainedHardCurrency)
        {
            var gameEvent = new GameEvent("sendPvPDailyReward")
                .AddParam("gainedHardCurrency", aGainedHardCurrency)
                .AddParam("victoryPoint", GetVictoryPoint())
                .AddParam("rank", GetRank())
                .AddParam("clientVersion", ToaConfiguration.Instance.AppVersion)
                .AddParam("dataVersion", GetDataVersion());
            
            DDNA.Instance.RecordEvent(gameEvent);
        }
        
        /// <summary>
        /// Unlike the daily reward, the amount is read from ParameterManager's PvP beginner reward,
        /// not passed in by the caller.
        /// </summary>
        public void SendPvPNewcomerReward()
        {
            var gameEvent = new GameEvent("sendPvPNewcomerReward")
                .AddParam("gainedHardCurrency", ParameterManager.Instance.GetPvpBeginnerRewardAmount())
                .AddParam("victoryPoint", GetVictoryPoint())
                .AddParam("rank", GetRank())
                .AddParam("clientVersion", ToaConfiguration.Instance.AppVersion)
                .AddParam("dataVersion", GetDataVersion());
            
            DDNA.Instance.RecordEvent(gameEvent);
        }

        /// <summary>
        /// Reads the level at the time of the call, so it must run after the level has been
        /// updated.
        /// </summary>
        public void SendLevelUp()
        {
            var gameEvent = new GameEvent("sendLevelUp")
                .AddParam("level", DataManager.Instance.GetPlayerLevel().Level)
                .AddParam("clientVersion", ToaConfiguration.Instance.AppVersion)
                .AddParam("dataVersion", GetDataVersion());
            
            DDNA.Instance.RecordEvent(gameEvent);
        }

        /// <summary>
        /// Exactly one of rankUp and rankDown is 1, depending on aRankIncreased.
        /// </summary>
        public void SendRankChange(bool aRankIncreased)
        {
            var gameEvent = new GameEvent("sendRankChange")
                .AddParam("rankDown", aRankIncreased ? 0 : 1)
                .AddParam("rankUp", aRankIncreased ? 1 : 0)
                .AddParam("clientVersion", ToaConfiguration.Instance.AppVersion)
                .AddParam("dataVersion", GetDataVersion());
            
            DDNA.Instance.RecordEvent(gameEvent);
        }

        /// <summary>
        /// Exactly one of normalStart and notificationStart is 1.
        /// </summary>
        public void SendGameStart(bool aFromNotification)
        {
            var gameEvent = new GameEvent("gameStart")
                .AddParam("normalStart", aFromNotification ? 0 : 1)
                .AddParam("notificationStart", aFromNotification ? 1 : 0);
            
            DDNA.Instance.RecordEvent(gameEvent);
        }

        /// <summary>
        /// Returns "POPUP" when the enum name contains "POPUP" anywhere in it, and "SCREEN"
        /// otherwise.
        /// </summary>
        private string GetScreenType(EScreen aScreen)
        {
            if (aScreen.ToString().IndexOf("POPUP") > -1)
            {
                return "POPUP";
            }

            return "SCREEN";
        }

        /// <summary>
        /// Reads the current data version from the versioning module through the ModuleManager
        /// singleton.
        /// </summary>
        private string GetDataVersion()
        {
            var versionningModule = allalor.common.patterns.Singleton<com.garrarel.snowstorm.core.module.ModuleManager>.Instance.GetModule<com.garrarel.snowstorm.core.module.versioning.VersioningModule>();
            
            // Reports "0" while the module has no current version.
            return versionningModule.CurrentVersion != null ? versionningModule.CurrentVersion.ToString() : "0";
        }

        /// <summary>
        /// Counts owned cards by rarity and faction in one pass over DataManager's card list.
        /// </summary>
        private CardsRarityInfo GetCardsRarityInfo()
        {
            List<com.garrarel.snowstorm.toa.module.card.component.CCard> cards = DataManager.Instance.GetAllCards();

            CardsRarityInfo cardsRarityInfo = new CardsRarityInfo
            {
                HasNoCards = cards.Count == 0
            };

            for (int i = 0; i < cards.Count; i++)
            {
                // The card's rarity record is resolved first, and its name is then mapped to an
                // ERarity value.
                com.garrarel.snowstorm.toa.module.card.component.data.CardRarity cardRarity = DataManager.Instance.GetCardRarity(cards[i].Rarity);
                ERarity rarity = DataManager.Instance.GetRarityByName(cardRarity.Name);

                // Rarities outside the four cases and factions other than Nature or Undead are
                // skipped, so the counts can add up to fewer than the number of cards owned.
                switch (rarity)
                {
                    case ERarity.COMMON:
                        if (cards[i].Faction == (int)EFaction.Nature)
                        {
                            cardsRarityInfo.NatureCommonCount ++;
                        }
                        else if (cards[i].Faction == (int)EFaction.Undead)
                        {
                            cardsRarityInfo.UndeadCommonCount ++;
                        }
                        break;
                    case ERarity.RARE:
                        if (cards[i].Faction == (int)EFaction.Nature)
                        {
                            cardsRarityInfo.NatureRareCount ++;
                        }
                        else if (cards[i].Faction == (int)EFaction.Undead)
                        {
                            cardsRarityInfo.UndeadRareCount ++;
                        }
                        break;
                    case ERarity.EPIC:
                        if (cards[i].Faction == (int)EFaction.Nature)
                        {
                            cardsRarityInfo.NatureEpicCount ++;
                        }
                        else if (cards[i].Faction == (int)EFaction.Undead)
                        {
                            cardsRarityInfo.UndeadEpicCount ++;
                        }
                        break;
                    case ERarity.LEGENDARY:
                        if (cards[i].Faction == (int)EFaction.Nature)
                        {
                            cardsRarityInfo.NatureLegendaryCount ++;
                        }
                        else if (cards[i].Faction == (int)EFaction.Undead)
                        {
                            cardsRarityInfo.UndeadLegendaryCount ++;
                        }
                        break;
                }
            }

            return cardsRarityInfo;
        }
        
        /// <summary>
        /// Multiplier from a major-unit price to the smallest unit: USD and CAD use 100, and every
        /// other code uses 1, which leaves its amount unchanged.
        /// </summary>
        private float GetLowestDenominationByIsoCurrencyCode(string aCurrencyOrigin)
        {
            // Codes used: https://unity3d.com/fr/learn/tutorials/topics/multiplatform/currencies-unity-iap
            
            switch (aCurrencyOrigin)
            {
                case "USD":
                case "CAD":
                    return 100.0f;
                default:
                    return 1.0f;
            }
        }
        
        /// <summary>
        /// Always returns GOOGLE, so every real-currency purchase is tagged with that transaction
        /// server.
        /// </summary>
        private ETransactionServer GetTransactionServer()
        {
            return ETransactionServer.GOOGLE;
        }

        /// <summary>
        /// Looks up the selected trainer by the current player's trainer entity id and returns its
        /// faction enum name.
        /// </summary>
        private string GetFactionName()
        {
            com.garrarel.snowstorm.toa.module.trainer.component.CTrainer trainer = DataManager.Instance.GetTrainerByEntityId(Player.CurrentPlayer.GetCurrentTrainerEntityId());
            return ((EFaction)trainer.Faction).ToString();
        }

        private string GetTrainerName()
        {
            com.garrarel.snowstorm.toa.module.trainer.component.CTrainer trainer = DataManager.Instance.GetTrainerByEntityId(Player.CurrentPlayer.GetCurrentTrainerEntityId());
            return trainer.TTrainer.Name;
        }

        /// <summary>
        /// Sent as best rank minus current rank: a best rank of 20 with a current rank of 5 gives
        /// 15.
        /// </summary>
        private int GetRank()
        {
            return ParameterManager.Instance.GetBestPvpRank() - DataManager.Instance.GetPVPStats().rank;
        }

        /// <summary>
        /// Returns 1 only when the game is PvP and the opponent is the AI; every other combination
        /// gives 0.
        /// </summary>
        private int IsAiReplacingPlayer()
        {
            if (GameController.IsPvp && GameController.IsPlayingVersusIA)
            {
                return 1;
            }

            return 0;
        }

        private int GetVictoryPoint()
        {
            // The Elo rating is truncated to an int, so 1234.9 is sent as 1234.
            return (int)DataManager.Instance.GetPVPStats().eloRating;
        }

        /// <summary>
        /// Sample input
        /// {
        ///    "Payload" : "{\"json\":\"MY_RECEIPT\",\"signature\":\"MY_SIGNATURE\"}"
        ///}
        ///
        ///Output
        /// MY_RECEIPT | MY_SIGNATURE
        /// </summary>
        /// <param name="aReceipt"></param>
        /// <returns></returns>
        private string ExtractReceiptData(string aReceipt, out string aSignature)
        {
            JSONNode jsonObject = JSON.Parse(aReceipt);
            // The raw receipt is the fallback result whenever parsing fails or the expected fields
            // are missing.
            string receiptJson = aReceipt;
            // The signature stays empty unless a non-empty "signature" field is found in the
            // nested payload.
            aSignature = string.Empty;
            if (jsonObject != null)
            {
                // The "Payload" field holds a JSON document encoded as a string, so it has to be
                // parsed a second time.
                JSONNode payload = jsonObject["Payload"];
                if (payload != null)
                {
                    JSONNode nestedJason = JSON.Parse(payload.Value);
                    if (nestedJason != null)
                    {
                        JSONNode json = nestedJason["json"];
                        // An empty "json" field does not replace the fallback receipt.
                        if (json != null && !string.IsNullOrEmpty(json.Value))
                        {
                            receiptJson = json.Value;
                        }
                        
                        JSONNode signature = nestedJason["signature"];
                        if (signature != null && !string.IsNullOrEmpty(signature.Value))
                        {
                            aSignature = signature.Value;
                        }
                    }
                    else if (!string.IsNullOrEmpty(payload.Value))
                    {
                        // A Payload that is not JSON itself is returned as the receipt text.
                        receiptJson = payload.Value;
                    }
                }
            }
            // For the sample input, this returns the inner "json" value and sets aSignature to the
            // inner "signature" value.
            return receiptJson;
        }
    }
}
