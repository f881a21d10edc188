namespace toa
{
    /// <summary>
    /// DeltaDNA transaction kind, sent by name.
    /// </summary>
    public enum ETransactionType
    {
        PURCHASE,
        SALE
    }
}
