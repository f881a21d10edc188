namespace toa
{
    /// <summary>
    /// SpellTemplate.targetType. No value is tested by name.
    /// </summary>
    public enum ETargetType
    {
    }
}
