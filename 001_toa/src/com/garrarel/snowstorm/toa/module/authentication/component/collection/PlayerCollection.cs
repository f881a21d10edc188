/*
 * Empty sealed type marked as a database collection; all of its behaviour comes from
 * AbstractCollection, which takes the type itself as its argument.
 */
using com.garrarel.entitysystem.attribute;
using com.garrarel.entitysystem.entity.collection;
using UnityEngine;

namespace com.garrarel.snowstorm.toa.module.authentication.component.collection
{
    [DatabaseCollectionAttribute]
    public sealed class PlayerCollection : AbstractCollection<PlayerCollection>
    {
    }
}
