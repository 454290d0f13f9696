/*
 * Builds a PVDisplay on a chart driver whose auxiliary driver shares the same PlotModel, then
 * refreshes it with ten points before any measurement is shown.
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
    /// <summary>The PV display refreshed before any measurement with loaded units is shown.</summary>
    public class PVDisplayTests
    {
        [Fact]
        public void ARefreshWithoutAShownMeasurementDoesNotThrow()
        {
            var settings = new PlotModel();
            var driver = new ChartDriver(new Chart(), settings) { AuxDriver = new ChartDriver(new Chart(), settings) };
            var points = new List<IScalarPoint>();
            for (int i = 0; i < 10; i++)
            {
                var v = new MeasurementValue((float)i);
                // x = i, with min, last and max all equal to i.
                points.Add(new DefaultScalarPoint(i, v, v, v));
            }
            var display = new PVDisplay(driver, new CompensatedVectorCollection(points), PlotAxis.CreateXaxis(Xtype.Time, 5));

            // Record.Exception returns null when the call throws nothing.
            Assert.Null(Record.Exception(() => display.Refresh()));
        }
    }
}
