namespace toa
{
    /// <summary>
    /// Kinds of AI action.
    /// </summary>
    public enum EActionType
    {
        DRAW,
        UPGRADE,
        COMBO,
        COUNTER,
        SPELL
    }
}
