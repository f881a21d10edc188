/*
 * Extension methods that pull an HTTP status code from a WebException or from a header collection,
 * with a default as the fallback.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Linq;

namespace com.garrarel.snowstorm.communication.utils
{
    public static class StatusCodeUtils
    {
        /// <summary>
        /// The default parameter has the value 0, which matches no named HttpStatusCode member.
        /// </summary>
        public static HttpStatusCode GetStatusCode(this WebException exception, HttpStatusCode defaultValue = new HttpStatusCode())
        {
            if (exception.Response is HttpWebResponse)
            {
                return ((HttpWebResponse)exception.Response).StatusCode;
            }
            return defaultValue;
        }

        public static HttpStatusCode GetStatusCode(this ICollection<KeyValuePair<string, string>> headers, HttpStatusCode defaultValue = new HttpStatusCode())
        {
            // Matches the key case-insensitively and uses only the first match. A value such as
            // 'HTTP/1.1 404 Not Found' yields 404, while one with no space or a non-numeric second
            // word returns the default.
            var statusKeyValue = headers.Where(kv => kv.Key.ToLower() == "status");
            if (statusKeyValue.Any())
            {
                var pair = statusKeyValue.First();

                var split = pair.Value.Split(' ');
                if (split.Length > 1)
                {
                    var statusText = split[1];
                    int value;
                    if (int.TryParse(statusText, out value))
                    {
                        return (HttpStatusCode)value;
                    }
                }
            }
            return defaultValue;
        }
    }
}
