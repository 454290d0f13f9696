/*
 * Builds a tracking DualTime over 100 empty samples spanning 10 revolutions with a tacho-pulse
 * trigger, and checks that GetTriggerPoints gives one index per revolution, 10 samples apart, with
 * the first index set by the trigger delay.
 */
using NorsaVex.Compass.PlotInternals;
using NorsaVex.Compass.WebServiceDef.PlotServer;
using Xunit;

namespace NorsaVex.Compass.DataModel.Tests
{
    public class DualTimeTests
    {
        /// <summary>
        /// 100 samples over 10 revolutions: a pulse every 10 samples, the first one placed by the
        /// fraction of the trigger delay.
        /// </summary>
        [Theory]
        [InlineData(0.7f, 3)]
        [InlineData(-0.7f, 7)]
        [InlineData(0.2f, 8)]
        [InlineData(-0.2f, 2)]
        public void TachoPulsesStartWithinTheFirstRevolution(float triggerDelay, int first)
        {
            var waveform = new DualTime(new Dut
            {
                X = new float[100],
                Y = new float[100],
                timeSpan = 10,
                Tracking = true,
                triggerValue = analyzerTriggerEnum.TachoPulse,
                triggerDelay = triggerDelay
            });

            var points = waveform.GetTriggerPoints();

            Assert.Equal(10, points.Count);
            // Expected first index: a delay of 0.7 gives 10 - 7 = 3, and a delay of -0.7 gives 7,
            // so a negative delay counts forward from zero.
            Assert.Equal(first, points[0]);
            Assert.Equal(first + 90, points[9]);
        }
    }
}
