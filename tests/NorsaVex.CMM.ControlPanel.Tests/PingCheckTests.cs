/*
 * Checks that PingCheck falls from success to failure: Successful is forced true through
 * reflection, the tick handler is called directly, and the test waits for PingStatusChanged from a
 * name under .invalid, a domain reserved never to resolve.
 */
using System.Reflection;
using System.Threading;
using Xunit;

namespace NorsaVex.CMM.ControlPanel.Tests
{
  public class PingCheckTests
  {
    /// <summary>A host that answered before and no longer resolves: the indicator turns to failure.</summary>
    [Fact]
    public void HostThatStopsResolvingShowsFailure()
    {
      using(var check = new PingCheck { HostNameOrAddress = "no-such-host.invalid" })
      using(var changed = new ManualResetEventSlim())
      {
        check.PingStatusChanged += () => changed.Set();
        check.StartStopCheck(true);
        typeof(PingCheck).GetProperty("Successful").SetValue(check, true);

        PanelEnvironment.Call(check, "TimerOnTick", check, System.EventArgs.Empty);

        // Waits up to 10 s for the event; false means no change was raised in that time.
        Assert.True(changed.Wait(10000));
        Assert.False(check.Successful);
        check.StartStopCheck(false);
      }
    }
  }
}
