namespace toa
{
    /// <summary>
    /// SpellTemplate.allegiance: which side a spell aims at.
    /// </summary>
    public enum EAllegance
    {
        None,
        Friendly,
        Enemy
    }
}
