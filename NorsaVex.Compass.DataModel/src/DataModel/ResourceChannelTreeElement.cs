/*
 * A resource channel node. After it loads under the default application id it creates a
 * PhysicalsProvider, with no measurement-type filter, and turns provider changes into Notify.
 * Unbind unregisters the provider while the element still needs unbinding. Its path text comes
 * from the server node's ancestors, and its cache key is a resource-setup key.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;

using NorsaVex.Compass.WebServiceDef.LogViewService;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataModel.Plot;

using NorsaVex.CompassCore.DataCollectorFacade.DataModel;

namespace NorsaVex.Compass.DataModel
{
    [Serializable]
    class ResourceChannelTreeElement : TreeElement
    {
        /// <summary>
        /// Null until the element has loaded under the default application id.
        /// </summary>
        private PhysicalsProvider physicalsProvider;

        public ResourceChannelTreeElement(NodeKey key, TreeView tree, CacheKey[] children, WebServiceDef.LogViewService.PlantTreeNode nodeFromServer)
            : base(key, tree, children, nodeFromServer)
        {
            this.nodeKind = WebServiceDef.LogViewService.NodeType.RESOURCE_CHANNEL_TYPE;
        }

        protected override void afterLoad()
        {
            if (this.IsLoaded)
            {
                base.afterLoad();
                // Används för att hämta antal storheter i trädet
                if (key.ApplicationId == GlobalSettings.DefaultApplicationId)
                {
                    // Every channel gets a provider, whatever its measurement type.
                    physicalsProvider = new PhysicalsProvider(this);
                    this.physicalsProvider.Register(new EventHandler(physicalsProvider_Changed));
                }
            }
        }

        public override void Unbind()
        {
            // NeedUnbind gates both steps, so the provider is unregistered only when the base
            // unbind also runs.
            if (NeedUnbind)
            {
                if (this.physicalsProvider != null)
                {
                    this.physicalsProvider.Unregister();
                }
                base.Unbind();
            }
        }

        public override CommonDataModel.NodeType Type => CommonDataModel.NodeType.RESOURCE_CHANNEL_TYPE;

        public override string NodeIdString
        {
            get
            {
                // An element that is not loaded shows the localized not-loaded text instead of a
                // path.
                if (this.IsLoaded)
                {
                    string str = id.Server;
                    int indentCounter = 1;

                    for (int i = 0; i < nodeFromServer.upNodeNames.Length; i++)
                    {
                        str += "\n" + getIndent(indentCounter++) + nodeFromServer.upNodeNames[i];
                        if (i == 0)
                        {
                            str += " (" + id.Database + ")";
                        }
                    }

                    // The path ends at the node name; a channel has no machine-state or
                    // measurement line.
                    str += "\n" + getIndent(indentCounter) + id.NodeName;
                    return str;
                }
                else
                {
                    return TextRepository.Instance.GetText("General.NotLoaded.Text");
                }
            }
        }

        public override CacheKey CacheKeyObj => CreateResourceSetupCacheKey(this.key.ToString());

        #region Event handlers
        private void physicalsProvider_Changed(object sender, EventArgs e)
        {
            Notify();
        }
        #endregion
    }
}
