using System;
using System.Net;

namespace com.garrarel.snowstorm.communication.channel.exception
{
    public abstract class AbstractHandshakeException : Exception
    {
        public int ErrorCode { get; private set; }
        /// <summary>
        /// ErrorCode is cast directly, so codes not defined in HttpStatusCode still come back as a
        /// numeric HttpStatusCode.
        /// </summary>
        public HttpStatusCode Status { get { return (HttpStatusCode)ErrorCode; } }

        /// <summary>
        /// Create a handshake exception with a message and the default error code (200).
        /// </summary>
        public AbstractHandshakeException(string message)
            : base(message)
        {
            // With no explicit code, Status reports OK.
            ErrorCode = (int)HttpStatusCode.OK;
        }

        /// <summary>
        /// Create a handshake exception with a message and an explicit error code.
        /// </summary>
        public AbstractHandshakeException(string message, int errorCode)
            : base(message)
        {
            ErrorCode = errorCode;
        }
    }
}
