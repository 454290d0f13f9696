/*
 * Reads a three-pole SingleAirGap reading through Count, the indexer and enumeration, and each
 * pole value shows up as YLast.
 */
using System.Linq;
using NorsaVex.Compass.PlotInternals;
using Xunit;

namespace NorsaVex.Compass.DataModel.Tests
{
    public class SingleAirGapTests
    {
        [Fact]
        public void EveryPoleOfAReadingIsCountedReadAndEnumerated()
        {
            var reading = new SingleAirGap(new[] { 1.5f, 2.5f, 3.5f }, 0.0, 1500f);

            Assert.Equal(3, reading.Count);
            Assert.Equal(3.5f, reading[2].YLast.Value);
            // An index past the last pole yields null rather than throwing.
            Assert.Null(reading[3]);
            Assert.Equal(new[] { 1.5f, 2.5f, 3.5f }, reading.Cast<IScalarPoint>().Select(p => p.YLast.Value));
        }
    }
}
