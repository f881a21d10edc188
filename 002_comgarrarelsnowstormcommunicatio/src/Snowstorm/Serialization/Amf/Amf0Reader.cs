/*
 * Decodes AMF0 values from a byte array, one ReadValue call per value, with a cursor that moves
 * forward through the data. ReadValue reads a one-byte marker and branches to a primitive reader
 * or to a container reader. Objects, ECMA arrays, strict arrays and typed objects are added to
 * _references before their members are read, so a Reference marker inside a nested value can point
 * back to the container that holds it. Each primitive read first calls Need, which throws
 * FormatException when too few bytes remain. Because the cursor and the reference table live on
 * the instance, consecutive ReadValue calls share both.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using allalor.common.typeregistry;

namespace Snowstorm.Serialization.Amf
{
    /// <summary>
    /// Reads AMF0 values (big-endian) from a byte array, keeping the table of objects and arrays
    /// read so far for references.
    /// </summary>
    internal sealed class Amf0Reader
    {
        #region State

        private readonly byte[] _data;
        private int _position;
        private readonly List<object> _references = new List<object>();

        #endregion

        #region Methods

        public Amf0Reader(byte[] data)
        {
            // A null array is rejected here, at construction, rather than failing on the first
            // read.
            _data = data ?? throw new ArgumentNullException(nameof(data));
        }

        /// <summary>Reads one value, marker first.</summary>
        public object ReadValue()
        {
            byte marker = ReadByte();
            switch (marker)
            {
                case Amf0Marker.Number:
                    return ReadDouble();
                case Amf0Marker.Boolean:
                    // Any nonzero byte reads as true.
                    return ReadByte() != 0;
                case Amf0Marker.String:
                    // The prefix is a byte count, not a character count; LongString below uses a
                    // 32-bit prefix instead of a 16-bit one.
                    return ReadUtf8(ReadUInt16());
                case Amf0Marker.LongString:
                    return ReadUtf8(ReadUInt32());
                case Amf0Marker.Null:
                case Amf0Marker.Undefined:
                    // Both markers give null, so callers cannot tell them apart.
                    return null;
                case Amf0Marker.Reference:
                {
                    int index = ReadUInt16();
                    // Indexes are zero-based, in the order containers were first read. Strings and
                    // dates are never added. E.g. an object holding a strict array gives index 0
                    // for the object and 1 for the array.
                    if (index >= _references.Count)
                    {
                        throw new FormatException("AMF0 reference " + index + " points past the " + _references.Count + " objects read.");
                    }
                    return _references[index];
                }
                case Amf0Marker.Object:
                    return ReadProperties(new Dictionary<string, object>());
                case Amf0Marker.EcmaArray:
                    ReadUInt32(); // The count is only a hint: the properties end with the end marker.
                    return ReadProperties(new Dictionary<string, object>());
                case Amf0Marker.StrictArray:
                {
                    long count = ReadUInt32();
                    // The capacity is capped by the bytes left, since each element needs at least
                    // its marker byte. A declared count of 4,000,000 with 20 bytes left reserves
                    // 20 slots, and Need throws once the data runs out.
                    List<object> list = new List<object>((int)Math.Min(count, _data.Length - _position));
                    // The list is added before its elements, so an element can refer back to it.
                    _references.Add(list);
                    for (long i = 0; i < count; i++)
                    {
                        list.Add(ReadValue());
                    }
                    return list;
                }
                case Amf0Marker.Date:
                {
                    double milliseconds = ReadDouble();
                    ReadUInt16(); // Time zone, always 0.
                    // Milliseconds since the UTC Unix epoch are turned into ticks (10,000 per
                    // millisecond) and rounded. E.g. 1.5 becomes 15,000 ticks.
                    return DateTime.UnixEpoch.AddTicks((long)Math.Round(milliseconds * TimeSpan.TicksPerMillisecond));
                }
                case Amf0Marker.TypedObject:
                    return ReadTypedObject();
                default:
                    // The reported position is one less than the cursor, which is where the marker
                    // byte itself sits.
                    throw new FormatException("Unsupported AMF0 marker 0x" + marker.ToString("X2") + " at " + (_position - 1) + ".");
            }
        }

        /// <summary>A typed object: an instance of the registered class, or its properties when the class is unknown.</summary>
        private object ReadTypedObject()
        {
            string className = ReadUtf8(ReadUInt16());
            Type type = TypeRegistry.GetTypeFromClassName(className);
            // The dictionary fallback still goes through ReadProperties, which adds it to the
            // reference table, so later indexes stay in line.
            if (type == null || type == typeof(object) || type.IsAbstract || type.IsInterface)
            {
                return ReadProperties(new Dictionary<string, object>());
            }
            object instance = AmfUtils.CreateInstance(type);
            // The instance is added before its fields are read, for the same reason as the arrays.
            _references.Add(instance);
            Dictionary<string, FieldInfo> fields = AmfUtils.GetFields(type);
            string key;
            while (TryReadKey(out key))
            {
                object value = ReadValue();
                FieldInfo field;
                // A key with no matching field still has its value read, so the cursor moves past
                // it.
                if (fields.TryGetValue(key, out field))
                {
                    field.SetValue(instance, AmfUtils.ConvertTo(value, field.FieldType));
                }
            }
            return instance;
        }

        private Dictionary<string, object> ReadProperties(Dictionary<string, object> properties)
        {
            _references.Add(properties);
            string key;
            while (TryReadKey(out key))
            {
                // On a duplicate key, the last value wins.
                properties[key] = ReadValue();
            }
            return properties;
        }

        /// <summary>Reads a property name; false at the end marker (empty name then 0x09).</summary>
        private bool TryReadKey(out string key)
        {
            key = ReadUtf8(ReadUInt16());
            // An empty name without a following end byte counts as a real property named "".
            if (key.Length == 0 && _position < _data.Length && _data[_position] == Amf0Marker.ObjectEnd)
            {
                _position++;
                return false;
            }
            return true;
        }

        private byte ReadByte()
        {
            Need(1);
            return _data[_position++];
        }

        private int ReadUInt16()
        {
            Need(2);
            int value = BinaryPrimitives.ReadUInt16BigEndian(new ReadOnlySpan<byte>(_data, _position, 2));
            _position += 2;
            return value;
        }

        private long ReadUInt32()
        {
            Need(4);
            // The value is returned as a long, so counts up to 4,294,967,295 stay positive.
            long value = BinaryPrimitives.ReadUInt32BigEndian(new ReadOnlySpan<byte>(_data, _position, 4));
            _position += 4;
            return value;
        }

        private double ReadDouble()
        {
            Need(8);
            double value = BinaryPrimitives.ReadDoubleBigEndian(new ReadOnlySpan<byte>(_data, _position, 8));
            _position += 8;
            return value;
        }

        private string ReadUtf8(long length)
        {
            Need(length);
            // Need has already checked that this many bytes remain, which bounds the length by the
            // array size, so the int casts cannot wrap.
            string value = Encoding.UTF8.GetString(_data, _position, (int)length);
            _position += (int)length;
            return value;
        }

        private void Need(long count)
        {
            // The check is done in long, so a 32-bit length above int.MaxValue compares correctly
            // instead of wrapping.
            if (_data.Length - _position < count)
            {
                throw new FormatException("AMF0 data ends too early (" + count + " more bytes needed at " + _position + ").");
            }
        }

        #endregion
    }
}
