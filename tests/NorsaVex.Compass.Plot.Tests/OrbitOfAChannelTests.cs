/*
 * Checks that OrbitData shows a DualTimeDisplay when the first node in the plot model is an
 * instrument channel rather than a measurement. Channel implements ITreeElement with fixed values:
 * its id has no measurement, and it has no parent, children or cache key. Its plot key is Srv/Db1
 * with the numbers 6, 3 and 1. The display is built from an empty plot table, so no data is given
 * for the channel.
 */
using System;
using System.Collections;
using ChartFX.WinForms;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.Plot.Displays;
using Xunit;
using CacheKey = NorsaVex.CompassCore.DataCollectorFacade.DataModel.CacheKey;
using NodeType = NorsaVex.Compass.CommonDataModel.NodeType;

namespace NorsaVex.Compass.Plot.Tests
{
    /// <summary>
    /// The orbit built for an instrument channel (as the online orbit window shows it first): a tree
    /// node that is no measurement, so its id has no measurement.
    /// </summary>
    public class OrbitOfAChannelTests
    {
        private class ChannelId : ITreeElementId
        {
            public string Server => "Srv";
            public string Database => "Db1";
            public string NodeName => "X";
            public bool Is6000Node => true;
            public string MachineStateName => "";
            public MeasurementId Measurement => null;
        }

        private class Channel : ITreeElement
        {
            /// <summary>
            /// Handlers are neither stored nor raised, so subscribing to Changed has no effect.
            /// </summary>
            public event EventHandler Changed { add { } remove { } }
            public bool IsLoaded => true;
            public ITreeElementId Id { get; } = new ChannelId();
            public bool IdValid => false;
            public CacheKey CacheKeyObj => null;
            public NodeType Type => NodeType.Instrument;
            public string NameInTree => "X";
            /// <summary>
            /// No extension is returned for any name, "plot" included, so the channel has no plot
            /// extension to read.
            /// </summary>
            public object GetExtension(string extension) => null;
            public NodeStateEnum NodeState => default(NodeStateEnum);
            public string NodeStateEnumString => "";
            public string NodeStateEnumStringDataCache => "";
            public CacheKey[] Children => null;
            public bool EnableStatus => true;
            public TrafficLightInfo TrafficLight => null;
            public string NodeIdString => "X";
            public string HeaderString => "X";
            public string SaveName => "X";
            public ITreeElement Parent => null;
            public NodeKey PlotKey => new NodeKey("Srv", "Db1", 6, 3, 1);
            public void Unbind() { }
            public void Dispose() { }
        }

        [Fact]
        public void AnOrbitIsBuiltWhenTheFirstShownNodeIsAChannel()
        {
            var settings = new PlotModel();
            settings.AddShowMeasurement(new ShowMeasurement(new Channel()));
            var driver = new ChartDriver(new Chart(), settings) { AuxDriver = new Orbit(new Chart(), settings) };

            Display display = new OrbitData(settings, new Hashtable()).Show(driver, false);

            // IsType demands the exact type, so a class derived from DualTimeDisplay would fail
            // this check.
            Assert.IsType<DualTimeDisplay>(display);
        }
    }
}
