/*
 * Exercises the CMM control panel's forms and helpers in the environment that PanelEnvironment
 * prepares. PanelEnvironment.Call and Get reach private handlers and controls, so each test runs a
 * form's logic directly instead of through clicks or timers. The tests that use KCMMCtrl reset the
 * CMM config first, so they don't depend on each other's writes. FakeControlService stands behind
 * the statistics view so that its rows follow only from fixed input.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using NorsaVex.CMM.ControlPanel.ControlService;
using NorsaVex.CMM.ControlPanel.StatisticsView;
using NorsaVex.Common.Util;
using Xunit;

namespace NorsaVex.CMM.ControlPanel.Tests
{
  /// <summary>
  /// xUnit makes a new instance for each test, so the constructor's setup runs before every test,
  /// including each row of a theory.
  /// </summary>
  public class ControlPanelTests
  {
    public ControlPanelTests()
    {
      PanelEnvironment.Ensure();
      // The invariant culture fixes the number and date text that the asserts compare, such as
      // "0.5", "0.4" and the performance dialog's run label.
      Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
      Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
    }

    /// <summary>With the CMM running, each state the service sends sets button, label and light.</summary>
    [Theory]
    [InlineData(MeasStateType.Running, "STOP_MEASACQ", "MEASACQ_STARTED")]
    [InlineData(MeasStateType.ServiceStarted, "START_MEASACQ", "MEASACQ_STOPPED")]
    [InlineData(MeasStateType.Error, "START_MEASACQ", "MEASACQ_STOPPED")]
    [InlineData(MeasStateType.Stopped, "WAIT", "WAIT")]
    [InlineData(MeasStateType.Pending, "WAIT", "WAIT")]
    [InlineData(MeasStateType.ServiceRestarting, "WAIT", "WAIT")]
    [InlineData(MeasStateType.JustRestarting, "WAIT", "WAIT")]
    [InlineData(MeasStateType.Undefined, "STOP_MEASACQ", "MEASACQ_STARTED")]
    public void PanelShowsTheStateTheServiceSends(MeasStateType sent, string buttonKey, string labelKey)
    {
      PanelEnvironment.StartCmmProcess();
      // Passing true lets Activator use a constructor that need not be public.
      var panel = (frmCMMPanel)Activator.CreateInstance(typeof(frmCMMPanel), true);
      try
      {
        // From a running acquisition (Undefined is ignored and leaves it shown).
        Broadcast(panel, MeasStateType.Running);
        Broadcast(panel, sent);

        // The expected texts are looked up by resource key, so the asserts follow whatever text
        // the resources give for each key.
        Assert.Equal(KResManager.GetResString(buttonKey), PanelEnvironment.Get<Button>(panel, "btnStartStop").Text);
        Assert.Equal(KResManager.GetResString(labelKey), PanelEnvironment.Get<Label>(panel, "lblMeasAcq").Text);
      }
      finally
      {
        // Every row ends by sending ServiceStarted, which by its own row shows the stopped texts,
        // so each case leaves the panel in the same state before it is disposed.
        Broadcast(panel, MeasStateType.ServiceStarted);
        panel.Dispose();
      }
    }

    /// <summary>
    /// Builds a state whose current and target values are equal and whose initiator is the CMM
    /// service. It is passed to HandleBroadcast as the first argument, with empty event args, the
    /// way an event handler would receive it.
    /// </summary>
    private static void Broadcast(frmCMMPanel panel, MeasStateType state)
    {
      var data = new EventStateData { MeasuringState = new CmmMeasuringState { CurrentState = state, TargetState = state, Initiator = StateInitiator.CmmService } };
      PanelEnvironment.Call(panel, "HandleBroadcast", data, EventArgs.Empty);
    }

    /// <summary>The password stored through KPasswordHandling opens the panel; anything else asks again.</summary>
    [Theory]
    [InlineData("secret", "secret", DialogResult.OK)]
    [InlineData("secret", "Secret", DialogResult.Retry)]
    [InlineData("secret", "", DialogResult.Retry)]
    [InlineData("", "", DialogResult.OK)]
    public void PasswordDialogAcceptsOnlyTheStoredPassword(string stored, string typed, DialogResult expected)
    {
      // Init must succeed before the password can be written; the saved value is then read back by
      // LoadPasswordFromFile to feed the dialog.
      var handling = new KPasswordHandling();
      Assert.True(handling.Init(out string err), err);
      handling.SavePasswordToFile(stored, out err);
      Assert.Equal(string.Empty, err);

      // By the rows, the match is case sensitive ("Secret" is refused against "secret"), and an
      // empty stored password accepts only an empty entry.
      using(var dialog = new DlgPassword { PasswordInFile = handling.LoadPasswordFromFile(out err) })
      using(var closer = new System.Windows.Forms.Timer { Interval = 200 })
      {
        // Closes the "invalid password" message box that a wrong entry brings up.
        closer.Tick += (s, e) =>
        {
          // ToList copies the forms first, because closing one changes Application.OpenForms while
          // it is enumerated. The password dialog itself is left open so that its DialogResult can
          // still be read.
          foreach(Form open in Application.OpenForms.Cast<Form>().Where(f => !(f is DlgPassword)).ToList())
            open.Close();
        };
        // The timer is started before the click: if a wrong entry shows a modal box, the call
        // below blocks until a tick closes it.
        closer.Start();
        PanelEnvironment.Get<TextBox>(dialog, "tbPassword").Text = typed;
        // The dialog is never shown; the handler is called with the dialog as sender, and the
        // result is read from the DialogResult it sets.
        PanelEnvironment.Call(dialog, "BtnOkOnClick", dialog, EventArgs.Empty);
        Assert.Equal(expected, dialog.DialogResult);
      }
    }

    /// <summary>The statistics view computes its rows and the sum row from the service's statistics.</summary>
    [Fact]
    public void StatisticsViewComputesRowsFromServiceStatistics()
    {
      // Both entries start at t0. Pump runs for 100 s and Fan for none, so Fan's rate columns test
      // the zero-length case.
      var t0 = new DateTime(2026, 1, 1, 8, 0, 0, DateTimeKind.Utc);
      var service = new FakeControlService
      {
        Statistics = new[]
        {
          new MeasuremenetStatistics { Name = "Pump.Running.Velocity", Started = t0, Stopped = t0.AddSeconds(100), NumberOfResults = 50, NumberOfAcceptedResults = 40, Duration = 20000, AmplitudeTrigger = 5 },
          new MeasuremenetStatistics { Name = "Fan.Speed", Started = t0, Stopped = t0, NumberOfResults = 10, NumberOfAcceptedResults = 10, IntervalTrigger = 10 }
        },
        MachineStates = new[] { new MeasurementStatisticsCollectorMachineStateValue { MachineName = "Pump", Name = "Running", ActiveInMilliseconds = 3723000 } }
      };

      // The view gets the fake service; the test passes null as its second argument.
      using(var view = new FrmStatisticsView(service, null))
      {
        // Called directly, so the list is filled before it is read.
        PanelEnvironment.Call(view, "GetAndProcessStatistic");
        string[][] rows = PanelEnvironment.Get<ListView>(view, "lvStatisticResults").Items.Cast<ListViewItem>()
          .Select(item => item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(sub => sub.Text).ToArray()).ToArray();

        // One sum row comes first, then one row per statistic ordered by name, so Fan.Speed comes
        // before Pump.Running.Velocity even though it was given second.
        Assert.Equal(3, rows.Length);
        // The sum row adds the counts (50 + 10 = 60 results, 40 + 10 = 50 accepted). Its 90 is the
        // mean of the rows' 80 and 100, and its 10 is the mean of their 20 and 0. It leaves the
        // machine-state column empty.
        Assert.Equal(new[] { "Sum of all Entries", "60", "50", "90", "0.5", "0.4", "10", "", "5", "10", "0", "0" }, rows[0]);
        Assert.Equal(new[] { "Fan.Speed", "10", "10", "100", "0", "0", "0", "00:00:00", "0", "10", "0", "0" }, rows[1]);
        // 40 of 50 accepted gives 80. Over the 100 s run, 50 and 40 results give 0.5 and 0.4 per
        // second. Duration 20000 shows as 20. The Pump/Running machine state's 3723000 ms is 1 h 2
        // min 3 s, shown as 01:02:03, while Fan, with no state, shows 00:00:00.
        Assert.Equal(new[] { "Pump.Running.Velocity", "50", "40", "80", "0.5", "0.4", "20", "01:02:03", "5", "0", "0", "0" }, rows[2]);
      }
    }

    /// <summary>Host, plant and CMM name saved by the panel are what the CMM's KApplicationHelper reads back.</summary>
    [Fact]
    public void SetupSavedByKCMMCtrlIsReadBackUnderTheCmmKeys()
    {
      // The test starts from a reset config; Assert.Single at the end then requires exactly one
      // ServerName entry after the save.
      PanelEnvironment.ResetCmmConfig();
      var ctrl = new KCMMCtrl();
      Assert.True(ctrl.Init(out string err), err);

      ctrl.SaveSetupDataToConfig("10.0.0.7", "Plant A", "Line 1.cmm", out err);
      Assert.Equal(string.Empty, err);

      // The values are read back from the same file through KApplicationHelper. This shows that
      // the panel writes the keys the CMM reads, with the plant and CMM names kept intact, spaces
      // and dot included.
      string file = PanelEnvironment.CmmConfig;
      Assert.Equal("10.0.0.7", NorsaVex.CMM.Common.KApplicationHelper.LoadSetupServerNameFromConfig(file, out err));
      Assert.Equal("Plant A", NorsaVex.CMM.Common.KApplicationHelper.LoadSetupDbNameFromConfig(file, out err));
      Assert.Equal("Line 1.cmm", NorsaVex.CMM.Common.KApplicationHelper.LoadSetupCmmNameFromConfig(file, out err));
      var doc = new XmlDocument();
      doc.Load(PanelEnvironment.CmmConfig);
      Assert.Single(doc.SelectNodes("//appSettings/add[@key='ServerName']").Cast<XmlNode>());
    }

    /// <summary>The trace log settings are written into the CMM's log4net section and read back.</summary>
    [Fact]
    public void TraceLogSettingsRoundTripThroughTheLog4NetSection()
    {
      PanelEnvironment.ResetCmmConfig();
      var ctrl = new KCMMCtrl();
      Assert.True(ctrl.Init(out string err), err);
      // After a reset the size reads as 10 MB, split into a number and a unit.
      Assert.Equal(new[] { "10", "MB" }, ctrl.LoadLogFileSizeFromConfig(out err));

      // The number/unit pair is stored as one joined value, 512KB, in LogFileAppender's
      // MaximumFileSize param, as the XML check below confirms.
      ctrl.SaveLogFileSizeToConfig(new[] { "512", "KB" }, out err);
      ctrl.SaveLogLevelToConfig("DEBUG", out err);
      ctrl.SaveLogFileRollbacksToConfig("7", out err);
      Assert.Equal(string.Empty, err);

      Assert.Equal(new[] { "512", "KB" }, ctrl.LoadLogFileSizeFromConfig(out err));
      Assert.Equal("DEBUG", ctrl.LoadLogLevelFromConfig(out err));
      Assert.Equal("7", ctrl.LoadLogFileRollbacksFromConfig(out err));
      // None of these saves touches the log file name, which still reads cmm.log.
      Assert.Equal("cmm.log", ctrl.LoadLogFileFromConfig(out err));
      var doc = new XmlDocument();
      doc.Load(PanelEnvironment.CmmConfig);
      Assert.Equal("512KB", ((XmlElement)doc.SelectSingleNode("//appender[@name='LogFileAppender']/param[@name='MaximumFileSize']")).GetAttribute("value"));
      // The trace log options show them.
      using(var dialog = new DlgTraceLog { CMMCtrl = ctrl })
      {
        // Show plus DoEvents lets the dialog process its pending messages before its controls are
        // read.
        dialog.Show();
        Application.DoEvents();
        Assert.Equal(7, PanelEnvironment.Get<NumericUpDown>(dialog, "nudTraceLogFileRollbacks").Value);
        Assert.Equal(512, PanelEnvironment.Get<NumericUpDown>(dialog, "nudFileSize").Value);
      }
    }

    /// <summary>Show trace log starts the trace viewer beside the panel on the CMM's log file, which it shows within seconds.</summary>
    [Fact]
    public void ShowTraceLogShowsTheLogFileInTheViewerWithinSeconds()
    {
      PanelEnvironment.ResetCmmConfig();
      PanelEnvironment.StartCmmProcess();
      string log = System.IO.Path.Combine(PanelEnvironment.Root, "cmm.log");
      // Six minutes of the CMM's trace lines (about 1 MB).
      System.IO.File.WriteAllLines(log, Enumerable.Range(0, 10000).Select(i => DateTime.Today.AddMilliseconds(36 * i).ToString("yyyy-MM-dd HH:mm:ss,fff")
        + " INFO  [" + (4 + i % 9) + "] NorsaVex.CMM.CmmApplication - Measurement 'Pump " + i % 12 + " DE' value " + i % 97 / 10.0 + " mm/s sent to server"));
      var panel = (frmCMMPanel)Activator.CreateInstance(typeof(frmCMMPanel), true);
      try
      {
        // The panel's own CMM handling, as its Load initialises it.
        var ctrl = PanelEnvironment.Get<KCMMCtrl>(panel, "CMMCtrl");
        Assert.True(ctrl.Init(out string err), err);
        // Points the panel's config at the written file, so that ShowTraceLogFile opens it.
        ctrl.SaveLogFileToConfig(log, out err);
        PanelEnvironment.Call(panel, "ShowTraceLogFile");
        // The viewer's process, found by its command line (mono runs it under Mono).
        System.Diagnostics.Process viewer = null;
        // Polls up to 100 times, 100 ms apart; the sleep sits in the for's increment, so the first
        // look comes without delay.
        for(int i = 0; i < 100 && viewer == null; i++, Thread.Sleep(100))
          viewer = System.Diagnostics.Process.GetProcesses().FirstOrDefault(p =>
          {
            // /proc/<pid>/cmdline holds a process's arguments joined by NUL bytes; Contains still
            // finds the viewer's name and the log path. Processes that vanish or can't be read
            // throw and are skipped.
            try { string line = System.IO.File.ReadAllText("/proc/" + p.Id + "/cmdline"); return line.Contains("SimpList.exe") && line.Contains(log); }
            catch(Exception) { return false; }
          });
        Assert.NotNull(viewer);
        // Its window, named after the log, is on the screen within seconds.
        bool shown = false;
        // The window title is polled the same way, for up to 10 s.
        for(int i = 0; i < 100 && !shown; i++, Thread.Sleep(100))
          shown = PanelEnvironment.IsWindowShown("cmm.log - SimpList");
        // The viewer is killed before the assert, so a failed check does not leave it running.
        viewer.Kill();
        Assert.True(shown, "The viewer did not show the log within 10 s.");
      }
      finally
      {
        panel.Dispose();
      }
    }

    /// <summary>
    /// The performance dialog lists the runs of the data collector set "CMM Performance Counter": here one
    /// run of 1 January 2026 that has neither its counter log nor its report.
    /// </summary>
    [Fact]
    public void PerformanceDialogListsTheRunsOfTheDataCollectorSet()
    {
      // The set's definition gives RootPath as a perf folder holding one run folder,
      // CMM_20260101-000001, with no files in it.
      string set = System.IO.Path.Combine(PlaLibrary.DataCollectorSetClass.StorePath, "CMM Performance Counter.xml");
      string runs = System.IO.Path.Combine(PanelEnvironment.Root, "perf");
      System.IO.Directory.CreateDirectory(System.IO.Path.Combine(runs, "CMM_20260101-000001"));
      System.IO.Directory.CreateDirectory(PlaLibrary.DataCollectorSetClass.StorePath);
      // Any existing definition is kept and written back in finally; if there was none, the test's
      // file is deleted.
      string saved = System.IO.File.Exists(set) ? System.IO.File.ReadAllText(set) : null;
      System.IO.File.WriteAllText(set, "<DataCollectorSet><RootPath>" + runs + "</RootPath><PerformanceCounterDataCollector><FileName>CMM</FileName>"
        + "</PerformanceCounterDataCollector></DataCollectorSet>");
      // The counter category as the CMM's installer registers it (under Mono it lasts in this process only).
      if(!System.Diagnostics.PerformanceCounterCategory.Exists("NorsaVex CMM"))
        System.Diagnostics.PerformanceCounterCategory.Create("NorsaVex CMM", "CMM", System.Diagnostics.PerformanceCounterCategoryType.SingleInstance, "Spectrums", "");
      try
      {
        using(var dialog = new DlgPerformance())
        {
          dialog.Show();
          Application.DoEvents();
          ListView list = PanelEnvironment.Get<ListView>(dialog, "listViewEx");
          Assert.Single(list.Items);
          // Its date and number; its counter log and report buttons are off, as neither file is there.
          Assert.Equal("01/01/2026 (1)", list.Controls.OfType<Label>().Single().Text);
          Assert.Equal(new[] { false, false }, list.Controls.OfType<Button>().Select(b => b.Enabled));
        }
      }
      finally
      {
        if(saved == null)
          System.IO.File.Delete(set);
        else
          System.IO.File.WriteAllText(set, saved);
      }
    }
  }

  /// <summary>The control service's answers for the statistics view.</summary>
  internal class FakeControlService : IControlService
  {
    /// <summary>
    /// The fields are public so that a test can set them in an initializer. They default to empty
    /// arrays, so one left unset yields no entries instead of null.
    /// </summary>
    public MeasuremenetStatistics[] Statistics = new MeasuremenetStatistics[0];
    public MeasurementStatisticsCollectorMachineStateValue[] MachineStates = new MeasurementStatisticsCollectorMachineStateValue[0];

    public MeasuremenetStatistics[] GetStatistics() => Statistics;
    public MeasurementStatisticsCollectorMachineStateValue[] GetMachineStateStatistics() => MachineStates;
    /// <summary>
    /// The remaining members give fixed answers or do nothing: collection is on, registration
    /// succeeds, and the measuring state is a new default.
    /// </summary>
    public bool GetStatisticsCollection() => true;
    public bool RegisterClient(string identifier) => true;
    public System.Threading.Tasks.Task<bool> RegisterClientAsync(string identifier) => System.Threading.Tasks.Task.FromResult(true);
    public string ShowMeasStatus() => string.Empty;
    public CmmMeasuringState GetMeasuringState() => new CmmMeasuringState();
    public void SetMeasuring(CmmMeasuringState measuringState) { }
    public void SetStatisticsCollection(bool active) { }
  }
}
