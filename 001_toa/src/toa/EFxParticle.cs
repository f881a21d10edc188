/*
 * FxParticleMap builds each value's prefab path from its name, and gives the larger pool to names
 * starting with Spawn_, Death_ or Trail_. Renaming a value therefore changes both its asset and
 * its pool size.
 */
namespace toa
{
    /// <summary>
    /// Particle effects, pooled through FxParticleMap.
    /// </summary>
    public enum EFxParticle
    {
        /// <summary>
        /// None loads nothing.
        /// </summary>
        None,
        Curse,
        Death_Nature,
        Death_Selrofen,
        Death_Undead,
        Explosion_Basic,
        Explosion_Goo,
        Explosion_Magic_Nature,
        Explosion_Magic_Selrofen,
        Explosion_Magic_Undead,
        Explosion_Nature,
        Explosion_Poison,
        Explosion_Undead,
        Haste,
        IceBlizzard,
        Reinforcement,
        Spawn_Nature,
        Spawn_Selrofen,
        Spawn_Undead,
        Sword_Selrofen_Infantry05,
        Tornado,
        Trail_Basic,
        Trail_Magic_Electric,
        Trail_Magic_Nature,
        Trail_Magic_Selrofen,
        Trail_Magic_Undead
    }
}
