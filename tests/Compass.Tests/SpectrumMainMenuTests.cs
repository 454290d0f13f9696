/*
 * Runs the spectrum sheet's main plot through its context menu. The test opens a tree node, waits
 * for bar 2 to be drawn, and clicks the bar to get a Hz readout. It then toggles the Hz/CPM item
 * twice, and after each toggle it checks the x-axis title and clicks bar 2 again to check the
 * readout.
 */
using System.Linq;
using System.Windows.Forms;
using ChartFX.WinForms;
using NorsaVex.Compass;
using NorsaVex.Compass.Plot.Xplorer;
using Xunit;

namespace Compass.Tests
{
    public partial class PluginHostTests
    {
        /// <summary>
        /// The spectrum window's context menu with the mouse on the main plot's x axis offers Hz/CPM: it switches the
        /// axis and the cursor readout to CPM (1 Hz reads 60 CPM) and back.
        /// </summary>
        [Fact]
        public void Spectrum_main_plot_menu_switches_the_x_axis_between_Hz_and_CPM()
        {
            PlotXplorer sheet = OpenFromTree("/Plant1/1/8/2");
            Chart chart = MainPlot(sheet);
            // Clicking before bar 2 is drawn would give no readout, so messages are pumped until
            // the chart reports the bar.
            Assert.True(ShellTests.PumpUntil(() => Drawn(chart).Contains(2), ClientSeconds));
            Click(chart, Bar(chart, 2));
            Assert.True(ShellTests.PumpUntil(() => ReadOut(sheet, "readOut").FirstOrDefault() == "Freq: 1 Hz", ClientSeconds));
            // The menu is picked by its export item because other controls on the sheet can carry
            // their own context menus.
            ContextMenuStrip menu = Controls(sheet).Select(c => c.ContextMenuStrip).First(m => m != null && m.Items.ContainsKey("scalarDataExportMenu"));
            foreach (string unit in new[] { "CPM", "Hz" })
            {
                chart.Refresh();
                // Refresh first so ValueToPixel uses the current layout. The pointer then goes to
                // the middle of the x range, five pixels below the y minimum, which puts it on the
                // x axis.
                MouseTo(chart, new System.Drawing.Point(chart.AxisX.ValueToPixel((chart.AxisX.Min + chart.AxisX.Max) / 2), chart.AxisY.ValueToPixel(chart.AxisY.Min) + 5));
                menu.Show(sheet, System.Drawing.Point.Empty);
                menu.Close();
                ToolStripItem hzCpm = menu.Items.Cast<ToolStripItem>().Single(i => i.Text == TextRepository.Instance.GetText("Plot.HzCpm.Text"));
                // The item's availability is checked only after the menu has been shown for this
                // pointer position.
                Assert.True(hzCpm.Available);
                hzCpm.PerformClick();
                Assert.True(ShellTests.PumpUntil(() => chart.AxisX.Title.Text == unit, ClientSeconds));
                Click(chart, Bar(chart, 2));
                // First pass: CPM, so bar 2 at 1 Hz reads 1 × 60 = 60 CPM. Second pass: the switch
                // back to Hz restores "Freq: 1 Hz".
                Assert.True(ShellTests.PumpUntil(() => ReadOut(sheet, "readOut").FirstOrDefault() == (unit == "CPM" ? "Freq: 60 CPM" : "Freq: 1 Hz"), ClientSeconds));
            }
        }
    }
}
