namespace toa
{
    /// <summary>
    /// Tint overlays on an actor, in OverlayController's colour-table order (None is white).
    /// A lower value wins over a higher one.
    /// </summary>
    public enum EOverlayType
    {
        None,
        Selection_Offensive,
        Selection_Defensive,
        Frozen,
        Slowed,
        Petrified
    }
}
