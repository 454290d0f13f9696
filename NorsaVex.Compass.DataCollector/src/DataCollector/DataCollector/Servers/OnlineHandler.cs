using System.Collections;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataCollector.DataCollector.SetupHelpers;
using NorsaVex.CompassCore.DataCollectorFacade;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using log4net;
using NorsaVex.Compass.WebServiceDef.LogViewService;

namespace NorsaVex.Compass.DataCollector.DataCollector.Servers
{
    using System;
    using System.Collections.Generic;
    using NorsaVex.Compass.WebServiceDef.PlotServer;

    /// <summary>
    /// Handles registrations and pushes updates for online details request from all caches that are interested.
    /// </summary>
    public class OnlineHandler
    {
        /// <summary>
        /// Registered node keys are stored by their string form. Each entry counts how many
        /// registrations it has.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof (OnlineHandler));
        private SortedList keyList;

        public event GlobalDelegates.CacheObjectDelegate ServerUpdate;

        protected virtual void OnServerUpdate(Type type, object requests, object e)
        {
            if (ServerUpdate != null)
            {
                ServerUpdate(type, requests, e);
            }
        }

        /// <summary>
        /// A reference count, so a key stays registered until every Register call has a matching
        /// Unregister.
        /// </summary>
        private class KeyContainer
        {
            public readonly String Key;

            public int ReferenceCount = 1;

            public KeyContainer(String key)
            {
                Key = key;
            }
        }

        public OnlineHandler()
        {
            keyList = new SortedList();
        }

        public void Cleanup()
        {
            keyList.Clear();
        }

        /// <summary>
        /// Register a (log)tree node.
        /// </summary>
        /// <param name="key">The tree item unique key.</param>
        public void Register(NodeKey key)
        {
            // A repeat registration only raises the count. New entries start at 1.
            if (keyList.ContainsKey(key.ToString()))
            {
                var kc = keyList[key.ToString()] as KeyContainer;
                kc.ReferenceCount++;
                return;
            }

            keyList[key.ToString()] = new KeyContainer(key.ToString());
        }

        /// <summary>
        /// Unregister a (log)tree node.
        /// </summary>
        /// <param name="key">The tree item unique key.</param>
        public void Unregister(NodeKey key)
        {
            // Indexing a SortedList with a missing key returns null, so unregistering an unknown
            // key does nothing.
            var kc = keyList[key.ToString()] as KeyContainer;

            if (kc != null)
            {
                kc.ReferenceCount--;

                // The entry is removed when the count reaches zero, and pushes then skip the key.
                if (kc.ReferenceCount == 0)
                {
                    keyList.Remove(key.ToString());
                }
            }
        }

        /// <summary>
        /// Immediatly pushes the properties of the log tree item to all interested caches.
        /// </summary>
        /// <param name="key">The tree item unique key.</param>
        public virtual void Update(String key)
        {
                // Works for any key, registered or not. The key is paired with the setup
                // application id.
                var source = new SetupNodeDetailsSource(new NodeKey(GlobalSettings.SetupApplicationId, key));
                NodeDetailEx nodeDetailsEx = source.Details;

                OnServerUpdate(typeof(NodeDetailsEx3), new[] { key }, new[] { nodeDetailsEx });
            
        }

        /// <summary>
        /// Pushes the properties of all registered tree items to all interested caches.
        /// </summary>
        public virtual void Push()
        {
            // Keys come in SortedList order. Each key's index matches its details, so the caches
            // can pair them by position.
            ArrayList keys = GetQueryKeys();
            var localKeys = new List<string>();
            var nodeDetails = new List<NodeDetailsEx3>();
            foreach (String key in keys)
            {
                var source = new SetupNodeDetailsSource(new NodeKey(GlobalSettings.SetupApplicationId, key));

                localKeys.Add(key);
                //Details are transform into this type here
                nodeDetails.Add((NodeDetailsEx3)source.Details);
            }

            OnServerUpdate(typeof(NodeDetailsEx3), localKeys.ToArray(), nodeDetails.ToArray());
        }

        /// <summary>
        /// Returns a snapshot of the keys, so registrations made during a push do not change this
        /// loop.
        /// </summary>
        protected ArrayList GetQueryKeys()
        {
            var queryKeys = new ArrayList();

            foreach (KeyContainer kc in keyList.Values)
            {
                queryKeys.Add(kc.Key);
            }

            return queryKeys;
        }
    }

    /// <summary>
    /// To handle returning the details of a tree node.
    /// </summary>
    public class OnlineDetails : OnlineHandler
    {
        public OnlineDetails()
        {
        }
    }

    /// <summary>
    /// To handle returning the limits of a tree node.
    /// </summary>
    public class OnlineLimits : OnlineHandler
    {
        /// <summary>
        /// Pushes limits instead of details, again keeping keys and limits at matching positions.
        /// </summary>
        public override void Push()
        {
            ArrayList keys = GetQueryKeys();
            var localKeys = new List<string>();
            var scalarLimits = new List<ScalarLimits>();

            foreach (string key in keys)
            {
                var source = new SetupLimitsSource(new NodeKey(GlobalSettings.SetupApplicationId, key));

                localKeys.Add(key);
                // There can be more than one parameter to the node but we have taken the first parameter only
                scalarLimits.Add(source.Limits[0]);
            }

            OnServerUpdate(typeof(ScalarLimits), localKeys.ToArray(), scalarLimits.ToArray());
        }
    }
}
