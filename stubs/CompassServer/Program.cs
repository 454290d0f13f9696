// Stand-in for the product's backend server (not in this repository): starts CompassServerHost.
// Usage: mono CompassServer.exe [port (8090)] [dataDir (./CompassData)]
using System;
using System.Threading;

namespace CompassServer
{
    public static class Program
    {
        public const int DefaultPort = 8090;

        public static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : DefaultPort;
            string dataDir = args.Length > 1 ? args[1] : "CompassData";
            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            using (var host = new CompassServerHost(port, dataDir))
            {
                host.Start();
                stop.WaitOne();
            }
            return 0;
        }
    }
}
