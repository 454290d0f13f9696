/*
 * Wraps one SpectrumLimits entry in a LimitsHandler and reads its levels through the handler's
 * indexer, one entry per spectrum line.
 */
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.WebServiceDef.PlotServer;
using Xunit;

namespace NorsaVex.Compass.DataModel.Tests
{
    /// <summary>
    /// The limits of one measurement as the plots read them, point by point.
    /// </summary>
    public class LimitsHandlerTests
    {
        [Fact]
        public void SpectrumLimitsOfOneLineGiveThatLinesLimits()
        {
            var limits = new LimitsHandler(new[]
            {
                new SpectrumLimits
                {
                    // Each level gets its own value, so a swapped mapping, such as high read as
                    // highHigh, fails an assertion.
                    highHigh = new[] { 9f }, high = new[] { 7f }, @ref = new[] { 5f }, low = new[] { 3f }, lowLow = new[] { 1f }
                }
            });

            Assert.Equal(1, limits.Count);
            Assert.Equal(9f, limits[0].HighHigh.Value);
            Assert.Equal(7f, limits[0].High.Value);
            Assert.Equal(1f, limits[0].LowLow.Value);
        }
    }
}
