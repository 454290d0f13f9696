/*
 * Shows one spectrum with lines at 10 to 40 Hz in a Campbell display, refreshes it twice, then
 * checks the ChartSetup the driver holds. ShowTwice wires the display with a time z axis, a y axis
 * scaled 0..4 for the four amplitudes, one overlay named "m", an x axis set to Hz and a zoom over
 * the data's x range. The tests turn on the second Refresh. It must not add a second frequency
 * axis or curve. It must also keep the Hz unit and the logarithmic runup scale that the first
 * refresh set up.
 */
using System.Linq;
using ChartFX.WinForms;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.Plot.Axes;
using NorsaVex.Compass.Plot.Displays;
using NorsaVex.Compass.WebServiceDef.LogViewService;
using Xunit;
using PlotAxis = NorsaVex.Compass.Plot.Axis;
using MachineState = NorsaVex.Compass.WebServiceDef.LogViewService.MachineState;
using Spectrum = NorsaVex.Compass.WebServiceDef.PlotServer.Spectrum;

namespace NorsaVex.Compass.Plot.Tests
{
    /// <summary>The Campbell display of one spectrum with lines at 10, 20, 30 and 40 Hz, refreshed twice.</summary>
    public class CampbellDisplayTests
    {
        private static ChartDriver ShowTwice(Xtype xtype, Chart chart = null)
        {
            var settings = new PlotModel();
            // A chart can be passed in so a test can read its Data after the refreshes; otherwise
            // a new one is used.
            var driver = new Campell(chart ?? new Chart(), settings);
            var spectrum = new Spectrum { Time = 1000000, Rpm = 1500, Noofcomponents = 4, Value = new[] { 1f, 2f, 3f, 4f } };
            IScalarData data = new SingleSpectrum(spectrum, new[] { 10f, 20f, 30f, 40f });
            var display = new CampbellDisplay(driver, data, PlotAxis.CreateXaxis(xtype, 400));
            display.XAxis.HZRatherThanCPM = true;
            var meas = new MeasurementType(MachineState.XPRUNNING, MeasName.X, MonExt.XPMERESTRICTED, false, NodeLine.XPONLINE);
            IYaxis y = PlotAxis.CreateYaxis(meas, new MeasurementPhysicalsEx(new NodeDetailsEx3(), "k", "Compass"), false,
                new ScaleSize(0, 4), 0, true);
            display.OverlayAdd("m", new ScalarPlot(data, y) { Displayable = true });
            display.ZAxis = new ZaxisTime();
            display.Zoom(data.MinX, data.MaxX);

            display.Refresh();
            display.Refresh();
            return driver;
        }

        [Fact]
        public void ASecondRefreshKeepsOneFrequencyAxisAndOneCurveWithItsData()
        {
            var chart = new Chart();
            ChartSetup setup = ShowTwice(Xtype.AmpRPM, chart).Setup;

            Assert.Single(setup.yaxes);
            Assert.Single(setup.Curves);
            // Series is read from the chart itself rather than from the setup, so this checks what
            // the chart was actually given.
            Assert.Equal(1, chart.Data.Series);
        }

        [Fact]
        public void ASecondRefreshKeepsTheFrequencyAxisInHz()
        {
            IYaxis frequencies = ShowTwice(Xtype.AmpRPM).Setup.yaxes.Last();

            // 40 Hz, not 2400 CPM; the lowest line less one step of 1 Hz (four lines count as a CPB spectrum).
            Assert.Equal(40, frequencies.Size.Max, 3);
            Assert.Equal(9, frequencies.Size.Min, 3);
        }

        [Fact]
        public void ASecondRefreshOfARunupKeepsTheLogarithmicFrequencyAxis()
        {
            IYaxis frequencies = ShowTwice(Xtype.CAMPBELL1DRunup).Setup.yaxes.Last();

            Assert.True(frequencies.Log);
            Assert.Equal(1, frequencies.Size.Min, 3);
            Assert.Equal(100000, frequencies.Size.Max, 3);
        }
    }
}
