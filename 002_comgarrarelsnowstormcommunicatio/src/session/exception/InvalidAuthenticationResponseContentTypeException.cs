using System;

namespace com.garrarel.snowstorm.communication.session.exception
{
    /// <summary>
    /// The handshake answered with another content type than the one expected.
    /// </summary>
    public class InvalidAuthenticationResponseContentTypeException : Exception
    {
        public InvalidAuthenticationResponseContentTypeException(string received, string expected, string message) : base(message)
        {
            Received = received;
            Expected = expected;
        }

        public string Received { get; protected set; }

        public string Expected { get; protected set; }
    }
}
