/*
 * Sends the session handshake as a URL-encoded form POST through the engine's WWW and waits for
 * the reply in a coroutine started on the host object's MonoBehaviour. The reply is checked for an
 * error, then for a tilde-separated content type, then parsed into a
 * SessionAuthenticationResponse. The result handler is called once on each path, with OK and a
 * response only on success.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using com.garrarel.snowstorm.communication.channel;
using com.garrarel.snowstorm.communication.channel.exception;
using com.garrarel.snowstorm.communication.contenttype;
using com.garrarel.snowstorm.communication.session.exception;
using com.garrarel.snowstorm.communication.utils;
using allalor.common.log;
using UnityEngine;

namespace com.garrarel.snowstorm.communication.session
{
	/// <summary>
	/// The session handshake sent through the engine's WWW, waited on by a coroutine of the host's behaviour.
	/// </summary>
	public class UnitySessionAuthenticator : SessionAuthenticator
	{
		private readonly GameObject host;

		public UnitySessionAuthenticator(GameObject host, string handshakeHost, int handshakePort, bool useSsl = false)
			: base(handshakeHost, handshakePort, useSsl)
		{
			this.host = host;
		}

		protected override void AuthenticateImpl(AbstractChannel channel, Action<HttpStatusCode, Exception, SessionAuthenticationResponse> resultHandler,
			bool reuseExistingSession)
		{
			var request = new SessionAuthenticationRequest { Application = channel.Application };
			// The existing session is sent only when reuse is asked for and the driver already has
			// one.
			if (reuseExistingSession && channel.Driver.Session != null)
				request.ExistingSession = channel.Driver.Session;
			var headers = new Dictionary<string, string>
			{
				{ "Pragma", "no-cache" },
				{ "X-Manticore-Protocol", channel.Protocol.Name },
				{ "Content-Type", EContentType.UrlEncodedForm.HeaderRepresentation }
			};
			var address = BuildRequestAddress();
			Log.Debug("Sending HTTP handshake to '{0}'", address);
			// The host needs a MonoBehaviour component to run the coroutine; the first one
			// GetComponent finds runs it.
			host.GetComponent<MonoBehaviour>().StartCoroutine(
				WaitForReply(new WWW(address, Encoding.UTF8.GetBytes(request.Build()), headers), resultHandler));
		}

		private static IEnumerator WaitForReply(WWW www, Action<HttpStatusCode, Exception, SessionAuthenticationResponse> resultHandler)
		{
			// The using block also disposes the WWW when a yield break ends the coroutine early.
			using (www)
			{
				while (!www.isDone)
					yield return null;

				var headers = www.responseHeaders;
				if (!string.IsNullOrEmpty(www.error))
				{
					Log.Error("Failed to handshake server: '{0}'", www.error);
					resultHandler(headers.GetStatusCode(HttpStatusCode.NotFound), new WebException(www.error), null);
					yield break;
				}

				// The header name is matched ignoring case, but its value must match exactly.
				var contentType = headers.Where(h => string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
					.Select(h => h.Value).FirstOrDefault();
				if (contentType != EContentType.TildeSeparatedString.HeaderRepresentation)
				{
					resultHandler(HttpStatusCode.NotFound, new InvalidAuthenticationResponseContentTypeException(contentType,
						EContentType.TildeSeparatedString.HeaderRepresentation, "Received unhandled content type for authentication response."), null);
					yield break;
				}

				SessionAuthenticationResponse response;
				try
				{
					// A handshake exception thrown while parsing carries its own status code; any
					// other parse failure reports NotFound.
					response = new SessionAuthenticationResponse.Builder().Build(www.text);
				}
				catch (AbstractHandshakeException e)
				{
					resultHandler(e.Status, e, null);
					yield break;
				}
				catch (Exception e)
				{
					resultHandler(HttpStatusCode.NotFound, e, null);
					yield break;
				}
				resultHandler(HttpStatusCode.OK, null, response);
			}
		}
	}
}
