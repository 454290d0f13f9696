/*
 * Represents a measurement node in the plant tree, labelled and plotted from the measurement type
 * that the loaded id carries. Once the element is loaded under the default application id,
 * computed, Dims, Cmm and correlation measurements get a PhysicalsProvider, and its change events
 * make the element call Notify. The provider adds a physical-parameter suffix to the tree name for
 * the first three kinds and feeds correlation plots through GetExtension. Unbind and Dispose both
 * unregister the provider, so its change events stop once the element is detached.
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
    class MeasurementTreeElement : TreeElement
    {
        /// <summary>
        /// Null until afterLoad creates it, and null for the measurement types that get no
        /// provider. It is only set through the PhysicalsProvider property, so a replaced provider
        /// is unregistered first.
        /// </summary>
        private PhysicalsProvider physicalsProvider;

        public MeasurementTreeElement(NodeKey key, TreeView tree, CacheKey[] children, WebServiceDef.LogViewService.PlantTreeNode nodeFromServer)
            : base(key, tree, children, nodeFromServer)
        {
            this.nodeKind = WebServiceDef.LogViewService.NodeType.MEASUREMENT_TYPE;
        }

        public override CommonDataModel.NodeType Type => CommonDataModel.NodeType.MEASUREMENT_TYPE;

        protected override void afterLoad()
        {
            // Nothing runs unless the element is loaded, not even base.afterLoad, because the
            // checks below read id.Measurement.Type.
            if (this.IsLoaded)
            {
                base.afterLoad();
                // Används för att hämta antal storheter i trädet
                if (key.ApplicationId == GlobalSettings.DefaultApplicationId)
                {
                    if (id.Measurement.Type.IsComputed || id.Measurement.Type.IsDims || id.Measurement.Type.IsCmm || id.Measurement.Type.IsCorrelation)
                    {
                        // Going through the property setter unregisters any provider from an
                        // earlier load before the new one is stored, so a repeated afterLoad
                        // leaves one live subscription.
                        PhysicalsProvider = new PhysicalsProvider(this);
                        this.PhysicalsProvider.Register(new EventHandler(physicalsProvider_Changed));
                    }
                }
            }
        }

        private PhysicalsProvider PhysicalsProvider
        {
            get { return this.physicalsProvider; }
            // Setting null is allowed and only unregisters the current provider.
            set
            {
                disposePhysicalsProvider();
                this.physicalsProvider = value;
            }
        }

        public override void Unbind()
        {
            // The provider is unregistered only together with the base unbind, when NeedUnbind
            // says this element still needs it.
            if (NeedUnbind)
            {
                if (this.PhysicalsProvider != null)
                {
                    this.PhysicalsProvider.Unregister();
                }
                base.Unbind();
            }
        }

        public override string NameInTree
        {
            get
            {
                if (id.Measurement == null) return string.Empty;

                // Correlation measurements also own a provider but get no suffix, because
                // GetExtension uses their physicals instead. Until the provider reports IsLoaded,
                // the plain name is shown: measurement M1 reads "M1" first and "M1 (P)" once
                // parameter P is known.
                if (id.Measurement.Type.IsComputed || id.Measurement.Type.IsDims || id.Measurement.Type.IsCmm)
                {
                    if (this.PhysicalsProvider != null && this.PhysicalsProvider.IsLoaded)
                    {
                        return id.Measurement?.ToString() + " (" + this.PhysicalsProvider.Physicals.PhysicalParameter + ")";
                    }
                }

                return id.Measurement.ToString();
            }
        }

        public override string HeaderString
        {
            get
            {
                // Empty while the measurement or its type is still unknown.
                if (Id.Measurement?.Type == null) return string.Empty;

                // With a machine state the header joins the node name, the machine state text
                // looked up for this key on the plot key's server, and the measurement name, with
                // backslashes between them.
                if (Id.Measurement.Type.HasMachineState)
                {
                    return Id.NodeName + "\\" + MachineState.Instance.AsString(this.key.MachineState, PlotKey.Server) + "\\" + id.Measurement?.ToString();
                }

                return Id.NodeName + " \\" + id.Measurement?.ToString();
            }
        }

        public override string NodeIdString
        {
            get
            {
                // For example, server S, upNodeNames [A, B], database D and node N with no machine
                // state give S, then A (D) at indent 1, B at indent 2, N at indent 3 and the tree
                // name at indent 4, each on its own line.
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

                    str += "\n" + getIndent(indentCounter++) + id.NodeName;
                    // The machine state name takes its own line and pushes the tree name one
                    // indent deeper.
                    if (id.Measurement.Type.HasMachineState)
                    {
                        str += "\n" + getIndent(indentCounter++) + id.MachineStateName;
                    }
                    str += "\n" + getIndent(indentCounter) + NameInTree;
                    return str;
                }
                else
                {
                    return TextRepository.Instance.GetText("General.NotLoaded.Text");
                }
            }
        }

        /// <summary>
        /// The inherited separator div comes before the database, node id, machine state and setup
        /// number, so the name starts with a separator.
        /// </summary>
        public override string SaveName => div + this.id.Database + div
                                                                  + key.NodeId.ToString() + div
                                                                  + key.MachineState.ToString() + div
                                                                  + key.SetupNo.ToString();


        public override object GetExtension(string extension)
        {
            if (extension == "plot")
            {
                // An unknown type yields a plain plot extension, so the correlation check below
                // never reads a null type.
                if (id.Measurement?.Type == null) return new PlotExtension(this);

                // The physicals go to the plot only for correlation measurements whose provider
                // exists, and that needs an element loaded under the default application id.
                if (!id.Measurement.Type.IsCorrelation || this.PhysicalsProvider == null)
                {
                    return new PlotExtension(this);
                }
                else
                {
                    return new PlotExtension(this, this.PhysicalsProvider.Physicals);
                }
            }

            if (extension == "MoD")
            {
                return GetMoDExtension();
            }

            return base.GetExtension(extension);
        }


        #region Dispose
        /// <summary>
        /// The provider is unregistered before the base class disposes its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            disposePhysicalsProvider();

            // Dispose this class's resources.
            base.Dispose(disposing);
        }


        private void disposePhysicalsProvider()
        {
            if (this.PhysicalsProvider != null)
            {
                this.PhysicalsProvider.Unregister();
            }

        }
        #endregion

        #region Event handlers
        /// <summary>
        /// Provider changes are passed on through Notify, so the element's listeners learn that
        /// NameInTree may now carry the physical parameter.
        /// </summary>
        private void physicalsProvider_Changed(object sender, EventArgs e)
        {
            Notify();
        }
        #endregion
    }
}
