/*
 * Signals a handshake reply whose field count is wrong and which cannot be read as an HTTP status
 * either.
 */
using System;

namespace com.garrarel.snowstorm.communication.session.exception
{
    public class InvalidAuthenticationResponseFormatException : FormatException
    {
        public InvalidAuthenticationResponseFormatException(string message) : base(message)
        {
        }
    }
}
