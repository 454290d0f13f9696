/*
 * Keeps the list of connected servers as one ConnectionData entry in the shared data cache under a
 * fixed node key. Add and Remove edit that entry by server name and write it back with Insert.
 * IsLoaded is true whenever that entry is present.
 */
using NorsaVex.Compass.DataCollector;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using NorsaVex.CompassCore.DataCollectorFacade.Interfaces;

namespace NorsaVex.Compass.AppModel
{
    /// <summary>
    /// Contains access to the list of connected servers.
    /// </summary>
    public class SelectedServerProvider : DataCollector.DataCollector.ProviderBase
    {
        /// <summary>
        /// Creates an instance to access the list of connected servers.
        /// </summary>
        public SelectedServerProvider()
        {
            // The fixed key "Compass" matches the key Add and Remove build for their inserts, so
            // reads through cacheKey and writes reach the same entry.
            nodeKey = "Compass";
            cacheKey = CacheKeyObject;
        }

        /// <summary>
        /// Gets the cached connection data of the servers.
        /// </summary>
        public ConnectionData Cached
        {
            get
            {
                return ((ConnectionData)DataCollector.DataCollector.DataCache.Get(cacheKey));
            }
        }


        internal void Add(IServerConnection connection)
        {
            ConnectionData tagmeta;
            if (IsLoaded)
            {
                tagmeta = Cached;

                // Servers are matched by name only, so a connection whose server is already listed
                // changes nothing, even if its Type differs, and no name is added twice.
                var found = tagmeta.ConnectionList.Find(c => c.Name == connection.Server);
                if (found == null)
                {
                    tagmeta.ConnectionList.Add(new ConnectionServer() { Name = connection.Server, Type = connection.Type });
                    DataCollector.DataCollector.DataCache.Insert(new CacheKey(typeof(ConnectionData), "Compass"), tagmeta);
                }
            }
            else
            {
                // With no entry cached yet, a new ConnectionData holding only this server becomes
                // the first entry.
                tagmeta = new ConnectionData();
                tagmeta.ConnectionList.Add(new ConnectionServer() { Name = connection.Server, Type = connection.Type });
                DataCollector.DataCollector.DataCache.Insert(new CacheKey(typeof(ConnectionData), "Compass"), tagmeta);
            }
        }

        internal void Remove(IServerConnection connection)
        {
            // Remove does nothing when no entry is cached or no listed server has the connection's
            // name.
            if (IsLoaded)
            {
                var cached = this.Cached;
                ConnectionServer server = null;

                foreach (var entry in Cached.ConnectionList)
                {
                    if (entry.Name == connection.Server)
                    {
                        server = entry;
                    }
                }
                if (server != null)
                {
                    cached.ConnectionList.Remove(server);
                    DataCollector.DataCollector.DataCache.Insert(new CacheKey(typeof(ConnectionData), "Compass"), cached);
                }
            }
        }

        /// <summary>
        /// Returns true if the data has already been loaded.
        /// </summary>
        public override bool IsLoaded
        {
            get { return (Cached != null); }
        }

        private CacheKey CacheKeyObject
        {
            get { return new CacheKey(typeof(ConnectionData), nodeKey); }
        }
    }
}
