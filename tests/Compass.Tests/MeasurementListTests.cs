using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using NorsaVex.Compass.Plot.Xplorer;
using Xunit;

namespace Compass.Tests
{
    /// <summary>The plot windows' measurement list.</summary>
    public partial class PluginHostTests
    {
        /// <summary>
        /// A second DUT measurement dropped on the orbit window joins it, and the list of the two shows check boxes: a
        /// user's click on the measurement's box hides its orbit and the next shows it again (the list checks the box on the
        /// mouse-down, and no click event follows).
        /// </summary>
        [Fact]
        public void Measurement_list_check_box_clicked_hides_and_shows_the_measurement()
        {
            PlotXplorer sheet = OpenFromTree("/Plant1/3/8/3", "Orbit Xplorer");
            Assert.True(ShellTests.PumpUntil(() => Drawn(Charts(sheet).Single(c => c.Name == "orbit")).Contains(7), ClientSeconds));
            // A second DUT measurement (3/8/4) dropped on the orbit joins it and draws its orbit (peak 3): the list shows the
            // check boxes of its multiple-DUT view.
            Drop(MainPlot(sheet), "/Plant1/3/8/4");
            var list = Controls(sheet).OfType<NorsaVex.Compass.Plot.DisplayedMeasurements>().Single().ListViewDisplayedMeasurements;
            Assert.True(ShellTests.PumpUntil(() => list.CheckBoxes && list.Items.Count >= 2 && list.Items[0].SubItems[1].Text == "dut-abs"
                && Drawn(Charts(sheet).Single(c => c.Name == "orbit")).Contains(3), ClientSeconds));
            var items = (Control)typeof(ListView).GetField("item_control", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(list);
            foreach (bool shown in new[] { false, true })
            {
                System.Drawing.Rectangle box = list.Items[0].Bounds;
                ClickAt(items, box.Left + 8, box.Top + box.Height / 2);
                Assert.True(ShellTests.PumpUntil(() => list.Items[0].Checked == shown && sheet.Settings.ShowMeasurements[0].Visible == shown
                    && Charts(sheet).Single(c => c.Name == "orbit").Series[0].Visible == shown, ClientSeconds));
            }
        }
    }
}
