using com.garrarel.snowstorm.communication.task;
using com.garrarel.snowstorm.rpc.messaging;
using com.garrarel.snowstorm.rpc.request;

namespace com.garrarel.snowstorm.rpc
{
	/// <summary>
	/// Something that calls server procedures; once registered with the <see cref="RPCManager" />, its
	/// [Response], [Notification] and [ExceptionHandler] methods get the answers.
	/// </summary>
	public abstract class BaseRPCProvider
	{
		protected RequestTask<RemoteProcedureRequest, RemoteProcedureResponse> RPC(RequestInfo requestInfo)
		{
			var request = new RemoteProcedureRequest
			{
				procedureName = requestInfo.ProcedureName,
				parameters = requestInfo.ServerParameters == null
					? new System.Collections.Generic.List<object>()
					: new System.Collections.Generic.List<object>(requestInfo.ServerParameters)
			};
			return RPCManager.Instance.Send(request);
		}
	}
}
