using System;
using System.Reflection;
using com.garrarel.entitysystem.attribute;
using allalor.common.typeregistry;

namespace com.garrarel.entitysystem.entity.collection
{
	/// <summary>
	/// Finds collections by canonical name among the registered [DatabaseCollection] types.
	/// </summary>
	public static class DatabaseCollectionUtil
	{
		/// <summary>
		/// The instance of the collection of that name. Throws ArgumentException when no
		/// [DatabaseCollection] type of that name is registered with the type registry.
		/// </summary>
		public static IDatabaseCollection GetCollection(string canonicalName)
		{
			if (string.IsNullOrEmpty(canonicalName))
				throw new ArgumentNullException("canonicalName");

			Type type = TypeRegistry.GetTypeFromClassName(canonicalName);
			if (!typeof(IDatabaseCollection).IsAssignableFrom(type) || !type.IsDefined(typeof(DatabaseCollectionAttribute), false))
			{
				throw new ArgumentException(string.Format(
					"No [DatabaseCollection] type named '{0}' is registered (is its assembly registered with TypeRegistry?).",
					canonicalName), "canonicalName");
			}

			// Instance is the static property of the collection's Singleton base.
			PropertyInfo instance = type.GetProperty("Instance",
				BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
			return (IDatabaseCollection)instance.GetValue(null, null);
		}
	}
}
