using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace NorsaVex.Common.Util
{
    /// <summary>
    /// Looks up localized strings in the resource tables that the programs register at their start.
    /// </summary>
    public static class KResManager
    {
        private static readonly List<ResourceManager> managers = new List<ResourceManager>();

        /// <summary>Registers the resource table baseName embedded in assembly.</summary>
        public static void AddResourceAssembly(Assembly assembly, string baseName)
        {
            lock (managers)
            {
                managers.Add(new ResourceManager(baseName, assembly));
            }
        }

        /// <summary>The string for key in the current UI culture; the key itself where no table holds it.</summary>
        public static string GetResString(string key)
        {
            lock (managers)
            {
                foreach (ResourceManager manager in managers)
                {
                    try
                    {
                        string text = manager.GetString(key, CultureInfo.CurrentUICulture);
                        if (text != null)
                        {
                            return text;
                        }
                    }
                    catch (MissingManifestResourceException)
                    {
                    }
                }
            }
            return key;
        }

        /// <summary>The string for key, formatted with args.</summary>
        public static string GetResFormatString(string key, params object[] args)
        {
            return string.Format(GetResString(key), args);
        }
    }
}
