using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.Plot.Axes;
using Xunit;

namespace NorsaVex.Compass.Plot.Tests
{
    public class YaxisRPMTests
    {
        /// <summary>A machine standing still gives the speed axis 0 to 0 rpm, which it widens as it does any constant speed.</summary>
        [Theory]
        [InlineData(0.0, 0.0, 100.0)]
        [InlineData(1500.0, 1400.0, 1600.0)]
        public void AConstantSpeedGivesTheAxisASpan(double speed, double min, double max)
        {
            var axis = new YaxisRPM { Size = new ScaleSize(speed, speed) };

            Assert.Equal(new[] { min, max }, new[] { axis.Size.Min, axis.Size.Max });
        }
    }
}
