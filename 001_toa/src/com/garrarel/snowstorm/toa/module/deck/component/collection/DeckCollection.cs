/*
 * Empty sealed marker for the deck collection. Its behavior comes from DatabaseCollection and
 * AbstractCollection.
 */
using com.garrarel.entitysystem.attribute;
using com.garrarel.entitysystem.entity.collection;
using com.garrarel.entitysystem.entity;

namespace com.garrarel.snowstorm.toa.module.deck.component.collection
{
	[DatabaseCollection]
	public sealed class DeckCollection : AbstractCollection<DeckCollection>
	{
	}
}
