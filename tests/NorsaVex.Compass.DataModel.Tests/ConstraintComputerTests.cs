/*
 * Checks that a ConstraintComputer built with a time difference of 0 gives back both points of the
 * one series added to it. Node makes a measurement tree element from a server node and takes its
 * "plot" extension, which is both the key the series is added under and the key it is read back
 * by. Point makes a point at a given x whose three values are all 1.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.WebServiceDef.LogViewService;
using Xunit;

namespace NorsaVex.Compass.DataModel.Tests
{
    /// <summary>
    /// The time synchronous series a constrained trend plot draws.
    /// </summary>
    public class ConstraintComputerTests
    {
        private static PlotExtension Node(string nodeKey)
        {
            var fromServer = new PlantTreeNode
            {
                nodeName = "Flow", nodeKey = nodeKey, kind = WebServiceDef.LogViewService.NodeType.Measurement, nodeLine = NodeLine.COMPUTED,
                measNode = new MeasurementNode { measName = MeasName.OverallValues, monExt = MonExt.Natural, nodeLine = NodeLine.COMPUTED }
            };
            Type type = typeof(ITreeElement).Assembly.GetType("NorsaVex.Compass.DataModel.MeasurementTreeElement");
            var element = (ITreeElement)Activator.CreateInstance(type, new NodeKey(GlobalSettings.SetupApplicationId, nodeKey), null, null, fromServer);
            return (PlotExtension)element.GetExtension("plot");
        }

        private static IScalarPoint Point(double x)
        {
            return new DefaultScalarPoint(x, new MeasurementValue(1), new MeasurementValue(1), new MeasurementValue(1));
        }

        [Fact]
        public void A_time_difference_of_zero_keeps_every_point_of_a_series()
        {
            PlotExtension node = Node("srv/Db1/6/3/1");
            var computer = new ConstraintComputer(0.0);
            computer.AddMeasurement(node, new ScalarDataWrapper(null) { List = new ArrayList { Point(1.0), Point(2.0) } });

            // Runs on the thread pool and waits at most 5000 ms, so a call that never returns
            // fails the assertion below instead of stalling the whole test run.
            Task<IScalarData> constrained = Task.Run(() => computer.GetConstrainedMeasurement(node));

            Assert.True(constrained.Wait(5000));
            Assert.Equal(2, constrained.Result.Count);
        }
    }
}
