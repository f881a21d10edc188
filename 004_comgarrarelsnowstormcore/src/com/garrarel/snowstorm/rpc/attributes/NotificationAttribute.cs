using System;

namespace com.garrarel.snowstorm.rpc.attributes
{
	/// <summary>
	/// Marks the method of an RPC provider that handles a notification the server pushes under a procedure name.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, Inherited = true)]
	public class NotificationAttribute : Attribute
	{
		public readonly string procedureName;

		public NotificationAttribute(string procedureName)
		{
			this.procedureName = procedureName;
		}
	}
}
