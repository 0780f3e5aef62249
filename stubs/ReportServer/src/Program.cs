// Stand-in for the report server (the real one cannot be had here): starts it on 127.0.0.1 with the
// port from the command line and serves until stopped.
using System;
using System.Threading;

namespace ReportServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port;
            if (args.Length < 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("Usage: ReportServer.exe <port>");
                return 2;
            }
            var server = new Server(port);
            server.Start();
            Console.WriteLine("Report server stand-in listening on " + server.Url + "/vision/ (data: " + server.Data.DataDir + ")");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
