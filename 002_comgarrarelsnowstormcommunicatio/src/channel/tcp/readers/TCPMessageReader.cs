using System;
using System.Collections.Generic;
using System.IO;

namespace com.garrarel.snowstorm.communication.channel.tcp.readers
{
	/// <summary>
	/// Splits a byte stream into messages. Each has a 4-byte big-endian length header that counts
	/// itself. A partial header or body carries over between calls.
	/// </summary>
	public class TCPMessageReader : IDisposable
	{
		const int MESSAGE_HEADER_SIZE = 4;

		MemoryStream header;
		MemoryStream message;

		bool readingHeader = false;
		bool readingMessage = false;
		int messageLength = 0;

		public Queue<byte[]> ParsedMessages { get; private set; }

		public TCPMessageReader()
		{
			Reset();
		}

		/// <summary>
		/// This method *MUST* be called to free unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			header.Close();
			header = null;
			message.Close();
			message = null;
			ParsedMessages.Clear();
			ParsedMessages = null;
		}

		/// <summary>
		/// Resets internal state, preparing for reading new messages from a stream.
		/// </summary>
		public void Reset()
		{
			ParsedMessages = new Queue<byte[]>();
			readingHeader = true;
			readingMessage = false;
			messageLength = 0;
			header = new MemoryStream(MESSAGE_HEADER_SIZE);
			message = new MemoryStream();
		}

		/// <summary>
		/// Read data from a memory stream and parse it to decide if we've got
		/// enough to isolate the message header & build a complete message.
		/// </summary>
		/// <param name="stream">The stream from which to read data.</param>
		public void ReadFromStream(MemoryStream stream)
		{
			lock (this)
			{
				long bytesRead = stream.Length - stream.Position;
				while (bytesRead > 0)
				{
					// First, read the header if we don't already have it...
					if (readingHeader)
					{
						// The header may arrive split across calls; it fills up to 4 bytes.
						while (header.Length < MESSAGE_HEADER_SIZE && bytesRead != 0)
						{
							header.WriteByte((byte)stream.ReadByte());
							bytesRead--;
						}
						if (header.Length == MESSAGE_HEADER_SIZE)
						{
							readingMessage = true;
							readingHeader = false;

							header.Position = 0;

							byte[] lengthBytes = new byte[MESSAGE_HEADER_SIZE];
							header.Read(lengthBytes, 0, lengthBytes.Length);

							// The length is big-endian, so it is reversed on little-endian hosts.
							if (BitConverter.IsLittleEndian)
							{
								Array.Reverse(lengthBytes);
							}
							messageLength = BitConverter.ToInt32(lengthBytes, 0);
							// For example, a header of 00 00 00 0A gives 10 - 4 = 6 payload bytes.
							messageLength -= MESSAGE_HEADER_SIZE;		// Length output is +4, we discard the current 4 bytes.
							header.SetLength(0);

							// Assume an empty message is probably a heart-beat message.
							if (messageLength <= 0)
							{
								readingHeader = true;
								readingMessage = false;
								continue;
							}
							message.SetLength(0);
						}
					}

					// After reading the header, we may have enough content to parse the message.
					if (readingMessage)
					{
						// Takes the smaller of the bytes available and the bytes the message still
						// lacks.
						int desired = bytesRead < messageLength ? (int)bytesRead : messageLength;
						int remaining = (int)(messageLength - message.Length);
						desired = desired > remaining ? remaining : desired;
						bytesRead -= desired;

						byte[] buffer = new byte[desired];
						stream.Read(buffer, 0, buffer.Length);
						message.Write(buffer, 0, buffer.Length);

						if (message.Length == messageLength)
						{
							readingHeader = true;
							readingMessage = false;

							message.Position = 0;
							// ToArray copies the whole buffer regardless of Position.
							byte[] parsedMessage = message.ToArray();
							message.SetLength(0);

							ParsedMessages.Enqueue(parsedMessage);
						}
					}
				}
			}
		}
	}
}
