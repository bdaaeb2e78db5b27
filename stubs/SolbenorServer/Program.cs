// Stand-in for the sign-in services and the Solbenor services, for running and testing on this machine.
using System;
using System.Threading;

namespace SolbenorServer
{
    /// <summary>
    /// Runs the stand-in server until Ctrl+C.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 4 || !int.TryParse(args[0], out var port))
            {
                Console.Error.WriteLine("Usage: SolbenorServer.exe <port> <dataFile> <uploadFolder> <browserUserEmail>");
                return 2;
            }

            using (var server = new Server(port, args[1], args[2], args[3]))
            using (var stop = new ManualResetEvent(false))
            {
                server.Start();
                Console.WriteLine("Listening on " + server.BaseUrl);
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    stop.Set();
                };
                stop.WaitOne();
            }

            return 0;
        }
    }
}
