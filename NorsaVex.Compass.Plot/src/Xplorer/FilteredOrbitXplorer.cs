/*
 * Shows a filtered orbit of two shaft channels next to a time plot with a single cursor. The
 * constructor seeds the show-measurements with the X element's displacement, angle and optional
 * speed children, and a dropped element adds the same set as the Y channel. Each cursor move reads
 * the value of every displayed measurement at the cursor and maps it to a HarmoType slot. It
 * passes these to FilteredOrbitData to draw on the orbit chart, then recomputes the SMax and peak
 * readouts. showData rebuilds the time display and cursor after InitializePlotSetup has picked the
 * two displacement elements. Initialize must run after Settings is assigned, because every driver
 * and data object is built from it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

using ChartFX.WinForms;


using NorsaVex.Compass.DataModel;
using CommonDataModel = NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.PlotInternals;
using static NorsaVex.Compass.OrbitCalculator;
using NorsaVex.Compass.Plot.Displays;

using LogViewService = NorsaVex.Compass.WebServiceDef.LogViewService;

using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using NorsaVex.Compass.Plot.Common;
using NorsaVex.Compass.Plot.PlotCursor;

namespace NorsaVex.Compass.Plot.Xplorer
{
  /// <summary>
  /// Holds two charts: the inherited time chart with its cursor, and the `orbit` chart that is
  /// redrawn from cursor values in ICursor_CursorChangedEndingHook.
  /// </summary>
  public class FilteredOrbitXplorer : PlotXplorer
  {
    #region private members and fields

    /// <summary>
    /// Second chart, docked at the top of the right panel; OrbitLayout keeps its plot area square.
    /// </summary>
    private ChartFX.WinForms.Chart orbit;
    /// <summary>
    /// Orbit driver bound to `orbit`; it draws the orbit and reports the inside size used for
    /// squaring.
    /// </summary>
    private ChartDriver orbitDriver;
    /// <summary>
    /// Entry 0 is the first harmonic and entry 1 the second; ComboIndex + 1 is passed as the
    /// harmonic order. It is enabled only when both elements have a filtered orbit plot and a
    /// second harmonic.
    /// </summary>
    private ComBoxOnline comboBoxHarmonic;
    private Label labelHarmonicCombo;
    /// <summary>
    /// Holds the X and Y displacement elements, the snapshot reference, the user scaling and the
    /// last computed orbit data.
    /// </summary>
    private FilteredOrbitData orbitData;
    /// <summary>
    /// Stays null until ShowCursorPositionAsOrbit fills it through its ref argument; the snapshot
    /// handlers return early while it is null.
    /// </summary>
    private OrbitDisplay orbitDisplay;
    private OrbitReadOut readOutSMax;
    private OrbitReadOut readOutPeak;

    /// <summary>
    /// Created in CreateXplorerContextMenuEntries and shown only when the mouse is over the orbit
    /// chart.
    /// </summary>
    private ToolStripMenuItemEx orbitDirectionSetup;
    private ToolStripMenuItemEx orbitAxisScalingMenu;
    /// <summary>
    /// Set by the MouseHitOrbitChart getter on each context-menu opening; it is non-null only when
    /// the hit test landed on an axis.
    /// </summary>
    private ChartFX.WinForms.Axis orbitAxis;
    /// <summary>
    /// Keys each displayed measurement element to its slot: X, PHIX, NX or PHIN, with suffix 1 for
    /// channel 0 and 2 for channel 1. It is cleared when the Y channel changes and rebuilt whenever
    /// its count differs from the displayed measurements.
    /// </summary>
    private Dictionary<ITreeElement, HarmoType> map = new Dictionary<ITreeElement, HarmoType>();
    /// <summary>
    /// Shared with orbitData. It is reinitialized from the two displacement elements before each
    /// redraw and before a rotation setup.
    /// </summary>
    private PlotPhysicals orbitPhysicals;
    /// <summary>
    /// Created only when the constructor seeds the measurements; Dispose unregisters it when
    /// present.
    /// </summary>
    private MeasurementTreeElementProvider measurementTreeElementProvider;
    /// <summary>
    /// Combo entries in order; ComboBoxHarmoSelectedIndexChanged compares the selected text against
    /// the first entry's text.
    /// </summary>
    private readonly string[] harmos = new string[] { Compass.TextRepository.Instance.GetText("Plot.OnlineOrbitXplorer.1stHarmo.Text"),
																                      Compass.TextRepository.Instance.GetText("Plot.OnlineOrbitXplorer.2ndHarmo.Text") };

    #endregion

    #region public FilteredOrbitXplorer: constructor


    /// <summary>
    /// Uses an empty PlotModel and does not call Initialize, so no drivers or data objects are
    /// created here.
    /// </summary>
    public FilteredOrbitXplorer()
    {
      InitializeComponent();
      Settings = new PlotModel();
    }

    /// <summary>
    /// Builds the explorer for `element` as the X channel, unless the settings already carry
    /// measurements.
    /// </summary>
    public FilteredOrbitXplorer(PlotModel settings, ITreeElement element)
    {
      InitializeComponent();
      Settings = settings;

      // Seeding happens only for an empty model. A model that already has measurements keeps them,
      // and XElement is not replaced by `element`.
      if (Settings.ShowMeasurements.Length == 0)
      {
        Settings.XElement = element;
        ITreeElement x = MeasurementTreeElementProvider.GetChildMeasurementOfType(Settings.XElement, LogViewService.MeasName.XDisplacement1XMAIN);
        ITreeElement phiX = MeasurementTreeElementProvider.GetChildMeasurementOfType(Settings.XElement, LogViewService.MeasName.Angle1XMAIN);
        ITreeElement speed = MeasurementTreeElementProvider.GetChildMeasurementOfType(Settings.XElement, LogViewService.MeasName.SpeedDER_SELECT1XMAIN);
        ITreeElement phiSpeed = MeasurementTreeElementProvider.GetChildMeasurementOfType(Settings.XElement, LogViewService.MeasName.CompareAngleOfSpeed1XMAIN);
        ShowMeasurement sm;
        // Order matters: the X displacement goes first, because
        // GetX1MAElementFromShowMeasurements(true) searches from index 0 and AddChannelToMap
        // treats index 0 as the start of channel 0.
        sm = new ShowMeasurement(x);
        sm.ShowAlarmLimits = false;
        Settings.AddShowMeasurement(sm);
        sm = new ShowMeasurement(phiX);
        sm.ShowAlarmLimits = false;
        Settings.AddShowMeasurement(sm);

        // The speed pair is added only when both children exist, so a channel contributes either
        // two or four measurements.
        if (speed != null && phiSpeed != null)
        {
          sm = new ShowMeasurement(speed);
          sm.ShowAlarmLimits = false;
          Settings.AddShowMeasurement(sm);
          sm = new ShowMeasurement(phiSpeed);
          sm.ShowAlarmLimits = false;
          Settings.AddShowMeasurement(sm);
        }

        // The selector starts as the X displacement. The provider then looks up the connected
        // tacho and calls HandleSelectorMeasurementChanged, which swaps the selector for the tacho
        // measurement.
        Settings.SelectorMeasurement = new SelectorMeasurement(x);
        measurementTreeElementProvider = new MeasurementTreeElementProvider(x, HandleSelectorMeasurementChanged);
        measurementTreeElementProvider.GetConnectedTachoMeasurement();
      }

      // Initialize reads Settings, so it must follow the seeding above.
      Initialize();
      this.orbit.Visible = true;
      // Stays disabled until a Y channel exists; treeElementDropped and InitializePlotSetup
      // recompute it.
      this.comboBoxHarmonic.ComboEnabled = false;
    }

    #endregion

    #region PlotXplorer: public overrides: PlotTitle

    public override string PlotTitle
    {
      get
      {
        return Compass.TextRepository.Instance.GetText("Plot.FilteredOrbitXplorer.Text");
      }
    }

    #endregion

    #region PlotXplorer: showData() overrides

    /// <summary>
    /// Rebuilds the time display and its single cursor from plotData, keeping the cursor position
    /// and the key cursor across the rebuild.
    /// </summary>
    protected override void showData()
    {
      // Skips the whole redraw while the resource manager disallows updates.
      if (!this.ressourceManager.UpdateAllowed)
        return;

      try
      {
        // Refreshes the displacement elements and the physicals before the display is rebuilt.
        InitializePlotSetup();
        log.Debug("Updating Plot Display");
        // Saved because the cursor is recreated below; it is re-selected by name afterwards.
        IuiCursor lastKeyCursor = this.cursorMaster.KeyCursor;

        if (this.userDisplay != null)
        {
          // The cursor is detached from the old display before userDisplay is replaced.
          this.userDisplay.CursorRemove(CursorNames.SingleCursorName);
        }

        this.userDisplay = this.timedata.Show(ChartDriver, this.plotData, this.dataRequest.TimeOfLastRequest);
        this.readOutPeak.Visible = this.Settings.ShowPeak;
        this.readOutSMax.Visible = this.Settings.ShowSMax;

        double cursorLastValidPosition;

        // An existing cursor supplies its pin index. Without one, the stored Settings.CursorXValue
        // is converted to an index.
        if (this.uicursor != null)
        {
          this.cursorMaster.RemoveCursor(CursorNames.SingleCursorName);

          cursorLastValidPosition = this.uicursor.Pin.Value;
        }
        else
        {
          cursorLastValidPosition = userDisplay.GetXIndexFromValue(Settings.CursorXValue);
        }

        this.uicursor = new UISingleCursor(chart, readOut, userDisplay.XAxis, userDisplay.XAxis.PlotPoints);
        this.cursorMaster.AddCursor(CursorNames.SingleCursorName, uicursor);

        // In live update the cursor keeps its previous index; otherwise it jumps to the index of
        // the stored X value.
        double drawCursorAtPosition = Settings.LiveUpdateActive ? cursorLastValidPosition : userDisplay.GetXIndexFromValue(Settings.CursorXValue);

        ICursor cursor = new SingleCursor(uicursor, drawCursorAtPosition);
        userDisplay.CursorAdd(CursorNames.SingleCursorName, cursor, ICursor_CursorChanged);
        cursor.Refresh(drawCursorAtPosition, true);

        if (lastKeyCursor != null)
        {
          // Looked up by name because the previous cursor object has just been replaced.
          this.cursorMaster.KeyCursor = this.cursorMaster.GetCursor(lastKeyCursor.Name);
        }

        // Moves focus from the selector's time-span box to the chart.
        if (this.selectorPlot.TimeSpan.Focused)
        {
          this.chart.Focus();
        }

        this.selectorPlot.ShowSelectRange();
        Settings.LastValidData = false;
      }
      catch (Exception ex)
      {
        log.Warn("Caught this while updating display: " + ex);
        this.ChartDriver.Init(); // This so that, if we get a boo boo, the axis limits are initialized
      }
    }

    #endregion

    #region Base overrides

    /// <summary>
    /// After the base load, this forces a pixel relayout, runs a selector update, then restores a
    /// snapshot reference saved in the settings.
    /// </summary>
    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);
      this.Settings.raisePlotModelChanged(PlotModel.plotCommands.RelayoutPixel); //#5967

      this.OnSelectorUpdate();

      LoadSnapShotDeserialized();
    }
 
    #endregion

    #region PlotXplorer: isSupportedMeasurement overrides

    /// <summary>
    /// Beyond the base rules, this accepts only a MEASUREMENT node that differs from the X element,
    /// prefetching two tree levels synchronously when needed. If the X element is a shaft system,
    /// the first child shaft system with the same machine state and a different key decides the
    /// result. That decision also requires the units of the two displacements to match. It returns
    /// false when no child qualifies.
    /// </summary>
    protected override bool isSupportedMeasurement(ITreeElement element)
    {
      if (!base.isSupportedMeasurement(element))
        return false;

      if (element.Type != CommonDataModel.NodeType.MEASUREMENT)
        return false;

      if (element.PlotKey.ToString() == Settings.XElement.PlotKey.ToString())
        return false;

      FilteredOrbitPrefetcher prefetcher = new FilteredOrbitPrefetcher(element);

      if (!prefetcher.AllTreeElementsAvailable())
      {
        prefetcher.FetchTwoLevelsSynchronized();
      }

      if (this.Settings.XElement.Type != CommonDataModel.NodeType.SHAFTSYSTEM)
      {
        return FilteredOrbitValidator.HasFilteredOrbitPlot(element);
      }
      else
      {
        foreach (ITreeElement ele in FilteredOrbitPrefetcher.GetChildrenSynchronized(element))
        {
          if (ele.Type != CommonDataModel.NodeType.SHAFTSYSTEM)
            continue;

          if (ele.Id.MachineStateName != Settings.XElement.Id.MachineStateName)
            continue;

          if (ele.PlotKey.ToString() == Settings.XElement.PlotKey.ToString())
            continue;

          return FilteredOrbitValidator.HasFilteredOrbitPlot(ele) && this.AreBothMeasurementUnitsEqual(ele);
        }

        return false;
      }
    }

    /// <summary>
    /// Accepts elements with a valid Id whose type is a valid scalar, machine state, digital or
    /// logic.
    /// </summary>
    protected override bool isSupportedSelectorMeasurement(ITreeElement element)
    {
      return (element.IdValid && (element.Id.Measurement.Type.IsValidScalar
                               || element.Id.Measurement.Type.IsMachineState
                               || element.Id.Measurement.Type.IsDigital
                               || element.Id.Measurement.Type.IsLogic));
    }

    #endregion

    #region PlotXplorer: treeElementDropped overrides

    /// <summary>
    /// Replaces the Y channel with the dropped element. When X is a shaft system, it uses the
    /// dropped element's first child shaft system with the same machine state and a different plot
    /// key instead.
    /// </summary>
    protected override void treeElementDropped(object sender, DragEventArgs e)
    {
      ITreeElement measurement = extractMeasurementFromDrop(e);
      ITreeElement measurementToPlot = null;
      CommonDataModel.NodeType type;

      if (measurement != null)
      {
        type = measurement.Type;
      }

      // Otherwise measurementToPlot stays null when no child qualifies.
      if (this.Settings.XElement.Type != CommonDataModel.NodeType.SHAFTSYSTEM)
      {
        measurementToPlot = measurement;
      }
      else
      {
        foreach (ITreeElement ele in FilteredOrbitPrefetcher.GetChildrenSynchronized(measurement))
        {
          if (ele.Type == CommonDataModel.NodeType.SHAFTSYSTEM
           && ele.Id.MachineStateName == this.Settings.XElement.Id.MachineStateName
           && ele.PlotKey.ToString() != this.Settings.XElement.PlotKey.ToString())
          {
            measurementToPlot = ele;
            break;
          }
        }
      }

      // Old Y measurements are removed before the new ones are appended, so only one Y channel is
      // displayed at a time.
      if (this.Settings.YElement != null)
      {
        this.DeleteYChannel();
      }

      this.Settings.YElement = measurementToPlot;
      this.AddYChannelToShowMeasurements();
      this.comboBoxHarmonic.ComboEnabled = FilteredOrbitValidator.HasFilteredOrbitPlot(this.Settings.XElement)
                                        && FilteredOrbitValidator.HasSecondOrderHarmonic(this.Settings.XElement)
                                        && FilteredOrbitValidator.HasFilteredOrbitPlot(this.Settings.YElement)
                                        && FilteredOrbitValidator.HasSecondOrderHarmonic(this.Settings.YElement);
    }

    #endregion

    #region PlotXplorer: KeyDown_RemoveMeasurement overrides

    /// <summary>
    /// Empty override: the delete key removes no measurement here, which keeps the X/Y layout that
    /// AddChannelToMap depends on.
    /// </summary>
    protected override void KeyDown_RemoveMeasurement(object sender, KeyEventArgs e)
    {
      //#5710
    }

    #endregion

    #region PlotXplorer: PlotModelChanged overrides

    /// <summary>
    /// After the base handling: scaling and cursor-display commands redraw, ShowMeasurement
    /// re-requests data, and the SMax/Peak commands only toggle visibility. The right panel is laid
    /// out again in every case.
    /// </summary>
    protected override void PlotModelChanged(PlotModel.plotCommands cmd)
    {
      base.PlotModelChanged(cmd);

      switch (cmd)
      {
        case PlotModel.plotCommands.YMaxManual:
        case PlotModel.plotCommands.YMaxAutomatic:
          showData();
          break;
        case PlotModel.plotCommands.ShowCursorValues:
        case PlotModel.plotCommands.ShowCursorYAxis:
          showData();
          break;
        case PlotModel.plotCommands.ShowMeasurement:

          dataRequest.FindAndCleanupDeletedMeasurement();
          this.RequestDataFromModel();

          // The limit readout is hidden when the first shown measurement is digital or logic;
          // otherwise it follows Settings.LimitCursor.
          if (Settings.ShowMeasurements.Length != 0 &&
              Settings.ShowMeasurements[0].Measurement != null &&
              Settings.ShowMeasurements[0].Measurement.Id != null &&
              Settings.ShowMeasurements[0].Measurement.Id.Measurement != null &&
              Settings.ShowMeasurements[0].Measurement.Id.Measurement.Type != null &&
              (Settings.ShowMeasurements[0].Measurement.Id.Measurement.Type.IsDigital ||
               Settings.ShowMeasurements[0].Measurement.Id.Measurement.Type.IsLogic))
          {
            this.limitReadout.Visible = false;
          }
          else
          {
            this.limitReadout.Visible = Settings.LimitCursor;
          }

          showDataWaiting();
          break;
        case PlotModel.plotCommands.ShowSmax:
          {
            this.readOutSMax.Visible = true;
          }
          break;
        case PlotModel.plotCommands.HideSmax:
          {
            this.readOutSMax.Visible = false;
          }
          break;
        case PlotModel.plotCommands.ShowPeak:
          {
            this.readOutPeak.Visible = true;
          }
          break;
        case PlotModel.plotCommands.HidePeak:
          {
            this.readOutPeak.Visible = false;
          }
          break;
      }

      this.rightPanel.PerformLayout();
    }

    #endregion

    #region EOrbitCursorChanged - event

    /// <summary>
    /// Runs after each cursor change and redraws the orbit for the cursor position. It needs both
    /// elements.
    /// </summary>
    protected override void ICursor_CursorChangedEndingHook(object sender, CursorEventArgs e)
    {
      if (Settings.XElement == null || Settings.YElement == null)
        return;

      // Rebuilds the map when the measurement count changed. For example, [X, phiX, NX, phiN, Y,
      // phiY] has 6 entries: channel 0 covers 0–3 and channel 1 covers 4–5.
      if (this.map.Count != this.Settings.DisplayedMeasurements.Count)
      {
        this.map.Clear();
        AddChannelToMap(0);
        AddChannelToMap(1);
      }

      // One value per HarmoType; Dictionary.Add throws if two displayed measurements map to the
      // same slot.
      Dictionary<HarmoType, IScalarPoint> Values = new Dictionary<HarmoType, IScalarPoint>();

      foreach (ShowMeasurement sm in this.Settings.DisplayedMeasurements)
      {
        KeyValuePair<int, IScalarPoint> kvp = ((MultiDisplay)this.userDisplay).GetYValue(sm.Measurement, e.Position);

        Values.Add(this.map[sm.Measurement], kvp.Value);
      }

      // When the orbit cannot be drawn, the layout and readouts below keep their previous state.
      if (!orbitData.ShowCursorPositionAsOrbit(
                                          orbitDriver,
                                          Values,
                                          comboBoxHarmonic.ComboIndex + 1,
                                          ref orbitDisplay
                                           ))
      {
        return;
      }
      
      // Raises a Bounds layout so that OrbitLayout squares the chart again.
      this.orbit.PerformLayout(this.orbit, "Bounds");

      DualTime orbit = orbitData.FilteredOrbitDutData;

      // The controllers take a list, so the single orbit data object is wrapped in a one-item
      // list.
      ArrayList z = new ArrayList();
      z.Add(orbit);
      SMaxReadOutController sMaxController = new SMaxReadOutController(z, this.readOutSMax, orbitDisplay, this.Settings);
      sMaxController.CalculateSMaxMulti();

      PeakReadOutController peakController = new PeakReadOutController(z, orbitDisplay, this.readOutPeak, this.Settings);
      peakController.CalculatePeak();
    }
    #endregion

    #region PlotXplorer: CreateCursorXLabel overrides

    /// <summary>
    /// When the selector is an rpm measurement with a valid value at the cursor, this appends " @ "
    /// and the formatted rpm, replacing tabs with spaces.
    /// </summary>
    protected override string CreateCursorXLabel(object sender, CursorEventArgs e)
    {
      string label = base.CreateCursorXLabel(sender, e);

      if (!this.Settings.SelectorMeasurement.IsRpmMeasurement())
        return label;

      double yValue;
      if (!this.selectorPlot.TryGetValidReadoutYValue(e.Position, out yValue))
        return label;

      string unit = this.Settings.SelectorMeasurement.Units.Unit;
      label = label + " @ " + Formatter.FormatRpm(yValue, unit).Replace("\t", " ");

      return label;
    }

    #endregion

    #region PlotXplorer: contextMenuStrip Eventhandler

    /// <summary>
    /// While a measurement is selected, the menu is rebuilt with only the snapshot and go-to
    /// entries. Disable-snapshot is enabled only when an orbit display exists with its snapshot on.
    /// </summary>
    protected override void ContextMenuStripOpening(object sender, System.ComponentModel.CancelEventArgs e)
    {
      if (this.displayedMeasurements.SelectedMeasurement != null)
      {
        displayedMeasurements.contextMenuStrip.Items.Clear();
        displayedMeasurements.contextMenuStrip.Items.AddRange(
          new ToolStripItem[]{
                          displayedMeasurements.SnapshotMenu,
                          new ToolStripSeparator(),
                          displayedMeasurements.GoToMenu
                          });
        this.displayedMeasurements.SnapshotMenu.Enabled = true;

        displayedMeasurements.DisableSnapshotMenu.Enabled = (this.orbitDisplay != null) && this.orbitDisplay.SnapShotEnabled;
      }
    }

    /// <summary>
    /// Adds the rotation-setup and axis-scaling entries; AddItemsPlotXplorerContextMenu appends
    /// them after the base items.
    /// </summary>
    protected override void CreateXplorerContextMenuEntries()
    {
      base.CreateXplorerContextMenuEntries();

      orbitDirectionSetup = new ToolStripMenuItemEx(Compass.TextRepository.Instance.GetText("Plot.ShaftCenterlineProperties.Text"),
                                                  null,
                                                  new EventHandler(this.OrbitPlotRotationSetup),
                                                  Compass.TextRepository.Instance.GetText("Plot.ShaftCenterlineProperties.Text"));

      orbitAxisScalingMenu = new ToolStripMenuItemEx(Compass.TextRepository.Instance.GetText("Plot.AxisScaling.Text"),
                                                   null,
                                                   new EventHandler(this.OrbitAxisScaling),
                                                   FilteredOrbitXplorer.AxisScalingMenuName);
    }

    protected override void AddItemsPlotXplorerContextMenu()
    {
      base.AddItemsPlotXplorerContextMenu();

      this.plotXplorerContextMenuStrip.Items.AddRange(new ToolStripItem[]{
                                                orbitDirectionSetup, orbitAxisScalingMenu
                                              });
    }
    
    /// <summary>
    /// The MouseHitOrbitChart getter must run before the orbitAxis check, because it is what sets
    /// orbitAxis. Exceptions are logged and not rethrown, in which case e.Cancel is left unchanged.
    /// </summary>
    protected override void PlotXplorerContextMenuStrip_Opening(object sender, CancelEventArgs e)
    {
      try
      {
        base.PlotXplorerContextMenuStrip_Opening(sender, e);
        orbitDirectionSetup.Enabled = this.OrbitDirectionSetupMenuItemEnabled();
        orbitDirectionSetup.Available = this.MouseHitOrbitChart;

        orbitAxisScalingMenu.Enabled = false;
        orbitAxisScalingMenu.Available = false;

        if (orbitAxis != null)
        {
          orbitAxisScalingMenu.Enabled = true;
          orbitAxisScalingMenu.Available = true;
        }
        
        e.Cancel = this.CancelXplorerContextMenuOpening();
      }
      catch (Exception ex)
      {
        log.Warn("Caught this while executing context menu of orbit plot: " + ex);
      }
    }

    /// <summary>
    /// Hit-tests the mouse position in orbit-chart coordinates and, as a side effect, stores a hit
    /// axis in orbitAxis. It returns true for AxisY, None, PlotArea and Series hits.
    /// </summary>
    private bool MouseHitOrbitChart
    {
      get
      {
        Point pos = this.orbit.PointToClient(Control.MousePosition);
        ChartFX.WinForms.HitTestEventArgs hittest = orbit.HitTest(pos.X, pos.Y);

        this.orbitAxis = null;

        if (hittest.HitType == ChartFX.WinForms.HitType.Axis)
        {
          this.orbitAxis = hittest.Object as ChartFX.WinForms.Axis;
        }

        return hittest != null &&
          ( hittest.HitType == ChartFX.WinForms.HitType.AxisY ||
            hittest.HitType == ChartFX.WinForms.HitType.None ||
            hittest.HitType == ChartFX.WinForms.HitType.PlotArea ||
            hittest.HitType == ChartFX.WinForms.HitType.Series );
      }
    }

    /// <summary>
    /// Opens the scaling dialog for the X displacement axis with the minimum hidden. On OK it
    /// stores the manual flag and YMax as the user magnitude, then redraws.
    /// </summary>
    private void OrbitAxisScaling(object sender, EventArgs e)
    {
      IYaxis axis = orbitDisplay.GetYAxis(orbitData.XElementX1MA);
      
      if (axis != null)
      {
        AxisScale axisScale = new AxisScale(axis, this.getYAxisTip(this.orbitAxis));
        axisScale.IsMinimumHidden = true;
        axisScale.ManualScaling = this.orbitData.IsUserDefinedScaling;
      
        if (axisScale.ShowDialog(this) == DialogResult.OK)
        {
          this.orbitData.IsUserDefinedScaling = axisScale.ManualScaling;
          this.orbitData.UserDefinedMagnitude = axisScale.YMax;

          this.showData();
        }

        axisScale.Dispose();

      }
    }
    #region Orbit Direction Setup

    /// <summary>
    /// Enabled only when both X and Y displacement elements are displayed.
    /// </summary>
    private bool OrbitDirectionSetupMenuItemEnabled()
    {
      ITreeElement xEle = GetX1MAElementFromShowMeasurements(true);
      ITreeElement yEle = GetX1MAElementFromShowMeasurements(false);

      return  (xEle != null) && (yEle != null);
    }

    /// <summary>
    /// Reinitializes the physicals from both displacements, then rotates the plot by the sensor
    /// angles that orbitData derives from them.
    /// </summary>
    private void OrbitPlotRotationSetup(object sender, EventArgs e)
    {
      ITreeElement xEle = GetX1MAElementFromShowMeasurements(true);
      ITreeElement yEle = GetX1MAElementFromShowMeasurements(false);
      this.orbitPhysicals.StartInitializationWithTwoMeas(xEle, yEle);
      RotatePlot(this.orbitData.OrbitSensorAngles);
    }

    #endregion
    #endregion

    #region PlotXplorer: LoadSnapshot,  SaveSnapshot, Disable Snapshot

    /// <summary>
    /// Blocks updates while the dialog is open, and the finally block releases them even on an
    /// early return. A loaded reference becomes the orbit reference and triggers a redraw.
    /// </summary>
    protected override void loadSnapshot_Click(object sender, EventArgs e)
    {
      try
      {
        this.ressourceManager.BlockByDialog = true;
        if (orbitDisplay == null) return; //#9436
        ITreeElement ele = this.Settings.DisplayedMeasurements[0].Measurement;

        if (ele == null)
          return;

        SnapshotHandler loader = new SnapshotHandler(orbitDisplay.GetPlotArray(), this.Settings);
        loader.LoadSnapshot(ele, orbitDisplay);

        IScalarReference reference = orbitDisplay.ScalarReference;

        if (reference != null)
        {
          this.orbitData.Reference = reference;
          showDataWaiting();
        }
      }
      catch (Exception ex)
      {
        ErrorHandler.GetInstance().Error(typeof(FilteredOrbitXplorer).FullName + "loadSnapshot_Click", ex);
      }
      finally
      {
        this.ressourceManager.BlockByDialog = false;
      }
    }

    /// <summary>
    /// Saves the first show measurement's overlay data together with a copy of its Y axis; it
    /// returns when that overlay does not exist.
    /// </summary>
    protected override void saveSnapshot_Click(object sender, EventArgs e)
    {
      if (orbitDisplay == null) return; //#9436

      ShowMeasurement sM = this.Settings.ShowMeasurements[0];

      ITreeElement te = sM.Measurement;

      if (te == null)
        return;

      IYaxis yAxis = null;
      IYaxis yAxisOfRef = null;
      SnapshotHandler saver = new SnapshotHandler(orbitDisplay.GetPlotArray(), this.Settings);

      if (sM.Measurement != null && orbitDisplay.OverlayGet(sM.Measurement) != null)
      {
        yAxis = orbitDisplay.OverlayGet(sM.Measurement).Axis;

        if (yAxis != null)
        {
          yAxisOfRef = Axis.CreateYaxis(yAxis.Meas, yAxis.Units, yAxis.Log, yAxis.Size, yAxis.DisplayNumber, sM.Visible);
        }
      }

      if (this.orbitDisplay.OverlayGet(te) == null)
        return;

      saver.saveSnapshot(te, this.orbitDisplay.OverlayGet(te).Data, yAxisOfRef);
    }

    /// <summary>
    /// Clears the reference and the first measurement's snapshot file name, so
    /// LoadSnapShotDeserialized finds nothing on the next load.
    /// </summary>
    protected override void disableSnapshot_Click(object sender, EventArgs e)
    {
      this.orbitData.Reference = null;
      this.orbitData.Reference = null;

      this.Settings.ShowMeasurements[0].ShowSnapShot = false;
      this.Settings.ShowMeasurements[0].SnapShotFileName = string.Empty;

      showDataWaiting();
    }

    #endregion

    #region private void Initialize()

    /// <summary>
    /// Builds the cursor manager, the drivers (3D or 2D by plot mode) and the data objects, all
    /// sharing plotArray. initializeCommon runs only after these fields exist.
    /// </summary>
    private void Initialize()
    {
      this.cursorMaster = new CursorManager(chart);

      this.ChartDriver = (Settings.PlotMode == PlotModel.PlotModes.Plot_3D) ?
                         (ChartDriver)new S3D(chart, Settings) :
                         new ChartDriver(chart, Settings);
      
      this.orbitDriver = new Orbit(orbit, Settings);

      this.dataRequest     = new PlotDataRequest(Settings, plotArray, snapshothandler);
      this.ressourceManager = new XplorerRessourceManager(this.plotArray, this.dataRequest);
      this.selectorRequest = new SelectorDataRequest(Settings);
      this.orbitPhysicals  = new PlotPhysicals(null, null);
      this.timedata        = new TimeData(plotArray, Settings);
      this.orbitData       = new FilteredOrbitData(plotArray, this.Settings, this.orbitPhysicals);
      this.plotToolBar     = new PlotToolBar(Settings, chart);
      this.plotData        = new EmptyCollection(UnixTime.FromDateTime(Settings.SelectorStartTime),
                                               UnixTime.FromDateTime(Settings.SelectorEndTime),
                                               Settings.PlotResolution);

      initializeCommon();

      this.displayedMeasurements.DeleteMenu.Enabled = false;

      this.orbit.Layout += OrbitLayout;
      // plotArray is cleared before the drivers are initialized.
      this.plotArray.Clear();
      this.ChartDriver.Init();
      this.orbitDriver.Init();
      this.selectorPlot.SelectorDriver.Init();

      // Uses Harmonic's numeric value minus one, clamped at 0, so 0 or 1 selects the first entry
      // and 2 the second.
      this.comboBoxHarmonic.ComboIndex = ((int)Settings.AnalyzerLightPlotModel.Harmonic - 1 < 0) ? 0 : (int)Settings.AnalyzerLightPlotModel.Harmonic - 1;

      enableDisableModCommand =   EnableDisbaleModCreator.CreateEnableDisableModCommand(
                                  Settings, EnableDisableMeasurementOnDemand);
    }

    /// <summary>
    /// Maps one channel's measurements. The last index ≥ 1 holding an X displacement marks where
    /// channel 1 starts. Without one, channel 0 spans the whole list and channel 1 maps nothing.
    /// </summary>
    private void AddChannelToMap(int channel)
    {
      int iVerticalHorizonalDisplacementToShowMeasuremnt = Settings.DisplayedMeasurements.Count;
      for (int i = 1; i < this.Settings.DisplayedMeasurements.Count; i++)
      {
        if (this.Settings.DisplayedMeasurements[i].Measurement.Id.Measurement.Type.MeasNameEnum == LogViewService.MeasName.XDisplacement1XMAIN)
        {
          iVerticalHorizonalDisplacementToShowMeasuremnt = i;
        }
      }
      int iStartIndex = channel == 0 ? 0 : iVerticalHorizonalDisplacementToShowMeasuremnt;
      int iEndIndex = channel == 0 ? iVerticalHorizonalDisplacementToShowMeasuremnt : this.Settings.DisplayedMeasurements.Count;

      for (int i = iStartIndex; i < iEndIndex; i++)
      {
        MapMeasEnumToHarmoType(channel, Settings.DisplayedMeasurements[i].Measurement);
      }
    }

    /// <summary>
    /// Appends the Y element's displacement, angle and optional speed pair in the same order as the
    /// constructor. It clears the map so that the next cursor change rebuilds it.
    /// </summary>
    private void AddYChannelToShowMeasurements()
    {
      if (this.Settings.XElement == this.Settings.YElement)
        return;

      this.map.Clear();
      ITreeElement x = MeasurementTreeElementProvider.GetChildMeasurementOfType(Settings.YElement, LogViewService.MeasName.XDisplacement1XMAIN);
      ITreeElement phiX = MeasurementTreeElementProvider.GetChildMeasurementOfType(Settings.YElement, LogViewService.MeasName.Angle1XMAIN);
      ITreeElement speed = MeasurementTreeElementProvider.GetChildMeasurementOfType(Settings.YElement, LogViewService.MeasName.SpeedDER_SELECT1XMAIN);
      ITreeElement phiSpeed = MeasurementTreeElementProvider.GetChildMeasurementOfType(Settings.YElement, LogViewService.MeasName.CompareAngleOfSpeed1XMAIN);
      ShowMeasurement sm;
      sm = new ShowMeasurement(x);
      sm.ShowAlarmLimits = false;
      Settings.AddShowMeasurement(sm);
      sm = new ShowMeasurement(phiX);
      sm.ShowAlarmLimits = false;
      Settings.AddShowMeasurement(sm);

      if (speed != null && phiSpeed != null)
      {
        sm = new ShowMeasurement(speed);
        sm.ShowAlarmLimits = false;
        Settings.AddShowMeasurement(sm);
        sm = new ShowMeasurement(phiSpeed);
        sm.ShowAlarmLimits = false;
        Settings.AddShowMeasurement(sm);
      }
    }

    /// <summary>
    /// Removes every displayed measurement whose plot key text contains the Y element's key text,
    /// then clears YElement.
    /// </summary>
    private void DeleteYChannel()
    {
      // Collected first so that the list is not changed while it is being enumerated.
      List<ShowMeasurement> toDelete = new List<ShowMeasurement>();

      foreach (ShowMeasurement sm in this.Settings.DisplayedMeasurements)
      {
        if (sm.Measurement.PlotKey.ToString().Contains(this.Settings.YElement.PlotKey.ToString()))
        {
          toDelete.Add(sm);
        }
      }

      foreach (ShowMeasurement sm in toDelete)
      {
        this.Settings.RemoveShowMeasurement(sm);
      }

      this.Settings.YElement = null;
    }

    /// <summary>
    /// Channel 0 gets the "1" slots and any other channel the "2" slots. Unknown types are only
    /// logged and remain unmapped.
    /// </summary>
    private void MapMeasEnumToHarmoType(int channel, ITreeElement ele)
    {
      switch (ele.Id.Measurement.Type.MeasNameEnum)
      {
        case LogViewService.MeasName.XDisplacement1XMAIN:
          if (channel == 0)
          {
            this.map.Add(ele, HarmoType.X1FirstHarmo);
          }
          else
          {
            this.map.Add(ele, HarmoType.X2FirstHarmo);
          }
          break;
        case LogViewService.MeasName.Angle1XMAIN:
          if (channel == 0)
          {
            this.map.Add(ele, HarmoType.PHIX1FirstHarmo);
          }
          else
          {
            this.map.Add(ele, HarmoType.PHIX2FirstHarmo);
          }
          break;

        case LogViewService.MeasName.SpeedDER_SELECT1XMAIN:
          if (channel == 0)
          {
            this.map.Add(ele, HarmoType.NX1FirstHarmo);
          }
          else
          {
            this.map.Add(ele, HarmoType.NX2FirstHarmo);
          }
          break;

        case LogViewService.MeasName.CompareAngleOfSpeed1XMAIN:
          if (channel == 0)
          {
            this.map.Add(ele, HarmoType.PHIN1FirstHarmo);
          }
          else
          {
            this.map.Add(ele, HarmoType.PHIN2FirstHarmo);
          }
          break;
        default:
          PlotXplorer.log.Warn("Unexpected Measurement Type");
          break;
      }
    }

    /// <summary>
    /// Compares the unit of the first show measurement with that of the candidate's X displacement
    /// child; only the candidate's provider is synchronously updated first.
    /// </summary>
    private bool AreBothMeasurementUnitsEqual(ITreeElement element)
    {
      PhysicalsProvider f_Top = new PhysicalsProvider(Settings.ShowMeasurements[0].Measurement);
      PhysicalsProvider s_Top = new PhysicalsProvider(MeasurementTreeElementProvider.GetChildMeasurementOfType(element, LogViewService.MeasName.XDisplacement1XMAIN));

      s_Top.UpdateSync();

      return f_Top.Physicals.Unit == s_Top.Physicals.Unit;
    }
    #endregion

    #region private void HandleSelectorMeasurementChanged( object sender, EventArgs e)

    /// <summary>
    /// One-shot handler: it ignores calls until a tacho is known, then unregisters and makes the
    /// tacho the selector measurement.
    /// </summary>
    private void HandleSelectorMeasurementChanged( object sender, EventArgs e)
    {
        MeasurementTreeElementProvider treeElementProvider = sender as MeasurementTreeElementProvider;

        if (treeElementProvider == null || treeElementProvider.TachoMeasurement == null)
            return;
        
        treeElementProvider.Unregister();

        ITreeElement speedX1 = treeElementProvider.TachoMeasurement;

        Settings.SelectorMeasurement = new SelectorMeasurement(speedX1);
    }
    #endregion

    #region private void OrbitLayout(object sender, LayoutEventArgs e)
    /// <summary>
    /// Reacts only to Bounds changes on a live control. It grows the height by the inside width
    /// minus the inside height; for example, 180×160 adds 20 pixels.
    /// </summary>
    private void OrbitLayout(object sender, LayoutEventArgs e)
    {
      if ((e.AffectedControl != null) && (e.AffectedProperty == "Bounds") && !e.AffectedControl.Disposing)
      {
        orbit.UpdateSizeNow();
        Size insideSize = orbitDriver.GetInsideSize();
        orbit.Height += insideSize.Width - insideSize.Height;
      }
    }
    #endregion

    #region UpdateSize

    /// <summary>
    /// Also refreshes the orbit chart's size along with the base sizing.
    /// </summary>
    protected override void UpdateSizeAuxilliary()
    {
      orbit.UpdateSizeNow();
    }
    #endregion

    #region private void comboBoxHarmoSelectedIndexChanged(object sender, EventArgs e)

    /// <summary>
    /// Any text other than the first entry selects the second harmonic; the change is stored in the
    /// model and the display is redrawn.
    /// </summary>
    private void ComboBoxHarmoSelectedIndexChanged(object sender, System.EventArgs e)
    {
      if (this.comboBoxHarmonic.ComboText == Compass.TextRepository.Instance.GetText("Plot.OnlineOrbitXplorer.1stHarmo.Text"))
      {
        Settings.AnalyzerLightPlotModel.Harmonic = AnalyzerLightPlotModel.Harmonics.FIRST;
      }
      else
      {
        Settings.AnalyzerLightPlotModel.Harmonic = AnalyzerLightPlotModel.Harmonics.SECOND;
      }

      showData();
    }
    #endregion

    #region private bool InitializePlotSetup()

    /// <summary>
    /// Finds both displacement elements, refreshes the X/Y tree elements and hands them to
    /// orbitData. It returns false when there is no Y displacement; XElementX1MA is set even then.
    /// </summary>
    private bool InitializePlotSetup()
    {
      ITreeElement x_XMAIN = GetX1MAElementFromShowMeasurements(true);
      ITreeElement y_XMAIN = GetX1MAElementFromShowMeasurements(false);
      
      this.orbitPhysicals.StartInitializationWithTwoMeas(x_XMAIN, y_XMAIN);

      if (Settings.XElement != null)
      {
        Settings.XElement = MeasurementTreeElementProvider.GetUpdatedTreeElement(Settings.XElement);
      }

      if (Settings.YElement != null)
      {
        Settings.YElement = MeasurementTreeElementProvider.GetUpdatedTreeElement(Settings.YElement);
      }

      this.orbitData.XElementX1MA = x_XMAIN;
      if (y_XMAIN == null)
        return false;

      this.orbitData.YElementX1MA = y_XMAIN;

      this.comboBoxHarmonic.ComboEnabled = FilteredOrbitValidator.HasFilteredOrbitPlot(this.Settings.XElement)
                                        && FilteredOrbitValidator.HasSecondOrderHarmonic(this.Settings.XElement)
                                        && FilteredOrbitValidator.HasFilteredOrbitPlot(this.Settings.YElement)
                                        && FilteredOrbitValidator.HasSecondOrderHarmonic(this.Settings.YElement);
      return true;
    }

    /// <summary>
    /// The X search starts at index 0 and the Y search at index 1, and each returns the first
    /// match. For [X, phiX, Y, phiY], X is index 0 and Y is index 2; with only an X channel, Y is
    /// null.
    /// </summary>
    private ITreeElement GetX1MAElementFromShowMeasurements(bool xEle)
    {
      for (int i = xEle ? 0 : 1; i < this.Settings.DisplayedMeasurements.Count; i++)
      {
        if (this.Settings.DisplayedMeasurements[i].Measurement.Id.Measurement.Type.MeasNameEnum == LogViewService.MeasName.XDisplacement1XMAIN)
        {
          return this.Settings.DisplayedMeasurements[i].Measurement;
        }
      }
      return null;
    }
    #endregion
    
    #region private void LoadSnapShotDeserialized()

    /// <summary>
    /// Restores the orbit reference from the snapshot file name stored on the first show
    /// measurement, when one is set.
    /// </summary>
    private void LoadSnapShotDeserialized()
    {
      if (!string.IsNullOrEmpty(Settings.ShowMeasurements[0].SnapShotFileName))
      {
        IScalarReference reference = SnapshotHandler.LoadBackgroundSnapShot(Settings.ShowMeasurements[0]);

        this.orbitData.Reference = reference;
      }
    }

    #endregion
    
    #region Dispose

    /// <summary>
    /// Unregisters the provider's callback before the base disposal.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }

      if (this.measurementTreeElementProvider != null)
      {
        this.measurementTreeElementProvider.Unregister();
      }

      base.Dispose(disposing);
    }
    #endregion

    #region Component Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.readOutSMax = new OrbitReadOut();
      this.readOutPeak = new OrbitReadOut();
      this.components = new System.ComponentModel.Container();
      this.AutoScaleMode = AutoScaleMode.Font;
      this.orbit = new ChartFX.WinForms.Chart();
      this.labelHarmonicCombo = new System.Windows.Forms.Label();
      this.comboBoxHarmonic = new ComBoxOnline();

      this.rightPanel.Controls.Remove(this.readOut);
      this.rightPanel.Controls.Add(this.orbit);
      this.rightPanel.Controls.SetChildIndex(this.orbit, 0);

      this.rightPanel.Controls.Add(this.readOutSMax);
      this.rightPanel.Controls.SetChildIndex(this.readOutSMax, 0);

      this.rightPanel.Controls.Add(this.readOutPeak);
      this.rightPanel.Controls.SetChildIndex(this.readOutPeak, 0);

      this.rightPanel.Controls.Add(this.readOut);
      this.rightPanel.Controls.SetChildIndex(this.readOut, 0);

      this.rightPanel.Controls.Add(this.labelHarmonicCombo);
      this.rightPanel.Controls.SetChildIndex(this.labelHarmonicCombo, 0);
      this.rightPanel.Controls.Add(this.comboBoxHarmonic);
      this.rightPanel.Controls.SetChildIndex(this.comboBoxHarmonic, 0);

      this.orbit.AllowDrop = true;
      this.orbit.AxesStyle = ChartFX.WinForms.AxesStyle.None;
      this.orbit.AxisX.Visible = false;
      this.orbit.AxisY.Visible = false;
      this.orbit.BackColor = System.Drawing.SystemColors.Control;
      this.orbit.Border.Color = Color.WhiteSmoke;
      this.solidBackground1.AssemblyName = "ChartFX.WinForms.Adornments";
      this.orbit.Background = solidBackground1;
      this.orbit.Border = new ChartFX.WinForms.Adornments.SimpleBorder(ChartFX.WinForms.Adornments.SimpleBorderType.Thin, Color.FromArgb(109, 125, 138));
      this.orbit.PlotAreaMargin.Bottom = 5;
      this.orbit.ContextMenus = false;
      this.orbit.Dock = System.Windows.Forms.DockStyle.Top;
      this.orbit.PlotAreaColor = Color.Black;
      this.orbit.PlotAreaMargin.Left = 5;
      this.orbit.Location = new System.Drawing.Point(0, 51);
      this.orbit.Name = "orbit";
      this.orbit.PlotAreaMargin.Right = 15;
      this.orbit.Size = new System.Drawing.Size(200, 200);
      this.orbit.TabIndex = 14;
      this.orbit.PlotAreaMargin.Top = 5;

      this.labelHarmonicCombo.BackColor = System.Drawing.SystemColors.Control;
      this.labelHarmonicCombo.AutoSize = true;
      this.labelHarmonicCombo.Location = new System.Drawing.Point(0, 455);
      this.labelHarmonicCombo.Name = "labelHarmo";
      this.labelHarmonicCombo.Size = new System.Drawing.Size(90, 13);
      this.labelHarmonicCombo.TabIndex = 2;
      this.labelHarmonicCombo.Text = Compass.TextRepository.Instance.GetText("Plot.OnlineOrbitXplorer.Harmos.Text");
      this.labelHarmonicCombo.Dock = System.Windows.Forms.DockStyle.Top;
      this.labelHarmonicCombo.Padding = new System.Windows.Forms.Padding(5);

      this.comboBoxHarmonic.Location = new System.Drawing.Point(6, 469);
      this.comboBoxHarmonic.Name = "comboBoxHarmo";
      this.comboBoxHarmonic.ComboText = "";
      this.comboBoxHarmonic.Size = new System.Drawing.Size(150, 21);
      this.comboBoxHarmonic.ComboSize = new System.Drawing.Size(120, 21);
      this.comboBoxHarmonic.TabIndex = 4;
      this.comboBoxHarmonic.Dock = System.Windows.Forms.DockStyle.Top;
      this.comboBoxHarmonic.MaximumSize = new System.Drawing.Size(150, 21);
      this.comboBoxHarmonic.AddRangItems(harmos);
      this.comboBoxHarmonic.SelectedIndexChangedEvent += ComboBoxHarmoSelectedIndexChanged;

      this.readOutSMax.Dock = System.Windows.Forms.DockStyle.Top;
      this.readOutSMax.Visible = true;
      this.readOutSMax.Location = new System.Drawing.Point(0, 255);
      this.readOutSMax.Name = "SMaxReadOut";
      this.readOutSMax.Padding = new System.Windows.Forms.Padding(5);
      this.readOutSMax.Size = new System.Drawing.Size(200, 80);

      this.readOutPeak.Dock = System.Windows.Forms.DockStyle.Top;
      this.readOutPeak.Visible = true;
      this.limitReadout.DockPadding.Bottom = 5;
      this.limitReadout.DockPadding.Left = 5;
      this.limitReadout.DockPadding.Right = 5;
      this.limitReadout.DockPadding.Top = 5;
      this.readOutPeak.Location = new System.Drawing.Point(0, 300);
      this.readOutPeak.Name = "PeakReadOut";
      this.readOutPeak.Size = new System.Drawing.Size(200, 60);
    }
    #endregion
  }
}
