using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ChartFX.WinForms;
using NorsaVex.Compass;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.Plot.Xplorer;
using Xunit;

namespace Compass.Tests
{
    /// <summary>The plot windows' toolbar switches between the time axis and the speed or scalar axis.</summary>
    public partial class PluginHostTests
    {
        [Fact]
        public void Trend_switches_between_time_and_scalar_axis_from_its_toolbar()
        {
            PlotXplorer sheet = OpenFromTree("/Plant1/1/8/1");
            Chart chart = null;
            Assert.True(ShellTests.PumpUntil(() => Drawn(chart = MainPlot(sheet)).Contains(6), ClientSeconds));
            int values = Curves(chart).First();
            // Over time the values 1..6 stand in the last hours of the selector's window.
            Assert.True(At(chart, values, 1) > 0.5);

            // The press redraws the plot over the selector's measurement (the trend's own values, in m/s²): each value stands
            // at its own x, 1 at the left end, 6 at the right.
            Press(chart, PlotModel.plotCommands.vsScalar);
            Assert.Equal(PlotModel.VsModes.Scalar, sheet.Settings.VsMode);
            Assert.StartsWith("m/s", chart.AxisX.Title.Text);
            foreach (int v in Enumerable.Range(1, 6))
                Assert.InRange(At(chart, values, v), (v - 1) / 5.0 - 0.01, (v - 1) / 5.0 + 0.01);

            Press(chart, PlotModel.plotCommands.vsTime);
            Assert.True(At(chart, values, 1) > 0.5);
            Assert.Contains(6, Drawn(chart));
        }

        [Fact]
        public void Trend_switches_between_overlay_and_3D_from_its_toolbar()
        {
            PlotXplorer sheet = OpenFromTree("/Plant1/1/8/1");
            Chart chart = null;
            Assert.True(ShellTests.PumpUntil(() => Drawn(chart = MainPlot(sheet)).Contains(6), ClientSeconds));
            int overlay = Drawn(chart).Count;
            Assert.True(chart.Commands[(int)PlotModel.plotCommands.showOverlayInstantCommand].Checked);
            // Each press redraws the trend at once: in 3D one point a value, then back over time.
            Press(chart, PlotModel.plotCommands.show3DCommand);
            Assert.True(chart.Commands[(int)PlotModel.plotCommands.show3DCommand].Checked);
            Assert.True(ShellTests.PumpUntil(() => Drawn(chart).Count < overlay && Drawn(chart).Contains(6), ClientSeconds));
            // The 3D cursor, grabbed on the value 2 and dragged onto 5, reads 5 (its drag hit-tested the mouse's client
            // point as a screen point and stayed on 2).
            chart.Refresh();
            System.Drawing.Point At(double value) => new System.Drawing.Point(chart.AxisX.ValueToPixel(FirstX(chart, value)), chart.Series[0].AxisY.ValueToPixel(value));
            void Button(string handler, System.Drawing.Point at) =>
                typeof(Control).GetMethod(handler, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(chart, new object[] { new MouseEventArgs(MouseButtons.Left, 1, at.X, at.Y, 0) });
            Button("OnMouseDown", At(2));
            MouseTo(chart, At(5));
            Button("OnMouseUp", At(5));
            Assert.True(ShellTests.PumpUntil(() => ReadOut(sheet, "readOut").ElementAtOrDefault(1)?.StartsWith("5.000") == true, ClientSeconds));
            Press(chart, PlotModel.plotCommands.showOverlayInstantCommand);
            Assert.True(ShellTests.PumpUntil(() => Drawn(chart).Count == overlay, ClientSeconds));
        }

        [Fact]
        public void Waterfall_switches_between_time_and_speed_rows_from_its_toolbar()
        {
            PlotXplorer sheet = OpenFromTree("/Plant1/1/8/2");
            Chart chart = MainPlot(sheet);
            Assert.True(ShellTests.PumpUntil(() => Drawn(MainPlot(sheet)).Contains(2), ClientSeconds));
            PickDisplay(chart, 1);
            Assert.True(ShellTests.PumpUntil(() => chart.Data.Series == 60 && Drawn(chart).Contains(2), ClientSeconds));
            // The rows stand over time (3D vs time is on). A click on the shown row's peak puts the waterfall's cursor there:
            // it reads the peak (2) and marks the row's label, its spectrum's time stamp.
            Assert.True(chart.Commands[(int)PlotModel.plotCommands.threeDVsTime].Checked);
            ClickFirst(chart, 2);
            Assert.StartsWith("2.000", ReadOut(sheet, "readOut")[1]);
            string marked = "^" + Regex.Escape(TextRepository.Instance.GetText("Plot.MarkedLabel.Text")) + @"\d{4}-\d\d-\d\d \d\d:\d\d:\d\d$";
            Assert.Matches(marked, RowLabels(chart).Single());

            // 3D vs speed (the cascade): the rows span the spectra's speeds (1500..2500 rpm); the first row, named by its speed,
            // draws the slowest spectrum (0.1 with the peak 2).
            Press(chart, PlotModel.plotCommands.threeDVsSpeed);
            Assert.True(chart.Commands[(int)PlotModel.plotCommands.threeDVsSpeed].Checked);
            Assert.True(ShellTests.PumpUntil(() => chart.Series[0].Text.StartsWith("1500 " + TextRepository.Instance.GetText("PhysUnit.UNIT_RPM.Text")), ClientSeconds));
            Assert.Equal(new[] { 0.1, 2 }, Enumerable.Range(0, chart.Data.Points).Select(p => chart.Data[0, p]).Where(v => v != Chart.Hidden).Select(v => System.Math.Round(v, 3)).Distinct());

            Press(chart, PlotModel.plotCommands.threeDVsTime);
            Assert.Matches(marked, RowLabels(chart).Single());
        }

        /// <summary>The series of the chart that draw a point.</summary>
        private static IEnumerable<int> Curves(Chart chart) =>
            Enumerable.Range(0, chart.Data.Series).Where(s => Enumerable.Range(0, chart.Data.Points).Any(p => chart.Data[s, p] != Chart.Hidden));

        /// <summary>Where along the x axis (0 its left end, 1 its right end) the series first draws the value (-1: nowhere).</summary>
        private static double At(Chart chart, int series, double value)
        {
            int p = Enumerable.Range(0, chart.Data.Points).FirstOrDefault(i => chart.Data[series, i] == value);
            return chart.Data.Points == 0 || chart.Data[series, p] != value ? -1 : (double)p / chart.Data.Points;
        }

        /// <summary>A click on the first point that a row of the waterfall draws the value at.</summary>
        private static void ClickFirst(Chart chart, double value)
        {
            chart.Refresh();
            int s = Curves(chart).First(r => Enumerable.Range(0, chart.Data.Points).Any(p => chart.Data[r, p] == value));
            int point = Enumerable.Range(0, chart.Data.Points).First(p => chart.Data[s, p] == value);
            ClickAt(chart, chart.Series[s].AxisX.ValueToPixel(chart.Data.X[s, point]), chart.Series[s].AxisY.ValueToPixel(value));
        }

        /// <summary>The labels the waterfall's rows show (blank rows left out).</summary>
        private static IEnumerable<string> RowLabels(Chart chart) =>
            Enumerable.Range(0, chart.Data.Series).Select(s => chart.Series[s].Text).Where(t => !string.IsNullOrWhiteSpace(t));
    }
}
