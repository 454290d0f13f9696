using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataCollector;
using NorsaVex.Compass.DataModel;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using System.Linq;

namespace NorsaVex.Compass.AppModel
{
    /// <summary>
    /// Contains access to the currently selected databases of a server.
    /// </summary>
    public class SelectedDatabaseProvider : DataCollector.DataCollector.ProviderBase
    {
        /// <summary>
        /// Creates an instance to access the currently selected databases
        /// of the server indicated by the <see cref="nodeKey"/>.
        /// </summary>
        /// <param name="server"> Name of the server.</param>
        public SelectedDatabaseProvider(string server)
        {
            nodeKey = server;
            cacheKey = CacheKeyObject;
        }

        /// <summary>
        /// Creates object of this class from a cache key.
        /// </summary>
        /// <param name="cachekey">The cache key of the selected databases.</param>
        public SelectedDatabaseProvider(CacheKey cachekey)
        {
            nodeKey = cachekey.NodeKey;
            cacheKey = cachekey;
        }

        /// <summary>
        /// Gets the list of databases of the server.
        /// </summary>
        public SelectedDatabases List
        {
            get
            {
                return ((SelectedDatabases)DataCollector.DataCollector.DataCache.Get(cacheKey));
            }
        }

        /// <summary>
        /// Brings the cached database selection in line with the new list, flushing databases that
        /// were dropped and loading the tree elements of added ones.
        /// </summary>
        internal void Update(SelectedDatabases newList)
        {
            var updatedList = new SelectedDatabases(nodeKey, newList.Databases);
            // The old list is read from the cache, so this comparison has to run before the new
            // list is inserted at the end.
            if (IsLoaded)
            {
                foreach (var database in List.Databases)
                {
                    if (!newList.Databases.Contains(database))
                    {
                        // A database tree key has the form server/database/1; for server "S" and
                        // database "D" that is "S/D/1".
                        DataCollector.DataCollector.DataCache.Flush(new NodeKey(nodeKey+"/" + database+"/1"), (System.Type)null);
                    }
                }

                // When no database is left selected, the server node itself is reloaded.
                if (!newList.Databases.Any())
                {
                    TreeElementProvider.Update(new CacheKey(typeof(NorsaVex.Compass.DataModel.ITreeElement), newList.Server));
                }

                foreach (var database in newList.Databases)
                {
                    if (!List.Databases.Contains(database))
                    {
                        var key = nodeKey + "/" + database + "/1";
                        TreeElementProvider.Update(new CacheKey(typeof (NorsaVex.Compass.DataModel.ITreeElement), key));
                    }
                }
            }
            else
            {
                // With nothing cached before, every listed database counts as new.
                foreach (var database in newList.Databases)
                {
                    var key = nodeKey + "/" + database + "/1";
                    TreeElementProvider.Update(new CacheKey(typeof(NorsaVex.Compass.DataModel.ITreeElement), key));
                }
            }

            DataCollector.DataCollector.DataCache.Insert(new CacheKey(typeof(SelectedDatabases), nodeKey), updatedList);
        }

        /// <summary>
        /// Returns true if the data has already been loaded.
        /// </summary>
        public override bool IsLoaded
        {
            get { return (List != null); }
        }

        private CacheKey CacheKeyObject
        {
            get { return new CacheKey(typeof(SelectedDatabases), nodeKey); }
        }
    }
}
