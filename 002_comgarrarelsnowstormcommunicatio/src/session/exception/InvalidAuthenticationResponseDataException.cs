/*
 * Exception for a handshake reply field that comes in the right count but is empty or unparsable.
 * It carries the field's name and its raw value.
 */
using System;

namespace com.garrarel.snowstorm.communication.session.exception
{
    public class InvalidAuthenticationResponseDataException : Exception
    {
        public InvalidAuthenticationResponseDataException(string key, string value, string message) : base(message)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; protected set; }

        public string Value { get; protected set; }
    }
}
