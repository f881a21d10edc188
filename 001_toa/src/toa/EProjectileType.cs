namespace toa
{
    /// <summary>
    /// Projectile kind; picks the target's contact anchor.
    /// </summary>
    public enum EProjectileType
    {
        Normal,
        Bomb
    }
}
