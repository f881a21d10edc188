using System.Collections.Generic;
using com.garrarel.snowstorm.communication.messaging.amf;

namespace com.garrarel.snowstorm.rpc.messaging.rpc
{
	/// <summary>
	/// A notification the server pushes under a procedure name, with positional arguments.
	/// </summary>
	public class RemoteProcedureNotification : AbstractNotification
	{
		public string procedureName;
		public List<object> parameters;
	}
}
