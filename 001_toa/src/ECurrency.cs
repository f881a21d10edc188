/// <summary>
/// Currency, cast from ShopItem.currencyType (0 soft, 1 hard; 2 to 4 are snow, energy and
/// artifact energy, which the client never names). REAL marks items bought with real money.
/// </summary>
public enum ECurrency
{
    SOFT = 0,
    HARD = 1,
    REAL = 5
}
