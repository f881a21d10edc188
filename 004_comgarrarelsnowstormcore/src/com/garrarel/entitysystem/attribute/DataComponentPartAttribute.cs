using System;

namespace com.garrarel.entitysystem.attribute
{
	/// <summary>
	/// Marks the field of an entity (or of one of its components) that holds a data component:
	/// EntityUtility fills it from a TransportEntity and TransportEntity.Instantiate reads it.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class DataComponentPartAttribute : Attribute
	{
	}
}
