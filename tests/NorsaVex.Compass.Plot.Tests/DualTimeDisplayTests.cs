/*
 * Checks the dual time displays that feed an orbit: which y axis each pane gets when there are two
 * orbits, and the cursor readout near the end of the samples. Both tests use ten samples whose x
 * and all three values equal the index 0..9. They also share a ChartDriver whose AuxDriver is an
 * Orbit, and a TimeH x axis of 5 points.
 */
using System.Collections.Generic;
using ChartFX.WinForms;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.Plot.Displays;
using NorsaVex.Compass.WebServiceDef.LogViewService;
using Xunit;
using PlotAxis = NorsaVex.Compass.Plot.Axis;
using MachineState = NorsaVex.Compass.WebServiceDef.LogViewService.MachineState;

namespace NorsaVex.Compass.Plot.Tests
{
    /// <summary>The dual time (orbit) displays: the cursor readout at the end of the samples, and the panes.</summary>
    public class DualTimeDisplayTests
    {
        [Fact]
        public void WithTwoOrbitsEachXChannelPaneTakesItsXChannelAxis()
        {
            var points = new List<IScalarPoint>();
            for (int i = 0; i < 10; i++)
            {
                var v = new MeasurementValue((float)i);
                points.Add(new DefaultScalarPoint(i, v, v, v));
            }
            IScalarData data = new CompensatedVectorCollection(points);
            var settings = new PlotModel();
            var driver = new ChartDriver(new Chart(), settings) { AuxDriver = new Orbit(new Chart(), settings) };
            var display = new DualTimeMultiDisplay(driver, data, PlotAxis.CreateXaxis(Xtype.TimeH, 5), new SensorAngles(settings));
            var meas = new MeasurementType(MachineState.XPRUNNING, MeasName.XPDC, MonExt.XPMERESTRICTED, false, NodeLine.XPONLINE);
            var physicals = new MeasurementPhysicalsEx(new NodeDetailsEx3(), "k", "Compass");
            var xChannels = new List<IYaxis>();
            // Y and X axes are created separately, so each is a distinct object that Assert.Same
            // can tell apart, even though the Y and X of one orbit share the display number n.
            for (int n = 0; n < 2; n++)
            {
                IYaxis yChannel = PlotAxis.CreateYaxis(meas, physicals, false, new ScaleSize(0, 9), n, true);
                IYaxis xChannel = PlotAxis.CreateYaxis(meas, physicals, false, new ScaleSize(0, 9), n, true);
                xChannels.Add(xChannel);
                display.OverlayAdd(new PlotNode(), new OrbitPlot(data, yChannel, xChannel) { Displayable = true });
            }

            display.Refresh();

            // Panes run Y, X per orbit.
            Assert.Same(xChannels[0], driver.Setup.Panes[1].PaneSetup.yaxis);
            // With panes running Y, X per orbit, orbit 0 takes panes 0 and 1 and orbit 1 takes
            // panes 2 and 3, so the X axes sit at indices 1 and 3.
            Assert.Same(xChannels[1], driver.Setup.Panes[3].PaneSetup.yaxis);
        }

        [Fact]
        public void ACursorThatRoundsPastTheLastSampleDoesNotThrow()
        {
            var points = new List<IScalarPoint>();
            for (int i = 0; i < 10; i++)
            {
                var v = new MeasurementValue((float)i);
                points.Add(new DefaultScalarPoint(i, v, v, v));
            }
            var settings = new PlotModel();
            var driver = new ChartDriver(new Chart(), settings) { AuxDriver = new Orbit(new Chart(), settings) };
            var display = new DualTimeDisplay(driver, new CompensatedVectorCollection(points), PlotAxis.CreateXaxis(Xtype.TimeH, 5), new SensorAngles(settings));

            // 9.6 lies inside the 10 samples but rounds to 10: the readout of an out-of-range index.
            Assert.Equal(string.Empty, display.GetXLabel(9.6));
            // At an index past the samples, the readout gives 0 and an empty label instead of
            // throwing; 8.4 rounds down to 8, which lies inside, and gives that sample's x of 8.
            Assert.Equal(0, display.GetXvalue(9.6));
            Assert.Equal(8, display.GetXvalue(8.4));
        }
    }
}
