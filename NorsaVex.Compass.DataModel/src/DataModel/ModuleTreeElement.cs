/*
 * A module node of the resource tree, named straight from the server node and cached under a
 * resource-setup key built from the node key string. When the key's view has machine states, the
 * loaded element tracks the current machine state through an SmmMachineStateProvider, and changes
 * to it call Notify. Unbind unregisters that provider.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;

using NorsaVex.Compass.DataCollector.DataCollector;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.WebServiceDef.LogViewService;

using NorsaVex.CompassCore.DataCollectorFacade.DataModel;

namespace NorsaVex.Compass.DataModel
{
    [Serializable]
    class ModuleTreeElement : TreeElement
    {
        private SmmMachineStateProvider machineProvider;

        static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(ModuleTreeElement));


        public ModuleTreeElement(NodeKey key, TreeView tree, CacheKey[] children, WebServiceDef.LogViewService.PlantTreeNode nodeFromServer)
            : base(key, tree, children, nodeFromServer)
        {
            // The server-side kind is RESOURCE_TYPE, while Type below reports MODULE_TYPE.
            this.nodeKind = WebServiceDef.LogViewService.NodeType.RESOURCE_TYPE;
        }

        public override CommonDataModel.NodeType Type => CommonDataModel.NodeType.MODULE_TYPE;

        public override string NameInTree => NodeFromServer.nodeName;

        /// <summary>
        /// The path is built without checking IsLoaded. It holds the server, then each ancestor one
        /// indent deeper with the database after the first one, then the node name.
        /// </summary>
        public override string NodeIdString
        {
            get
            {
                String str = Id.Server;
                int indentCounter = 1;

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

        protected override void afterLoad()
        {
            // base.afterLoad runs first and always; the provider is made only once the element is
            // loaded.
            base.afterLoad();
            if (IsLoaded)
            {
                if (GridDataConverters.ViewInfoHelper.HasMachineState(this.key))
                {
                    machineProvider = new SmmMachineStateProvider(this.PlotKey);
                    machineProvider.Register(new EventHandler(this.MachineStateChanged));
                }
            }
        }

        public override void Unbind()
        {
            // The base unbind runs first, and the provider is unregistered after it, with no
            // NeedUnbind check.
            base.Unbind();

            if (this.machineProvider != null)
            {
                machineProvider.Unregister();
            }
        }

        public override CacheKey CacheKeyObj => CreateResourceSetupCacheKey(this.key.ToString());

        public int MachineStateIndex
        {
            get
            {
                // 0 is returned both when there is no provider and when its machine state is not
                // valid, so callers cannot tell these cases from a real index 0.
                if (this.machineProvider == null || !this.machineProvider.ValidMachineState) return 0;

                return this.machineProvider.MachineStateIndex;
            }
        }

        void MachineStateChanged(object sender, EventArgs e)
        {
            Notify();
        }
    }
}
