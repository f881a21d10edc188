/*
 * Encodes one object graph as AMF0 into an in-memory stream. WriteValue picks a marker from the
 * value's runtime type and recurses through dictionaries, enumerables and public fields into the
 * same stream. Scalars are written inline, while every other non-null value enters a reference
 * table before its contents, so meeting it again costs only a short reference. Integers and
 * doubles go out big-endian through one scratch buffer, and ToArray copies out what has been
 * written.
 */
using System;
using System.Buffers.Binary;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using allalor.common.typeregistry;

namespace Snowstorm.Serialization.Amf
{
    /// <summary>
    /// Writes one value as AMF0 (big-endian); objects and arrays already written are sent as
    /// references.
    /// </summary>
    internal sealed class Amf0Writer
    {
        #region State

        private readonly MemoryStream _stream = new MemoryStream();
        private readonly byte[] _buffer = new byte[8];
        /// <summary>
        /// Keyed by identity, not Equals, so only the very same instance becomes a reference; equal
        /// but distinct objects are written in full each time.
        /// </summary>
        private readonly Dictionary<object, int> _references = new Dictionary<object, int>(ReferenceEqualityComparer.Instance);
        private int _referenceCount;

        #endregion

        #region Methods

        /// <summary>The bytes written so far.</summary>
        public byte[] ToArray()
        {
            return _stream.ToArray();
        }

        /// <summary>Writes a value, with its marker.</summary>
        public void WriteValue(object value)
        {
            if (value == null)
            {
                _stream.WriteByte(Amf0Marker.Null);
                return;
            }
            if (value is string text)
            {
                WriteString(text);
                return;
            }
            // A char becomes a one-character string, e.g. 'A' gives 0x02, length 1, then 0x41.
            if (value is char character)
            {
                WriteString(character.ToString());
                return;
            }
            if (value is bool flag)
            {
                _stream.WriteByte(Amf0Marker.Boolean);
                _stream.WriteByte(flag ? (byte)1 : (byte)0);
                return;
            }
            if (value is DateTime date)
            {
                WriteDate(date);
                return;
            }
            Type type = value.GetType();
            if (type.IsEnum)
            {
                // An enum goes through its underlying integer, so a member whose number is 3 is
                // written as the Number 3.0.
                object number = Convert.ChangeType(value, Enum.GetUnderlyingType(type), CultureInfo.InvariantCulture);
                WriteNumber(Convert.ToDouble(number, CultureInfo.InvariantCulture));
                return;
            }
            if (AmfUtils.IsNumeric(type))
            {
                WriteNumber(Convert.ToDouble(value, CultureInfo.InvariantCulture));
                return;
            }

            // Everything below goes into the reference table.
            int index;
            // A reference carries only a u16 index, so a value whose index is above 65535 falls
            // through and is written in full again.
            if (_references.TryGetValue(value, out index) && index <= ushort.MaxValue)
            {
                _stream.WriteByte(Amf0Marker.Reference);
                WriteUInt16(index);
                return;
            }
            // The value is registered before its contents, so an object that contains itself is
            // written as a reference back to it instead of recursing without end; indexes start at
            // 0 in first-write order.
            _references[value] = _referenceCount++;

            // Dictionaries are enumerable too, so they are tested first to keep their keys.
            List<KeyValuePair<string, object>> entries = GetDictionaryEntries(value);
            if (entries != null)
            {
                _stream.WriteByte(Amf0Marker.EcmaArray);
                WriteUInt32((uint)entries.Count);
                foreach (KeyValuePair<string, object> entry in entries)
                {
                    WriteKey(entry.Key);
                    WriteValue(entry.Value);
                }
                WriteObjectEnd();
            }
            else if (value is IEnumerable enumerable)
            {
                // Items are buffered because the u32 count must precede them and an IEnumerable
                // does not give its count.
                List<object> items = new List<object>();
                foreach (object item in enumerable)
                {
                    items.Add(item);
                }
                _stream.WriteByte(Amf0Marker.StrictArray);
                WriteUInt32((uint)items.Count);
                foreach (object item in items)
                {
                    WriteValue(item);
                }
            }
            else
            {
                _stream.WriteByte(Amf0Marker.TypedObject);
                // The registry's name is used when the type's assembly is registered, else the CLR
                // full name; the properties are the public instance fields.
                WriteKey(TypeRegistry.GetRegisteredClassName(type) ?? type.FullName);
                foreach (FieldInfo field in AmfUtils.GetFields(type).Values)
                {
                    WriteKey(field.Name);
                    WriteValue(field.GetValue(value));
                }
                WriteObjectEnd();
            }
        }

        /// <summary>The entries of a dictionary (non-generic or generic), keys as strings; null if it is none.</summary>
        private static List<KeyValuePair<string, object>> GetDictionaryEntries(object value)
        {
            List<KeyValuePair<string, object>> entries = new List<KeyValuePair<string, object>>();
            if (value is IDictionary dictionary)
            {
                foreach (DictionaryEntry entry in dictionary)
                {
                    entries.Add(new KeyValuePair<string, object>(KeyToString(entry.Key), entry.Value));
                }
                return entries;
            }
            Type type = value.GetType();
            // Generic dictionaries without the non-generic IDictionary are read item by item as
            // KeyValuePair values through reflection.
            Type[] arguments = AmfUtils.GetGenericArguments(type, typeof(IDictionary<,>))
                ?? AmfUtils.GetGenericArguments(type, typeof(IReadOnlyDictionary<,>));
            if (arguments == null)
            {
                return null;
            }
            Type pairType = typeof(KeyValuePair<,>).MakeGenericType(arguments);
            PropertyInfo keyProperty = pairType.GetProperty("Key");
            PropertyInfo valueProperty = pairType.GetProperty("Value");
            foreach (object pair in (IEnumerable)value)
            {
                entries.Add(new KeyValuePair<string, object>(KeyToString(keyProperty.GetValue(pair)), valueProperty.GetValue(pair)));
            }
            return entries;
        }

        private static string KeyToString(object key)
        {
            // The invariant culture makes 1.5 become "1.5" in any locale.
            return Convert.ToString(key, CultureInfo.InvariantCulture) ?? string.Empty;
        }

        private void WriteString(string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            // The length counts UTF-8 bytes, not chars: "héllo" is 6 bytes, written as 0x02, 0x00
            // 0x06, then the bytes; past 65535 bytes the LongString form with a u32 length is
            // used.
            if (bytes.Length > ushort.MaxValue)
            {
                _stream.WriteByte(Amf0Marker.LongString);
                WriteUInt32((uint)bytes.Length);
            }
            else
            {
                _stream.WriteByte(Amf0Marker.String);
                WriteUInt16(bytes.Length);
            }
            _stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>A property name or class name: u16 length and UTF-8, no marker.</summary>
        private void WriteKey(string key)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(key);
            if (bytes.Length > ushort.MaxValue)
            {
                throw new InvalidOperationException("AMF0 property or class name longer than 65535 bytes.");
            }
            WriteUInt16(bytes.Length);
            _stream.Write(bytes, 0, bytes.Length);
        }

        private void WriteDate(DateTime date)
        {
            // Local times are moved to UTC; Utc and Unspecified ticks are taken as UTC as they
            // are.
            DateTime utc = date.Kind == DateTimeKind.Local ? date.ToUniversalTime() : date;
            _stream.WriteByte(Amf0Marker.Date);
            // Milliseconds since the Unix epoch as a double, e.g. 1.5 seconds after it gives
            // 1500.0; earlier dates give negative values.
            WriteDouble((utc.Ticks - DateTime.UnixEpoch.Ticks) / (double)TimeSpan.TicksPerMillisecond);
            WriteUInt16(0);
        }

        private void WriteNumber(double number)
        {
            _stream.WriteByte(Amf0Marker.Number);
            WriteDouble(number);
        }

        private void WriteObjectEnd()
        {
            // An empty key followed by the ObjectEnd marker closes both typed objects and ECMA
            // arrays.
            WriteUInt16(0);
            _stream.WriteByte(Amf0Marker.ObjectEnd);
        }

        private void WriteDouble(double number)
        {
            BinaryPrimitives.WriteDoubleBigEndian(_buffer, number);
            _stream.Write(_buffer, 0, 8);
        }

        private void WriteUInt16(int number)
        {
            // Callers keep the value within 0 to 65535, since the cast keeps only the low 16 bits.
            BinaryPrimitives.WriteUInt16BigEndian(_buffer, (ushort)number);
            _stream.Write(_buffer, 0, 2);
        }

        private void WriteUInt32(uint number)
        {
            BinaryPrimitives.WriteUInt32BigEndian(_buffer, number);
            _stream.Write(_buffer, 0, 4);
        }

        #endregion
    }
}
