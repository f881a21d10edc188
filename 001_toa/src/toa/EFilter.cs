namespace toa
{
    /// <summary>
    /// Card filter categories.
    /// </summary>
    public enum EFilter
    {
        TYPE,
        RARITY,
        ESSENCE_COST,
        CARD_LEVEL
    }
}
