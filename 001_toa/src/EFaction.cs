/// <summary>
/// Faction of a card, trainer or deck, cast from the templates' int faction. Invalid (0) means
/// no faction chosen yet.
/// </summary>
public enum EFaction
{
    Invalid = 0,
    Nature = 1,
    Undead = 2,
    Selrofen = 3,
    Neutral = 4
}
