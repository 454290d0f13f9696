using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ChartFX.WinForms;
using NorsaVex.Compass.Plot.Xplorer;
using Xunit;

namespace Compass.Tests
{
    /// <summary>The cursor readouts and the CSV export of the plot windows.</summary>
    public partial class PluginHostTests
    {
        [Fact]
        public void Shaft_centerline_reads_and_exports_the_gap_values_it_draws_over_the_selector()
        {
            PlotXplorer sheet = OpenFromTree("/Plant1/1/8/1", "Shaft centerline Xplorer");
            Assert.True(ShellTests.PumpUntil(() => Drawn(MainPlot(sheet)).Contains(5), ClientSeconds));
            Drop(MainPlot(sheet), "/Plant1/2/8/1");
            Assert.True(ShellTests.PumpUntil(() => Drawn(MainPlot(sheet)).Contains(30), ClientSeconds));
            // The cursor clicked onto the value 5 of 1/8/1: the readout shows both probes' values there (2/8/1: 20).
            Chart main = MainPlot(sheet);
            Click(main, FirstX(main, 5));
            // The drop's model changes may reload the window once more after the click; its next drawing reads the cursor again.
            Assert.True(ShellTests.PumpUntil(() => ReadOut(sheet, "readOut").Count > 2 && ReadOut(sheet, "readOut")[1].Contains("5.000"), ClientSeconds));
            Assert.Contains("20.00", ReadOut(sheet, "readOut")[2]);

            // The selector's context menu exports what the main plot draws: over the selector's values, the gap values
            // of 1/8/1 (1..6) and of 2/8/1 (10..30), each as min, last and max.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");
            ContextMenuStrip plotMenu = Controls(sheet).Select(c => c.ContextMenuStrip).First(m => m != null && m.Items.ContainsKey("scalarDataExportMenu"));
            using (AnswerDialog(dialog => Controls(dialog).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path))
                plotMenu.Items["scalarDataExportMenu"].PerformClick();
            string[] lines = File.ReadAllLines(path);
            File.Delete(path);
            string sep = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator;
            List<string[]> rows = lines.Skip(6).Select(l => l.Split(new[] { sep }, StringSplitOptions.None)).Where(r => r.Length > 9).ToList();
            Assert.Equal(new[] { "1", "2", "3", "4", "5", "6" }, rows.Select(r => r[3]).Where(v => v != "-").Distinct());
            Assert.Equal(new[] { "10", "20", "30" }, rows.Select(r => r[8]).Where(v => v != "-").Distinct());
            Assert.Subset(new HashSet<double>(Drawn(MainPlot(sheet))), new HashSet<double>(rows.SelectMany(r => new[] { r[3], r[8] }).Where(v => v != "-").Select(double.Parse)));
        }
    }
}
