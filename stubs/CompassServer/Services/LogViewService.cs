// Stand-in for the backend server's SOAP service "logViewServer" (namespace http://norsavex.com/compass,
// RPC/encoded), which the client's LogViewServer proxy calls: the monitoring tree and node details from
// the setup the stand-in holds (Plant; a measurement's sensor angle from its channel's saved setup), traffic
// lights and machine states from what the CMM imported, and the log view (alarms, notes, setup log) from
// the LogBook, where acknowledgements and notes stay.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using CompassServer.Data;
using CompassServer.Soap;
using static CompassServer.Soap.SoapResponse;

namespace CompassServer.Services
{
    public sealed class LogViewService : BackendService
    {
        public static readonly XNamespace Tns = "http://norsavex.com/compass";

        public LogViewService(Backend backend) : base("logViewServer", backend)
        {
            Operation("GetTree", r => Rpc(r, Array("nodes", Tns + "PlantTreeNode", Nodes(r, r.Strings(r.Part("keys")), r.Int(r.Operation, "level")).Select(TreeNode))));
            Operation("GetTraffic", r => Rpc(r, Array("states", Tns + "NodeState", Nodes(r, r.Strings(r.Part("keys")), r.Int(r.Operation, "level")).Select(Traffic))));
            Operation("GetTrafficDelta", GetTrafficDelta);
            Operation("GetAncestors", GetAncestors);
            Operation("FindNodes", FindNodes);
            Operation("GetMachineState", r => Rpc(r, Array("states", Tns + "CurMachineState", r.Strings(r.Part("keys")).Select(MachineState))));
            Operation("GetNodeDetailsEx2", r => Rpc(r, Array("details", Tns + "NodeDetailsEx2", r.Strings(r.Part("keys")).Select(k => Details(k, false)))));
            Operation("GetNodeDetailsEx3", r => Rpc(r, Array("details", Tns + "NodeDetailsEx3", r.Strings(r.Part("keys")).Select(k => Details(k, true)))));
            Operation("GetLogViewData", GetLogViewData);
            Operation("AcknowledgeAlarms", AcknowledgeAlarms);
            Operation("ChangeNotes", ChangeNotes);
        }

        /// <summary>A node with its server part, as the answers name it.</summary>
        private sealed class Found
        {
            public string Server;
            public PlantNode Node;   // null for the server itself
            public string Key => Node == null ? Server : Full(Server, Node.Key);
        }

        /// <summary>The asked nodes and their descendants down to level; a server key gives its plants.</summary>
        private List<Found> Nodes(SoapRequest request, IEnumerable<string> keys, int level)
        {
            var found = new List<Found>();
            foreach (string key in keys)
            {
                Split(key, out string server, out string relative);
                if (relative.Length == 0)
                {
                    found.Add(new Found { Server = server });
                    if (level > 0)
                    {
                        foreach (string db in Backend.Plant.Databases())
                            found.AddRange(Backend.Plant.Subtree(db, db, level - 1).Select(n => new Found { Server = server, Node = n }));
                    }
                    continue;
                }
                found.AddRange(Backend.Plant.Subtree(DbOf(relative), relative, level).Select(n => new Found { Server = server, Node = n }));
            }
            return found;
        }

        private XElement TreeNode(Found f)
        {
            PlantNode n = f.Node;
            IList<PlantNode> up = n == null ? new PlantNode[0] : Backend.Plant.Ancestors(n.Db, n.Key);
            return Struct("Item", Tns + "PlantTreeNode",
                String("nodeName", n == null ? f.Server : n.Name),
                Strings("upNodeNames", new[] { f.Server }.Concat(up.Select(a => a.Name)).Take(n == null ? 0 : up.Count + 1)),
                String("nodeKey", f.Key),
                String("fatherKey", n == null ? "" : Full(f.Server, n.Parent)),
                Enum("kind", Tns + "NodeType", n == null ? "Server" : n.Kind),
                Enum("nodeLine", Tns + "NodeLine", "XP-CMM"),
                Bool("visible", n == null || n.Visible),
                n != null && n.Kind == "Plant"
                    ? Struct("plantNode", Tns + "PlantNode", Bool("passive", false), Bool("disabled", !n.Enabled))
                    : Nil("plantNode"),
                n != null && n.Kind == "Measurement"
                    ? Struct("measNode", Tns + "MeasurementNode",
                        Enum("measName", Tns + "MeasName", MeasNameOf(n)),
                        Enum("monExt", Tns + "MonExt", "Unknown"),
                        Bool("continuous", true),
                        Enum("nodeLine", Tns + "NodeLine", "XP-CMM"),
                        String("physPar", n.Measurement))
                    : Nil("measNode"));
        }

        private static bool Sensed(PlantNode n) => n?.Kind == "Measurement" || n?.Kind == "Channel";

        private string MeasNameOf(PlantNode n)
        {
            XElement last = RecordsOf(n.Key, null).LastOrDefault(r => r.Attribute("kind") != null);
            return MeasName(last != null ? (string)last.Attribute("kind") : n.Measurement);
        }

        /// <summary>Blink while an alarm at or below the node is unacknowledged, On while one is active, else Off.</summary>
        private static string Light(IEnumerable<Alarm> alarms, string level)
        {
            var mine = alarms.Where(a => a.Level == level).ToList();
            return mine.Any(a => a.AcknowledgeTime == 0) ? "XP-Blink" : mine.Any(a => a.Active) ? "XP-On" : "XP-Off";
        }

        private IEnumerable<Alarm> AlarmsAt(Found f)
        {
            if (f.Node == null)
                return Backend.Plant.Databases().SelectMany(db => Backend.LogBook.Alarms(db));
            HashSet<string> below = Backend.Plant.KeysAtOrBelow(f.Node.Db, f.Node.Key);
            return Backend.LogBook.Alarms(f.Node.Db).Where(a => below.Contains(a.Node) || Plant.IsAtOrBelow(a.Node, f.Node.Key));
        }

        private XElement Traffic(Found f)
        {
            var alarms = AlarmsAt(f).ToList();
            return Struct("Item", Tns + "NodeState",
                String("nodeKey", f.Key),
                Bool("enable", f.Node == null || f.Node.Enabled),
                Enum("alertAlarm", Tns + "NodeAlarmState", Light(alarms, "alert")),
                Enum("dangerAlarm", Tns + "NodeAlarmState", Light(alarms, "danger")),
                Enum("systemAlarm", Tns + "NodeAlarmState", Light(alarms, "system")));
        }

        /// <summary>For each database: its new status, and every node's lights when anything changed since the status sent.</summary>
        private SoapResponse GetTrafficDelta(SoapRequest request)
        {
            var deltas = new List<XElement>();
            foreach (XElement status in request.Items(request.Part("statusArray")))
            {
                string name = request.Text(status, "database");
                string db = DatabaseName(name);
                string server = ServerName(name, request);
                IList<Alarm> alarms = Backend.LogBook.Alarms(db);
                var active = alarms.Where(a => a.Active).ToList();
                int maxNo = alarms.Count == 0 ? 0 : alarms.Max(a => a.No);
                double maxAck = alarms.Count == 0 ? 0 : alarms.Max(a => a.AcknowledgeTime);
                bool changed = request.Bool(status, "initialize") || request.Int(status, "maxAlarmNo") != maxNo ||
                               request.Double(status, "maxAckTime") != maxAck || request.Int(status, "activeCount") != active.Count;
                var changes = changed
                    ? Backend.Plant.Nodes(db).Select(n => new Found { Server = server, Node = n }).Select(f =>
                    {
                        XElement state = Traffic(f);
                        state.Element("enable").Remove();
                        return Struct("Item", Tns + "TrafficChange", state.Elements().ToArray());
                    })
                    : Enumerable.Empty<XElement>();
                deltas.Add(Struct("Item", Tns + "TrafficDelta",
                    Struct("newDeltaStatus", Tns + "DeltaStatus",
                        String("database", name),
                        Bool("initialize", false),
                        Bool("plantEnable", true),
                        Double("maxSetupDate", 0),
                        Int("mosCount", 0),
                        Double("maxAlarmDate", alarms.Count == 0 ? 0 : alarms.Max(a => a.Time)),
                        Int("maxAlarmNo", maxNo),
                        Double("maxAckTime", maxAck),
                        Int("activeCount", active.Count),
                        Int("activeMinAlarmNo", active.Count == 0 ? 0 : active.Min(a => a.No)),
                        Int("activeMaxAlarmNo", active.Count == 0 ? 0 : active.Max(a => a.No))),
                    Array("trafficChanges", Tns + "TrafficChange", changes)));
            }
            return Rpc(request, Array("deltas", Tns + "TrafficDelta", deltas));
        }

        private SoapResponse GetAncestors(SoapRequest request)
        {
            Split(request.Text(request.Operation, "key"), out string server, out string relative);
            var keys = new List<string>();
            if (relative.Length > 0)
            {
                keys.Add(server);
                keys.AddRange(Backend.Plant.Ancestors(DbOf(relative), relative).Select(a => Full(server, a.Key)));
            }
            return Rpc(request, Strings("ancestors", keys));
        }

        private SoapResponse FindNodes(SoapRequest request)
        {
            string search = request.Text(request.Operation, "searchString") ?? string.Empty;
            var found = new List<Found>();
            foreach (string name in request.Strings(request.Part("databases")))
            {
                string server = ServerName(name, request);
                found.AddRange(Backend.Plant.Nodes(DatabaseName(name))
                    .Where(n => n.Name.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0)
                    .Select(n => new Found { Server = server, Node = n }));
            }
            return Rpc(request, Array("nodes", Tns + "PlantTreeNode", found.Select(TreeNode)));
        }

        /// <summary>The state of the newest value measured at or below the node (its key's machine-state part, 0..5).</summary>
        private XElement MachineState(string key)
        {
            Split(key, out _, out string relative);
            string db = DbOf(relative);
            HashSet<string> below = Backend.Plant.KeysAtOrBelow(db, relative);
            int state = -1;
            foreach (XElement r in Backend.Received.Records(db).Where(r => r.Name.LocalName == "scalar" || r.Name.LocalName == "array" || r.Name.LocalName == "seg"))
            {
                string node = db + "/" + (string)r.Attribute("nodeKey");
                string[] parts = node.Split('/');
                if ((below.Contains(node) || Plant.IsAtOrBelow(node, relative)) && parts.Length == 4 && int.TryParse(parts[2], out int s) && s >= 0 && s <= 5)
                    state = s;
            }
            return Struct("Item", Tns + "CurMachineState", String("nodekey", key), Enum("machineState", Tns + "MachineState", MachineStateName(state)));
        }

        private XElement Details(string key, bool ex3)
        {
            Split(key, out string server, out string relative);
            PlantNode n = relative.Length == 0 ? null : Backend.Plant.Find(DbOf(relative), relative);
            var fields = new List<XElement>
            {
                Enum("nodeLine", Tns + "NodeLine", "XP-CMM"),
                // The stand-in's plant database holds no sensors: a channel (the client asks its measurements'
                // sensor there) or measurement reports a tacho for the speed and an accelerometer otherwise, without integration.
                Enum("transducer", Tns + "Transducer", !Sensed(n) ? "NO-TRANSDUCER-DEFINED" : MeasNameOf(n) == "XP-RPM" ? "XP-ANALOG-TACHO" : "XP-RADIAL-ACCELEROMETER"),
                Enum("measName", Tns + "MeasName", n == null ? "XP-NO-MON" : MeasNameOf(n)),
                Enum("integration", Tns + "Integration", !Sensed(n) ? "NO-INTEGRATION-DEFINED" : "XP-INTEGRATION-0"),
                Enum("detector", Tns + "Detector", "NO-DETECTOR-DEFINED"),
                Enum("scale", Tns + "AmplitudeScale", "NO-AMPLITUDESCALE-DEFINED"),
                Enum("weighting", Tns + "Weighting", "NO-WEIGHTING-DEFINED"),
                String("compPhysParam", n?.Measurement),
            };
            foreach (string name in new[] { "userPhysParam", "userPhysParam0", "userPhysParam1", "userPhysParam2", "compUnit", "userUnit", "userUnit0", "userUnit1", "userUnit2", "formulaDescription" })
                fields.Add(String(name, null));
            fields.Add(Bool("onActive", false));
            fields.AddRange(new[] { "activeText", "passiveText", "delayedText", "SlashSrefKey" }.Select(s => String(s, null)));
            fields.Add(Float("SlashSrefMin", 0));
            fields.Add(Float("SlashSrefMax", 0));
            fields.Add(Int("SpectrumLines", RecordsOf(relative, "array").Select(r => ((string)r.Attribute("values")).Split(' ').Length).LastOrDefault()));
            fields.Add(Bool("SpectrumTracking", false));
            fields.Add(Enum("SlashSrefMeas", Tns + "MeasName", "XP-NO-MON"));
            fields.Add(String("SlashSmonKey", null));
            fields.Add(Enum("SlashSmonMeas", Tns + "MeasName", "XP-NO-MON"));
            fields.Add(String("TachoChannelKey", null));
            fields.Add(String("YChannelKey", null));
            fields.Add(Float("SensorAngle", SensorAngle(n)));
            fields.Add(Float("Sensitivity", 0));
            fields.Add(String("SensitivityUnit", null));
            fields.Add(String("ChannelUnit", null));
            if (ex3)
            {
                fields.Add(Strings("SensorNodeKeys", n == null ? new string[0] :
                    Backend.Plant.Nodes(n.Db).Where(c => c.Parent == n.Key && c.Kind == "Channel").Select(c => Full(server, c.Key))));
                fields.Add(Enum("PoleNumberDirection", Tns + "RotationDirection", "RotationDirectionClockwise"));
                fields.Add(Int("PoleCount", 0));
            }
            return Struct("Item", Tns + (ex3 ? "NodeDetailsEx3" : "NodeDetailsEx2"), fields.ToArray());
        }

        /// <summary>The sensor angle (degrees) of a measurement's channel as its saved channel setup holds it; 0 without one.</summary>
        private float SensorAngle(PlantNode n)
        {
            XElement angle = n?.Kind == "Measurement" ? ChannelSetup(n.Key)?.Descendants().FirstOrDefault(e => e.Name.LocalName == "SensorAngle") : null;
            return angle != null && float.TryParse(angle.Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float v) ? v : 0;
        }

        private SoapResponse GetLogViewData(SoapRequest request)
        {
            XElement op = request.Operation;
            XElement filters = request.Part("filters");
            string[] names = request.Strings(request.Child(filters, "databaseNames"));
            IEnumerable<string> dbs = names.Length > 0 ? names.Select(DatabaseName) : Backend.Plant.Databases();
            XElement time = request.Child(filters, "timeSpec");
            double lower = request.Double(time, "lowerSearchTime"), upper = request.Double(time, "upperSearchTime");
            bool unackOrActive = request.Bool(filters, "unackOrActive");
            Func<double, bool> inTime = t => t >= lower && (upper <= 0 || t <= upper);
            string server = request.Host;

            var alarms = new List<XElement>();
            var notes = new List<XElement>();
            var logs = new List<XElement>();
            foreach (string db in dbs.Distinct())
            {
                IList<PlantNode> nodes = Backend.Plant.Nodes(db);
                Func<string, PlantNode> node = k => nodes.FirstOrDefault(n => n.Key == k);
                if (request.Bool(op, "getAlarms"))
                {
                    alarms.AddRange(Backend.LogBook.Alarms(db)
                        .Where(a => inTime(a.Time) && (!unackOrActive || a.Active || a.AcknowledgeTime == 0))
                        .Select(a => Struct("Item", Tns + "AlarmItem",
                            Int("alarmNo", a.No),
                            String("key", Full(server, a.Node)),
                            Enum("nodeType", Tns + "NodeType", node(a.Node)?.Kind ?? "Measurement"),
                            Text("nodeName", node(a.Node)?.Name ?? a.Node),
                            Enum("measName", Tns + "MeasName", MeasName(a.Kind)),
                            Enum("monExt", Tns + "MonExt", "Unknown"),
                            Bool("continuous", true),
                            Enum("alarmKind", Tns + "AlarmKind", a.Level == "danger" ? "RedAlarm" : a.Level == "system" ? "BlueAlarm" : "YellowAlarm"),
                            Enum("alarmCode", Tns + "AlarmCode", AlarmCode(a)),
                            Int("violated", a.Active ? 1 : 0),
                            Double("alarmTime", a.Time),
                            Double("acknowledgeTime", a.AcknowledgeTime == 0 ? -1 : a.AcknowledgeTime),
                            Bool("alarmActive", a.Active),
                            Text("compPhysPar", a.Message ?? ""))));
                }
                if (request.Bool(op, "getNotes"))
                {
                    notes.AddRange(Backend.LogBook.Notes(db).Where(e => inTime(e.Time)).Select(e => Struct("Item", Tns + "NoteItem",
                        String("key", Full(server, e.Node)),
                        Text("nodeName", node(e.Node)?.Name ?? e.Node),
                        Enum("nodeType", Tns + "NodeType", node(e.Node)?.Kind ?? "Plant"),
                        Double("time", e.Time),
                        Text("user", e.User),
                        Text("note", e.Text))));
                }
                if (request.Bool(op, "getSetupLogs"))
                {
                    logs.AddRange(Backend.LogBook.SetupLog(db).Where(e => inTime(e.Time)).Select(e => Struct("Item", Tns + "SetupLogItem",
                        String("key", Full(server, e.Node)),
                        Text("nodeName", node(e.Node)?.Name ?? e.Node),
                        Double("time", e.Time),
                        Text("user", e.User),
                        Text("text", e.Text))));
                }
            }
            return Rpc(request,
                Bool("ok", true),
                Double("timeOfAnswer", LogBook.UnixTime(DateTime.UtcNow)),
                Array("alarmItems", Tns + "AlarmItem", alarms), Int("totalNoOfAlarms", alarms.Count),
                Array("setupLogItems", Tns + "SetupLogItem", logs), Int("totalNoOfSetupLogs", logs.Count),
                Array("noteItems", Tns + "NoteItem", notes), Int("totalNoOfNotes", notes.Count));
        }

        private SoapResponse AcknowledgeAlarms(SoapRequest request)
        {
            int count = 0;
            double now = LogBook.UnixTime(DateTime.UtcNow);
            foreach (XElement one in request.Items(request.Part("alarms")))
            {
                string db = DatabaseName(request.Text(one, "database"));
                count += Backend.LogBook.Acknowledge(db, request.Items(request.Child(one, "alarmNos")).Select(e => int.Parse(e.Value.Trim())), now);
            }
            CompassServerHost.Log($"LogViewServer.AcknowledgeAlarms: {count} acknowledged");
            return Rpc(request, Int("result", count));
        }

        private SoapResponse ChangeNotes(SoapRequest request)
        {
            int count = 0;
            foreach (XElement one in request.Items(request.Part("notes")))
            {
                string db = DatabaseName(request.Text(one, "database"));
                foreach (XElement change in request.Items(request.Child(one, "changeNotes")))
                {
                    XElement note = request.Child(change, "note");
                    Split(request.Text(note, "key"), out _, out string relative);
                    var entry = new Entry
                    {
                        Node = relative.Length == 0 ? db : relative,
                        Time = request.Double(note, "time"),
                        User = UniText(request, request.Child(note, "user")),
                        Text = UniText(request, request.Child(note, "note")),
                    };
                    if (Backend.LogBook.ChangeNote(db, request.Text(change, "action"), entry))
                        count++;
                }
            }
            return Rpc(request, Int("result", count));
        }

        private static string UniText(SoapRequest request, XElement text) => request.Text(text, "unichar") ?? request.Text(text, "dbchar");

        /// <summary>A text as the log view sends it (unidbchar: unicode and single-byte forms).</summary>
        private static XElement Text(string name, string value) => Struct(name, Tns + "unidbchar", String("unichar", value), String("dbchar", value));

        /// <summary>CPA-AlertHigh gives XP-ACO-ALERT-HIGH, CPA-RelayDanger XP-ACO-RELAY-DANGER; system alarms XP-ACO-CMM-SYSTEM-ALARM.</summary>
        private static string AlarmCode(Alarm a)
        {
            string code = a.Code ?? string.Empty;
            if (a.Level == "system" || !code.StartsWith("CPA-"))
                return "XP-ACO-CMM-SYSTEM-ALARM";
            code = code.Substring(4);
            if (code.StartsWith("Relay"))
                return "XP-ACO-RELAY-" + code.Substring(5).ToUpperInvariant();
            string level = code.StartsWith("Danger") ? "DANGER" : "ALERT";
            string rest = code.Substring(level.Length).Replace("Dummy", "Dum");
            return "XP-ACO-" + level + "-" + rest.ToUpperInvariant();
        }
    }
}
