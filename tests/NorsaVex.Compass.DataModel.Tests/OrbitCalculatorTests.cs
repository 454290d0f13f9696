using System.Collections.Generic;
using NorsaVex.Compass.WebServiceDef.LogViewService;
using Xunit;
using HarmoType = NorsaVex.Compass.OrbitCalculator.HarmoType;

namespace NorsaVex.Compass.DataModel.Tests
{
    public class OrbitCalculatorTests
    {
        private static IScalarPoint Point(float value)
        {
            return new DefaultScalarPoint(0, new MeasurementValue(value), new MeasurementValue(value), new MeasurementValue(value));
        }

        /// <summary>
        /// A first harmonic of true amplitude 10 at phase 0 gives the orbit's X its largest value at
        /// the first sample: 10 as it is, 10/√2 in RMS.
        /// </summary>
        [Theory]
        [InlineData(Detector.True, 10.0)]
        [InlineData(Detector.RMS, 7.0711)]
        public void TheFirstHarmonicIsScaledToTheDetector(Detector detector, double expected)
        {
            var calculator = new OrbitCalculator();
            calculator.InsertData(Point(1500), new Dictionary<HarmoType, IScalarPoint>
            {
                { HarmoType.Xa1, Point(10) }, { HarmoType.Xp1, Point(0) },
                { HarmoType.Ya1, Point(10) }, { HarmoType.Yp1, Point(90) }
            }, detector, detector);

            var orbit = calculator.GetHarmonic(1);

            Assert.Equal(expected, orbit.X[0], 3);
        }
    }
}
