/// <summary>
/// Battle mode reported with card plays.
/// </summary>
public enum EGameMode
{
    PVE,
    PVP
}
