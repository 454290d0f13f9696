/*
 * Drives the process-wide SynchronizationServer singleton with handler pairs, a sync handler and a
 * type-change handler per Register call, and fires either a sync or a machine-wide sync
 * activation. In each test the first handler unregisters during dispatch, and the second must
 * still be called as registered. The finally blocks unregister both pairs, and the second test
 * also deactivates synchronization, so the shared instance is left as found for other tests.
 */
using System;
using System.Collections.Generic;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataModel.Plot;
using Xunit;

namespace NorsaVex.Compass.DataModel.Tests
{
    /// <summary>
    /// The plots' synchronization hub, with a plot that stops listening when it gets an event.
    /// </summary>
    public class SynchronizationServerTests
    {
        [Fact]
        public void A_handler_that_unregisters_on_a_sync_event_leaves_the_next_one_notified()
        {
            SynchronizationServer hub = SynchronizationServer.Instance;
            var got = new List<string>();
            SynchronizationEventHandler typeChanged = (s, e) => { };
            SynchronizationEventHandler first = null;
            // first is declared as null beforehand so its own lambda can name it when
            // unregistering.
            first = (s, e) => { got.Add("first"); hub.Unregister(first, typeChanged); };
            SynchronizationEventHandler second = (s, e) => got.Add("second");
            hub.Register(first, typeChanged);
            hub.Register(second, typeChanged);
            try
            {
                hub.Synchronize(new SelectorSettings(), null, null, -1);
            }
            finally
            {
                hub.Unregister(first, typeChanged);
                hub.Unregister(second, typeChanged);
            }

            // The order matches registration order, and first appears once even though it
            // unregisters itself during dispatch.
            Assert.Equal(new[] { "first", "second" }, got);
        }

        [Fact]
        public void A_handler_that_unregisters_on_a_sync_type_change_leaves_the_next_one_notified()
        {
            SynchronizationServer hub = SynchronizationServer.Instance;
            var got = new List<ApplicationCommandType>();
            SynchronizationEventHandler sync = (s, e) => { };
            SynchronizationEventHandler first = null;
            // Here first sits in the type-change slot, and it unregisters that same pair.
            first = (s, e) => hub.Unregister(sync, first);
            SynchronizationEventHandler second = (s, e) => got.Add(e.CommandType);
            hub.Register(sync, first);
            hub.Register(sync, second);
            try
            {
                hub.ActivateMachineWideSyncronization(this, EventArgs.Empty);
            }
            finally
            {
                hub.Unregister(sync, first);
                hub.Unregister(sync, second);
                hub.DeactivateSynchronization(this, EventArgs.Empty);
            }

            Assert.Equal(ApplicationCommandType.MachineWideSync, Assert.Single(got));
        }
    }
}
