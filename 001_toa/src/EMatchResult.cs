/// <summary>
/// PvP result sent to the server as an int by CompletePvpFight. LOOSER is 0, the default, so a
/// game that never ended is no win.
/// </summary>
public enum EMatchResult
{
    LOOSER = 0,
    WINNER = 1,
    DISCONNECTED = 2
}
