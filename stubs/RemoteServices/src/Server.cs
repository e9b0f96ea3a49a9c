// Stands in for the remote services the processors call (payment gateways, licence activation):
// one HTTP proxy on 127.0.0.1 that answers plain absolute-URI requests itself and, for
// CONNECT host:443, terminates TLS with a certificate issued by the local CA (make-ca.sh),
// then answers the requests inside the tunnel. Each request goes to the service of its host.
namespace RemoteServices
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Net.Security;
    using System.Net.Sockets;
    using System.Security.Authentication;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using System.Threading;

    public sealed class Server : IDisposable
    {
        public const int DefaultPort = 8888;

        readonly TcpListener listener;
        readonly X509Certificate2 certificate;
        readonly List<Service> services = new List<Service>();
        volatile bool stopped;

        public Server(int port, string pfxPath)
        {
            this.certificate = new X509Certificate2(pfxPath ?? FindCertificate(), string.Empty, X509KeyStorageFlags.Exportable);
            this.listener = new TcpListener(IPAddress.Loopback, port);
            foreach (Type type in typeof(Server).Assembly.GetTypes())
            {
                if (typeof(Service).IsAssignableFrom(type) && !type.IsAbstract)
                {
                    this.services.Add((Service)Activator.CreateInstance(type));
                }
            }
            this.services.Sort((a, b) => a.Order.CompareTo(b.Order));
        }

        public int Port => ((IPEndPoint)this.listener.LocalEndpoint).Port;

        /// <summary>The server certificate made by make-ca.sh, in this user's data folder or upward from the program's folder.</summary>
        public static string FindCertificate()
        {
            string shared = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "remote-services-stand-in", "server.pfx");
            if (File.Exists(shared))
            {
                return shared;
            }
            for (DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
            {
                foreach (string path in new[] { "certs/server.pfx", "stubs/RemoteServices/certs/server.pfx" })
                {
                    if (File.Exists(Path.Combine(dir.FullName, path)))
                    {
                        return Path.Combine(dir.FullName, path);
                    }
                }
            }
            throw new FileNotFoundException("server.pfx not found: run stubs/RemoteServices/make-ca.sh");
        }

        /// <summary>Runs make-ca.sh (it makes the CA and certificate once) and starts a server on the
        /// default port; returns null when one already listens there.</summary>
        public static Server StartUnlessRunning(string makeCaScript)
        {
            using (System.Diagnostics.Process make = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("sh", "\"" + makeCaScript + "\"") { UseShellExecute = false }))
            {
                make.WaitForExit();
                if (make.ExitCode != 0)
                {
                    throw new InvalidOperationException(makeCaScript + " failed");
                }
            }
            try
            {
                Server server = new Server(DefaultPort, null);
                server.Start();
                return server;
            }
            catch (SocketException)
            {
                return null;
            }
        }

        public void Start()
        {
            this.listener.Start();
            new Thread(this.AcceptLoop) { IsBackground = true, Name = "RemoteServices" }.Start();
        }

        public void Dispose()
        {
            this.stopped = true;
            this.listener.Stop();
        }

        void AcceptLoop()
        {
            while (!this.stopped)
            {
                TcpClient client;
                try
                {
                    client = this.listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                new Thread(() => this.Serve(client)) { IsBackground = true }.Start();
            }
        }

        void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    Stream stream = client.GetStream();
                    string tunnelHost = null;
                    while (true)
                    {
                        Request request = Request.Read(stream, tunnelHost);
                        if (request == null)
                        {
                            return;
                        }
                        if (request.Method == "CONNECT")
                        {
                            tunnelHost = request.Target.Split(':')[0];
                            byte[] ok = Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n");
                            stream.Write(ok, 0, ok.Length);
                            SslStream ssl = new SslStream(stream, false);
                            ssl.AuthenticateAsServer(this.certificate, false, SslProtocols.Tls12 | SslProtocols.Tls11 | SslProtocols.Tls, false);
                            stream = ssl;
                            continue;
                        }
                        Response response = this.Answer(request);
                        response.Write(stream);
                    }
                }
                catch (IOException)
                {
                }
                catch (AuthenticationException ex)
                {
                    Console.Error.WriteLine("TLS: " + ex.Message);
                }
            }
        }

        Response Answer(Request request)
        {
            Console.WriteLine("{0} {1}", request.Method, request.Url);
            foreach (Service service in this.services)
            {
                if (service.Handles(request))
                {
                    try
                    {
                        return service.Answer(request) ?? Response.Text(404, "no such endpoint: " + request.Url.AbsolutePath);
                    }
                    catch (Exception ex)
                    {
                        Console.Error.WriteLine(ex);
                        return Response.Text(500, ex.Message);
                    }
                }
            }
            return Response.Text(502, "no stand-in for host " + request.Url.Host);
        }
    }

    /// <summary>One remote service: the hosts it answers and its answer to a request.</summary>
    public abstract class Service
    {
        protected abstract string[] Hosts { get; }

        /// <summary>Services with a higher order are asked last (catch-alls).</summary>
        public virtual int Order => 0;

        public virtual bool Handles(Request request)
        {
            return Array.Exists(this.Hosts, h => string.Equals(h, request.Url.Host, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Returns null where the path is none of the service's endpoints.</summary>
        public abstract Response Answer(Request request);
    }
}
