using System;
using System.Linq;
using ChartFX.WinForms;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.Plot.Xplorer;
using Xunit;

namespace Compass.Tests
{
    /// <summary>The alarm limits of the trend, vector and shaft centreline windows.</summary>
    public partial class PluginHostTests
    {
        /// <summary>
        /// The trend and the shaft centreline window (channel 1's band) and the vector window (channel 3's band on the 1X magnitudes)
        /// draw their measurement's alarm limits as lines at the band; the measurement list's Alarm limit item hides
        /// the lines and shows them again; the vector's limit cursor reads the band.
        /// </summary>
        [Fact]
        public void Trend_vector_and_shaft_centerline_draw_alarm_limits_the_measurement_list_hides_and_shows()
        {
            foreach (var window in new[] { Tuple.Create("/Plant1/1/8/1", (string)null, new[] { 5.5, 4.5, 3, 0.8, 0.5 }), Tuple.Create("/Plant1/3/8/1", "Vector Xplorer", new[] { 8, 6, 4, 2, 1.0 }), Tuple.Create("/Plant1/1/8/1", "Shaft centerline Xplorer", new[] { 5.5, 4.5, 3, 0.8, 0.5 }) })
            {
                PlotXplorer sheet = OpenFromTree(window.Item1, window.Item2);
                Assert.True(ShellTests.PumpUntil(() => LimitLines(sheet).SequenceEqual(window.Item3), ClientSeconds));
                var list = Controls(sheet).OfType<NorsaVex.Compass.Plot.DisplayedMeasurements>().Single();
                RightClickFirst(list);
                foreach (int shown in new[] { 0, 5 })
                {
                    ListMenu(list, "General.AlarmLimit.Text").PerformClick();
                    Assert.True(ShellTests.PumpUntil(() => LimitLines(sheet).Count() == shown, ClientSeconds));
                }
                // The vector's toolbar limit cursor reads the band (the window waited for other command names).
                if (sheet is VectorXplorer)
                {
                    Press(MainPlot(sheet), PlotModel.plotCommands.toggleLimitCursorCommand);
                    Assert.True(ShellTests.PumpUntil(() => sheet.Controls.Find("limitReadout", true)[0].Visible
                        && window.Item3.All(v => ReadOut(sheet, "limitReadout").Any(l => l.StartsWith(v.ToString("0.000")))), ClientSeconds));
                }
                CloseSheet(sheet);
            }
        }

        /// <summary>The values of the limit lines across the main plot's y axes.</summary>
        private static double[] LimitLines(PlotXplorer sheet) =>
            MainPlot(sheet)?.AxesY.Cast<Axis>().SelectMany(a => a.CustomGridLines).Select(l => Math.Round(l.Value, 3)).ToArray() ?? new double[0];
    }
}
