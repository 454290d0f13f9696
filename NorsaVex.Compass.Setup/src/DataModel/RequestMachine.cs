/*
 * Gathers the setup of one machine, meaning its state, its channels and the CMM it refers to, into
 * a MachineSetupData, and writes changes back. The constructor loads the plant tree of the key's
 * server and database when needed, finds the machine node and derives the CMM key and node from
 * its CmmId. Initialize starts the machine-state request and creates one ChannelProvider per entry
 * of the channel list. The providers call back into this object, which raises Changed unless a
 * save is running. DataReady reports when state and channels have loaded, Machine builds a fresh
 * snapshot on each read, and Cleanup unregisters the providers.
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
    public class RequestMachine
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(RequestMachine));

        /// <summary>
        /// Raised with the key of the provider that loaded or changed; suppressed while Updating is
        /// true.
        /// </summary>
        public virtual event DelegateForNodeKey Changed;

        private NodeKey machineKey;
        private NodeKey cmmkey;

        private ServerSetupNode cmmnode;

        private PlantTreeProvider tree;

        private MachineServerSetupNode machinenode;

        private MachineSetupData machine;
        private MachineStateProvider machineState;
        private ChannelListProvider ChList;
        
        /// <summary>
        /// Channel providers keyed by channel NodeKey; a provider is added at most once per key and
        /// never removed.
        /// </summary>
        private System.Collections.Hashtable ChannelProviders = new System.Collections.Hashtable();
        
        /// <summary>
        /// True during CheckChanges, so callbacks caused by the save do not raise Changed.
        /// </summary>
        private bool Updating = false;

        #region Constructors

        public RequestMachine(NodeKey key)
        {
            machineKey = key;

            // The tree key is the key's server, database and node "1", e.g. "S/D/1".
            NodeKey treekey = new NodeKey(String.Format("{0}/{1}/{2}", key.Server, key.Database, "1"));
            tree = new PlantTreeProvider(treekey);
            // The IsLoaded check below is repeated, so if the tree is still not loaded,
            // machinenode, cmmkey and cmmnode stay null.
            if (!tree.IsLoaded)
                tree.DoSRequest(true);
        
            ChList = new ChannelListProvider(machineKey);

            if (tree.IsLoaded)
            {
                // The "as" cast gives null when the node is not a machine node.
                machinenode = tree.GetNode(machineKey) as MachineServerSetupNode;
                if (machinenode != null)
                {
                    // Example: server "S", database "D", CmmId 7 gives "S/D/7" under the
                    // machine-setup application id.
                    cmmkey = new NodeKey(GlobalSettings.MachineSetupApplicationId,
                        String.Format("{0}/{1}/{2}",
                        key.Server,
                        key.Database,
                        machinenode.CmmId));
                    cmmnode = tree.GetNode(cmmkey);
                }
            }
        }
        #endregion


        #region initialize DataModel

        /// <summary>
        /// The state request starts before the channels; DataReady stays false until both have
        /// loaded.
        /// </summary>
        public void Initialize(bool fromserver)
        {
            InitMachineState(fromserver);
            InitChannels();
        }

        public void Cleanup()
        {
            if (ChList != null)
                ChList.Unregister();

            if (machineState != null)
                machineState.Unregister();

            // Providers are unregistered but stay in the table.
            foreach (ChannelProvider prov in ChannelProviders.Values)
            {
                prov.Unregister();
            }
        }
        #endregion

        #region properties

        public bool DataReady
        {
            get
            {
                // Example: a channel list of 3 with 2 loaded providers gives false even when the
                // state is loaded.
                return (ChList.ChannelList != null 
                    && noofchannels == ChList.ChannelList.Length
                    && machineState != null
                    && machineState.IsLoaded);
            }
        }

        public MachineSetupData Machine
        {
            get
            {
                // A new object on each read; MachineId is stamped onto the state taken from the
                // provider.
                machine = new MachineSetupData();
                machine.MachineId = machineKey.NodeId;
                if (machineState != null && machineState.IsLoaded)
                {
                    machine.MachineState = machineState.MachineState;
                    machine.MachineState.MachineId = machine.MachineId;
                }
                else
                    machine.MachineState = new MachineStateSetup();

                machine.ChannelList = GetChannels();
                if (cmmkey != null)
                    machine.CMMId = cmmkey.NodeId;
                else
                    machine.CMMId = 0;

                if (cmmnode != null)
                    machine.CMMName = cmmnode.NodeName;
                else
                    machine.CMMName = "Unknown";

                return machine;
            }

        }
        #endregion


        #region Save Data

        /// <summary>
        /// The finally block resets Updating even when the save throws.
        /// </summary>
        internal void CheckChanges()
        {
            Updating = true;
            try
            {
                SaveChanges();
            }
            finally
            {
                Updating = false;
            }
        }

        /// <summary>
        /// Each held provider is updated and contributes its current DisplayIndex; then the channel
        /// order is sent, and the state only once it has loaded.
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

                prov.Update();
            }
            if (ChList != null)
                ChList.Update((ChannelResource[])channels.ToArray(typeof(ChannelResource)));

            if (machineState != null && machineState.IsLoaded)
                machineState.Update();
        }

        /// <summary>
        /// Writes the given data through new providers that are not registered here, so none of
        /// this object's callbacks fire.
        /// </summary>
        internal void SaveChanges(MachineSetupData data)
        {
            if (data != null)
            {
                if (data.ChannelList != null)
                {
                    // Update changes
                    System.Collections.ArrayList chRes = new System.Collections.ArrayList();
                    foreach (ChannelSetupData chData in data.ChannelList)
                    {
                        ChannelResource ChannelRes = new ChannelResource();
                        ChannelRes.ChannelNodeId = chData.ChannelId;
                        ChannelRes.DisplayIndex = chData.DisplayIndex;
                        chRes.Add(ChannelRes);

                        // Same key layout as in GetChannels.
                        NodeKey key = new NodeKey(GlobalSettings.MachineSetupApplicationId,
                            String.Format("{0}/{1}/{2}", 
                            machineKey.Server,
                            machineKey.Database,
                            ChannelRes.ChannelNodeId));
                        ChannelProvider prov = new ChannelProvider(key);

                        prov.Update(chData);
                    }
                    // Update DisplayIndex
                    ChannelListProvider chlprov = new ChannelListProvider(machineKey);
                    chlprov.Update((ChannelResource[])chRes.ToArray(typeof(ChannelResource)));
                }

                // A null state is replaced by an empty one carrying the machine id, so the state
                // provider always receives a value.
                if (data.MachineState == null)
                {
                    // have to make an empty one
                    data.MachineState = new MachineStateSetup();
                    data.MachineState.MachineId = data.MachineId;
                    MachineStateRow row = new MachineStateRow();
                }

                MachineStateProvider msprov = new MachineStateProvider(machineKey);
                msprov.Update(data.MachineState);
            }
        }

        #endregion

        #region privates

        #region channel management

        /// <summary>
        /// Number of channel providers that have finished loading.
        /// </summary>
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

            // Providers are created only while fewer exist than list entries; e.g. a list of 4
            // with 4 providers skips this block.
            if (ChList.ChannelList != null && ChannelProviders.Count < ChList.ChannelList.Length)
            {
                foreach (ChannelResource ChannelRes in ChList.ChannelList)
                {
                    NodeKey key = new NodeKey(GlobalSettings.MachineSetupApplicationId,
                        String.Format("{0}/{1}/{2}",
                        machineKey.Server,
                        machineKey.Database,
                        ChannelRes.ChannelNodeId));
                    if (!ChannelProviders.Contains(key))
                    {
                        // Registering channel_loaded lets a late load raise Changed.
                        ChannelProvider one_channel = new ChannelProvider(key);
                        one_channel.Register(new DelegateForNodeKey(channel_loaded));
                        ChannelProviders.Add(key, one_channel);

                    }
                }
            }

            // Only loaded providers contribute, so the array can be shorter than the channel list.
            foreach (ChannelProvider provider in ChannelProviders.Values)
            {
                if (provider.IsLoaded)
                    channels.Add( provider.Channel );
            }

            return (ChannelSetupData[])channels.ToArray(typeof(ChannelSetupData));
        }

        #endregion

        private void node_changed(NodeKey key)
		{
			if (!Updating) Notify(key);
		}

		private void channel_loaded(NodeKey key)
		{
			if (!Updating) Notify(key);
		}

		private void Notify(NodeKey key)
		{
			if (Changed != null) Changed(key);
		}

        /// <summary>
        /// Called for its side effect of creating the providers; the returned array is discarded.
        /// </summary>
        private void InitChannels()
        {
            GetChannels();
        }

        #region machine state

        private void InitMachineState(bool fromserver)
        {
            // The earlier state provider is unregistered, so calling Initialize again leaves one
            // registration.
            if (machineState != null) machineState.Unregister();
            machineState = new MachineStateProvider(machineKey);
            machineState.Register(new DelegateForNodeKey(machinestate_changed));
            machineState.DoSRequest(fromserver);
        }

        private void machinestate_changed(NodeKey key)
        {
            if (!Updating) Notify(key);
        }
        #endregion

        #endregion
    }
}
