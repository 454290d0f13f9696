/*
 * Builds the string identity used for setup cache entries: an item type name and an argument
 * joined by '*'. Equality and hashing both use that string, so two keys match exactly when their
 * type and argument text match. A key can come from a type and a node key, from a type alone, or
 * be parsed back from such a string.
 */
using System;
using System.Runtime.Caching;

using NorsaVex.Compass.CommonDataModel;
using log4net;

namespace NorsaVex.Compass.Setup.DataModel
{
    public class CacheKey
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(CacheKey));

        private const String GenericServer = "Server";
        
        public static char Divider = '*';
        internal readonly String ItemTypeString;
        
        private char[] dividers = new[] { '*' };

        private NodeKey key;

        private String arg1;

        public CacheKey(Type itemType, NodeKey key)
        {
            ItemTypeString = itemType.ToString();
            this.key = key;
            arg1=key.ToString();
            // The stored argument keeps only the part from the first '/' onward, behind a generic
            // server word, while Key still holds the full node key.
            replaceServerName();
        }

        /// <summary>
        /// This constructor will only work with a server node
        /// </summary>
        /// <param name="itemType"></param>
        public CacheKey(Type itemType)
        {
            ItemTypeString = itemType.ToString();
            // With an empty argument, KeyAsString is the type name followed by '*'.
            arg1 = "";
        }


        internal CacheKey(String keyAsString)
        {
            String[] splitted = keyAsString.Split(dividers);
            // A string without exactly one '*' is rejected and leaves ItemTypeString and arg1
            // null.
            if (splitted.Length != 2)
            {
                log.Error("Invalid keyAsString");
                return;
            }
            ItemTypeString = splitted[0];
            arg1 = splitted[1];
        }

        internal String KeyAsString
        {
            get
            {
                 // Built from Key, which keeps the server name that SetupCache.Flush looks for; keys
                 // from the string or type-only constructors have no Key and use arg1.
                 return ItemTypeString + dividers[0] + (Key != null ? Key.ToString() : arg1);
            }
        }

        public NodeKey Key { get { return key; } }

        internal int Timeout
        {
            get
            {
                // Always zero.
                return 0;
            }
        }

        internal String ExtractServerKey()
        {
            return arg1;
        }

        public String ExtractDatabase()
        {
            // For keys built from a node key, this parses the server-neutral argument rather than
            // the original node key.
            return (new NodeKey(arg1)).Database;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            CacheKey k = obj as CacheKey;            
            if (k == null) return false;
            return KeyAsString == k.KeyAsString;
        }

        public override int GetHashCode()
        {
            return KeyAsString.GetHashCode();
        }

        private void replaceServerName()
        {
                if(arg1 != null)
                {
                    // For example, "host/db" becomes "Server/db", and text with no '/' becomes
                    // just "Server".
                    if (arg1.IndexOf('/') != -1)
                        arg1 = GenericServer + arg1.Substring(arg1.IndexOf('/'));
                    else
                        arg1 = GenericServer;
                }
        }
    }
}
