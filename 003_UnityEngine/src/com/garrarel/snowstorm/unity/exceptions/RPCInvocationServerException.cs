namespace com.garrarel.snowstorm.unity.exceptions
{
    using System;
    using com.garrarel.snowstorm.communication.messaging.exceptions;

    /// <summary>
    /// Similar to RPCInvocationException, but it represents an exception returned from the server instead of an exception happening on the client.
    /// </summary>
    public class RPCInvocationServerException : Exception
    {
        /// <summary>
        /// The base message stays the default. The server's name, message and stack are only
        /// available through ServerException.
        /// </summary>
        public RPCInvocationServerException(AppException serverException)
        {
            ServerException = serverException;
        }

        public AppException ServerException { get; private set; }
    }
}
