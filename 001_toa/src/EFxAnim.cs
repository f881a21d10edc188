/// <summary>
/// Animated (movie clip) effects, pooled through FxAnimMap.
/// </summary>
public enum EFxAnim
{
    /// <summary>
    /// Lists the animated effects; None, value 0, is what any unset EFxAnim field holds, the
    /// no-effect case.
    /// </summary>
    None,
    /// <summary>
    /// Later members count up from 1 in declaration order, so inserting one shifts all that follow.
    /// </summary>
    CardFlipped,
    CardPlayed,
    CurseFloor,
    CurseTop,
    DamageBoost,
    DamageReduction,
    EnergyImpact,
    FrostBlastEffect,
    FrostBlastFloor,
    FrostBlastTop,
    GroundImpact01,
    GroundImpact02,
    GroundImpact03,
    HailStoneDown,
    HailStoneFloor,
    HailStoneTop,
    HasteFloor,
    HasteTop,
    IceBlizzardFloor,
    IceBlizzardTop,
    LightningBolt,
    PoisonEffect,
    PoisonFloor,
    PoisonTop,
    Protect,
    SoulCrushEffect,
    SoulCrushFloor,
    SoulCrushTop,
    SpeedBoost,
    StalagmiteTop,
    Stun,
    TornadoTop
}
