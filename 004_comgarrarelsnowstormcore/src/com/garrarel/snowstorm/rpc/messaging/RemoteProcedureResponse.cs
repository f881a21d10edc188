using com.garrarel.snowstorm.communication.messaging.amf;

namespace com.garrarel.snowstorm.rpc.messaging
{
	/// <summary>
	/// The value a procedure returned (null for none).
	/// </summary>
	public class RemoteProcedureResponse : AbstractResponse
	{
		public object result;
	}
}
