/*
 * Tests liveness with a brief readability poll. A socket that is readable but has no bytes
 * available means the peer closed, and socket errors count as disconnected.
 */
using System;
using System.Net.Sockets;

namespace com.garrarel.snowstorm.communication.channel.tcp
{
	internal static class SocketExtensions
	{
		public static bool IsConnected(this Socket socket, int pollTime)
		{
			try
			{
				return socket.Poll(pollTime, SelectMode.SelectRead) == false || socket.Available != 0;
			}
			catch (SocketException)
			{
				return false;
			}
			catch (ObjectDisposedException)
			{
				return false;
			}
		}
	}
}
