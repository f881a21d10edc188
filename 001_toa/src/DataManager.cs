using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using FrimaEngine;
using allalor.common.patterns;
using com.garrarel.entitysystem.entity;
using com.garrarel.entitysystem.entity.caching;
using com.garrarel.entitysystem.entity.messaging;
using com.garrarel.snowstorm.core.module;
using com.garrarel.snowstorm.template;
using com.garrarel.snowstorm.toa.module.ai.component.data;
using com.garrarel.snowstorm.toa.module.authentication;
using com.garrarel.snowstorm.toa.module.authentication.component;
using com.garrarel.snowstorm.toa.module.card;
using com.garrarel.snowstorm.toa.module.card.component;
using com.garrarel.snowstorm.toa.module.card.component.data;
using com.garrarel.snowstorm.toa.module.cheat;
using com.garrarel.snowstorm.toa.module.currency;
using com.garrarel.snowstorm.toa.module.currency.component;
using com.garrarel.snowstorm.toa.module.deck;
using com.garrarel.snowstorm.toa.module.deck.component;
using com.garrarel.snowstorm.toa.module.deck.component.data;
using com.garrarel.snowstorm.toa.module.deck.configuration;
using com.garrarel.snowstorm.toa.module.deck.messaging;
using com.garrarel.snowstorm.toa.module.energy;
using com.garrarel.snowstorm.toa.module.energy.component;
using com.garrarel.snowstorm.toa.module.gacha;
using com.garrarel.snowstorm.toa.module.matchmaking;
using com.garrarel.snowstorm.toa.module.player;
using com.garrarel.snowstorm.toa.module.pve;
using com.garrarel.snowstorm.toa.module.pve.component.data;
using com.garrarel.snowstorm.toa.module.pve.messaging;
using com.garrarel.snowstorm.toa.module.pvp;
using com.garrarel.snowstorm.toa.module.pvp.component;
using com.garrarel.snowstorm.toa.module.pvp.component.data;
using com.garrarel.snowstorm.toa.module.pvp.configuration;
using com.garrarel.snowstorm.toa.module.pvp.messaging;
using com.garrarel.snowstorm.toa.module.shop;
using com.garrarel.snowstorm.toa.module.shop.component.data;
using com.garrarel.snowstorm.toa.module.trainer;
using com.garrarel.snowstorm.toa.module.trainer.component;
using com.garrarel.snowstorm.toa.module.trainer.component.data;
using com.garrarel.snowstorm.toa.module.tutorial;
using com.garrarel.snowstorm.toa.module.tutorial.component;
using toa;

/// <summary>
/// The screens' single access point to the player's data: it registers and loads the server
/// modules, reads the logged account's components and the entities the modules rebuilt, reads
/// the templates, and sends the player's actions through the modules.
/// Most replies to those actions carry nothing (SellCard, UpdateCardLevel, BuyEnergy, BuyItem,
/// BuyCurrency, UpdatePlayerVersion...), so each action also applies the same change to the
/// local entities, as the server does; a later reload replaces them with the server's values.
/// </summary>
public class DataManager : MonoSingleton<DataManager>
{
    /// <summary>
    /// Every module the game talks to. Registering them before login routes their responses and
    /// notifications; the ones implementing IModuleLoad are loaded by Load.
    /// </summary>
    private static readonly Type[] MODULE_TYPES =
    {
        typeof(AuthenticationModule),
        typeof(PlayerModule),
        typeof(CardModule),
        typeof(DeckModule),
        typeof(CurrencyModule),
        typeof(EnergyModule),
        typeof(TrainerModule),
        typeof(TutorialModule),
        typeof(GachaModule),
        typeof(PvpModule),
        typeof(PveModule),
        typeof(MatchmakingModule),
        typeof(ShopModule),
        typeof(CheatModule),
    };

    /// <summary>
    /// Entities the server sent for an opponent (GetOpponentDeck), by the opponent's account id.
    /// They live beside the player's own entities until RemoveOpponentDeckFromCache, so the
    /// player's lists skip them.
    /// </summary>
    private readonly Dictionary<EntityId, List<EntityId>> mOpponentEntities = new Dictionary<EntityId, List<EntityId>>();

    private Coroutine mLoadRoutine;

    /// <summary>
    /// Time.time of the last card the player played (0 before any).
    /// </summary>
    public float LastCardPlayed { get; set; }

    /// <summary>
    /// Time.time at which the last battle ended (0 before any).
    /// </summary>
    public float LastGameTime { get; set; }

    /// <summary>
    /// Set when the last PvP reward held the daily quest currency; the PvP screen clears it once
    /// it has shown the reward.
    /// </summary>
    public bool PlayerHasWonDailyRewardLastMatch { get; set; }

    /// <summary>
    /// Whether the PvP screen has already shown the newcomer bonus; a new PvP reward clears it.
    /// </summary>
    public bool PlayerNewComerBonusReceived { get; set; }

    #region Life cycle

    public void RegisterModules()
    {
        Singleton<ModuleManager>.Instance.PreloadModules(MODULE_TYPES);
    }

    /// <summary>
    /// Calls Load on every module that loads data, then calls aCallback once, in a later frame,
    /// when all of them report IsLoaded. A new call replaces a wait still running.
    /// </summary>
    public void Load(Action aCallback)
    {
        List<IModuleLoad> lModules = new List<IModuleLoad>();
        for (int i = 0; i < MODULE_TYPES.Length; i++)
        {
            IModuleLoad lModule = Singleton<ModuleManager>.Instance.GetModule(MODULE_TYPES[i]) as IModuleLoad;
            if (lModule != null)
            {
                lModules.Add(lModule);
            }
        }

        for (int i = 0; i < lModules.Count; i++)
        {
            lModules[i].Load();
        }

        if (mLoadRoutine != null)
        {
            StopCoroutine(mLoadRoutine);
        }
        mLoadRoutine = StartCoroutine(WaitForModules(lModules, aCallback));
    }

    private IEnumerator WaitForModules(List<IModuleLoad> aModules, Action aCallback)
    {
        while (!aModules.All(aModule => aModule.IsLoaded()))
        {
            yield return null;
        }

        mLoadRoutine = null;
        if (aCallback != null)
        {
            aCallback();
        }
    }

    #endregion

    #region Player

    public CLevel GetPlayerLevel()
    {
        return GetAccountComponent<CLevel>();
    }

    public string GetPlayerVersion()
    {
        CPlayer lPlayer = GetAccountComponent<CPlayer>();
        return lPlayer != null ? lPlayer.VersionNumber : string.Empty;
    }

    /// <summary>
    /// The faction chosen at the start of the tutorial (Invalid before the choice).
    /// </summary>
    public EFaction GetPlayerFaction()
    {
        CPlayer lPlayer = GetAccountComponent<CPlayer>();
        return lPlayer != null ? (EFaction)lPlayer.InitialFactionSelected : EFaction.Invalid;
    }

    /// <summary>
    /// The saved tutorial step: the tutorial entity's, else the account's copy.
    /// </summary>
    public int GetTutorialStep()
    {
        CTutorial lTutorial = GetFirstOwned<CTutorial>();
        if (lTutorial != null && lTutorial.dTutorial != null)
        {
            return lTutorial.CurrentStep;
        }

        CPlayer lPlayer = GetAccountComponent<CPlayer>();
        return lPlayer != null ? lPlayer.TutorialProgression : 0;
    }

    public void SaveStep(int aStep)
    {
        SetLocalTutorialStep(aStep);
        Singleton<ModuleManager>.Instance.GetModule<TutorialModule>().UpdateTutorialProgression(aStep);
    }

    /// <summary>
    /// Marks the tutorial done locally; TutorialManager.Skip, which follows, sends the step.
    /// </summary>
    public void SkipTutorial()
    {
        SetLocalTutorialStep((int)TutorialManager.ETutorialStep.STEP_DONE);
    }

    /// <summary>
    /// The server builds the faction's starter deck, cards and trainer; aCallback runs once they
    /// are rebuilt.
    /// </summary>
    public void SelectFaction(EFaction aFaction, Action aCallback)
    {
        Singleton<ModuleManager>.Instance.GetModule<DeckModule>().SelectFaction((int)aFaction, aCallback);
    }

    public void UpdatePlayerName(string aPlayerName)
    {
        CPlayer lPlayer = GetAccountComponent<CPlayer>();
        if (lPlayer != null)
        {
            lPlayer.PlayerName = aPlayerName;
        }
        Singleton<ModuleManager>.Instance.GetModule<PlayerModule>().UpdatePlayerName(aPlayerName);
    }

    /// <summary>
    /// The server stores the version and grants the update reward in hard currency, which is
    /// added here too (the update popup animates it in).
    /// </summary>
    public void UpdatePlayerVersion(string aVersion)
    {
        CPlayer lPlayer = GetAccountComponent<CPlayer>();
        if (lPlayer != null)
        {
            lPlayer.VersionNumber = aVersion;
        }
        AddCurrency(ECurrency.HARD, MonoSingleton<ParameterManager>.Instance.GetUpdateRewardQuantity());
        Singleton<ModuleManager>.Instance.GetModule<PlayerModule>().UpdatePlayerVersion(aVersion);
    }

    private void SetLocalTutorialStep(int aStep)
    {
        CTutorial lTutorial = GetFirstOwned<CTutorial>();
        if (lTutorial != null && lTutorial.dTutorial != null)
        {
            lTutorial.CurrentStep = aStep;
        }

        CPlayer lPlayer = GetAccountComponent<CPlayer>();
        if (lPlayer != null)
        {
            lPlayer.TutorialProgression = aStep;
        }
    }

    #endregion

    #region Currency and energy

    public long GetCurrencyAmount(ECurrency aCurrency)
    {
        CCurrency lCurrency = GetCurrencyByType(aCurrency);
        return lCurrency != null ? lCurrency.Quantity : 0;
    }

    public CCurrency GetCurrencyByType(ECurrency aCurrency)
    {
        List<CCurrency> lCurrencies = GetOwned<CCurrency>();
        for (int i = 0; i < lCurrencies.Count; i++)
        {
            if (lCurrencies[i].dCurrency != null && lCurrencies[i].Type == (int)aCurrency)
            {
                return lCurrencies[i];
            }
        }
        return null;
    }

    /// <summary>
    /// True when part of the balance was bought with real money.
    /// </summary>
    public bool HasPremiumCurrency(ECurrency aCurrency)
    {
        CCurrency lCurrency = GetCurrencyByType(aCurrency);
        return lCurrency != null && lCurrency.PremiumQuantity > 0;
    }

    /// <summary>
    /// Converts aQuantityUsed of aCurrencyUsed into aQuantityAdded of aCurrencyAdded.
    /// </summary>
    public void BuyCurrency(ECurrency aCurrencyUsed, ECurrency aCurrencyAdded, int aQuantityUsed, int aQuantityAdded)
    {
        AddCurrency(aCurrencyUsed, -aQuantityUsed);
        AddCurrency(aCurrencyAdded, aQuantityAdded);
        Singleton<ModuleManager>.Instance.GetModule<CurrencyModule>().BuyCurrency((int)aCurrencyUsed, (int)aCurrencyAdded, aQuantityUsed, aQuantityAdded);
        MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnCurrencyUpdated);
    }

    public int GetEnergyAmount()
    {
        CEnergy lEnergy = GetFirstOwned<CEnergy>();
        return lEnergy != null && lEnergy.dEnergy != null ? lEnergy.Quantity : 0;
    }

    /// <summary>
    /// Time of the last refill, in milliseconds.
    /// </summary>
    public long GetLastEnergyRefill()
    {
        CEnergy lEnergy = GetFirstOwned<CEnergy>();
        return lEnergy != null && lEnergy.dEnergy != null ? lEnergy.LastRefillTime : 0;
    }

    /// <summary>
    /// One refill step, as the server counts it: one point more and the refill time moves one
    /// interval on, or to now once the energy is full.
    /// </summary>
    public void IncreaseEnergy()
    {
        CEnergy lEnergy = GetFirstOwned<CEnergy>();
        if (lEnergy == null || lEnergy.dEnergy == null)
        {
            return;
        }

        lEnergy.Quantity++;
        if (lEnergy.Quantity >= MonoSingleton<ParameterManager>.Instance.GetMaximumEnergy())
        {
            lEnergy.LastRefillTime = GachaTimeUtils.ServerTime * 1000L;
        }
        else
        {
            lEnergy.LastRefillTime += MonoSingleton<ParameterManager>.Instance.GetEnergyRefillSecondsTimer() * 1000L;
        }
    }

    /// <summary>
    /// Buys aQuantity energy at the configured hard currency price per point. False, and nothing
    /// is sent, when the hard currency does not cover it.
    /// </summary>
    public bool BuyEnergy(int aQuantity)
    {
        if (aQuantity <= 0)
        {
            return false;
        }

        long lCost = (long)aQuantity * MonoSingleton<ParameterManager>.Instance.GetEnergyCost();
        if (GetCurrencyAmount(ECurrency.HARD) < lCost)
        {
            return false;
        }

        AddCurrency(ECurrency.HARD, -lCost);
        CEnergy lEnergy = GetFirstOwned<CEnergy>();
        if (lEnergy != null && lEnergy.dEnergy != null)
        {
            lEnergy.Quantity += aQuantity;
        }
        Singleton<ModuleManager>.Instance.GetModule<EnergyModule>().BuyEnergy(aQuantity);
        MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnEnergyUpdated);
        MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnCurrencyUpdated);
        return true;
    }

    /// <summary>
    /// Adds aAmount (negative to spend) to the local balance; a purchase made with real money is
    /// the caller's business (it is not premium here).
    /// </summary>
    private void AddCurrency(ECurrency aCurrency, long aAmount)
    {
        CCurrency lCurrency = GetCurrencyByType(aCurrency);
        if (lCurrency == null)
        {
            return;
        }

        lCurrency.Quantity += aAmount;
        if (aAmount > 0)
        {
            lCurrency.AllTimeQuantity += aAmount;
        }
    }

    /// <summary>
    /// Energy spent by the server when it prepares a PvE combat (tutorial pools are free). From
    /// full energy the refill time starts now.
    /// </summary>
    private void SpendEnergy(int aAmount)
    {
        CEnergy lEnergy = GetFirstOwned<CEnergy>();
        if (lEnergy == null || lEnergy.dEnergy == null || aAmount <= 0)
        {
            return;
        }

        if (lEnergy.Quantity >= MonoSingleton<ParameterManager>.Instance.GetMaximumEnergy())
        {
            lEnergy.LastRefillTime = GachaTimeUtils.ServerTime * 1000L;
        }
        lEnergy.Quantity = Math.Max(0, lEnergy.Quantity - aAmount);
        MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnEnergyUpdated);
    }

    #endregion

    #region Shop

    public List<Shop> GetAllShopGroup()
    {
        return Singleton<TemplateManager>.Instance.TemplateCache.GetByType<Shop>();
    }

    /// <summary>
    /// The shop's items, in its list's order; unknown ids are skipped.
    /// </summary>
    public List<ShopItem> GetShopItemFromShop(Shop aShop)
    {
        return LookUpIds(aShop != null ? aShop.shopItemIdList : null, GetShopItemByTemplateId);
    }

    /// <summary>
    /// What each id of the list finds, in the list's order; ids that find nothing are skipped.
    /// </summary>
    private static List<T> LookUpIds<TId, T>(List<TId> aIds, Func<TId, T> aLookUp) where T : class
    {
        List<T> lItems = new List<T>();
        if (aIds == null)
        {
            return lItems;
        }

        for (int i = 0; i < aIds.Count; i++)
        {
            T lItem = aLookUp(aIds[i]);
            if (lItem != null)
            {
                lItems.Add(lItem);
            }
        }
        return lItems;
    }

    /// <summary>
    /// Every soft currency pack, cheapest first.
    /// </summary>
    public List<ShopItem> GetSoftCurrencyPack()
    {
        return Singleton<TemplateManager>.Instance.TemplateCache.GetByType<ShopItem>()
            .Where(aItem => aItem.itemType == (int)EItemType.SOFT_CURRENCY)
            .OrderBy(aItem => aItem.currencyCost)
            .ToList();
    }

    public ShopItem GetShopItemByTemplateId(string aShopItemTemplateId)
    {
        return Singleton<TemplateManager>.Instance.GetTemplate<ShopItem>(aShopItemTemplateId);
    }

    /// <summary>
    /// Pays the package in its currency (real money is paid to the store, after its receipt
    /// check, before this is called) and adds the currency it holds.
    /// </summary>
    public void BuyItem(ToaStore.SPackageInfo aPackage)
    {
        if (aPackage.mCurrencyType != ECurrency.REAL)
        {
            AddCurrency(aPackage.mCurrencyType, -aPackage.mCost);
        }

        switch (aPackage.mItemType)
        {
            case EItemType.SOFT_CURRENCY:
                AddCurrency(ECurrency.SOFT, aPackage.mQuantity);
                break;
            case EItemType.HARD_CURRENCY:
                AddCurrency(ECurrency.HARD, aPackage.mQuantity);
                if (aPackage.mCurrencyType == ECurrency.REAL)
                {
                    CCurrency lHard = GetCurrencyByType(ECurrency.HARD);
                    if (lHard != null)
                    {
                        lHard.PremiumQuantity += aPackage.mQuantity;
                    }
                }
                break;
        }

        Singleton<ModuleManager>.Instance.GetModule<ShopModule>().BuyItem(aPackage.mShopItemTemplateId);
    }

    /// <summary>
    /// Buys a loot left on the field after a lost PvE combat. The reply rebuilds the card or
    /// currency won; the price is paid here because the paid currency is not sent back with a
    /// card.
    /// </summary>
    public void BuyLoot(string aLootTemplateId, int aCost, ECurrency aCurrency)
    {
        AddCurrency(aCurrency, -aCost);
        Singleton<ModuleManager>.Instance.GetModule<ShopModule>().BuyLoot(aLootTemplateId, aCost, (int)aCurrency);
    }

    #endregion

    #region Cards

    public List<CCard> GetAllCards()
    {
        return GetOwned<CCard>();
    }

    public List<TCard> GetAllCardTemplates()
    {
        return Singleton<TemplateManager>.Instance.TemplateCache.GetByType<TCard>();
    }

    public TCard GetCardTemplate(string aCardTemplateId)
    {
        return Singleton<TemplateManager>.Instance.GetTemplate<TCard>(aCardTemplateId);
    }

    /// <summary>
    /// The owned card of each template id of the list that the player has.
    /// </summary>
    public Dictionary<string, CCard> GetCardsByTemplateId(List<string> aCardTemplateIds)
    {
        Dictionary<string, CCard> lCards = new Dictionary<string, CCard>();
        List<CCard> lOwned = GetAllCards();
        for (int i = 0; i < lOwned.Count; i++)
        {
            string lTemplateId = lOwned[i].GetComponent<SnowstormView>().TemplateId;
            if (lTemplateId != null && aCardTemplateIds.Contains(lTemplateId) && !lCards.ContainsKey(lTemplateId))
            {
                lCards.Add(lTemplateId, lOwned[i]);
            }
        }
        return lCards;
    }

    /// <summary>
    /// A card template's rarity field holds its CardRarity template id.
    /// </summary>
    public CardRarity GetCardRarity(string aCardRarityId)
    {
        return Singleton<TemplateManager>.Instance.GetTemplate<CardRarity>(aCardRarityId);
    }

    public ERarity GetRarity(TCard aCard)
    {
        CardRarity lRarity = GetCardRarity(aCard.rarity);
        return lRarity != null ? GetRarityByName(lRarity.Name) : ERarity.COMMON;
    }

    /// <summary>
    /// CardRarity names ("common", "rare", "epic", "legendary", "starter") name the ERarity
    /// members.
    /// </summary>
    public ERarity GetRarityByName(string aRarityName)
    {
        ERarity lRarity;
        if (!string.IsNullOrEmpty(aRarityName) && Enum.TryParse(aRarityName.Trim(), true, out lRarity))
        {
            return lRarity;
        }

        Debug.LogWarning("DataManager: unknown card rarity name '" + aRarityName + "', read as COMMON.");
        return ERarity.COMMON;
    }

    /// <summary>
    /// The card templates the player has looked at (a shared list: add to it through
    /// UpdateCardListSeenStatus).
    /// </summary>
    public List<string> GetCardTemplateListSeen()
    {
        CPlayer lPlayer = GetAccountComponent<CPlayer>();
        if (lPlayer == null)
        {
            return new List<string>();
        }
        if (lPlayer.CardTemplateSeen == null)
        {
            lPlayer.CardTemplateSeen = new List<string>();
        }
        return lPlayer.CardTemplateSeen;
    }

    /// <summary>
    /// Records a card template as seen; only the first time is sent.
    /// </summary>
    public void UpdateCardListSeenStatus(string aCardTemplateId)
    {
        List<string> lSeen = GetCardTemplateListSeen();
        if (lSeen.Contains(aCardTemplateId))
        {
            return;
        }

        lSeen.Add(aCardTemplateId);
        Singleton<ModuleManager>.Instance.GetModule<CardModule>().UpdateCardListSeenStatus(aCardTemplateId);
    }

    /// <summary>
    /// Templates the player owns (at least one copy) and has not looked at yet.
    /// </summary>
    public int GetCardUnseenCount()
    {
        List<string> lSeen = GetCardTemplateListSeen();
        HashSet<string> lUnseen = new HashSet<string>();
        List<CCard> lCards = GetAllCards();
        for (int i = 0; i < lCards.Count; i++)
        {
            string lTemplateId = lCards[i].GetComponent<SnowstormView>().TemplateId;
            if (lCards[i].Quantity > 0 && !string.IsNullOrEmpty(lTemplateId) && !lSeen.Contains(lTemplateId))
            {
                lUnseen.Add(lTemplateId);
            }
        }
        return lUnseen.Count;
    }

    /// <summary>
    /// Copies above each card's deck limit (the ones SellExtraCards sells).
    /// </summary>
    public int GetExtraCardsCount()
    {
        int lCount = 0;
        List<CCard> lCards = GetAllCards();
        for (int i = 0; i < lCards.Count; i++)
        {
            CardRarity lRarity = GetCardRarity(lCards[i].Rarity);
            if (lRarity != null && lCards[i].Quantity > lRarity.maxLimitationInDeck)
            {
                lCount += lCards[i].Quantity - lRarity.maxLimitationInDeck;
            }
        }
        return lCount;
    }

    /// <summary>
    /// Distinct templates of the faction the player has at least one copy of.
    /// </summary>
    public int GetUniqueCardsOwnedByFaction(EFaction aFaction)
    {
        HashSet<string> lTemplates = new HashSet<string>();
        List<CCard> lCards = GetAllCards();
        for (int i = 0; i < lCards.Count; i++)
        {
            TCard lTemplate = lCards[i].TCard;
            if (lTemplate != null && lCards[i].Quantity > 0 && (EFaction)lTemplate.faction == aFaction)
            {
                lTemplates.Add(lTemplate.Id);
            }
        }
        return lTemplates.Count;
    }

    /// <summary>
    /// Card templates of the faction.
    /// </summary>
    public int GetTotalCardsByFaction(EFaction aFaction)
    {
        return GetAllCardTemplates().Count(aCard => (EFaction)aCard.faction == aFaction);
    }

    /// <summary>
    /// A card's deck list holds a deck's id once per copy in it, so the most copies used by one
    /// deck is the highest count of one id.
    /// </summary>
    public int GetMaxUsedQtyInDecks(List<EntityId> aDeckList)
    {
        if (aDeckList == null || aDeckList.Count == 0)
        {
            return 0;
        }
        return aDeckList.GroupBy(aDeckId => aDeckId).Max(aGroup => aGroup.Count());
    }

    /// <summary>
    /// Sells one copy for the rarity's sell price (a card may go down to 0 copies).
    /// </summary>
    public void SellCard(CCard aCard)
    {
        if (aCard == null || aCard.Quantity <= 0)
        {
            return;
        }

        aCard.Quantity--;
        CardRarity lRarity = GetCardRarity(aCard.Rarity);
        if (lRarity != null)
        {
            AddCurrency(ECurrency.SOFT, lRarity.sellGold);
        }
        Singleton<ModuleManager>.Instance.GetModule<CardModule>().SellCard(aCard.GetId());
    }

    /// <summary>
    /// Sells mCount copies of each card, in one request.
    /// </summary>
    public void SellCards(List<CCardInventory.SellCardStruct> aSoldCards)
    {
        Dictionary<EntityId, int> lSold = new Dictionary<EntityId, int>();
        for (int i = 0; i < aSoldCards.Count; i++)
        {
            CCard lCard = aSoldCards[i].mCard;
            int lCount = Math.Min(aSoldCards[i].mCount, lCard.Quantity);
            if (lCount <= 0)
            {
                continue;
            }

            lCard.Quantity -= lCount;
            CardRarity lRarity = GetCardRarity(lCard.Rarity);
            if (lRarity != null)
            {
                AddCurrency(ECurrency.SOFT, (long)lRarity.sellGold * lCount);
            }

            EntityId lId = lCard.GetId();
            int lPrevious;
            lSold.TryGetValue(lId, out lPrevious);
            lSold[lId] = lPrevious + lCount;
        }

        if (lSold.Count > 0)
        {
            Singleton<ModuleManager>.Instance.GetModule<CardModule>().SellExtraCards(lSold);
        }
    }

    /// <summary>
    /// Trains the card one level up for aCost soft currency.
    /// </summary>
    public void UpdateCardLevel(CCard aCard, int aCost)
    {
        aCard.Level++;
        AddCurrency(ECurrency.SOFT, -aCost);
        Singleton<ModuleManager>.Instance.GetModule<CardModule>().UpdateCardLevel(aCard.GetId());
        MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnCurrencyUpdated);
    }

    #endregion

    #region Decks and trainers

    /// <summary>
    /// The player's saved decks, oldest first. A deck with no trainer is a draft the deck editor
    /// has not saved (saving sets its trainer), so it is left out.
    /// </summary>
    public List<CDeck> GetAllDecks()
    {
        return GetOwned<CDeck>()
            .Where(aDeck => aDeck.dDeck != null && aDeck.TrainerId != null && aDeck.TrainerId != EntityId.EMPTY)
            .OrderBy(aDeck => aDeck.CreationDate)
            .ToList();
    }

    /// <summary>
    /// The entities of the deck's cards, one per copy, in the deck's order; ids no longer known
    /// are skipped.
    /// </summary>
    public List<IEntity> GetCardListFromDeck(CDeck aDeck)
    {
        return LookUpIds(aDeck != null ? aDeck.CardList : null, aId =>
        {
            IEntity lEntity = GetLiveEntity(aId);
            return lEntity != null && lEntity.GetComponentByType<CCard>() != null ? lEntity : null;
        });
    }

    /// <summary>
    /// A deck's faction is its trainer's (Invalid when the trainer is unknown).
    /// </summary>
    public EFaction GetDeckFaction(CDeck aDeck)
    {
        CTrainer lTrainer = aDeck != null ? GetTrainerByEntityId(aDeck.TrainerId) : null;
        return lTrainer != null ? (EFaction)lTrainer.Faction : EFaction.Invalid;
    }

    public DeckConfiguration GetDeckModuleConfiguration()
    {
        List<DeckConfiguration> lConfigurations = Singleton<TemplateManager>.Instance.TemplateCache.GetByType<DeckConfiguration>();
        return lConfigurations.Count > 0 ? lConfigurations[0] : null;
    }

    public IADeck GetDeckTemplate(string aDeckTemplateId)
    {
        return Singleton<TemplateManager>.Instance.GetTemplate<IADeck>(aDeckTemplateId);
    }

    public CTrainer GetTrainerByEntityId(EntityId aTrainerId)
    {
        IEntity lEntity = GetLiveEntity(aTrainerId);
        return lEntity != null ? lEntity.GetComponentByType<CTrainer>() : null;
    }

    public List<TTrainer> GetAllTrainerTemplates()
    {
        return Singleton<TemplateManager>.Instance.TemplateCache.GetByType<TTrainer>();
    }

    public List<CTrainer> GetAllTrainers()
    {
        return GetOwned<CTrainer>();
    }

    /// <summary>
    /// The server charges the trainer's price in hard currency and sends back the new trainer;
    /// the price is taken here when it arrives, before aCallback gets the trainer.
    /// </summary>
    public void UnlockTrainer(string aTrainerTemplateId, Action<CTrainer> aCallback)
    {
        Singleton<ModuleManager>.Instance.GetModule<TrainerModule>().UnlockTrainer(aTrainerTemplateId, aTrainer =>
        {
            TTrainer lTemplate = Singleton<TemplateManager>.Instance.GetTemplate<TTrainer>(aTrainerTemplateId);
            if (lTemplate != null)
            {
                AddCurrency(ECurrency.HARD, -lTemplate.hardCurrencyPrice);
                MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnCurrencyUpdated);
            }

            if (aCallback != null)
            {
                aCallback(aTrainer);
            }
        });
    }

    #endregion

    #region Battle

    public ActorTemplate GetActorTemplate(string aActorTemplateId)
    {
        return Singleton<TemplateManager>.Instance.GetTemplate<ActorTemplate>(aActorTemplateId);
    }

    public SpellTemplate GetSpellTemplate(string aSpellTemplateId)
    {
        return Singleton<TemplateManager>.Instance.GetTemplate<SpellTemplate>(aSpellTemplateId);
    }

    /// <summary>
    /// The behaviour used when the match names none: the first AI template.
    /// </summary>
    public AiTemplate GetAiTemplate()
    {
        List<AiTemplate> lTemplates = Singleton<TemplateManager>.Instance.TemplateCache.GetByType<AiTemplate>();
        return lTemplates.Count > 0 ? lTemplates[0] : null;
    }

    /// <summary>
    /// The named behaviour, else the default one.
    /// </summary>
    public AiTemplate GetAiTemplate(string aAiTemplateId)
    {
        AiTemplate lTemplate = Singleton<TemplateManager>.Instance.GetTemplate<AiTemplate>(aAiTemplateId);
        return lTemplate ?? GetAiTemplate();
    }

    public List<Essence> GetEssenceTemplates()
    {
        return Singleton<TemplateManager>.Instance.TemplateCache.GetByType<Essence>();
    }

    public Loot GetLootTemplate(string aLootTemplateId)
    {
        return Singleton<TemplateManager>.Instance.GetTemplate<Loot>(aLootTemplateId);
    }

    /// <summary>
    /// The number of cards a pack gives: its pick quantity of highest weight (the larger one on a
    /// tie).
    /// </summary>
    public int GetGachaCardQuantityFromLootPickId(string aLootPickId)
    {
        LootPick lPick = Singleton<TemplateManager>.Instance.GetTemplate<LootPick>(aLootPickId);
        if (lPick == null || lPick.pickQuantityList == null || lPick.pickQuantityList.Count == 0)
        {
            return 0;
        }

        PickQuantity lBest = lPick.pickQuantityList
            .Where(aPick => aPick != null)
            .OrderByDescending(aPick => aPick.weight)
            .ThenByDescending(aPick => aPick.quantity)
            .FirstOrDefault();
        return lBest != null ? lBest.quantity : 0;
    }

    /// <summary>
    /// The PvE pools of the level selection: every pool but the tutorial's.
    /// </summary>
    public List<PveCombatPool> GetValidPvePool()
    {
        return Singleton<TemplateManager>.Instance.TemplateCache.GetByType<PveCombatPool>()
            .Where(aPool => !aPool.isFromTutorial)
            .ToList();
    }

    /// <summary>
    /// The server takes the pool's energy when it prepares the combat (tutorial pools are free);
    /// the same is taken here when the combat arrives, before aCallback.
    /// </summary>
    public void StartPVEMatch(Action<PveCombat, CombatInfo> aCallback, PveCombatPool aCombatPool)
    {
        Singleton<ModuleManager>.Instance.GetModule<PveModule>().StartPveCombat((aCombat, aInfo) =>
        {
            if (!aCombatPool.isFromTutorial)
            {
                SpendEnergy(aCombatPool.energyCost);
            }

            if (aCallback != null)
            {
                aCallback(aCombat, aInfo);
            }
        }, aCombatPool.Id);
    }

    public void CompletePveFight(Action<GameReward> aCallback, bool aVictory)
    {
        Singleton<ModuleManager>.Instance.GetModule<PveModule>().CompletePveCombat(aCallback, aVictory);
    }

    public void EnterMatchmaking(Action<MatchmakingModule.MatchInfo> aCallback, EntityId aDeckId)
    {
        Singleton<ModuleManager>.Instance.GetModule<MatchmakingModule>().StartMatchmaking(aCallback, aDeckId);
    }

    public void CompletePvpFight(Action<GameReward> aCallback, EMatchResult aMatchResult)
    {
        Singleton<ModuleManager>.Instance.GetModule<PvpModule>().CompletePvpFight(aCallback, aMatchResult);
    }

    /// <summary>
    /// Loads an opponent's deck, cards and trainer. They are kept apart from the player's own
    /// until RemoveOpponentDeckFromCache with the opponent's account id (the deck's owner).
    /// </summary>
    public void LoadOpponentDeckByDatabaseId(string aDeckDatabaseId, Action<OpponentData> aCallback)
    {
        Singleton<ModuleManager>.Instance.GetModule<DeckModule>().GetOpponentDeck(aDeckDatabaseId, aOpponentData =>
        {
            RecordOpponentEntities(aOpponentData);
            if (aCallback != null)
            {
                aCallback(aOpponentData);
            }
        });
    }

    /// <summary>
    /// Drops the entities loaded for the opponent aOpponentId: out of the entity cache, their
    /// objects destroyed.
    /// </summary>
    public void RemoveOpponentDeckFromCache(EntityId aOpponentId)
    {
        EntityId lKey = aOpponentId ?? EntityId.EMPTY;
        List<EntityId> lIds;
        if (!mOpponentEntities.TryGetValue(lKey, out lIds))
        {
            return;
        }

        mOpponentEntities.Remove(lKey);
        for (int i = 0; i < lIds.Count; i++)
        {
            IEntity lEntity = Singleton<EntityCache>.Instance.Get(lIds[i]);
            Singleton<EntityCache>.Instance.Remove(lIds[i]);
            Component lComponent = lEntity as Component;
            if (lComponent != null)
            {
                Destroy(lComponent.gameObject);
            }
        }
    }

    public DPvpStats GetPVPStats()
    {
        CPvpStats lStats = GetFirstOwned<CPvpStats>();
        return lStats != null ? lStats.dPvpStats : null;
    }

    /// <summary>
    /// How far aRating is through aRank, as the rank circle's fill: each rank spans 0.88 of the
    /// circle from 0.06 (its score to reach) to 0.94 (the next rank's). The best rank shows full.
    /// </summary>
    public float GetRankProgression(double aRating, int aRank)
    {
        const float FILL_START = 0.06f;
        const float FILL_RANGE = 0.88f;

        ParameterManager lParameters = MonoSingleton<ParameterManager>.Instance;
        int lRankScore = lParameters.GetRatingToReachRank(aRank);
        int lNextRankScore = lParameters.GetRatingToReachRank(aRank + 1);
        if (lRankScore < 0 || lNextRankScore < 0 || lNextRankScore <= lRankScore)
        {
            return aRank >= lParameters.GetBestPvpRank() ? FILL_START + FILL_RANGE : FILL_START;
        }

        double lProgress = (aRating - lRankScore) / (lNextRankScore - lRankScore);
        return FILL_START + FILL_RANGE * Mathf.Clamp01((float)lProgress);
    }

    private void RecordOpponentEntities(OpponentData aOpponentData)
    {
        if (aOpponentData == null || aOpponentData.deck == null)
        {
            return;
        }

        EntityId lOwner = aOpponentData.deck.ownerId ?? EntityId.EMPTY;
        EntityId lAccountId = GetLoggedAccountId();
        if (lAccountId != null && lOwner == lAccountId)
        {
            // The player's own deck: nothing to keep apart.
            return;
        }

        List<EntityId> lIds;
        if (!mOpponentEntities.TryGetValue(lOwner, out lIds))
        {
            lIds = new List<EntityId>();
            mOpponentEntities.Add(lOwner, lIds);
        }

        List<TransportEntity> lEntities = new List<TransportEntity>();
        if (aOpponentData.cardList != null)
        {
            lEntities.AddRange(aOpponentData.cardList);
        }
        lEntities.Add(aOpponentData.deck);
        lEntities.Add(aOpponentData.trainer);

        for (int i = 0; i < lEntities.Count; i++)
        {
            if (lEntities[i] != null && lEntities[i].id != null && !lIds.Contains(lEntities[i].id))
            {
                lIds.Add(lEntities[i].id);
            }
        }
    }

    #endregion

    #region Entities

    private IEntity GetLoggedAccount()
    {
        if (!Singleton<ModuleManager>.Instance.IsModuleRegistered<AuthenticationModule>())
        {
            return null;
        }
        return Singleton<ModuleManager>.Instance.GetModule<AuthenticationModule>().LoggedAccount;
    }

    private EntityId GetLoggedAccountId()
    {
        IEntity lAccount = GetLoggedAccount();
        return lAccount != null ? lAccount.Id : null;
    }

    /// <summary>
    /// A component of the logged account's entity (CPlayer, CLevel); null before login.
    /// </summary>
    private T GetAccountComponent<T>() where T : class
    {
        IEntity lAccount = GetLoggedAccount();
        return lAccount != null ? lAccount.GetComponentByType<T>() : null;
    }

    /// <summary>
    /// The cached entity of the id, unless its object was destroyed.
    /// </summary>
    private IEntity GetLiveEntity(EntityId aId)
    {
        if (aId == null || aId == EntityId.EMPTY)
        {
            return null;
        }

        IEntity lEntity = Singleton<EntityCache>.Instance.Get(aId);
        UnityEngine.Object lObject = lEntity as UnityEngine.Object;
        if (lEntity == null || (lObject is object && lObject == null))
        {
            return null;
        }
        return lEntity;
    }

    /// <summary>
    /// The components of type T on the entities the modules rebuilt (every entity object lives
    /// in the scene under the Snowstorm collections), less the ones loaded for an opponent.
    /// </summary>
    private List<T> GetOwned<T>() where T : Component
    {
        List<T> lResult = new List<T>();
        T[] lFound = UnityEngine.Object.FindObjectsOfType<T>();
        for (int i = 0; i < lFound.Length; i++)
        {
            SnowstormView lView = lFound[i].GetComponent<SnowstormView>();
            // A re-login clears the entity cache and rebuilds the entities; the old copies are left out.
            IEntity lCached = lView != null && lView.Id != null ? Singleton<EntityCache>.Instance.Get(lView.Id) : null;
            if (lView != null && !IsOpponentEntity(lView.Id) && (lCached == null || ReferenceEquals(lCached, lView)))
            {
                lResult.Add(lFound[i]);
            }
        }
        return lResult;
    }

    private T GetFirstOwned<T>() where T : Component
    {
        List<T> lOwned = GetOwned<T>();
        return lOwned.Count > 0 ? lOwned[0] : null;
    }

    private bool IsOpponentEntity(EntityId aId)
    {
        if (aId == null)
        {
            return false;
        }

        foreach (List<EntityId> lIds in mOpponentEntities.Values)
        {
            if (lIds.Contains(aId))
            {
                return true;
            }
        }
        return false;
    }

    #endregion
}
