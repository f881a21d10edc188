namespace toa
{
    /// <summary>
    /// Card shape: full card, thumbnail, or turning into one.
    /// </summary>
    public enum ECardMode
    {
        None,
        Card,
        Thumb,
        ToCard,
        ToThumb
    }
}
