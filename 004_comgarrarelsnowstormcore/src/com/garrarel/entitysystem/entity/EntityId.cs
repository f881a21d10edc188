using System;
using com.garrarel.entitysystem.entity.collection;

namespace com.garrarel.entitysystem.entity
{
	/// <summary>
	/// The id of an entity: a database id (an ObjectId) in a collection. Two ids are equal when
	/// their database ids are (ObjectIds are unique across collections), so an id read back without
	/// its collection still finds its entity. Its state is in public fields so that it travels in
	/// AMF; they must not change while the id is a dictionary key.
	/// </summary>
	[Serializable]
	public class EntityId : IEquatable<EntityId>
	{
		/// <summary>
		/// No id: no collection, no database id value.
		/// </summary>
		public static readonly EntityId EMPTY = new EntityId(null, new ObjectId(null));

		/// <summary>
		/// Canonical name of the collection the id was made for.
		/// </summary>
		public string collectionCanonicalName;

		/// <summary>
		/// The database id.
		/// </summary>
		public ObjectId databaseId;

		/// <summary>
		/// For deserialization.
		/// </summary>
		private EntityId()
		{
		}

		private EntityId(string collectionCanonicalName, ObjectId databaseId)
		{
			this.collectionCanonicalName = collectionCanonicalName;
			this.databaseId = databaseId;
		}

		/// <summary>
		/// A new unique id in that collection.
		/// </summary>
		public EntityId(IDatabaseCollection collection)
		{
			if (collection == null)
				throw new ArgumentNullException("collection");
			collectionCanonicalName = collection.CollectionCanonicalName;
			databaseId = ObjectId.NewId();
		}

		/// <summary>
		/// The id whose database id is that string (collection unknown): what ToString gives back,
		/// used by the AMF codec for dictionary keys.
		/// </summary>
		public static EntityId Parse(string value)
		{
			return new EntityId(null, new ObjectId(value));
		}

		/// <summary>
		/// The database id string; null or empty means no id.
		/// </summary>
		private string Value
		{
			get
			{
				string value = databaseId != null ? databaseId.ValueOf() : null;
				return string.IsNullOrEmpty(value) ? null : value;
			}
		}

		public bool Equals(EntityId other)
		{
			return !ReferenceEquals(other, null) && string.Equals(Value, other.Value, StringComparison.Ordinal);
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as EntityId);
		}

		public override int GetHashCode()
		{
			string value = Value;
			return value != null ? StringComparer.Ordinal.GetHashCode(value) : 0;
		}

		public static bool operator ==(EntityId left, EntityId right)
		{
			if (ReferenceEquals(left, right))
				return true;
			if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
				return false;
			return left.Equals(right);
		}

		public static bool operator !=(EntityId left, EntityId right)
		{
			return !(left == right);
		}

		/// <summary>
		/// The database id string (empty for no id): what the server reads as a dictionary key.
		/// </summary>
		public override string ToString()
		{
			return Value ?? string.Empty;
		}
	}
}
