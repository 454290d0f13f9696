// Stand-in for the backend server's plant database (the backend is not in this repository): the
// monitoring tree of each database, built from the setup the stand-in holds: the plant tree the setup
// service saved (SavePlantTree) and the CMM setup files it serves (machines, machine states and the
// output addresses "node/machineState/setupNo" of the measurements, with the parameters of the input
// blocks they read). Keys are relative: "Db", "Db/5",
// "Db/5/3", "Db/5/3/1"; callers put their server name in front.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace CompassServer.Data
{
    public sealed class PlantNode
    {
        public string Db;
        public string Key;
        public string Parent;
        public string Name;
        /// <summary>LogView NodeType wire name as the client reads it: Plant, MachineGroup, Machine, Channel, MachineStateMeasurements, Measurement.</summary>
        public string Kind;
        public bool Visible = true;
        public bool Enabled = true;
        /// <summary>Measurement name of the setup (CMM ValueType), or null.</summary>
        public string Measurement;
        /// <summary>RequesterID of the CMM that measures the node, or -1.</summary>
        public int RequesterId = -1;
        /// <summary>The value parameters of the CMM setup's input block that the measurement's output reads (through its register), or null.</summary>
        public XElement Input;
    }

    public sealed class Plant
    {
        private static readonly XNamespace Setup = "http://norsavex.com/setup";
        private readonly SetupStore cmmSetups;
        private readonly SavedSetups saved;

        public Plant(SetupStore cmmSetups, SavedSetups saved)
        {
            this.cmmSetups = cmmSetups;
            this.saved = saved;
        }

        public IList<string> Databases()
        {
            IEnumerable<string> served = Directory.GetDirectories(cmmSetups.Root).Select(Path.GetFileName);
            return served.Union(saved.Databases().Where(db => saved.All(db, "PlantTree").Count > 0))
                .OrderBy(d => d, StringComparer.Ordinal).ToList();
        }

        /// <summary>All nodes of a database, plant first, parents before children.</summary>
        public IList<PlantNode> Nodes(string db)
        {
            var nodes = new Dictionary<string, PlantNode>(StringComparer.Ordinal);
            var order = new List<PlantNode>();
            if (!Databases().Contains(db))
                return order;
            Action<PlantNode> add = n =>
            {
                if (!nodes.ContainsKey(n.Key))
                {
                    nodes[n.Key] = n;
                    order.Add(n);
                }
            };
            add(new PlantNode { Db = db, Key = db, Name = db, Kind = "Plant" });
            foreach (var tree in saved.All(db, "PlantTree"))
            {
                foreach (XElement e in tree.Value.Elements())
                {
                    PlantNode node = FromSetupNode(db, e);
                    if (node != null)
                        add(node);
                }
            }
            foreach (string file in CmmFiles(db))
            {
                XElement cmm;
                try { cmm = XElement.Load(file); }
                catch (Exception) { continue; }
                if (cmm.Name.LocalName != "CMM")
                    cmm = cmm.Descendants("CMM").FirstOrDefault() ?? cmm;
                int.TryParse(cmm.Descendants("CompassOutput").Elements("RequesterID").Select(e => e.Value).FirstOrDefault(), out int requester);
                foreach (XElement monitor in cmm.Descendants("MachineMonitor"))
                {
                    string machine = db + "/" + (string)monitor.Attribute("ID");
                    add(new PlantNode { Db = db, Key = machine, Parent = db, Name = (string)monitor.Element("Alias") ?? machine, Kind = "Machine", RequesterId = requester });
                    foreach (XElement output in monitor.Descendants("ValueOutputBlock"))
                    {
                        string address = output.Descendants("OutputAddress").Select(a => a.Value.Trim('/')).FirstOrDefault();
                        string[] parts = (address ?? "").Split('/');
                        if (parts.Length != 3)
                            continue;
                        string channel = db + "/" + parts[0], state = channel + "/" + parts[1], meas = state + "/" + parts[2];
                        string valueType = (string)output.Element("ValueType");
                        string register = output.Elements("Inputs").Elements("Port").Select(p => (string)p.Attribute("RegisterID")).FirstOrDefault();
                        string block = monitor.Descendants("IDItem").Where(i => (string)i.Attribute("RegisterID") == register).Select(i => (string)i.Attribute("BlockID")).FirstOrDefault();
                        XElement input = cmm.Descendants().FirstOrDefault(b => block != null && b.Name.LocalName.EndsWith("InputBlock") && (string)b.Attribute("ID") == block);
                        add(new PlantNode { Db = db, Key = channel, Parent = channel == machine ? db : machine, Name = "Channel " + parts[0], Kind = "Channel", RequesterId = requester });
                        add(new PlantNode { Db = db, Key = state, Parent = channel, Name = "Machine state " + parts[1], Kind = "MachineStateMeasurements", RequesterId = requester });
                        add(new PlantNode { Db = db, Key = meas, Parent = state, Name = valueType ?? parts[2], Kind = "Measurement", Measurement = valueType, RequesterId = requester,
                            Input = input?.Elements().FirstOrDefault(e => e.Name.LocalName.EndsWith("ValueParameter")) });
                    }
                }
            }
            return order;
        }

        public PlantNode Find(string db, string key)
        {
            return Nodes(db).FirstOrDefault(n => n.Key == key);
        }

        /// <summary>The ancestors of a node, plant first (without the node).</summary>
        public IList<PlantNode> Ancestors(string db, string key)
        {
            IList<PlantNode> nodes = Nodes(db);
            var path = new List<PlantNode>();
            PlantNode node = nodes.FirstOrDefault(n => n.Key == key);
            while (node?.Parent != null)
            {
                node = nodes.FirstOrDefault(n => n.Key == node.Parent);
                if (node == null || path.Contains(node))
                    break;
                path.Insert(0, node);
            }
            return path;
        }

        /// <summary>The node (relative key) and its descendants down to the given depth below it.</summary>
        public IList<PlantNode> Subtree(string db, string key, int levels)
        {
            IList<PlantNode> nodes = Nodes(db);
            var result = nodes.Where(n => n.Key == key).ToList();
            var level = result;
            for (int i = 0; i < levels && level.Count > 0; i++)
            {
                var keys = new HashSet<string>(level.Select(n => n.Key));
                level = nodes.Where(n => n.Parent != null && keys.Contains(n.Parent) && !result.Contains(n)).ToList();
                result.AddRange(level);
            }
            return result;
        }

        /// <summary>The relative keys of the node and of all nodes below it in the tree.</summary>
        public HashSet<string> KeysAtOrBelow(string db, string key)
        {
            var keys = new HashSet<string>(Subtree(db, key, int.MaxValue).Select(n => n.Key), StringComparer.Ordinal);
            keys.Add(key);
            return keys;
        }

        /// <summary>Whether the node is the key or lies below it.</summary>
        public static bool IsAtOrBelow(string nodeKey, string key)
        {
            return nodeKey == key || nodeKey.StartsWith(key + "/", StringComparison.Ordinal);
        }

        private IEnumerable<string> CmmFiles(string db)
        {
            string folder = Path.Combine(cmmSetups.Root, db);
            return Directory.Exists(folder) ? Directory.GetFiles(folder, "*.cmm").OrderBy(f => f, StringComparer.Ordinal) : new string[0];
        }

        /// <summary>A node of a saved plant tree (ServerSetupNode); resources and deleted nodes are left out.</summary>
        private static PlantNode FromSetupNode(string db, XElement e)
        {
            string Field(string name) => (string)e.Element(Setup + name);
            string status = Field("Status");
            if (status == "Deleted" || status == "ToDelete")
                return null;
            string kind;
            switch ((Field("NodeType") ?? "").Replace("SNT_", "").Replace("_", "").ToLowerInvariant())
            {
                case "plant": kind = "Plant"; break;
                case "machinegroup": kind = "MachineGroup"; break;
                case "machine": kind = "Machine"; break;
                case "channel": kind = "Channel"; break;
                case "machinestate": kind = "MachineStateMeasurements"; break;
                case "primarymeasurement":
                case "adaptedmeasurement": kind = "Measurement"; break;
                default: return null;
            }
            string key = kind == "Plant" ? db : Key(db, Field("NodeKey"), Field("NodeId"));
            string parent = kind == "Plant" ? null : Key(db, Field("ParentKey"), null);
            return new PlantNode
            {
                Db = db,
                Key = key,
                Parent = string.IsNullOrEmpty(parent) ? db : parent,
                Name = Field("NodeName") ?? key,
                Kind = kind,
                Visible = Field("Visible") != "false",
                Enabled = Field("Enabled") != "false",
            };
        }

        private static string Key(string db, string nodeKey, string nodeId)
        {
            string[] parts = (nodeKey ?? "").Trim('/').Split('/');
            int at = Array.IndexOf(parts, db);
            if (at >= 0)
                return string.Join("/", parts.Skip(at));
            return nodeId == null ? null : db + "/" + nodeId;
        }
    }
}
