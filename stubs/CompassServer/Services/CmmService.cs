// Stand-in for the backend server's SOAP service "cmmServer" (namespace http://norsavex.com/compass,
// RPC/encoded), which the CMM's Compass output calls through its cvmWebService.CmmServer proxy. It checks
// the caller's Id against the setups it serves, keeps what is imported (ReceivedStore), remembers each
// CMM's keep-alive, hands out queued measurement-on-demand requests, and holds no CMM licence.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using CompassServer.Data;
using CompassServer.Soap;
using static CompassServer.Soap.SoapResponse;

namespace CompassServer.Services
{
    public sealed class CmmService : SoapService
    {
        public static readonly XNamespace Tns = "http://norsavex.com/compass";
        private const string AllOk = "CEC-ALL-OK";

        private readonly SetupStore setups;
        private readonly ReceivedStore received;
        private readonly Dictionary<string, DateTime> keepAlives = new Dictionary<string, DateTime>();
        private readonly Dictionary<string, Queue<string>> modRequests = new Dictionary<string, Queue<string>>();

        public CmmService(SetupStore setups, ReceivedStore received) : base("cmmServer")
        {
            this.setups = setups;
            this.received = received;
            Operation("SetupInfo", SetupInfo);
            Operation("keepalive", KeepAlive);
            Operation("GetMoDList", GetMoDList);
            Operation("clearstateStartup", r => Import(r, "ca", (req, e) => ClearStateRecord(req, e, "startup")));
            Operation("clearstateClosedown", r => Import(r, "ca", (req, e) => ClearStateRecord(req, e, "closedown")));
            Operation("scalarimport", r => Import(r, "sa", ScalarRecord));
            Operation("arrayimport", r => Import(r, "a2", ArrayRecord));
            Operation("SegImport", r => Import(r, "a2", SegRecord));
            Operation("alarmimport", r => Import(r, "aa", AlarmRecord));
        }

        /// <summary>Queues a measurement-on-demand request for a node, picked up by that CMM's next GetMoDList.</summary>
        public void RequestMoD(string db, int requesterId, string nodeKey)
        {
            lock (modRequests)
            {
                string key = db + "/" + requesterId;
                if (!modRequests.TryGetValue(key, out Queue<string> queue))
                    modRequests[key] = queue = new Queue<string>();
                queue.Enqueue(nodeKey);
            }
        }

        /// <summary>When the CMM last called keepalive (UTC), or null.</summary>
        public DateTime? LastKeepAlive(string db, int requesterId)
        {
            lock (keepAlives)
                return keepAlives.TryGetValue(db + "/" + requesterId, out DateTime t) ? t : (DateTime?)null;
        }

        private SoapResponse SetupInfo(SoapRequest request)
        {
            // The licence question: this stand-in holds no licence for the CMM, so it answers as a
            // backend without one and hands out no setup versions.
            Caller caller = ReadId(request);
            CompassServerHost.Log($"cmmServer.SetupInfo {caller}: no licence held");
            return Rpc(request,
                Enum("internalResult", Tns + "errEnum", "CEC-LiCENSE-MISSING"),
                Array("sr", Tns + "Vs", new XElement[0]));
        }

        private SoapResponse KeepAlive(SoapRequest request)
        {
            Caller caller = ReadId(request);
            if (caller.Error == null)
            {
                lock (keepAlives)
                    keepAlives[caller.Key] = DateTime.UtcNow;
            }
            CompassServerHost.Log($"cmmServer.keepalive {caller}: {caller.Error ?? AllOk}");
            return Rpc(request, ErrArray(new[] { ErrReturn(-1, caller.Error ?? AllOk) }));
        }

        private SoapResponse GetMoDList(SoapRequest request)
        {
            Caller caller = ReadId(request);
            if (caller.Error != null)
                throw new SoapException($"GetMoDList refused for {caller}: {caller.Error}");
            var commands = new List<XElement>();
            lock (modRequests)
            {
                if (modRequests.TryGetValue(caller.Key, out Queue<string> queue))
                {
                    double now = (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
                    while (queue.Count > 0)
                        commands.Add(Struct("Item", Tns + "MoDCommand", Double("timeStamp", now), String("command", queue.Dequeue())));
                }
            }
            if (commands.Count > 0)
                CompassServerHost.Log($"cmmServer.GetMoDList {caller}: {commands.Count} request(s)");
            return Rpc(request, Array("ca", Tns + "MoDCommand", commands));
        }

        /// <summary>
        /// The import calls: a whole-call error (inx -1) when the Id is refused; otherwise each item
        /// becomes a record, a refused item an entry with its index, and all accepted is one CEC-ALL-OK.
        /// </summary>
        private SoapResponse Import(SoapRequest request, string arrayPart, Func<SoapRequest, XElement, Record> read)
        {
            Caller caller = ReadId(request);
            if (caller.Error != null)
            {
                CompassServerHost.Log($"cmmServer.{request.Name} {caller}: {caller.Error}");
                return Rpc(request, ErrArray(new[] { ErrReturn(-1, caller.Error) }));
            }
            IList<XElement> items = request.Items(request.Part(arrayPart));
            var batch = new List<XElement>();
            var errors = new List<XElement>();
            for (int i = 0; i < items.Count; i++)
            {
                Record record = read(request, items[i]);
                if (record.Error != null)
                {
                    errors.Add(ErrReturn(i, record.Error));
                    continue;
                }
                record.Element.SetAttributeValue("requester", caller.RequesterId);
                record.Element.SetAttributeValue("setupVs", caller.SetupVs);
                batch.Add(record.Element);
            }
            received.Add(caller.Db, batch);
            CompassServerHost.Log($"cmmServer.{request.Name} {caller}: {batch.Count} kept, {errors.Count} refused");
            if (errors.Count == 0)
                errors.Add(ErrReturn(-1, AllOk));
            return Rpc(request, ErrArray(errors));
        }

        private static Record ClearStateRecord(SoapRequest request, XElement item, string phase)
        {
            return Measurement(request, item, "timeStamp", "measHeader", new XElement("clearstate", new XAttribute("phase", phase)));
        }

        private static Record ScalarRecord(SoapRequest request, XElement item)
        {
            Record record = Measurement(request, item, "timeStamp", "measHeader", new XElement("scalar"));
            record.Element.SetAttributeValue("val", request.Text(item, "val"));
            return record;
        }

        private static Record ArrayRecord(SoapRequest request, XElement item)
        {
            Record record = Measurement(request, item, "timeStamp", "measHeader", new XElement("array"));
            float[] values = request.Floats(request.Child(item, "values"));
            XElement values2 = request.Child(item, "values2");
            if (record.Error == null && values.Length == 0)
                record.Error = "CEC-DATA-INVALID";
            record.Element.SetAttributeValue("speed", request.Text(item, "speed"));
            record.Element.SetAttributeValue("values", Join(values));
            if (values2 != null)
                record.Element.SetAttributeValue("values2", Join(request.Floats(values2)));
            return record;
        }

        private static Record SegRecord(SoapRequest request, XElement item)
        {
            Record record = Measurement(request, item, "TimeStamp", "MeasHeader", new XElement("seg"));
            List<float[]> rows = request.Items(request.Child(item, "Values")).Select(request.Floats).ToList();
            if (record.Error == null && rows.Count == 0)
                record.Error = "CEC-DATA-INVALID";
            record.Element.SetAttributeValue("speed", request.Text(item, "Speed"));
            record.Element.SetAttributeValue("direction", request.Text(item, "Direction"));
            record.Element.Add(rows.Select(r => new XElement("row", Join(r))));
            return record;
        }

        private static Record AlarmRecord(SoapRequest request, XElement item)
        {
            Record record = Measurement(request, item, "timeStamp", "measHeader", new XElement("alarm"));
            string flag = request.Text(item, "alarmFlag");
            string kind = request.Text(item, "alarmKind");
            if (record.Error == null && (flag == null || flag == "CAS-NOTUSED"))
                record.Error = "CEC-WRONG-FLAG";
            if (record.Error == null && (kind == null || kind == "CAK-NotValidAlarmKind"))
                record.Error = "CEC-WRONG-ALKIND";
            record.Element.SetAttributeValue("flag", flag);
            record.Element.SetAttributeValue("alarmKind", kind);
            record.Element.SetAttributeValue("plantAlarm", request.Text(item, "plantAlarm"));
            record.Element.SetAttributeValue("systemAlarm", request.Text(item, "cmmSystemAlarm"));
            record.Element.SetAttributeValue("message", request.Text(item, "message"));
            return record;
        }

        /// <summary>The parts every item has: time stamp and measurement header (node key, kind).</summary>
        private static Record Measurement(SoapRequest request, XElement item, string timeStampName, string headerName, XElement element)
        {
            string ts = request.Text(item, timeStampName);
            XElement header = request.Child(item, headerName);
            string nodeKey = request.Text(header, "nodeKey");
            element.SetAttributeValue("ts", ts);
            element.SetAttributeValue("nodeKey", nodeKey);
            element.SetAttributeValue("kind", request.Text(header, "kind"));
            var record = new Record { Element = element };
            if (string.IsNullOrEmpty(nodeKey))
                record.Error = "CEC-INVALID-NODE";
            else if (!IsTimestamp(ts))
                record.Error = "CEC-WRONG-TSTAMP";
            return record;
        }

        /// <summary>Reads the Id part and says what is wrong with it, in the backend's error codes.</summary>
        private Caller ReadId(SoapRequest request)
        {
            XElement id = request.Part("id");
            var caller = new Caller
            {
                Db = request.Text(id, "database"),
                Requester = request.Text(id, "requester-id"),
                SetupVs = request.Int(id, "SetupVs", -1),
            };
            SetupStore.CmmSetup setup = null;
            if (!setups.HasDatabase(caller.Db))
                caller.Error = "CEC-ID-ILLEGAL-DB";
            else if (!int.TryParse(caller.Requester, out caller.RequesterId) || (setup = setups.FindCmm(caller.Db, caller.RequesterId)) == null)
                caller.Error = "CEC-ID-ILLEGAL-ID";
            else if (!IsTimestamp(request.Text(id, "timeStamp")))
                caller.Error = "CEC-ID-ILLEGAL-TSTAMP";
            else if (caller.SetupVs != setup.SetupVersion)
                caller.Error = "CEC-SETUP-WRONG";
            return caller;
        }

        private static bool IsTimestamp(string s)
        {
            return s != null && DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out _);
        }

        private static string Join(float[] values) => string.Join(" ", values.Select(v => v.ToString("R", CultureInfo.InvariantCulture)));

        private static XElement ErrReturn(int index, string error) =>
            Struct("Item", Tns + "ErrReturn", Int("inx", index), Enum("err", Tns + "errEnum", error));

        private static XElement ErrArray(IEnumerable<XElement> errors) => Array("earr", Tns + "ErrReturn", errors);

        private sealed class Record
        {
            public XElement Element;
            public string Error;
        }

        private sealed class Caller
        {
            public string Db;
            public string Requester;
            public int RequesterId;
            public int SetupVs;
            public string Error;

            public string Key => Db + "/" + RequesterId;

            public override string ToString() => $"{Db}/{Requester} (setup {SetupVs})";
        }
    }
}
