/*
 * Identifies a cache entry by an item type name plus one string argument. The two are joined as
 * "type*arg", and that string serves as the store key in DataCache. Equality and hashing both use
 * it, so two separately built keys with the same type and argument match. An internal constructor
 * parses the joined form back into its two parts.
 */
using System;
using log4net;

using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.CommonDataModel;

namespace NorsaVex.Compass.DataModel
{
    [Serializable]
    public class CacheKey
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(CacheKey));

        internal readonly string ItemTypeString;

        private string arg1;
        /// <summary>
        /// The separator between the type name and the argument in KeyAsString.
        /// </summary>
        private char[] dividers = new char[] { '*' };

        public CacheKey(Type itemType, string arg1)
        {
            // An argument containing '*' is only logged and is still stored, so its KeyAsString
            // later splits into more than two parts and cannot be parsed back.
            if (arg1.IndexOf(dividers[0]) >= 0)
            {
                log.Error("Invalid arg1");
            }

            this.ItemTypeString = itemType.ToString();
            this.arg1 = arg1;
        }

        public CacheKey(Type itemType)
        {
            this.ItemTypeString = itemType.ToString();
            this.arg1 = "";
        }

        internal CacheKey(string keyAsString)
        {
            string[] split = keyAsString.Split(dividers);
            // Anything other than exactly one '*' is logged and leaves ItemTypeString and arg1
            // unset (null).
            if (split.Length != 2)
            {
                log.Error("Invalid keyAsString");
                return;
            }

            ItemTypeString = split[0];
            this.arg1 = split[1];
        }

        internal string KeyAsString
        {
            get { return ItemTypeString + dividers[0].ToString() + arg1; }
        }

        public string NodeKey
        {
            get { return arg1;}
        }

        internal int Timeout
        {
            // Always 0, so DataCache.Insert always takes its no-expiry branch and always notifies
            // subscribers.
            get { return 0; }
        }

        internal string ExtractServerKey()
        {
            return arg1;
        }

        public string ExtractDatabase()
        {
            // The argument is parsed as a NodeKey, so this only gives a meaningful database for
            // keys whose argument is a node key string.
            NodeKey key = new NodeKey(arg1);
            return key.Database;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            CacheKey otherKey = obj as CacheKey;
            if (otherKey == null)
            {
                return false;
            }

            // Comparing the joined strings means keys of different types with the same argument
            // stay distinct, since the type name is part of the string.
            return this.KeyAsString.Equals(otherKey.KeyAsString);
        }

        public override int GetHashCode()
        {
            return this.KeyAsString.GetHashCode();
        }
    }
}
