/*
 * Parses the tilde-separated handshake reply into a session token, a game server host and port, a
 * server clock and a compression flag. Instances come only from the nested Builder, because the
 * constructor is private. Build splits the text and requires exactly five fields. It checks each
 * field for emptiness and format, then converts the port, timestamp and flag. Text with any other
 * field count is rethrown as an HTTP status when its first three characters parse as a number.
 */
using System;
using System.IO;
using com.garrarel.snowstorm.communication.channel.http.exception;
using com.garrarel.snowstorm.communication.session.exception;
using allalor.common.log;
using allalor.common.time;

namespace com.garrarel.snowstorm.communication.session
{
    public class SessionAuthenticationResponse
    {
        /// <summary>
        /// For example, 'tok~host~4000~1400000000~true' splits into five fields.
        /// </summary>
        public const char DataSeparator = '~';

        protected const short InboundValueAmount = 5;

        public readonly string GameServerHost;

        public readonly int GameServerPort;

        public readonly Clock ServerTime;

        public readonly Session Session;

        public readonly bool UseCompression;

        private SessionAuthenticationResponse(Session session, string serverHost, int serverPort, Clock serverTime,
            bool useCompression)
        {
            Session = session;
            GameServerHost = serverHost;
            GameServerPort = serverPort;
            ServerTime = serverTime;
            UseCompression = useCompression;
        }

        public class Builder
        {
            /// <summary>
            /// These hold the raw strings of the last parsed reply; reusing one Builder overwrites
            /// them.
            /// </summary>
            private string gameServerConnectionPort;
            private string gameServerHostName;
            private string gameServerTimeStamp;
            private string sessionAccessToken;
            private string useCompression;

            public Builder()
            {
            }

            /// <summary>
            /// Reads the reader to its end and delegates to the string overload; disposing the
            /// reader is left to the caller.
            /// </summary>
            public SessionAuthenticationResponse Build(TextReader responseReader)
            {
                if (responseReader == null)
                    throw new ArgumentNullException("responseReader");

                return Build(responseReader.ReadToEnd());
            }

            public SessionAuthenticationResponse Build(string responseText)
            {
                if (string.IsNullOrEmpty(responseText))
                    throw new ArgumentNullException("responseText");
                
                Log.Debug("Received authentication response of {0} characters from server.", responseText.Length);

                var data = responseText.Split(DataSeparator);
                // Any count other than five means the text is not a handshake reply.
                if (data.Length != InboundValueAmount)
                {
                    HttpHandshakeException exception = null;
                    try
                    {
                        // Only the first field is read: trailing carriage returns are cut, and its
                        // first three characters must parse as the status, so '404 Not Found'
                        // gives 404.
                        var raw = data[0].TrimEnd('\r');
                        var httpStatus = int.Parse(raw.Substring(0,3));

                        exception = new HttpHandshakeException(raw, httpStatus);
                    }
                    catch (Exception)
                    {
                        // A first field shorter than three characters, or one without a numeric
                        // prefix, ends up here as a field-count error.
                        throw new InvalidAuthenticationResponseFormatException(string.Format(
                            "Expected to receive '{0}' values from server, received '{1}'.",
                            InboundValueAmount,
                            data.Length));
                    }
                    // This is thrown outside the try so that the catch above cannot turn it into a
                    // format error.
                    throw exception;
                }
                
                sessionAccessToken = data[0];
                gameServerHostName = data[1];
                gameServerConnectionPort = data[2];
                gameServerTimeStamp = data[3];
                useCompression = data[4];

                // The compression flag has no empty check; an empty flag instead fails the bool
                // parse below.
                if (string.IsNullOrEmpty(sessionAccessToken))
                {
                    throw new InvalidAuthenticationResponseDataException("SessionAccessToken", sessionAccessToken,
                        "Received invalid (null or empty) access token");
                }
                if (string.IsNullOrEmpty(gameServerHostName))
                {
                    throw new InvalidAuthenticationResponseDataException("GameServerHostName", gameServerHostName,
                        "Received invalid (null or empty) server host name/ip");
                }
                if (string.IsNullOrEmpty(gameServerConnectionPort))
                {
                    throw new InvalidAuthenticationResponseDataException("GameServerConnectionPort", gameServerConnectionPort,
                        "Received invalid (null or empty) server connection port");
                }
                if (string.IsNullOrEmpty(gameServerTimeStamp))
                {
                    throw new InvalidAuthenticationResponseDataException("GameServerTimeStamp", gameServerTimeStamp,
                        "Received invalid (null or empty) server timestamp");
                }

                long value;
                if (!long.TryParse(gameServerTimeStamp, out value))
                {
                    throw new InvalidAuthenticationResponseDataException("GameServerTimeStamp", gameServerTimeStamp,
                        "Received invalid (wrongly formatted) server timestamp. It should be a 'long' represented as a string");
                }

                var timestamp = new Clock();
                // The parsed number is converted by TimeUtils and stored in UTC on a new Clock.
                timestamp.CurrentTime = TimeUtils.TimeStampToDateTime(value).ToUniversalTime();

                int port;
                // Any text that parses as an int is taken as the port.
                if (!int.TryParse(gameServerConnectionPort, out port))
                {
                    throw new InvalidAuthenticationResponseDataException("GameServerConnectionPort", gameServerConnectionPort,
                        "Received invalid (wrongly formatted) server connection port. It should be an 'int' represented as a string");
                }

                bool compression;
                // After lower-casing, only 'true' and 'false' parse, so 'True' works but '1' or
                // 'yes' do not.
                if (!bool.TryParse(useCompression.ToLower(), out compression))
                {
                    throw new InvalidAuthenticationResponseDataException("UseCompression", useCompression,
                        "Received invalid (wrongly formatted) compression flag. It should be a 'bool' represented as a string");
                }
                
                // Session's constructor will not throw here, because the token was already checked
                // to be non-empty.
                return new SessionAuthenticationResponse(new Session(sessionAccessToken), gameServerHostName, port,
                    timestamp, compression);
            }
        }
    }
}
