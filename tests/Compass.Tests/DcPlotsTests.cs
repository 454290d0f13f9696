using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ChartFX.WinForms;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.Plot.Xplorer;
using Xunit;

namespace Compass.Tests
{
    /// <summary>The plot windows of DC measurements: shaft centreline and EGT.</summary>
    public partial class PluginHostTests
    {
        [Fact]
        public void Shaft_centerline_draws_the_gap_pair_dropped_on_it_at_the_setup_angles()
        {
            PlotXplorer sheet = OpenFromTree("/Plant1/1/8/1", "Shaft centerline Xplorer");
            Assert.IsType<ShaftCenterlineXplorer>(sheet);
            // The main plot draws the imported gap values of the first probe over the selector's (its own values 1..6).
            Assert.True(ShellTests.PumpUntil(() => Drawn(MainPlot(sheet)).Contains(5), ClientSeconds));
            Assert.All(Drawn(MainPlot(sheet)), v => Assert.InRange(v, 1, 6));
            // The second probe (2/8/1: 10..30) dropped onto the plot from the plant tree: the centreline plot draws the
            // shaft positions, unrotated: horizontal from 2/8/1, vertical from 1/8/1.
            Drop(MainPlot(sheet), "/Plant1/2/8/1");
            Chart centerline = Charts(sheet).Single(c => c.Name == "auxiliary");
            Assert.True(ShellTests.PumpUntil(() => Points(centerline, 0).Count > 1, ClientSeconds));
            Assert.All(Points(centerline, 0), p => Assert.Contains(Math.Round(p.Key, 6), new[] { 10.0, 20, 30 }));
            Assert.All(Points(centerline, 0), p => Assert.InRange(Math.Round(p.Value, 6), 1, 6));
            // Only 1/8/1's channel has limits: the main plot draws its band alone, and 2/8/1's pane spans its values (its
            // limits, none, were drawn as five lines at 0).
            var axes = MainPlot(sheet).Panes.Cast<Pane>().SelectMany(p => p.Axes.Cast<Axis>());
            Assert.True(ShellTests.PumpUntil(() => axes.Any(a => a.Max == 30), ClientSeconds));
            Assert.Equal(new[] { 5.5, 4.5, 3, 0.8, 0.5 }, axes.SelectMany(a => a.CustomGridLines.Cast<CustomGridLine>()).Select(l => Math.Round(l.Value, 3)));
            Assert.Equal(10, axes.Single(a => a.Max == 30).Min);

            // Shaft centerline properties: the rotation dialog offers the probes' angles of the setup (channel 1 at 45, channel 2
            // at 135 degrees), which the backend serves with their physicals. The probe markers turn onto those angles, and each
            // position (readings a of 1/8/1, b of 2/8/1; the probes at right angles) becomes a along 45 plus b along 135 degrees.
            var readings = Points(centerline, 0);
            ContextMenuStrip menu = Controls(sheet).Select(c => c.ContextMenuStrip).First(m => m != null && m.Items.Cast<ToolStripItem>().Any(i => i.Text == "Shaft centerline properties"));
            using (AnswerDialog(dialog => Controls(dialog).OfType<RadioButton>().Single(r => r.Name == "rdbSetupAngle" && r.Enabled).Checked = true))
                menu.Items.Cast<ToolStripItem>().Single(i => i.Text == "Shaft centerline properties").PerformClick();
            Assert.True(ShellTests.PumpUntil(() => Math.Round(Direction(Points(centerline, 1)), 3) == 45 && Math.Round(Direction(Points(centerline, 2)), 3) == 135, ClientSeconds));
            double h = Math.Sqrt(0.5);
            Assert.Equal(readings.Select(r => $"{h * (r.Value - r.Key):F6} {h * (r.Value + r.Key):F6}"), Points(centerline, 0).Select(p => $"{p.Key:F6} {p.Value:F6}"));
            // The main plot's cursor clicked onto the time of 1/8/1's value 5: the centreline's crosshair and its vertical and
            // horizontal readouts stand on the position drawn for that time.
            Chart main = MainPlot(sheet);
            int at = Enumerable.Range(0, main.Data.Points).First(p => main.Data.Y[0, p] == 5);
            Click(main, main.Data.X[0, at]);
            double x = centerline.Data.X[0, at], y = centerline.Data.Y[0, at];
            Assert.True(ShellTests.PumpUntil(() => centerline.AxisX.CustomGridLines.Count == 1 && Math.Abs(centerline.AxisX.CustomGridLines[0].Value - x) < 1e-5, ClientSeconds));
            Assert.Equal(y, centerline.AxisY.CustomGridLines[0].Value, 5);
            Assert.Contains($"{y:G4}", centerline.Titles.Single(t => t.Text?.StartsWith("Vertical: ") == true).Text.Split('\t', ' '));
            Assert.Contains($"{x:G4}", centerline.Titles.Single(t => t.Text?.StartsWith("Horizontal: ") == true).Text.Split('\t', ' '));
        }

        [Fact]
        public void EGT_draws_the_values_and_their_limit_rings()
        {
            PlotXplorer sheet = OpenFromTree("/Plant1/1/8/1", "EGT Xplorer");
            Assert.IsType<EGTXplorer>(sheet);
            // The main plot draws the imported values 1..6.
            Chart chart = MainPlot(sheet);
            Assert.True(ShellTests.PumpUntil(() => Drawn(chart).Contains(6), ClientSeconds));
            Assert.Equal(1, Drawn(chart).Min());
            // The probe plot beside it: at the cursor clicked onto the value 6 the probe stands at radius 6,
            // among the rings of the channel's limit band (danger high first).
            Click(chart, Bar(chart, 6));
            Chart probes = Charts(sheet).Single(c => c.Name == "auxiliary");
            Assert.True(ShellTests.PumpUntil(() => Points(probes, 0).Any(p => Math.Abs(Math.Sqrt(p.Key * p.Key + p.Value * p.Value) - 6) < 1e-6), ClientSeconds));
            Assert.Equal(new[] { 5.5, 4.5, 3, 0.8, 0.5 }, Enumerable.Range(1, 5).Select(s => Points(probes, s)[0]).Select(p => Math.Round(Math.Sqrt(p.Key * p.Key + p.Value * p.Value), 3)));
        }

        /// <summary>Drops the plant tree's measurement onto the control, as a drag from the tree brings it.</summary>
        private void Drop(Control target, string relativeKey)
        {
            ITreeElement element = null;
            Assert.True(ShellTests.PumpUntil(() => (element = TreeElementProvider.GetElementFromCache(new NodeKey(client.Server.ServerName + relativeKey))) != null && element.IdValid, ClientSeconds));
            var drop = new DragEventArgs(new DataObject(typeof(ITreeElement).FullName, element), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy);
            typeof(Control).GetMethod("OnDragDrop", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, new object[] { drop });
        }

        /// <summary>The direction (degrees) of the middle of a marker's points.</summary>
        private static double Direction(List<KeyValuePair<double, double>> marker) =>
            marker.Count == 0 ? double.NaN : (Math.Atan2(marker.Average(p => p.Value), marker.Average(p => p.Key)) * 180 / Math.PI + 360) % 360;

        /// <summary>The (x, y) points a chart draws in one series (hidden points left out).</summary>
        private static List<KeyValuePair<double, double>> Points(Chart chart, int series) => series >= chart.Data.Series ? new List<KeyValuePair<double, double>>() :
            Enumerable.Range(0, chart.Data.Points).Where(p => chart.Data.Y[series, p] != Chart.Hidden && chart.Data.X[series, p] != Chart.Hidden)
                .Select(p => new KeyValuePair<double, double>(chart.Data.X[series, p], chart.Data.Y[series, p])).ToList();
    }
}
