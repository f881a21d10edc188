namespace toa
{
    /// <summary>
    /// States of the ConnectionManager's per-frame state machine.
    /// </summary>
    public enum ConnectionStates
    {
        NoOp,
        WaitForReconnectionDelay,
        Authentify,
        Authentifying,
        AuthenticationSuccessful,
        Connect,
        Connecting,
        ConnectionFailed,
        ConnectionSuccessful,
        ConnectionDropped
    }
}
