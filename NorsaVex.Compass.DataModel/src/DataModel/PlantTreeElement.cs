/*
 * A plant node at the top of a database's tree, labelled "name (database)". Its state comes from
 * the plant flags of the server node. A traffic-light change writes the passive flag back into the
 * server node before the base handler runs.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;

using log4net;

using NorsaVex.Compass.WebServiceDef.LogViewService;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataModel;

using NorsaVex.CompassCore.DataCollectorFacade.DataModel;

namespace NorsaVex.Compass.DataModel
{
    [Serializable]
    class PlantTreeElement : TreeElement
    {
        public PlantTreeElement(NodeKey key, TreeView tree, CacheKey[] children, WebServiceDef.LogViewService.PlantTreeNode nodeFromServer) : base(key, tree, children, nodeFromServer)
        {
            this.nodeKind = WebServiceDef.LogViewService.NodeType.PLANT_TREE;
        }

        public override CommonDataModel.NodeType Type => CommonDataModel.NodeType.PLANT_TYPE;

        public override NodeStateEnum NodeState
        {
            get
            {
                // disabled is checked first, so a plant that is both disabled and passive shows as
                // Inaccessible, and one that is only passive shows as Disabled.
                if (this.NodeFromServer.plantNode.disabled) return NodeStateEnum.Inaccessible;
                if (this.NodeFromServer.plantNode.passive) return NodeStateEnum.Disabled;
                return base.NodeState;
            }
        }

        /// <summary>
        /// The id counts as valid once it has a non-empty node name.
        /// </summary>
        public override bool IdValid => !String.IsNullOrEmpty(id.NodeName);

        public override string NameInTree => this.id.NodeName + " (" + this.id.Database + ")";

        /// <summary>
        /// The text has two lines: the server, then at indent 1 the node name with the database in
        /// parentheses right after it, with no space between.
        /// </summary>
        public override string NodeIdString => this.id.Server + "\n" + getIndent(1) + this.id.NodeName + "(" + this.id.Database + ")";

        public override CacheKey CacheKeyObj
        {
            get
            {
                // Any application id other than the default uses the resource-setup cache key; the
                // default one uses the ordinary cache key.
                if (key.ApplicationId != GlobalSettings.DefaultApplicationId)
                {
                    return CreateResourceSetupCacheKey(this.key.ToString());
                }
                return CreateCacheKey(this.key.ToString());
            }
        }

        private static readonly ILog log = LogManager.GetLogger(typeof(PlantTreeElement));

        protected override void trafficProvider_LightInfoChanged(object sender, EventArgs e)
        {
            TrafficLightInfo inf = TrafficProvider.LightInfo;
            // When there is no light info, the base handler is not called either.
            if (inf == null) return;

            // A light that is not enabled marks the plant passive, and NodeState then shows it as
            // Disabled.
            bool inGroup = !inf.Enable;

            try
            {
                this.NodeFromServer.plantNode.passive = inGroup;
            }
            catch (NullReferenceException exp)
            {
                string str = string.Format("---> Failed to set plant node. Error: '{0}'", exp);
                log.Debug(str);
            }
            base.trafficProvider_LightInfoChanged(sender, EventArgs.Empty);
        }
    }
}
