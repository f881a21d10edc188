/*
 * Rank kinds with implicit values; NOVICE is zero.
 */
namespace toa
{
    /// <summary>
    /// EloRank.rankType.
    /// </summary>
    public enum ERankType
    {
        NOVICE,
        BRONZE,
        SILVER,
        GOLD,
        PLATINUM,
        SELROFEN
    }
}
