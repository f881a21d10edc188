using System;

namespace com.garrarel.snowstorm.communication.protocol
{
    /// <summary>
    /// A transport protocol, named in the session handshake's X-Manticore-Protocol header. See <see cref="EProtocol" />.
    /// </summary>
    public sealed class Protocol
    {
        public readonly string Name;

        public Protocol(string name)
        {
            if(string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            Name = name;
        }
    }
}
