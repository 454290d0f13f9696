/*
 * Gives plot tests a measurement tree node that returns the object it was built with as its "plot"
 * extension and null for any other name. Every other member is a constant. Its id names server
 * Srv, database Db1 and node M, with no measurement, and its plot key is Srv/Db1 with 6, 3 and 2.
 * Changed keeps no handlers.
 */
using System;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataModel;
using CacheKey = NorsaVex.CompassCore.DataCollectorFacade.DataModel.CacheKey;
using NodeType = NorsaVex.Compass.CommonDataModel.NodeType;

namespace NorsaVex.Compass.Plot.Tests
{
    /// <summary>A measurement node of a plot, with the plot extension given to it (or none).</summary>
    internal class PlotNode : ITreeElement
    {
        /// <summary>
        /// May be null, the default, in which case GetExtension("plot") also returns null.
        /// </summary>
        private readonly object plotExtension;

        public PlotNode(object plotExtension = null)
        {
            this.plotExtension = plotExtension;
        }

        private class NodeId : ITreeElementId
        {
            public string Server => "Srv";
            public string Database => "Db1";
            public string NodeName => "M";
            public bool Is6000Node => true;
            public string MachineStateName => "";
            public MeasurementId Measurement => null;
        }

        public event EventHandler Changed { add { } remove { } }
        public bool IsLoaded => true;
        public ITreeElementId Id { get; } = new NodeId();
        public bool IdValid => false;
        public CacheKey CacheKeyObj => null;
        public NodeType Type => NodeType.Measurement;
        public string NameInTree => "M";
        /// <summary>
        /// The name is compared exactly, case included.
        /// </summary>
        public object GetExtension(string extension) => extension == "plot" ? plotExtension : null;
        public NodeStateEnum NodeState => default(NodeStateEnum);
        public string NodeStateEnumString => "";
        public string NodeStateEnumStringDataCache => "";
        public CacheKey[] Children => null;
        public bool EnableStatus => true;
        public TrafficLightInfo TrafficLight => null;
        public string NodeIdString => "M";
        public string HeaderString => "M";
        public string SaveName => "M";
        public ITreeElement Parent => null;
        /// <summary>
        /// A new NodeKey is built on every read, so two reads give separate objects.
        /// </summary>
        public NodeKey PlotKey => new NodeKey("Srv", "Db1", 6, 3, 2);
        public void Unbind() { }
        public void Dispose() { }
    }
}
