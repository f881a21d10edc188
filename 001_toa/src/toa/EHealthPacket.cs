namespace toa
{
    /// <summary>
    /// Health change carried by a HealthPacket.
    /// </summary>
    public enum EHealthPacket
    {
        Change,
        Damage,
        Heal
    }
}
