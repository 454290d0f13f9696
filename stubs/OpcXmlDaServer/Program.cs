// Console host for the OPC XML-DA server stand-in (see OpcXmlDaServer.cs):
//   mono OpcXmlDaServer.exe [port [setupVersion]]   (default port 8080, the device's OPC port)
using System;
using System.Threading;

namespace NorsaVex.Stubs.OpcXmlDaServer
{
    static class Program
    {
        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            OpcXmlDaServer server = new OpcXmlDaServer(port);
            if (args.Length > 1)
                server.SetupVersion = int.Parse(args[1]);
            server.Start();
            Console.WriteLine("OPC XML-DA stand-in listening at " + server.Url);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
