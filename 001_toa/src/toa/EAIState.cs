namespace toa
{
    /// <summary>
    /// States of the AI player.
    /// </summary>
    public enum EAIState
    {
        NONE,
        IDLE,
        DRAW,
        UPGRADE,
        COMBO,
        COUNTER
    }
}
