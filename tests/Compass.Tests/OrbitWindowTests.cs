using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ChartFX.WinForms;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.Plot.Displays;
using NorsaVex.Compass.Plot.Xplorer;
using Xunit;

namespace Compass.Tests
{
    public partial class PluginHostTests
    {
        /// <summary>
        /// The orbit window's toolbar (the orbit's mode had no toolbar of its own): its peak and S-max readouts, its delta
        /// cursor readout and the orbit plot's grid show and hide as soon as their buttons are pressed, without waiting for
        /// a redraw; multi and overlay redraw the waveforms in the multi and the overlay display, over the waveforms' time.
        /// </summary>
        [Fact]
        public void Orbit_window_shows_peak_smax_delta_readouts_and_grid_when_switched()
        {
            PlotXplorer sheet = OpenFromTree("/Plant1/3/8/3", "Orbit Xplorer");
            Chart orbit = Charts(sheet).Single(c => c.Name == "orbit");
            Assert.True(ShellTests.PumpUntil(() => Drawn(orbit).Contains(7), ClientSeconds));
            // The waveforms' time axis reads their time (1024 samples at 2.56 times the setup's 200 Hz span: 0 to 2 s), not 0 at every sample.
            string[] Times() => (string[])typeof(ChartData).GetField("labels", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(MainPlot(sheet).Data);
            Assert.True(ShellTests.PumpUntil(() => Times()?.Length == 1024 && Times()[0] == "0" && Times()[512] == "1" && Times()[1023] == "2", ClientSeconds));
            Control peak = sheet.Controls.Find("readOutPeak", true)[0], smax = sheet.Controls.Find("readOutSMax", true)[0], delta = sheet.Controls.Find("deltadiffReadout", true)[0];
            foreach (bool on in new[] { true, false })
            {
                foreach (var command in new[] { PlotModel.plotCommands.togglePeakCommand, PlotModel.plotCommands.toggleSMaxCommand, PlotModel.plotCommands.toggleDeltadiffCursorCommand, PlotModel.plotCommands.toggleGridCommand })
                    Press(MainPlot(sheet), command);
                Assert.True(ShellTests.PumpUntil(() => peak.Visible == on && smax.Visible == on && delta.Visible == on && orbit.AxisX.Grids.Major.Visible == on && orbit.AxisY.Grids.Major.Visible == on, ClientSeconds));
            }
            // The peak readout reads the waveforms' peak-to-peak values (X 14, Y 10).
            Assert.Contains(peak.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(c.Controls.Cast<Control>())).OfType<ListBox>().SelectMany(l => l.Items.Cast<object>()), i => i.ToString().Contains("14.00") && i.ToString().Contains("10.00"));
            Chart chart = MainPlot(sheet);
            FieldInfo display = typeof(PlotXplorer).GetField("userDisplay", BindingFlags.NonPublic | BindingFlags.Instance);
            Press(chart, PlotModel.plotCommands.showMultiCommand);
            Assert.IsType<DualTimeMultiDisplay>(display.GetValue(sheet));
            Assert.True(chart.Commands[(int)PlotModel.plotCommands.showMultiCommand].Checked && !chart.Commands[(int)PlotModel.plotCommands.showOverlayCommand].Checked);
            Press(chart, PlotModel.plotCommands.showOverlayCommand);
            Assert.IsType<DualTimeDisplay>(display.GetValue(sheet));
            Assert.True(Drawn(chart).Contains(7) && Drawn(chart).Contains(-5));
        }
    }
}
