/*
 * Writes and reads save-file values in a compact binary form. Int and bool go out as BinaryWriter
 * writes them. String and byte[] go behind a presence flag so that null survives the round trip.
 * The dictionary class stores an entry count, then each key and value through the single-type
 * class. Read must mirror Write step for step, since nothing in the stream marks types.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace OptimizedSerialization
{
    /// <summary>
    /// Compact binary writing and reading of the save files' values: int, bool, string (null allowed) and byte[].
    /// </summary>
    public static class OptzSerializer<T>
    {
        public static void Write(BinaryWriter writer, T value)
        {
            // Boxing lets the runtime type checks below cast the unconstrained T to its concrete
            // type.
            object boxed = value;
            if (typeof(T) == typeof(int))
            {
                writer.Write((int)boxed);
            }
            else if (typeof(T) == typeof(bool))
            {
                writer.Write((bool)boxed);
            }
            else if (typeof(T) == typeof(string) || typeof(T) == typeof(byte[]))
            {
                // A presence flag comes first, so a null writes only this one false byte. Example:
                // byte[] {1,2,3} takes 1 + 4 + 3 = 8 bytes.
                writer.Write(boxed != null);
                if (boxed == null)
                    return;
                if (boxed is string)
                {
                    writer.Write((string)boxed);
                }
                else
                {
                    // The length goes first so Read knows how many bytes to take.
                    writer.Write(((byte[])boxed).Length);
                    writer.Write((byte[])boxed);
                }
            }
            else
            {
                throw new NotSupportedException(typeof(T).FullName);
            }
        }

        public static void Read(BinaryReader reader, ref T value)
        {
            object read;
            if (typeof(T) == typeof(int))
                read = reader.ReadInt32();
            else if (typeof(T) == typeof(bool))
                read = reader.ReadBoolean();
            else if (typeof(T) == typeof(string))
                read = reader.ReadBoolean() ? reader.ReadString() : null;
            else if (typeof(T) == typeof(byte[]))
                read = reader.ReadBoolean() ? reader.ReadBytes(reader.ReadInt32()) : null;
            else
                throw new NotSupportedException(typeof(T).FullName);
            value = (T)read;
        }
    }

    /// <summary>
    /// A dictionary as its count, then each key and value through <see cref="OptzSerializer{T}" />.
    /// </summary>
    public static class OptzSerializer<TDict, TKey, TValue> where TDict : IDictionary<TKey, TValue>, new()
    {
        public static void Write(BinaryWriter writer, TDict dictionary)
        {
            writer.Write(dictionary.Count);
            foreach (var entry in dictionary)
            {
                OptzSerializer<TKey>.Write(writer, entry.Key);
                OptzSerializer<TValue>.Write(writer, entry.Value);
            }
        }

        public static void Read(BinaryReader reader, ref TDict dictionary)
        {
            // Entries go into a new dictionary, which replaces the caller's reference only after
            // all of them are read; a repeated key keeps its last value.
            var read = new TDict();
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                TKey key = default(TKey);
                TValue value = default(TValue);
                OptzSerializer<TKey>.Read(reader, ref key);
                OptzSerializer<TValue>.Read(reader, ref value);
                read[key] = value;
            }
            dictionary = read;
        }
    }
}
