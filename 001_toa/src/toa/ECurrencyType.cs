namespace toa
{
    /// <summary>
    /// DeltaDNA currency kind, sent by name.
    /// </summary>
    public enum ECurrencyType
    {
        GRIND,
        PREMIUM
    }
}
