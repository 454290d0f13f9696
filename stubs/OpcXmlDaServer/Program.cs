// Console host for the OPC XML-DA server stand-in (see OpcXmlDaServer.cs):
//   mono OpcXmlDaServer.exe [port [setupVersion [itemList]]]   (default port 8080, the device's OPC port;
//   itemList: a file of "item name=value" lines that the server holds, e.g. a rack and its modules)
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
            if (args.Length > 2)
                server.LoadItems(args[2]);
            server.Start();
            Console.WriteLine("OPC XML-DA stand-in listening at " + server.Url);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
