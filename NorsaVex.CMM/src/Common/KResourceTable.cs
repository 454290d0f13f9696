/*
 * Loads the invariant-culture entries of the NorsaVex.CMM.Resources resource set from this
 * assembly into a static table, which both lookup methods read; LoadResources must run before any
 * lookup.
 */
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;
using System.Globalization;
using System.Collections;
using System.Resources;

namespace NorsaVex.CMM.Common
{
    public class KResourceTable
    {
        static Hashtable Resources;

        public static void LoadResources()
        {
            Resources = new Hashtable();
            // Each call builds a new table, and if a key repeats the first value seen is kept.
            IDictionaryEnumerator enumerator = new ResourceManager(
                "NorsaVex.CMM.Resources",
                typeof(KResourceTable).Assembly
            ).GetResourceSet(
                CultureInfo.InvariantCulture,
                true, // createIfNotExists
                true  // tryParents
            ).GetEnumerator();
            while (enumerator.MoveNext())
            {
                if (!Resources.ContainsKey(enumerator.Key))
                    Resources.Add(enumerator.Key, enumerator.Value);
            }
        }

        public static string GetResString(string key)
        {
            // Throws KResourceTableException when nothing is loaded, and also when the key is
            // missing or its value is not a string.
            if (Resources == null) throw new KResourceTableException("Resources have not been loaded yet.");
            string res = Resources[key] as string;
            if (res == null) throw new KResourceTableException(string.Format("Missing resource [key={0}] in \"GetResString(...)\".", key));
            return res;
        }

        public static string GetResFormatString(string key, params object[] args)
        {
            if (Resources == null) throw new KResourceTableException("Resources have not been loaded yet.");
            string res = Resources[key] as string;
            if (res == null) throw new KResourceTableException(string.Format("Missing resource [key={0}] in \"GetResFormatString(...)\".", key));
            // The stored string is the format pattern, so args fill its {0}, {1} placeholders; a
            // mismatch makes string.Format throw FormatException.
            return string.Format(res, args);
        }

    }
}
