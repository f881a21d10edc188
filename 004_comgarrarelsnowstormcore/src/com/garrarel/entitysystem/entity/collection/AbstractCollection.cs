using allalor.common.patterns;

namespace com.garrarel.entitysystem.entity.collection
{
	/// <summary>
	/// Base of the collections: <c>[DatabaseCollection] sealed X : AbstractCollection&lt;X&gt;</c>.
	/// Each has one instance, <c>X.Instance</c>, named by the full name of X.
	/// </summary>
	public abstract class AbstractCollection<T> : Singleton<T>, IDatabaseCollection where T : AbstractCollection<T>
	{
		/// <summary>
		/// The full name of T.
		/// </summary>
		public string CollectionCanonicalName
		{
			get { return typeof(T).FullName; }
		}

		public override string ToString()
		{
			return CollectionCanonicalName;
		}
	}
}
