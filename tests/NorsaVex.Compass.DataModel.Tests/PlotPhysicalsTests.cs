/*
 * Checks that orbit initialisation of PlotPhysicals ends when the Y channel named by the X
 * measurement is neither cached nor reachable: the finished callback fires once and Available
 * stays false. The X physicals are put in DataCache under the key built from
 * MeasurementPhysicalsEx and the measurement's key string. Nothing is inserted for the Y channel
 * key "orbit-srv/Db1/7".
 */
using System;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataCollector.DataCollector;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.Plot;
using NorsaVex.Compass.WebServiceDef.LogViewService;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using Xunit;

namespace NorsaVex.Compass.DataModel.Tests
{
    /// <summary>
    /// The physicals of an orbit's X measurement and of the Y channel that they name.
    /// </summary>
    public class PlotPhysicalsTests
    {
        [Fact]
        public void Orbit_physicals_whose_Y_channel_is_not_cached_finish_loading()
        {
            // No connection serves "orbit-srv", so the Y channel cannot be fetched.
            if (DataModelSubsystem.ConnectionService == null)
                DataModelSubsystem.ConnectionService = new ConnectionService();
            var key = new NodeKey(GlobalSettings.SetupApplicationId, "orbit-srv/Db1/6/3/1");
            var fromServer = new PlantTreeNode
            {
                nodeName = "X", nodeKey = key.ToString(), fatherKey = "orbit-srv/Db1/6/3", kind = WebServiceDef.LogViewService.NodeType.Measurement,
                measNode = new MeasurementNode { measName = MeasName.OverallValues, monExt = MonExt.Natural }
            };
            Type type = typeof(ITreeElement).Assembly.GetType("NorsaVex.Compass.DataModel.MeasurementTreeElement");
            var measurement = (ITreeElement)Activator.CreateInstance(type, key, null, null, fromServer);
            DataCache.Insert(new CacheKey(typeof(MeasurementPhysicalsEx), key.ToString()),
                new MeasurementPhysicalsEx(new NodeDetailsEx3 { YChannelKey = "orbit-srv/Db1/7" }, key.ToString(), GlobalSettings.DefaultApplicationId));

            var physicals = new PlotPhysicals(measurement);
            int finished = 0;
            physicals.RegisterForFinished((sender, e) => finished++);
            physicals.StartInititalizationOrbit();

            // Counted right after the start call with no wait, so the finished callback must be
            // raised before StartInititalizationOrbit returns; a count of 2 would mean it fired
            // twice.
            Assert.Equal(1, finished);
            Assert.False(physicals.Available);
        }
    }
}
