// Stands in for the remote services' HTTP layer: reads one HTTP/1.1 request from the proxy's
// connection (plain or inside a CONNECT tunnel) and writes the answer.
namespace RemoteServices
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.IO;
    using System.Text;
    using System.Web;

    /// <summary>
    /// Read parses one request: it skips blank lines before it and gives null at end of stream, and
    /// returns a CONNECT request before any URL or body is read. Inside a tunnel, or for a target
    /// without ://, the URL is https, the tunnel host (else the Host header) and the target;
    /// otherwise the target is parsed as is. An Expect: 100-continue is answered before the body is
    /// read, by chunks (trailers dropped) or by Content-Length, else left empty, then decoded as
    /// UTF-8. Query and Form re-parse on every access. Write counts Content-Length in UTF-8 bytes
    /// and sends the reason OK below status 400, else Error.
    /// </summary>
    public sealed class Request
    {
        public string Method;
        public string Target;
        public Uri Url;
        public readonly Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public string Body = string.Empty;

        public string Path => this.Url.AbsolutePath;

        public NameValueCollection Query => HttpUtility.ParseQueryString(this.Url.Query);

        public NameValueCollection Form => HttpUtility.ParseQueryString(this.Body);

        public string Header(string name) => this.Headers.TryGetValue(name, out string value) ? value : null;

        /// <summary>The user name of a basic Authorization header.</summary>
        public string BasicUser
        {
            get
            {
                string auth = this.Header("Authorization");
                if (auth == null || !auth.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }
                return Encoding.UTF8.GetString(Convert.FromBase64String(auth.Substring(6).Trim())).Split(':')[0];
            }
        }

        public static Request Read(Stream stream, string tunnelHost)
        {
            string line = ReadLine(stream);
            while (line == string.Empty)
            {
                line = ReadLine(stream);
            }
            if (line == null)
            {
                return null;
            }
            string[] parts = line.Split(' ');
            Request request = new Request { Method = parts[0], Target = parts[1] };
            for (string header = ReadLine(stream); !string.IsNullOrEmpty(header); header = ReadLine(stream))
            {
                int colon = header.IndexOf(':');
                request.Headers[header.Substring(0, colon).Trim()] = header.Substring(colon + 1).Trim();
            }
            if (request.Method == "CONNECT")
            {
                return request;
            }
            request.Url = tunnelHost != null || !request.Target.Contains("://")
                ? new Uri("https://" + (tunnelHost ?? request.Header("Host")) + request.Target)
                : new Uri(request.Target);
            if (string.Equals(request.Header("Expect"), "100-continue", StringComparison.OrdinalIgnoreCase))
            {
                byte[] go = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                stream.Write(go, 0, go.Length);
            }
            MemoryStream body = new MemoryStream();
            if (string.Equals(request.Header("Transfer-Encoding"), "chunked", StringComparison.OrdinalIgnoreCase))
            {
                for (int size = Convert.ToInt32(ReadLine(stream).Split(';')[0].Trim(), 16); size > 0; size = Convert.ToInt32(ReadLine(stream).Split(';')[0].Trim(), 16))
                {
                    Copy(stream, body, size);
                    ReadLine(stream);
                }
                while (!string.IsNullOrEmpty(ReadLine(stream)))
                {
                }
            }
            else if (request.Header("Content-Length") != null)
            {
                Copy(stream, body, int.Parse(request.Header("Content-Length")));
            }
            request.Body = Encoding.UTF8.GetString(body.ToArray());
            return request;
        }

        static void Copy(Stream from, Stream to, int count)
        {
            byte[] buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = from.Read(buffer, read, count - read);
                if (n <= 0)
                {
                    throw new IOException("connection closed inside the body");
                }
                read += n;
            }
            to.Write(buffer, 0, count);
        }

        static string ReadLine(Stream stream)
        {
            StringBuilder line = new StringBuilder();
            while (true)
            {
                int b = stream.ReadByte();
                if (b < 0)
                {
                    return line.Length == 0 ? null : line.ToString();
                }
                if (b == '\n')
                {
                    return line.ToString().TrimEnd('\r');
                }
                line.Append((char)b);
            }
        }
    }

    public sealed class Response
    {
        public int Status = 200;
        public string ContentType = "text/plain";
        public string Body = string.Empty;

        /// <summary>Where a hosted payment page sends the buyer back (a 302 answer).</summary>
        public string Location;

        public static Response Redirect(string location) => new Response { Status = 302, Location = location };

        public static Response Text(int status, string body) => new Response { Status = status, Body = body };

        public static Response Xml(string body) => new Response { ContentType = "text/xml; charset=utf-8", Body = body };

        public static Response Json(string body, int status = 200) => new Response { Status = status, ContentType = "application/json", Body = body };

        public static Response Form(string body) => new Response { ContentType = "application/x-www-form-urlencoded", Body = body };

        public void Write(Stream stream)
        {
            byte[] body = Encoding.UTF8.GetBytes(this.Body ?? string.Empty);
            string head = "HTTP/1.1 " + this.Status + " " + (this.Status < 400 ? "OK" : "Error") + "\r\n"
                + "Content-Type: " + this.ContentType + "\r\n"
                + "Content-Length: " + body.Length + "\r\n"
                + (this.Location != null ? "Location: " + this.Location + "\r\n" : string.Empty)
                + "Connection: keep-alive\r\n\r\n";
            byte[] bytes = Encoding.ASCII.GetBytes(head);
            stream.Write(bytes, 0, bytes.Length);
            stream.Write(body, 0, body.Length);
            stream.Flush();
        }
    }
}
