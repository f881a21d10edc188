/*
 * Declares an empty collection type marked DatabaseCollection that takes all its behavior from
 * AbstractCollection.
 */
using com.garrarel.entitysystem.attribute;
using com.garrarel.entitysystem.entity.collection;

namespace UnityEngine.Snowstorm
{
	[DatabaseCollection]
	public class DummyCollection : AbstractCollection<DummyCollection>
	{
	}
}
