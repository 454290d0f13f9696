/*
 * A rack node of the resource tree, labelled through its ancestor path and cached under a
 * resource-setup key; it adds no load handling.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;
using log4net;

using NorsaVex.Compass.WebServiceDef.LogViewService;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;

namespace NorsaVex.Compass.DataModel
{
    [Serializable]
    class RackTreeElement : TreeElement
    {
        static readonly ILog log = LogManager.GetLogger(typeof(ModuleTreeElement));
        public RackTreeElement(NodeKey key, TreeView tree, CacheKey[] children, WebServiceDef.LogViewService.PlantTreeNode nodeFromServer) : base(key, tree, children, nodeFromServer)
        {
            // The server-side kind is RESOURCE_TYPE, while Type reports RACK_TYPE.
            this.nodeKind = WebServiceDef.LogViewService.NodeType.RESOURCE_TYPE;
        }

        public override string NodeIdString
        {
            get
            {
                String str = Id.Server;
                int indentCounter = 1;

                // For example, upNodeNames [A] and node R give the server, then "A (database)" at
                // indent 1 and R at indent 2.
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

        public override CommonDataModel.NodeType Type => CommonDataModel.NodeType.RACK_TYPE;

        public override CacheKey CacheKeyObj => CreateResourceSetupCacheKey(this.key.ToString());
    }
}
