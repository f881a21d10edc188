using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using com.garrarel.snowstorm.communication.channel.tcp.exception;
using com.garrarel.snowstorm.communication.channel.tcp.readers.exceptions;

namespace com.garrarel.snowstorm.communication.channel.tcp.readers
{
	/// <summary>
	/// Parses the server's handshake reply: CRLF-terminated lines ending in an empty line. Only the
	/// first three characters decide the outcome.
	/// </summary>
	public class TCPHandshakeReader : IDisposable
	{
		MemoryStream headerContentBuffer;

		private bool isNewline = false;
		/// <summary>
		/// 1 after a CR that still awaits its LF, otherwise 0.
		/// </summary>
		int readDelimiterBytes = 0;

		public TCPHandshakeReader()
		{
			Reset();
		}

		/// <summary>
		/// This method *MUST* be called to free unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			headerContentBuffer.Close();
			headerContentBuffer = null;
		}

		/// <summary>
		/// Resets internal state, preparing for reading a new handshake message from a stream.
		/// </summary>
		public void Reset()
		{
			headerContentBuffer = new MemoryStream();
			readDelimiterBytes = 0;
			isNewline = false;
		}

		/// <summary>
		/// Read data from a memory stream and parse it to decide if we've 
		/// got enough to decide if the handshake succeeded.
		/// </summary>
		/// <param name="stream">The stream from which to read data.</param>
		/// <returns></returns>
		/// <exception cref="com.garrarel.snowstorm.communication.channel.tcp.readers.exceptions.TCPHandshakeReaderException">Raised when the handshake reply was syntactically incorrect.</exception>
		/// <exception cref="com.garrarel.snowstorm.communication.channel.tcp.exception.TCPHandshakeException">Raised when communication server has not accepted the 'connect' message.</exception>
		public bool ReadFromStream(MemoryStream stream)
		{
			// Stops right after the reply, leaving later bytes in the stream. A partial reply
			// carries over to the next call.
			while (stream.Position < stream.Length)
			{
				byte b = (byte)stream.ReadByte();

				// CR
				if (b == 13)
				{
					if (readDelimiterBytes == 1)
					{
						throw new TCPHandshakeReaderException("Invalid \\r\\r sequence read in handshake reply.");
					}
					Debug.Assert(readDelimiterBytes == 0);

					readDelimiterBytes = 1;
				}

				// LF
				else if (b == 10)
				{
					if (readDelimiterBytes == 0)
					{
						throw new TCPHandshakeReaderException("Read newline without a carriage return in handshake reply.");
					}
					Debug.Assert(readDelimiterBytes == 1);

					// A second CRLF in a row is the empty line that ends the reply.
					if (isNewline)
					{
						string header = Encoding.UTF8.GetString(headerContentBuffer.ToArray());
						header = header.Trim();
						headerContentBuffer.SetLength(0);

						// Assume the server's happy, unless we read otherwise.
						if (header.Length < 3)
						{
							throw new TCPHandshakeReaderException("Handshake reply too short.");
						}
						// For example, "200 OK" is accepted, while "403 Denied" throws a
						// TCPHandshakeException with code 403.
						int code = Int32.Parse(header.Substring(0, 3));
						if (code != 200)
						{
							throw new TCPHandshakeException(header, code);
						}
						readDelimiterBytes = 0;
						return true;
					}
					isNewline = true;
					readDelimiterBytes = 0;
				}
				else
				{
					if (readDelimiterBytes == 1)
					{
						throw new TCPHandshakeReaderException("Read carriage return without a newline in handshake reply");
					}
					// A line break is buffered only once the next line starts, so the trailing
					// CRLF never reaches the header text.
					if (isNewline)
					{
						isNewline = false;

						headerContentBuffer.WriteByte(Convert.ToByte('\r'));
						headerContentBuffer.WriteByte(Convert.ToByte('\n'));
					}
					headerContentBuffer.WriteByte(b);
				}
			}
			return false;
		}
	}
}
