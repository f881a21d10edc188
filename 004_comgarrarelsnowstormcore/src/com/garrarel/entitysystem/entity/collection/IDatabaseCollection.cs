namespace com.garrarel.entitysystem.entity.collection
{
	/// <summary>
	/// A database collection entities belong to; their ids are made for it.
	/// </summary>
	public interface IDatabaseCollection
	{
		/// <summary>
		/// The collection's name, the full name of its class (as the type registry knows it).
		/// </summary>
		string CollectionCanonicalName { get; }
	}
}
