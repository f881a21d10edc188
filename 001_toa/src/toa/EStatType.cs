namespace toa
{
    /// <summary>
    /// Effect and SpellTemplate statType: a flat amount or a percentage.
    /// </summary>
    public enum EStatType
    {
        INTEGER = 0,
        Percent = 1
    }
}
