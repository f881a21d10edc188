using System;

namespace com.garrarel.snowstorm.communication.codec.attributes
{
    /// <summary>
    /// The superclass of the serialization attributes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public abstract class SerializationAttribute : Attribute
    {
    }

    /// <summary>
    /// This class represents the encrypted property of a class.
    /// </summary>
    public class EncryptedAttribute : SerializationAttribute
    {
    }

    /// <summary>
    /// This class represents the compressed property of a class.
    /// </summary>
    public class CompressedAttribute : SerializationAttribute
    {
    }
}
