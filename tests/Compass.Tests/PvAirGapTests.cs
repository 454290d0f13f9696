using System.Linq;
using ChartFX.WinForms;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.Plot.Xplorer;
using Xunit;

namespace Compass.Tests
{
    /// <summary>The air gap window of a DC measurement.</summary>
    public partial class PluginHostTests
    {
        [Fact]
        public void Air_gap_window_draws_the_gap_values_over_time()
        {
            PlotXplorer sheet = OpenFromTree("/Plant1/1/8/1", "Air gap Xplorer");
            Assert.IsType<AirGapXplorer>(sheet);
            // Its toolbar holds the trend's commands, which the window enables after each redraw.
            Assert.NotNull(MainPlot(sheet).Commands[(int)PlotModel.plotCommands.toggleDeltadiffCursorCommand]);
            // The main plot draws the imported gap values 1..6 of the time range the selector chose.
            Assert.True(ShellTests.PumpUntil(() => Drawn(MainPlot(sheet)).Contains(6), ClientSeconds));
            Assert.Equal(1, Drawn(MainPlot(sheet)).Min());
            // A click on the time of the gap 4 draws it on the air gap chart beside: one sensor, at 0°, drawn at the radius
            // (twice the largest gap, 12) less the gap.
            Chart chart = MainPlot(sheet), airGap = Charts(sheet).Single(c => c.Name == "auxiliary");
            Click(chart, Enumerable.Range(0, chart.Data.Points).Where(p => chart.Data.Y[1, p] == 4).Select(p => chart.Data.X[1, p]).First() + 2);
            Assert.True(ShellTests.PumpUntil(() => airGap.Data.X[0, 0] == 8 && airGap.Data.Y[0, 0] == 0, ClientSeconds));
        }
    }
}
