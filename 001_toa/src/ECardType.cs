/// <summary>
/// TCard.cardType.
/// </summary>
public enum ECardType
{
    Creature,
    Spell
}
