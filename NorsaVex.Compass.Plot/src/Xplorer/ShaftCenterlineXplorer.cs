/*
 * Shows a shaft centerline plot: a main chart plots the shown DC measurements against time or as a
 * profile, and a square auxiliary ChartFX chart, driven by ShaftCenter, marks the vertical and
 * horizontal position at the cursor as a crosshair. All parts share one PlotModel in Settings, and
 * PlotModelChanged turns model commands into redraws through showData. showData rebuilds the main
 * display and its cursors, and the resulting cursor change events update the auxiliary titles and
 * crosshair. The constructors must run InitializeComponent before initialize, which creates the
 * drivers, data request objects and physicals in the order they depend on each other. A context
 * menu on the auxiliary chart edits the clearance circle, the offsets, a set-to-zero at the cursor
 * and the label display, and writes the results back into the model.
 */
namespace NorsaVex.Compass.Plot.Xplorer
{
    using NorsaVex.Compass.Plot.PlotCursor;
    using NorsaVex.Compass.Plot.Dialogs;
    using NorsaVex.Compass.Plot.Displays;
    using NorsaVex.Compass.Plot.Axes;
    using log4net;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;
    using NorsaVex.Compass;
    using NorsaVex.Compass.CommonDataModel;
    using NorsaVex.Compass.DataModel;
    using NorsaVex.Compass.DataModel.Plot;
    using NorsaVex.Compass.Plot;
    using NorsaVex.Compass.Plot.Common;
    using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
    using ChartFX.WinForms;
    using UnixTime = NorsaVex.Compass.UnixTime;

    /// <summary>
    /// Adds to PlotXplorer a second chart with a crosshair built from a pair of DC measurements,
    /// plus the menu actions that edit its circle and offsets.
    /// </summary>
    public class ShaftCenterlineXplorer : PlotXplorer
    {
        /// <summary>
        /// auxiliary is the ChartFx control
        /// </summary>
        private Chart auxiliary;
        private Splitter splitter5;
        /// <summary>
        /// Created in initialize and also assigned as ChartDriver.AuxDriver, so the main chart
        /// driver and this class drive the same auxiliary chart.
        /// </summary>
        private ShaftCenter shaftcDriver;
        /// <summary>
        /// Non-null only while the modeless offset dialog is open; it is cleared by
        /// EditOffset_OnClosing or RefreshEditOffset, and a non-null value stops a second dialog
        /// from being created.
        /// </summary>
        private OffsetSettings editOffsetDialog;
        /// <summary>
        /// Built in initialize from the first one or two shown measurements and handed to both
        /// TimeData and ProfileData, so re-initializing it in InitializePlotSetup or OriginSetup
        /// affects both data sources.
        /// </summary>
        private PlotPhysicals shaftCentrelinePhysicals;
        /// <summary>
        /// These menu entries are created in CreateXplorerContextMenuEntries, appended after the
        /// base items in AddItemsPlotXplorerContextMenu, and made available only when the right
        /// click hits the auxiliary chart.
        /// </summary>
        private ToolStripMenuItemEx shaftCenterlinePropMenu;
        private ToolStripMenuItemEx shaftCenterlinePropMenuCircle;
        private ToolStripMenuItemEx shaftCenterlinePropMenuEditOffset;
        private ToolStripMenuItemEx shaftCenterlinePropMenuCursorPositionOffset;
        private ToolStripMenuItemEx shaftCenterlinePropMenuUseOffset;
        private ToolStripMenuItemEx shaftCenterlinePropMenuShowLabels;        

        public override string PlotTitle
        {
            get
            {
                return TextRepository.Instance.GetText("Plot.ShaftCenterlineXplorer.Text");
            }
        }

        /// <summary>
        /// If the model has no shown measurements yet, the dropped element becomes both the first
        /// shown measurement (with alarm limits) and the selector measurement, and a profile type
        /// switches the model to orbit plot mode.
        /// </summary>
        public ShaftCenterlineXplorer(PlotModel settings, ITreeElement element)
        {
            InitializeComponent();

            // When the process is Visual Studio (devenv.exe), the control stops after its layout
            // is built, so no model, drivers or data requests are created.
            if (Application.ExecutablePath.IndexOf("devenv.exe", StringComparison.OrdinalIgnoreCase) > -1)
            {
                return;
            }

            Settings = settings;
            // A model that already has measurements keeps them; the element is only used to seed
            // an empty model.
            if (Settings.ShowMeasurements.Length == 0)
            {
                var measurement = new ShowMeasurement(element);
                measurement.ShowAlarmLimits = true;
                Settings.AddShowMeasurement(measurement);
                Settings.SelectorMeasurement = new SelectorMeasurement(element);

                if (element.Id.Measurement.Type.IsProfile)
                {
                    Settings.VsMode = PlotModel.VsModes.OrbitPlot;
                }
            }

            // initialize creates ChartDriver and sets its AuxDriver, so it must run before
            // SetDataLabelsOrganizer is called on that driver.
            initialize();
            ChartDriver.AuxDriver.SetDataLabelsOrganizer();
        }

        /// <summary>Initializes a new instance of <see cref="ShaftCenterlineXplorer"/>.</summary>
        public ShaftCenterlineXplorer()
        {
            InitializeComponent();

            // The empty model has no shown measurements, so initialize builds the physicals from
            // null, and showData returns early until plotArray holds data.
            Settings = new PlotModel();
            initialize();
            ChartDriver.AuxDriver.SetDataLabelsOrganizer();
        }

        /// <summary>
        /// Base handling runs first, then the commands this view cares about are dispatched;
        /// rightPanel is laid out again after every command so that readout visibility changes take
        /// effect.
        /// </summary>
        protected override void PlotModelChanged(PlotModel.plotCommands cmd)
        {
            base.PlotModelChanged(cmd);

            switch (cmd)
            {
                case PlotModel.plotCommands.SetScalings:
                case PlotModel.plotCommands.SetUnit:
                    showData();
                    break;
                case PlotModel.plotCommands.EnableCrosshairGrid:
                    // The flag is passed inverted: enabling the crosshair grid calls
                    // SetGrid(false), and disabling it calls SetGrid(true).
                    shaftcDriver.SetGrid(false);
                    break;
                case PlotModel.plotCommands.DisableCrosshairGrid:
                    shaftcDriver.SetGrid(true);
                    break;
                case PlotModel.plotCommands.SelectorSelected:
                    OnSelectorUpdate();
                    break;
                case PlotModel.plotCommands.LimitResolutionChange:
                    // Deleted measurements are dropped from the request before data is requested
                    // again; then the limit readout visibility and the offset dialog's axes are
                    // synced, and the waiting state is shown until new data arrives.
                    dataRequest.FindAndCleanupDeletedMeasurement();
                    RequestDataFromModel();
                    limitReadout.Visible = Settings.LimitCursor;
                    RefreshEditOffset();
                    showDataWaiting();
                    break;
                case PlotModel.plotCommands.LimitLevelChanged:
                    dataRequest.checkForLoadOfLimits(plotArray);
                    break;
                case PlotModel.plotCommands.CursorAssignmentChanged:
                    // no limit cursor, no change to state
                    if (Settings.PlotMode != PlotModel.PlotModes.SnapshotCompare)
                    {
                        dataRequest.checkForLoadOfLimits(plotArray);
                        limitReadout.Visible = true;
                        showData();
                        // showData has just recreated the limit cursor, so it is fetched again by
                        // name to become the key cursor.
                        cursorMaster.KeyCursor = cursorMaster.GetCursor(CursorNames.LimitcursorName);
                    }
                    break;
                case PlotModel.plotCommands.LimitCursorOff:
                    limitReadout.Visible = false;
                    cursorMaster.RemoveCursor(CursorNames.LimitcursorName);
                    // Clearing the field makes the next showData take the limit index from
                    // Settings.LimitXValue instead of an old pin.
                    limCursor = null;
                    showData();
                    break;
                case PlotModel.plotCommands.Repagenate:
                case PlotModel.plotCommands.UseSecondaryAlarmSetChanged:
                case PlotModel.plotCommands.SetReferencePositionMeasurement:                
                    showData();
                    break;
            }

            rightPanel.PerformLayout();
        }
        /// <summary>
        /// Does nothing while the resource manager blocks updates. Any exception during the rebuild
        /// is logged as a warning and not rethrown, so a failed redraw leaves the previous display
        /// on screen.
        /// </summary>
        protected override void showData()
        {
            if (ressourceManager.UpdateAllowed)
            {
                try
                {                  
                    EnableDisableVsTimeCommand();
                    // The physicals are re-initialized first, so that the displays built below use
                    // the two-measurement setup once both measurements have loaded.
                    InitializePlotSetup();
                    // The cursors are recreated below, so the key cursor is remembered here and
                    // looked up again by its name at the end.
                    IuiCursor oldCursor = cursorMaster.KeyCursor;

                    if (userDisplay != null)
                    {
                        userDisplay.CursorRemove(CursorNames.SingleCursorName);
                    }

                    // With no plot data the method returns after removing the single cursor from
                    // the old display, and no new display or cursors are built.
                    if (!plotArray.GetEnumerator().MoveNext())
                    {
                        return;
                    }

                    // Time plot mode shows time data together with the time of the last request;
                    // every other mode shows profile data for the selector's current selection.
                    if (Settings.VsMode == PlotModel.VsModes.TimePlot)
                    {
                        userDisplay = timedata.Show(ChartDriver, plotData, this.dataRequest.TimeOfLastRequest);
                    }
                    else
                    {
                        userDisplay = profiledata.Show(ChartDriver, selectorPlot.GetSelection());
                    }

                    double oldIndex;
                    // An existing cursor gives its pin index; without one, the index is computed
                    // from the stored CursorXValue on the new display.
                    if (uicursor != null)
                    {
                        cursorMaster.RemoveCursor(CursorNames.SingleCursorName);
                        oldIndex = uicursor.Pin.Value;
                    }
                    else
                    {
                        oldIndex = userDisplay.GetXIndexFromValue(Settings.CursorXValue);
                    }

                    double oldLimitIndex;
                    if (limCursor != null)
                    {
                        cursorMaster.RemoveCursor(CursorNames.LimitcursorName);
                        oldLimitIndex = limCursor.Pin.Value;
                    }
                    else
                    {
                        oldLimitIndex = userDisplay.GetXIndexFromValue(Settings.LimitXValue);
                    }


                    uicursor = new UISingleCursor(chart, readOut, userDisplay.XAxis);
                    cursorMaster.AddCursor(CursorNames.SingleCursorName, uicursor);
                    // During live update the cursor keeps its old index as new data arrives;
                    // otherwise it is placed at the stored x value converted to an index.
                    double xPos = Settings.LiveUpdateActive
                                      ? oldIndex: userDisplay.GetXIndexFromValue(Settings.CursorXValue);
                    
                    ICursor displayCursor = new SingleCursor(uicursor, xPos);

                    userDisplay.CursorAdd(
                        CursorNames.SingleCursorName, displayCursor, ICursor_CursorChanged);
                    displayCursor.Refresh(xPos, true);

                    // A limit cursor is created only when the model enables it, the mode is not
                    // snapshot compare, and at least one measurement is shown; unlike the single
                    // cursor, it also receives the axis plot points.
                    if (Settings.LimitCursor && (Settings.PlotMode != PlotModel.PlotModes.SnapshotCompare) && (Settings.ShowMeasurements.Length > 0))
                    {
                        limCursor = new UISingleCursor(
                            chart, limitReadout, userDisplay.XAxis, userDisplay.XAxis.PlotPoints);
                        cursorMaster.AddCursor(CursorNames.LimitcursorName, limCursor);
                        xPos = Settings.LiveUpdateActive
                                   ? oldLimitIndex
                                   : userDisplay.GetXIndexFromValue(Settings.LimitXValue);
                        ICursor displayLimit = new SingleCursor(limCursor, xPos);
                        userDisplay.CursorAdd(CursorNames.LimitcursorName, displayLimit, limitcursor_changed);
                        displayLimit.Refresh(xPos, true);
                    }

                    if (oldCursor != null)
                    {
                        // The cursor objects are new, so the old key cursor is resolved by name to
                        // its replacement.
                        cursorMaster.KeyCursor = cursorMaster.GetCursor(oldCursor.Name);
                    }

                    if (selectorPlot.TimeSpan.Focused)
                    {
                        chart.Focus();
                    }

                    // This uses the same rule as the limit cursor creation above, so the toolbar
                    // command is offered only when a limit cursor could be shown.
                    plotToolBar.EnableLimitCursorCommand((Settings.PlotMode != PlotModel.PlotModes.SnapshotCompare)
                                                       && (Settings.ShowMeasurements.Length > 0));
                    selectorPlot.ShowSelectRange();
                    // A Bounds layout is requested on the auxiliary chart, so auxiliary_Layout
                    // makes the chart square again and redraws the clearance circle.
                    auxiliary.PerformLayout(auxiliary, "Bounds");
                    SetLabels();
                    Settings.LastValidData = false;
                }
                catch (Exception ex)
                {
                    var log = PlotXplorer.log;
                    log.Warn("Caught this while updating display: " + ex);
                }
            }

        }
        /// <summary>
        /// After base handling, this reads the auxiliary cursor strings at CursorXValue. When
        /// exactly two strings come back, the first goes to title slot 2 as Vertical and the second
        /// to slot 3 as Horizontal, both docked at the bottom. The crosshair is moved in every
        /// case.
        /// </summary>
        protected override void DoICursor_CursorChanged(object sender, CursorEventArgs e)
        {
            base.DoICursor_CursorChanged(sender, e);

            ShaftCenterlineDisplay display = (ShaftCenterlineDisplay)userDisplay;
            SortedList sortList = display.GetAuxiliaryCursorString(Settings.CursorXValue);

            if (sortList.Count == 2)
            {
                shaftcDriver.SetTitleSettings(
                    2,
                    new TitleSettings(
                        new Font("Tahoma", 8),
                        Color.FromKnownColor(KnownColor.Black),
                        DockArea.Bottom,
                        StringAlignment.Near,
                        StringAlignment.Near));
                shaftcDriver.SetPlotTitle(2, "Vertical: " + (((CursorString)sortList.GetByIndex(0)).text));

                shaftcDriver.SetTitleSettings(
                    3,
                    new TitleSettings(
                        new Font("Tahoma", 8),
                        Color.FromKnownColor(KnownColor.Black),
                        DockArea.Bottom,
                        StringAlignment.Near,
                        StringAlignment.Near));
                shaftcDriver.SetPlotTitle(3, "Horizontal: " + (((CursorString)sortList.GetByIndex(1)).text));
            }

            // The crosshair moves to the auxiliary values at the same x value used for the titles.
            shaftcDriver.SetCrosshairCursorShaftCentreline(display.GetAuxiliaryCursorValues(Settings.CursorXValue));
        }

        protected override bool isSupportedMeasurement(ITreeElement element)
        {
            if (!base.isSupportedMeasurement(element))
            {
                return false;
            }
            
            // On top of the base checks, only valid DC measurements can be plotted here.
            return element.IdValid && element.Id.Measurement.Type.IsDc;
        }

        protected override bool isSupportedSelectorMeasurement(ITreeElement element)
        {
            // The base check is not called; the selector accepts scalar, machine state, digital or
            // logic measurements.
            return element.IdValid
                   && (element.Id.Measurement.Type.IsValidScalar || element.Id.Measurement.Type.IsMachineState
                       || element.Id.Measurement.Type.IsDigital || element.Id.Measurement.Type.IsLogic);
        }

        protected override void treeElementDropped(object sender, DragEventArgs e)
        {
            // A drop that is not DC is not added, but the rest of the method still runs and raises
            // PlotMeasurementAdded.
            var showMeasurement = new ShowMeasurement(extractMeasurementFromDrop(e)) {ShowAlarmLimits = true};

            if (showMeasurement.Measurement.Id.Measurement.Type.IsDc)
            {
                Settings.AddShowMeasurement(showMeasurement);
            }

            // The plot keeps at most two visible measurements by removing the first shown one.
            // Example: visible A and B, drop C gives a count of three, A is removed, and B and C
            // remain.
            if (Settings.ShowMeasurements.Count(item => item.Visible) > 2)
            {
                Settings.RemoveShowMeasurement(Settings.ShowMeasurements[0]);
            }

            Settings.raisePlotModelChanged(PlotModel.plotCommands.PlotMeasurementAdded);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // PlotMeasurementAdded is raised once at load so that the model handlers react to
            // measurements seeded in the constructor; the selector is refreshed afterwards.
            Settings.raisePlotModelChanged(PlotModel.plotCommands.PlotMeasurementAdded);
            OnSelectorUpdate();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (editOffsetDialog != null)
            {
                // The closing handler is removed first, so closing the dialog here does not run
                // EditOffset_OnClosing while the control is being disposed.
                editOffsetDialog.Closing -= EditOffset_OnClosing;
                editOffsetDialog.Close();
            }

            base.Dispose(disposing);
        }

        protected override void CreateXplorerContextMenuEntries()
        {
            base.CreateXplorerContextMenuEntries();
            shaftCenterlinePropMenu = new ToolStripMenuItemEx(
                TextRepository.Instance.GetText("Plot.ShaftCenterlineProperties.Text"), OriginSetup);
            shaftCenterlinePropMenuCircle = new ToolStripMenuItemEx(
                TextRepository.Instance.GetText("Plot.ShaftCenterlineClearanceCircle.Property.Text"),
                OriginSetupClearanceCircle);
            shaftCenterlinePropMenuEditOffset = new ToolStripMenuItemEx(
                TextRepository.Instance.GetText("Plot.ShaftCenterlineEditOffset.Text"), OriginSetupEditOffset);
            shaftCenterlinePropMenuCursorPositionOffset = new ToolStripMenuItemEx(
                TextRepository.Instance.GetText("Plot.ShaftCenterlineCursorPositionOffset.Property.Text"),
                OriginSetupCursorPositionOffset);
            shaftCenterlinePropMenuUseOffset = new ToolStripMenuItemEx(TextRepository.Instance.GetText("Plot.ShaftCenterlineUseOffset.Property.Text"), OriginSetupUseOffset);
            shaftCenterlinePropMenuShowLabels = new ToolStripMenuItemEx(TextRepository.Instance.GetText("Plot.ShowLabels.Property.Text"), OriginSetupShowLabels);
        }

        protected override void AddItemsPlotXplorerContextMenu()
        {
            base.AddItemsPlotXplorerContextMenu();
            // These entries are appended after the base items, so their positions in the strip
            // come after the base entries.
            plotXplorerContextMenuStrip.Items.AddRange(new ToolStripItem[]
                                                       {
                                                           shaftCenterlinePropMenu, shaftCenterlinePropMenuCircle,
                                                           shaftCenterlinePropMenuEditOffset,
                                                           shaftCenterlinePropMenuCursorPositionOffset,
                                                           shaftCenterlinePropMenuUseOffset,
                                                           shaftCenterlinePropMenuShowLabels
                                                       });
        }

        /// <copy-doc cref="PlotXplorer.DataExportScalar"/>
        protected override void DataExportScalar(object obj, EventArgs e)
        {
            // The sum list of whichever data source matches the current mode is exported, either
            // time data or profile data.
            DataExport.DataExportScalar(Settings.VsMode == PlotModel.VsModes.TimePlot ? timedata.SumList : profiledata.SumList,
                                        userDisplay,
                                        dataRequest,
                                        Settings);
        }

        protected override void PlotXplorerContextMenuStrip_Opening(object sender, CancelEventArgs e)
        {
            try
            {
                base.PlotXplorerContextMenuStrip_Opening(sender, e);

                // The shaft centerline entries appear only when the click hits the auxiliary
                // chart's y axis, plot area, points or legend; elsewhere they are hidden.
                var mouseHit = MouseHitAuxiliary();

                shaftCenterlinePropMenu.Available = mouseHit;
                shaftCenterlinePropMenuCircle.Available = mouseHit;
                shaftCenterlinePropMenuEditOffset.Available = mouseHit;
                shaftCenterlinePropMenuCursorPositionOffset.Available = mouseHit;
                shaftCenterlinePropMenuUseOffset.Available = mouseHit;
                // The check marks mirror the model flags each time the menu opens, because the
                // toggle handlers only flip the flags.
                shaftCenterlinePropMenuUseOffset.Checked = Settings.UseOffset;
                shaftCenterlinePropMenuShowLabels.Available = mouseHit;
                shaftCenterlinePropMenuShowLabels.Checked = Settings.ShowLabels;
                // Show labels can be used only when the main x axis unit text equals the
                // repository's RPM unit text.
                shaftCenterlinePropMenuShowLabels.Enabled = userDisplay.XAxis.UnitText == TextRepository.Instance.GetText("PhysUnit.UNIT_RPM.Text");

                e.Cancel = CancelXplorerContextMenuOpening();
            }
            catch (Exception ex)
            {
                // A failure while the menu is opening is only logged, so the menu may still open
                // with stale entries.
                PlotXplorer.log.Warn("Caught this while executing context menu of auxillay plot: " + ex);
            }
        }

        private void initialize()
        {
            // The order matters: ChartDriver and ShaftCenter are linked first; the snapshot
            // handler, data request and resource manager share plotArray; the physicals must exist
            // before TimeData and ProfileData receive them; and the driver Init calls come last,
            // after the events are wired and plotArray is cleared.
            cursorMaster = new CursorManager(chart);

            ChartDriver = new ChartDriver(chart, Settings);
            shaftcDriver = new ShaftCenter(auxiliary, Settings);
            ChartDriver.AuxDriver = shaftcDriver;
            snapshothandler = new SnapshotHandler(plotArray, Settings);
            dataRequest = new PlotDataRequest(Settings, plotArray, snapshothandler);
            ressourceManager = new XplorerRessourceManager(plotArray, dataRequest);
            selectorRequest = new SelectorDataRequest(Settings);

            // Physicals are built from one or two measurements; the empty model of the
            // parameterless constructor has none yet.
            if (this.Settings.DisplayedMeasurements.Count > 1)
            {
                shaftCentrelinePhysicals = new PlotPhysicals(
                    Settings.ShowMeasurements[0].Measurement, Settings.ShowMeasurements[1].Measurement);
            }
            else
            {
                // With a single shown measurement the second slot is null; with none, both slots
                // are null.
                shaftCentrelinePhysicals = new PlotPhysicals(Settings.ShowMeasurements.Length > 0 ? Settings.ShowMeasurements[0].Measurement : null, null);
            }

            timedata = new TimeData(plotArray, Settings, shaftCentrelinePhysicals);
            profiledata = new ProfileData(plotArray, Settings, shaftCentrelinePhysicals);
            plotToolBar = new PlotToolBar(Settings, chart);
            // plotData starts as an EmptyCollection that spans the selector start and end times at
            // the model's plot resolution.
            plotData = new EmptyCollection(
                UnixTime.FromDateTime(this.Settings.SelectorStartTime),
                UnixTime.FromDateTime(this.Settings.SelectorEndTime), Settings.PlotResolution);

            initializeCommon();
            auxiliary.MouseDown += auxiliary_MouseDown;
            auxiliary.MouseUp += auxiliary_MouseUp;
            auxiliary.DragEnter += treeElementDragEnter;
            auxiliary.DragDrop += treeElementDropped;
            auxiliary.Layout += auxiliary_Layout;
            auxiliary.SizeChanged += auxillary_SizeChanged;
            // The displayed measurements list is set to not scroll.
            displayedMeasurements.ListViewDisplayedMeasurements.Scrollable = false;
            auxiliary.GetTip += auxiliary_GetTip; // suppress tooltips
            plotArray.Clear();
            this.ChartDriver.Init();
            shaftcDriver.Init();
            selectorPlot.SelectorDriver.Init();
        }

        /// <summary>
        /// Builds the auxiliary chart (no axes, black plot area, docked at the top) and a splitter
        /// that is hidden and disabled. Each SetChildIndex(…, 0) pushes the control to the front,
        /// so the top-docked stack ends up as displayedMeasurements 0–64, splitter3 64, auxiliary
        /// 67–264, splitter4 264, readOut 267–325, splitter5 325, and limitReadout from 328, which
        /// matches the locations set here.
        /// </summary>
        private void InitializeComponent()
        {
            this.auxiliary = new ChartFX.WinForms.Chart();
            this.splitter5 = new System.Windows.Forms.Splitter();
            Panel2.SuspendLayout();
            panel1.SuspendLayout();
            rightPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // Panel2
            // 
            this.Panel2.Name = "Panel2";
            // 
            // chart
            //             
            this.chart.Name = "chart";
            this.chart.Data.Series = 2;
            this.chart.Data.Points = 5;
            // 
            // readOut
            // 
            this.readOut.BackColor = System.Drawing.SystemColors.Control;
            this.readOut.DockPadding.Bottom = 5;
            this.readOut.DockPadding.Left = 5;
            this.readOut.DockPadding.Right = 5;
            this.readOut.DockPadding.Top = 5;
            this.readOut.Location = new System.Drawing.Point(0, 267);
            this.readOut.Name = "readOut";
            this.readOut.Size = new System.Drawing.Size(200, 58);
            // 
            // limitReadout
            // 
            this.limitReadout.DockPadding.Bottom = 5;
            this.limitReadout.DockPadding.Left = 5;
            this.limitReadout.DockPadding.Right = 5;
            this.limitReadout.DockPadding.Top = 5;
            this.limitReadout.Location = new System.Drawing.Point(0, 328);
            this.limitReadout.Name = "limitReadout";
            this.limitReadout.Size = new System.Drawing.Size(200, 110);
            // 
            // panel1
            // 
            this.panel1.Name = "panel1";
            // 
            // rightPanel
            // 
            this.rightPanel.Controls.Add(this.splitter5);
            this.rightPanel.Controls.Add(this.auxiliary);
            this.rightPanel.Name = "rightPanel";
            this.rightPanel.Controls.SetChildIndex(this.displayedMeasurements, 0);
            this.rightPanel.Controls.SetChildIndex(this.splitter3, 0);
            this.rightPanel.Controls.SetChildIndex(this.auxiliary, 0);
            this.rightPanel.Controls.SetChildIndex(this.splitter4, 0);
            this.rightPanel.Controls.SetChildIndex(this.readOut, 0);
            this.rightPanel.Controls.SetChildIndex(this.splitter5, 0);
            this.rightPanel.Controls.SetChildIndex(this.limitReadout, 0);
            // 
            // splitter1
            // 
            this.splitter1.Name = "splitter1";
            // 
            // displayedMeasurements
            // 
            this.displayedMeasurements.DockPadding.Bottom = 5;
            this.displayedMeasurements.DockPadding.Left = 5;
            this.displayedMeasurements.DockPadding.Right = 5;
            this.displayedMeasurements.DockPadding.Top = 5;
            this.displayedMeasurements.Name = "displayedMeasurements";
            this.displayedMeasurements.Size = new System.Drawing.Size(200, 64);
            // 
            // selectorPlot
            // 
            this.selectorPlot.Name = "selectorPlot";
            // 
            // splitter2
            // 
            this.splitter2.Name = "splitter2";
            // 
            // splitter3
            // 
            this.splitter3.Location = new System.Drawing.Point(0, 64);
            this.splitter3.Name = "splitter3";
            // 
            // splitter4
            // 
            this.splitter4.Location = new System.Drawing.Point(0, 264);
            this.splitter4.Name = "splitter4";
            // 
            // auxiliary
            // 
            this.auxiliary.AllowDrop = true;
            this.auxiliary.AxesStyle = ChartFX.WinForms.AxesStyle.None;
            this.auxiliary.AxisX.Visible = false;
            this.auxiliary.AxisY.Visible = false;
            this.auxiliary.BackColor = System.Drawing.SystemColors.Control;
            this.auxiliary.Border.Color = System.Drawing.Color.WhiteSmoke;
            this.solidBackground1.AssemblyName = "ChartFX.WinForms.Adornments";
            this.auxiliary.Background = this.solidBackground1;
            this.auxiliary.Border = new ChartFX.WinForms.Adornments.SimpleBorder(
                ChartFX.WinForms.Adornments.SimpleBorderType.Thin,
                System.Drawing.Color.FromArgb(109, 125, 138));
            this.auxiliary.PlotAreaMargin.Bottom = 5;
            this.auxiliary.ContextMenus = false;
            this.auxiliary.Dock = System.Windows.Forms.DockStyle.Top;
            this.auxiliary.PlotAreaColor = System.Drawing.Color.Black;
            this.auxiliary.PlotAreaMargin.Left = 5;
            this.auxiliary.Location = new System.Drawing.Point(0, 67);
            this.auxiliary.Name = "auxiliary";
            this.auxiliary.PlotAreaMargin.Right = 15;
            this.auxiliary.Size = new System.Drawing.Size(200, 197);
            this.auxiliary.TabIndex = 14;
            this.auxiliary.PlotAreaMargin.Top = 5;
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
            this.splitter5.Visible = false;
            // 
            // ShaftCenterlineXplorer
            // 
            this.Name = "ShaftCenterlineXplorer";
            Panel2.ResumeLayout(false);
            panel1.ResumeLayout(false);
            rightPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Runs only with two displayed measurements that have both loaded; otherwise the physicals
        /// stay as they were last built.
        /// </summary>
        private void InitializePlotSetup()
        {
            if (Settings.DisplayedMeasurements.Count < 2)
            {
                return;
            }

            if (!Settings.ShowMeasurements[0].Measurement.IsLoaded
                || !Settings.ShowMeasurements[1].Measurement.IsLoaded)
            {
                return;
            }

            shaftCentrelinePhysicals.StartInitializationWithTwoMeas(
                Settings.ShowMeasurements[0].Measurement, Settings.ShowMeasurements[1].Measurement);
        }

        /// <summary>
        /// Passed to OffsetSettings as a delegate. It returns the vertical and then the horizontal
        /// zero-position value at the cursor, cast to float, or an empty list when the display does
        /// not give exactly two values.
        /// </summary>
        private List<float> GetCurrentCursorPosition()
        {
            List<float> currentCursorPos = new List<float>();
            ((ShaftCenterlineDisplay)userDisplay).GetAuxiliaryCursorString(Settings.CursorXValue);
            var vectorBuffer = ((ShaftCenterlineDisplay) userDisplay).ZeroPositionVectorList;
            if (vectorBuffer != null && vectorBuffer.Count == 2)
            {
                currentCursorPos.Add((float)vectorBuffer[0]);
                currentCursorPos.Add((float)vectorBuffer[1]);
            }

            return currentCursorPos;
        }

        private void OriginSetupShowLabels(object sender, EventArgs e)
        {
            // Only the flag is toggled and the labels are reapplied; the data is not requested
            // again.
            Settings.ShowLabels = !Settings.ShowLabels;
            SetLabels();
        }

        private void OriginSetupUseOffset(object sender, EventArgs e)
        {
            Settings.UseOffset = !Settings.UseOffset;
            // The open offset dialog's checkbox is updated to match the toggled flag before the
            // redraw.
            if (editOffsetDialog != null)
            {
                editOffsetDialog.ChangeCheckedStatusOffestChBox();
            }

            showData();
        }

        /// <summary>
        /// Model values are stored unscaled and multiplied by LabelScaling for the dialog, and
        /// dialog results are divided back. Example: a width of 0.1 with a scaling of 1000 shows as
        /// 100, and an entry of 150 is stored as 0.15.
        /// </summary>
        private void OriginSetupClearanceCircle(object sender, EventArgs e)
        {
            var yAxis = new YaxisDC();
            yAxis.CopyFrom(userDisplay.GetYAxis(Settings.ShowMeasurements[0].Measurement));
            // Both ends start at 0, so the range always includes zero. Example: axes of -50..20
            // and -10..80 give -50..80, and a single axis of 10..80 gives 0..80.
            double minYAxis = 0;
            double maxYAxis = 0;
            foreach (ShowMeasurement showMeasurement in Settings.ShowMeasurements)
            {
                if ((showMeasurement.Measurement.Type == NodeType.MEASUREMENT_TYPE)
                    && !showMeasurement.Measurement.Id.Measurement.Type.IsMachineState)
                {
                    IYaxis axisOfMeas = userDisplay.GetYAxis(showMeasurement.Measurement);
                    minYAxis = Math.Min(minYAxis, axisOfMeas.Size.Min);
                    maxYAxis = Math.Max(maxYAxis, axisOfMeas.Size.Max);
                }
            }

            // Only the size is replaced; the copy keeps the first measurement's LabelScaling,
            // which is used for all four values below.
            yAxis.Size = new ScaleSize(minYAxis, maxYAxis);

            // new dialog and show it
            ShaftCenterlineClearanceCircleSettings.ClearanceCircleType cType =
                ShaftCenterlineClearanceCircleSettings.ClearanceCircleType.Hide;
            // The model enum is mapped to the dialog's enum; any value that is not listed leaves
            // the dialog set to Hide.
            switch (Settings.ClearanceCircleType)
            {
                case PlotModel.ClearanceType.Circle:
                    cType = ShaftCenterlineClearanceCircleSettings.ClearanceCircleType.Circle;
                    break;
                case PlotModel.ClearanceType.Ellipse:
                    cType = ShaftCenterlineClearanceCircleSettings.ClearanceCircleType.Ellipse;
                    break;
                case PlotModel.ClearanceType.Hide:
                    cType = ShaftCenterlineClearanceCircleSettings.ClearanceCircleType.Hide;
                    break;
            }

            var shaftcdlgsett = new ShaftCenterlineClearanceCircleSettings(
                Settings.ClearanceCircleWidth * yAxis.LabelScaling,
                Settings.ClearanceCircleHeight * yAxis.LabelScaling,
                Settings.ClearanceCircleXPos * yAxis.LabelScaling,
                Settings.ClearanceCircleYPos * yAxis.LabelScaling, cType);
            if (shaftcdlgsett.ShowDialog(this) == DialogResult.OK)
            {
                // set new values
                switch (shaftcdlgsett.showCircleType)
                {
                    case ShaftCenterlineClearanceCircleSettings.ClearanceCircleType.Circle:
                        Settings.ClearanceCircleType = PlotModel.ClearanceType.Circle;
                        break;
                    case ShaftCenterlineClearanceCircleSettings.ClearanceCircleType.Ellipse:
                        Settings.ClearanceCircleType = PlotModel.ClearanceType.Ellipse;
                        break;
                    case ShaftCenterlineClearanceCircleSettings.ClearanceCircleType.Hide:
                        Settings.ClearanceCircleType = PlotModel.ClearanceType.Hide;
                        break;
                }

                // Hide draws a zero-sized circle, but the stored width, height and position remain
                // in the model.
                if (shaftcdlgsett.showCircleType
                    == ShaftCenterlineClearanceCircleSettings.ClearanceCircleType.Hide)
                {
                    ((ShaftCenterlineDisplay) userDisplay).SetClearanceCircle(0, 0, 0, 0);
                }
                else
                {
                    if (shaftcdlgsett.showCircleType
                        == ShaftCenterlineClearanceCircleSettings.ClearanceCircleType.Circle)
                    {
                        // A circle uses XVal for both width and height, so any YVal from the
                        // dialog is ignored.
                        Settings.ClearanceCircleWidth = shaftcdlgsett.XVal;
                        Settings.ClearanceCircleHeight = shaftcdlgsett.XVal;
                    }
                    else
                    {
                        // ClearanceType.ELLIPSE
                        Settings.ClearanceCircleWidth = shaftcdlgsett.XVal;
                        Settings.ClearanceCircleHeight = shaftcdlgsett.YVal;
                    }

                    Settings.ClearanceCircleXPos = shaftcdlgsett.XPosition;
                    Settings.ClearanceCircleYPos = shaftcdlgsett.YPosition;

                    // Dividing by LabelScaling undoes the multiplication used when the dialog was
                    // filled, so the model stays in unscaled units.
                    Settings.ClearanceCircleWidth = Settings.ClearanceCircleWidth
                                                    / yAxis.LabelScaling;
                    Settings.ClearanceCircleHeight = Settings.ClearanceCircleHeight
                                                     / yAxis.LabelScaling;
                    Settings.ClearanceCircleXPos = Settings.ClearanceCircleXPos
                                                   / yAxis.LabelScaling;
                    Settings.ClearanceCircleYPos = Settings.ClearanceCircleYPos
                                                   / yAxis.LabelScaling;

                    ((ShaftCenterlineDisplay) userDisplay).SetClearanceCircle(Settings.ClearanceCircleWidth,
                        Settings.ClearanceCircleHeight,
                        Settings.ClearanceCircleXPos,
                        Settings.ClearanceCircleYPos);
                }
            }

            // The dialog is disposed after both OK and cancel.
            shaftcdlgsett.Dispose();
        }

        /// <summary>
        /// Needs exactly two displayed measurements. It reads the values at the cursor and stores
        /// their negatives as offsets with offset use turned on. Example: vertical 12.5 and
        /// horizontal -3 give offsets of -12.5 and 3.
        /// </summary>
        private void OriginSetupCursorPositionOffset(object sender, EventArgs e)
        {
            if (Settings.DisplayedMeasurements.Count != 2)
            {
                return;
            }

            try
            {
                // The offsets are cleared and the display is redrawn first, so the values read
                // below are taken with zero offsets.
                Settings.VerticalOffset = 0;
                Settings.HorizontalOffset = 0;

                showData();
                ((ShaftCenterlineDisplay) userDisplay).GetAuxiliaryCursorString(Settings.CursorXValue);
                var vectorBuffer = ((ShaftCenterlineDisplay) userDisplay).ZeroPositionVectorList;
                if (vectorBuffer != null && vectorBuffer.Count == 2)
                {
                    Settings.UseOffset = true;
                    // Index 0 is treated as vertical and index 1 as horizontal, the same order as
                    // the cursor titles.
                    double vVal = (float)vectorBuffer[0];
                    double hVal = (float)vectorBuffer[1];
                    Settings.VerticalOffset = vVal * (-1);
                    Settings.HorizontalOffset = hVal * (-1);
                    showData();
                }
            }
            catch (Exception ex)
            {
                PlotXplorer.log.Warn("Cought while executing Set to Zero functionality " + ex.Message);
            }
        }

        private void OriginSetup(object sender, EventArgs e)
        {
            // Needs exactly two displayed measurements. It re-initializes the physicals from them
            // and rotates the plot by the profile data's orbit sensor angles.
            if (Settings.DisplayedMeasurements.Count != 2)
            {
                return;
            }

            shaftCentrelinePhysicals.StartInitializationWithTwoMeas(
                Settings.ShowMeasurements[0].Measurement, Settings.ShowMeasurements[1].Measurement);

            RotatePlot(profiledata.OrbitSensorAngles);
        }

        /// <summary>
        /// Allows one dialog at a time and needs two displayed measurements. The dialog gets the y
        /// axes of the first two shown measurements, is owned by the parent form, and is placed 100
        /// pixels inside the top-left of the working area of this control's screen.
        /// </summary>
        private void CreateEditOffset()
        {
            if (editOffsetDialog != null)
            {
                return;
            }

            if (Settings.DisplayedMeasurements.Count < 2)
            {
                return;
            }

            var yAxis1 = userDisplay.GetYAxis(Settings.ShowMeasurements[0].Measurement);
            var yAxis2 = userDisplay.GetYAxis(Settings.ShowMeasurements[1].Measurement);
            var offsetSettings = new ShaftCentrelineOffsetSettings();
            editOffsetDialog = new OffsetSettings(offsetSettings, Settings, GetCurrentCursorPosition, yAxis1, yAxis2);
            editOffsetDialog.Closing += EditOffset_OnClosing;
            editOffsetDialog.Owner = ParentForm;
            editOffsetDialog.Left = Screen.FromControl(this).WorkingArea.Left + 100;
            editOffsetDialog.Top = Screen.FromControl(this).WorkingArea.Top + 100;
        }

        /// <summary>
        /// Called when the resolution changes. With fewer than two displayed measurements or fewer
        /// than two entries in _dicUnits, the dialog is closed and dropped; otherwise it is given
        /// the current y axes.
        /// </summary>
        private void RefreshEditOffset()
        {
            if (editOffsetDialog == null)
            {
                return;
            }

            if (Settings.DisplayedMeasurements.Count < 2
                || _dicUnits.Count < 2)
            {
                editOffsetDialog.Close();
                editOffsetDialog = null;
                return;
            }

            editOffsetDialog.Value1YAxis = userDisplay.GetYAxis(Settings.ShowMeasurements[0].Measurement);
            editOffsetDialog.Value2YAxis = userDisplay.GetYAxis(Settings.ShowMeasurements[1].Measurement);
        }

        private void OriginSetupEditOffset(object sender, EventArgs e)
        {
            // The caller checks the guards before CreateEditOffset; that method can still leave
            // the field null, so the result is checked again before the dialog is shown.
            if (Settings.DisplayedMeasurements.Count < 2
                || editOffsetDialog != null)
            {
                return;
            }

            CreateEditOffset();
            if (editOffsetDialog != null)
            {
                editOffsetDialog.Show();
            }
        }

        /// <summary>
        /// Clearing the field lets OriginSetupEditOffset create a new dialog next time.
        /// </summary>
        private void EditOffset_OnClosing(object sender, EventArgs e)
        {
            editOffsetDialog = null;
        }

        private bool MouseHitAuxiliary()
        {
            // The hit test uses the current mouse position converted to auxiliary client
            // coordinates, not the position of the event.
            var mousePtOnAux = auxiliary.PointToClient(MousePosition);
            var hitInfo = auxiliary.HitTest(mousePtOnAux.X, mousePtOnAux.Y);

            return hitInfo != null && (hitInfo.HitType == HitType.AxisY || hitInfo.HitType == HitType.PlotArea
                                       || hitInfo.HitType == HitType.Points || hitInfo.HitType == HitType.Legend);
        }

        /// <summary>
        /// On a Bounds layout of a control that is not being disposed, the auxiliary chart is made
        /// square by setting its height to its width and is resized at once. The clearance circle
        /// is then redrawn from the model when the stored width is not zero and a display exists.
        /// </summary>
        private void auxiliary_Layout(object sender, LayoutEventArgs e)
        {
            if (e.AffectedControl != null && e.AffectedProperty == "Bounds"
                && e.AffectedControl.Disposing == false)
            {
                //square layout area
                auxiliary.Height = auxiliary.Width;

                auxiliary.UpdateSizeNow();

                // A zero width means there is no circle, so nothing is drawn; this matches the
                // Hide state.
                if (Math.Abs(Settings.ClearanceCircleWidth) >= double.Epsilon && userDisplay != null)
                {
                    ((ShaftCenterlineDisplay) userDisplay).SetClearanceCircle(
                        Settings.ClearanceCircleWidth, Settings.ClearanceCircleHeight,
                        Settings.ClearanceCircleXPos, Settings.ClearanceCircleYPos);
                }
            }
        }

        protected override void UpdateSizeAuxilliary()
        {
            // Forces ChartFX to resize the auxiliary chart at once.
            auxiliary.UpdateSizeNow();
        }

        private void auxiliary_GetTip(object sender, GetTipEventArgs e)
        {
            e.Text = "";
        }

        private void auxiliary_MouseDown(object sender, HitTestEventArgs e)
        {
            setFocus();
        }

        private void auxiliary_MouseUp(object sender, HitTestEventArgs e)
        {
            // The context menu items are disabled by position: with one displayed measurement,
            // items 0 and 3 are disabled. Item 3 is also disabled when either zero-position value
            // is invalid or either cursor string equals the no-data text. Nothing in this method
            // enables them again.
            keepFocus();

            if (plotXplorerContextMenuStrip.Items.Count > 0)
            {
                if (Settings.DisplayedMeasurements.Count == 1)
                {
                    plotXplorerContextMenuStrip.Items[0].Enabled = false;
                    plotXplorerContextMenuStrip.Items[3].Enabled = false;
                }

                // Without a display both lookups give null, and only the single-measurement rule
                // above applies.
                SortedList sortList = userDisplay == null
                                          ? null : ((ShaftCenterlineDisplay) userDisplay).GetAuxiliaryCursorString(
                                              Settings.CursorXValue);
                List<MeasurementValue> values = userDisplay == null
                                                    ? null
                                                    : ((ShaftCenterlineDisplay) userDisplay).ZeroPositionVectorList;
                if (values != null && values.Count > 1)
                {
                    if (values[0].Invalid || values[1].Invalid)
                    {
                        plotXplorerContextMenuStrip.Items[3].Enabled = false;                        
                    }
                }

                if (sortList != null && sortList.Count > 1)
                {
                    if (((CursorString)sortList.GetByIndex(0)).text == TextRepository.Instance.GetText("Plot.NoData.Text") || 
                        ((CursorString)sortList.GetByIndex(1)).text == TextRepository.Instance.GetText("Plot.NoData.Text"))
                    {
                        plotXplorerContextMenuStrip.Items[3].Enabled = false;
                    }
                }
            }
        }

        private void auxillary_SizeChanged(object sender, System.EventArgs e)
        {
            
        }
    }
}
