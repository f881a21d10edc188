/// <summary>
/// Server set the build talks to (ToaConfiguration).
/// </summary>
public enum EBuildMode
{
    QA,
    Debug,
    Dev,
    Stable,
    Staging,
    Live
}
