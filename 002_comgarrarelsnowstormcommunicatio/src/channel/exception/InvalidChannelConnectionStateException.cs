/*
 * Thrown when a channel operation is called in a connection state that does not allow it.
 */
using System;

namespace com.garrarel.snowstorm.communication.channel.exception
{
    public class InvalidChannelConnectionStateException : InvalidOperationException
    {
        public InvalidChannelConnectionStateException(string message) : base(message) { }
    }
}
