/*
 * Builds the form-encoded body for the handshake POST from an Application and an optional earlier
 * Session.
 */
using System;
using System.Text;
using com.garrarel.snowstorm.communication.application;

namespace com.garrarel.snowstorm.communication.session
{
    public class SessionAuthenticationRequest
    {
        public Application Application;
        public Session ExistingSession;

        public SessionAuthenticationRequest()
        {
        }

        public string Build()
        {
            if (Application == null)
            {
                throw new InvalidOperationException("'Application' needs to be set before building the request string.");
            }
            var requestBuilder = new StringBuilder();
            // With a session the body reads like token=abc&application=Game&version=1; all values
            // are appended as they are, without URL encoding.
            if (ExistingSession != null)
            {
                requestBuilder.AppendFormat("token={0}&", ExistingSession.AccessToken);
            }
            requestBuilder.AppendFormat("application={0}&version={1}", Application.Name, Application.Version);
            return requestBuilder.ToString();
        }
    }
}
