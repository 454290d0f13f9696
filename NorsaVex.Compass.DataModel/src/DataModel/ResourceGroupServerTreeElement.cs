/*
 * Represents a server node whose parent is a resource group. It reports itself as a resource setup
 * node, is cached under the resource setup cache key, and builds a multi-line identity string from
 * the names of the nodes above it.
 */
using System;
using NorsaVex.Compass.WebServiceDef.LogViewService;
using NodeKey = NorsaVex.Compass.CommonDataModel.NodeKey;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;

namespace NorsaVex.Compass.DataModel
{
	/// <summary>
	/// Server tree element with ResourceNodeGroup as parent
	/// </summary>
	[Serializable]
	internal class ResourceGroupServerTreeElement : TreeElement
	{
		private static readonly log4net.ILog log = log4net.LogManager.GetLogger
			 (typeof(ResourceGroupServerTreeElement));

		public ResourceGroupServerTreeElement(NodeKey key, TreeView tree, CacheKey[] children, 
			PlantTreeNode nodeFromServer) : 
			base (key,tree,children, nodeFromServer)
		{
			// Assigned after the base constructor has run, so this value replaces any kind the
			// base class set.
			nodeKind = NodeType.DoNotExist;
		}

		public override string NodeIdString
		{
			get
			{
				// Example: server "S", upNodeNames ["P", "M"], database "DB" and node name "N"
				// give "S", then getIndent(1) + "P (DB)", then getIndent(2) + "M", then
				// getIndent(3) + "N", on separate lines.
				string name = Id.Server;
				int indent = 1;
				for (int i=0; i<nodeFromServer.upNodeNames.Length;i++)
				{
					name += "\n" + getIndent(indent++) + nodeFromServer.upNodeNames[i];
					if (i == 0)
						name += " (" + Id.Database + ")";
				}
				name += "\n" + getIndent(indent) + Id.NodeName;             
				return name;
			}
		}
		public override NorsaVex.Compass.CommonDataModel.NodeType Type
		{
			get {return NorsaVex.Compass.CommonDataModel.NodeType.ResourceSetupNode;}
		}
		public override CacheKey CacheKeyObj 
		{
			// Uses the resource setup cache key helper, not CreateCacheKey, which the other
			// lookups in this document use.
			get {return TreeElement.CreateResourceSetupCacheKey(key.ToString()); }
		}
	}
}
