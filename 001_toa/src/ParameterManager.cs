/*
 * Holds one instance of each game configuration template and exposes their values through getter
 * methods for camera, combat, inventory, deck, energy, currency, PvP, spin, tutorial and player
 * progression code. LoadConfigurations fills every field from the template cache and must run
 * before any getter, because each field starts null and the getters read it without checking. Most
 * getters return one configuration field as it is. The rest search a configured list and return a
 * fallback value (-1, 0, a zero vector or null) when nothing matches. For Elo ranks, that search
 * resolves ids through TemplateManager, and GetNumberOfDeckUnlocked also reads the logged-in
 * account's level from the authentication module.
 */
using UnityEngine;
using System.Collections.Generic;
using FrimaEngine;
using allalor.common.patterns;
using com.garrarel.snowstorm.core;
using com.garrarel.snowstorm.core.module;
using com.garrarel.snowstorm.template;
using com.garrarel.snowstorm.toa.module.deck.configuration;
using com.garrarel.snowstorm.toa.module.deck.component.data;
using com.garrarel.entitysystem.entity;
using com.garrarel.snowstorm.toa.module.pvp.configuration;
using com.garrarel.snowstorm.toa.module.authentication;
using com.garrarel.snowstorm.toa.module.authentication.component;
using com.garrarel.snowstorm.toa.module.inventory.configuration;
using com.garrarel.snowstorm.toa.module.game.configuration;
using com.garrarel.snowstorm.toa.module.energy.configuration;
using com.garrarel.snowstorm.toa.module.tutorial.configuration;
using com.garrarel.snowstorm.toa.module.player.configuration;
using com.garrarel.snowstorm.toa.module.pve.component.data;
using com.garrarel.snowstorm.toa.module.gacha.configuration;
using com.garrarel.snowstorm.toa.module.currency.configuration;

/// <summary>
/// Init does nothing, so creating the singleton loads no configuration; LoadConfigurations has to
/// be called separately.
/// </summary>
public class ParameterManager : MonoSingleton<ParameterManager> {

    /// <summary>
    /// Each field holds the first cached template of its type and stays null until
    /// LoadConfigurations assigns it.
    /// </summary>
    private CurrencyConfiguration mCurrencyConfiguration;
    private DeckConfiguration mDeckConfiguration;
    private EnergyConfiguration mEnergyConfiguration;
    private GachaConfiguration mGachaConfiguration;
    private GameConfiguration mGameConfiguration;
    private InventoryConfiguration mInventoryConfiguration;
    private PlayerConfiguration mPlayerConfiguration;
    private PvpConfiguration mPvpConfiguration;
    private SpinConfiguration mSpinConfiguration;
    private TutorialConfiguration mTutorialConfiguration;

    public GameConfiguration GameConfig
    {
        get
        {
            return mGameConfiguration;
        }
    }

    /// <summary>
    /// Resolves every id in eloRankList through TemplateManager and keeps the largest rank value.
    /// The result starts at 0, so an empty list or ranks that are all 0 or below give 0. For
    /// example, ranks 3, 7 and 5 return 7.
    /// </summary>
    public int GetBestPvpRank() {
        int lBestRank = 0;

        for (int lEloIndex = 0; lEloIndex < mPvpConfiguration.eloRankList.Count; lEloIndex++) {
            EloRank lEloRank =
                Singleton<TemplateManager>.Instance.GetTemplate<EloRank>(mPvpConfiguration.eloRankList[lEloIndex]);

            if (lEloRank.rank > lBestRank) {
                lBestRank = lEloRank.rank;
            }
        }

        return lBestRank;
    }

    public float GetCameraActorOffset()
    {
        return mGameConfiguration.cameraActorOffset;
    }

    public float GetCameraAutoSpeed()
    {
        return mGameConfiguration.cameraAutoSpeed;
    }

    public int GetMassSellDooberQty()
    {
        return mInventoryConfiguration.sellDoobersQuantity;
    }

    public float GetCameraEdgeOffset()
    {
        return mGameConfiguration.cameraEdgeOffset;
    }

    public float GetCameraAutoDelay()
    {
        return mGameConfiguration.cameraAutoDelay;
    }

    public float GetCameraEdgeSpeed()
    {
        return mGameConfiguration.cameraEdgeSpeed;
    }

    public float GetCameraManualSpeed()
    {
        return mGameConfiguration.cameraManualSpeed;
    }

    public float GetCameraThreshold()
    {
        return mGameConfiguration.cameraThreshold;
    }

    public int GetCardDrawCost()
    {
        return mGameConfiguration.cardDrawCost;
    }

    public int GetCardHandMaxQty()
    {
        return mGameConfiguration.cardHandMaxQty;
    }

    public bool IsAppRatingEnabled()
    {
        return mGameConfiguration.appRatingEnabled;
    }

    /// <summary>
    /// Searches the unlock entries by their deckIndex field, not by list position, and returns the
    /// first match's unlock level. Returns -1 when no entry names that deck.
    /// </summary>
    public int GetDeckLevelRequirement(int anIndex)
    {
        List<DeckUnlock> lUnlockerList = mDeckConfiguration.deckUnlockList;

        for (int lIndex = 0; lIndex < lUnlockerList.Count; lIndex++)
        {
            if (lUnlockerList[lIndex].deckIndex == anIndex)
            {
                return lUnlockerList[lIndex].unlockLevel;
            }
        }

        return -1;
    }

    /// <summary>
    /// Values come straight from GameConfiguration. Any enum value not listed here returns 0.
    /// </summary>
    public int GetDropRate(EDropType aType)
    {
        switch (aType)
        {
            case EDropType.COMMON:
                return mGameConfiguration.commonDropPercentage;
            case EDropType.RARE:
                return mGameConfiguration.rareDropPercentage;
            case EDropType.EPIC:
                return mGameConfiguration.epicDropPercentage;
            case EDropType.LEGENDARY:
                return mGameConfiguration.legendaryDropPercentage;
            case EDropType.COIN:
                return mGameConfiguration.coinDropPercentage;
            default:
                return 0;
        }
    }

    public int GetEnergyCost()
    {
        return mEnergyConfiguration.hardCurrencyCost;
    }

    public int GetEnergyRefillSecondsTimer()
    {
        return mEnergyConfiguration.secondsBeforeRefill;
    }

    /// <summary>
    /// Counts the configured essence filter buttons; it does not return an essence value.
    /// </summary>
    public int GetEssenceFilterLength()
    {
        return mInventoryConfiguration.essenceBtnList.Count;
    }

    public float GetEssenceStart()
    {
        return mGameConfiguration.essenceStart;
    }

    public int GetFilterCardLevelMax()
    {
        return mInventoryConfiguration.levelMax;
    }

    public int GetFilterEssenceMax()
    {
        return mInventoryConfiguration.essenceMax;
    }

    public int GetHandStart()
    {
        return mGameConfiguration.handStart;
    }

    public int GetHardToSoftCurrencyConversion()
    {
        return mCurrencyConfiguration.hardToSoftCurrencyConversion;
    }

    public int GetLeaderboardLimit() {
        return mPvpConfiguration.hidenLeaderboardLimit;
    }

    public int GetLevelFilterLength()
    {
        return mInventoryConfiguration.levelBtnList.Count;
    }

    /// <summary>
    /// Returns the configured maximum number of cards in a fusion; nothing here enforces that
    /// limit.
    /// </summary>
    public int GetMaxCardsInFusion()
    {
        return mInventoryConfiguration.maxCardNumberForFusion;
    }

    public int GetMaximumEnergy()
    {
        return mEnergyConfiguration.maxEnergy;
    }

    public int GetMaximumNumberOfDeck()
    {
        return mDeckConfiguration.maximumNumberOfDeck;
    }

    public int GetMaximumPlayerLevel()
    {
        return mPlayerConfiguration.maxLevel;
    }

    public int GetUpdateRewardQuantity() {
        return mPlayerConfiguration.updateRewardQuantity;
    }

    /// <summary>
    /// Matches buttons by each entry's index field rather than its position in the list. The first
    /// match gives x = min and y = max. With no match it returns (0, 0), which callers cannot tell
    /// apart from a real 0–0 range.
    /// </summary>
    public Vector2 GetMinMaxEssenceFilter(int aBtnIndex)
    {
        for (int lButtonIndex = 0; lButtonIndex < mInventoryConfiguration.essenceBtnList.Count; lButtonIndex++)
        {
            if (mInventoryConfiguration.essenceBtnList[lButtonIndex].index == aBtnIndex)
            {
                return new Vector2((float)mInventoryConfiguration.essenceBtnList[lButtonIndex].min,
                                   (float)mInventoryConfiguration.essenceBtnList[lButtonIndex].max);
            }
        }

        return Vector2.zero;
    }

    /// <summary>
    /// Same lookup as the essence filter, but over the level buttons; an unknown index also yields
    /// (0, 0).
    /// </summary>
    public Vector2 GetMinMaxLevelFilter(int aBtnIndex)
    {
        for (int lButtonIndex = 0; lButtonIndex < mInventoryConfiguration.levelBtnList.Count; lButtonIndex++)
        {
            if (mInventoryConfiguration.levelBtnList[lButtonIndex].index == aBtnIndex)
            {
                return new Vector2((float)mInventoryConfiguration.levelBtnList[lButtonIndex].min,
                                   (float)mInventoryConfiguration.levelBtnList[lButtonIndex].max);
            }
        }

        return Vector2.zero;
    }

    public int GetNumberOfCardsInDeck()
    {
        return mDeckConfiguration.numberOfCardsInDeck;
    }

    /// <summary>
    /// Counts the unlock entries whose unlockLevel is at or below the logged-in player's level. For
    /// example, unlock levels 1, 5 and 10 with player level 5 give 2. An account must be logged in
    /// and carry a CLevel component. Entries are counted rather than distinct decks, so two entries
    /// for the same deck count twice.
    /// </summary>
    public int GetNumberOfDeckUnlocked()
    {
        List<DeckUnlock> lUnlockerList = mDeckConfiguration.deckUnlockList;
        int lNumberOfDeckUnlocked = 0;

        AuthenticationModule lModule = Singleton<ModuleManager>.Instance.GetModule<AuthenticationModule>();
        IEntity lLoggedAccount = lModule.LoggedAccount;

        CLevel lLevel = lLoggedAccount.GetComponentByType<CLevel>();
        int lPlayerLevel = lLevel.Level;

        for (int lIndex = 0; lIndex < lUnlockerList.Count; lIndex++)
        {
            if (lUnlockerList[lIndex].unlockLevel <= lPlayerLevel)
            {
                lNumberOfDeckUnlocked++;
            }
        }

        return lNumberOfDeckUnlocked;
    }

    public int GetPvpBeginnerRewardAmount() {
        return mPvpConfiguration.hardCurrencyBeginnerReward;
    }

    public int GetPvpDailyRewardHoursTimer() {
        return mPvpConfiguration.hoursBeforeDailyReward;
    }

    public int GetPvpGachaOpeningMinutesTimer() {
        return mGachaConfiguration.rankGachaTimerInMinutes;
    }

    public int GetPvpGamesForBeginnerReward() {
        return mPvpConfiguration.numberOfGamesForBeginnerReward;
    }

    public int GetPvpHandSelectionTimer() {
        return mPvpConfiguration.handSelectionTimerInSeconds;
    }

    /// <summary>
    /// Fetches each rank template through TemplateManager on every call and returns the first one
    /// whose rank equals aRank, or null if none does.
    /// </summary>
    public EloRank GetPvpRank(int aRank) {
        for (int lEloIndex = 0; lEloIndex < mPvpConfiguration.eloRankList.Count; lEloIndex++) {
            EloRank lEloRank =
                Singleton<TemplateManager>.Instance.GetTemplate<EloRank>(mPvpConfiguration.eloRankList[lEloIndex]);

            if (lEloRank.rank == aRank)
            {
                return lEloRank;
            }
        }

        return null;
    }

    public float GetPvpTrainerSpawnDistance() {
        return mPvpConfiguration.trainerSpawnDistance;
    }

    public int GetPvpVictoryRequiredForDailyReward() {
        return mPvpConfiguration.victoryRequiredForDailyReward;
    }

    /// <summary>
    /// Uses the same scan as GetPvpRank but returns the matching template's scoreToReach. Returns
    /// -1 for a rank that is not configured.
    /// </summary>
    public int GetRatingToReachRank(int aRank)
    {
        for (int lEloIndex = 0; lEloIndex < mPvpConfiguration.eloRankList.Count; lEloIndex++)
        {
            EloRank lEloRank =
                Singleton<TemplateManager>.Instance.GetTemplate<EloRank>(mPvpConfiguration.eloRankList[lEloIndex]);

            if (lEloRank.rank == aRank)
            {
                return lEloRank.scoreToReach;
            }
        }

        return -1;
    }

    public float GetSeparationBorder()
    {
        return mGameConfiguration.separationBorder;
    }

    public float GetSeparationDistanceZ()
    {
        return mGameConfiguration.separationDistanceZ;
    }

    public float GetSeparationRange()
    {
        return mGameConfiguration.separationRange;
    }

    public float GetSnapDistance()
    {
        return mGameConfiguration.snapDistance;
    }

    public float GetSnapSpeed()
    {
        return mGameConfiguration.snapSpeed;
    }

    public float GetSpawnOffset()
    {
        return mGameConfiguration.spawnOffset;
    }

    public float GetSpawnSize()
    {
        return mGameConfiguration.spawnSize;
    }

    /// <summary>
    /// The list is the configuration's own list, so Sort reorders the stored costs in place and
    /// they stay ascending for later callers. The try count then indexes the sorted list. For
    /// example, costs [50, 10, 20] become [10, 20, 50]: try 1 costs 20 and try 3 returns -1. A
    /// negative try count passes the bound check and makes the indexer throw
    /// ArgumentOutOfRangeException.
    /// </summary>
    public int GetSpinCost(int aCurrentSpinTry)
    {
        List<int> lSpinCosts = mSpinConfiguration.spinCost;
        lSpinCosts.Sort();

        if (aCurrentSpinTry < lSpinCosts.Count)
        {
            return lSpinCosts[aCurrentSpinTry];
        }
        return -1;
    }

    /// <summary>
    /// Only Nature selects the nature pool; every other faction gets the undead pool.
    /// </summary>
    public PveCombatPool GetTutorialCombatPool(EFaction aFaction)
    {
        if (aFaction == EFaction.Nature)
        {
            return Singleton<TemplateManager>.Instance.GetTemplate<PveCombatPool>(mTutorialConfiguration.natureCombatPool);
        }

        return Singleton<TemplateManager>.Instance.GetTemplate<PveCombatPool>(mTutorialConfiguration.undeadCombatPool);
    }

    /// <summary>
    /// A game id of 1 selects the first-game draw order, and any other id selects the second-game
    /// order. Factions other than Nature use the undead lists. The configuration's own list is
    /// returned, so a caller that modifies it changes what later calls see.
    /// </summary>
    public List<string> GetTurorialGameCardList(EFaction aFaction, int aGameId)
    {
        if (aFaction == EFaction.Nature)
        {
            if (aGameId == 1)
            {
                return mTutorialConfiguration.natureFirstGameDrawOrderList;
            }

            return mTutorialConfiguration.natureSecondGameDrawOrderList;
        }

        if (aGameId == 1)
        {
            return mTutorialConfiguration.undeadFirstGameDrawOrderList;
        }

        return mTutorialConfiguration.undeadSecondGameDrawOrderList;
    }

    /// <summary>
    /// The tutorial essence caps and regen cap are returned exactly as configured, with no check on
    /// the faction or game.
    /// </summary>
    public int GetTurorialFirstGameEssenceCap()
    {
        return mTutorialConfiguration.firstGameEssenceCap;
    }

    public int GetTurorialSecondGameEssenceCap()
    {
        return mTutorialConfiguration.secondGameEssenceCap;
    }

    public float GetTurorialSecondGameEssenceRegenCap()
    {
        return mTutorialConfiguration.secondGameEssenceRegenCap;
    }

    public int GetTurorialSteps()
    {
        return mTutorialConfiguration.totalNumberOfSteps;
    }

    /// <summary>
    /// Returns 0 when aCurrentLevel is at or above maxLevel, or when no entry lists that level. For
    /// example, with maxLevel 30, level 30 returns 0, and level 12 returns the xpToReachNextLevel
    /// of the entry whose level is 12. Entries are matched by their level field, not by list
    /// position.
    /// </summary>
    public long GetXpToReachNextLevel(int aCurrentLevel)
    {
        if (aCurrentLevel < mPlayerConfiguration.maxLevel)
        {
            for (int i = 0; i < mPlayerConfiguration.playerLevelList.Count; i++)
            {
                if (mPlayerConfiguration.playerLevelList[i].level == aCurrentLevel)
                {
                    return mPlayerConfiguration.playerLevelList[i].xpToReachNextLevel;
                }
            }
        }

        return 0;
    }

    /// <summary>
    /// Each assignment takes element 0 of the cached templates of its type, so an empty cache for
    /// any type throws and leaves the fields after it unassigned, and any further templates of that
    /// type are ignored. Calling this again replaces all ten references with the current cache
    /// contents.
    /// </summary>
    public void LoadConfigurations()
    {
        mGameConfiguration = Singleton<TemplateManager>.Instance.TemplateCache.GetByType<GameConfiguration>()[0];
        mDeckConfiguration = Singleton<TemplateManager>.Instance.TemplateCache.GetByType<DeckConfiguration>()[0];
        mPvpConfiguration = Singleton<TemplateManager>.Instance.TemplateCache.GetByType<PvpConfiguration>()[0];
        mPlayerConfiguration = Singleton<TemplateManager>.Instance.TemplateCache.GetByType<PlayerConfiguration>()[0];
        mEnergyConfiguration = Singleton<TemplateManager>.Instance.TemplateCache.GetByType<EnergyConfiguration>()[0];
        mGachaConfiguration = Singleton<TemplateManager>.Instance.TemplateCache.GetByType<GachaConfiguration>()[0];
        mInventoryConfiguration = Singleton<TemplateManager>.Instance.TemplateCache.GetByType<InventoryConfiguration>()[0];
        mTutorialConfiguration = Singleton<TemplateManager>.Instance.TemplateCache.GetByType<TutorialConfiguration>()[0];
        mCurrencyConfiguration = Singleton<TemplateManager>.Instance.TemplateCache.GetByType<CurrencyConfiguration>()[0];
        mSpinConfiguration = Singleton<TemplateManager>.Instance.TemplateCache.GetByType<SpinConfiguration>()[0];
    }

    /// <summary>
    /// Kept empty, so the singleton's startup does not load configurations; LoadConfigurations has
    /// to be called before any getter.
    /// </summary>
    protected override void Init()
    {
    }

}
