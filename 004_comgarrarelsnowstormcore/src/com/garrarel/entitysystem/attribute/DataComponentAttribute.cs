using System;

namespace com.garrarel.entitysystem.attribute
{
	/// <summary>
	/// Marks a class whose instances travel as the data components of a TransportEntity.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public sealed class DataComponentAttribute : Attribute
	{
		/// <summary>
		/// The name the server knows the data component by, when it is not the class's full name.
		/// </summary>
		public string alias { get; set; }
	}
}
