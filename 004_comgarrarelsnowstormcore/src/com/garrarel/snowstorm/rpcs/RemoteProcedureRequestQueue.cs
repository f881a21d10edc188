/*
 * Holds requests first-in-first-out and marks IsDirty on every change; only the owner resets the
 * flag, through its setter, after saving.
 */
using System.Collections.Generic;
using com.garrarel.snowstorm.rpc.messaging;

namespace com.garrarel.snowstorm.rpcs
{
	/// <summary>
	/// Requests waiting to be sent; dirty when it changed since its owner last saved it.
	/// </summary>
	public class RemoteProcedureRequestQueue
	{
		private readonly Queue<RemoteProcedureRequest> requests = new Queue<RemoteProcedureRequest>();

		public bool IsDirty { get; set; }

		public bool IsEmpty()
		{
			return requests.Count == 0;
		}

		public void Enqueue(RemoteProcedureRequest request)
		{
			requests.Enqueue(request);
			IsDirty = true;
		}

		public void Enqueue(List<RemoteProcedureRequest> list)
		{
			// Each item goes through the single Enqueue, so an empty list leaves the flag
			// unchanged.
			list.ForEach(Enqueue);
		}

		public RemoteProcedureRequest Dequeue()
		{
			IsDirty = true;
			return requests.Dequeue();
		}

		public void Clear()
		{
			// Clearing an already empty queue leaves the flag as it was.
			IsDirty |= requests.Count > 0;
			requests.Clear();
		}

		public RemoteProcedureRequest[] ToArray()
		{
			return requests.ToArray();
		}
	}
}
