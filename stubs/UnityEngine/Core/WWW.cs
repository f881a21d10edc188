// Stand-in for Unity's UnityEngine API (not Unity's code): WWW over HttpClient (certificate validation stays on).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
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
        private static readonly HttpClient s_Client = new HttpClient { Timeout = TimeSpan.FromSeconds(100) };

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

        /// <summary>Blocks until the request has ended (host/test convenience).</summary>
        public bool WaitUntilDone(TimeSpan timeout)
        {
            return m_Task.Wait(timeout) || m_Done;
        }

        private async Task Run(HttpRequestMessage request)
        {
            try
            {
                using (HttpResponseMessage response = await s_Client.SendAsync(request).ConfigureAwait(false))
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
