namespace toa
{
    /// <summary>
    /// States of an actor's Brain; sent as an int to the other peer.
    /// </summary>
    public enum EBrainState
    {
        None,
        Init,
        Intro,
        Idle,
        Wander,
        Reach,
        Attack,
        AttackAnim,
        Wait,
        Lookout,
        Die,
        UnSpawn,
        Petrify,
        Incapacitated
    }
}
