/*
 * Reads one node out of the plant tree that a PlantTreeProvider loads for this key's plant, so
 * this provider fetches and stores nothing itself, and Update throws. The constructor starts a
 * tree load when the tree is not loaded yet. It asks the server only when the key's application id
 * is the default one. Once a handler is registered, tree loads reach this provider's listeners
 * through Notify.
 */
using System;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.Setup.CompassSimulator;
using log4net;

namespace NorsaVex.Compass.Setup.DataModel
{
	/// <summary>
	/// NodeProvider. Sets up one node, but only from current plant tree class  
	/// </summary>
	public class NodeProvider : BaseProvider
	{
		private PlantTreeProvider tree;

		public NodeProvider(NodeKey key)
			: base(key)
		{
			nodeKey = key.ToString();
            cacheKey = new CacheKey(typeof(ServerSetupNode), key);
            tree = new PlantTreeProvider(this.PlantKey);
            if (!tree.IsLoaded)
				tree.DoSRequest(key.ApplicationId == Compass.GlobalSettings.DefaultApplicationId);
		}

        public ServerSetupNode Node
        {
            get
            {
                return tree.GetNode(key);
            }
        }

        public ServerSetupNode ParentNode
        {
            get
            {
                NodeKey p = GetParentKey(key);
                return p != null ? tree.GetNode(p) : null;
            }
        }

        public override bool IsLoaded
        {
            get { return Node != null; }
        }

        public override void DoSRequest(bool fromserver)
        {
            tree.DoSRequest(fromserver);
        }
		
		public override void Update()
		{
            throw new ApplicationException("Not alowed for this provider");
		}

		public override void Register(DelegateForNodeKey handler)
		{
			base.Register(handler);
			if (tree != null)
				tree.Register(new DelegateForNodeKey(tree_loaded));
		}

		public override void Unregister()
		{
			base.Unregister();
			if (tree != null)
				tree.Unregister();
		}

		private bool IsPrimary
		{
			get { return (Key.IsMeasurementNode && (Key.IsMachineStateNode && (Key.MachineState == 8))); }
		}
		/// <summary>
		/// A primary measurement key gets its parent by cutting the key string two characters
		/// before the last "/". Any other key uses the node's ParentKey from the tree, and the
		/// result is null when the node is not in the tree.
		/// </summary>
		private NodeKey GetParentKey(NodeKey nkey)
		{
            
			if (IsPrimary)
			{
				string pstr = key.ToString().Substring(0, nkey.ToString().LastIndexOf("/")-2);
                return new NodeKey(pstr);
			}
            ServerSetupNode node = Node;
            return node != null ? new NodeKey(node.ParentKey) : null;
		}
		private void tree_loaded(NodeKey nkey)
		{
			Notify();
		}
	}
}
