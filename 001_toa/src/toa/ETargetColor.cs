namespace toa
{
    /// <summary>
    /// SpellTemplate.targetColor: colour of the target marker.
    /// </summary>
    public enum ETargetColor
    {
        Blue,
        Green,
        Red
    }
}
