using System;
using NorsaVex.Compass.WebServiceDef.LogViewService;
using NorsaVex.Compass.DataCollector;
using NorsaVex.Compass.CommonDataModel;
using log4net;
using NodeType = NorsaVex.Compass.WebServiceDef.LogViewService.NodeType;

namespace NorsaVex.Compass.DataModel.Plot
{
    /// <summary>
    /// Provides plot related properties of a tree element.
    /// </summary>
    public class PlotExtension
    {
        static readonly ILog log = LogManager.GetLogger(typeof(PlotExtension));
        TreeElement node;
        MeasurementPhysicalsEx details;

        /// <summary>
        /// Gets the measurement type of the node.
        /// </summary>
        /// <returns>The measurement type used for plotting.</returns>
        public MeasurementType MeasType
        {
            get
            {
                // OverAll nodes ignore measNode and always use OverallValues, Natural and
                // continuous.
                if (nodeFromServer.kind == NodeType.OverAll)
                    return new MeasurementType(MachineState.Instance.AsEnum(key.MachineState), MeasName.OverallValues, MonExt.Natural, true, nodeFromServer.nodeLine);

                return new MeasurementType(MachineState.Instance.AsEnum(key.MachineState), PlotAxisMeasName, nodeFromServer.measNode.monExt, nodeFromServer.measNode.continuous, nodeFromServer.measNode.nodeLine);
            }
        }

        /// <summary>
        /// details stays null here, so MeasType must not be read for a from6000 node built this
        /// way.
        /// </summary>
        internal PlotExtension(TreeElement node)
        {
            this.node = node;
        }

        internal PlotExtension(TreeElement node, MeasurementPhysicalsEx details)
        {
            this.node = node;
            this.details = details;
        }

        /// <summary>
        /// Serves as a hash function for a particular type. 
        /// </summary>
        public override int GetHashCode()
        {
            // Hashing and Equals use only PlotKey, so extensions of different nodes with equal
            // keys are equal.
            return key.GetHashCode();
        }

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>.
        /// </summary>
        /// <returns>
        /// true if the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>; otherwise, false.
        /// </returns>
        /// <param name="obj">The <see cref="T:System.Object"/> to compare with the current <see cref="T:System.Object"/>.</param>
        /// <filterpriority>2</filterpriority>
        public override bool Equals(object obj)
        {
            if (!(obj is PlotExtension))
                return false;

            return key.Equals((obj as PlotExtension).key);
        }

        #region Plot properties(key...)
        NodeKey key
        {
            get
            {
                return node.PlotKey;
            }
        }

        PlantTreeNode nodeFromServer
        {
            get
            {
                return node.nodeFromServer;
            }
        }

        MeasName PlotAxisMeasName
        {
            get
            {
                // For from6000 the axis name comes from details, not from the server node.
                if (nodeFromServer.measNode.measName == MeasName.from6000)
                    return details.MonitoredMeasName;
                return nodeFromServer.measNode.measName;
            }
        }
        #endregion
    }
}
