namespace toa
{
    /// <summary>
    /// How a buff behaves when applied again.
    /// </summary>
    public enum EBuffType
    {
        Overridable,
        Reference,
        Resetable,
        Stackable
    }
}
