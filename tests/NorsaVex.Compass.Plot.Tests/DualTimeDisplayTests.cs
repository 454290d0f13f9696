using System.Collections.Generic;
using ChartFX.WinForms;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.Plot.Displays;
using Xunit;
using PlotAxis = NorsaVex.Compass.Plot.Axis;

namespace NorsaVex.Compass.Plot.Tests
{
    /// <summary>The cursor readout of the dual time (orbit) display at the end of its samples.</summary>
    public class DualTimeDisplayTests
    {
        [Fact]
        public void ACursorThatRoundsPastTheLastSampleDoesNotThrow()
        {
            var points = new List<IScalarPoint>();
            for (int i = 0; i < 10; i++)
            {
                var v = new MeasurementValue((float)i);
                points.Add(new DefaultScalarPoint(i, v, v, v));
            }
            var settings = new PlotModel();
            var driver = new ChartDriver(new Chart(), settings) { AuxDriver = new Orbit(new Chart(), settings) };
            var display = new DualTimeDisplay(driver, new CompensatedVectorCollection(points), PlotAxis.CreateXaxis(Xtype.TimeH, 5), new SensorAngles(settings));

            // 9.6 lies inside the 10 samples but rounds to 10: the readout of an out-of-range index.
            Assert.Equal(string.Empty, display.GetXLabel(9.6));
            Assert.Equal(0, display.GetXvalue(9.6));
            Assert.Equal(8, display.GetXvalue(8.4));
        }
    }
}
