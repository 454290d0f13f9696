// Stand-in for the backend server's user database (the backend is not in this repository): texts kept
// under a scope and a name, in {dataDir}/users/{scope}/{name}.txt: each user's preferences (scope
// "pref/{user}"), CMM configurations (scope "cmm/{database}"), the user list and the setup log.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace CompassServer.Data
{
    public sealed class UserStore
    {
        private readonly string root;

        public UserStore(string dataDir)
        {
            root = Path.Combine(dataDir, "users");
            Directory.CreateDirectory(root);
        }

        public string Get(string scope, string name)
        {
            string path = PathOf(scope, name);
            lock (this)
                return File.Exists(path) ? File.ReadAllText(path, Encoding.UTF8) : null;
        }

        public void Set(string scope, string name, string text)
        {
            string path = PathOf(scope, name);
            lock (this)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, text ?? string.Empty, new UTF8Encoding(false));
            }
        }

        public bool Delete(string scope, string name)
        {
            string path = PathOf(scope, name);
            lock (this)
            {
                if (!File.Exists(path))
                    return false;
                File.Delete(path);
                return true;
            }
        }

        /// <summary>The names kept under a scope.</summary>
        public IList<string> Names(string scope)
        {
            string folder = Path.Combine(root, Escape(scope));
            lock (this)
                return Directory.Exists(folder)
                    ? Directory.GetFiles(folder, "*.txt").Select(f => Uri.UnescapeDataString(Path.GetFileNameWithoutExtension(f))).ToList()
                    : new List<string>();
        }

        public bool DeleteScope(string scope)
        {
            string folder = Path.Combine(root, Escape(scope));
            lock (this)
            {
                if (!Directory.Exists(folder))
                    return false;
                Directory.Delete(folder, true);
                return true;
            }
        }

        private string PathOf(string scope, string name) => Path.Combine(root, Escape(scope), Escape(name) + ".txt");

        private static string Escape(string part) => Uri.EscapeDataString(part ?? string.Empty).Replace("*", "%2A").Replace(".", "%2E");
    }
}
