namespace toa
{
    /// <summary>
    /// What draws a projectile's trail.
    /// </summary>
    public enum ETrailType
    {
        ParticleSystem,
        TrailRenderer
    }
}
