/*
 * Every public method routes to Send, which builds one HttpWebRequest, applies the timeout,
 * credentials, content type and headers, and writes a body when one is given. It returns the
 * response text decoded as UTF-8. POST always sends a body, while GET and DELETE never do. Each
 * call opens its own request, with no retry or caching.
 */
namespace Fenrotor.Net
{
    using System;
    using System.Collections.Specialized;
    using System.IO;
    using System.Net;
    using System.Text;

    /// <summary>
    /// Plain HTTP requests over HttpWebRequest, as the processors send them: an optional basic
    /// credential, a content type, extra headers and a timeout; the answer's body is returned.
    /// </summary>
    public static class NetUtil
    {
        public static string HttpWebPost(string url, string data, int timeout)
        {
            return HttpWebPost(null, null, null, url, data, timeout);
        }

        public static string HttpWebPost(string userName, string password, string domain, string url, string data, int timeout, string contentType = "application/x-www-form-urlencoded", NameValueCollection headers = null)
        {
            // A null body becomes an empty one, so a POST still sends Content-Length 0.
            return Send("POST", userName, password, domain, url, data ?? string.Empty, timeout, contentType, headers);
        }

        public static string HttpWebGet(string url, int timeout)
        {
            return HttpWebGet(null, null, null, url, timeout);
        }

        public static string HttpWebGet(string userName, string password, string domain, string url, int timeout, string contentType = null, NameValueCollection headers = null)
        {
            return Send("GET", userName, password, domain, url, null, timeout, contentType, headers);
        }

        public static string HttpWebDelete(string userName, string password, string domain, string url, int timeout, string contentType = null, NameValueCollection headers = null)
        {
            return Send("DELETE", userName, password, domain, url, null, timeout, contentType, headers);
        }

        private static string Send(string method, string userName, string password, string domain, string url, string data, int timeout, string contentType, NameValueCollection headers)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            // A value of zero or less keeps the HttpWebRequest defaults. Otherwise the same number
            // of milliseconds limits both the wait for the response and each stream read or write.
            if (timeout > 0)
            {
                request.Timeout = timeout;
                request.ReadWriteTimeout = timeout;
            }
            if (!string.IsNullOrEmpty(userName))
            {
                request.Credentials = string.IsNullOrEmpty(domain) ? new NetworkCredential(userName, password) : new NetworkCredential(userName, password, domain);
                // Besides the credential, a Basic header is set up front, so the first request
                // already carries the user name and password without waiting for a challenge; the
                // domain is not part of it. For "user" and "pw" the header is "Basic
                // dXNlcjpwdw==".
                request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(userName + ":" + password));
            }
            if (!string.IsNullOrEmpty(contentType))
            {
                request.ContentType = contentType;
            }
            if (headers != null)
            {
                foreach (string name in headers.AllKeys)
                {
                    string value = headers[name];
                    // HttpWebRequest rejects these restricted headers through Headers, so they go
                    // through their properties instead. The match ignores case, and a Content-Type
                    // given here overrides the contentType argument.
                    switch (name.ToLowerInvariant())
                    {
                        case "accept": request.Accept = value; break;
                        case "content-type": request.ContentType = value; break;
                        case "user-agent": request.UserAgent = value; break;
                        case "referer": request.Referer = value; break;
                        default: request.Headers[name] = value; break;
                    }
                }
            }
            // ContentLength is the UTF-8 byte count, not the character count, so "é" counts as 2.
            if (data != null)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(data);
                request.ContentLength = bytes.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
            }
            // An HTTP error status throws a WebException, whose Response the callers read.
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                return ReadBody(response);
            }
        }

        private static string ReadBody(WebResponse response)
        {
            // The body is always decoded as UTF-8, whatever charset the response declares.
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
