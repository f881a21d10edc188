/*
 * Marks a malformed handshake reply. As a handshake exception, it follows the same path.
 */
using com.garrarel.snowstorm.communication.channel.tcp.exception;

namespace com.garrarel.snowstorm.communication.channel.tcp.readers.exceptions
{
	public class TCPHandshakeReaderException : TCPHandshakeException
	{
		public TCPHandshakeReaderException(string message) : base(message)
		{
		}
	}
}
