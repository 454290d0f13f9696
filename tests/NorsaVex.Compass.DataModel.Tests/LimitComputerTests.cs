/*
 * Feeds LimitComputer a LimitsHandler built from scalar or spectrum limits plus an x range, then
 * reads its danger-high and alert-high curves as scalar data, where X is the plot position and
 * YMax is the limit level.
 */
using System.Linq;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.WebServiceDef.PlotServer;
using Xunit;

namespace NorsaVex.Compass.DataModel.Tests
{
    /// <summary>
    /// The limit curves a plot draws over its x range.
    /// </summary>
    public class LimitComputerTests
    {
        private static ScalarLimits Scalar(float highHigh, float high)
        {
            // Only the two high levels vary; ref, low and lowLow stay at 5, 3 and 1 so they can't
            // be mistaken for the checked values.
            return new ScalarLimits { highHigh = highHigh, high = high, @ref = 5f, low = 3f, lowLow = 1f };
        }

        [Fact]
        public void OneLimitSitsAtTheStartOfTheRange()
        {
            var computer = new LimitComputer(new LimitsHandler(new[] { Scalar(9f, 7f) }), 100, 10.0, 20.0);

            IScalarPoint point = computer.DangerHighPoints()[0];

            Assert.Equal(10.0, point.X);
            Assert.Equal(9f, point.YMax.Value);
        }

        [Fact]
        public void EachCurveKeepsItsOwnPoints()
        {
            var limits = new LimitsHandler(new[] { new SpectrumLimits { highHigh = new[] { 9f, 9f }, high = new[] { 7f, 7f } } });
            var computer = new LimitComputer(limits, 100, 0.0, 100.0);

            IScalarData dangerHigh = computer.DangerHighPoints();
            IScalarData alertHigh = computer.AlertHighPoints();

            // Two spectrum values over 0 to 100 become points at both ends of the range.
            Assert.Equal(new[] { 0.0, 100.0 }, dangerHigh.Cast<IScalarPoint>().Select(p => p.X));
            Assert.Equal(9f, dangerHigh[0].YMax.Value);
            Assert.Equal(7f, alertHigh[0].YMax.Value);
        }
    }
}
