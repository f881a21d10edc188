using System;

namespace com.garrarel.snowstorm.rpc.attributes
{
	/// <summary>
	/// Marks the method of an RPC provider that handles the reply to a procedure.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, Inherited = true)]
	public class ResponseAttribute : Attribute
	{
		public readonly string procedureName;

		public ResponseAttribute(string procedureName)
		{
			this.procedureName = procedureName;
		}
	}
}
