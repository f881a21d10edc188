using com.garrarel.snowstorm.toa.module.card.component;
using com.garrarel.snowstorm.toa.module.card.component.data;

namespace toa
{
    /// <summary>
    /// A card shown in the inventory or collection: the owned card (null for a card not owned),
    /// its template and level. Unknown marks a collection card the player has never owned.
    /// </summary>
    public class CardData
    {
        public CCard Card;
        public int Level;
        public TCard Template;
        public bool Unknown;
    }
}
