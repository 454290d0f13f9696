/*
 * Drives CmmCheck by hand: it sets the Successful property twice through reflection, then calls
 * the tick handler directly instead of waiting for a timer, and counts how often CmmStateChanged
 * is raised.
 */
using System.Reflection;
using Xunit;

namespace NorsaVex.CMM.ControlPanel.Tests
{
  public class CmmCheckTests
  {
    /// <summary>Two checks between ticks both find the CMM reachable: the next tick still reports the change.</summary>
    [Fact]
    public void StateChangeIsRaisedWhenTwoChecksReportTheSameResult()
    {
      using(var check = new CmmCheck { Host = "127.0.0.1:1", CMMPath = "Xplorer/config/cmm/", Plant = "Plant1", CMM = "CMM1" })
      {
        int changes = 0;
        check.CmmStateChanged += () => changes++;
        check.StartStopCheck(true);
        PropertyInfo successful = typeof(CmmCheck).GetProperty("Successful");
        // The second set repeats the same value, yet the tick must still raise the change exactly
        // once.
        successful.SetValue(check, true);
        successful.SetValue(check, true);

        PanelEnvironment.Call(check, "TimerOnTick", check, System.EventArgs.Empty);

        Assert.Equal(1, changes);
        check.StartStopCheck(false);
      }
    }
  }
}
