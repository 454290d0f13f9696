using System;
using System.Linq;
using System.Windows.Forms;
using ChartFX.WinForms;
using NorsaVex.Compass;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.Plot;
using NorsaVex.Compass.Plot.Xplorer;
using Xunit;

namespace Compass.Tests
{
    /// <summary>The selector's context menu: its time items and the synchronization of the windows' selectors.</summary>
    public partial class PluginHostTests
    {
        [Fact]
        public void Selector_menu_sets_the_time_and_shows_the_last_day_under_live_display_sync()
        {
            PlotXplorer trend = OpenFromTree("/Plant1/1/8/1");
            Assert.True(ShellTests.PumpUntil(() => Drawn(MainPlot(trend)).Contains(6), ClientSeconds));
            PlotXplorer spectrum = OpenFromTree("/Plant1/1/8/2");
            Assert.True(ShellTests.PumpUntil(() => Drawn(MainPlot(spectrum)).Contains(2), ClientSeconds));

            // Setup time: the time set in its dialog (3.5 h to 1.5 h ago) is the new
            // selection, and the trend draws the values of that time (4 and 5, after the 3 held from before it).
            DateTime start = DateTime.Now.AddHours(-3.5), end = DateTime.Now.AddHours(-1.5);
            using (AnswerDialog(dialog => { ((PlotTimeSelect)dialog).StartTime = start; ((PlotTimeSelect)dialog).EndTime = end; }))
                SelectorMenu(trend, "Plot.SetupTime.Text").PerformClick();
            Assert.Equal(UnixTime.FromDateTime(start), trend.Settings.DeltaUnixStartTime, 0);
            Assert.Equal(UnixTime.FromDateTime(end), trend.Settings.DeltaUnixEndTime, 0);
            Assert.True(ShellTests.PumpUntil(() => Drawn(MainPlot(trend)).Distinct().OrderBy(v => v).SequenceEqual(new double[] { 3, 4, 5 }), ClientSeconds));

            // Under live display synchronization (a toolbar command) the windows' selectors stay apart: Show last > day
            // moves the trend's selection to the last day, and the spectrum window keeps its own.
            DateTime spectrumStart = spectrum.Settings.SelectorStartTime;
            SynchronizationServer.Instance.ActivateLiveDisplaySynchronization(this, EventArgs.Empty);
            try
            {
                ((ToolStripMenuItem)SelectorMenu(trend, "Plot.MainShowLast.Text")).DropDownItems["OneDay"].PerformClick();
            }
            finally
            {
                SynchronizationServer.Instance.DeactivateSynchronization(this, EventArgs.Empty);
            }
            Assert.InRange(trend.Settings.DeltaUnixEndTime - trend.Settings.DeltaUnixStartTime, 86400, 86400 * 1.2);
            Assert.Equal(spectrumStart, spectrum.Settings.SelectorStartTime);
        }

        /// <summary>The item of the selector's context menu, opened with the mouse on the selector.</summary>
        private static ToolStripItem SelectorMenu(PlotXplorer sheet, string textKey)
        {
            ContextMenuStrip menu = Controls(sheet).Select(c => c.ContextMenuStrip).First(m => m != null && m.Items.ContainsKey("scalarDataExportMenu"));
            Chart selector = Charts(sheet).Single(c => c.Name == "Selector");
            selector.Refresh();
            MouseTo(selector, new System.Drawing.Point(selector.AxisX.ValueToPixel((selector.AxisX.Min + selector.AxisX.Max) / 2), selector.AxisY.ValueToPixel((selector.AxisY.Min + selector.AxisY.Max) / 2)));
            menu.Show(sheet, System.Drawing.Point.Empty);
            menu.Close();
            ToolStripItem item = menu.Items.Cast<ToolStripItem>().Single(i => i.Text == TextRepository.Instance.GetText(textKey));
            Assert.True(item.Available);
            return item;
        }
    }
}
