namespace toa
{
    /// <summary>
    /// What a reward entry gives.
    /// </summary>
    public enum ERewardType
    {
        NONE,
        CARD,
        CURRENCY_SOFT,
        CURRENCY_HARD
    }
}
