/// <summary>
/// Tutorial steps reported to DeltaDNA by name.
/// </summary>
public enum EAnalyticTutorialStep
{
    /// <summary>
    /// Names every tutorial step as one member, with implicit values from 0 for chooseFaction to 29
    /// for tutorialCompleted, in declaration order.
    /// </summary>
    chooseFaction,
    finishLoading,
    stage1BattleStart,
    stage1PlayCard,
    stage1BattleEnd,
    stage1RewardScreenShow,
    inventorySelectDeck,
    inventoryAddCard,
    inventoryRemoveCard,
    inventoryConfirmDeck,
    inventoryBackMainMenu,
    mainMenuSelectInventory,
    mainMenuSelectPVE,
    stage2PVESelect,
    stage2ChooseDeck,
    stage2StartingHandReplace,
    stage2StartingHandConfirm,
    stage2EssenceUpgrade,
    stage2RewardScreenShow,
    stage2ConditionalDefeatScreenShow,
    stage2LevelUp,
    pveBackMainMenu,
    mainMenuSelectInventoryUpgrade,
    upgradeTapCard,
    upgradeUpgradeCard,
    upgradeBackMainMenu,
    mainMenuSelectGacha,
    packOpened,
    packCompleted,
    /// <summary>
    /// Adding a member after this last one keeps every existing int value; inserting one earlier
    /// shifts all the members after it.
    /// </summary>
    tutorialCompleted
}
