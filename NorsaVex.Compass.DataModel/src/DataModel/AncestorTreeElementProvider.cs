/*
 * Loads the tree elements of every ancestor of one node and tells a single registered handler when
 * they are all in the data cache. It relies on an AncestorContainerProvider for the ancestor list,
 * so each path first makes sure that dependency is loaded. UpdateSync sends a SyncPlantNode and a
 * PushTrafficLight command to the node's server. ForceUpdate leads to UpdateTreeElements, which
 * finds the ancestors whose elements are missing or childless, subscribes to the cache for each
 * and sends one PrefetchPlantNode. Updated then removes each key as it arrives and calls Notify
 * once none are left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorsaVex.Compass.CacheHandlers;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataCollector.DataCollector;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using log4net;

namespace NorsaVex.Compass.DataModel
{
    public class AncestorTreeElementProvider : DataCollector.DataCollector.IProvider 
    {
        protected static readonly ILog Log = LogManager.GetLogger(typeof(AncestorTreeElementProvider));

        /// <summary>
        /// Taken from the tree element; its Server chooses the connection that every command from
        /// this provider goes to.
        /// </summary>
        protected NodeKey nodeKey;
        protected AncestorContainerProvider dependency;

        /// <summary>
        /// Holds at most one handler, because Register clears any earlier one before adding.
        /// </summary>
        protected event EventHandler changed;
        /// <summary>
        /// The keys are the set of cache entries still awaited; Updated notifies only once this set
        /// is empty.
        /// </summary>
        protected Dictionary<CacheKey, DelegateForCacheKey> waitingForElements =
            new Dictionary<CacheKey, DelegateForCacheKey>();


        public AncestorTreeElementProvider(ITreeElement treeElement)
        {
            // The cast means the constructor accepts only a TreeElement; any other ITreeElement
            // throws InvalidCastException.
            nodeKey = ((TreeElement) treeElement).key;
            dependency = new AncestorContainerProvider(treeElement);
        }

        public virtual void UpdateSync()
        {
            if (IsLoaded)
                return;

            // SendSynchronRequestCommand reads dependency.Ancestors, so the ancestor list must be
            // loaded before the command is built.
            if (!dependency.IsLoaded)
                dependency.UpdateSync();

            SendSynchronRequestCommand();
        }

        public void ForceUpdate()
        {
            if (!dependency.IsLoaded)
            {
                dependency.ForceUpdate();
                // UpdateTreeElements is handed to the dependency here, so the element request is
                // built only after the ancestors have been asked for.
                dependency.Register(UpdateTreeElements);
            }
            else
                UpdateTreeElements(this, new EventArgs());
        }

        public bool IsLoaded
        {
            // Each read rescans the cache through CacheKeysToRequest, so the result can change as
            // elements arrive.
            get { return dependency.IsLoaded && CacheKeysToRequest().Count == 0; }
        }

        public void PushEvent()
        {
            // Passing null skips the unsubscribe step in Updated, so listeners are notified only
            // if no keys are still pending.
            if (IsLoaded) Updated(null);
        }

        public void Register(EventHandler handler)
        {
            // Register replaces the handler instead of adding one.
            if (changed != null)
                Unregister();

            changed += handler;
        }

        public void Unregister()
        {
            changed = null;
        }

        public void RegisterWaitingEvent(DataCollector.DataCollector.IProvider provider)
        {
            throw new NotImplementedException("Interface method not valid for this class");
        }

        public DataCollector.DataCollector.IProvider Dependency
        {
            set
            {
                // A null value is ignored. A provider of any other type than
                // AncestorContainerProvider throws InvalidCastException.
                if (value != null)
                    dependency = (AncestorContainerProvider) value;
            }
            get { return dependency; }
        }

        protected void Notify()
        {
            if (changed != null)
                changed(this, new EventArgs());
        }

        protected void SendSynchronRequestCommand()
        {
            Log.Info("Got " + dependency.Ancestors.Ancestors.Count + " ancestors from server");

            var updateControl = 2;
            var c = new SyncPlantNode(new List<object>()
                {dependency.Ancestors.Ancestors, updateControl});
            // Both commands go to the same server, and the sync command is sent before the traffic
            // light push.
            DataModelSubsystem.ConnectionService.SendCommand(nodeKey.Server, c);

            var d = new PushTrafficLight(new List<object>());
            DataModelSubsystem.ConnectionService.SendCommand(nodeKey.Server, d);
        }

        private void Updated(CacheKey cKey)
        {
            if (cKey != null)
            {
                // Unsubscribing means a later cache update for the same key does not count again.
                DataCache.Unsubscribe(cKey, Updated);
                if (waitingForElements.ContainsKey(cKey))
                    waitingForElements.Remove(cKey);
            }

            // For example, with three keys requested, Notify runs only after the third key has
            // been reported.
            if (waitingForElements.Count == 0)
            {
                Notify();
            }
        }

        private void UpdateTreeElements(object sender, EventArgs e)
        {
            // compute which children are needed
            var cacheKeysRequested = CacheKeysToRequest();
            // When nothing is missing, the handler is notified at once instead of waiting for
            // cache events that will never come.
            if (cacheKeysRequested.Count == 0)
            {
                Notify();
                return;
            }

            // The subscriptions are made before the command is sent, so a reply that arrives
            // quickly still reaches Updated.
            SubscribeToDataCache(cacheKeysRequested);

            // send command to get these children
            var requests = cacheKeysRequested.Select(cacheKey => new NodeKey(cacheKey.NodeKey)).ToList();
            var c = new PrefetchPlantNode(new List<object>()
                {requests,
                    1});
            DataModelSubsystem.ConnectionService.SendCommand(nodeKey.Server, c);
        }

        protected List<CacheKey> CreateRelevantCacheKeys()
        {
            // Returns an empty list when the dependency is not loaded, so UpdateTreeElements then
            // just calls Notify.
            if (!dependency.IsLoaded)
                return new List<CacheKey>();

            return dependency.Ancestors.Ancestors
                .Where(nKey => !nKey.IsRoot && !nKey.IsServer)
                .Select(nKey => TreeElement.CreateCacheKey(nKey.ToString())).ToList();
        }

        protected virtual List<CacheKey> CacheKeysToRequest()
        {
            var cacheKeys = CreateRelevantCacheKeys();
            var missingChildren = new List<CacheKey>();
            foreach (CacheKey cKey in cacheKeys)
            {
                // A key counts as missing if it is not cached, is cached as null, or its element
                // has no children. An element with two children is skipped.
                if (DataCache.Contains(cKey))
                {
                    ITreeElement treeElement = (ITreeElement) DataCache.Get(cKey);
                    if (treeElement?.Children != null && treeElement.Children.Length > 0)
                        continue;
                }

                missingChildren.Add(cKey);
            }

            return missingChildren;
        }

        private void SubscribeToDataCache(List<CacheKey> cKeys)
        {
            foreach (CacheKey cacheKey in cKeys)
            {
                // The indexer assignment lets a duplicate key overwrite its entry instead of
                // throwing.
                waitingForElements[cacheKey] = Updated;
                DataCache.Subscribe(cacheKey, Updated);
            }
        }
        
    }
}
