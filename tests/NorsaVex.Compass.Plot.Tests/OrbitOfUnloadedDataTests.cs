using System.Collections;
using System.Runtime.Serialization;
using ChartFX.WinForms;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.Plot.Axes;
using NorsaVex.Compass.Plot.Displays;
using NorsaVex.Compass.PlotInternals;
using NorsaVex.Compass.WebServiceDef.PlotServer;
using Xunit;

namespace NorsaVex.Compass.Plot.Tests
{
    /// <summary>
    /// The online orbit's display of a plot whose waveform has not come yet (no samples) or has no data.
    /// </summary>
    public class OrbitOfUnloadedDataTests
    {
        private static Display Show(IScalarData data, out PlotNode node)
        {
            // A plot extension whose node is never read: an unloaded plot needs no measurement type.
            node = new PlotNode(FormatterServices.GetUninitializedObject(typeof(PlotExtension)));
            var settings = new PlotModel();
            settings.AddShowMeasurement(new ShowMeasurement(node));
            var driver = new ChartDriver(new Chart(), settings) { AuxDriver = new Orbit(new Chart(), settings) };
            var plotArray = new Hashtable { { node, new OrbitPlot(data, new Yaxis() { DisplayNumber = 0 }, new Yaxis()) } };

            return new OrbitData(settings, plotArray).Show(driver, new EmptyCollection(), null);
        }

        [Fact]
        public void AWaveformWithoutSamplesIsOverlaidAsAnEmptyPlot()
        {
            Display display = Show(new DualTime(new Dut()), out PlotNode node);

            IScalarPlot overlay = display.OverlayGet(node);
            Assert.NotNull(overlay);
            Assert.False(overlay.Displayable);
        }

        [Fact]
        public void APlotWithoutDataIsOverlaidAsAnEmptyPlot()
        {
            Display display = Show(null, out PlotNode node);

            Assert.False(display.OverlayGet(node).Displayable);
        }
    }
}
