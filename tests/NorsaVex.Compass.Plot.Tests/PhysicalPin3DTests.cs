using ChartFX.WinForms;
using NorsaVex.Compass.DataModel.Plot;
using Xunit;
using PlotAxis = NorsaVex.Compass.Plot.Axis;

namespace NorsaVex.Compass.Plot.Tests
{
    public class PhysicalPin3DTests
    {
        /// <summary>A NaN position is taken as 0, as the guard says, and puts the pin on the first group.</summary>
        [Fact]
        public void ANaNPositionPutsThePinOnTheFirstGroup()
        {
            var pin = new PhysicalPin3D(new Chart(), PlotAxis.CreateXaxis(Xtype.Time, 200));

            pin.SetValue(double.NaN);

            Assert.Equal(0, pin.Value);
        }
    }
}
