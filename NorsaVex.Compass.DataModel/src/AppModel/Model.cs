/*
 * Builds the cache keys for the tree root and for the list of all databases on the current server,
 * both tied to GlobalSettings.ServerName. SelectedDatabases pairs a server with the database names
 * chosen on it. Its static check reads the all-databases list from the data collector cache. If
 * the list is absent, it forces a synchronous tree-root update and reads again. It then reports
 * whether the named database's tree node has one of two node lines.
 */
using System.Collections;
using System.Collections.Generic;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;

namespace NorsaVex.Compass.AppModel
{
    public class Model
    {
        public static CacheKey GetTreeRootCacheKey()
        {
            return DataModel.TreeElement.CreateCacheKey(GlobalSettings.ServerName);
        }

        /// <summary>
        /// The key is typed on ArrayList plus the server name; IsVC6000Database reads the list
        /// stored under it as TreeElement entries.
        /// </summary>
        public static CacheKey GetTreeAllServerDBCacheKey()
        {
            return new CacheKey(typeof(ArrayList), GlobalSettings.ServerName);
        }

        public Model()
        {
        }
    }

    public class SelectedDatabases
    {
        public readonly string Server;

        public readonly List<string> Databases;

        /// <summary>
        /// A new key object is built on each read, so callers must not rely on reference identity.
        /// </summary>
        static public CacheKey CacheKeyObj
        {
            get
            {
                return new CacheKey(typeof(SelectedDatabases));
            }
        }

        public SelectedDatabases(string server, List<string> databases)
        {
            Server = server;
            Databases = databases;
        }

        /// <summary>
        /// Checks if a database is MM
        /// </summary>
        /// <param name="db"></param>
        /// <returns>
        /// False when database could not be found or is not a MM database
        /// </returns>
        static public bool IsVC6000Database(string db)
        {
            // The list is filled as a side effect of loading the tree root, which is why a miss is
            // followed by a synchronous root update and a second read.
            ArrayList databases = DataCollector.DataCollector.DataCache.Get(Model.GetTreeAllServerDBCacheKey()) as ArrayList;
            if(databases == null)
            {
                NorsaVex.Compass.DataModel.TreeElementProvider.SyncUpdate(Model.GetTreeRootCacheKey());
                databases = DataCollector.DataCollector.DataCache.Get(Model.GetTreeAllServerDBCacheKey()) as ArrayList;
            }
            // If the second read still finds nothing, the method falls through and returns false.
            if (databases != null)
            {
                foreach (NorsaVex.Compass.DataModel.TreeElement te in databases)
                {
                    // Database names are compared with ordinal string equality, so a name that
                    // differs only in case does not match.
                    if (db == te.Id.Database)
                    {
                        // A matching name with another node line does not stop the scan; the loop
                        // continues, and true is returned only for the first entry that matches
                        // both the name and XPCMM or XPVIM.
                        if (te.NodeFromServer.nodeLine == WebServiceDef.LogViewService.NodeLine.XPCMM || te.NodeFromServer.nodeLine == WebServiceDef.LogViewService.NodeLine.XPVIM)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }
}
