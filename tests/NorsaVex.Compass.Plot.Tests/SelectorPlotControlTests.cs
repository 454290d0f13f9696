using NorsaVex.Compass.DataModel.Plot;
using Xunit;

namespace NorsaVex.Compass.Plot.Tests
{
    public class SelectorPlotControlTests
    {
        /// <summary>A plot without a selector measurement closes its selector plot without an error.</summary>
        [Fact]
        public void APlotWithoutASelectorMeasurementDisposes()
        {
            var control = new SelectorPlotControl();
            control.InitSelectorPlot(new PlotModel(), null, null);

            control.Dispose();

            Assert.True(control.IsDisposed);
        }
    }
}
