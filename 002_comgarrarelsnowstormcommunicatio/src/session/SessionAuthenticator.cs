/*
 * Performs the HTTP handshake that opens a session. It posts a form-encoded request to the
 * handshake address and reports the outcome to one callback as a status code, an exception and a
 * parsed response. The body is written synchronously, while the reply is awaited with
 * BeginGetResponse, so the callback may run on another thread. Success reports OK with a
 * SessionAuthenticationResponse; each handled failure reports a status and an exception with a
 * null response. Subclasses can replace the address or the whole exchange through the two virtual
 * methods.
 */
using System;
using System.IO;
using System.Net;
using com.garrarel.snowstorm.communication.channel;
using com.garrarel.snowstorm.communication.channel.http.exception;
using com.garrarel.snowstorm.communication.contenttype;
using com.garrarel.snowstorm.communication.session.exception;
using com.garrarel.snowstorm.communication.utils;
using allalor.common.log;

namespace com.garrarel.snowstorm.communication.session
{
    public class SessionAuthenticator
    {
        public const string HandshakePath = "/handshake";

        public SessionAuthenticator(string handshakeHost, int handshakePort, bool useSsl = false)
        {
            if (string.IsNullOrEmpty(handshakeHost))
                throw new ArgumentNullException("handshakeHost");

            HandshakeHost = handshakeHost;
            HandshakePort = handshakePort;
            UseSSL = useSsl;
        }

        public string HandshakeHost { get; private set; }

        public int HandshakePort { get; private set; }

        public bool UseSSL { get; private set; }

        protected virtual string BuildRequestAddress()
        {
            // Joins scheme, host, port and path, and switches the scheme to https when UseSSL is
            // set.
            return string.Format("http{0}://{1}:{2}{3}", UseSSL ? "s" : string.Empty, HandshakeHost, HandshakePort,
                HandshakePath);
        }

        /// <summary>
        /// Arguments are checked here once, so overrides of AuthenticateImpl can rely on a non-null
        /// channel and handler.
        /// </summary>
        internal void Authenticate(AbstractChannel channel,
            Action<HttpStatusCode, Exception, SessionAuthenticationResponse> resultHandler, bool reuseExistingSession = true)
        {
            if (channel == null)
                throw new ArgumentNullException("channel");
            if (resultHandler == null)
                throw new ArgumentNullException("resultHandler");
            
            AuthenticateImpl(channel, resultHandler, reuseExistingSession);
        }

        protected virtual void AuthenticateImpl(AbstractChannel channel, Action<HttpStatusCode, Exception, SessionAuthenticationResponse> resultHandler, 
            bool reuseExistingSession)
        {
            var requestAddress = BuildRequestAddress();

            // Build request string
            var sessionAuthenticationRequest = new SessionAuthenticationRequest();
            // Passing reuseExistingSession as false requests a fresh session even when the driver
            // already holds one.
            if (reuseExistingSession && (channel.Driver.Session != null))
            {
                sessionAuthenticationRequest.ExistingSession = channel.Driver.Session;
            }
            sessionAuthenticationRequest.Application = channel.Application;
            var requestString = sessionAuthenticationRequest.Build();
        
            Log.Debug("Sending HTTP handshake to '{0}'", requestAddress);

            HttpWebRequest request;
            request = (HttpWebRequest) WebRequest.Create(requestAddress);
            request.Method = "POST";
            request.Headers.Add(HttpRequestHeader.Pragma, "no-cache");
            // Sends the channel's protocol name, so the server knows which protocol the channel
            // will use.
            request.Headers.Add("X-Manticore-Protocol", channel.Protocol.Name);
            request.ContentType = EContentType.UrlEncodedForm.HeaderRepresentation;
            request.ContentLength = requestString.Length;
            // With KeepAlive and Expect100Continue both off, the POST goes out in a single
            // exchange without waiting for a 100-Continue reply.
            request.KeepAlive = false;
            request.ServicePoint.Expect100Continue = false;

            // Both the synchronous write path and the asynchronous callback use this, so every
            // WebException is logged and reported the same way.
            Action<WebException> handleWebException = delegate(WebException exception)
            {
                Log.Error("Failed to handshake server. Exception='{0}', message='{1}'", exception, exception.Message);
                // A plain-text error body is read only for the log; errors while reading it are
                // swallowed so that the handler is still called.
                if (exception.Response != null && exception.Response.ContentType == EContentType.TextPlain.HeaderRepresentation)
                {
                    try
                    {
                        using (var stream = exception.Response.GetResponseStream())
                        using (var reader = new StreamReader(stream, true))
                        {
                            var msg = reader.ReadToEnd();
                            Log.Error("Received server message '{0}'", msg);
                        }
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                }
                // Uses the HTTP status when the exception carries an HttpWebResponse, and NotFound
                // otherwise, for example when the connection is refused.
                resultHandler(exception.GetStatusCode(HttpStatusCode.NotFound), exception, null);
            };
            try
            {
                // The body is written on the calling thread, and this write can throw a
                // WebException, which is caught at the bottom.
                using (var requestStream = request.GetRequestStream())
                using (var writer = new StreamWriter(requestStream))
                {
                    writer.Write(requestString);
                    writer.Flush();
                }

                request.BeginGetResponse(delegate (IAsyncResult result)
                {
                    try
                    {
                        var webResponse = request.EndGetResponse(result);
                        // Only the tilde-separated content type is parsed; any other type is
                        // reported as NotFound, with both the received and the expected type.
                        if (webResponse.Headers[HttpResponseHeader.ContentType] == EContentType.TildeSeparatedString.HeaderRepresentation)
                        {
                            var stream = webResponse.GetResponseStream();
                            using (var reader = new StreamReader(stream, true))
                            {
                                var builder = new SessionAuthenticationResponse.Builder();
                                var response = builder.Build(reader);
                        
                                resultHandler(HttpStatusCode.OK, null, response);
                            }
                        }
                        else
                        {
                            resultHandler(HttpStatusCode.NotFound,
                                new InvalidAuthenticationResponseContentTypeException(webResponse.Headers[HttpResponseHeader.ContentType], EContentType.TildeSeparatedString.HeaderRepresentation,
                                    string.Format("Received unhandled content type for authentication response.")), null);
                        }
                    }
                    catch (WebException exception)
                    {
                        handleWebException(exception);
                    }
                    catch (HttpHandshakeException exception)
                    {
                        // The Builder raises this when the reply is an HTTP status line; its
                        // status is passed on unchanged.
                        resultHandler(exception.Status, exception, null);
                    }
                    catch (Exception exception) when (exception is ArgumentException || exception is FormatException || exception is InvalidAuthenticationResponseDataException)
                    {
                        // A body the builder cannot read is reported like a wrong content type.
                        resultHandler(HttpStatusCode.NotFound, exception, null);
                    }
                }, null);
            }
            catch (WebException exception)
            {
                // Failures in GetRequestStream or in the write land here, so the handler is called
                // before Authenticate returns.
                handleWebException(exception);
            }
        }
    }
}
