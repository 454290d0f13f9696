// Stand-in for the backend server's measurement database (the backend is not in this repository):
// keeps what arrives (scalar, array, seg, alarm and clearstate records), in memory and appended as one
// XML element per line to {dataDir}/received/{DbName}.lines, which is read back at start.
// Every record has db, requester, setupVs, recv (arrival, UTC), ts, nodeKey and kind (wire names, e.g.
// CMK-DC); then scalar: val; array: speed, values, values2 (space-separated floats); seg: speed,
// direction and <row> children; alarm: flag, alarmKind, plantAlarm, systemAlarm, message;
// clearstate: phase (startup or closedown).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace CompassServer.Data
{
    public sealed class ReceivedStore
    {
        private readonly List<XElement> records = new List<XElement>();

        public ReceivedStore(string dataDir)
        {
            Folder = Path.Combine(dataDir, "received");
            Directory.CreateDirectory(Folder);
            foreach (string file in Directory.GetFiles(Folder, "*.lines"))
            {
                foreach (string line in File.ReadLines(file).Where(l => l.Length > 0))
                    records.Add(XElement.Parse(line));
            }
        }

        public string Folder { get; }

        /// <summary>Keeps one call's records, all of one database; each gets the time it arrived.</summary>
        public void Add(string db, IList<XElement> batch)
        {
            string received = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fff");
            var text = new StringBuilder();
            foreach (XElement record in batch)
            {
                record.SetAttributeValue("db", db);
                record.SetAttributeValue("recv", received);
                text.Append(record.ToString(SaveOptions.DisableFormatting)).Append('\n');
            }
            lock (records)
            {
                File.AppendAllText(Path.Combine(Folder, db + ".lines"), text.ToString(), new UTF8Encoding(false));
                records.AddRange(batch);
            }
        }

        /// <summary>The records of one database, oldest first; kind is the element name (scalar, array, ...) or null for all.</summary>
        public IList<XElement> Records(string db, string kind = null)
        {
            lock (records)
                return records.Where(r => (string)r.Attribute("db") == db && (kind == null || r.Name.LocalName == kind)).ToList();
        }
    }
}
