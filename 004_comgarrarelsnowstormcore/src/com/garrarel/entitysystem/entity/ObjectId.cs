using System;
using System.Buffers.Binary;
using System.Security.Cryptography;
using System.Threading;

namespace com.garrarel.entitysystem.entity
{
	/// <summary>
	/// A database id in the form of a Mongo ObjectId: 24 lowercase hex characters (4 bytes of
	/// seconds since 1970, 5 random bytes fixed for the process, a 3-byte counter).
	/// </summary>
	[Serializable]
	public class ObjectId
	{
		/// <summary>
		/// Random bytes of this process.
		/// </summary>
		private static readonly byte[] ProcessBytes = RandomNumberGenerator.GetBytes(5);

		/// <summary>
		/// Counter of the ids made by this process; starts at a random value.
		/// </summary>
		private static int _counter = RandomNumberGenerator.GetInt32(0x1000000);

		/// <summary>
		/// The id, 24 hex characters; null for no id.
		/// </summary>
		public string value;

		/// <summary>
		/// For deserialization.
		/// </summary>
		private ObjectId()
		{
		}

		public ObjectId(string value)
		{
			this.value = value;
		}

		/// <summary>
		/// The id string.
		/// </summary>
		public string ValueOf()
		{
			return value;
		}

		/// <summary>
		/// A new id, unique within the process and, with high probability, across processes.
		/// </summary>
		public static ObjectId NewId()
		{
			byte[] bytes = new byte[12];
			BinaryPrimitives.WriteUInt32BigEndian(bytes, (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds());
			Array.Copy(ProcessBytes, 0, bytes, 4, 5);
			int counter = Interlocked.Increment(ref _counter) & 0xFFFFFF;
			bytes[9] = (byte)(counter >> 16);
			bytes[10] = (byte)(counter >> 8);
			bytes[11] = (byte)counter;
			return new ObjectId(Convert.ToHexStringLower(bytes));
		}

		public override string ToString()
		{
			return value ?? string.Empty;
		}
	}
}
