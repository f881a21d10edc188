/*
 * Empty sealed type marked as a database collection; all of its behaviour comes from
 * AbstractCollection, parameterized with the type itself.
 */
using com.garrarel.entitysystem.attribute;
using com.garrarel.entitysystem.entity.collection;
using UnityEngine;

namespace com.garrarel.snowstorm.toa.module.card.component.collection
{
    [DatabaseCollectionAttribute]
    public sealed class CardCollection : AbstractCollection<CardCollection>
    {
    }
}
