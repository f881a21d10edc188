/*
 * A plain list of prefab keys with no explicit values, so they are numbered in declaration order
 * from zero.
 */
namespace toa
{
    /// <summary>
    /// Prefabs loaded through PrefabMap.
    /// </summary>
    public enum EPrefab
    {
        Card,
        CardReward,
        CardUI,
        CurrencyCard,
        DeckButton,
        GachaFx,
        Loot,
        ManualTarget,
        Player,
        PoolManager,
        Selrofen,
        SelrofenStone,
        TrainerButton,
        TutorialDragCard,
        TutorialDragThumb,
        TutorialTap
    }
}
