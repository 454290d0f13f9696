/*
 * Checks that a ProfileSynthesizer's profiles follow the measurements added to and removed from
 * it, and that it raises Changed once for each new list given to its tacho data. Every data set is
 * a ScalarDataWrapper around an empty ArrayList, so the tests cover the bookkeeping of profiles
 * and not their values.
 */
using System.Collections;
using NorsaVex.Compass.DataModel;
using Xunit;

namespace NorsaVex.Compass.DataModel.Tests
{
    /// <summary>
    /// The profiles a profile plot draws over the tacho speed.
    /// </summary>
    public class ProfileSynthesizerTests
    {
        private static ScalarDataWrapper Data()
        {
            return new ScalarDataWrapper(null) { List = new ArrayList() };
        }

        [Fact]
        public void ARemovedMeasurementLeavesTheComputedProfiles()
        {
            var synthesizer = new ProfileSynthesizer(Data(), 0.0, 3000.0, 30);
            synthesizer.AddMeasurement("a", Data());
            synthesizer.AddMeasurement("b", Data());
            Assert.Equal(2, synthesizer.ProfileList.Count);

            synthesizer.RemoveMeasurement("a");

            Assert.False(synthesizer.ProfileList.Contains("a"));
            Assert.Equal(1, synthesizer.ProfileList.Count);
        }

        [Fact]
        public void CountIncludesMeasurementsAddedBeforeAnyProfileIsRead()
        {
            var synthesizer = new ProfileSynthesizer(Data(), 0.0, 3000.0, 30);
            synthesizer.AddMeasurement("a", Data());

            Assert.Equal(1, synthesizer.Count);
        }

        [Fact]
        public void EnumeratingGivesTheProfilesOfTheCurrentMeasurements()
        {
            var synthesizer = new ProfileSynthesizer(Data(), 0.0, 3000.0, 30);
            synthesizer.AddMeasurement("a", Data());
            int before = 0;
            // Enumerated once before and once after adding b: counts of 1 then 2 show the
            // enumerator reflects the measurements present when it runs, not a list fixed earlier.
            foreach (object profile in synthesizer) before++;

            synthesizer.AddMeasurement("b", Data());
            int after = 0;
            foreach (object profile in synthesizer) after++;

            Assert.Equal(1, before);
            Assert.Equal(2, after);
        }

        [Fact]
        public void EachTachoChangeNotifiesOnce()
        {
            ScalarDataWrapper tacho = Data();
            var synthesizer = new ProfileSynthesizer(tacho, 30);
            int notified = 0;
            synthesizer.Changed += (sender, args) => notified++;

            // Three assignments of a new empty ArrayList must raise Changed three times: none may
            // be skipped because the contents are equal, and none may notify more than once.
            for (int i = 0; i < 3; i++)
            {
                tacho.List = new ArrayList();
            }

            Assert.Equal(3, notified);
        }
    }
}
