using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ChartFX.WinForms;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.Plot;
using NorsaVex.Compass.Plot.Displays;
using NorsaVex.Compass.WebServiceDef.LogViewService;
using Xunit;
using PlotAxis = NorsaVex.Compass.Plot.Axis;
using MachineState = NorsaVex.Compass.WebServiceDef.LogViewService.MachineState;

namespace NorsaVex.Compass.Plot.Tests
{
    /// <summary>
    /// Displays fed with a ramp y = x (x = 0..199) through the chart stand-in: the arrays handed to
    /// the chart, and the cursor readout at a known point.
    /// </summary>
    public class PlotDisplayTests
    {
        private const int Points = 200;

        private static IScalarData Ramp()
        {
            var points = new List<IScalarPoint>();
            for (int i = 0; i < Points; i++)
            {
                var v = new MeasurementValue((float)i);
                points.Add(new DefaultScalarPoint(i, v, v, v));
            }
            return new CompensatedVectorCollection(points);
        }

        private static void Show(Display display, IScalarData data)
        {
            var meas = new MeasurementType(MachineState.XPRUNNING, MeasName.XPDC, MonExt.XPMERESTRICTED, false, NodeLine.XPONLINE);
            IYaxis y = PlotAxis.CreateYaxis(meas, new MeasurementPhysicalsEx(new NodeDetailsEx3(), "k", "Compass"), false,
                new ScaleSize(0, Points - 1), 0, true);
            display.OverlayAdd("m", new ScalarPlot(data, y) { Displayable = true });
            display.Refresh();
        }

        /// <summary>The shown values of one series the chart was given.</summary>
        private static double[] Curve(Chart chart, int series)
        {
            return Enumerable.Range(0, chart.Data.Points).Select(p => chart.Data.Y[series, p]).Where(v => v < 1e100).ToArray();
        }

        [Fact]
        public void TrendDisplayHandsTheRampToTheChart()
        {
            var chart = new Chart();
            IScalarData data = Ramp();
            Show(new MultiDisplay(new ChartDriver(chart, new PlotModel()), data, PlotAxis.CreateXaxis(Xtype.Time, Points), PlotModel.SmoothType.None), data);
            double[] curve = Curve(chart, 1); // series 0 is the trend's nil plot
            Assert.Equal(0, curve.First(), 3);
            // the window ends one plot step short of the last sample (XTo = GetXvalue(PlotPoints - 1))
            Assert.InRange(curve.Max(), Points - 4, Points - 1);
        }

        [Fact]
        public void SpectrumDisplayHandsTheLinesToTheChart()
        {
            var chart = new Chart();
            IScalarData data = Ramp();
            Show(new SpectrumDisplay(new ChartDriver(chart, new PlotModel()), data, PlotAxis.CreateXaxis(Xtype.AmpRPM, Points)), data);
            double[] curve = Curve(chart, 0);
            Assert.InRange(curve.Min(), 0, 1); // the line at the first bin's edge is skipped
            Assert.InRange(curve.Max(), Points - 2, Points - 1);
        }

        [Fact]
        public void CursorReadoutGivesTheValueAtTheCursor()
        {
            var driver = new ChartDriver(new Chart(), new PlotModel());
            IScalarData data = Ramp();
            var display = new MultiDisplay(driver, data, PlotAxis.CreateXaxis(Xtype.Time, Points), PlotModel.SmoothType.None);
            Show(display, data);
            SortedList values = display.GetOverlayValues(50);
            Assert.StartsWith("50.00\t", ((CursorString)values.GetByIndex(0)).text);
        }
    }
}
