// Stand-in for the backend server's setup storage (the backend is not in this repository): the CMM
// setup files under {dataDir}/Xplorer/config/cmm/{DbName}/{CmmName}.cmm. A file dropped there (or sent
// with HTTP PUT) is the setup the CMM loads next; its /CMM/SetupVersion is the version the CMM compares.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace CompassServer.Data
{
    public sealed class SetupStore
    {
        private readonly Dictionary<string, CmmSetup> cache = new Dictionary<string, CmmSetup>();

        public SetupStore(string dataDir)
        {
            Root = Path.Combine(dataDir, "Xplorer", "config", "cmm");
            Directory.CreateDirectory(Root);
        }

        /// <summary>Folder holding one sub-folder per database.</summary>
        public string Root { get; }

        public bool HasDatabase(string db) => IsPlainName(db) && Directory.Exists(Path.Combine(Root, db));

        /// <summary>
        /// The index page the web server gives for the setup folder ("" lists the databases) or a
        /// database folder ("{db}" or "{db}/" lists its .cmm files), one link a line; null otherwise.
        /// </summary>
        public string Listing(string folder)
        {
            string db = folder.TrimEnd('/');
            IEnumerable<string> links;
            if (db.Length == 0)
                links = Directory.GetDirectories(Root).Select(d => Uri.EscapeDataString(Path.GetFileName(d)) + "/");
            else if (HasDatabase(db))
                links = Directory.GetFiles(Path.Combine(Root, db), "*.cmm").Select(f => Uri.EscapeDataString(Path.GetFileName(f)));
            else
                return null;
            return "<html><body>\n<A HREF=\"../\">Parent Directory</A>\n"
                   + string.Concat(links.OrderBy(l => l, StringComparer.Ordinal).Select(l => $"<A HREF=\"{l}\">{Uri.UnescapeDataString(l)}</A>\n"))
                   + "</body></html>";
        }

        /// <summary>The setup file's content, or null when there is none.</summary>
        public byte[] Read(string db, string cmm)
        {
            string path = PathOf(db, cmm);
            try
            {
                return path == null ? null : File.ReadAllBytes(path);
            }
            catch (FileNotFoundException) { return null; }
            catch (DirectoryNotFoundException) { return null; }
        }

        /// <summary>Stores a new setup (a &lt;CMM&gt; document with a SetupVersion) and returns its version.</summary>
        public int Publish(string db, string cmm, byte[] content)
        {
            string path = PathOf(db, cmm) ?? throw new ArgumentException($"Invalid database or CMM name '{db}/{cmm}'.");
            int version;
            using (var stream = new MemoryStream(content))
                version = Describe(XDocument.Load(stream), path).SetupVersion;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            string temp = path + ".new";
            File.WriteAllBytes(temp, content);
            if (File.Exists(path))
                File.Replace(temp, path, null);
            else
                File.Move(temp, path);
            return version;
        }

        /// <summary>Deletes a database's setup files; false when there is no such database.</summary>
        public bool RemoveDatabase(string db)
        {
            if (!HasDatabase(db))
                return false;
            Directory.Delete(Path.Combine(Root, db), true);
            lock (cache)
                cache.Clear();
            return true;
        }

        /// <summary>The setup of the CMM whose Compass output sends this RequesterID, or null.</summary>
        public CmmSetup FindCmm(string db, int requesterId)
        {
            if (!HasDatabase(db))
                return null;
            return Directory.GetFiles(Path.Combine(Root, db), "*.cmm")
                .Select(Load)
                .FirstOrDefault(s => s != null && s.RequesterId == requesterId);
        }

        private CmmSetup Load(string path)
        {
            DateTime stamp = File.GetLastWriteTimeUtc(path);
            lock (cache)
            {
                if (cache.TryGetValue(path, out CmmSetup known) && known.Stamp == stamp)
                    return known;
            }
            CmmSetup setup;
            try
            {
                setup = Describe(XDocument.Load(path), path);
                setup.Stamp = stamp;
            }
            catch (Exception ex) when (ex is XmlException || ex is FormatException || ex is IOException)
            {
                Console.Error.WriteLine($"Setup {path} unreadable: {ex.Message}");
                return null;
            }
            lock (cache)
                cache[path] = setup;
            return setup;
        }

        private static CmmSetup Describe(XDocument doc, string path)
        {
            XElement root = doc.Root;
            if (root == null || root.Name.LocalName != "CMM")
                throw new FormatException("A setup's root element is <CMM>.");
            XElement version = root.Element("SetupVersion") ?? throw new FormatException("The setup has no SetupVersion.");
            string requester = root.Descendants("CompassOutput").Elements("RequesterID").Select(e => e.Value).FirstOrDefault();
            return new CmmSetup
            {
                Name = Path.GetFileNameWithoutExtension(path),
                Path = path,
                SetupVersion = XmlConvert.ToInt32(version.Value.Trim()),
                RequesterId = int.TryParse(requester, out int id) ? id : -1,
            };
        }

        private string PathOf(string db, string cmm)
        {
            return IsPlainName(db) && IsPlainName(cmm) ? Path.Combine(Root, db, cmm + ".cmm") : null;
        }

        private static bool IsPlainName(string name)
        {
            return !string.IsNullOrEmpty(name) && name != "." && name != ".." &&
                   name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && name.IndexOfAny(new[] { '/', '\\' }) < 0;
        }

        public sealed class CmmSetup
        {
            public string Name;
            public string Path;
            public int SetupVersion;
            public int RequesterId;
            internal DateTime Stamp;
        }
    }
}
