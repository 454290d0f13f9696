// Stand-in for the backend server (not in this repository): what its client-facing SOAP services share:
// the data they answer from and the node keys the client sends ("server/Db/node/machineState/setupNo";
// the server part is the caller's name for this server and comes back in the answers as it was sent).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using CompassServer.Data;
using CompassServer.Soap;

namespace CompassServer.Services
{
    public abstract class BackendService : SoapService
    {
        private static readonly HashSet<string> MeasNames = new HashSet<string>(
            ("NO-MON DC LP BP XH2-MA X1-MA X1-PH X2-MA X2-PH X3-MA X3-PH X4-MA X4-PH X5-MA X5-PH X6-MA X6-PH X7-MA X7-PH " +
             "X8-MA X8-PH X9-MA X9-PH X10-MA X10-PH AP RPM DI RO SP AS CEP ES OCT-1 OCT-3 OCT-12 KURTH CYDC CYLP CYBP CYAS " +
             "RUAS CDAS LPT DUT ET MS KI MC PHONE DDC SMAX CV IV MAXMEAS MAXXY RDA MINMEAS RESIDUAL XXMA XXPH XYMA XYPH AUX " +
             "SVS RMSMEAS CYPP").Split(' '));

        protected BackendService(string name, Backend backend) : base(name)
        {
            Backend = backend;
        }

        protected Backend Backend { get; }

        /// <summary>Splits "server/Db/5" into the server part and the relative key "Db/5".</summary>
        protected static void Split(string key, out string server, out string relative)
        {
            string k = (key ?? string.Empty).Trim().Trim('/');
            int slash = k.IndexOf('/');
            server = slash < 0 ? k : k.Substring(0, slash);
            relative = slash < 0 ? string.Empty : k.Substring(slash + 1);
        }

        protected static string DbOf(string relative) => relative.Split('/')[0];

        /// <summary>The database named by "Db" or "server/Db".</summary>
        protected static string DatabaseName(string name)
        {
            string n = (name ?? string.Empty).Trim('/');
            return n.Contains("/") ? n.Split('/')[1] : n;
        }

        /// <summary>The server named by "server/Db"; for "Db", the name the client asked the request by.</summary>
        protected static string ServerName(string name, SoapRequest request) =>
            name != null && name.Contains("/") ? name.Split('/')[0] : request.Host;

        protected static string Full(string server, string relative) => string.IsNullOrEmpty(relative) ? server : server + "/" + relative;

        /// <summary>The received records of the node at the relative key ("Db/5/3/1"), oldest first.</summary>
        protected IList<XElement> RecordsOf(string relative, string kind)
        {
            string db = DbOf(relative);
            string nodeKey = relative.Length > db.Length ? relative.Substring(db.Length + 1) : string.Empty;
            return Backend.Received.Records(db, kind).Where(r => (string)r.Attribute("nodeKey") == nodeKey).ToList();
        }

        /// <summary>The saved setup of the channel of a node at the relative key ("Db/channel/..."), null without one.</summary>
        protected XElement ChannelSetup(string relative)
        {
            string[] parts = relative.Split('/');
            return parts.Length < 2 ? null : Backend.Saved.Load(parts[0], "Channel", "_/" + parts[0] + "/" + parts[1]);
        }

        /// <summary>The CMM setup value types whose measurement kinds have other names.</summary>
        private static readonly Dictionary<string, string> ValueTypeKinds = new Dictionary<string, string>
        {
            { "X/2MA", "XH2-MA" }, { "MIN", "MINMEAS" }, { "MAX", "MAXMEAS" }, { "RMS", "RMSMEAS" }, { "RES", "RESIDUAL" },
            { "AS-ABS", "AS" }, { "AS-TRK", "AS" }, { "SED", "ES" }, { "CPB 6%", "OCT-12" }, { "CPB 23%", "OCT-3" },
            { "CPB 70%", "OCT-1" }, { "DUT-ABS", "DUT" }, { "DUT-TRK", "DUT" }, { "TF-ABS", "LPT" }, { "TF-TRK", "LPT" }, { "DCGATED", "DC" }
        };

        /// <summary>The LogView measurement name (XP-...) of a CMM kind (CMK-...) or setup value type.</summary>
        protected static string MeasName(string kindOrValueType)
        {
            string name = (kindOrValueType ?? string.Empty).Replace("CMK-", "").ToUpperInvariant();
            if (ValueTypeKinds.TryGetValue(name, out string kind))
                name = kind;
            // The value types write the harmonic kinds without their dash (X1MA for X1-MA).
            name = MeasNames.FirstOrDefault(n => n.Replace("-", "") == name.Replace("-", "")) ?? name;
            return MeasNames.Contains(name) ? "XP-" + name : "XP-NO-MON";
        }

        /// <summary>Machine state number (0..5) to its wire name.</summary>
        protected static string MachineStateName(int state)
        {
            string[] names = { "XP-STOPPED", "XP-TURNING", "XP-RUN-UP", "XP-RUNNING", "XP-COAST-DOWN", "XP-OTHERW" };
            return state >= 0 && state < names.Length ? names[state] : "XP-INVALID-STATE";
        }
    }

    /// <summary>The data the client-facing services answer from.</summary>
    public sealed class Backend
    {
        public Backend(Plant plant, ReceivedStore received, LogBook logBook, SavedSetups saved, CmmService cmm)
        {
            Plant = plant;
            Received = received;
            LogBook = logBook;
            Saved = saved;
            Cmm = cmm;
        }

        public Plant Plant { get; }
        public ReceivedStore Received { get; }
        public LogBook LogBook { get; }
        public SavedSetups Saved { get; }
        public CmmService Cmm { get; }
    }
}
