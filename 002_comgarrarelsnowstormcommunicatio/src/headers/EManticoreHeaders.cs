/*
 * Holds string constants for the HTTP header names used by the communication layer. CONTENT_TYPE
 * is the standard HTTP header name.
 */
using System;

namespace com.garrarel.snowstorm.communication.headers
{
    public static class EManticoreHeaders
    {
        public const string APPLICATION_VERSION = "X-Manticore-Version";
        public const string APPLICATION_NAME = "X-Manticore-Application";
        public const string ACCESS_TOKEN = "X-Access-Token";
        public const string MESSAGE_TYPE = "X-Manticore-Type-Id";
        public const string SEQUENCE_ID = "TODO";
        /// <summary>
        /// This is the same header name that SessionAuthenticator sets as a literal when it posts
        /// the handshake.
        /// </summary>
        public const string COMMUNICATION_PROTOCOL = "X-Manticore-Protocol";
        public const string CONTENT_TYPE = "Content-Type";
    }
}
