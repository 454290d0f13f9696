using System.Windows.Forms;
using Xunit;

namespace NorsaVex.CMM.ControlPanel.Tests
{
  public class DlgTraceLogTests
  {
    public DlgTraceLogTests()
    {
      PanelEnvironment.Ensure();
    }

    /// <summary>A log4net level that the list does not offer (TRACE) is loaded, and OK saves without a crash.</summary>
    [Fact]
    public void OkSavesWhenTheStoredLevelIsNotInTheList()
    {
      PanelEnvironment.ResetCmmConfig();
      var ctrl = new KCMMCtrl();
      Assert.True(ctrl.Init(out string err), err);
      ctrl.SaveLogFileRollbacksToConfig("5", out err);
      ctrl.SaveLogLevelToConfig("TRACE", out err);
      Assert.Equal(string.Empty, err);

      using(var dialog = new DlgTraceLog { CMMCtrl = ctrl })
      {
        dialog.Show();
        Application.DoEvents();
        Assert.True((bool)PanelEnvironment.Call(dialog, "SaveTracelogSettings"));
      }
    }
  }
}
