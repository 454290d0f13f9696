/*
 * Checks how the client's static data cache handles subscribe and unsubscribe. Each test counts
 * the notifications that reach the Listening handler.
 */
using NorsaVex.Compass.DataCollector.DataCollector;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using Xunit;

namespace NorsaVex.Compass.DataModel.Tests
{
    /// <summary>
    /// Subscriptions to the client's data cache, as the providers make and drop them.
    /// </summary>
    public class DataCacheTests
    {
        /// <summary>
        /// A new test class instance per test case starts this at zero.
        /// </summary>
        private int heard;

        private void Listening(CacheKey key)
        {
            heard++;
        }

        private void Other(CacheKey key)
        {
        }

        [Fact]
        public void DroppingAnotherHandlerKeepsTheSubscriber()
        {
            var key = new CacheKey(typeof(DataCacheTests), "drop-other");
            DataCache.Subscribe(key, Listening);
            // Removing a handler that was never subscribed leaves Listening in place. Method
            // groups made from the same method on the same instance compare equal, so Unsubscribe
            // can find it.
            DataCache.Unsubscribe(key, Other);

            DataCache.Insert(key, "data");
            DataCache.Unsubscribe(key, Listening);

            Assert.Equal(1, heard);
        }

        [Fact]
        public void TwoKeysDroppedDuringOneNotificationAreBothDropped()
        {
            var trigger = new CacheKey(typeof(DataCacheTests), "trigger");
            var first = new CacheKey(typeof(DataCacheTests), "first");
            var second = new CacheKey(typeof(DataCacheTests), "second");
            DataCache.Subscribe(first, Listening);
            DataCache.Subscribe(second, Listening);
            // Runs while the trigger's insert is being notified, removing two subscriptions at
            // once.
            DelegateForCacheKey dropBoth = k =>
            {
                DataCache.Unsubscribe(first, Listening);
                DataCache.Unsubscribe(second, Listening);
            };
            DataCache.Subscribe(trigger, dropBoth);

            DataCache.Insert(trigger, "data");
            DataCache.Unsubscribe(trigger, dropBoth);
            DataCache.Insert(first, "data");
            DataCache.Insert(second, "data");

            // Neither of the later inserts reaches Listening, so both removals made during the
            // notification took effect.
            Assert.Equal(0, heard);
        }
    }
}
