/// <summary>
/// PvP result sent to the server as an int by CompletePvpFight.
/// </summary>
public enum EMatchResult
{
    WINNER = 0,
    LOOSER = 1,
    DISCONNECTED = 2
}
