using System.Linq;
using System.Windows.Forms;
using ChartFX.WinForms;
using ChartFX.WinForms.Annotation;
using NorsaVex.Compass.Plot.Xplorer;
using Xunit;

namespace Compass.Tests
{
    /// <summary>The settings dialogs of the shaft centreline window's context menu.</summary>
    public partial class PluginHostTests
    {
        [Fact]
        public void Shaft_centerline_clearance_circle_and_offset_dialogs_redraw_the_centreline()
        {
            PlotXplorer sheet = OpenFromTree("/Plant1/1/8/1", "Shaft centerline Xplorer");
            Assert.True(ShellTests.PumpUntil(() => Drawn(MainPlot(sheet)).Contains(5), ClientSeconds));
            Drop(MainPlot(sheet), "/Plant1/2/8/1");
            Chart centerline = Charts(sheet).Single(c => c.Name == "auxiliary");
            Assert.True(ShellTests.PumpUntil(() => Points(centerline, 0).Count > 1, ClientSeconds));
            var readings = Points(centerline, 0);
            ContextMenuStrip menu = Controls(sheet).Select(c => c.ContextMenuStrip).First(m => m != null && m.Items.Cast<ToolStripItem>().Any(i => i.Text == "Shaft centerline properties"));
            ToolStripItem Entry(string text) => menu.Items.Cast<ToolStripItem>().Single(i => i.Text == text);

            // The clearance circle dialog: a circle of radius 3 (in the axes' units) around (1, 2) is kept as given and drawn
            // on the centreline plot, 3 units wide each side of its centre.
            using (AnswerDialog(dialog =>
            {
                Controls(dialog).OfType<RadioButton>().Single(r => r.Name == "rdbShowCircle").Checked = true;
                Controls(dialog).OfType<TextBox>().Single(t => t.Name == "txtXAxis").Text = "3";
                Controls(dialog).OfType<TextBox>().Single(t => t.Name == "txtXPosition").Text = "1";
                Controls(dialog).OfType<TextBox>().Single(t => t.Name == "txtYPosition").Text = "2";
            }))
                Entry("Shaft centerline clearance circle").PerformClick();
            Assert.Equal(new[] { 3.0, 3, 1, 2 }, new[] { sheet.Settings.ClearanceCircleWidth, sheet.Settings.ClearanceCircleHeight, sheet.Settings.ClearanceCircleXPos, sheet.Settings.ClearanceCircleYPos });
            AnnotationCircle circle = centerline.Extensions.OfType<Annotations>().Single().List.OfType<AnnotationCircle>().Single();
            Assert.Equal(2 * (centerline.AxisX.ValueToPixel(4) - centerline.AxisX.ValueToPixel(1)), circle.Width);

            // The offset dialog (it stays open beside the window): with the offsets switched on, vertical 3 and horizontal 2,
            // the positions move by -2 horizontally and -3 vertically.
            Entry("Shaft centerline edit offset").PerformClick();
            Form offsets = Application.OpenForms.Cast<Form>().Single(f => f.Visible && f.Text == "Shaft centerline edit offset");
            Controls(offsets).OfType<CheckBox>().Single(c => c.Name == "chBoxUseOffset").Checked = true;
            Controls(offsets).OfType<TextBox>().Single(t => t.Name == "value1TextBox").Text = "3";
            Controls(offsets).OfType<TextBox>().Single(t => t.Name == "value2TextBox").Text = "2";
            ((Button)offsets.AcceptButton).PerformClick();
            Assert.True(ShellTests.PumpUntil(() => Points(centerline, 0).Select(p => $"{p.Key:F6} {p.Value:F6}").SequenceEqual(readings.Select(r => $"{r.Key - 2:F6} {r.Value - 3:F6}")), ClientSeconds));
            Assert.True(sheet.Settings.UseOffset);
        }
    }
}
