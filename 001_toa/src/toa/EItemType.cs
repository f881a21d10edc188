namespace toa
{
    /// <summary>
    /// ShopItem.itemType and Loot.lootType. The currency values equal the currency codes (0 soft,
    /// 1 hard), since DeltaDNA names a currency by casting its code to this type.
    /// </summary>
    public enum EItemType
    {
        SOFT_CURRENCY = 0,
        HARD_CURRENCY = 1,
        CARD_COMMON = 2,
        CARD_RARE = 3,
        CARD_EPIC = 4,
        CARD_LEGENDARY = 5
    }
}
