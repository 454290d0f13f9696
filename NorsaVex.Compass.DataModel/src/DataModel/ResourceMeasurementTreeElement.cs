/*
 * A measurement node under a resource, and the base of the online orbit element. Once loaded under
 * the default application id, computed, Dims, Cmm and correlation measurements get a
 * PhysicalsProvider whose changes call Notify, but the provider changes neither the tree name nor
 * the plot. The path text has a one-line form for safety-system keys. The save name and the
 * resource-setup cache key are built from the node key.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;

using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataModel.Plot;

using NorsaVex.CompassCore.DataCollectorFacade.DataModel;

namespace NorsaVex.Compass.DataModel
{
    [Serializable]
    class ResourceMeasurementTreeElement : TreeElement
    {
        private PhysicalsProvider physicalsProvider;
        public ResourceMeasurementTreeElement(NodeKey key, TreeView tree, CacheKey[] children, WebServiceDef.LogViewService.PlantTreeNode nodeFromServer)
            : base(key, tree, children, nodeFromServer)
        {
            this.nodeKind = WebServiceDef.LogViewService.NodeType.MEASUREMENT_TYPE;
        }

        public override CommonDataModel.NodeType Type => CommonDataModel.NodeType.RESOURCE_MEASUREMENT_TYPE;

        protected override void afterLoad()
        {
            if (this.IsLoaded)
            {
                base.afterLoad();
                // Används för att hämta antal storheter i trädet
                if (key.ApplicationId == GlobalSettings.DefaultApplicationId)
                {
                    // The provider only passes change events on as Notify here; neither NameInTree
                    // nor GetExtension reads its physicals.
                    if (id.Measurement.Type.IsComputed || id.Measurement.Type.IsDims || id.Measurement.Type.IsCmm || id.Measurement.Type.IsCorrelation)
                    {
                        this.physicalsProvider = new PhysicalsProvider(this);
                        this.physicalsProvider.Register(new EventHandler(physicalsProvider_Changed));
                    }
                }
            }
        }

        public override void Unbind()
        {
            if (NeedUnbind)
            {
                if (this.physicalsProvider != null)
                {
                    this.physicalsProvider.Unregister();
                }
                base.Unbind();
            }
        }

        public override string NameInTree
        {
            get
            {
                // Empty until the id carries a measurement.
                if (id.Measurement == null) return String.Empty;
                return id.Measurement.ToString();
            }
        }

        public override string NodeIdString
        {
            get
            {
                if (this.IsLoaded)
                {
                    string str = id.Server;
                    int indentCounter = 1;

                    // For a safety-system key with exactly one ancestor the text is a single line,
                    // "ancestor: node", without server, database or measurement; ancestor A and
                    // node N give "A: N".
                    if (CompassData.SafetySystem(this.key) && this.nodeFromServer.upNodeNames.Length == 1)
                    {
                        str = nodeFromServer.upNodeNames[0] + ": " + id.NodeName;
                    }
                    else
                    {
                        // Otherwise the path lists the server, the ancestors with the database
                        // after the first, the node name, an optional machine state name, then the
                        // measurement name, each one indent deeper.
                        for (int i = 0; i < nodeFromServer.upNodeNames.Length; i++)
                        {
                            str += "\n" + getIndent(indentCounter++) + nodeFromServer.upNodeNames[i];
                            if (i == 0)
                            {
                                str += " (" + id.Database + ")";
                            }
                        }

                        str += "\n" + getIndent(indentCounter++) + id.NodeName;
                        if (id.Measurement.Type.HasMachineState)
                        {
                            str += "\n" + getIndent(indentCounter++) + id.MachineStateName.ToString();
                        }

                        str += "\n" + getIndent(indentCounter) + NameInTree;
                    }

                    return str;
                }
                else
                {
                    return TextRepository.Instance.GetText("General.NotLoaded.Text");
                }
            }
        }

        /// <summary>
        /// Built like MeasurementTreeElement's save name but with the application id as the first
        /// field, so one node under two applications saves under two names.
        /// </summary>
        public override string SaveName => div + this.key.ApplicationId + div
                                                                        + this.id.Database + div
                                                                        + this.key.NodeId.ToString() + div
                                                                        + this.key.MachineState.ToString() + div
                                                                        + this.key.SetupNo.ToString();

        public override CacheKey CacheKeyObj => CreateResourceSetupCacheKey(this.key.ToString());

        public override object GetExtension(string extension)
        {
            if (extension == "plot")
            {
                // The plot extension always comes without physicals, even for correlation
                // measurements.
                return new PlotExtension(this);
            }

            return base.GetExtension(extension);
        }

        #region Event handlers
        private void physicalsProvider_Changed(object sender, EventArgs e)
        {
            Notify();
        }
        #endregion

    }
}
