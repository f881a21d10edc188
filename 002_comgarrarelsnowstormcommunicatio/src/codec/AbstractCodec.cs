using System;
using System.IO;
using com.garrarel.snowstorm.communication.channel;
using com.garrarel.snowstorm.communication.contenttype;
using com.garrarel.snowstorm.communication.processable;
using LZ4s;

namespace com.garrarel.snowstorm.communication.codec
{
	/// <summary>
	/// Subclasses serialise payloads. Optional LZ4 wrapping takes the form [4-byte big-endian
	/// uncompressed length][LZ4 block].
	/// </summary>
	public abstract class AbstractCodec
	{
		public const int COMPRESSED_LENGTH_HEADER_SIZE = 4;

		public ContentType ContentType { get; private set; }
		public bool UseCompression { get; internal set; }

		protected AbstractCodec(ContentType contentType)
		{
			if (contentType == null)
				throw new ArgumentNullException("contentType");

			ContentType = contentType;
		}

		public abstract byte[] Serialize(ProcessableOutboundMessage message, AbstractChannel channel);
		public abstract object Deserialize(byte[] messageContent, AbstractChannel channel);

		/// <summary>
		/// For example, 1000 bytes compressing to 300 give a 304-byte result starting with 00 00 03
		/// E8.
		/// </summary>
		protected virtual byte[] TryCompress(byte[] data)
		{
			if (UseCompression)
			{
				// No decompressed payload, instead we prepend a 4 byte length of the payload *before* compressed.
				int originalLength = data.Length;

				byte[] compressed = new byte[LZ4Codec.MaximumOutputLength(originalLength)];
				int encoded = LZ4Codec.Encode32(data, 0, originalLength, compressed, 0, compressed.Length);

				// Prepend uncompressed length (later used to pre-allocate a buffer when decompressing)
				byte[] originalLengthBytes = BitConverter.GetBytes(originalLength);
				if (BitConverter.IsLittleEndian) Array.Reverse(originalLengthBytes);

				byte[] buffer = new byte[originalLengthBytes.Length + encoded];
				Buffer.BlockCopy(originalLengthBytes, 0, buffer, 0, originalLengthBytes.Length);
				Buffer.BlockCopy(compressed, 0, buffer, originalLengthBytes.Length, encoded);

				return buffer;
			}
			else
				return data;
		}

		protected virtual byte[] TryDecompress(byte[] data)
		{
			if (UseCompression)
			{
				// Decode the uncompressed length that was prepended before the data.
				if (BitConverter.IsLittleEndian) Array.Reverse(data, 0, COMPRESSED_LENGTH_HEADER_SIZE);
				int originalLength = BitConverter.ToInt32(data, 0);

				// Payload length is total minus the first 4 bytes representing the original, uncompressed payload length.
				int payloadLength = data.Length - COMPRESSED_LENGTH_HEADER_SIZE;

				// An LZ4 block never expands its input by a factor of 255 or more.
				if (originalLength < 0 || originalLength > (long)payloadLength * 255)
					throw new InvalidDataException("Declared uncompressed length does not match the compressed payload.");

				// Decompress the remaining data from the actual payload.
				return LZ4Codec.Decode32(data, COMPRESSED_LENGTH_HEADER_SIZE, payloadLength, originalLength);
			}
			else
				return data;
		}
	}
}
