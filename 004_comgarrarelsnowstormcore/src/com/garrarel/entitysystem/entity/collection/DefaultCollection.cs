using com.garrarel.entitysystem.attribute;

namespace com.garrarel.entitysystem.entity.collection
{
	/// <summary>
	/// The fallback collection, for entities whose prefab names no collection.
	/// </summary>
	[DatabaseCollection]
	public sealed class DefaultCollection : AbstractCollection<DefaultCollection>
	{
	}
}
