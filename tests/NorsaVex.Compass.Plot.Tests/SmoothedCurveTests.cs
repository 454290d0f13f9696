/*
 * Checks linear smoothing of a trend by calling MultiDisplay's GetSmoothSelection through
 * SmoothProbe. SmoothProbe is a subclass that makes a 100 point Time axis and passes the range
 * 0..100 with linear smoothing. Two samples, at x 10 and 90 with y equal to x, must give a
 * straight line between them.
 */
using System.Collections.Generic;
using ChartFX.WinForms;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.Plot.Displays;
using Xunit;
using PlotAxis = NorsaVex.Compass.Plot.Axis;

namespace NorsaVex.Compass.Plot.Tests
{
    /// <summary>The smoothed trend curve between the samples in the plotted range.</summary>
    public class SmoothedCurveTests
    {
        private class SmoothProbe : MultiDisplay
        {
            public SmoothProbe(IScalarData data)
                : base(new ChartDriver(new Chart(), new PlotModel()), data, PlotAxis.CreateXaxis(Xtype.Time, 100), PlotModel.SmoothType.Linear) { }

            public IScalarData Smooth(IScalarData data)
            {
                return GetSmoothSelection(0, 100, data, PlotModel.SmoothType.Linear);
            }
        }

        [Fact]
        public void ALinearCurveThroughTwoSamplesRunsBetweenThem()
        {
            var points = new List<IScalarPoint>();
            foreach (float x in new[] { 10f, 90f })
            {
                var v = new MeasurementValue(x);
                points.Add(new DefaultScalarPoint(x, v, v, v));
            }
            var data = new CompensatedVectorCollection(points);

            IScalarData curve = new SmoothProbe(data).Smooth(data);

            // y = x between the samples at 10 and 90, at one plot point per unit.
            Assert.Equal(50, (float)curve[50].YLast, 3);
            // 89 is the last whole point before the sample at 90, so this checks that the line
            // still holds at its end.
            Assert.Equal(89, (float)curve[89].YLast, 3);
        }
    }
}
