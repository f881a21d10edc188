/*
 * Handshake exception in the HTTP channel namespace; it only forwards a message and an optional
 * error code to AbstractHandshakeException, whose default code is 200 OK.
 */
using com.garrarel.snowstorm.communication.channel.exception;

namespace com.garrarel.snowstorm.communication.channel.http.exception
{
    public class HttpHandshakeException : AbstractHandshakeException
    {
        public HttpHandshakeException(string message) : base(message) { }

        public HttpHandshakeException(string message, int errorCode) : base(message, errorCode) { }
    }
}
