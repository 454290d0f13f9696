/*
 * Shows spectrum data in an explorer plot. The first entry in plotArray is drawn on the main
 * chart, either as a single spectrum or, in waterfall and Campbell modes, as a spectrum history. A
 * small trend chart in the right panel plots a slice taken between the cut cursor's two positions.
 * Plot-model commands arrive in PlotModelChanged, which sets readout visibility and then calls
 * showData. showData rebuilds the display, removes every cursor, recreates them through
 * CursorFactory with their readouts and handlers, and enables toolbar commands for the current
 * plot mode. Cursor handlers write positions back into Settings, so the next rebuild restores
 * them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using NorsaVex.Compass;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.Plot.Axes;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using ChartFX.WinForms;
using ChartFX.WinForms.Adornments;
using log4net;
using NorsaVex.Compass.Plot.Common;
using NorsaVex.Compass.Plot.PlotCursor;
using Axis = ChartFX.WinForms.Axis;

namespace NorsaVex.Compass.Plot.Xplorer {
    using Axis = ChartFX.WinForms.Axis;

    public partial class SpectrumXplorer : PlotXplorer {

        // attributes
        protected SpectrumData specData;

        // controls
        private Splitter splitter6;
        /// <summary>
        /// Secondary chart for the cut-cursor slice; trendDriver draws into it and TrendLayout
        /// keeps its height tied to its width.
        /// </summary>
        private Chart trend;
        /// <summary>
        /// Cut-cursor readout; it is handed to the cursor factory, but showData always keeps it
        /// hidden.
        /// </summary>
        protected CursorReadOut cutReadout;
        /// <summary>
        /// Harmonic, sideband and delta-difference readouts; showData sets each one's visibility
        /// from the plot mode and the matching Settings flag.
        /// </summary>
        protected Cursor3TabReadout harmoReadout;
        protected Cursor3TabReadout sidebandReadout;
        protected Cursor3TabReadout deltadiffReadout;

        // drivers
        private ChartDriver trendDriver;
        /// <summary>
        /// Waterfall and Campbell drivers draw on the same main chart as ChartDriver; showData
        /// picks which one renders from the plot mode.
        /// </summary>
        private Waterfall waterDriver;
        private Campell campellDriver;

        // param3Dform
        private PlotProperty plotPropertyForm;

        // menu items
        private const string ZoomFactorMenuName = "zoomFactorMenu";
        /// <summary>
        /// Context-menu entries built in CreateXplorerContextMenuEntries;
        /// PlotXplorerContextMenuStrip_Opening toggles their availability on each opening.
        /// </summary>
        ToolStripMenuItemEx hzCpmMenuItemEx;
        ToolStripMenuItemEx qefHzMenuItemEx;
        ToolStripMenuItemEx campbellScalingMenuItemEx;
        /// <summary>
        /// Highest zoom exponent; entries are created for 0 through this value inclusive, so 5
        /// entries from 100% to 1600%.
        /// </summary>
        const int zoomLevels = 4;
        /// <summary>
        /// Zoom entries ordered by exponent; each entry's Tag holds its index, which Zoom and
        /// SetZoomMenuAvailability both read as the power of two.
        /// </summary>
        List<ToolStripMenuItemEx> zoomMenuItems = new List<ToolStripMenuItemEx>();

        /// <summary>
        /// Builds the explorer for a tree element; when the model has no shown measurement yet, the
        /// element becomes both the shown measurement (with alarm limits on) and the selector
        /// measurement.
        /// </summary>
        public SpectrumXplorer(PlotModel settings, ITreeElement element) {
            InitializeComponent();

            // Under the Visual Studio designer host, stops after creating controls, so no model,
            // drivers or data requests are set up at design time.
            if (Application.ExecutablePath.IndexOf("devenv.exe", StringComparison.OrdinalIgnoreCase) > -1) return;

            Settings = settings;

            if (Settings.ShowMeasurements.Length == 0) {
                var showMeasurement = new ShowMeasurement(element) { ShowAlarmLimits = true };
                Settings.AddShowMeasurement(showMeasurement);
                Settings.SelectorMeasurement = new SelectorMeasurement(element);
            }

            // Initialize must run after Settings is assigned, because every driver and request
            // object is built from it.
            Initialize();
        }

        /// <summary>
        /// Parameterless form starts from an empty PlotModel with no shown measurement; the first
        /// one comes later from a drop.
        /// </summary>
        public SpectrumXplorer() {
            InitializeComponent();

            if (Application.ExecutablePath.IndexOf("devenv.exe", StringComparison.OrdinalIgnoreCase) > -1) return;

            Settings = new PlotModel();
            Initialize();
        }

        /// <summary>
        /// The caption comes from the localized text repository rather than a fixed string.
        /// </summary>
        public override string PlotTitle {
            get { return TextRepository.Instance.GetText("Plot.SpectrumXplorer.Text"); }
        }

        /// <summary>
        /// Creates the helpers in dependency order: cursor manager and drivers on the charts, then
        /// data request, resource manager, spectrum data and toolbar, all sharing Settings and
        /// plotArray.
        /// </summary>
        private void Initialize() {
            
            this.cursorMaster = new PlotCursor.CursorManager(this.chart);
            // Only the main driver gets Init here; the trend driver is reached through AuxDriver.
            this.ChartDriver = new ChartDriver(this.chart, this.Settings);
            this.ChartDriver.Init();
            this.trendDriver = new ChartDriver(this.trend, this.Settings);
            // Waterfall and Campell wrap the main chart, not the trend chart, so 3D modes replace
            // the normal spectrum view in place.
            this.waterDriver = new Waterfall(this.chart, this.Settings);
            this.campellDriver = new Campell(this.chart, this.Settings);
            this.ChartDriver.AuxDriver = trendDriver;
            this.dataRequest = new PlotDataRequest(this.Settings, this.plotArray);
            this.ressourceManager = new XplorerRessourceManager(this.plotArray, this.dataRequest);
            this.selectorRequest = new SelectorDataRequest(this.Settings);
            this.specData = new SpectrumData(this.Settings, this.plotArray);
            this.plotToolBar = new PlotToolBar(this.Settings, this.chart);

            // Placeholder data spanning the selector's time range at the plot resolution, so code
            // that reads plotData has an object before real data arrives.
            this.plotData = new EmptyCollection(
                UnixTime.FromDateTime(this.Settings.SelectorStartTime),
                UnixTime.FromDateTime(this.Settings.SelectorEndTime),
                this.Settings.PlotResolution);

            // Shared base-class setup runs after the helpers above exist.
            this.initializeCommon();

            // Trend mouse and tip handlers only manage focus and suppress tooltips; the Layout
            // handler resizes the trend.
            this.trend.MouseDown += this.TrendMouseDown;
            this.trend.MouseUp += this.TrendMouseUp;
            this.trend.GetTip += TrendGetTip;
            this.trend.Layout += this.TrendLayout;

            this.displayedMeasurements.ListViewDisplayedMeasurements.Scrollable = false;

            this.rightPanel.DoubleClick += this.RightPanelDoubleClick;

            // Readout menus are rebuilt on each opening, so the entries always match the current
            // auto-adjust flags.
            harmoReadout.contextMenuStripReadOut.Opening += this.contextMenu_Harmo_Opening;
            sidebandReadout.contextMenuStripReadOut.Opening += this.contextMenu_Sideband_Opening;

            // Starts with no plots; the NEW_MEAS raised in OnLoad fills plotArray.
            this.plotArray.Clear();
            this.selectorPlot.SelectorDriver.Init();

            this.enableDisableModCommand = EnableDisbaleModCreator.CreateEnableDisableModCommand(this.Settings, EnableDisableMeasurementOnDemand);
        }

        /// <summary>
        /// Opens a property grid on the main chart, owned by the parent form, and switches the
        /// model into test mode.
        /// </summary>
        private void RightPanelDoubleClick(object sender, EventArgs e) {
            plotPropertyForm = new PlotProperty();
            plotPropertyForm.propertyGrid1.SelectedObject = this.chart;
            Settings.TestMode = true;
            plotPropertyForm.Closing += PlotPropertyClosed;
            plotPropertyForm.Owner = this.ParentForm;
            plotPropertyForm.Show();
        }
        /// <summary>
        /// Drops the form reference when it closes, so the next double-click creates a fresh one.
        /// </summary>
        private void PlotPropertyClosed(object sender, EventArgs e) {
            plotPropertyForm = null;
        }

        /// <summary>
        /// Raising NEW_MEAS once the control is loaded triggers the first data load through
        /// PlotModelChanged.
        /// </summary>
        protected override void OnLoad(EventArgs e) {
            base.OnLoad(e);

            Settings.raisePlotModelChanged(PlotModel.plotCommands.NEW_MEAS);
        }

        /// <summary>
        /// Base handling runs first; each case then adjusts state specific to this view. Most cases
        /// end in showData, which rebuilds every cursor.
        /// </summary>
        protected override void PlotModelChanged(PlotModel.plotCommands cmd) {
            base.PlotModelChanged(cmd);
            switch (cmd) {
                // Axis, unit, resolution and lin/log changes need only a full redraw.
                case PlotModel.plotCommands.NEW_SEL_MEAS:
                case PlotModel.plotCommands.X_AXIS_MANU:
                case PlotModel.plotCommands.X_AXIS_AUTO:
                case PlotModel.plotCommands.X_AXIS_MIN:
                case PlotModel.plotCommands.UNIT_CHANGED:
                case PlotModel.plotCommands.PLOT_RESOLUTION:
                case PlotModel.plotCommands.vsLin:
                case PlotModel.plotCommands.vsLog:
                    showData();
                    break;
                // Unit or 3D-axis changes clear waterfall cursor drawings first, because the old
                // positions no longer match the new axis.
                case PlotModel.plotCommands.WATUPDATEUNIT:
                case PlotModel.plotCommands.threeDVsTimeCommand:
                case PlotModel.plotCommands.threeDVsSpeedCommand:
                    waterDriver.CleanCursors();
                    showData();
                    break;
                // Switching into waterfall clears all waterfall drawings before the redraw.
                case PlotModel.plotCommands.PLOTMODEWATER:
                    waterDriver.CleanAll();
                    showData();
                    break;
                // The spectrum list is re-derived before redrawing, so the new compression mode
                // reaches the drawn data.
                case PlotModel.plotCommands.toggleCompressionDisplayModeCommand:
                    this.dataRequest.UpdateSpectrumFromList();
                    this.showData();
                    break;
                // Grid lines are toggled on the trend and, when the cut cursor is a UICutCursor,
                // on its drawing; the main chart is left to other handlers.
                case PlotModel.plotCommands.HIDE_GRID_LINES:
                    trendDriver.SetGrid(false);
                    if (cursorMaster.GetCursor(CursorNames.CutcursorName) is UICutCursor) {
                        ((UICutCursor)cursorMaster.GetCursor(CursorNames.CutcursorName)).ShowGridlines(false);
                    }
                    break;
                case PlotModel.plotCommands.SHOW_GRID_LINES:
                    trendDriver.SetGrid(true);
                    if (cursorMaster.GetCursor(CursorNames.CutcursorName) is UICutCursor) {
                        ((UICutCursor)cursorMaster.GetCursor(CursorNames.CutcursorName)).ShowGridlines(true);
                    }
                    break;
                // Loading a new measurement is done in NewMeas.
                case PlotModel.plotCommands.NEW_MEAS:
                    this.NewMeas();
                    break;

                // Only asks the data request to check for limits for the current plots; no redraw
                // here.
                case PlotModel.plotCommands.LOAD_LIMITS:
                    this.dataRequest.checkForLoadOfLimits(this.plotArray);
                    break;
                // Each SHOW case sets KeyCursor only after showData, because showData recreates
                // all cursors and the new cursor exists only then.
                case PlotModel.plotCommands.SHOW_LIMITS:
                    this.limitReadout.Visible = true;
                    this.showData();
                    this.cursorMaster.KeyCursor = this.cursorMaster.GetCursor(CursorNames.LimitcursorName);
                    break;
                // Each HIDE case removes the cursor before redrawing, so the rebuild does not
                // bring it back as the key cursor.
                case PlotModel.plotCommands.HIDE_LIMITS:
                    this.limitReadout.Visible = false;
                    this.cursorMaster.RemoveCursor(CursorNames.LimitcursorName);
                    this.showData();
                    break;
                // Turning on the cut cursor makes the trend chart visible so the slice has a place
                // to draw.
                case PlotModel.plotCommands.SHOW_CUT:
                    this.trend.Visible = true;
                    this.showData();
                    this.cursorMaster.KeyCursor = this.cursorMaster.GetCursor(CursorNames.CutcursorName);
                    break;
                // Hiding the cut cursor also re-highlights waterfall cursors and hides the trend.
                case PlotModel.plotCommands.HIDE_CUT:
                    waterDriver.HighlightCursors();
                    this.trend.Visible = false;
                    this.cursorMaster.RemoveCursor(CursorNames.CutcursorName);
                    this.showData();
                    break;
                case PlotModel.plotCommands.SHOW_HARMO:
                    this.harmoReadout.Visible = true;
                    this.showData();
                    this.cursorMaster.KeyCursor = this.cursorMaster.GetCursor(CursorNames.HarmocursorName);
                    break;
                case PlotModel.plotCommands.HIDE_HARMO:
                    this.harmoReadout.Visible = false;
                    this.cursorMaster.RemoveCursor(CursorNames.HarmocursorName);
                    this.showData();
                    break;
                // Shows the sideband readout before the rebuild.
                case PlotModel.plotCommands.SHOW_SIDEBAND:
                    this.sidebandReadout.Visible = true;
                    if (Settings.XAxisManualScaling) {
                        //needs to be updated because the sideband cursor does not move with the zoom
                        Settings.SidebandCursorXCentral = -1;
                    }
                    this.showData();
                    this.cursorMaster.KeyCursor = this.cursorMaster.GetCursor(CursorNames.SidebandcursorName);
                    break;
                case PlotModel.plotCommands.HIDE_SIDEBAND:
                    this.sidebandReadout.Visible = false;
                    this.cursorMaster.RemoveCursor(CursorNames.SidebandcursorName);
                    this.showData();
                    break;
                // Same pattern as the sideband case, resetting both delta-difference cursor
                // positions under manual scaling.
                case PlotModel.plotCommands.SHOW_DELTADIFF:
                    this.deltadiffReadout.Visible = true;
                    if (Settings.XAxisManualScaling) {
                        //needs to be updated because the deltadiff cursor does not move with the zoom
                        Settings.DeltaDiffXCursor1 = Settings.DeltaDiffXCursor2 = -1;
                    }
                    this.showData();
                    this.cursorMaster.KeyCursor = this.cursorMaster.GetCursor(CursorNames.DeltadiffcursorName);
                    break;
                case PlotModel.plotCommands.HIDE_DELTADIFF:
                    this.deltadiffReadout.Visible = false;
                    this.cursorMaster.RemoveCursor(CursorNames.DeltadiffcursorName);
                    this.showData();
                    break;
            }
            // Readouts are docked to the top of the right panel, so a layout pass is needed to
            // restack them after their visibility changes.
            rightPanel.PerformLayout();
        }

        /// <summary>
        /// Rebuilds the whole display from the first plot in plotArray. Returns early when the
        /// resource manager blocks updates or no plot exists. Any exception is logged as a warning,
        /// and the remaining steps are skipped.
        /// </summary>
        protected override void showData() {
            var activateSpeedUpdate = false;

            if (!this.ressourceManager.UpdateAllowed) {
                return;
            }

            try {
                log.Debug("Updating Plot Display");

                // The current key cursor is saved so it can be found again by name after all
                // cursors are recreated.
                var compareCursor = this.cursorMaster.KeyCursor;

                if (this.userDisplay != null) {
                    this.userDisplay.RemoveAllCursors();
                }

                
                // Only the first plot is drawn; its history data feeds the 3D modes and is also
                // passed to the plain spectrum view.
                var enumerator = this.plotArray.GetEnumerator();
                if (enumerator.MoveNext()) {
                    var dataCollection = dataRequest.GetSpectrumHistoryData(((ScalarPlot)enumerator.Value).Data);
                    // Waterfall and Campbell both render history; activateSpeedUpdate later
                    // enables the 3D-vs-speed command only if some sample has a nonzero rpm.
                    if (Settings.PlotMode == PlotModel.PlotModes.WATERFALL || 
                        Settings.PlotMode == PlotModel.PlotModes.CAMPELL) {
                        if (dataCollection != null) {
                            activateSpeedUpdate = CheckForValidSpeedData(dataCollection);
                        }

                        //ShowAsHistory even in waterfall and campell Spectrum mode
                        userDisplay = this.Settings.ShowMeasurements[0].Measurement.Id.Measurement.Type.IsRuAsCdAsSpectrum || this.Settings.ThreeDVsMode == PlotModel.ThreeDVsModes.Speed 
                            ? this.specData.ShowSpectrumHistorySpeed(this.waterDriver, campellDriver, ((ScalarPlot)enumerator.Value).Data, dataCollection) 
                            : this.specData.ShowSpectrumHistory(this.waterDriver, campellDriver,  ((ScalarPlot)enumerator.Value).Data, dataCollection);
                    }
                    else {
                        // All other modes draw a single spectrum on the main driver; the returned
                        // display becomes userDisplay for the cursors.
                        userDisplay = this.specData.Show(this.ChartDriver, ((ScalarPlot)enumerator.Value).Data, dataCollection);
                    }

                    ShowRpmValueInSelector();
                    
                }
                else {
                    // With no plot there is nothing to display, so cursors and toolbar states are
                    // left as they are.
                    return;
                }

                //It is enough that one measurement is subscribed, use this for zoom thumb indicator
                XAxisData xAxisData = new XAxisData(this.Settings.XAxisManualScaling,
                    this.Settings.XAxisZoomFactor, 0, 0, 0, 0);
                foreach (ScalarPlot plot in plotArray.Values) {
                    if (plot.Displayable) {
                        // Uses the first displayable plot only. The reduction is 1 under 400
                        // points, otherwise Count / (400 × zoom): 3200 points at zoom 2 gives 4.
                        // With no displayable plot, the zero-filled default above is kept.
                        xAxisData = new XAxisData(this.Settings.XAxisManualScaling,
                            this.Settings.XAxisZoomFactor,
                            plot.Data.Count < 400 ? 1 : plot.Data.Count / (400 * this.Settings.XAxisZoomFactor),
                            plot.Data.MinX, plot.Data.MaxX, plot.Data.XResolution);
                        break;
                    }
                }

                // Every cursor is dropped and recreated against the new userDisplay, each with its
                // readout and change handler.
                this.cursorMaster.RemoveAllCursors();
                var factory = new CursorFactory(this.cursorMaster, this.Settings);
                factory.CreateSidebandCursorIfActive(this.userDisplay, this.sidebandReadout,
                    sidebandcursor_changed, xAxisData);
                factory.CreateHarmonicCursorIfActive(this.userDisplay, this.harmoReadout, harmocursor_changed, xAxisData);
                factory.CreateCutCursorIfActive(this.userDisplay, this.cutReadout, CutCursorDeltaChanged, xAxisData);
                factory.Create3DWaterfallCursor(this.userDisplay, this.readOut, cursor3DWater_changed);
                factory.CreateSingleCursorIfActive(this.userDisplay, this.readOut, ICursor_CursorChanged);
                factory.CreateDeltaDiffCursor(this.userDisplay, this.deltadiffReadout, IDeltaDiffCursor_CursorChanged);
                factory.CreateLimitCursor(this.userDisplay, this.limitReadout, limitcursor_changed);

                // Restores the key cursor by the saved name among the recreated cursors.
                if (compareCursor != null) {
                    this.cursorMaster.KeyCursor = this.cursorMaster.GetCursor(compareCursor.Name);
                }
                
                // Readout visibility follows the mode: the main readout is hidden only in
                // Campbell, the trend needs the cut flag outside Campbell, and the cut readout is
                // always hidden.
                this.readOut.Visible =
                    !(this.Settings.PlotMode == PlotModel.PlotModes.CAMPELL
                      );

                this.trend.Visible = this.Settings.ShowCutCursor &&
                                     !(this.Settings.PlotMode == PlotModel.PlotModes.CAMPELL);
                this.cutReadout.Visible = false;
                this.limitReadout.Visible =
                    this.Settings.PlotMode != PlotModel.PlotModes.WATERFALL
                    && this.Settings.PlotMode != PlotModel.PlotModes.CAMPELL
                    && this.Settings.LimitCursor;
                // Harmonic and sideband readouts are also excluded in order-domain mode, and
                // sideband in both cepstrum modes as well.
                this.harmoReadout.Visible =
                    this.Settings.PlotMode != PlotModel.PlotModes.WATERFALL
                    && this.Settings.PlotMode != PlotModel.PlotModes.CAMPELL
                    && this.Settings.PlotMode != PlotModel.PlotModes.ORDER_DOMAIN
                    && this.Settings.ShowHarmoCursor;
                this.sidebandReadout.Visible =
                    this.Settings.PlotMode != PlotModel.PlotModes.WATERFALL
                    && this.Settings.PlotMode != PlotModel.PlotModes.CAMPELL
                    && this.Settings.PlotMode != PlotModel.PlotModes.ORDER_DOMAIN
                    && this.Settings.PlotMode != PlotModel.PlotModes.CEPSTRUM_RPM
                    && this.Settings.PlotMode != PlotModel.PlotModes.CEPSTRUM_TIME
                    && this.Settings.ShowSidebandCursor;
                this.deltadiffReadout.Visible = this.Settings.PlotMode != PlotModel.PlotModes.WATERFALL
                                                && this.Settings.PlotMode != PlotModel.PlotModes.CAMPELL
                                                && this.Settings.ShowDeltadiffCursor;

                // Toolbar commands are enabled under the same mode exclusions as their readouts,
                // so a cursor cannot be switched on where it would not show.
                this.plotToolBar.EnableZoomCommand(
                    !(this.Settings.PlotMode == PlotModel.PlotModes.WATERFALL));
                this.plotToolBar.EnableLimitCursorCommand(
                    this.Settings.PlotMode != PlotModel.PlotModes.WATERFALL
                    && this.Settings.PlotMode != PlotModel.PlotModes.CAMPELL);
                this.plotToolBar.EnableCutCursorCommand(
                    !(this.Settings.PlotMode == PlotModel.PlotModes.CAMPELL));
                this.plotToolBar.EnableLogCommand(
                    !(this.Settings.ShowMeasurements[0].Measurement.Id.Measurement.Type.IsCepstrum));
                this.plotToolBar.EnableHarmoCursorCommand(
                    this.Settings.PlotMode != PlotModel.PlotModes.WATERFALL
                    && this.Settings.PlotMode != PlotModel.PlotModes.CAMPELL
                    && !(this.Settings.PlotMode == PlotModel.PlotModes.ORDER_DOMAIN));
                this.plotToolBar.EnableSidebandCursorCommand(
                    this.Settings.PlotMode != PlotModel.PlotModes.WATERFALL
                    && this.Settings.PlotMode != PlotModel.PlotModes.CAMPELL
                    && this.Settings.PlotMode != PlotModel.PlotModes.ORDER_DOMAIN
                    && this.Settings.PlotMode != PlotModel.PlotModes.CEPSTRUM_RPM
                    && !(this.Settings.PlotMode == PlotModel.PlotModes.CEPSTRUM_TIME));
                this.plotToolBar.EnableDeltadiffCursorCommand(
                    this.Settings.PlotMode != PlotModel.PlotModes.WATERFALL
                    && !(this.Settings.PlotMode == PlotModel.PlotModes.CAMPELL));

                // 3D-vs-speed needs waterfall mode, a measurement type that is not
                // IsRuAsCdAsSpectrum, and at least one nonzero rpm in the history.
                this.plotToolBar.EnableThreeDVsSpeedCommand(
                    this.Settings.PlotMode == PlotModel.PlotModes.WATERFALL
                    && !this.Settings.ShowMeasurements[0].Measurement.Id.Measurement.Type.IsRuAsCdAsSpectrum
                    && activateSpeedUpdate);
                this.plotToolBar.EnableThreeDVsTimeCommand(
                    this.Settings.PlotMode == PlotModel.PlotModes.WATERFALL
                    && !this.Settings.ShowMeasurements[0].Measurement.Id.Measurement.Type.IsRuAsCdAsSpectrum);
                this.plotToolBar.UpdateToolBarForMeasurement(Settings.ShowMeasurements[0].Measurement);

                //for the case that spectrum toolbar command were called from xplorer workaround because of assert problem
                if (this.selectorPlot.TimeSpan.Focused) {
                    this.chart.Focus();
                }

                // Forces the trend to take its size now and raises a Bounds layout, which runs
                // TrendLayout to fix its aspect ratio.
                this.trend.UpdateSizeNow();
                this.trend.PerformLayout(this.trend, "Bounds");

                // Clears LastValidData in the model after each completed rebuild.
                this.Settings.LastValidData = false;
            }
            catch (Exception ex) {
                log.Warn("Caught this while updating display: " + ex);
            }
        }

        /// <summary>
        /// True as soon as any sample has a nonzero rpm; null or empty lists, or all-zero rpm, give
        /// false.
        /// </summary>
        private bool CheckForValidSpeedData(IScalarDataList scalarDataList) {
            if (scalarDataList == null) {
                return false;
            }
            foreach (IScalarData scalarData in scalarDataList) {
                if (scalarData.Rpm != 0.0) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// After base handling, refreshes the speed/time readout from the first IScalarPlot;
        /// placeholder EmptyCollection data shows DateTime.MinValue instead of its timestamp.
        /// </summary>
        protected override void DoICursor_CursorChanged(object sender, CursorEventArgs e) {
            base.DoICursor_CursorChanged(sender, e);
            
            // attention: shadowed code
            if (this.plotArray.Count > 0) {
                var firstPlot = this.plotArray.Values.OfType<IScalarPlot>().First();
                DateTime timeStamp = firstPlot.Data.TimeStamp;
                timeStamp = firstPlot.Data is EmptyCollection ? DateTime.MinValue : timeStamp;
                this.readOut.SetSpeedAndTime(firstPlot.Data.Rpm, firstPlot.Data.MaxRpm, timeStamp, firstPlot.Data.LastTimeStamp);
            }
        }

        /// <summary>
        /// Builds readout lines for the two delta-difference pins. Each pin gives a header, then
        /// either one invalid-value line when its position is out of range or one line per overlay
        /// value at that x in the overlay's colour.
        /// </summary>
        protected override List<CursorLine> GetDeltaDiffPinsReadouts(DeltaDiffEventArgs e) {
            List<CursorLine> readoutLines = new List<CursorLine>();
            for (var i = 0; i < 2; i++) {
                double xpos;
                string pos, title, num, unit;

                this.CreateDeltaDiffSubstrings(e, i, out xpos, out pos, out title, out num, out unit);

                var line = String.Format("{0} {1}:\t\t {2} {3}\t ", title, num, pos, unit);
                readoutLines.Add(new CursorLine(Color.White, line));

                // Out of range is detected by comparing with the localized out-of-range text that
                // CreateDeltaDiffSubstrings places in pos.
                if (pos == TextRepository.Instance.GetText("Plot.OutOfRange.Text")) {
                    readoutLines.Add(new CursorLine(Color.White, String.Format("\t{0}", TextRepository.Instance.GetText("Plot.InvalidValue.Text"))));
                }
                else {
                    var sortedList = userDisplay.GetOverlayValues(xpos); //initialized using CursorString of the Plot colour

                    for (var j = 0; j < sortedList.Count; j++) {
                        readoutLines.Add(new CursorLine(((CursorString)sortedList.GetByIndex(j)).col,
                            String.Format("\t{0}", ((CursorString)sortedList.GetByIndex(j)).text)));
                    }
                }
            }

            return readoutLines;
        }


        protected virtual void cursor3DWater_changed(object sender, Cursor3DWaterEventArgs e) {
            if (this.plotArray.Count > 0) {
                string xValue = "Unknown";
                
                // Out-of-range positions keep the localized text, prefixed by a space.
                if (e.PositionValue == TextRepository.Instance.GetText("Plot.OutOfRange.Text")) {
                    xValue = " " + e.PositionValue;
                }
                else if (userDisplay.XAxis.Id == Xtype.ORDER) {
                    //display Hz
                    var hz = Settings.HzRatherThanCpm ? new EngineeringUnit(e.Position) : new EngineeringUnit(1 / e.Position);
                    xValue = userDisplay.XAxis.PhysicalParameter + ": " + e.PositionValue.ToString() +
                             " " + hz.Prefix + userDisplay.XAxis.UnitText;
                }
                else {
                    xValue = userDisplay.XAxis.PhysicalParameter + ": " + e.PositionValue + " " + userDisplay.XAxis.UnitText; 
                }

                var overlay = this.userDisplay.GetOverLayFromDisplayIndex(e.Serie);

                // The z readout defaults to no-data and is replaced only when the selected series
                // has a real value.
                var yValue = TextRepository.Instance.GetText("Plot.NoData.Text");

                var sortedList = userDisplay.GetOverlayValues(e.Position);

                var param = (overlay == null ? null : overlay.Value) as IScalarPlot;
                // The series index must fall inside the overlay list and its text must not be
                // no-data; the z value is then rpm or formatted time, chosen by the z-axis type.
                if (param != null && e.Serie >= 0 && e.Serie < sortedList.Count &&
                    (((CursorString)sortedList.GetByIndex(e.Serie)).text !=
                     TextRepository.Instance.GetText("Plot.NoData.Text"))) {
                    if (userDisplay.ZAxis.GetType() == typeof(ZaxisRPM)) {
                        yValue = ((int)param.Data.Rpm).ToString()
                                 + " " + TextRepository.Instance.GetText("PhysUnit.UNIT_RPM.Text");
                    }
                    else if (userDisplay.ZAxis.GetType() == typeof(ZaxisTime)) { // => is Time
                        yValue = UnixTime.Format2String(param.Data.TimeStamp);
                    }

                    // attention: shadowed code
                    DateTime timeStamp = param.Data.TimeStamp;
                    timeStamp = param.Data is EmptyCollection ? DateTime.MinValue : timeStamp;
                    this.readOut.SetSpeedAndTime(param.Data.Rpm, param.Data.MaxRpm, timeStamp, param.Data.LastTimeStamp);

                }
                else if (e.Serie >= 0 && e.Serie < sortedList.Count) {
                    if (((CursorString)sortedList.GetByIndex(e.Serie)).text ==
                        TextRepository.Instance.GetText("Plot.NoData.Text")) {
                        if (param != null) {
                            this.readOut.SetSpeedAndTime(0.0F, 0.0F, DateTime.MinValue, param.Data.LastTimeStamp);
                        }
                    }
                }

                ((ICursor3DWater)sender).WriteLine(Color.White, 0, xValue);

                // Waterfall cursor drawings are updated only for a valid series index, using the
                // focus or out-of-focus colour of the 3D cursor.
                if (e.Serie >= 0 && e.Serie < sortedList.Count) {
                    var c3D = this.cursorMaster.GetCursor(CursorNames.Cursor3DWaterName) as UI3DWaterfallCursor;
                    ((ICursor3DWater)sender).WriteLine(((CursorString)sortedList.GetByIndex(0)).col, 1,
                        ((CursorString)sortedList.GetByIndex(e.Serie)).text);

                    this.waterDriver.UpdateCursors(e.Serie, e.Select[1], yValue,
                        e.OnFocus ? c3D.ColorOnFocus : c3D.ColorOutFocus);
                }

                // Only positive values are stored, so position 0 or series 0 leaves the previous
                // setting for the next rebuild.
                if (e.Position > 0) {
                    Settings.CursorXValue = e.Position;
                }

                if (e.Serie > 0) {
                    Settings.Cursor3DWaterSerie = e.Serie;
                }
            }
        }
      

        /// <summary>
        /// Handles a change of the cut cursor span: stores the span, redraws the history slice on
        /// the trend chart, and sets the trend's bottom title to the cut value.
        /// </summary>
        private void CutCursorDeltaChanged(object sender, DeltaEventArgs e) {
            if (this.plotArray.Count > 0) {
                // The span is saved only when both ends are positive.
                if (e.FromValue > 0 && e.ToValue > 0) {
                    Settings.CutCursorXFrom = e.FromValue;
                    Settings.CutCursorXTo = e.ToValue;
                }

                var enumerator = this.plotArray.GetEnumerator();
                if (enumerator.MoveNext()) {
                    // The slice is taken from the first plot's history between the two x values
                    // and drawn against the display's z axis.
                    specData.ShowSliceAsTrend(this.trendDriver, e.FromValue, e.ToValue,
                        dataRequest.GetSpectrumHistoryData(((ScalarPlot)enumerator.Value).Data), userDisplay.ZAxis);

                    var statString = TextRepository.Instance.GetText("Plot.OutOfRange.Text");

                    var yAxis = userDisplay.GetYAxis(Settings.ShowMeasurements[0].Measurement);

                    // The value is computed only when a y axis exists, neither label is out of
                    // range, and units are loaded; otherwise the title shows the out-of-range
                    // text.
                    if ((yAxis != null) && (e.FromLabel != statString) && (e.ToLabel != statString) && ((ScalarPlot)enumerator.Value).Axis.Units.IsLoaded) {
                        double result = specData.GetCutValue(e.FromValue, e.ToValue, ((ScalarPlot)enumerator.Value).Data, ((ScalarPlot)enumerator.Value).Axis.Units.IsHanning);

                        // Order axes add the engineering prefix to both ends, taken from the value
                        // or its reciprocal depending on HzRatherThanCpm.
                        if (userDisplay.XAxis.Id == Xtype.ORDER) {
                            var fromHz = Settings.HzRatherThanCpm ? new EngineeringUnit(e.FromValue) : new EngineeringUnit(1 / e.FromValue);
                            var toHz = Settings.HzRatherThanCpm ? new EngineeringUnit(e.ToValue) : new EngineeringUnit(1 / e.ToValue);

                            statString = e.FromLabel + " " + fromHz.Prefix + userDisplay.XAxis.UnitText + " - " + e.ToLabel + " " + toHz.Prefix + userDisplay.XAxis.UnitText 
                                + ":  ";
                            statString = statString
                                + MeasValueFormatter.Format(Settings.ShowMeasurements[0].Measurement.Id.Measurement.Type,
                               result, yAxis.UnitText);
                        }
                        else {
                            statString = e.FromLabel + userDisplay.XAxis.UnitText + " - " + e.ToLabel + userDisplay.XAxis.UnitText
                                + ":  ";
                            statString = statString
                                + MeasValueFormatter.Format(
                                    Settings.ShowMeasurements[0].Measurement.Id.Measurement.Type,
                                    result, yAxis.UnitText);
                        }
                    }

                    // Title slot 1 is docked at the bottom in 8 pt Tahoma.
                    this.trendDriver.SetTitleSettings(1, new TitleSettings(new Font("Tahoma", 8f), Color.FromKnownColor(KnownColor.Black), DockArea.Bottom, StringAlignment.Near, StringAlignment.Near));
                    this.trendDriver.SetPlotTitle(1, statString);
                }

                // In waterfall mode the waterfall cursors are re-highlighted after each cut move.
                if (Settings.PlotMode == PlotModel.PlotModes.WATERFALL) {
                    waterDriver.HighlightCursors();
                }
            }
        }
        /// <summary>
        /// Rebuilds the harmonic readout menu on each opening with a clipboard entry and an
        /// auto-adjust toggle. When the harmonic cursor is off, nothing is changed and opening is
        /// not cancelled.
        /// </summary>
        protected void contextMenu_Harmo_Opening(object sender, CancelEventArgs e) {
            if (Settings.ShowHarmoCursor) {
                harmoReadout.contextMenuStripReadOut.Items.Clear();

                var item = new ToolStripMenuItemEx(TextRepository.Instance.GetText("Plot.ClipBoardCopyHarmo.Text"), context_HarmoClipboardCopyTxt);

                harmoReadout.contextMenuStripReadOut.Items.Add(item);

                item = new ToolStripMenuItemEx(TextRepository.Instance.GetText("Plot.AutoAdjustHarmo.Text"), context_HarmoAutoAdjust) {
                                   Checked = Settings.HarmoCursorAutoAdjust
                               };

                harmoReadout.contextMenuStripReadOut.Items.Add(item);

                e.Cancel = harmoReadout.contextMenuStripReadOut.Items.Count < 1;
            }
        }

        /// <summary>
        /// Same as the harmonic menu, for the sideband readout and its auto-adjust flag.
        /// </summary>
        protected void contextMenu_Sideband_Opening(object sender, CancelEventArgs e) {
            if (Settings.ShowSidebandCursor) {
                sidebandReadout.contextMenuStripReadOut.Items.Clear();

                var item = new ToolStripMenuItemEx(TextRepository.Instance.GetText("Plot.ClipBoardCopySideBand.Text"), context_SidebandClipboardCopyTxt);

                sidebandReadout.contextMenuStripReadOut.Items.Add(item);

                item = new ToolStripMenuItemEx(TextRepository.Instance.GetText("Plot.AutoAdjustSideband.Text"), context_SidebandAutoAdjust) {
                                   Checked = Settings.SidebandCursorAutoAdjust
                               };

                sidebandReadout.contextMenuStripReadOut.Items.Add(item);

                e.Cancel = sidebandReadout.contextMenuStripReadOut.Items.Count < 1;
            }
        }

        /// <summary>
        /// Copies the sideband cursor's data with the displayed measurement name; nothing happens
        /// if that cursor is missing or of another type.
        /// </summary>
        private void context_SidebandClipboardCopyTxt(object obj, EventArgs e) {
            var cursor = this.cursorMaster.GetCursor(CursorNames.SidebandcursorName) as UISidebandCursor;
            if (cursor != null) {
                Clipboard.SetText(cursor.GetDataForClipboardTxt(this.displayedMeasurements.GetDisplayName()));
            }
        }

        /// <summary>
        /// Flips auto-adjust and redraws, so the recreated cursor picks up the new flag.
        /// </summary>
        private void context_SidebandAutoAdjust(object obj, EventArgs e) {
            Settings.SidebandCursorAutoAdjust = Settings.SidebandCursorAutoAdjust ? false : true;
            showData();
        }

        /// <summary>
        /// The harmonic export also receives the shown measurements.
        /// </summary>
        private void context_HarmoClipboardCopyTxt(object obj, EventArgs e) {
            var cursor = this.cursorMaster.GetCursor(CursorNames.HarmocursorName) as UIHarmonicCursor;
            if (cursor != null) {
                Clipboard.SetText(cursor.GetDataForClipboardTxt(this.displayedMeasurements.GetDisplayName(), Settings.ShowMeasurements));
            }
        }

        /// <summary>
        /// Flips harmonic auto-adjust and redraws, so the recreated cursor picks up the new flag.
        /// </summary>
        private void context_HarmoAutoAdjust(object obj, EventArgs e) {
            Settings.HarmoCursorAutoAdjust = Settings.HarmoCursorAutoAdjust ? false : true;
            showData();
        }


        /// <summary>
        /// Rebuilds the measurement-list menu: with a selection it holds the alarm-limit entry, a
        /// separator and the go-to entry; without one it is emptied, and an empty menu cancels
        /// opening.
        /// </summary>
        protected override void ContextMenuStripOpening(object sender, CancelEventArgs e) {
            if (displayedMeasurements.SelectedMeasurement != null) {
                displayedMeasurements.contextMenuStrip.Items.Clear();

                displayedMeasurements.contextMenuStrip.Items.AddRange(new ToolStripItem[]{
                      displayedMeasurements.AlarmLimitMenu, new ToolStripSeparator(), displayedMeasurements.GoToMenu});

                // When opened from setup, the profile-limit entry is hidden and the show-limit
                // entry is relabelled and checked from the selection.
                if (this.Settings.OpenedFromSetup){
                    displayedMeasurements.ShowProfileLimitMenu.Visible = false;
                    displayedMeasurements.ShowLimitMenu.Text = TextRepository.Instance.GetText("ArrayLimits.Show.Text"); 
                    displayedMeasurements.ShowLimitMenu.Checked = displayedMeasurements.SelectedMeasurement.ShowAlarmLimits;
                } else {
                    // The handler is detached before it is attached, so repeated openings keep a
                    // single Click handler.
                    displayedMeasurements.AlarmLimitMenu.Click -= this.menuItemAlarmLimit_Click;
                    displayedMeasurements.AlarmLimitMenu.Click += this.menuItemAlarmLimit_Click;

                    // Sub-items are cleared, so the alarm-limit entry acts as a plain toggle whose
                    // check state mirrors the selection.
                    displayedMeasurements.AlarmLimitMenu.DropDownItems.Clear();

                    displayedMeasurements.AlarmLimitMenu.Checked = displayedMeasurements.SelectedMeasurement.ShowAlarmLimits;
                }
            }
            else {
                displayedMeasurements.contextMenuStrip.Items.Clear();
            }

            e.Cancel = displayedMeasurements.contextMenuStrip.Items.Count < 1;
        }

        /// <summary>
        /// Returns false for every element, so no element passes this check; a drop is handled in
        /// treeElementDropped instead.
        /// </summary>
        protected override bool isSupportedMeasurement(ITreeElement element) {
            return false;
        }

        /// <summary>
        /// Selector measurements must have a valid id and be a spectrum, scalar, machine-state,
        /// digital or logic type.
        /// </summary>
        protected override bool isSupportedSelectorMeasurement(ITreeElement element) {
            if (!element.IdValid) return false;

            return element.Id.Measurement.Type.IsValidSpectrum ||
                element.Id.Measurement.Type.IsValidScalar ||
                element.Id.Measurement.Type.IsMachineState ||
                element.Id.Measurement.Type.IsDigital ||
                element.Id.Measurement.Type.IsLogic;
        }

        /// <summary>
        /// A drop replaces, not adds to, the shown measurement: all current ones are removed, chart
        /// zoom is turned off, the element is added with alarm limits, and NEW_MEAS reloads.
        /// </summary>
        protected override void treeElementDropped(object sender, DragEventArgs e) {
            var element = extractMeasurementFromDrop(e);
            if (element == null) return;

            foreach (var show in Settings.ShowMeasurements) {
                Settings.RemoveShowMeasurement(show);
            }

            chart.Zoom = false;

            var showMeasurement = new ShowMeasurement(element) { ShowAlarmLimits = true };

            Settings.AddShowMeasurement(showMeasurement);

            Settings.raisePlotModelChanged(PlotModel.plotCommands.NEW_MEAS);
        }

        /// <summary>
        /// Sets per-opening availability of this view's entries from the vs-mode, plot mode and
        /// where the mouse hit; whether opening proceeds is left to
        /// CancelXplorerContextMenuOpening.
        /// </summary>
        protected override void PlotXplorerContextMenuStrip_Opening(object sender, CancelEventArgs e) {
            base.PlotXplorerContextMenuStrip_Opening(sender, e);

            var element = Settings.ShowMeasurements[0].Measurement;

            if (null == element) return;

            var mouseHitInPlotArea = this.mouseHitPlotArea;
            var mouseHitInHorizontalAxis = this.mouseHitAxis != null && this.mouseHitAxis.Horizontal;

            // The Hz/CPM entry is offered only in order mode and the QEF/Hz entry only in Q mode,
            // both only when the click hit a horizontal axis.
            hzCpmMenuItemEx.Available = Settings.VsMode == PlotModel.VsModes.Order && mouseHitInHorizontalAxis;
            qefHzMenuItemEx.Available = Settings.VsMode == PlotModel.VsModes.Q && mouseHitInHorizontalAxis;

            switch (Settings.PlotMode) {
                case PlotModel.PlotModes.WATERFALL:
                    // In waterfall, zoom is offered only on the x-axis background of an Is6000Node
                    // measurement, in the unrotated view, within 60 px of the chart bottom.
                    this.SetZoomMenuAvailability(this.MouseHitWaterfallXaxisBackground && element.Id.Is6000Node
                        && !Settings.RotatedView && chart.Height - ContextMousePoint.Y < 60);
                    break;
                case PlotModel.PlotModes.CAMPELL:
                    // Campbell offers axis scaling only from clicks in the plot area.
                    campbellScalingMenuItemEx.Available = mouseHitInPlotArea;
                    break;
                default:
                    this.SetZoomMenuAvailability(mouseHitInPlotArea && element.Id.Is6000Node);
                    break;
            }
            e.Cancel = CancelXplorerContextMenuOpening();
        }

        /// <summary>
        /// Appends the items made in CreateXplorerContextMenuEntries after the base items: zoom
        /// entries first, then Campbell scaling, Hz/CPM and QEF/Hz.
        /// </summary>
        protected override void AddItemsPlotXplorerContextMenu() {
            base.AddItemsPlotXplorerContextMenu();

            var menuItems = new List<ToolStripMenuItemEx>(zoomMenuItems);
            menuItems.Add(campbellScalingMenuItemEx);
            menuItems.Add(hzCpmMenuItemEx);
            menuItems.Add(qefHzMenuItemEx);
            plotXplorerContextMenuStrip.Items.AddRange(menuItems.ToArray());
        }

        protected override void CreateXplorerContextMenuEntries() {
            base.CreateXplorerContextMenuEntries();

            // Entry i zooms by 2^i, so labels are 100, 200, 400, 800 and 1600 percent, with i
            // stored in Tag.
            for (int i = 0; i <= zoomLevels; i++) {
                var zoomMenu = new ToolStripMenuItemEx(
                    string.Format(TextRepository.Instance.GetText("Plot.Zoom.Text"), (int)Math.Pow(2, i) * 100),
                    Zoom);
                zoomMenu.Tag = i;
                zoomMenuItems.Add(zoomMenu);
            }

            campbellScalingMenuItemEx = new ToolStripMenuItemEx(TextRepository.Instance.GetText("Plot.AxisScaling.Text"),
                CampbellScaling, SpectrumXplorer.AxisScalingMenuName);

            // Both unit entries share HandleHzCpm, which flips the same setting.
            hzCpmMenuItemEx = new ToolStripMenuItemEx(TextRepository.Instance.GetText("Plot.HzCpm.Text"), HandleHzCpm);
            qefHzMenuItemEx = new ToolStripMenuItemEx(TextRepository.Instance.GetText("Plot.QefHz.Text"), HandleHzCpm);
        }

        /// <summary>
        /// Shows each zoom entry only if its factor fits the data and the caller allows it, and
        /// checks the entry matching the current zoom. Without a current spectrum or display,
        /// entries are left unchanged.
        /// </summary>
        protected void SetZoomMenuAvailability(bool available) {
            ScalarPlot currentSpectrum;
            if (TryGetCurrentSpectrum(out currentSpectrum) && userDisplay != null) {
                // Current zoom is the full data span divided by the shown span, rounded: full
                // 0–1000 with 250–500 shown gives 4, checking the 400% entry.
                var avgSize = Convert.ToInt32((currentSpectrum.Data.MaxX - currentSpectrum.Data.MinX) /
                                     (userDisplay.XTo - userDisplay.XFrom));
                // One zoom step per 400 points: 3200 points allow factors 1, 2, 4 and 8, but not
                // 16.
                var maxZoomMenu = currentSpectrum.Data.Count / 400;
                for (int i = 0; i < zoomMenuItems.Count; i++) {
                    int zoomFactor = (int)Math.Pow(2, i);
                    zoomMenuItems[i].Available = (zoomFactor <= maxZoomMenu && available);
                    zoomMenuItems[i].Checked = (avgSize == zoomFactor);
                }
            }
        }

        /// <summary>
        /// The x-axis tip is the first measurement's rpm with no decimals and the rpm unit, or
        /// empty when not loaded or rpm equals the invalid marker.
        /// </summary>
        protected override string getXAxisTip(Axis chartAxis) {
            var machine = "";
            if (Settings.ShowMeasurements.Length != 0 && Settings.ShowMeasurements[0].Measurement.IsLoaded) {
                var element = Settings.ShowMeasurements[0].Measurement;
                if (((IScalarPlot)plotArray[element]).Data.Rpm != (float)MeasurementValue.InvalidValue) {
                    machine = ((IScalarPlot)plotArray[element]).Data.Rpm.ToString("######") + "  " +
                              TextRepository.Instance.GetText("PhysUnit.UNIT_RPM.Text");
                }
            }
            return machine;
        }


        /// <summary>
        /// True only when the mouse lies inside the chart's client bounds and the last mouse event
        /// hit an axis, its border, a label or a label background.
        /// </summary>
        private bool MouseHitWaterfallXaxisBackground {
            get {
                var pt = chart.PointToClient(MousePosition);

                if (pt.X < 0 || pt.Y < 0 || pt.X > chart.Width || pt.Y > chart.Height) return false;

                if (MouseEvent == null) return false;

                return MouseEvent.HitType == HitType.Axis ||
                        MouseEvent.HitType == HitType.AxisBorder ||
                        MouseEvent.HitType == HitType.AxisLabel ||
                        MouseEvent.HitType == HitType.AxisLabelBackground;
            }
        }

        /// <summary>
        /// Toggles between Hz and CPM (or QEF and Hz) and redraws.
        /// </summary>
        protected void HandleHzCpm(object obj, EventArgs e) {
            this.Settings.HzRatherThanCpm = !this.Settings.HzRatherThanCpm;
            this.showData();
        }

        /// <summary>
        /// Edits Campbell y-axis scaling. The axis comes from the last loaded shown measurement,
        /// because the loop keeps overwriting yAxis. On OK, min, max and manual flag go into the
        /// log or linear fields depending on that axis, for every loaded measurement.
        /// </summary>
        private void CampbellScaling(object sender, EventArgs e) {
            IYaxis yAxis = null;
            foreach (var showMeasurement in this.Settings.ShowMeasurements) {
                if (showMeasurement.Measurement.IsLoaded) {
                    yAxis = this.userDisplay.GetYAxis(showMeasurement.Measurement);
                }
            }

            if (null != yAxis) {
                var cd = new AxisScale(yAxis);

                if (DialogResult.OK == cd.ShowDialog(this)) {
                    foreach (var showMeasurement in this.Settings.ShowMeasurements) {
                        // spectrum
                        if (showMeasurement.Measurement.IsLoaded) {
                            if (yAxis.Log) {
                                showMeasurement.ManualOverrideLog = cd.ManualScaling;
                                showMeasurement.ScaleMaxLog = cd.YMax;
                                showMeasurement.ScaleMinLog = cd.YMin;
                            } else {
                                showMeasurement.ManualOverrideLin = cd.ManualScaling;
                                showMeasurement.ScaleMaxLin = cd.YMax;
                                showMeasurement.ScaleMinLin = cd.YMin;
                            }
                        }
                    }

                    this.showData();
                }

                // The dialog is disposed whether or not OK was chosen.
                cd.Dispose();
            }
        }

        #region MouseCode for Cut Cursor

        /// <summary>
        /// Clicks on the trend move focus to this plot and keep it after release.
        /// </summary>
        private void TrendMouseDown(object sender, HitTestEventArgs e) {
            this.setFocus();
        }

        private void TrendMouseUp(object sender, HitTestEventArgs e) {
            this.keepFocus();
        }

        /// <summary>
        /// An empty tip text suppresses trend tooltips.
        /// </summary>
        private static void TrendGetTip(object sender, GetTipEventArgs e) {
            e.Text = "";
        }

        #endregion

        /// <summary>
        /// On Bounds layout, sets the trend height so its inner plot area is 0.357 of its width.
        /// Example: inside 180×80 gives a target of 64, so height shrinks by 16.
        /// </summary>
        private void TrendLayout(object sender, LayoutEventArgs e) {
            if (e.AffectedControl != null && e.AffectedProperty == "Bounds" && !e.AffectedControl.Disposing) {

                trend.UpdateSizeNow();

                Size s = trendDriver.GetInsideSize();
                this.trend.Height += Convert.ToInt32(s.Width * 0.357) - s.Height;
            }
        }

        /// <summary>
        /// Lets the shared size update also refresh the trend chart.
        /// </summary>
        protected override void UpdateSizeAuxilliary() {
            this.trend.UpdateSizeNow();
        }

        /// <summary>
        /// Retrieves the first valid spectrum from the first existent plot.
        /// </summary>
        /// <param name="spectrum">the only interesting plot, the first valid plot</param>
        /// <returns></returns>
        private bool TryGetCurrentSpectrum(out ScalarPlot spectrum) {
            spectrum = null;
            foreach (ScalarPlot plot in this.plotArray.Values) {
                // Only the first plot is checked; if it is not displayable, the result is false
                // even when later plots are.
                if (!plot.Displayable) break;
                spectrum = plot; //valid
                break; //only want to have the first plot
            }

            return spectrum != null;
        }

        /// <summary>
        /// Zooms the x axis by 2^Tag around the right-clicked position and snaps the new maximum to
        /// a tenth of the new width. Example: span 0–999, resolution 1, factor 4 gives width 250
        /// and step 25; a click at 600 gives max 725 and min 475; a click at 950 gives 1075,
        /// clamped to 999.
        /// </summary>
        private void Zoom(object sender, EventArgs e) {
            ScalarPlot currentSpectrum;
            if (TryGetCurrentSpectrum(out currentSpectrum)) {
                var zoomFactor = (int)Math.Pow(2, (int)((ToolStripMenuItem)sender).Tag);
                var currentXposition = userDisplay.GetXvalue(this.chart.AxisX.PixelToValue(this.ContextMousePoint.X) * userDisplay.XAxis.ReductionFactor);
                var newSpectrumWidth = (currentSpectrum.Data.MaxX - currentSpectrum.Data.MinX + currentSpectrum.Data.XResolution)/zoomFactor;

                //try to make a multiple of 10 of this number
                var tmp = (newSpectrumWidth)/10; 

                //position of the middle of new spectrum width, multiple of 10 closest to it
                var newMax = Convert.ToInt32((currentXposition + (newSpectrumWidth) / 2) / tmp) * tmp;

                if (newMax > currentSpectrum.Data.MaxX)
                    newMax = currentSpectrum.Data.MaxX;
                // Keeping max at least the width stops the minimum from going below zero.
                if ((newMax) < newSpectrumWidth)
                    newMax = newSpectrumWidth; //just correct

                this.Settings.XAxisMax = newMax;

                this.Settings.XAxisMin = newMax - newSpectrumWidth;

                //ManualScaling is false at zoomFactor == 1
                this.Settings.XAxisManualScaling = (zoomFactor > 1);
                // Factor 1 turns manual scaling off, restoring the full range; showData then
                // redraws with the new zoom in the cursor axis data.
                this.Settings.XAxisZoomFactor = zoomFactor;

                this.showData();
            }
        }
    }
}
