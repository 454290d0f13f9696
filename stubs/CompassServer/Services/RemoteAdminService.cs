// Stand-in for the backend server's SOAP service "startStopServer" (namespace
// http://norsavex.com/remoteadmin, RPC/encoded), which the client's StartStopServer proxy calls to stop
// and restart acquisition of a database before and after a setup commit. It commands other machines in
// the real product; the stand-in only notes the requested state per database and answers 0 (done). It
// does not check the credentials the client sends.
using System.Collections.Generic;
using System.Xml.Linq;
using CompassServer.Soap;
using static CompassServer.Soap.SoapResponse;

namespace CompassServer.Services
{
    public sealed class RemoteAdminService : SoapService
    {
        private readonly Dictionary<string, bool> acquiring = new Dictionary<string, bool>();

        public RemoteAdminService() : base("startStopServer")
        {
            Operation("StartStop", r =>
            {
                XElement parameters = r.Part("parameters");
                string db = r.Text(parameters, "database") ?? string.Empty;
                bool start = r.Bool(parameters, "startComm");
                lock (acquiring)
                    acquiring[db] = start;
                CompassServerHost.Log($"startStopServer.StartStop {db}: {(start ? "start" : "stop")}");
                return Rpc(r, Int("result", 0));
            });
        }

        /// <summary>The last state asked for a database (true: acquiring), or null when never asked.</summary>
        public bool? IsAcquiring(string db)
        {
            lock (acquiring)
                return acquiring.TryGetValue(db, out bool state) ? state : (bool?)null;
        }
    }
}
