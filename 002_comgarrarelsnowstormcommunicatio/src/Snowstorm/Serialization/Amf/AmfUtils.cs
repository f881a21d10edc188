using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Snowstorm.Serialization.Amf
{
    /// <summary>
    /// AMF0 encoding and decoding of one value per byte array, and the conversion of decoded
    /// values to CLR types. Classes travel as typed objects named through the type registry; their
    /// properties are the public instance fields.
    /// </summary>
    public static class AmfUtils
    {
        #region State

        private static readonly ConcurrentDictionary<Type, Dictionary<string, FieldInfo>> FieldsByType =
            new ConcurrentDictionary<Type, Dictionary<string, FieldInfo>>();

        #endregion

        #region Methods

        /// <summary>Encodes a value as one AMF0 value.</summary>
        public static byte[] Serialize(object value)
        {
            Amf0Writer writer = new Amf0Writer();
            writer.WriteValue(value);
            return writer.ToArray();
        }

        /// <summary>
        /// Decodes one AMF0 value: numbers come back as double, objects and ECMA arrays as
        /// Dictionary&lt;string, object&gt;, strict arrays as List&lt;object&gt;, typed objects as
        /// instances of their registered class.
        /// </summary>
        public static object Deserialize(byte[] data)
        {
            return new Amf0Reader(data).ReadValue();
        }

        /// <summary>Decodes one AMF0 value and converts it to T (see <see cref="ConvertTo"/>).</summary>
        public static T Deserialize<T>(byte[] data)
        {
            return (T)ConvertTo(Deserialize(data), typeof(T));
        }

        /// <summary>
        /// Converts a decoded AMF value to the given type: as is when it already fits; numbers to
        /// numeric types and enums; strings to enums (by name) and one-character strings to char;
        /// lists to arrays and lists of the element type; dictionaries to typed dictionaries or to
        /// classes (public fields filled); null to the type's default. Throws InvalidCastException
        /// otherwise.
        /// </summary>
        public static object ConvertTo(object value, Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }
            if (value == null)
            {
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            }
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (target.IsInstanceOfType(value))
            {
                return value;
            }
            Type source = value.GetType();
            bool sourceIsNumber = IsNumeric(source) || source.IsEnum;
            object result = null;
            if (target.IsEnum)
            {
                if (value is string name)
                {
                    result = Enum.Parse(target, name);
                }
                else if (sourceIsNumber)
                {
                    result = Enum.ToObject(target, Convert.ToInt64(value, CultureInfo.InvariantCulture));
                }
            }
            else if (IsNumeric(target))
            {
                if (sourceIsNumber)
                {
                    result = Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
                }
            }
            else if (target == typeof(char))
            {
                if (value is string text && text.Length == 1)
                {
                    result = text[0];
                }
            }
            else if (value is IList list)
            {
                result = ConvertList(list, target);
            }
            else if (value is IDictionary dictionary)
            {
                result = ConvertDictionary(dictionary, target);
            }
            if (result == null)
            {
                throw new InvalidCastException("Cannot convert AMF value of type " + source.FullName + " to " + type.FullName + ".");
            }
            return result;
        }

        /// <summary>A list as an array, a List&lt;T&gt; (or an interface it has) or a concrete IList; null if the target is none.</summary>
        private static object ConvertList(IList list, Type target)
        {
            if (target.IsArray)
            {
                Type elementType = target.GetElementType();
                Array array = Array.CreateInstance(elementType, list.Count);
                for (int i = 0; i < list.Count; i++)
                {
                    array.SetValue(ConvertTo(list[i], elementType), i);
                }
                return array;
            }
            Type[] arguments = GetGenericArguments(target, typeof(IEnumerable<>));
            Type element = arguments != null ? arguments[0] : typeof(object);
            Type listType = typeof(List<>).MakeGenericType(element);
            IList result;
            if (target.IsAssignableFrom(listType))
            {
                result = (IList)Activator.CreateInstance(listType);
            }
            else if (typeof(IList).IsAssignableFrom(target) && !target.IsAbstract && !target.IsInterface)
            {
                result = (IList)Activator.CreateInstance(target);
            }
            else
            {
                return null;
            }
            foreach (object item in list)
            {
                result.Add(ConvertTo(item, element));
            }
            return result;
        }

        /// <summary>A dictionary as a typed dictionary or as a class with its fields filled; null if the target is neither.</summary>
        private static object ConvertDictionary(IDictionary dictionary, Type target)
        {
            Type[] arguments = GetGenericArguments(target, typeof(IDictionary<,>))
                ?? GetGenericArguments(target, typeof(IReadOnlyDictionary<,>));
            if (arguments != null)
            {
                Type dictionaryType = typeof(Dictionary<,>).MakeGenericType(arguments);
                object result;
                if (target.IsAssignableFrom(dictionaryType))
                {
                    result = Activator.CreateInstance(dictionaryType);
                }
                else if (!target.IsAbstract && !target.IsInterface)
                {
                    result = Activator.CreateInstance(target);
                }
                else
                {
                    return null;
                }
                IDictionary untyped = result as IDictionary;
                MethodInfo add = untyped == null ? target.GetMethod("Add", arguments) : null;
                foreach (DictionaryEntry entry in dictionary)
                {
                    object key = ConvertKey(entry.Key, arguments[0]);
                    object value = ConvertTo(entry.Value, arguments[1]);
                    if (untyped != null)
                    {
                        untyped[key] = value;
                    }
                    else
                    {
                        add.Invoke(result, new[] { key, value });
                    }
                }
                return result;
            }
            if (target.IsPrimitive || target.IsAbstract || target.IsInterface || target.IsArray || target == typeof(string)
                || target == typeof(decimal) || target == typeof(DateTime) || typeof(IEnumerable).IsAssignableFrom(target))
            {
                return null;
            }
            object instance = CreateInstance(target);
            Dictionary<string, FieldInfo> fields = GetFields(target);
            foreach (DictionaryEntry entry in dictionary)
            {
                FieldInfo field;
                if (entry.Key is string name && fields.TryGetValue(name, out field))
                {
                    field.SetValue(instance, ConvertTo(entry.Value, field.FieldType));
                }
            }
            return instance;
        }

        /// <summary>A dictionary key (a string on the wire) as the key type: string, enum, number, or any type with a public static Parse(string).</summary>
        private static object ConvertKey(object key, Type keyType)
        {
            string text = key as string;
            if (text == null || keyType.IsInstanceOfType(key))
            {
                return ConvertTo(key, keyType);
            }
            if (keyType.IsEnum)
            {
                return Enum.Parse(keyType, text);
            }
            if (IsNumeric(keyType) || keyType == typeof(bool) || keyType == typeof(char))
            {
                return Convert.ChangeType(text, keyType, CultureInfo.InvariantCulture);
            }
            MethodInfo parse = keyType.GetMethod("Parse", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(string) }, null);
            if (parse != null && keyType.IsAssignableFrom(parse.ReturnType))
            {
                return parse.Invoke(null, new object[] { text });
            }
            throw new InvalidCastException("Cannot convert dictionary key '" + text + "' to " + keyType.FullName + ".");
        }

        /// <summary>True for the CLR numeric types (not enums, char or bool).</summary>
        internal static bool IsNumeric(Type type)
        {
            if (type.IsEnum)
            {
                return false;
            }
            TypeCode code = Type.GetTypeCode(type);
            return code >= TypeCode.SByte && code <= TypeCode.Decimal;
        }

        /// <summary>The type's public instance fields, inherited ones included, by name (the most derived wins).</summary>
        internal static Dictionary<string, FieldInfo> GetFields(Type type)
        {
            return FieldsByType.GetOrAdd(type, t =>
            {
                Dictionary<string, FieldInfo> fields = new Dictionary<string, FieldInfo>();
                foreach (FieldInfo field in t.GetFields(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (!fields.ContainsKey(field.Name))
                    {
                        fields.Add(field.Name, field);
                    }
                }
                return fields;
            });
        }

        /// <summary>A new instance through its parameterless constructor (public or not), or uninitialized when it has none.</summary>
        internal static object CreateInstance(Type type)
        {
            ConstructorInfo constructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return type.IsValueType || constructor != null
                ? Activator.CreateInstance(type, true)
                : RuntimeHelpers.GetUninitializedObject(type);
        }

        /// <summary>The arguments of the generic interface (e.g. IDictionary&lt;,&gt;) the type is or implements; null if none.</summary>
        internal static Type[] GetGenericArguments(Type type, Type genericInterface)
        {
            if (type.IsGenericType && type.GetGenericTypeDefinition() == genericInterface)
            {
                return type.GetGenericArguments();
            }
            foreach (Type implemented in type.GetInterfaces())
            {
                if (implemented.IsGenericType && implemented.GetGenericTypeDefinition() == genericInterface)
                {
                    return implemented.GetGenericArguments();
                }
            }
            return null;
        }

        #endregion
    }

    /// <summary>The AMF0 type markers used here.</summary>
    internal static class Amf0Marker
    {
        public const byte Number = 0x00;
        public const byte Boolean = 0x01;
        public const byte String = 0x02;
        public const byte Object = 0x03;
        public const byte Null = 0x05;
        public const byte Undefined = 0x06;
        public const byte Reference = 0x07;
        public const byte EcmaArray = 0x08;
        public const byte ObjectEnd = 0x09;
        public const byte StrictArray = 0x0A;
        public const byte Date = 0x0B;
        public const byte LongString = 0x0C;
        public const byte TypedObject = 0x10;
    }
}
