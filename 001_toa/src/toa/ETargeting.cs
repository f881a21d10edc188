namespace toa
{
    /// <summary>
    /// Target marker mode.
    /// </summary>
    public enum ETargeting
    {
        Single,
        Multiple
    }
}
