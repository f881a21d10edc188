using System;

namespace com.garrarel.entitysystem.attribute
{
	/// <summary>
	/// Marks an AbstractCollection subclass that DatabaseCollectionUtil may hand out by name.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public sealed class DatabaseCollectionAttribute : Attribute
	{
	}
}
