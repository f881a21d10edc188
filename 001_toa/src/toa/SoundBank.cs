namespace toa
{
    /// <summary>
    /// Sound banks loaded at start, through ESoundBankMap.
    /// </summary>
    public enum SoundBank
    {
        MainMusic,
        SFX
    }
}
