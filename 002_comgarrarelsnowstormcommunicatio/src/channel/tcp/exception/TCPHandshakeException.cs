/*
 * Signals a rejected or failed TCP handshake, optionally with the reply's status code. It reaches
 * the connect completion callback.
 */
using com.garrarel.snowstorm.communication.channel.exception;

namespace com.garrarel.snowstorm.communication.channel.tcp.exception
{
	public class TCPHandshakeException : AbstractHandshakeException
	{
		public TCPHandshakeException(string message) : base(message)
		{
		}

		public TCPHandshakeException(string message, int errorCode) : base(message, errorCode)
		{
		}
	}
}
