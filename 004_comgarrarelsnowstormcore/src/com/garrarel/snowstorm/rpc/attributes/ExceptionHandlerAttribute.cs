using System;

namespace com.garrarel.snowstorm.rpc.attributes
{
	/// <summary>
	/// Marks the method of an RPC provider that handles the errors the server answers a procedure with; chosen by the parameter's exception type.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, Inherited = true)]
	public class ExceptionHandlerAttribute : Attribute
	{
		public readonly string procedureName;

		public ExceptionHandlerAttribute(string procedureName)
		{
			this.procedureName = procedureName;
		}
	}
}
