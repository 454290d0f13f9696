using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ChartFX.WinForms;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.Plot.Dialogs;
using NorsaVex.Compass.Plot.Xplorer;
using Xunit;

namespace Compass.Tests
{
    /// <summary>The settings dialogs of the trend, vector and EGT windows, opened from their context menus.</summary>
    public partial class PluginHostTests
    {
        [Fact]
        public void Axis_scale_slow_roll_and_EGT_dialogs_open_from_the_context_menu_and_redraw_the_plots()
        {
            // The trend: a right click onto its y axis offers the axis scaling; manual 2 to 10 rescales the axis, and
            // the dialog opened again and accepted unchanged keeps it.
            PlotXplorer sheet = OpenFromTree("/Plant1/1/8/1");
            Chart chart = MainPlot(sheet);
            Assert.True(ShellTests.PumpUntil(() => Drawn(chart).Contains(6), ClientSeconds));
            foreach (Action<Form> fill in new Action<Form>[] { d => { Controls(d).OfType<CheckBox>().Single().Checked = true; Controls(d).OfType<TextBox>().First().Text = "10"; Controls(d).OfType<TextBox>().Last().Text = "2"; }, d => { } })
            {
                chart.Refresh();
                int y = chart.AxisY.ValueToPixel((chart.AxisY.Min + chart.AxisY.Max) / 2);
                Point axis = new Point(Enumerable.Range(0, chart.Width).First(x => chart.HitTest(x, y).Object == chart.AxisY), y);
                using (AnswerDialog(fill))
                    RightClickAt(sheet, chart, axis).Single(i => i.Name == "axisScaling").PerformClick();
                chart.Refresh();
                Assert.Equal("2 10", $"{chart.AxisY.Min} {chart.AxisY.Max}");
            }
            CloseSheet(sheet);

            // The vector window of the 1X magnitudes with their phases dropped on it: the newest vector 10 at 100 degrees.
            sheet = OpenFromTree("/Plant1/3/8/1", "Vector Xplorer");
            Assert.True(ShellTests.PumpUntil(() => Drawn(MainPlot(sheet)).Contains(10), ClientSeconds));
            Chart vector = Charts(sheet).Single(c => c.Name == "auxiliary");
            Drop(vector, "/Plant1/3/8/2");
            Assert.True(ShellTests.PumpUntil(() => Drawn(vector).Any(v => Math.Round(v, 3) == -1.736), ClientSeconds));
            // A right click into the trend offers the slow roll dialog; slow roll 1 at 10 degrees taken off turns the newest vector into 10 cos 100 - cos 10 = -2.721.
            chart = MainPlot(sheet);
            RightClickAt(sheet, chart, new Point(chart.AxisX.ValueToPixel((chart.AxisX.Min + chart.AxisX.Max) / 2) + 3, chart.AxisY.ValueToPixel((chart.AxisY.Min + chart.AxisY.Max) / 2) + 5))
                .Single(i => i.Text == "Slow roll compensation dialog").PerformClick();
            Form dialog = Application.OpenForms.OfType<OffsetSettings>().Single();
            Controls(dialog).Single(c => c.Name == "value1TextBox").Text = "1";
            Controls(dialog).Single(c => c.Name == "value2TextBox").Text = "10";
            ((Button)dialog.AcceptButton).PerformClick();
            Assert.True(ShellTests.PumpUntil(() => Drawn(vector).Any(v => Math.Round(v, 3) == -2.721) && !Drawn(vector).Any(v => Math.Round(v, 3) == -1.736), ClientSeconds));
            // Compensated values are not compared with the limits, which are hidden until the toolbar's slow roll button turns the compensation off.
            Assert.True(ShellTests.PumpUntil(() => sheet.Settings.DisplayedMeasurements.All(m => !m.ShowAlarmLimits), ClientSeconds));
            Press(chart, PlotModel.plotCommands.toggleSlowRollCommand);
            Assert.True(ShellTests.PumpUntil(() => Drawn(vector).Any(v => Math.Round(v, 3) == -1.736) && sheet.Settings.DisplayedMeasurements.All(m => m.ShowAlarmLimits), ClientSeconds));
            CloseSheet(sheet);

            // The EGT window: a right click onto the probe (at the cursor on the value 6, angle 0) offers its properties; angle 90 turns the probe up.
            sheet = OpenFromTree("/Plant1/1/8/1", "EGT Xplorer");
            chart = MainPlot(sheet);
            Assert.True(ShellTests.PumpUntil(() => Drawn(chart).Contains(6), ClientSeconds));
            Click(chart, Bar(chart, 6));
            Chart probes = Charts(sheet).Single(c => c.Name == "auxiliary");
            Assert.True(ShellTests.PumpUntil(() => Points(probes, 0).Any(p => Math.Round(p.Key, 6) == 6 && Math.Round(p.Value, 6) == 0), ClientSeconds));
            probes.Refresh();
            Point probe = Enumerable.Range(0, probes.Width * probes.Height).Select(i => new Point(i % probes.Width, i / probes.Width)).First(q => probes.HitTest(q.X, q.Y).HitType == HitType.Series);
            using (AnswerDialog(d => Controls(d).OfType<TextBox>().First().Text = "90"))
                RightClickAt(sheet, probes, probe).Single(i => i.Text == "EGT properties" && i.Enabled).PerformClick();
            Assert.True(ShellTests.PumpUntil(() => Points(probes, 0).Any(p => Math.Round(p.Key, 6) == 0 && Math.Round(p.Value, 6) == 6), ClientSeconds));
        }

        /// <summary>A right click on the chart at a point: the mouse moves there and the window's context menu opens (its offered items).</summary>
        private static ToolStripItem[] RightClickAt(PlotXplorer sheet, Chart chart, Point at)
        {
            MouseTo(chart, at);
            var menu = (ContextMenuStrip)typeof(PlotXplorer).GetField("plotXplorerContextMenuStrip", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sheet);
            typeof(PlotXplorer).GetMethod("PlotXplorerContextMenuStrip_Opening", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(sheet, new object[] { menu, new CancelEventArgs() });
            return menu.Items.Cast<ToolStripItem>().Where(i => i.Available).ToArray();
        }
    }
}
