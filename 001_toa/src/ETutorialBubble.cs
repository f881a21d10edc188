/// <summary>
/// Bubble shown by the tutorial battle popup; passed to it as its info object.
/// </summary>
public enum ETutorialBubble
{
    CARD_COST_ESSENCE,
    USE_YOUR_ESSENCE,
    STARTING_HAND,
    SELECT_A_DECK,
    UPGRADE_SELECT_CARD,
    UPGRADE_TRAIN_CARD,
    GACHA
}
