namespace toa
{
    /// <summary>
    /// ActorTemplate.size; the health bar slot is the size minus one.
    /// </summary>
    public enum EBodySize
    {
        SMALL = 1,
        MEDIUM = 2,
        BIG = 3
    }
}
