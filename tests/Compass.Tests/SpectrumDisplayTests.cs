using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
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
            // The waterfall's 60 rows, then Campbell's lines of the spectra at their times.
            foreach (var display in new[] { System.Tuple.Create<int, System.Func<bool>>(1, () => chart.Data.Series == 60), System.Tuple.Create<int, System.Func<bool>>(2, () => chart.Data.Points > 0 && chart.Data.X[0, 0] > 1e9) })
            {
                PickDisplay(chart, display.Item1);
                Assert.True(ShellTests.PumpUntil(display.Item2, ClientSeconds));
                // Single: the newest spectrum again (0.1 with its peak 2), its axis labelled by its frequencies, not by Campbell's times.
                PickDisplay(chart, 0);
                Assert.True(ShellTests.PumpUntil(() => sheet.Settings.PlotMode == PlotModel.PlotModes.Spectrum && chart.Data.Series < 60 && Drawn(chart).Contains(2), ClientSeconds));
                Assert.DoesNotContain(chart.AxisX.Labels, l => l != null && l.Contains(":"));
            }
        }

        /// <summary>The spectrum is drawn from its first line (0 Hz) on, and its CSV export gives every line's frequency, 0 Hz too; the waterfall also starts at the first line.</summary>
        [Fact]
        public void Spectrum_starts_at_its_first_line_and_exports_every_frequency()
        {
            PlotXplorer sheet = OpenFromTree("/Plant1/1/8/2");
            Assert.True(ShellTests.PumpUntil(() => Drawn(MainPlot(sheet)).Contains(2), ClientSeconds));
            FieldInfo display = typeof(PlotXplorer).GetField("userDisplay", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.Equal(0, ((NorsaVex.Compass.Plot.Displays.DisplayBase)display.GetValue(sheet)).GetXvalue(0), 6);
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");
            ContextMenuStrip menu = Controls(sheet).Select(c => c.ContextMenuStrip).First(m => m != null && m.Items.ContainsKey("spectrumDataExportMenu"));
            using (AnswerDialog(dialog => Controls(dialog).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path))
                menu.Items["spectrumDataExportMenu"].PerformClick();
            string[] lines = File.ReadAllLines(path);
            File.Delete(path);
            string sep = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator;
            Assert.Equal(new[] { "0", "1", "2", "3" }, lines.SkipWhile(l => !l.Contains("Freq")).Skip(1).Where(l => l.Trim().Length > 0).Select(l => l.Split(new[] { sep }, StringSplitOptions.None)[1]));
            Chart chart = MainPlot(sheet);
            PickDisplay(chart, 1);
            Assert.True(ShellTests.PumpUntil(() => display.GetValue(sheet) is NorsaVex.Compass.Plot.Displays.WaterfallDisplay && chart.Data.Series == 60, ClientSeconds));
            Assert.Equal(0, ((NorsaVex.Compass.Plot.Displays.DisplayBase)display.GetValue(sheet)).GetXvalue(0), 6);
            PickDisplay(chart, 0);
        }
    }
}
