// Stand-in for the backend server's setup database (the backend is not in this repository): what the
// setup service (ISetupServer) saves, kept as the literal XML the client sent, one file per database,
// kind and node under {dataDir}/setupserver/{Database}/{Kind}/{node key}.xml (xsi:type values are
// kept as {namespace}name). Node keys are kept without their server part ("Db/5/3"), as the server is
// named differently by each caller.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace CompassServer.Data
{
    public sealed class SavedSetups
    {
        /// <summary>The database the client names in the header of an original (org) copy.</summary>
        public const string OriginalStorage = "OriginalStorage";
        private static readonly XNamespace Xsi = "http://www.w3.org/2001/XMLSchema-instance";

        public SavedSetups(string dataDir)
        {
            Root = Path.Combine(dataDir, "setupserver");
            Directory.CreateDirectory(Root);
        }

        public string Root { get; }

        /// <summary>"Server/Db/5" gives "Db/5"; a one-part key stays as it is.</summary>
        public static string Relative(string nodeKey)
        {
            string key = (nodeKey ?? string.Empty).Trim().Trim('/');
            int slash = key.IndexOf('/');
            return slash < 0 ? key : key.Substring(slash + 1);
        }

        /// <summary>The database part of a node key ("Server/Db/5" gives "Db").</summary>
        public static string DatabaseOf(string nodeKey) => Relative(nodeKey).Split('/')[0];

        public void Save(string database, string kind, string nodeKey, XElement value)
        {
            // xsi:type values name their namespace by a prefix declared outside the element; keep
            // them as {namespace}name so they survive being stored and sent again.
            foreach (XElement e in value.DescendantsAndSelf())
            {
                XAttribute type = e.Attribute(Xsi + "type");
                if (type == null || type.Value.StartsWith("{"))
                    continue;
                int colon = type.Value.IndexOf(':');
                XNamespace ns = colon < 0 ? e.GetDefaultNamespace() : e.GetNamespaceOfPrefix(type.Value.Substring(0, colon));
                type.Value = "{" + ns?.NamespaceName + "}" + type.Value.Substring(colon + 1);
            }
            value = new XElement(value);
            foreach (XAttribute declaration in value.DescendantsAndSelf().Attributes().Where(a => a.IsNamespaceDeclaration).ToList())
                declaration.Remove();
            string path = PathOf(database, kind, nodeKey);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            lock (this)
                value.Save(path);
        }

        /// <summary>The saved element, or null.</summary>
        public XElement Load(string database, string kind, string nodeKey)
        {
            string path = PathOf(database, kind, nodeKey);
            lock (this)
                return File.Exists(path) ? XElement.Load(path) : null;
        }

        public bool Delete(string database, string kind, string nodeKey)
        {
            string path = PathOf(database, kind, nodeKey);
            lock (this)
            {
                if (!File.Exists(path))
                    return false;
                File.Delete(path);
                return true;
            }
        }

        /// <summary>Everything saved of one kind in a database, by relative node key.</summary>
        public IList<KeyValuePair<string, XElement>> All(string database, string kind)
        {
            string folder = Path.Combine(Root, Name(database), Name(kind));
            lock (this)
            {
                if (!Directory.Exists(folder))
                    return new KeyValuePair<string, XElement>[0];
                return Directory.GetFiles(folder, "*.xml").OrderBy(f => f, StringComparer.Ordinal)
                    .Select(f => new KeyValuePair<string, XElement>(Uri.UnescapeDataString(Path.GetFileNameWithoutExtension(f)), XElement.Load(f)))
                    .ToList();
            }
        }

        /// <summary>Deletes what is saved for the node and below it; returns how many entries went.</summary>
        public int Cleanup(string database, string nodeKey)
        {
            string key = Relative(nodeKey);
            string folder = Path.Combine(Root, Name(database));
            int count = 0;
            lock (this)
            {
                if (!Directory.Exists(folder))
                    return 0;
                foreach (string file in Directory.GetFiles(folder, "*.xml", SearchOption.AllDirectories))
                {
                    string saved = Uri.UnescapeDataString(Path.GetFileNameWithoutExtension(file));
                    if (saved == key || saved.StartsWith(key + "/", StringComparison.Ordinal))
                    {
                        File.Delete(file);
                        count++;
                    }
                }
            }
            return count;
        }

        /// <summary>The databases something is saved for (not the original copies).</summary>
        public IEnumerable<string> Databases()
        {
            lock (this)
                return Directory.GetDirectories(Root).Select(d => Uri.UnescapeDataString(Path.GetFileName(d)))
                    .Where(d => d != OriginalStorage).ToList();
        }

        public bool RemoveDatabase(string database)
        {
            string folder = Path.Combine(Root, Name(database));
            lock (this)
            {
                if (!Directory.Exists(folder))
                    return false;
                Directory.Delete(folder, true);
                return true;
            }
        }

        private string PathOf(string database, string kind, string nodeKey)
        {
            return Path.Combine(Root, Name(database), Name(kind), Name(Relative(nodeKey)) + ".xml");
        }

        private static string Name(string part)
        {
            if (string.IsNullOrEmpty(part))
                throw new ArgumentException("A database, kind and node key are needed.");
            return Uri.EscapeDataString(part).Replace("*", "%2A");
        }
    }
}
