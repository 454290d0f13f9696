using System;
using System.Linq;
using ChartFX.WinForms;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.Plot.Xplorer;
using Xunit;

namespace Compass.Tests
{
    public partial class PluginHostTests
    {
        /// <summary>
        /// The toolbar buttons of the trend and spectrum windows: grid, limit and trend cursors, last valid data,
        /// the spectrum's cut cursor (its trend of the cut band) and compression drop-down.
        /// </summary>
        [Fact]
        public void Toolbar_shows_grid_cursors_last_valid_data_and_compression()
        {
            PlotXplorer spectrum = OpenFromTree("/Plant1/1/8/2");
            Chart chart = MainPlot(spectrum);
            Assert.True(ShellTests.PumpUntil(() => Drawn(MainPlot(spectrum)).Contains(2), ClientSeconds));
            ShowsGridAndLimits(spectrum, chart);
            // The cut cursor's trend draws the band's value (lines 1 and 2: 2 and 0.1) over the spectra's times.
            Press(chart, PlotModel.plotCommands.toggleCutCursorCommand);
            Chart trend = Charts(spectrum).Single(c => c.Name == "trend");
            Assert.True(ShellTests.PumpUntil(() => trend.Visible && Drawn(trend).Any(v => v > 2 && v < 2.01), ClientSeconds));
            Press(chart, PlotModel.plotCommands.toggleCutCursorCommand);
            // Compression of the spectra's line 3 (0.1, 0.3, 0.2): min hold, the newest (single), max hold.
            foreach (var pick in new[] { Tuple.Create(1, 0.1), Tuple.Create(2, 0.2), Tuple.Create(0, 0.3) })
            {
                PickDisplay(chart, pick.Item1, PlotModel.plotCommands.cmdCompressionContainer);
                Assert.True(ShellTests.PumpUntil(() => Enumerable.Range(0, chart.Data.Points).Select(p => chart.Data[0, p]).Where(v => v != Chart.Hidden).Max(v => v < 1 ? v : 0) == (float)pick.Item2, ClientSeconds));
            }

            // The trend window, opened beside the spectrum window.
            PlotXplorer sheet = OpenFromTree("/Plant1/1/8/1");
            chart = MainPlot(sheet);
            Assert.True(ShellTests.PumpUntil(() => Drawn(MainPlot(sheet)).Contains(6), ClientSeconds));
            ShowsGridAndLimits(sheet, chart);
            // The trend cursor's readout shows its two positions and the trend between them.
            Press(chart, PlotModel.plotCommands.toggleTrendCursorCommand);
            Assert.True(ShellTests.PumpUntil(() => sheet.Controls.Find("trendReadout", true)[0].Visible && ReadOut(sheet, "trendReadout").Count > 3, ClientSeconds));
            Press(chart, PlotModel.plotCommands.toggleTrendCursorCommand);
            // With the selector moved back to a time without values, last valid data brings the values 1..6 back
            // (and tells the spectrum window, which does not synchronize, of the trend's new time range).
            sheet.Settings.SelectorStartTime = sheet.Settings.SelectorStartTime.AddDays(-40);
            sheet.Settings.SelectorEndTime = sheet.Settings.SelectorEndTime.AddDays(-40);
            sheet.Settings.raisePlotModelChanged(PlotModel.plotCommands.selectTimerangeChanged);
            Assert.True(ShellTests.PumpUntil(() => !Drawn(MainPlot(sheet)).Contains(6), ClientSeconds));
            Press(chart, PlotModel.plotCommands.toggleShowLastValidDataCommand);
            Assert.True(ShellTests.PumpUntil(() => Drawn(MainPlot(sheet)).Contains(6), ClientSeconds));
        }

        /// <summary>The grid button shows and hides the grid; the limit cursor's readout reads the channel's limit band.</summary>
        private static void ShowsGridAndLimits(PlotXplorer sheet, Chart chart)
        {
            foreach (bool shown in new[] { true, false })
            {
                Press(chart, PlotModel.plotCommands.toggleGridCommand);
                Assert.Equal(shown, chart.AxisX.Grids.Major.Visible);
                Assert.Equal(shown, chart.AxisY.Grids.Major.Visible);
            }
            if (!sheet.Settings.LimitCursor)
                Press(chart, PlotModel.plotCommands.toggleLimitCursorCommand);
            Assert.True(ShellTests.PumpUntil(() => sheet.Controls.Find("limitReadout", true)[0].Visible
                && new[] { "5.500", "4.500", "3.000", "0.800", "0.500" }.All(v => ReadOut(sheet, "limitReadout").Any(l => l.StartsWith(v))), ClientSeconds));
            Press(chart, PlotModel.plotCommands.toggleLimitCursorCommand);
        }
    }
}
