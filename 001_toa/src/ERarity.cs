/// <summary>
/// Card rarity. The values follow CardRarity.order (starter 0 to legendary 4); loot rarities and
/// the filter's rarity buttons are cast to it.
/// </summary>
public enum ERarity
{
    STARTER = 0,
    COMMON = 1,
    RARE = 2,
    EPIC = 3,
    LEGENDARY = 4
}
