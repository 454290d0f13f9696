// Stand-in for the backend server's setup service ISetupServer (namespace http://norsavex.com/setup,
// SOAP 1.2 document/literal, wrapped), which the client's CompassSimulator.SetupServer proxy calls at
// .../Setup (remote) and /Compass-6000-Setup/Setup.asmx (local). Each Save* keeps what the client sent
// (SavedSetups; SavePlantTree applies the sent nodes to the stored tree by their status) under the header's
// database (the client's working copy, or "OriginalStorage" for its original copies) and the node key;
// the matching Load*/Get* sends it back; GetOrg returns the original copy of a type. The saved plant
// trees are what the monitoring tree shows. Opening a save session on the server (StartSave) needs a
// licence for the CMMs, and the stand-in holds none: it answers -2.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using CompassServer.Data;
using CompassServer.Soap;

namespace CompassServer.Services
{
    public sealed class SetupService : BackendService
    {
        public static readonly XNamespace S = "http://norsavex.com/setup";
        private static readonly XNamespace Xsi = "http://www.w3.org/2001/XMLSchema-instance";

        /// <summary>Kind, saving operation and its part, loading operations and their part, type name (GetOrg).</summary>
        private static readonly string[][] Kinds =
        {
            new[] { "Channel", "SaveChannel", "channel", "LoadChannel", "result", "ChannelSetupDataEx" },
            new[] { "MachineStateDefinitions", "SaveMachineStateDefinitions", "machinestates", "GetMachinestateDefinitions", "result", "MachineStateIdentifier[]" },
            new[] { "MachineState", "SaveMachineState", "ms", "LoadMachineState", "machinestate", "MachineStateSetup" },
            new[] { "Rack", "SaveRackInfo", "Rack", "LoadRackInfo", "Rack", "VC6000SetupEx" },
            new[] { "CMM", "SaveCMMInfo", "CMM", "LoadCMMInfo", "CMM", "CMMSetup" },
            new[] { "PlantTree", "SavePlantTree", "elements", "LoadPlantTree", "nodes", "ServerSetupNode[]" },
            new[] { "VIM", "SaveVIMInfo", "VIM", "LoadVIMInfo", "VIM", "VIMResource" },
            new[] { "Imex", "SaveImexInfo", "imex", "LoadImexInfo", "Imex", "ImexResource" },
            new[] { "ChannelList", "SaveChannelList", "list", "GetMachineChannelList GetSMMChannelList GetVIMChannelList GetImexChannelList", "ResourceList", "ChannelResource[]" },
            new[] { "GenericParameters", "SaveGenericParameters", "parameters", "LoadGenericParameters", "parameters", "GenParameter[]" },
        };

        private readonly SetupStore cmmSetups;

        public SetupService(string name, Backend backend, SetupStore cmmSetups) : base(name, backend)
        {
            this.cmmSetups = cmmSetups;
            foreach (string[] k in Kinds)
            {
                string[] kind = k;
                Operation(kind[1], r => Save(r, kind));
                foreach (string load in kind[3].Split(' '))
                    Operation(load, r => Load(r, kind));
            }
            Operation("DeleteRackInfo", r => Delete(r, "Rack"));
            Operation("DeleteCMMInfo", r => Delete(r, "CMM"));
            Operation("SaveOrg", SaveOrg);
            Operation("GetOrg", GetOrg);
            Operation("CleanupFiles", r =>
            {
                int count = Backend.Saved.Cleanup(Database(r), Arg(r, "NodeKey"));
                return Answer(r, 0, $"{count} removed");
            });
            Operation("RemoveDatabase", RemoveDatabase);
            Operation("GetDatabaseListFromServer", GetDatabaseList);
            Operation("StartSave", r => Answer(r, -2, "CVM License insufficient",
                new XElement(S + "ReturnHeader", new XElement(S + "OpenHeader", r.Part("header")?.Elements()), new XElement(S + "NewCreated", "false"))));
            Operation("EndSave", r => Answer(r, -1, "No save session is open."));
            Operation("GetMeasExtension", r => Literal(r, new XElement(S + "GetMeasExtensionResponse",
                new XElement(S + "GetMeasExtensionResult", r.Part("meas")?.Descendants().Count() ?? 0))));
        }

        private static string Arg(SoapRequest r, string name) => r.Text(r.Operation, name);

        /// <summary>The header's database: the working copy's database, or OriginalStorage.</summary>
        private static string Database(SoapRequest r)
        {
            string db = r.Text(r.Part("header"), "Database");
            return string.IsNullOrEmpty(db) || db == "Unknown" ? SavedSetups.DatabaseOf(Arg(r, "NodeKey") ?? Arg(r, "nodeKey")) : db;
        }

        private static XElement Feedback(int code, string text) =>
            new XElement(S + "ServerFeedBack", new XElement(S + "ErrorCode", code), new XElement(S + "ErrorText", text));

        /// <summary>The answer {op}Response with {op}Result (one feedback entry) and the out parts.</summary>
        private static SoapResponse Answer(SoapRequest r, int code, string text, params XElement[] outs)
        {
            if (code != 0)
                CompassServerHost.Log($"Setup.{r.Name}: {code} {text}");
            return Literal(r, new XElement(S + (r.Name + "Response"), new XElement(S + (r.Name + "Result"), Feedback(code, text)), outs));
        }

        private static SoapResponse Literal(SoapRequest r, XElement content) => SoapResponse.Literal(r, content);

        private SoapResponse Save(SoapRequest r, string[] kind)
        {
            XElement value = r.Part(kind[2]) ?? throw new SoapException($"{r.Name} without {kind[2]}.");
            string db = Database(r);
            string user = r.Text(r.Part("header"), "User");
            if (kind[0] == "GenericParameters")
            {
                // One entry per node: the parameters carry their node keys.
                foreach (var group in value.Elements().GroupBy(p => (string)p.Elements().FirstOrDefault(e => e.Name.LocalName == "NodeKey") ?? ""))
                    Backend.Saved.Save(db, kind[0], group.Key, new XElement(value.Name, group));
                return Answer(r, 0, "OK");
            }
            string nodeKey = Arg(r, "NodeKey");
            XElement stored = kind[0] == "PlantTree" ? Backend.Saved.Load(db, kind[0], nodeKey) : null;
            Backend.Saved.Save(db, kind[0], nodeKey, value);
            if (kind[0] == "PlantTree")
            {
                // A commit sends its changed nodes in batches, each node with its status: a node
                // replaces the stored one of its key or joins the tree, a Deleted one leaves it.
                XElement sent = Backend.Saved.Load(db, kind[0], nodeKey);
                Func<XElement, string> key = e => (string)e.Element(S + "NodeKey");
                var nodes = (stored?.Elements() ?? Enumerable.Empty<XElement>()).ToList();
                foreach (XElement node in sent.Elements())
                {
                    int at = nodes.FindIndex(e => key(e) == key(node));
                    if (at < 0) nodes.Add(node);
                    else nodes[at] = node;
                }
                Backend.Saved.Save(db, kind[0], nodeKey, new XElement(sent.Name, nodes.Where(e => (string)e.Element(S + "Status") != "Deleted")));
            }
            if (db != SavedSetups.OriginalStorage)
            {
                Backend.LogBook.AddSetupLog(db, new Entry
                {
                    Node = SavedSetups.Relative(nodeKey),
                    Time = LogBook.UnixTime(DateTime.UtcNow),
                    User = user,
                    Text = $"{kind[0]} saved",
                });
            }
            CompassServerHost.Log($"Setup.{r.Name} {db} {nodeKey}");
            return Answer(r, 0, "OK");
        }

        private SoapResponse Load(SoapRequest r, string[] kind)
        {
            string nodeKey = Arg(r, "NodeKey") ?? Arg(r, "nodeKey");
            XElement saved = Backend.Saved.Load(Database(r), kind[0], nodeKey);
            if (saved == null)
                return Answer(r, 1, $"Nothing saved for {nodeKey}.");
            saved.Name = S + kind[4];
            return Answer(r, 0, "OK", saved);
        }

        private SoapResponse Delete(SoapRequest r, string kind)
        {
            bool deleted = Backend.Saved.Delete(Database(r), kind, Arg(r, "NodeKey"));
            return deleted ? Answer(r, 0, "OK") : Answer(r, 1, $"Nothing saved for {Arg(r, "NodeKey")}.");
        }

        /// <summary>Keeps an original copy: its kind is read from the object's type.</summary>
        private SoapResponse SaveOrg(SoapRequest r)
        {
            XElement obj = r.Part("obj") ?? throw new SoapException("SaveOrg without obj.");
            string type = (string)obj.Attribute(Xsi + "type") ?? "";
            type = type.Substring(type.IndexOf(':') + 1);
            if (type.StartsWith("ArrayOf"))
                type = type.Substring(7) + "[]";
            string[] kind = Kinds.FirstOrDefault(k => string.Equals(k[5], type, StringComparison.OrdinalIgnoreCase))
                            ?? throw new SoapException($"SaveOrg of an unknown type '{type}'.");
            obj.Attribute(Xsi + "type").Remove();
            Backend.Saved.Save(SavedSetups.OriginalStorage, kind[0], Arg(r, "NodeKey"), obj);
            return Literal(r, new XElement(S + "SaveOrgResponse"));
        }

        /// <summary>The original copy of the node in the given type (e.g. "ChannelSetupDataEx", "GenParameter[]"), or null.</summary>
        private SoapResponse GetOrg(SoapRequest r)
        {
            string type = Arg(r, "TypeName") ?? "";
            string[] kind = Kinds.FirstOrDefault(k => k[5] == type);
            XElement saved = kind == null ? null : Backend.Saved.Load(SavedSetups.OriginalStorage, kind[0], Arg(r, "NodeKey"));
            XElement result = null;   // no element: null
            if (saved != null)
            {
                string wireType = type.EndsWith("[]") ? "ArrayOf" + type.Substring(0, type.Length - 2) : type;
                result = new XElement(S + "GetOrgResult", new XAttribute(Xsi + "type", "{" + S.NamespaceName + "}" + wireType), saved.Attributes().Where(a => a.Name != Xsi + "type"), saved.Nodes());
            }
            return Literal(r, new XElement(S + "GetOrgResponse", result));
        }

        private SoapResponse RemoveDatabase(SoapRequest r)
        {
            string db = SavedSetups.DatabaseOf(Arg(r, "NodeKey"));
            bool saved = Backend.Saved.RemoveDatabase(db);
            bool served = cmmSetups.RemoveDatabase(db);
            return saved || served ? Answer(r, 0, "OK") : Answer(r, 1, $"No database {db}.");
        }

        /// <summary>One plant node per database: the saved plant node, else one made from the database name.</summary>
        private SoapResponse GetDatabaseList(SoapRequest r)
        {
            string server = r.Host;
            var plants = new List<XElement>();
            foreach (string db in Backend.Plant.Databases())
            {
                XElement plant = Backend.Saved.All(db, "PlantTree").SelectMany(t => t.Value.Elements())
                    .FirstOrDefault(e => ((string)e.Element(S + "NodeType") ?? "").Replace("SNT_", "").ToLowerInvariant() == "plant");
                if (plant == null)
                {
                    Guid guid = new Guid(System.Security.Cryptography.MD5.Create().ComputeHash(System.Text.Encoding.UTF8.GetBytes(db)));
                    plant = new XElement(S + "ServerSetupNode", new XAttribute(Xsi + "type", "{" + S.NamespaceName + "}PlantServerSetupNode"),
                        new XElement(S + "NodeKey", server + "/" + db), new XElement(S + "ParentKey", server), new XElement(S + "NodeName", db),
                        new XElement(S + "NodeId", 0), new XElement(S + "NodeType", "Plant"), new XElement(S + "TreeNodeIndex", 0),
                        new XElement(S + "Enabled", "true"), new XElement(S + "Visible", "true"), new XElement(S + "Status", "Unchanged"),
                        new XElement(S + "SetupGuid", guid), new XElement(S + "StringGuid", guid.ToString()),
                        new XElement(S + "SetupVersion", 0), new XElement(S + "SystemVersion", ""), new XElement(S + "Language", ""));
                }
                plants.Add(plant);
            }
            return Answer(r, 0, "OK", new XElement(S + "elements", plants));
        }
    }
}
