using System.Collections.Generic;
using com.garrarel.snowstorm.communication.messaging.amf;

namespace com.garrarel.snowstorm.rpc.messaging
{
	/// <summary>
	/// A procedure call sent to the server; answered by a <see cref="RemoteProcedureResponse" /> or an AppException.
	/// </summary>
	public class RemoteProcedureRequest : AbstractRequest
	{
		public string procedureName;
		public List<object> parameters;

		public override bool IsValid()
		{
			return !string.IsNullOrEmpty(procedureName);
		}

		public override string ToString()
		{
			return string.Format("[RemoteProcedureRequest procedureName='{0}']", procedureName);
		}
	}
}
