namespace toa
{
    /// <summary>
    /// Gacha pack kind; also the index of its box in ScreenGacha's and PopupGachaReward's lists.
    /// </summary>
    public enum EGachaPack
    {
        ARENA = 0,
        TRAINER = 1,
        PREMIUM = 2,
        SPECIAL_BUNDLE = 3
    }
}
