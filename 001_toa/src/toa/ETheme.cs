namespace toa
{
    /// <summary>
    /// Battleground themes, loaded through ThemeMap.
    /// </summary>
    public enum ETheme
    {
        PvP_Bridge,
        PvE_Seedonia,
        PvE_Nethereld
    }
}
