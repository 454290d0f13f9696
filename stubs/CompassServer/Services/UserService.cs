// Stand-in for the backend server's SOAP service "userServer" (namespace http://norsavex.com/user,
// RPC/encoded), which the client's UserServer proxy calls. Login and KeepAlive are the workstation's
// licence seat, and this stand-in holds no licence: every client id is refused (UMD-NO-LICENCE);
// measurement-on-demand requests go to the queue the CMM of the node reads through cmmServer GetMoDList; preferences are kept per user, CMM configurations per
// database, the user list and the setup log as the client writes them (UserStore).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using CompassServer.Data;
using CompassServer.Soap;
using static CompassServer.Soap.SoapResponse;

namespace CompassServer.Services
{
    public sealed class UserService : BackendService
    {
        public static readonly XNamespace Tns = "http://norsavex.com/user";

        private readonly UserStore store;
        private readonly object setupLogLock = new object();
        private string setupLogHolder;

        public UserService(Backend backend, UserStore store) : base("userServer", backend)
        {
            this.store = store;
            Operation("Login", r => NoLicence(r, "Login"));
            Operation("KeepAlive", r => NoLicence(r, "KeepAlive"));
            Operation("ReleaseAll", r => Token(r, 0));
            Operation("LockUsers", r => Token(r, -1));
            Operation("UnlockUsers", r => Token(r, -1));
            Operation("MoDRequest", MoDRequest);
            Operation("GetUsers", r => Rpc(r, String("userInfo", store.Get("users", "list") ?? string.Empty)));
            Operation("SaveUsers", r => { store.Set("users", "list", Arg(r, "userInfo")); return Rpc(r, Int("handle", 0)); });
            Operation("GetCMMConfig", r => Rpc(r, String("CMMConfig", store.Get("cmm/" + Arg(r, "databasename"), Arg(r, "filename")))));
            Operation("SaveCMMConfig", r => { store.Set("cmm/" + Arg(r, "databasename"), Arg(r, "filename"), Arg(r, "CMMConfig")); return Rpc(r, Int("handle", 0)); });
            Operation("DeleteCMMConfig", r => Rpc(r, Int("out", store.Delete("cmm/" + Arg(r, "databasename"), Arg(r, "filename")) ? 0 : -1)));
            Operation("GetSetupLog", r => Rpc(r, String("SetupLog", store.Get("setuplog", "log") ?? string.Empty)));
            Operation("AppendSetupLog", r => { store.Set("setuplog", "log", (store.Get("setuplog", "log") ?? "") + Arg(r, "SetupLog")); return Rpc(r, Int("handle", 0)); });
            Operation("LockSetupLog", r => Rpc(r, Int("handle", LockSetupLog(Arg(r, "clientId"), true))));
            Operation("UnLockSetupLog", r => Rpc(r, Int("handle", LockSetupLog(Arg(r, "clientId"), false))));
            Operation("GetPreference", GetPreference);
            Operation("SavePreference", r => { store.Set("pref/" + Arg(r, "CurrentUser"), Arg(r, "preferenceKey"), Arg(r, "preferenceData")); return Rpc(r, Int("handle", 0)); });
            Operation("DeletePreference", r => Rpc(r, Int("handle", store.Delete("pref/" + Arg(r, "CurrentUser"), Arg(r, "preferenceKey")) ? 0 : -1)));
            Operation("CopyPreferenceSet", r =>
            {
                foreach (string key in store.Names("pref/" + Arg(r, "from")))
                    store.Set("pref/" + Arg(r, "to"), key, store.Get("pref/" + Arg(r, "from"), key));
                return Rpc(r, Int("handle", 0));
            });
            Operation("DeletePreferenceSet", r => Rpc(r, Int("handle", store.DeleteScope("pref/" + Arg(r, "user")) ? 0 : -1)));
            Operation("GetAllDbNames", r => Rpc(r, Strings("DbNames", Backend.Plant.Databases())));
            Operation("GetDBPassword", r =>
            {
                string hex = store.Get("dbpassword/" + Arg(r, "database"), Arg(r, "user"));
                return Rpc(r, Int("privilege", hex == null ? -1 : 0), new XElement("password", new XAttribute(Xsi + "type", "{" + Xsd.NamespaceName + "}hexBinary"), hex ?? ""));
            });
            Operation("SaveDBPassword", r => { store.Set("dbpassword/" + Arg(r, "database"), Arg(r, "user"), Arg(r, "password")); return Rpc(r, Int("errCode", 0)); });
        }

        private static readonly XNamespace Xsi = "http://www.w3.org/2001/XMLSchema-instance";

        private static string Arg(SoapRequest r, string name) => r.Text(r.Operation, name);

        /// <summary>The licence seat: no licence is held, so no token and UMD-NO-LICENCE.</summary>
        private SoapResponse NoLicence(SoapRequest r, string operation)
        {
            CompassServerHost.Log($"userServer.{operation} {Arg(r, "clientId")}: no licence");
            return Rpc(r, Int("token-handle", -1), Enum("UMD-msg", Tns + "UMD-Messages", "UMD-NO-LICENCE"));
        }

        /// <summary>The token (or -1) with UMD-OK, or UMD-NO-LOGIN for a client that did not log in.</summary>
        private static SoapResponse Token(SoapRequest r, int token)
        {
            return Rpc(r, Int("token-handle", token), Enum("UMD-msg", Tns + "UMD-Messages", token < 0 ? "UMD-NO-LOGIN" : "UMD-OK"));
        }

        private int LockSetupLog(string clientId, bool lockIt)
        {
            lock (setupLogLock)
            {
                if (lockIt && setupLogHolder != null && setupLogHolder != clientId)
                    return -1;
                setupLogHolder = lockIt ? clientId : null;
                return 0;
            }
        }

        private SoapResponse GetPreference(SoapRequest r)
        {
            string data = store.Get("pref/" + Arg(r, "currentUser"), Arg(r, "preferenceKey"));
            return Rpc(r, Enum("format", Tns + "ResponseFormat", data == null ? "Empty" : "Unicode"),
                String("unicodeData", data), String("charData", null));
        }

        /// <summary>Queues each node (client key "server/Db/node/state/setup") for the CMM that measures it.</summary>
        private SoapResponse MoDRequest(SoapRequest r)
        {
            string[] requests = r.Strings(r.Part("requests"));
            string answer = requests.Length == 0 ? "IllegalArguments" : "Ok";
            var queued = new List<Tuple<string, int, string>>();
            foreach (string key in requests)
            {
                Split(key, out _, out string relative);
                string db = DbOf(relative);
                PlantNode node = relative.Contains("/") ? Backend.Plant.Find(db, relative) : null;
                if (node == null)
                {
                    answer = "IllegalArguments";
                    break;
                }
                if (node.RequesterId < 0)
                {
                    answer = "CmmError";
                    break;
                }
                queued.Add(Tuple.Create(db, node.RequesterId, relative.Substring(db.Length + 1)));
            }
            if (answer == "Ok")
            {
                foreach (var q in queued)
                    Backend.Cmm.RequestMoD(q.Item1, q.Item2, q.Item3);
            }
            CompassServerHost.Log($"userServer.MoDRequest {Arg(r, "clientId")}: {string.Join(", ", requests)}: {answer}");
            return Rpc(r, Enum("response", Tns + "MoDResponse", answer));
        }
    }
}
