using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using ChartFX.WinForms;

using NorsaVex.Compass;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.Plot.Common;
using NorsaVex.Compass.Plot.Displays;
using NorsaVex.Compass.Plot.PlotCursor;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;

namespace NorsaVex.Compass.Plot.Xplorer
{
  public class XYScalarXplorer : PlotXplorer
  {
    #region Fields

    private Chart auxiliary;
    private NorsaVex.Compass.DataModel.Plot.PlotAnnotation auxAnnotation;
    private Point auxPoint;
    private ToolStripMenuItemEx editAnnotationMenuItemEx;
    private ToolStripMenuItemEx deleteMenuItemEx;
    private ToolStripMenuItemEx addAnnotationMenu;
    private ToolStripMenuItemEx loadBaselineCurvesMenu;
    private ToolStripMenuItemEx importBaselineCurvesMenu;
    private ToolStripMenuItemEx loadBackgroundCurveMenu;
    private ToolStripMenuItemEx importBackgroundCurvesMenu;
    private ToolStripMenuItemEx mainMarker;
    private ToolStripMenuItemEx markerSize;
    private ToolStripMenuItemEx markerSize0;
    private ToolStripMenuItemEx markerSize1;
    private ToolStripMenuItemEx markerSize2;
    private ToolStripMenuItemEx markerSize3;
    private ToolStripMenuItemEx markerType;
    private ToolStripMenuItemEx markerCircle;
    private ToolStripMenuItemEx markerCross;
    private ToolStripMenuItemEx markerDiamond;

    private Splitter splitter5;
    private XY xyDriver;
    private OperatingConditionReadout operatingConditionReadout;
    private ConstrainedTimeData constrainedTimeData;
    private List<ToolStripMenuItemEx> resolutionMenuItems;

    #endregion Fields

    #region Private Fields

    /// <summary>
    /// Number of TimeSpan ticks (100 ns each) in one second, used to turn resolutions and
    /// TimeInterval, given in seconds, into TimeSpans.
    /// </summary>
    private const long TickFactor = 10000000;
    /// <summary>
    /// Selectable time resolutions in seconds, from one second to just under one day. SetResolution
    /// finds an entry by its array position, so reordering or inserting values changes which value
    /// each menu item sets.
    /// </summary>
    private readonly double[] resolutions = new[] { 1.0, 2.0, 5.0, 10.0, 20.0, 30.0, 40.0, 50.0, 60.0, 120.0, 300.0, 600.0, 1200.0, 1800.0, 2400.0, 3000.0, 3600.0, 7200.0, 10800.0, 21600.0, 43200.0, 64800.0, 86399.0 };

    #endregion Private Fields

    #region Constructors

    public XYScalarXplorer(PlotModel settings, ITreeElement element)
    {
      this.InitializeComponent();

      // Stops early inside the Visual Studio designer (devenv.exe), so no settings or drivers are
      // created there.
      if (Application.ExecutablePath.IndexOf("devenv.exe", StringComparison.OrdinalIgnoreCase) > -1)
        return;

      this.Settings = settings;
      // A new plot with no measurements starts with the given element, limits shown, as both the
      // plotted and the selector measurement. Profile elements switch the X mode to Speed.
      if (this.Settings.ShowMeasurements.Length == 0)
      {
        var showMeasurement = new ShowMeasurement(element) { ShowAlarmLimits = true };
        this.Settings.AddShowMeasurement(showMeasurement);
        this.Settings.SelectorMeasurement = new SelectorMeasurement(element);

        if (element.Id.Measurement.Type.IsProfile)
          this.Settings.VsMode = PlotModel.VsModes.Speed;
      }

      this.Initialize();
      this.InitializeScalarVsScalarPlot();
    }

    public XYScalarXplorer()
    {
      this.InitializeComponent();

      if (Application.ExecutablePath.IndexOf("devenv.exe", StringComparison.OrdinalIgnoreCase) > -1)
        return;
      this.Settings = new PlotModel();
      this.Initialize();
      this.InitializeScalarVsScalarPlot();
    }

    #endregion Constructors

    #region Properties

    private int NumberOfOperatingConditions
    {
      get
      {
        int numberOfOperatingConditions = 0;
        foreach (var sm in this.Settings.DisplayedMeasurements)
        {
          if (sm.IsOperatingCondition)
            numberOfOperatingConditions++;
        }
        return numberOfOperatingConditions;
      }
    }

    private bool userHasSaveGlobalSettingsPermission
    {
      get
      {
        return (DataModelSubsystem.UserManagerService != null) && DataModelSubsystem.UserManagerService.HasPermission(GlobalEnum.CompassPermissions.SaveGlobalSettings);
      }
    }

    #endregion Properties

    #region Public Properties

    public override string PlotTitle
    {
      get
      {
        return this.Settings.PlotMode == PlotModel.PlotModes.ScalarVsScalar
                 ? TextRepository.Instance.GetText("Plot.ScalarVsScalarXplorer.Text")
                 : TextRepository.Instance.GetText("Plot.XYScalarXplorer.Text");
      }
    }

    #endregion Public Properties

    #region Methods

    private void checkForConstraintsAndInterpolation()
    {
      foreach (ShowMeasurement sm in Settings.DisplayedMeasurements)
      {
        if (plotArray.ContainsKey(sm.Measurement))
        {
          if (sm.IsOperatingCondition)
          {
            IScalarPlot scalarplot = (IScalarPlot)plotArray[sm.Measurement];
            scalarplot.IsConstraint = sm.IsConstraint;
            scalarplot.RangeMax = sm.RangeMax;
            scalarplot.RangeMin = sm.RangeMin;
            scalarplot.IsUsedForInterpolation = sm.IsUsedForInterpolation;
          }
        }
      }
    }

    // Protected Methods

    protected override void AddItemsPlotXplorerContextMenu()
    {
      base.AddItemsPlotXplorerContextMenu();
      // Add specific items in front
      this.plotXplorerContextMenuStrip.Items.AddRange(new ToolStripItem[] {
                                                       this.mainMarker,
                                                       addAnnotationMenu,
                                                       loadBackgroundCurveMenu,
                                                       this.importBackgroundCurvesMenu,
                                                       loadBaselineCurvesMenu,
                                                       this.importBaselineCurvesMenu,
                                                       this.editAnnotationMenuItemEx,
                                                       deleteMenuItemEx });
      // The resolution items are added last, after the annotation and curve items.
      if (this.resolutionMenuItems != null)
        this.plotXplorerContextMenuStrip.Items.AddRange(this.resolutionMenuItems.ToArray());
    }

    protected override bool isSupportedMeasurement(ITreeElement element)
    {
      if (!base.isSupportedMeasurement(element))
        return false;

      var present = false;
      foreach (var sm in Settings.DisplayedMeasurements)
      {
        if (sm.Measurement.PlotKey.ToString() == element.PlotKey.ToString())
        {
          present = true;
          break;
        }
      }

      // Accepts only valid, non-profile scalars whose PlotKey is not already displayed. Keys are
      // compared by their string form.
      return element.IdValid
             && element.Id.Measurement.Type.IsValidScalar
             && !element.Id.Measurement.Type.IsProfile
             && !present;
    }

    protected override bool isSupportedSelectorMeasurement(ITreeElement element)
    {
      return element.IdValid
             && element.Id.Measurement.Type.IsValidScalar
             && !element.Id.Measurement.Type.IsProfile;
    }

    protected override void treeElementDropped(object sender, DragEventArgs e)
    {
      var element = this.extractMeasurementFromDrop(e);
      if (element == null)
        return;

      var newMeasurement = new ShowMeasurement(element);
      newMeasurement.ShowAlarmLimits = true;

      if (newMeasurement.Measurement.Id.Measurement.Type.IsValidScalar)
      {
        // With n operating conditions displayed, a count below n+1 means no plotted axis is filled
        // yet, so the drop goes to slot 0. A count below n+2 means one axis is filled, so it goes
        // to slot 1. Otherwise the first entry is removed and the new one takes slot 1, so at most
        // two plotted measurements are kept.
        if (Settings.DisplayedMeasurements.Count < NumberOfOperatingConditions + 1)
          Settings.InsertShowMeasurement(0, newMeasurement);
        else if (Settings.DisplayedMeasurements.Count < NumberOfOperatingConditions + 2)
          Settings.InsertShowMeasurement(1, newMeasurement);
        else
        {
          // After removing entry 0, the former slot-1 measurement moves to slot 0 before the new
          // one is inserted at 1.
          Settings.RemoveShowMeasurement(Settings.DisplayedMeasurements[0]);
          Settings.InsertShowMeasurement(1, newMeasurement);
        }
      }

      Settings.raisePlotModelChanged(PlotModel.plotCommands.SettingsRead);
    }

    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);
      Settings.raisePlotModelChanged(PlotModel.plotCommands.SettingsRead);
      OnSelectorUpdate();
    }

    protected override void PlotModelChanged(PlotModel.plotCommands cmd)
    {
      base.PlotModelChanged(cmd);
      switch (cmd)
      {
        case PlotModel.plotCommands.AddScalarMeasurement:
        case PlotModel.plotCommands.AddScalarMeasurements:
        case PlotModel.plotCommands.PlotAllPoints:
        case PlotModel.plotCommands.PlotNotInterpolated:
        case PlotModel.plotCommands.SetResolution:
        case PlotModel.plotCommands.SetTimeSpan:
          showData();
          break;

        case PlotModel.plotCommands.SetLinear:
          xyDriver.SetGrid(false);
          break;

        case PlotModel.plotCommands.SetLog:
          xyDriver.SetGrid(true);
          break;

        case PlotModel.plotCommands.refreshSelector:
          OnSelectorUpdate();
          break;

        // Deleted measurements are cleaned up before new data is requested, so nothing is
        // requested for removed entries.
        case PlotModel.plotCommands.ScalarMeasurementUpdated:
          dataRequest.FindAndCleanupDeletedMeasurement();
          RequestDataFromModel();
          limitReadout.Visible = Settings.LimitCursor;
          checkForConstraintsAndInterpolation();
          showDataWaiting();
          break;

        case PlotModel.plotCommands.ScalarMeasurementReceived:

          // check for load of limits
          dataRequest.checkForLoadOfLimits(plotArray);
          break;

        case PlotModel.plotCommands.showLimitSet:
          if (this.Settings.PlotMode != PlotModel.PlotModes.Performance)
          {
            // check for load of limits
            dataRequest.checkForLoadOfLimits(plotArray);
            limitReadout.Visible = true;
            this.showData();
            // Once the limit cursor exists, keyboard control moves to it.
            this.cursorMaster.KeyCursor = this.cursorMaster.GetCursor(CursorNames.LimitcursorName);
          }
          break;

        case PlotModel.plotCommands.hideLimitSet:
          limitReadout.Visible = false;
          cursorMaster.RemoveCursor(CursorNames.LimitcursorName);
          limCursor = null;
          showData();
          break;
        case PlotModel.plotCommands.AnnotationsChanged:
          this.xyDriver.SetPlotAnnotations(Settings.XYAnnotations);
          break;
        default:
          break;
      }

      this.rightPanel.PerformLayout();
    }

    protected override void showData()
    {
      if (!ressourceManager.UpdateAllowed)
        return;

      try
      {
        IuiCursor keyCursor = this.cursorMaster.KeyCursor;

        //
        // First clean up displays
        //
        if (userDisplay != null) userDisplay.CursorRemove(CursorNames.SingleCursorName);

        //
        // Do We really want to show View ?
        //
        if (plotArray.GetEnumerator().MoveNext())
        {
          // Rebuilds the display only when plotArray holds at least one plot. With none, it
          // returns before cursors are recreated.
          userDisplay = constrainedTimeData.Show(ChartDriver,
                  plotData, dataRequest.TimeOfLastRequest, this.Settings.TimeInterval);
        }
        else
          return;

        //Change cursor in case of change of plotmode
        double cursorindex = 0, limcursorindex = 0;
        // The old cursors are removed before new ones are made. Their pin values are kept so that,
        // during live update, the new cursors start where the old ones were instead of at the
        // stored X value.
        if (uicursor != null)
        {
          cursorMaster.RemoveCursor(CursorNames.SingleCursorName);
          cursorindex = uicursor.Pin.Value;
        }
        else
          cursorindex = userDisplay.GetXIndexFromValue(Settings.CursorXValue);

        if (limCursor != null)
        {
          cursorMaster.RemoveCursor(CursorNames.LimitcursorName);
          limcursorindex = limCursor.Pin.Value;
        }
        else
          limcursorindex = userDisplay.GetXIndexFromValue(Settings.LimitXValue);

        // Performance mode uses a 3D cursor. The limit cursor below is skipped in that mode.
        uicursor = this.Settings.PlotMode == PlotModel.PlotModes.Performance
                               ? new UI3DCursor(this.chart, this.readOut, userDisplay.XAxis)
                               : new UISingleCursor(this.chart, this.readOut, userDisplay.XAxis, userDisplay.XAxis.PlotPoints);
        cursorMaster.AddCursor(CursorNames.SingleCursorName, uicursor);

        var cursorPosition = Settings.LiveUpdateActive ? cursorindex : userDisplay.GetXIndexFromValue(Settings.CursorXValue);

        ICursor singleCursor = new SingleCursor(uicursor, cursorPosition);
        userDisplay.CursorAdd(CursorNames.SingleCursorName, singleCursor, this.ICursor_CursorChanged);
        singleCursor.Refresh(cursorPosition, true);

        //
        // 2nd, show test limits
        //
        if (Settings.LimitCursor && Settings.PlotMode != PlotModel.PlotModes.Performance
           && Settings.DisplayedMeasurements.Count > 0)
        {
          limCursor = new UISingleCursor(chart, limitReadout, userDisplay.XAxis, userDisplay.XAxis.PlotPoints);
          cursorMaster.AddCursor(CursorNames.LimitcursorName, limCursor);
          var limitCursorPosition = Settings.LiveUpdateActive ? limcursorindex : userDisplay.GetXIndexFromValue(Settings.LimitXValue);
          ICursor limitSingleCursor = new SingleCursor(limCursor, limitCursorPosition);
          userDisplay.CursorAdd(CursorNames.LimitcursorName, limitSingleCursor, this.limitcursor_changed);
          limitSingleCursor.Refresh(limitCursorPosition, true);
        }
        // Restores the key cursor by name, because the cursor objects were just replaced.
        if (keyCursor != null)
        {
          cursorMaster.KeyCursor = cursorMaster.GetCursor(keyCursor.Name);
        }
        if (selectorPlot.TimeSpan.Focused)
          chart.Focus();
        
        plotToolBar.EnableLimitCursorCommand(Settings.PlotMode != PlotModel.PlotModes.Performance
           && Settings.DisplayedMeasurements.Count > 0);

        ChartDriver.SetTitleSettings(1, new TitleSettings(new Font("Tahoma", 8.0f), Color.Black,
                                                    DockArea.Bottom, StringAlignment.Far, StringAlignment.Far));
        // Plot title slot 1 shows the time resolution, except in ScalarVsScalar mode where the
        // interval is fixed.
        ChartDriver.SetPlotTitle(1, this.Settings.PlotMode == PlotModel.PlotModes.ScalarVsScalar ? "" : getTimeResolutionString());

        xyDriver.SetPlotAnnotations(Settings.XYAnnotations);

        selectorPlot.ShowSelectRange();

        this.auxiliary.PerformLayout(this.auxiliary, "Bounds");

        // Any exception while rebuilding is logged and ignored, leaving the display partly
        // updated.
        Settings.LastValidData = false;
      }
      catch (Exception e)
      {
        log.Warn("Caught this while updating display: " + e.ToString());
      }
    }

    protected override void ICursor_CursorChangedStartingHook(object sender, CursorEventArgs e)
    {
      if (this.Settings.PlotMode == PlotModel.PlotModes.XYScalar)
      {
        // In XYScalar mode the cursor position is adjusted by the display before the pin is moved,
        // so the pin follows the adjusted position rather than the raw mouse value.
        e = (userDisplay as XYDisplay).AdjustCursorPosition(e);
        this.uicursor.Pin.SetValue(this.userDisplay.GetXIndexFromValue(e.Position));
      }
    }

    protected override void DoICursor_CursorChanged(object sender, CursorEventArgs e)
    {
      base.DoICursor_CursorChanged(sender, e);
      // The crosshair takes the index plus one.
      double cursorindex = userDisplay.GetXIndexFromValue(Settings.CursorXValue);
      this.xyDriver.SetCrosshairCursor(cursorindex + 1);

      this.operatingConditionReadout.ShowCursorValues(((XYDisplay)userDisplay).GetOperatingConditionValues(Settings.CursorXValue));

      //Calculate interpolation point
      ((XYDisplay)userDisplay).PerformanceMapInterpolation(this.Settings.CursorXValue);
    }

    protected override void UpdateSizeAuxilliary()
    {
      this.auxiliary.UpdateSizeNow();
    }

    protected override void PlotXplorerContextMenuStrip_Opening(object sender, CancelEventArgs e)
    {
      base.PlotXplorerContextMenuStrip_Opening(sender, e);
      // The annotation under the mouse is captured here, while the menu opens, so that Edit and
      // Delete act on it even after the pointer moves.
      this.auxAnnotation = this.MouseHitAnnotation;

      this.editAnnotationMenuItemEx.Available = this.auxAnnotation != null;
      deleteMenuItemEx.Available = this.auxAnnotation != null;

      // Add and curve items appear only on empty chart area with no annotation hit. Curve items
      // are also hidden in ScalarVsScalar mode.
      bool hitAux = (this.MouseHitAuxiliary && this.auxAnnotation == null);
      this.addAnnotationMenu.Available = hitAux;
      this.loadBaselineCurvesMenu.Available = hitAux && Settings.PlotMode != PlotModel.PlotModes.ScalarVsScalar;
      this.importBaselineCurvesMenu.Available = hitAux && Settings.PlotMode != PlotModel.PlotModes.ScalarVsScalar;
      this.loadBackgroundCurveMenu.Available = hitAux && Settings.PlotMode != PlotModel.PlotModes.ScalarVsScalar;
      this.importBackgroundCurvesMenu.Available = hitAux && Settings.PlotMode != PlotModel.PlotModes.ScalarVsScalar;
      mainMarker.Available = hitAux;
      foreach (var mni in this.resolutionMenuItems)
      {
        mni.Available = this.MouseHitTitle && this.Settings.PlotMode != PlotModel.PlotModes.ScalarVsScalar;
      }
      this.markerSize0.Checked = Settings.PerfMarker.Size == 0;
      this.markerSize1.Checked = Settings.PerfMarker.Size == 1;
      this.markerSize2.Checked = Settings.PerfMarker.Size == 2;
      this.markerSize3.Checked = Settings.PerfMarker.Size == 3;

      this.markerCircle.Checked = Settings.PerfMarker.Marker == PerformanceMarker.MarkerType.Circle;
      this.markerCross.Checked = Settings.PerfMarker.Marker == PerformanceMarker.MarkerType.Cross;
      this.markerDiamond.Checked = Settings.PerfMarker.Marker == PerformanceMarker.MarkerType.Diamond;

      // Matches the Diamond handler, which raises size 0 to 1.
      this.markerSize0.Enabled = Settings.PerfMarker.Marker != PerformanceMarker.MarkerType.Diamond;

      e.Cancel = CancelXplorerContextMenuOpening();
    }

    protected override void CreateXplorerContextMenuEntries()
    {
      base.CreateXplorerContextMenuEntries();
      //
      //PerformanceMarker Configuration
      //
      this.mainMarker = new ToolStripMenuItemEx(TextRepository.Instance.GetText("Plot.ChangeMarker.Text"));
      this.markerSize = new ToolStripMenuItemEx(TextRepository.Instance.GetText("Plot.MarkerSize.Text"));
      this.markerSize0 = new ToolStripMenuItemEx(TextRepository.Instance.GetText("0"), null, new EventHandler(
       delegate{
          Settings.PerfMarker.Size = 0;
          showData();
        }));
      this.markerSize1 = new ToolStripMenuItemEx(TextRepository.Instance.GetText("1"), null, new EventHandler(
       delegate{
          Settings.PerfMarker.Size = 1;
          showData();
        }));
      this.markerSize2 = new ToolStripMenuItemEx(TextRepository.Instance.GetText("2"), null, new EventHandler(
        delegate {
          Settings.PerfMarker.Size = 2;
          showData();
        }));
      this.markerSize3 = new ToolStripMenuItemEx(TextRepository.Instance.GetText("3"), null, new EventHandler(
        delegate {
          Settings.PerfMarker.Size = 3;
          showData();
        }));
      this.markerSize.DropDownItems.AddRange(new[] { this.markerSize0, this.markerSize1, this.markerSize2, this.markerSize3 });

      this.markerType = new ToolStripMenuItemEx(TextRepository.Instance.GetText("Plot.MarkerType.Text"));
      this.markerCircle = new ToolStripMenuItemEx(TextRepository.Instance.GetText("Plot.MarkerCircle.Text"), null, new EventHandler(
                                                                                    delegate{
                                                                                       Settings.PerfMarker.Marker = PerformanceMarker.MarkerType.Circle;
                                                                                       showData();
                                                                                     }));
      this.markerCross = new ToolStripMenuItemEx(TextRepository.Instance.GetText("_Client.Common.Cross.Text"), null, new EventHandler(
                                                                                     delegate {
                                                                                       Settings.PerfMarker.Marker = PerformanceMarker.MarkerType.Cross;
                                                                                       showData();
                                                                                     }));
      this.markerDiamond = new ToolStripMenuItemEx(TextRepository.Instance.GetText("Plot.MarkerDiamond.Text"), null, new EventHandler(
                                                                                         delegate{
                                                                                           Settings.PerfMarker.Marker = PerformanceMarker.MarkerType.Diamond;
                                                                                           // Diamonds are never drawn at size 0, so size 0 is
                                                                                           // bumped to 1. The size 0 menu entry is disabled
                                                                                           // while Diamond is selected.
                                                                                           if (Settings.PerfMarker.Size == 0)
                                                                                             Settings.PerfMarker.Size = 1;                                               
                                                                                           showData();
                                                                                         }));
      this.markerType.DropDownItems.AddRange(new[] { this.markerCircle, this.markerCross, this.markerDiamond });

      this.mainMarker.DropDownItems.AddRange(new ToolStripItem[] { this.markerType, 
                                                                   this.markerSize });
      //
      // Annotation
      //
      this.editAnnotationMenuItemEx = new ToolStripMenuItemEx(TextRepository.Instance.GetText("Plot.EditAnnotation.Text"), null, new EventHandler(EditAnnotation));
      this.deleteMenuItemEx = new ToolStripMenuItemEx(TextRepository.Instance.GetText("_Client.Common.Delete.Text"), null, new EventHandler(DeleteAnnotation));      
      this.addAnnotationMenu = new ToolStripMenuItemEx(TextRepository.Instance.GetText("Plot.AddAnnotation.Text"), null, new EventHandler(AddAnnotation));
      addAnnotationMenu.Enabled = userHasSaveGlobalSettingsPermission;
      //
      // Performance Maps
      //
      this.loadBaselineCurvesMenu = new ToolStripMenuItemEx(TextRepository.Instance.GetText("Plot.LoadBaselineCurves.Text"), null, new EventHandler(LoadBaselineCurves));
      this.importBaselineCurvesMenu = new ToolStripMenuItemEx(TextRepository.Instance.GetText("Plot.ImportBaselineCurves.Text"), null, new EventHandler(this.EditBaselineCurves));
      this.importBaselineCurvesMenu.Enabled = userHasSaveGlobalSettingsPermission;
      this.loadBackgroundCurveMenu = new ToolStripMenuItemEx(TextRepository.Instance.GetText("Plot.LoadBackgroundCurves.Text"), null, new EventHandler(LoadBackgroundCurves));
      this.importBackgroundCurvesMenu = new ToolStripMenuItemEx(TextRepository.Instance.GetText("Plot.ImportBackgroundCurves.Text"), null, new EventHandler(this.EditBackgroundCurves));
      this.importBackgroundCurvesMenu.Enabled = userHasSaveGlobalSettingsPermission;
      //
      // Time resolution
      //
      this.resolutionMenuItems = new List<ToolStripMenuItemEx>();
      int mergeIndex = 0;
      foreach (var timeResolution in this.resolutions)
      {
        // Each entry shows its resolution as a TimeSpan string and stores its index in resolutions
        // as MergeIndex, which SetResolution reads back. Example: 120.0 seconds * 10,000,000 ticks
        // = 1,200,000,000 ticks, shown as "00:02:00".
        this.resolutionMenuItems.Add(new ToolStripMenuItemEx(new TimeSpan(Convert.ToInt64(timeResolution * TickFactor)).ToString(), null, new EventHandler(SetResolution), string.Empty, mergeIndex));
        mergeIndex++;
      }
    }

    // Private Methods

    private string getTimeResolutionString()
    {
      return TextRepository.Instance.GetText("Plot.TimeResolution.Text") + ": " + new TimeSpan(Convert.ToInt64(Settings.TimeInterval * TickFactor)).ToString();
    }

    private void AddAnnotation(object sender, EventArgs e)
    {
      // Add text along the main y axis:
      var frm = new AddPlotAnnotation(this.auxiliary.AxisX.PixelToValue(this.auxPoint.X), this.auxiliary.AxisY.PixelToValue(this.auxPoint.Y));
      if (frm.ShowDialog(this) == DialogResult.OK)
      {
        var anno = new NorsaVex.Compass.DataModel.Plot.PlotAnnotation(frm.X, frm.Y, frm.AnnotationColor, frm.AnnotationText);
        Settings.AddXYAnnotation(anno);
      }
      frm.Dispose();
    }

    private void AuxiliaryGetTip(object sender, GetTipEventArgs e)
    {
      try
      {
        if (e.HitType == HitType.Axis)
          e.Text = Settings.DisplayedMeasurements[e.Object.Equals(this.auxiliary.AxisX) ? 0 : 1].Measurement.NodeIdString;
        else
          e.Text = "";
      }
      catch (Exception ex)
      {
        PlotXplorer.log.Debug("Caught this while showing Tool Tip: " + ex.ToString());
      }
    }

    private void AuxiliaryLayout(object sender, LayoutEventArgs e)
    {
      // Only reacts to bounds changes on a control that is not being disposed. Setting Height here
      // raises Layout again, but newHeight then matches the current height, so the loop stops.
      if (e.AffectedControl != null && e.AffectedProperty == "Bounds" && !e.AffectedControl.Disposing)
      {
        this.auxiliary.UpdateSizeNow();
        Size insideSize = this.xyDriver.GetInsideSize();
        // Grows the chart height by the gap between the inner plot's width and height, which
        // squares the plot area. Example: height 197 with an inside size of 180x160 gives 217.
        int newHeight = this.auxiliary.Height + (insideSize.Width - insideSize.Height);
        // Falls back to a square control when the corrected height differs from the width by more
        // than a factor of 1.5 either way.
        if (newHeight > this.auxiliary.Width * 1.5 || this.auxiliary.Width > newHeight * 1.5)
          this.auxiliary.Height = this.auxiliary.Width;
        else
          this.auxiliary.Height = newHeight;
      }
    }

    private void DeleteAnnotation(object sender, EventArgs e)
    {
      this.Settings.RemoveXYAnnotation(this.auxAnnotation);
    }

    private void EditAnnotation(object sender, EventArgs e)
    {
      var frm = new AddPlotAnnotation(auxAnnotation);
      if (frm.ShowDialog(this) == DialogResult.OK)
      {
        // Add text along the main y axis:
        var anno = new NorsaVex.Compass.DataModel.Plot.PlotAnnotation(frm.X, frm.Y, frm.AnnotationColor, frm.AnnotationText);
        // Editing replaces the annotation: the old one is removed and a new one added.
        this.Settings.RemoveXYAnnotation(auxAnnotation);
        this.Settings.AddXYAnnotation(anno);
      }
      frm.Dispose();
    }

    private void EditBackgroundCurves(object sender, EventArgs e)
    {
      var frm = new EditBackgroundCurves();
      frm.ShowDialog(this);
      frm.Dispose();
    }

    private void EditBaselineCurves(object sender, EventArgs e)
    {
      var frm = new EditBaselineCurves();
      frm.ShowDialog(this);
      frm.Dispose();
    }

    private void auxiliary_MouseDown(object sender, HitTestEventArgs e)
    {
      this.setFocus();
    }

    private void auxiliary_MouseUp(object sender, HitTestEventArgs e)
    {
      this.keepFocus();
    }

    private void InitializeComponent()
    {
      this.auxiliary = new ChartFX.WinForms.Chart();
      this.splitter5 = new System.Windows.Forms.Splitter();
      this.operatingConditionReadout = new OperatingConditionReadout();
      this.Panel2.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.chart)).BeginInit();
      this.panel1.SuspendLayout();
      this.rightPanel.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.auxiliary)).BeginInit();
      this.SuspendLayout();
      // 
      // chart
      // 
      this.chart.RandomData.Points = 2;
      this.chart.RandomData.Series = 5;
      this.chart.ToolBar.Visible = true;
      // 
      // rightPanel
      // 
      this.rightPanel.Controls.Add(this.operatingConditionReadout);
      this.rightPanel.Controls.Add(this.splitter5);
      this.rightPanel.Controls.Add(this.auxiliary);
      this.rightPanel.SizeChanged += new System.EventHandler(this.rightPanel_SizeChanged);
      this.rightPanel.Controls.SetChildIndex(this.displayedMeasurements, 0);
      this.rightPanel.Controls.SetChildIndex(this.splitter3, 0);
      this.rightPanel.Controls.SetChildIndex(this.auxiliary, 0);
      this.rightPanel.Controls.SetChildIndex(this.splitter4, 0);
      this.rightPanel.Controls.SetChildIndex(this.readOut, 0);
      this.rightPanel.Controls.SetChildIndex(this.splitter5, 0);
      this.rightPanel.Controls.SetChildIndex(this.operatingConditionReadout, 0);
      this.rightPanel.Controls.SetChildIndex(this.limitReadout, 0);
      //
      // displayedMeasurements
      //
      this.displayedMeasurements.Size = new System.Drawing.Size(200, 64);
      // 
      // splitter3
      // 
      this.splitter3.Location = new System.Drawing.Point(0, 64);
      // 
      // splitter4
      // 
      this.splitter4.Location = new System.Drawing.Point(0, 264);
      //
      // limitReadout
      //
      this.limitReadout.Location = new System.Drawing.Point(0, 480);
      this.limitReadout.Size = new System.Drawing.Size(200, 110);
      //
      // readOut
      //
      this.readOut.BackColor = System.Drawing.SystemColors.Control;
      this.readOut.Location = new System.Drawing.Point(0, 267);
      this.readOut.Size = new System.Drawing.Size(200, 58);
      //
      // auxiliary
      // 
      this.auxiliary.AllowDrop = true;
      this.auxiliary.AxesStyle = ChartFX.WinForms.AxesStyle.None;
      this.auxiliary.AxisX.Visible = false;
      this.auxiliary.AxisY.Visible = false;
      this.auxiliary.BackColor = System.Drawing.SystemColors.Control;
      this.auxiliary.Border = new ChartFX.WinForms.Adornments.SimpleBorder(ChartFX.WinForms.Adornments.SimpleBorderType.Unraised, System.Drawing.Color.FromArgb(((int)(((byte)(109)))), ((int)(((byte)(125)))), ((int)(((byte)(138))))));
      this.auxiliary.ContextMenus = false;
      this.auxiliary.Dock = System.Windows.Forms.DockStyle.Top;
      this.auxiliary.Location = new System.Drawing.Point(0, 67);
      this.auxiliary.Name = "auxiliary";
      this.auxiliary.PlotAreaColor = System.Drawing.Color.Black;
      this.auxiliary.PlotAreaMargin.Bottom = 5;
      this.auxiliary.PlotAreaMargin.Left = 5;
      this.auxiliary.PlotAreaMargin.Right = 15;
      this.auxiliary.PlotAreaMargin.Top = 5;
      this.auxiliary.Size = new System.Drawing.Size(200, 197);
      this.auxiliary.TabIndex = 14;
      // 
      // splitter5
      // 
      this.splitter5.Dock = System.Windows.Forms.DockStyle.Top;
      this.splitter5.Enabled = false;
      this.splitter5.Location = new System.Drawing.Point(0, 325);
      this.splitter5.Name = "splitter5";
      this.splitter5.Size = new System.Drawing.Size(200, 3);
      this.splitter5.TabIndex = 19;
      this.splitter5.TabStop = false;
      // 
      // operatingConditionReadout
      // 
      this.operatingConditionReadout.Dock = System.Windows.Forms.DockStyle.Top;
      this.operatingConditionReadout.Location = new System.Drawing.Point(0, 328);
      this.operatingConditionReadout.Name = "operatingConditionReadout";
      this.operatingConditionReadout.Padding = new System.Windows.Forms.Padding(5);
      this.operatingConditionReadout.Size = new System.Drawing.Size(200, 152);
      this.operatingConditionReadout.TabIndex = 20;
      // 
      // XYScalarXplorer
      // 
      this.Name = "XYScalarXplorer";
      this.Controls.SetChildIndex(this.panel1, 0);
      this.Panel2.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.chart)).EndInit();
      this.panel1.ResumeLayout(false);
      this.panel1.PerformLayout();
      this.rightPanel.ResumeLayout(false);
      this.rightPanel.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.auxiliary)).EndInit();
      this.ResumeLayout(false);
    }

    private void InitializeScalarVsScalarPlot()
    {
      if (this.Settings.PlotMode == PlotModel.PlotModes.ScalarVsScalar)
      {
        // ScalarVsScalar uses a fixed one-second interval and has no operating-condition readout.
        this.Settings.TimeInterval = 1;
        this.operatingConditionReadout.Visible = false;
      }
      else
      {
        this.operatingConditionReadout.Visible = true;
      }
    }

    private void Initialize()
    {
      // The order matters. The drivers and requests share plotArray and Settings and are wired
      // before initializeCommon. plotArray is cleared before the drivers' Init.
      this.cursorMaster = new CursorManager(this.chart);
      ChartDriver = new ChartDriver(this.chart, this.Settings);
      this.xyDriver = new XY(this.auxiliary, this.Settings);
      ChartDriver.AuxDriver = this.xyDriver;
      this.snapshothandler = new SnapshotHandler(this.plotArray, this.Settings);
      this.dataRequest = new PlotDataRequest(this.Settings, this.plotArray, this.snapshothandler);
      this.ressourceManager = new XplorerRessourceManager(this.plotArray, this.dataRequest);
      this.selectorRequest = new SelectorDataRequest(this.Settings);
      this.timedata = new TimeData(this.plotArray, this.Settings);
      this.profiledata = new ProfileData(this.plotArray, this.Settings);
      this.constrainedTimeData = new ConstrainedTimeData(this.Settings, this.plotArray);
      this.plotToolBar = new PlotToolBar(this.Settings, this.chart);
      this.plotData = new EmptyCollection(UnixTime.FromDateTime(this.Settings.SelectorStartTime), UnixTime.FromDateTime(this.Settings.SelectorEndTime), Settings.PlotResolution);

      operatingConditionReadout.Init(this.Settings, plotArray);
      this.initializeCommon();

      //Handle events specific for aux-chart

      this.auxiliary.MouseDown += new ChartFX.WinForms.HitTestEventHandler(this.auxiliary_MouseDown);
      this.auxiliary.MouseUp += new ChartFX.WinForms.HitTestEventHandler(this.auxiliary_MouseUp);
      this.auxiliary.DragEnter += treeElementDragEnter;
      this.auxiliary.DragDrop += treeElementDropped;
      this.auxiliary.Layout += AuxiliaryLayout;

      this.displayedMeasurements.ListViewDisplayedMeasurements.Scrollable = false;
      this.auxiliary.GetTip += new ChartFX.WinForms.GetTipEventHandler(AuxiliaryGetTip);
      this.operatingConditionReadout.listViewOperatingConditions.DragEnter += treeElementDragEnter;
      this.operatingConditionReadout.listViewOperatingConditions.DragDrop += listViewOperatingConditions_DragDrop;

      this.plotArray.Clear();
      this.ChartDriver.Init();
      this.xyDriver.Init();
      this.selectorPlot.SelectorDriver.Init();
    }

    private void listViewOperatingConditions_DragDrop(object sender, DragEventArgs e)
    {
      var element = this.extractMeasurementFromDrop(e);
      if (element == null)
        return;

      ShowMeasurement _newmeasurement = new ShowMeasurement(element);
      // Dropped onto the readout list, the measurement is added as an operating condition and does
      // not replace a plotted axis.
      _newmeasurement.IsOperatingCondition = true;

      Settings.AddShowMeasurement(_newmeasurement);
    }

    private void LoadBackgroundCurves(object sender, EventArgs e)
    {
      var frm = new LoadPerformanceBackgroundMap(new List<PerformanceBackgroundMap>(this.Settings.PerfBackground));
      if (frm.ShowDialog(this) == DialogResult.OK)
      {
        this.Settings.PerfBackground = frm.BackgroundMaps.ToArray();
        this.showData();
      }
      frm.Dispose();
    }

    private void LoadBaselineCurves(object sender, EventArgs e)
    {
      LoadPerformanceMap frm = new LoadPerformanceMap(this.Settings.PerformanceMaps);
      if (frm.ShowDialog(this) == DialogResult.OK)
      {
        this.Settings.PerformanceMaps = frm.PerformanceMaps;
        this.showData();
      }
      frm.Dispose();
    }

    private NorsaVex.Compass.DataModel.Plot.PlotAnnotation MouseHitAnnotation
    {
      get
      {
        var pt = this.auxiliary.PointToClient(Control.MousePosition);
        return this.xyDriver.AnnotationHitTest(pt.X, pt.Y);
      }
    }

    private bool MouseHitAuxiliary
    {
      get
      {
        // Side effect: stores the mouse position in auxPoint, which AddAnnotation later turns into
        // the initial data coordinates.
        this.auxPoint = this.auxiliary.PointToClient(System.Windows.Forms.Control.MousePosition);
        ChartFX.WinForms.HitTestEventArgs hit = this.auxiliary.HitTest(this.auxPoint.X, this.auxPoint.Y);
        if (hit != null)
          return (hit.HitType == ChartFX.WinForms.HitType.Between
            || hit.HitType == ChartFX.WinForms.HitType.Background
            || hit.HitType == ChartFX.WinForms.HitType.Other
            || hit.HitType == ChartFX.WinForms.HitType.PlotArea);
        else
          return false;
      }
    }

    private bool MouseHitTitle
    {
      get
      {
        var pt = this.chart.PointToClient(Control.MousePosition);
        var hit = this.chart.HitTest(pt.X, pt.Y);
        return hit != null && hit.HitType == HitType.Title;
      }
    }

    private void rightPanel_SizeChanged(object sender, EventArgs e)
    {
      showData();
      showData();
    }

    private void SetResolution(object sender, EventArgs e)
    {
      // MergeIndex is the item's position in resolutions, set when the menu items were built; the
      // bounds check leaves TimeInterval unchanged for any item whose MergeIndex falls outside the
      // table.
      if (this.resolutions.Length > ((ToolStripItem)sender).MergeIndex)
        this.Settings.TimeInterval = this.resolutions[(sender as ToolStripItem).MergeIndex];
    }

    #endregion Methods
  }
}
