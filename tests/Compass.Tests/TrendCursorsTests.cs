using System;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using ChartFX.WinForms;
using NorsaVex.Compass;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.Plot.PlotCursor;
using NorsaVex.Compass.Plot.Xplorer;
using Xunit;

namespace Compass.Tests
{
    public partial class PluginHostTests
    {
        /// <summary>
        /// The trend's delta cursor: its readout shows the two pins' times, the time between them and the value under a pin
        /// (the trend also lists its machine, hidden, which has no unit),
        /// and over the scalar axis each pin's position.
        /// </summary>
        [Fact]
        public void Trend_delta_cursor_reads_both_times_their_difference_and_the_values()
        {
            PlotXplorer sheet = OpenFromTree("/Plant1/1/8/1");
            Chart chart = null;
            Assert.True(ShellTests.PumpUntil(() => Drawn(chart = MainPlot(sheet)).Contains(6), ClientSeconds));
            Press(chart, PlotModel.plotCommands.toggleDeltadiffCursorCommand);
            Assert.True(ShellTests.PumpUntil(() => ReadOut(sheet, "deltadiffReadout").Count(l => Regex.IsMatch(l, @"\d{4}-\d\d-\d\d \d\d:\d\d:\d\d")) == 2
                && ReadOut(sheet, "deltadiffReadout").Any(l => Regex.IsMatch(l, @"\d+d \d+h \d+m \d+\.\d{3}s")), ClientSeconds));

            // A click on the second pin selects it, a click on the drawn value 5 moves it there.
            var pins = (UIDeltaDiffCursor)typeof(PlotXplorer).GetField("deltadiffUICursor", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sheet);
            double five = Enumerable.Range(0, chart.Data.Points).Where(p => chart.Data.Y[1, p] == 5).Select(p => chart.Data.X[1, p]).First();
            Click(chart, pins.Second);
            Click(chart, five + 2);
            string second = TextRepository.Instance.GetText("Plot.SecondDeltaDiff.Text");
            Assert.True(ShellTests.PumpUntil(() => ReadOut(sheet, "deltadiffReadout").Any(l => l.Contains(second + ": 5.000")), ClientSeconds));
            // Turned on over the scalar axis, the readout shows each pin's own position (both showed the first's).
            Press(chart, PlotModel.plotCommands.toggleDeltadiffCursorCommand);
            Press(chart, PlotModel.plotCommands.vsScalar);
            Press(chart, PlotModel.plotCommands.toggleDeltadiffCursorCommand);
            Assert.True(ShellTests.PumpUntil(() =>
            {
                var lines = ReadOut(sheet, "deltadiffReadout").SkipWhile(l => !l.Contains(TextRepository.Instance.GetText("Plot.DeltaDiffFreq.Text"))).Skip(1).Take(2).ToList();
                return lines.Count == 2 && lines.All(l => Regex.IsMatch(l, @"^ \d")) && lines[0] != lines[1];
            }, ClientSeconds));
            Press(chart, PlotModel.plotCommands.vsTime);
            Press(chart, PlotModel.plotCommands.toggleDeltadiffCursorCommand);
        }

        /// <summary>The trend's cursor readout gives the date and time at the cursor: on the value 5, imported two hours ago.</summary>
        [Fact]
        public void Trend_cursor_reads_the_date_and_time()
        {
            PlotXplorer sheet = OpenFromTree("/Plant1/1/8/1");
            Chart chart = null;
            Assert.True(ShellTests.PumpUntil(() => Drawn(chart = MainPlot(sheet)).Contains(6), ClientSeconds));
            Click(chart, Enumerable.Range(0, chart.Data.Points).Where(p => chart.Data.Y[1, p] == 5).Select(p => chart.Data.X[1, p]).First() + 2);
            Match time = null;
            Assert.True(ShellTests.PumpUntil(() => ReadOut(sheet, "readOut").ElementAtOrDefault(1)?.StartsWith("5.000") == true
                && (time = Regex.Match(ReadOut(sheet, "readOut")[0], @"^Time: (\d{4}-\d\d-\d\d \d\d:\d\d:\d\d)")).Success, ClientSeconds));
            DateTime at = DateTime.ParseExact(time.Groups[1].Value, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
            Assert.InRange(at, DateTime.UtcNow.AddHours(-2.5), DateTime.UtcNow.AddHours(-1.5));
        }
    }
}
