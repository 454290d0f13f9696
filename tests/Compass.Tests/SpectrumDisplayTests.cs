using System.Linq;
using ChartFX.WinForms;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.Plot.Xplorer;
using Xunit;

namespace Compass.Tests
{
    public partial class PluginHostTests
    {
        /// <summary>The spectrum window's display drop-down: from the waterfall and from Campbell, single brings the spectrum back.</summary>
        [Fact]
        public void Spectrum_window_comes_back_to_the_single_display_from_waterfall_and_Campbell()
        {
            PlotXplorer sheet = OpenFromTree("/Plant1/1/8/2");
            Chart chart = MainPlot(sheet);
            Assert.True(ShellTests.PumpUntil(() => Drawn(MainPlot(sheet)).Contains(2), ClientSeconds));
            // The waterfall's 60 rows, then Campbell's lines of the spectra over their times.
            foreach (var display in new[] { System.Tuple.Create<int, System.Func<bool>>(1, () => chart.Data.Series == 60), System.Tuple.Create<int, System.Func<bool>>(2, () => Drawn(chart).Any(v => v > 1e9)) })
            {
                PickDisplay(chart, display.Item1);
                Assert.True(ShellTests.PumpUntil(display.Item2, ClientSeconds));
                // Single: the newest spectrum again (0.1 with its peak 2).
                PickDisplay(chart, 0);
                Assert.True(ShellTests.PumpUntil(() => sheet.Settings.PlotMode == PlotModel.PlotModes.Spectrum && chart.Data.Series < 60 && Drawn(chart).Contains(2), ClientSeconds));
            }
            CloseSheet(sheet);
        }
    }
}
