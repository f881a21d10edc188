/// <summary>
/// Kind of in-battle loot drop.
/// </summary>
public enum EDropType
{
    COMMON,
    RARE,
    EPIC,
    LEGENDARY,
    COIN,
    INVALID
}
