/*
 * Exception for RPC invocation failures found on the client, such as a response whose calling
 * entity is gone or lacks a SnowstormView.
 */
namespace com.garrarel.snowstorm.unity.exceptions
{
    using System;
    using com.garrarel.snowstorm.communication.messaging.exceptions;

    public class RPCInvocationException : Exception
    {
        public RPCInvocationException(string message) : base(message)
        {
            
        }

        public RPCInvocationException(string message, Exception innerException) : base(message, innerException)
        {
            
        }
    }
}
