namespace toa
{
    /// <summary>
    /// How a tag list matches: every tag, or at least one.
    /// </summary>
    public enum ETagFilter
    {
        ALL,
        ANY
    }
}
