namespace toa
{
    /// <summary>
    /// DeltaDNA transaction server, sent by name.
    /// </summary>
    public enum ETransactionServer
    {
        GOOGLE
    }
}
