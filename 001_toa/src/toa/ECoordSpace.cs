namespace toa
{
    /// <summary>
    /// World or local coordinates.
    /// </summary>
    public enum ECoordSpace
    {
        Global,
        Local
    }
}
