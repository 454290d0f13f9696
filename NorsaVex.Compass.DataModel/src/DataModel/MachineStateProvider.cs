/*
 * Reads one tree node's machine state from the shared data cache, says whether it is a declared
 * value of the service's MachineState enum, formats it as a display name and passes cache updates
 * on to listeners. The constructor fixes a string key and a cache key for the node. Both
 * properties read the cache again on every access, so they reflect whatever the collector last
 * stored. Adding a handler to the public event also subscribes to the node connection and to cache
 * updates, and removing one undoes both, so adds and removes must be paired.
 */
using System;
using NorsaVex.Compass.DataCollector;
using NorsaVex.Compass.WebServiceDef.LogViewService;
using NorsaVex.Compass.CommonDataModel;

using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using NorsaVex.Compass.TreeInternals;

namespace NorsaVex.Compass.DataModel
{
    public class MachineStateProvider
    {
        private string nodeKey;
        private CacheKey cacheKey;

        /// <summary>
        /// The element must be a TreeElement; any other ITreeElement makes the cast throw
        /// InvalidCastException.
        /// </summary>
        public MachineStateProvider(ITreeElement treeElement)
        {
            nodeKey = ((TreeElement)treeElement).key.ToString();
            // The cache key pairs the type named MachineState with the node key string and must
            // match the key the collector stores under, or Get finds nothing.
            cacheKey = new CacheKey(typeof(MachineState),nodeKey);
        }

        public bool ValidMachineState
        {
            get
            {
                // A null result means nothing is cached for this node yet, and that counts as no
                // valid state.
                object obj = DataCollector.DataCollector.DataCache.Get(cacheKey);
                if(obj == null)
                {
                    log.DebugFormat("No machine states found for {0}",cacheKey.NodeKey);
                    return false;
                }

                // The direct cast throws if the cached object is not this enum, and Enum.IsDefined
                // then rejects numeric values that no declared member carries.
                NorsaVex.Compass.WebServiceDef.LogViewService.MachineState theState = (NorsaVex.Compass.WebServiceDef.LogViewService.MachineState)obj;

                //check for valid machinestate
                if(Enum.IsDefined(typeof(NorsaVex.Compass.WebServiceDef.LogViewService.MachineState),theState))
                    return true;

                return false;
            }
        }

        public string MachineStateName
        {
            get
            {
                if (ValidMachineState)
                {
                    log.DebugFormat("Get name for current machine state for <{0}>",cacheKey.NodeKey);

                    NodeKey nk = new NodeKey( nodeKey );

                    // The cache is read a second time here, and the name is formatted with the
                    // server part of the node key, so the same state value can read differently
                    // per server.
                    return MachineState.Instance.AsString((NorsaVex.Compass.WebServiceDef.LogViewService.MachineState) DataCollector.DataCollector.DataCache.Get(cacheKey),nk.Server);
                }
                else
                {
                    log.DebugFormat("No Valid machine state for <{0}> available",cacheKey.NodeKey);
                    // Callers get an empty string, not null, when no valid state is cached.
                    return "";
                }

            }
        }

        /// <summary>
        /// Each add or remove call also makes one subscribe or unsubscribe call on the connection
        /// service and the cache.
        /// </summary>
        public event EventHandler mStateChanged
        {
            add
            {
                machineStateChanged += value;
                DataModelSubsystem.ConnectionService.Subscribe(ConnectionRequestType.ConnectedToNode, new NodeKey(nodeKey));
                DataCollector.DataCollector.DataCache.Subscribe(cacheKey, MstateUpdated);
            }
            remove
            {
                machineStateChanged -= value;
                DataModelSubsystem.ConnectionService.UnSubscribe(ConnectionRequestType.ConnectedToNode, new NodeKey(nodeKey));
                DataCollector.DataCollector.DataCache.Unsubscribe(cacheKey, MstateUpdated);
            }
        }

        protected void NotifyMStateChanged()
        {
            log.Debug("Notify about changed machine states.");
            // The null check covers the case where every handler has been removed.
            if (machineStateChanged != null)
                machineStateChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// The key argument is ignored because this provider only ever subscribes to its own cache
        /// key.
        /// </summary>
        private void MstateUpdated(CacheKey cacheKey)
        {
            NotifyMStateChanged();
        }

        private event EventHandler machineStateChanged;



        static private readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(MachineStateProvider));

    }

}
