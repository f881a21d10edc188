// Stand-in for Unity's UnityEngine API (not Unity's code): WWW over HttpClient (certificate validation stays on).
// TOA_TRUSTED_CERT / WWW.TrustedCertificatePath add a trusted root for https (e.g. the server stand-in's certificate).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>application/x-www-form-urlencoded form (multipart when binary data is added).</summary>
    public sealed class WWWForm
    {
        private readonly List<KeyValuePair<string, string>> m_Fields = new List<KeyValuePair<string, string>>();
        private readonly List<Tuple<string, byte[], string, string>> m_Binary = new List<Tuple<string, byte[], string, string>>();

        public void AddField(string fieldName, string value)
        {
            m_Fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
        }

        public void AddField(string fieldName, int i)
        {
            AddField(fieldName, i.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
        {
            m_Binary.Add(Tuple.Create(fieldName, contents, fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));
        }

        public Dictionary<string, string> headers
        {
            get { return new Dictionary<string, string> { { "Content-Type", ContentType } }; }
        }

        internal string ContentType
        {
            get { return m_Binary.Count == 0 ? "application/x-www-form-urlencoded" : "multipart/form-data"; }
        }

        public byte[] data
        {
            get
            {
                string body = string.Join("&", m_Fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value)));
                return Encoding.UTF8.GetBytes(body);
            }
        }

        internal HttpContent ToContent()
        {
            if (m_Binary.Count == 0)
            {
                var content = new ByteArrayContent(data);
                content.Headers.TryAddWithoutValidation("Content-Type", ContentType);
                return content;
            }
            var multi = new MultipartFormDataContent();
            foreach (var f in m_Fields)
            {
                multi.Add(new StringContent(f.Value), f.Key);
            }
            foreach (var b in m_Binary)
            {
                var part = new ByteArrayContent(b.Item2);
                part.Headers.TryAddWithoutValidation("Content-Type", b.Item4);
                multi.Add(part, b.Item1, b.Item3);
            }
            return multi;
        }
    }

    /// <summary>
    /// HTTP request started by the constructor on a background task (GET, or POST when data or a
    /// form is given). isDone turns true when it ends; error is null on a 2xx status, otherwise
    /// "&lt;code&gt; &lt;reason&gt;" or the transport error text. responseHeaders carries the
    /// response headers plus "STATUS" = "HTTP/1.1 &lt;code&gt; &lt;reason&gt;".
    /// </summary>
    public class WWW : IDisposable
    {
        private static readonly object s_ClientLock = new object();
        private static string s_TrustedCertificatePath = NullIfEmpty(Environment.GetEnvironmentVariable("TOA_TRUSTED_CERT"));
        private static HttpClient s_Client;

        private readonly Task m_Task;
        private volatile bool m_Done;
        private byte[] m_Bytes = Array.Empty<byte>();
        private string m_Error;
        private Dictionary<string, string> m_Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private bool m_Disposed;

        public WWW(string url) : this(url, null, null, null)
        {
        }

        public WWW(string url, WWWForm form) : this(url, form.ToContent(), form.headers, null)
        {
        }

        public WWW(string url, byte[] postData) : this(url, postData, null)
        {
        }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
            : this(url, postData == null ? null : new ByteArrayContent(postData), headers, null)
        {
        }

        private WWW(string url, HttpContent content, Dictionary<string, string> headers, object _)
        {
            this.url = url;
            var request = new HttpRequestMessage(content == null ? HttpMethod.Get : HttpMethod.Post, url) { Content = content };
            if (headers != null)
            {
                foreach (var h in headers)
                {
                    if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && content != null)
                    {
                        content.Headers.Remove(h.Key);
                        content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                }
            }
            if (content != null && content.Headers.ContentType == null)
            {
                content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
            }
            m_Task = Task.Run(() => Run(request));
        }

        public string url { get; }

        public bool isDone => m_Done;

        public float progress => m_Done ? 1f : 0f;

        public string error => m_Done ? m_Error : null;

        public byte[] bytes => m_Done ? m_Bytes : Array.Empty<byte>();

        public string text => m_Done ? Encoding.UTF8.GetString(m_Bytes) : "";

        public int bytesDownloaded => bytes.Length;

        public Dictionary<string, string> responseHeaders => m_Done ? m_Headers : new Dictionary<string, string>();

        /// <summary>
        /// PEM file of certificate(s) trusted as extra roots for https (e.g. the server stand-in's own), default env
        /// TOA_TRUSTED_CERT; null leaves the default validation alone. Validation stays on either way: the chain
        /// must end at a system root or at one of these, and the host name must match. Applies to requests made
        /// after it is set.
        /// </summary>
        public static string TrustedCertificatePath
        {
            get
            {
                lock (s_ClientLock)
                {
                    return s_TrustedCertificatePath;
                }
            }
            set
            {
                lock (s_ClientLock)
                {
                    value = NullIfEmpty(value);
                    if (value != s_TrustedCertificatePath)
                    {
                        s_TrustedCertificatePath = value;
                        s_Client = null;
                    }
                }
            }
        }

        /// <summary>The shared client for the current trust setting (made on first use; a bad PEM throws).</summary>
        private static HttpClient Client
        {
            get
            {
                lock (s_ClientLock)
                {
                    if (s_Client == null)
                    {
                        var handler = new HttpClientHandler();
                        if (s_TrustedCertificatePath != null)
                        {
                            var roots = new X509Certificate2Collection();
                            roots.ImportFromPemFile(s_TrustedCertificatePath);
                            if (roots.Count == 0)
                            {
                                throw new CryptographicException("No certificate in '" + s_TrustedCertificatePath + "'.");
                            }
                            handler.ServerCertificateCustomValidationCallback = (request, certificate, chain, errors) => IsTrusted(certificate, chain, errors, roots);
                        }
                        s_Client = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(100) };
                    }
                    return s_Client;
                }
            }
        }

        /// <summary>
        /// True when the default validation passed, or when its only failure is the chain and the chain builds to one
        /// of <paramref name="roots" /> (server auth usage, no revocation check as HttpClient's default). A name
        /// mismatch or a missing certificate always fails.
        /// </summary>
        private static bool IsTrusted(X509Certificate2 certificate, X509Chain chain, SslPolicyErrors errors, X509Certificate2Collection roots)
        {
            if (errors == SslPolicyErrors.None)
            {
                return true;
            }
            if (errors != SslPolicyErrors.RemoteCertificateChainErrors || certificate == null)
            {
                return false;
            }
            using (var custom = new X509Chain())
            {
                custom.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
                custom.ChainPolicy.CustomTrustStore.AddRange(roots);
                custom.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                custom.ChainPolicy.ApplicationPolicy.Add(new Oid("1.3.6.1.5.5.7.3.1"));
                if (chain != null)
                {
                    foreach (var element in chain.ChainElements)
                    {
                        custom.ChainPolicy.ExtraStore.Add(element.Certificate);
                    }
                }
                return custom.Build(certificate);
            }
        }

        private static string NullIfEmpty(string value)
        {
            return string.IsNullOrEmpty(value) ? null : value;
        }

        /// <summary>Blocks until the request has ended (host/test convenience).</summary>
        public bool WaitUntilDone(TimeSpan timeout)
        {
            return m_Task.Wait(timeout) || m_Done;
        }

        private async Task Run(HttpRequestMessage request)
        {
            try
            {
                using (HttpResponseMessage response = await Client.SendAsync(request).ConfigureAwait(false))
                {
                    var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (var h in response.Headers.Concat(response.Content.Headers))
                    {
                        headers[h.Key] = string.Join(", ", h.Value);
                    }
                    int code = (int)response.StatusCode;
                    headers["STATUS"] = "HTTP/" + response.Version.ToString(2) + " " + code + " " + response.ReasonPhrase;
                    m_Bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    m_Headers = headers;
                    m_Error = response.IsSuccessStatusCode ? null : code + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                m_Error = e is TaskCanceledException ? "Request timeout" : e.GetBaseException().Message;
                if (string.IsNullOrEmpty(m_Error))
                {
                    m_Error = "Unknown error";
                }
            }
            finally
            {
                request.Dispose();
                m_Done = true;
            }
        }

        public static string EscapeURL(string s)
        {
            return Uri.EscapeDataString(s ?? "");
        }

        public static string UnEscapeURL(string s)
        {
            return Uri.UnescapeDataString(s ?? "");
        }

        public void Dispose()
        {
            m_Disposed = true;
        }
    }
}
