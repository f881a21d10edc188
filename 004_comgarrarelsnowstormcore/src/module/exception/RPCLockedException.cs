/*
 * Thrown by BaseModule.RPC when the shared static RPC lock is held.
 */
using System;

namespace com.garrarel.snowstorm.core.module.exception
{
	public class RPCLockedException : Exception
	{
		public RPCLockedException(string message) : base(message)
		{
		}
	}
}
