namespace toa
{
    /// <summary>
    /// Music names; AudioManager plays them by ToString().
    /// </summary>
    public enum ESounds
    {
        MUSIC_MainMenu,
        MUSIC_Battle,
        MUSIC_Gacha
    }
}
