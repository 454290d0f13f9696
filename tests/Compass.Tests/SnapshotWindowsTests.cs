using System.Linq;
using ChartFX.WinForms;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.Plot.Xplorer;
using Xunit;

namespace Compass.Tests
{
    /// <summary>Snapshots of the measurement list in the plot windows beside the trend.</summary>
    public partial class PluginHostTests
    {
        [Fact]
        public void Vector_and_air_gap_snapshots_draw_over_the_scalar_axis()
        {
            foreach (var window in new[] { new[] { "/Plant1/3/8/1", "Vector Xplorer" }, new[] { "/Plant1/1/8/1", "Air gap Xplorer" } })
            {
                PlotXplorer sheet = OpenFromTree(window[0], window[1]);
                Chart chart = MainPlot(sheet);
                Assert.True(ShellTests.PumpUntil(() => Curves(chart).Any(), ClientSeconds));
                int live = Curves(chart).Count();

                // Snapshot > Save (named), then Snapshot > Load (picked) from the measurement list, as in the trend.
                var list = Controls(sheet).OfType<NorsaVex.Compass.Plot.DisplayedMeasurements>().Single();
                RightClickFirst(list);
                SaveAndLoadSnapshot(list);
                Assert.True(sheet.Settings.ShowMeasurements[0].ShowSnapShot);

                // The snapshot, a profile over the selector's values, draws its own curve over the scalar axis, among the live values.
                Press(chart, PlotModel.plotCommands.vsScalar);
                Assert.Equal(live + 1, Curves(chart).Count());
                int snapshot = Curves(chart).Last();
                var drawn = Curves(chart).Where(c => c != snapshot).SelectMany(c => Enumerable.Range(0, chart.Data.Points).Select(p => chart.Data[c, p])).ToList();
                Assert.All(Enumerable.Range(0, chart.Data.Points).Select(p => chart.Data[snapshot, p]).Where(v => v != Chart.Hidden), v => Assert.Contains(v, drawn));
                Press(chart, PlotModel.plotCommands.vsTime);
                CloseSheet(sheet);
            }
        }
    }
}
