using com.garrarel.snowstorm.communication.messaging.amf;
using com.garrarel.snowstorm.communication.messaging.exceptions;

namespace com.garrarel.entitysystem.entity.messaging
{
	/// <summary>
	/// The answer to an InvokeComponentRequest: the result, or the server's exception.
	/// </summary>
	public class InvokeComponentResponse : AbstractResponse
	{
		public EntityId entityId;
		public AppException exception;
		public string methodName;
		public InvokeResult invokeResult;
	}
}
