/*
 * Gathers the setup of one SMM module into an SMMSetupData: its id, the id of its parent rack node
 * in the plant tree, and its loaded channels. Unlike the machine version, the plant tree is not
 * requested when missing, and the constructor reads Module at once so the channel providers are
 * created. Channel providers call back into this object, which raises Changed only when every
 * provider has loaded. Both SaveChanges overloads write the channel list and its display order;
 * neither updates the channel providers themselves.
 */
using System;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.Setup.CompassSimulator;
using log4net;

namespace NorsaVex.Compass.Setup.DataModel
{
    /// <summary>
    /// combines several setup-DataModel components
    /// </summary>
    public class RequestModule
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(NorsaVex.Compass.Setup.DataModel.RequestModule));

        public virtual event DelegateForNodeKey Changed;

        private NodeKey smmKey;
        /// <summary>
        /// Key of the SMM node's parent; null when the tree was not loaded or the node is not an
        /// SMM node.
        /// </summary>
        private NodeKey rackKey;

        private SmmServerSetupNode smmnode;
        private ServerSetupNode racknode;
    
        private PlantTreeProvider tree;

        private SMMSetupData module;
        private ChannelListProvider ChList;

        private System.Collections.Hashtable ChannelProviders = new System.Collections.Hashtable();

        /// <summary>
        /// Never set to true in this class.
        /// </summary>
        private bool Updating = false;

        #region Constructors

        public RequestModule(NodeKey key)
        {
            smmKey = key;

            NodeKey treekey = new NodeKey(String.Format("{0}/{1}/{2}", key.Server, key.Database, "1"));
            // The tree is not requested here; if it is not loaded, smmnode and rackKey stay null
            // and VC6000Id is never set.
            tree = new PlantTreeProvider(treekey);
        
            ChList = new ChannelListProvider(smmKey);
            if (tree.IsLoaded)
            {
                smmnode = tree.GetNode(smmKey) as SmmServerSetupNode;
                if (smmnode != null)
                {
                    // The rack key is the SMM node's ParentKey under the setup application id.
                    rackKey = new NodeKey(GlobalSettings.SetupApplicationId, smmnode.ParentKey);
                    racknode = tree.GetNode(rackKey);
                }
            }
            // Reading Module starts channel loading; smmnode and rackKey may still be null here.
            SMMSetupData mod = Module;
            if (smmnode != null)
                log.Debug(smmnode.NodeName + "Request module created");
        }
        #endregion

        /// <summary>
        /// Providers are unregistered but stay in the table.
        /// </summary>
        public void Cleanup()
        {
            if (ChList != null)
                ChList.Unregister();

            foreach (ChannelProvider prov in ChannelProviders.Values)
            {
                prov.Unregister();
            }
        }
        #region properties

        /// <summary>
        /// Builds a new snapshot on each read; VC6000Id is only set when rackKey is known.
        /// </summary>
        public SMMSetupData Module
        {
            get
            {
                // Also stores the snapshot in module, which SaveChanges() reads for the SMM id.
                module = new SMMSetupData();
                module.SMMId = smmKey.NodeId;
                if (rackKey != null)
                    module.VC6000Id = rackKey.NodeId;

                module.ChannelList = GetChannels();

                return module;
            }

        }

        public bool DataReady
        {
            get
            {
                // No state check here; the log lines are written only when the SMM node is known.
                bool ready = (ChList.ChannelList != null
                    && noofchannels == ChList.ChannelList.Length);
                if (smmnode == null)
                    return ready;
                if (ready)
                {
                    log.Debug(smmnode.NodeName + " is loaded");
                }
                else
                    log.Debug(smmnode.NodeName + " still not loaded");
                return ready;
            }
        }
        #endregion

        #region Save Data

        /// <summary>
        /// Relies on module having been set, which the constructor's read of Module ensures.
        /// </summary>
        internal void SaveChanges()
        {
            System.Collections.ArrayList channels = new System.Collections.ArrayList();
            foreach (ChannelProvider prov in ChannelProviders.Values)
            {
                ChannelResource ChannelRes = new ChannelResource();
                ChannelRes.ChannelNodeId = prov.Key.NodeId;
                ChannelRes.DisplayIndex = prov.Channel.DisplayIndex;
                channels.Add(ChannelRes);
                // Each channel is stamped with the module's SMM id before the order is sent.
                prov.Channel.SMMId = module.SMMId;
            }
            // The channel list provider is recreated when it is missing, so the update is always
            // sent.
            if (ChList == null)
                ChList = new ChannelListProvider(smmKey);
            ChList.Update((ChannelResource[])channels.ToArray(typeof(ChannelResource)));
            // The tree field is replaced with a provider for the top node of the SMM key.
            tree = new PlantTreeProvider(SetupModel.Instance.GetTopNode(smmKey));
        }

        /// <summary>
        /// Only the channel order is written; a null data or ChannelList sends nothing.
        /// </summary>
        internal void SaveChanges( SMMSetupData data)
        {

            if (data != null)
            {
                // create a new list
                System.Collections.ArrayList channels = new System.Collections.ArrayList();
                if (data.ChannelList != null)
                {
                    foreach (ChannelSetupData prov in data.ChannelList)
                    {
                        ChannelResource ChannelRes = new ChannelResource();
                        ChannelRes.ChannelNodeId = prov.ChannelId;
                        ChannelRes.DisplayIndex = prov.DisplayIndex;
                        channels.Add(ChannelRes);
                    }
                    ChannelListProvider chlprov = new ChannelListProvider(smmKey);
                    chlprov.Update((ChannelResource[])channels.ToArray(typeof(ChannelResource)));
                }
            }
        }

        #endregion

        #region privates

        #region channel management

        private int noofchannels
        {
            get
            {
                int n = 0;
                foreach (ChannelProvider provider in ChannelProviders.Values)
                {
                    if (provider.IsLoaded) n++;
                }
                return n;
            }
        }

        private ChannelSetupData[] GetChannels()
        {
            System.Collections.ArrayList channels = new System.Collections.ArrayList();

            if (ChList.ChannelList != null && ChannelProviders.Count < ChList.ChannelList.Length)
            {
                foreach (ChannelResource ChannelRes in ChList.ChannelList)
                {
                    // Channel keys here use the setup application id, not the machine-setup one.
                    NodeKey key = new NodeKey(GlobalSettings.SetupApplicationId,
                        String.Format("{0}/{1}/{2}",
                        smmKey.Server,
                        smmKey.Database,
                        ChannelRes.ChannelNodeId));
                    if (!ChannelProviders.Contains(key))
                    {
                        ChannelProvider one_channel = new ChannelProvider(key);
                        one_channel.Register(new DelegateForNodeKey(channel_loaded));
                        ChannelProviders.Add(key, one_channel);

                    }
                }
            }

            foreach (ChannelProvider provider in ChannelProviders.Values)
            {
                if (provider.IsLoaded)
                    channels.Add(provider.Channel);
            }

            return (ChannelSetupData[])channels.ToArray(typeof(ChannelSetupData));
        }

        #endregion

        /// <summary>
        /// Example: with 3 providers, the first two loads stay silent and the third raises Changed.
        /// </summary>
        private void channel_loaded(NodeKey key)
        {
            if (noofchannels == ChannelProviders.Count)
            {
                Notify(key);
            }
        }

        private void Notify(NodeKey key)
        {
            if (Changed != null) Changed(key);
        }
        #endregion
    }
}
