// Stand-in for the backend server's log database (the backend is not in this repository): the alarms
// of a database as the CMM imported them (a CAS-SET or CAS-SPIKE record opens one, numbered in
// arrival order; CAS-CLEAR of the same node and code ends it), who acknowledged which alarm and when,
// the notes users wrote, and the setup log. Acknowledgements, notes and setup log are kept in
// {dataDir}/logbook/{Db}.xml.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace CompassServer.Data
{
    public sealed class Alarm
    {
        public int No;
        public string Node;
        /// <summary>"alert", "danger" or "system".</summary>
        public string Level;
        /// <summary>The CMM's code: a CPA-... plant alarm or a system alarm name.</summary>
        public string Code;
        public string Kind;
        public double Time;
        public bool Active;
        public double AcknowledgeTime;
        public string Message;
    }

    public sealed class Entry
    {
        public string Node;
        public double Time;
        public string User;
        public string Text;
    }

    public sealed class LogBook
    {
        private readonly ReceivedStore received;
        private readonly string folder;

        public LogBook(string dataDir, ReceivedStore received)
        {
            this.received = received;
            folder = Path.Combine(dataDir, "logbook");
            Directory.CreateDirectory(folder);
        }

        public static double UnixTime(DateTime utc) => (utc - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;

        /// <summary>A record's time stamp ("2020-01-02T03:04:05.67", UTC) in seconds since 1970.</summary>
        public static double UnixTime(string ts)
        {
            return DateTime.TryParse(ts, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime t)
                ? UnixTime(DateTime.SpecifyKind(t, DateTimeKind.Utc)) : 0;
        }

        public IList<Alarm> Alarms(string db)
        {
            XElement book = Load(db);
            var acks = book.Elements("ack").ToDictionary(a => (int)a.Attribute("no"), a => (double)a.Attribute("time"));
            var alarms = new List<Alarm>();
            foreach (XElement r in received.Records(db, "alarm"))
            {
                string flag = (string)r.Attribute("flag");
                string plant = (string)r.Attribute("plantAlarm");
                bool system = (string)r.Attribute("alarmKind") == "CAK-CMMSystemAlarmKind";
                string code = system ? (string)r.Attribute("systemAlarm") : plant;
                string node = (string)r.Attribute("nodeKey");
                string nodeKey = node == "PLANT" ? db : db + "/" + node;
                if (flag == "CAS-CLEAR")
                {
                    foreach (Alarm open in alarms.Where(a => a.Active && a.Node == nodeKey && a.Code == code))
                        open.Active = false;
                    continue;
                }
                var alarm = new Alarm
                {
                    No = alarms.Count + 1,
                    Node = nodeKey,
                    Level = system ? "system" : (plant ?? "").StartsWith("CPA-Danger") || plant == "CPA-RelayDanger" ? "danger" : "alert",
                    Code = code,
                    Kind = (string)r.Attribute("kind"),
                    Time = UnixTime((string)r.Attribute("ts")),
                    Active = flag == "CAS-SET",
                    Message = (string)r.Attribute("message"),
                };
                alarm.AcknowledgeTime = acks.TryGetValue(alarm.No, out double t) ? t : 0;
                alarms.Add(alarm);
            }
            return alarms;
        }

        /// <summary>Acknowledges the alarms (by number) that are not yet; returns how many were.</summary>
        public int Acknowledge(string db, IEnumerable<int> alarmNos, double time)
        {
            lock (this)
            {
                XElement book = Load(db);
                var known = new HashSet<int>(Alarms(db).Select(a => a.No));
                int count = 0;
                foreach (int no in alarmNos.Distinct())
                {
                    if (!known.Contains(no) || book.Elements("ack").Any(a => (int)a.Attribute("no") == no))
                        continue;
                    book.Add(new XElement("ack", new XAttribute("no", no), new XAttribute("time", time)));
                    count++;
                }
                Save(db, book);
                return count;
            }
        }

        public IList<Entry> Notes(string db) => Entries(db, "note");

        public IList<Entry> SetupLog(string db) => Entries(db, "setup");

        /// <summary>Adds, edits (same node and time) or deletes a note; false when there is none to edit or delete.</summary>
        public bool ChangeNote(string db, string action, Entry note)
        {
            lock (this)
            {
                XElement book = Load(db);
                XElement existing = book.Elements("note").FirstOrDefault(n => (string)n.Attribute("node") == note.Node && Math.Abs((double)n.Attribute("time") - note.Time) < 0.001);
                switch (action)
                {
                    case "NewAction":
                        book.Add(ToXml("note", note));
                        break;
                    case "EditAction":
                        if (existing == null)
                            return false;
                        existing.ReplaceWith(ToXml("note", note));
                        break;
                    case "DeleteAction":
                        if (existing == null)
                            return false;
                        existing.Remove();
                        break;
                    default:
                        return false;
                }
                Save(db, book);
                return true;
            }
        }

        public void AddSetupLog(string db, Entry entry)
        {
            lock (this)
            {
                XElement book = Load(db);
                book.Add(ToXml("setup", entry));
                Save(db, book);
            }
        }

        private IList<Entry> Entries(string db, string name)
        {
            return Load(db).Elements(name).Select(n => new Entry
            {
                Node = (string)n.Attribute("node"),
                Time = (double)n.Attribute("time"),
                User = (string)n.Attribute("user"),
                Text = n.Value,
            }).ToList();
        }

        private static XElement ToXml(string name, Entry e) =>
            new XElement(name, new XAttribute("node", e.Node ?? ""), new XAttribute("time", e.Time), new XAttribute("user", e.User ?? ""), e.Text ?? "");

        private XElement Load(string db)
        {
            string path = PathOf(db);
            lock (this)
                return File.Exists(path) ? XElement.Load(path) : new XElement("logbook");
        }

        private void Save(string db, XElement book) => book.Save(PathOf(db));

        private string PathOf(string db) => Path.Combine(folder, Uri.EscapeDataString(db ?? "") + ".xml");
    }
}
