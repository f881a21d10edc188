namespace toa
{
    /// <summary>
    /// ActorTemplate.role. Hideouts are the towers, cast to Hideout.
    /// </summary>
    public enum EActorRole
    {
        MELEE = 1,
        RANGED = 2,
        FLYING = 3,
        TRAINER_MELEE = 4,
        TRAINER_RANGED = 5,
        HIDEOUT = 6,
        SPELL = 7
    }
}
