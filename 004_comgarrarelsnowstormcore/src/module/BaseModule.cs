using System;
using com.garrarel.entitysystem.entity;
using com.garrarel.snowstorm.communication.task;
using com.garrarel.snowstorm.core.module.exception;
using com.garrarel.snowstorm.rpc;
using com.garrarel.snowstorm.rpc.messaging;
using com.garrarel.snowstorm.rpc.request;
using allalor.common.locking;
using allalor.common.log;

namespace com.garrarel.snowstorm.core.module
{
	/// <summary>
	/// Base module.
	/// </summary>
	public abstract class BaseModule : BaseRPCProvider, IModule
	{
		/// <summary>
		/// A static lock used when dispatching RPCs.
		/// </summary>
		protected static readonly SafeLock RPCLock = new SafeLock();

		#region Public members

		/// <summary>
		/// Constructor.
		/// </summary>
		public BaseModule()
		{
		}

		/// <summary>
		/// Determines whether RPCs are allowed to be dispatched.
		/// </summary>
		/// <value><c>true</c> if the RPC lock is closed; otherwise, <c>false</c>.</value>
		public static bool IsRPCLocked
		{
			get
			{
				// The lock is static, so this state is shared by every module, not kept per
				// instance.
				return RPCLock.IsLocked;
			}
		}
		#endregion //Public members

		#region IDisposable
		/// <summary>
		/// Free any resources owned by this object.
		/// </summary>
		public virtual void Dispose()
		{
		}
		#endregion //IDisposable

		#region IUpdatable
		/// <summary>
		/// Called on the main thread.
		/// </summary>
		public virtual void Update()
		{
		}
		#endregion //IUpdatable

		#region IRPCChannel
		/// <summary>
		/// Determines an id to use in the RPC.
		/// </summary>
		/// <returns>The ID to use for the RPC.</returns>
		public virtual EntityId GetOwnerId()
		{
			// Every subclass that dispatches RPCs must override this; the base version always
			// throws.
			throw new NotImplementedException("You need to override the method GetOwnerId to get the owner id that you want to use in your module.");
		}
		#endregion

		#region Protected members
		/// <summary>
		/// All controler methods (semantically &quot;server says&quot;), call this method which then delegates the actual
		/// work to the server. Not all API calls are piped through here (e.g. authentication).
		/// </summary>
		/// <remarks>
		/// This overridden version has a service lock check.
		/// </remarks>
		/// <returns>The async task handle with which you can get the response.</returns>
		/// <param name="requestInfo">Request info.</param>
		protected new RequestTask<RemoteProcedureRequest, RemoteProcedureResponse> RPC(RequestInfo requestInfo)
		{
			// Calls are refused, not queued, while the shared lock is held, so callers must catch
			// this exception and retry after the reload ends.
			if (IsRPCLocked)
			{
				// The check and the dispatch are not done under the lock, so a reload starting
				// between them does not stop this call.
				throw new RPCLockedException("RPC currently locked, reloading in progress.");
			}

			// The new keyword hides the base method instead of overriding it, so the lock check is
			// skipped when the call goes through a BaseRPCProvider reference.
			return base.RPC(requestInfo);
		}
		#endregion //Protected members
	} //BaseModule
} //namespace
