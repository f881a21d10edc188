using System.Collections.Generic;

namespace com.garrarel.snowstorm.rpc.request
{
	/// <summary>
	/// What a provider asks the server: a procedure and its arguments.
	/// </summary>
	public class RequestInfo
	{
		public string ProcedureName { get; protected set; }

		public IEnumerable<object> ServerParameters { get; protected set; }

		/// <summary>A request sent only while connected; it is never queued for later.</summary>
		public static RequestInfo OnlineOnly(string procedureName, params object[] parameters)
		{
			return new RequestInfo { ProcedureName = procedureName, ServerParameters = parameters };
		}
	}
}
