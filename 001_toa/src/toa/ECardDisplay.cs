namespace toa
{
    /// <summary>
    /// Display state of a card in lists.
    /// </summary>
    public enum ECardDisplay
    {
        Normal,
        Empty,
        Disabled,
        Maxed,
        Unknown
    }
}
