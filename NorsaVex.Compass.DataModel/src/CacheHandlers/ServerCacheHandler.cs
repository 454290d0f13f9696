/*
 * Ties one server's database selection provider to the data cache. Connect registers a handler for
 * selection events. Disconnect unregisters it and then flushes the cache entries for the server's
 * node key.
 */
using System;
using NorsaVex.CompassCore.DataCollectorFacade.Interfaces;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.AppModel;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using NorsaVex.Compass.DataCollector;
using log4net;
using NorsaVex.Compass.CommonDataModel;

namespace NorsaVex.Compass.CacheHandlers
{
    public class ServerCacheHandler
    {
        private readonly string server;

        private SelectedDatabaseProvider provider;

        /// <summary>
        /// The constructor is private, so instances can only be created from inside this class.
        /// </summary>
        private ServerCacheHandler(string server)
        {
            this.server = server;

            provider = new SelectedDatabaseProvider(server);
        }

        public string Server
        {
            get { return server; }
        }

        public void Connect()
        {
            provider.Register(DatabaseSelection);
        }

        public void Disconnect()
        {
            provider.Unregister();
            DataCollector.DataCollector.DataCache.Flush(new NodeKey(Server), null);
        }

        /// <summary>
        /// Selection events are received here but trigger no action.
        /// </summary>
        void DatabaseSelection(object sender, EventArgs args)
        {
        }

    }
}
