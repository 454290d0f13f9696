/*
 * Finds one SMM module's resource inside its rack's setup. The constructor loads the plant tree,
 * takes the module node's parent as the rack and builds a RackProvider for it. After that, reads,
 * saves and change notices all go through that rack.
 */
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.Setup.CompassSimulator;
using log4net;

namespace NorsaVex.Compass.Setup.DataModel
{
    public class SMMResourceProvider : BaseProvider
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(SMMResourceProvider));
        
        public SMMResourceProvider(NodeKey key) : base(key)
        {
            nodeKey = key.ToString();
            // The plant tree is looked up at node "1" of the key's server and database. Both loads
            // ask the server only when it is connected.
            NodeKey plantkey = new NodeKey(string.Format("{0}/{1}/{2}", key.Server, key.Database, "1"));
            tree = new PlantTreeProvider(plantkey);
            if (!tree.IsLoaded) 
                tree.DoSRequest(SetupModel.Instance.IsConnected(key.Server));
            if (tree.IsLoaded)
            {
                smmnode = tree.GetNode(key);
                if (smmnode != null)
                    racknode = tree.GetNode(new NodeKey(GlobalSettings.SetupApplicationId, smmnode.ParentKey));
                // If the tree, the module node or its parent is missing, rack stays null and the
                // provider stays unloaded.
                if (racknode != null)
                {
                    rack = new RackProvider(new NodeKey(GlobalSettings.SetupApplicationId, racknode.NodeKey));
                    if (!rack.IsLoaded) 
                        rack.DoSRequest(SetupModel.Instance.IsConnected(key.Server));
                }
            }
        }

        public SMMResource Resource
        {
            get
            {
                // Matches entries by SMMNodeId against this key's NodeId. Returns null when the
                // rack or its list is absent or nothing matches.
                if (rack != null && rack.IsLoaded && rack.Rack.SMMList != null)
                {
                    foreach (SMMResource resource in rack.Rack.SMMList)
                        if (resource.SMMNodeId == new NodeKey(nodeKey).NodeId)
                            return resource;
                }
                return null;
            }
        }

        public override bool IsLoaded
        {
            get { return Resource != null; }
        }

        private ServerSetupNode racknode;
        private ServerSetupNode smmnode;
        private RackProvider rack;
        private PlantTreeProvider tree;

        /// <summary>
        /// Also registers rack_loaded on the rack, so a rack change reaches this provider's
        /// handlers through Notify.
        /// </summary>
        public override void Register(DelegateForNodeKey handler)
        {
            base.Register(handler);
            if (rack != null)
                rack.Register(rack_loaded);
        }

        public override void Unregister()
        {
            base.Unregister();
            if (rack != null)
                rack.Unregister();
        }

        /// <summary>
        /// Loads the rack only when it is not already loaded. Without a rack it logs an error
        /// instead.
        /// </summary>
        public override void DoSRequest(bool fromserver)
        {
            if (rack != null)
            {
                if (!rack.IsLoaded)
                    rack.DoSRequest(fromserver);
            }
            else
                log.Error("Can't Request SMMResource for nodekey: " + key + " Unknown SMMSetupNode");
        }
        
        /// <summary>
        /// Updates the resource object in local cache and calls the rack update
        /// </summary>
        public void Update(SMMResource resource)
        {
            // A null resource skips the merge, but the rack is still saved.
            if (resource != null)
            {
                if (rack != null && rack.IsLoaded) 
                    rack.AddOrUpdateResource(resource);
                
            }
            Update();
        }

        /// <summary>
        /// Updates the rack with the current object in local cache
        /// </summary>
        public override void Update()
        {
            if (rack != null && rack.IsLoaded) 
                rack.Update();

        }

        public override bool OrgUpdate()
        {
            if (rack != null)
                return rack.OrgUpdate();
            else 
                return false;
        }
        
        void rack_loaded(NodeKey lkey)
        {
            Notify();
        }
    }
}
