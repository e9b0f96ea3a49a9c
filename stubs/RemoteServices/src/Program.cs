// Stands in for the remote services: starts the proxy stand-in (see Server.cs) and waits.
// Usage: mono RemoteServices.exe [port] [server.pfx]
namespace RemoteServices
{
    using System;
    using System.Threading;

    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : Server.DefaultPort;
            Server server = new Server(port, args.Length > 1 ? args[1] : null);
            server.Start();
            Console.WriteLine("Remote services stand-in: proxy on http://127.0.0.1:" + server.Port + "/");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
