namespace toa
{
    /// <summary>
    /// Spells pooled by SpellManager, one SpellMap entry each; values run from 0 without gaps.
    /// </summary>
    public enum ESpell
    {
        Curse,
        FrostBlast,
        HailStone,
        Haste,
        IceBlizzard,
        LightningBolt,
        Poison,
        Protect,
        Reinforcement,
        SoulCrush,
        Stalagmite,
        Tornado
    }
}
