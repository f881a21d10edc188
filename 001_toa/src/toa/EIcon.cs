namespace toa
{
    /// <summary>
    /// TCard.icon, the unit type shown on a card. Not the order of the filter buttons.
    /// </summary>
    public enum EIcon
    {
        INFANTRY,
        RANGED,
        FLYING,
        TANK,
        SPELL
    }
}
