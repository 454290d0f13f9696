/*
 * Keeps the ancestor chain of one tree node in the shared DataCache under a key built from the
 * Ancestor type and the node key string. Both constructors derive the same key. ForceUpdate asks
 * the node's server for the ancestors, or notifies listeners at once when the entry is already
 * cached; UpdateSync always sends the synchronous command. Adding a Changed handler also
 * subscribes Updated to that cache key, so a later insert raises Notify once an Ancestor is
 * present. Removing the handler or calling Dispose unsubscribes it again.
 */
using System;
using NorsaVex.Compass.CacheHandlers;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.LogView;
using NorsaVex.Compass.WebServiceDef;
using NorsaVex.CompassCore.DataCollectorFacade.Commands;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using NorsaVex.Compass.DataCollector;
using DataCache = NorsaVex.Compass.DataCollector.DataCollector.DataCache;

namespace NorsaVex.Compass
{
    public class AncestorContainerProvider : DataCollector.DataCollector.ProviderBase, IDisposable
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(AncestorContainerProvider));

        /// <summary>
        /// Ctor from measment or machine node
        /// </summary>
        /// <param name="treeElement"></param>
        public AncestorContainerProvider(ITreeElement treeElement)
        {
            // The cast needs the concrete TreeElement class; any other ITreeElement implementation
            // throws InvalidCastException here.
            nodeKey = ((TreeElement)treeElement).key.ToString();
            cacheKey = new CacheKey(typeof(Ancestor), nodeKey);
        }

        /// <summary>
        /// Ctor from SiteData nodekey
        /// </summary>
        /// <param name="key"></param>
        public AncestorContainerProvider(NodeKey key)
        {
            nodeKey = key.ToString();
            cacheKey = new CacheKey(typeof(Ancestor), nodeKey);
        }

        /// <summary>
        /// Request ancestors from server
        /// </summary>
        public void ForceUpdate()
        {
            // The command's NodeKey is rebuilt from the cache key's node string, and the target
            // server is parsed from the same string on the next line.
            ServerCommand command = new AncestorsCommand(new System.Collections.Generic.List<object> {new NodeKey(cacheKey.NodeKey)});
            string server = new NodeKey(nodeKey).Server;
            // On a cache hit, no request is sent and listeners are notified with the cached data.
            // On a miss, the reply is expected to fill the cache and reach Updated through the
            // DataCache subscription.
            if (!DataCollector.DataCollector.DataCache.Contains(cacheKey))
                DataModelSubsystem.ConnectionService.SendCommand(server, command);
            else
                Notify(); // EVENT
        }

        /// <summary>
        /// Request ancestors from server
        /// </summary>
        public void UpdateSync()
        {
            // Unlike ForceUpdate, this sends the synchronous command whatever the cache holds.
            ServerCommand command = new SyncAncestorsCommand(new System.Collections.Generic.List<object> { new NodeKey(cacheKey.NodeKey) });
            string server = new NodeKey(nodeKey).Server;
            DataModelSubsystem.ConnectionService.SendCommand(server, command);
        }


        /// <summary>
        /// Get the ancestor container that represents the ancestors of the given node.
        /// </summary>
        public AncestorContainer Ancestors
        {
            get
            {
                // When nothing is cached yet, the as-cast yields null and that null is passed on
                // to AddAncestors. A fresh container is built on every read.
                Ancestor ancestor = DataCache.Get(cacheKey) as Ancestor;
                AncestorContainer container = new AncestorContainer(new NodeKey(nodeKey));
                container.AddAncestors(ancestor);
                return container;
            }
        }

        /// <summary>
        /// IsLoaded
        /// </summary>
        public override bool IsLoaded
        {
            get { return DataCache.Get(cacheKey) is Ancestor; }
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // The disposing flag is not consulted, so the cache subscription is dropped on either
            // path.
            DataCache.Unsubscribe(cacheKey, Updated);
        }

        /// <summary>
        /// Changed - Event for subscribing changes.Raised everytime calling ForceUpdate.
        /// </summary>
        protected override event EventHandler Changed
        {
            add
            {
                base.changed += value;
                // Each added handler subscribes Updated once more, and each removal below takes
                // one subscription away.
                DataCache.Subscribe(cacheKey, Updated);
            }
            remove
            {
                base.changed -= value;
                DataCache.Unsubscribe(cacheKey, Updated);
            }
        }

        /// <summary>
        /// Called if DataCache calls Updated.
        /// </summary>
        protected override void Updated(CacheKey cKey)
        {
            // An update that leaves no Ancestor under the key, such as a removal, raises no
            // notification.
            if (IsLoaded)
                Notify();
        }
    }
}
