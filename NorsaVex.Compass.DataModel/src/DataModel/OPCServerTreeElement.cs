/*
 * An OPC server node of the resource tree, described by its ancestor path and cached under a
 * resource-setup cache key built from the node key string. It has no providers or load hooks of
 * its own.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;

using log4net;

using NorsaVex.Compass.CommonDataModel;

using NorsaVex.CompassCore.DataCollectorFacade.DataModel;

namespace NorsaVex.Compass.DataModel
{
    [Serializable]
    class OPCServerTreeElement : TreeElement
    {
        static readonly ILog log = LogManager.GetLogger(typeof(ModuleTreeElement));

        public OPCServerTreeElement(NodeKey key, TreeView tree, CacheKey[] children, WebServiceDef.LogViewService.PlantTreeNode nodeFromServer)
            : base(key, tree, children, nodeFromServer)
        {
            // The server-side kind is RESOURCE_TYPE, although Type reports OPCSERVER_TYPE.
            this.nodeKind = WebServiceDef.LogViewService.NodeType.RESOURCE_TYPE;
        }

        public override string NodeIdString
        {
            get
            {
                String str = Id.Server;
                int indentCounter = 1;

                // The database name follows only the first ancestor, and the node name goes one
                // indent below the last ancestor.
                for (int i = 0; i < nodeFromServer.upNodeNames.Length; i++)
                {
                    str += "\n" + getIndent(indentCounter++) + nodeFromServer.upNodeNames[i];
                    if (i == 0)
                    {
                        str += " (" + Id.Database + ")";
                    }
                }

                str += "\n" + getIndent(indentCounter) + Id.NodeName;
                return str;
            }
        }

        public override CommonDataModel.NodeType Type => CommonDataModel.NodeType.OPCSERVER_TYPE;

        public override CacheKey CacheKeyObj => CreateResourceSetupCacheKey(this.key.ToString());
    }
}
