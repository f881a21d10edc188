namespace toa
{
    /// <summary>
    /// ActorTemplate.family; its name is added to the actor as a tag.
    /// </summary>
    public enum EFamily
    {
        BIRDS,
        DEEP_SEAS,
        MUSHROOMS,
        PRIMATES
    }
}
