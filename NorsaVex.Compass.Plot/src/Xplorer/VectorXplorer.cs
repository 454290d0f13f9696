/*
 * Shows vector measurements (magnitude and phase) on the main chart, with a square auxiliary chart
 * in the right panel that mirrors the cursors as crosshairs. The constructors fill in Settings and
 * call initialize(), which builds the drivers, data requests and toolbar around the shared
 * plotArray and Settings. Model commands arrive through PlotModelChanged, and most of them end in
 * showData. showData rebuilds userDisplay from plotArray in time or profile mode, then re-creates
 * the single, limit and delta-diff cursors, carrying their positions over from the previous pass.
 * The slow-roll compensation dialog is created on demand and held in slowRollDialog until it
 * closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ChartFX.WinForms;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.Plot.Displays;
using NorsaVex.Compass.Plot.Dialogs;
using NorsaVex.Compass.Plot.PlotCursor;
using NorsaVex.Compass.Plot.Xplorer;
using NorsaVex.Compass.WebServiceDef.LogViewService;
using log4net;
using MachineState = NorsaVex.Compass.WebServiceDef.LogViewService.MachineState;

namespace NorsaVex.Compass.Plot.Xplorer
{
    public class VectorXplorer : PlotXplorer
    {
        #region Constructors

        /// <summary>
        /// When the model has no shown measurements yet, seeds it from the element as both the
        /// shown and the selector measurement, and switches to HistoryMinMaxCursor for profile
        /// types. ChartDriver.AuxDriver is assigned only inside initialize(), so
        /// SetDataLabelsOrganizer must come after that call.
        /// </summary>
        public VectorXplorer(PlotModel settings, ITreeElement element)
        {
            InitializeComponent();
            Settings = settings;

            if (Settings.ShowMeasurements.Length == 0)
            {
                var meas = new ShowMeasurement(element)
                           {
                               ShowAlarmLimits = true
                           };
                Settings.AddShowMeasurement(meas);
                Settings.SelectorMeasurement = new SelectorMeasurement(element);

                if (element.Id.Measurement.Type.IsProfile)
                    Settings.VsMode = PlotModel.VsModes.HistoryMinMaxCursor;
            }

            initialize();

            ChartDriver.AuxDriver.SetDataLabelsOrganizer();
            vecCalc = new SlowRollCompensation(plotArray, Settings);
        }

        /// <summary>
        /// Starts from an empty PlotModel with no measurements, so the slow-roll toolbar command
        /// begins disabled.
        /// </summary>
        public VectorXplorer()
        {
            InitializeComponent();
            Settings = new PlotModel();

            initialize();

            ChartDriver.AuxDriver.SetDataLabelsOrganizer();
            vecCalc = new SlowRollCompensation(plotArray, Settings);

            plotToolBar.EnableSlowRollCommand(false);
        }

        #endregion

        public override string PlotTitle
        {
            // The title is a localized text looked up by key, not a fixed string.
            get { return TextRepository.Instance.GetText("Plot.VectorXplorer.Text"); }
        }

        #region customCharts Initialization

        /// <summary>
        /// Builds the collaborators in dependency order: ChartDriver before its AuxDriver is set,
        /// snapshothandler before the PlotDataRequest that takes it, and dataRequest before the
        /// resource manager. plotData starts as an empty collection spanning the selector start and
        /// end time at the plot resolution. initializeCommon runs only after these fields exist.
        /// The drivers are initialized after plotArray is cleared, and the enable/disable command
        /// is built last from the finished Settings.
        /// </summary>
        private void initialize()
        {
            cursorMaster = new CursorManager(chart);
            ChartDriver = new ChartDriver(chart, Settings);
            vectorDriver = new Vector(auxiliary, Settings);
            ChartDriver.AuxDriver = vectorDriver;
            snapshothandler = new SnapshotHandler(plotArray, Settings);
            dataRequest = new PlotDataRequest(Settings, plotArray, snapshothandler);
            ressourceManager = new NorsaVex.Compass.Plot.Common.XplorerRessourceManager(plotArray, dataRequest);
            selectorRequest = new SelectorDataRequest(Settings);

            timedata = new TimeData(plotArray, Settings);
            profiledata = new ProfileData(plotArray, Settings);
            plotToolBar = new PlotToolBar(Settings, chart);
            plotData = new NorsaVex.Compass.DataModel.EmptyCollection(NorsaVex.CompassCore.DataCollectorFacade.DataModel.UnixTime.FromDateTime(Settings.SelectorStartTime),
                                                                NorsaVex.CompassCore.DataCollectorFacade.DataModel.UnixTime.FromDateTime(Settings.SelectorEndTime),
                                                                Settings.PlotResolution);
            initializeCommon();

            auxiliary.MouseDown += auxiliary_MouseDown;
            auxiliary.MouseUp += auxiliary_MouseUp;
            auxiliary.DragEnter += treeElementDragEnter;
            auxiliary.DragDrop += treeElementDropped;
            auxiliary.Layout += auxiliary_Layout;
            // The measurement list is not scrollable, so it shows only as many rows as its height
            // allows.
            displayedMeasurements.ListViewDisplayedMeasurements.Scrollable = false;

            auxiliary.GetTip += auxiliary_GetTip;
            deltadiffReadout.On_CheckClick += new CursorDiffCheckboxReadout.CheckClickEvent(deltadiffReadout_On_CheckClick);

            plotArray.Clear();
            ChartDriver.Init();
            vectorDriver.Init();
            selectorPlot.SelectorDriver.Init();

            enableDisableModCommand = EnableDisbaleModCreator.CreateEnableDisableModCommand(Settings, EnableDisableMeasurementOnDemand);
        }

        /// <summary>
        /// Makes the first-cursor and second-cursor checkbox columns behave like radio buttons
        /// across rows. When a checkbox is checked, the same column is cleared in every other row
        /// and the other column is left alone. Example: rows {0:(T,F), 1:(T,T)} after checking the
        /// first box on row 0 become {0:(T,F), 1:(F,T)}. Unchecking leaves the dictionary as it
        /// came. The lookup tables are then rebuilt, and the label and checkboxes are pushed back
        /// to the readout.
        /// </summary>
        void deltadiffReadout_On_CheckClick(object obj, CursorDiffCheckboxReadout.CheckClickArg e)
        {
            var dicTemp = new System.Collections.Generic.Dictionary<Int32, CursorDiffCheckboxReadout.ItemCheckBoxes>();
            // The branches below build a new dictionary rather than editing the one carried by the
            // event.
            dicTemp = e.DicCheckBoxes;

            if (e._chkNum == PlotXplorer.cursNum.first && dicTemp[e._indexNum].C1)
            {
                var dicTemp2 = new System.Collections.Generic.Dictionary<Int32, CursorDiffCheckboxReadout.ItemCheckBoxes>();

                foreach (var item in dicTemp)
                {
                    if (item.Key == e._indexNum)
                        dicTemp2.Add(item.Key, new CursorDiffCheckboxReadout.ItemCheckBoxes(true, item.Value.C2));
                    else
                        dicTemp2.Add(item.Key, new CursorDiffCheckboxReadout.ItemCheckBoxes(false, item.Value.C2));
                }
                dicTemp = dicTemp2;
            }
            else if (e._chkNum == PlotXplorer.cursNum.second && dicTemp[e._indexNum].C2)
            {
                var dicTemp2 = new System.Collections.Generic.Dictionary<Int32, CursorDiffCheckboxReadout.ItemCheckBoxes>();

                foreach (var item in dicTemp)
                {
                    if (item.Key == e._indexNum)
                        dicTemp2.Add(item.Key, new CursorDiffCheckboxReadout.ItemCheckBoxes(item.Value.C1, true));
                    else
                        dicTemp2.Add(item.Key, new CursorDiffCheckboxReadout.ItemCheckBoxes(item.Value.C1, false));
                }
                dicTemp = dicTemp2;
            }

            // Both tables are rebuilt from scratch on each click, keyed by each measurement's
            // PlotKey.
            _cursorDiffCheckBoxes.Clear();
            _measTable.Clear();

            foreach (var item in dicTemp)
            {
                // The readout has a fixed number of rows, so keys past the displayed measurement
                // count are skipped.
                if (item.Key < Settings.DisplayedMeasurements.Count)
                {
                    _cursorDiffCheckBoxes.Add(Settings.DisplayedMeasurements[item.Key].Measurement.PlotKey, item.Value);
                    _measTable.Add(Settings.DisplayedMeasurements[item.Key].Measurement.PlotKey, item.Key);
                }
            }

            // The label is computed only after the tables are rebuilt, because it reads them.
            string text = ComputeValDiffLabel();

            deltadiffReadout.setItemText(text, 0);

            deltadiffReadout.setCheckBoxes(dicTemp);
        }

        /// <summary>
        /// After the base load, raises the command that PlotModelChanged routes to
        /// RefreshSlowRollCompensation, then updates the selector.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            Settings.raisePlotModelChanged(PlotModel.plotCommands.refreshPlotAfterCylindeNr);
            OnSelectorUpdate();
        }

    #region Windows Form Designer generated code

        /// <summary>
        /// Adds the auxiliary chart, a hidden disabled splitter and a five-row delta-diff readout
        /// to the right panel, all docked to the top. The SetChildIndex calls each move a control
        /// to index 0, so the last one moved ends up first in z-order. The deltadiffReadout
        /// properties are set after ResumeLayout and start hidden until the delta-diff cursor is
        /// shown.
        /// </summary>
        private void InitializeComponent()
        {
            this.auxiliary = new ChartFX.WinForms.Chart();
            this.splitter5 = new System.Windows.Forms.Splitter();
            this.deltadiffReadout = new CursorDiffCheckboxReadout(5);
            this.Panel2.SuspendLayout();
            this.panel1.SuspendLayout();
            this.rightPanel.SuspendLayout();
            this.SuspendLayout();

            //Panel2
            this.Panel2.Name = "Panel2";

            //chart
            this.chart.Name = "chart";
            this.chart.Data.Series = 2;
            this.chart.Data.Points = 5;

            //readOut
            this.readOut.BackColor = System.Drawing.SystemColors.Control;
            this.readOut.DockPadding.Bottom = 5;
            this.readOut.DockPadding.Left = 5;
            this.readOut.DockPadding.Right = 5;
            this.readOut.DockPadding.Top = 5;
            this.readOut.Location = new System.Drawing.Point(0, 275);
            this.readOut.Name = "readOut";
            this.readOut.Size = new System.Drawing.Size(200, 58);

            //limitReadout
            this.limitReadout.DockPadding.Bottom = 5;
            this.limitReadout.DockPadding.Left = 5;
            this.limitReadout.DockPadding.Right = 5;
            this.limitReadout.DockPadding.Top = 5;
            this.limitReadout.Location = new System.Drawing.Point(0, 336);
            this.limitReadout.Name = "limitReadout";
            this.limitReadout.Size = new System.Drawing.Size(200, 110);

            //panel1
            this.panel1.Name = "panel1";

            //rightPanel
            this.rightPanel.Controls.Add(this.deltadiffReadout);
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
            this.rightPanel.Controls.SetChildIndex(this.deltadiffReadout, 0);

            //splitter1
            this.splitter1.Name = "splitter1";

            //displayedMeasurements
            this.displayedMeasurements.DockPadding.Bottom = 5;
            this.displayedMeasurements.DockPadding.Left = 5;
            this.displayedMeasurements.DockPadding.Right = 5;
            this.displayedMeasurements.DockPadding.Top = 5;
            this.displayedMeasurements.Name = "displayedMeasurements";
            this.displayedMeasurements.Size = new System.Drawing.Size(200, 64);

            //selectorPlot
            this.selectorPlot .Name = "selectorPlot";

            //splitter2
            this.splitter2 .Name = "splitter2";

            //splitter3
            this.splitter3 .Location = new System.Drawing.Point(0, 64);
            this.splitter3 .Name = "splitter3";

            //splitter4
            this.splitter4 .Location = new System.Drawing.Point(0, 272);
            this.splitter4 .Name = "splitter4";

            //auxiliary
            this.auxiliary.AllowDrop = true;
            this.auxiliary.AxesStyle = ChartFX.WinForms.AxesStyle.None;
            this.auxiliary.AxisX.Visible = false;
            this.auxiliary.AxisY.Visible = false;
            this.auxiliary.BackColor = System.Drawing.SystemColors.Control;
            this.auxiliary.Border.Color = System.Drawing.Color.WhiteSmoke;
            this.solidBackground1.AssemblyName = "ChartFX.WinForms.Adornments";

            this.auxiliary.Background = this.solidBackground1;
            this.auxiliary.Border = new ChartFX.WinForms.Adornments.SimpleBorder(ChartFX.WinForms.Adornments.SimpleBorderType.Etched, Color.FromArgb(109, 125, 138));
            this.auxiliary.PlotAreaMargin.Bottom = 5;
            this.auxiliary.ContextMenus = false;
            this.auxiliary.Dock = System.Windows.Forms.DockStyle.Top;
            this.auxiliary.PlotAreaColor = System.Drawing.Color.Black;
            this.auxiliary.PlotAreaMargin.Left = 5;
            this.auxiliary.Location = new System.Drawing.Point(0, 67);
            this.auxiliary.Name = "auxiliary";
            this.auxiliary.PlotAreaMargin.Right = 15;
            this.auxiliary.Size = new System.Drawing.Size(200, 205);
            this.auxiliary.TabIndex = 14;
            this.auxiliary.PlotAreaMargin.Top = 5;

            //splitter5
            this.splitter5.Dock = System.Windows.Forms.DockStyle.Top;
            this.splitter5.Enabled = false;
            this.splitter5.Location = new System.Drawing.Point(0, 333);
            this.splitter5.Name = "splitter5";
            this.splitter5.Size = new System.Drawing.Size(200, 3);
            this.splitter5.TabIndex = 19;
            this.splitter5.TabStop = false;
            this.splitter5.Visible = false;

            //VectorXplorer
            this.Name = "VectorXplorer";
            this.Panel2.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.rightPanel.ResumeLayout(false);
            this.ResumeLayout(false);


            //deltadiffReadout
            this.deltadiffReadout.Dock = System.Windows.Forms.DockStyle.Top;
            this.deltadiffReadout.ListboxVisible = true;
            this.deltadiffReadout.Visible = false;
            this.deltadiffReadout.Location = new System.Drawing.Point(3, 441);
            this.deltadiffReadout.Name = "deltadiffReadout";
            this.deltadiffReadout.Padding = new System.Windows.Forms.Padding(5);
            this.deltadiffReadout.Size = new System.Drawing.Size(200, 200);
            this.deltadiffReadout.TabIndex = 20;
        }

        #endregion

        #endregion

        #region EventHandling

        /// <summary>
        /// The base handler runs first, then each vector-specific command is handled. The panel
        /// layout is redone at the end in every case so that readout visibility changes take
        /// effect.
        /// </summary>
        protected override void PlotModelChanged(PlotModel.plotCommands cmd)
        {
            base.PlotModelChanged(cmd);
            switch (cmd)
            {
                case PlotModel.plotCommands.toggleDataMode:
                case PlotModel.plotCommands.vsTime:
                case PlotModel.plotCommands.vsScalar:
                case PlotModel.plotCommands.selectionupdated:
                case PlotModel.plotCommands.dataexport:
                case PlotModel.plotCommands.dataexportscalar:
                    showData();
                    break;
                case PlotModel.plotCommands.selectorMeasurementAdded:
                    OnSelectorUpdate();
                    break;
                case PlotModel.plotCommands.ShowMeasurementAdded:
                    // Deleted measurements are cleaned out of the request before new data is
                    // requested for the current set.
                    dataRequest.FindAndCleanupDeletedMeasurement();
                    RequestDataFromModel();
                    limitReadout.Visible = Settings.LimitCursor;
                    RefreshSlowRollCompensation();
                    showDataWaiting();
                    break;
                case PlotModel.plotCommands.requestdataplotmode:
                    dataRequest.checkForLoadOfLimits(plotArray);
                    break;
                case PlotModel.plotCommands.limitcursorshow:
                    // The limit cursor is not offered in History mode, so the command is ignored
                    // there.
                    if (Settings.PlotMode != PlotModel.PlotModes.History)
                    {
                        dataRequest.checkForLoadOfLimits(plotArray);
                        limitReadout.Visible = true;
                        showData();
                        // showData creates the limit cursor, so it can become the key cursor only
                        // afterwards.
                        cursorMaster.KeyCursor = cursorMaster.GetCursor(CursorNames.LimitcursorName);
                    }
                    break;
                case PlotModel.plotCommands.limitcursorhide:
                    limitReadout.Visible = false;
                    cursorMaster.RemoveCursor(CursorNames.LimitcursorName);
                    limCursor = null;

                    showData();
                    break;
                case PlotModel.plotCommands.deltadiffcursorshow:
                    deltadiffReadout.Visible = true;
                    // A value of -1.0 for both positions tells showData to place the delta-diff
                    // cursors at 10% and 30% of the x range.
                    Settings.DeltaDiffXCursor1 = -1.0;
                    Settings.DeltaDiffXCursor2 = -1.0;

                    showData();
                    cursorMaster.KeyCursor = cursorMaster.GetCursor(CursorNames.DeltadiffcursorName);
                    break;
                case PlotModel.plotCommands.deltadiffcursorhide:
                    deltadiffReadout.Visible = false;
                    cursorMaster.RemoveCursor(CursorNames.DeltadiffcursorName);
                    deltadiffUICursor = null;
                    showData();
                    break;
                case PlotModel.plotCommands.HistoryLenth:
                case PlotModel.plotCommands.dateimebeginendloaded:
                    // A new history length or time range invalidates the old delta-diff positions,
                    // so they are reset to the -1.0 marker.
                    Settings.DeltaDiffXCursor1 = -1.0;
                    Settings.DeltaDiffXCursor2 = -1.0;
                    showData();
                    break;
                case PlotModel.plotCommands.refreshPlotAfterCylindeNr:
                    RefreshSlowRollCompensation();
                    break;
                case PlotModel.plotCommands.slowRollOnCommand:
                case PlotModel.plotCommands.slowRollOffCommand:
                case PlotModel.plotCommands.changesSlowRollCompensation:
                case PlotModel.plotCommands.changesShowMeasurement:
                    // Limits are adjusted to the slow-roll state before the dialog and the plot
                    // are refreshed.
                    EnableDisableShowLimit();
                    UpdateSlowRollDialog();
                    showData();
                    break;

            }
            rightPanel.PerformLayout();
        }

        #endregion

        #region Public Methods

        #endregion

        #region Non-Public methods

        ///<copydocfrom cref="PlotXplorer.showData"/>
        protected override void showData()
        {
            // When the resource manager blocks updates, nothing is redrawn and all cursors stay as
            // they are.
            if (!ressourceManager.UpdateAllowed)
                return;
            // Any exception during the rebuild is logged as a warning and not rethrown, so a
            // failed refresh leaves the previous display partly updated.
            try
            {
                EnableDisableSlowRollButton();
                EnableDisableVsTimeCommand();
                // The key cursor is remembered here and restored by name once the cursors have
                // been re-created.
                var selectedCursor = cursorMaster.KeyCursor;
                if (userDisplay != null)
                {
                    // Cursors are detached from the old display before it is replaced.
                    userDisplay.CursorRemove(CursorNames.SingleCursorName);
                    userDisplay.CursorRemove(CursorNames.DeltadiffcursorName);
                }
                // Slow-roll compensation is applied to the data before the display is built from
                // it.
                vecCalc.AdjustDataAccordingToSlowRollSettings();
                // With no data in plotArray, returns before any cursor work and keeps the previous
                // userDisplay.
                if (plotArray.GetEnumerator().MoveNext())
                    if (Settings.VsMode == PlotModel.VsModes.Time)
                        userDisplay = timedata.Show(ChartDriver, plotData, dataRequest.TimeOfLastRequest);
                    else
                        userDisplay = profiledata.Show(ChartDriver, selectorPlot.GetSelection());
                else
                    return;
                double cursorPosition = 0;
                double limitPosition = 0;
                double diffPosition1 = 0;
                double diffPosition2 = 0;

                // The check below stays true only while no valid displayed measurement has the
                // same MonExt as this template, which is MonExt.Unknown.
                var isOnlyDesigned = new MeasurementType(MachineState.XPSTOPPED, MeasName.Amplitude, MonExt.Unknown, true, NodeLine.Unknown);
                bool isOnlyDesignedInMeasToShow = true;
                foreach (var measToShow in Settings.DisplayedMeasurements)
                {
                    if (measToShow.Measurement.IdValid)
                        isOnlyDesignedInMeasToShow = isOnlyDesignedInMeasToShow && measToShow.Measurement.Id.Measurement.Type.MonExt != isOnlyDesigned.MonExt;
                }

                // A cursor from the previous pass gives its pin index and is removed. Without one,
                // the index is derived from the x value saved in Settings.
                if (uicursor != null)
                {
                    cursorMaster.RemoveCursor(CursorNames.SingleCursorName);
                    cursorPosition = uicursor.Pin.Value;
                }
                else
                {
                    cursorPosition = userDisplay.GetXIndexFromValue(Settings.CursorXValue);
                }
                if (limCursor != null)
                {
                    cursorMaster.RemoveCursor(CursorNames.LimitcursorName);
                    limitPosition = limCursor.Pin.Value;
                }
                else
                {
                    limitPosition = userDisplay.GetXIndexFromValue(Settings.LimitXValue);
                }

                // Handled the same way as the single cursor, but with two positions for the two
                // delta-diff cursors.
                if (deltadiffUICursor != null)
                {
                    cursorMaster.RemoveCursor(CursorNames.DeltadiffcursorName);
                    diffPosition1 = deltadiffUICursor.First;
                    diffPosition2 = deltadiffUICursor.Second;
                }
                else
                {
                    diffPosition1 = userDisplay.GetXIndexFromValue(Settings.DeltaDiffXCursor1);
                    diffPosition2 = userDisplay.GetXIndexFromValue(Settings.DeltaDiffXCursor2);
                }
                // The new cursor is bound to the freshly built display's x axis and plot points.
                uicursor = new UISingleCursor(chart, readOut, userDisplay.XAxis, userDisplay.XAxis.PlotPoints);
                cursorMaster.AddCursor(CursorNames.SingleCursorName, uicursor);
                // During live update the cursor keeps the point index it had on the previous
                // display. Otherwise it is placed from Settings.CursorXValue on the new axis.
                double curPos = Settings.LiveUpdateActive ? cursorPosition : userDisplay.GetXIndexFromValue(Settings.CursorXValue);
                ICursor cursor = new SingleCursor(uicursor, curPos);
                userDisplay.CursorAdd(CursorNames.SingleCursorName, cursor, ICursor_CursorChanged);

                cursor.Refresh(curPos, true);

                // The limit cursor needs the setting on, a mode other than History, and at least
                // one displayed measurement.
                var showLimit = Settings.LimitCursor && Settings.PlotMode != PlotModel.PlotModes.History && Settings.DisplayedMeasurements.Count > 0;
                if (showLimit)
                {
                    limCursor = new UISingleCursor(chart, limitReadout, userDisplay.XAxis, userDisplay.XAxis.PlotPoints);
                    cursorMaster.AddCursor(CursorNames.LimitcursorName, limCursor);
                    var limPos = Settings.LiveUpdateActive ? limitPosition : userDisplay.GetXIndexFromValue(Settings.LimitXValue);
                    ICursor cursorLimit = new SingleCursor(limCursor, limPos);
                    userDisplay.CursorAdd(CursorNames.LimitcursorName, cursorLimit, limitcursor_changed);
                    cursorLimit.Refresh(limPos, true);
                }

                if (Settings.ShowDeltadiffCursor && Settings.PlotMode != PlotModel.PlotModes.History && Settings.DisplayedMeasurements.Count > 0)
                {
                    // The unit and measurement tables are refilled on each pass, so they match the
                    // current measurement list.
                    _dicUnits = FillUnitDic(Settings.DisplayedMeasurements.ToArray());
                    _measTable = FillMeasTable(Settings.DisplayedMeasurements.ToArray());
                    // Example: with XFrom 0 and XTo 100, the two cursors start at 10 and 30.
                    if (Settings.DeltaDiffXCursor1 == -1.0 && Settings.DeltaDiffXCursor2 == -1.0)
                    {
                        Settings.DeltaDiffXCursor1 = userDisplay.XFrom + (userDisplay.XTo - userDisplay.XFrom) / 10.0;
                        Settings.DeltaDiffXCursor2 = userDisplay.XFrom + 3.0 * (userDisplay.XTo - userDisplay.XFrom) / 10.0;
                    }
                    deltadiffUICursor = new UIDeltaDiffCursor(chart, deltadiffReadout, userDisplay);
                    cursorMaster.AddCursor(CursorNames.DeltadiffcursorName, deltadiffUICursor);
                    var deltadiffpos1 = Settings.LiveUpdateActive ? diffPosition1 : userDisplay.GetXIndexFromValue(Settings.DeltaDiffXCursor1);
                    var deltadiffpos2 = Settings.LiveUpdateActive ? diffPosition2 : userDisplay.GetXIndexFromValue(Settings.DeltaDiffXCursor2);
                    IDeltaDiffCursor cursorDeltadiff = new DeltaDiffCursor(deltadiffUICursor, deltadiffpos1);
                    userDisplay.CursorAdd(CursorNames.DeltadiffcursorName, cursorDeltadiff, deltadiffcheckboxcursor_changed);
                    cursorDeltadiff.Refresh(deltadiffpos1, deltadiffpos2, Settings.DeltaDiffSelected, true);
                }
                else
                {
                    // When the delta-diff cursor is not shown, its two crosshairs are removed from
                    // the auxiliary chart.
                    vectorDriver.RemoveCrosshairCursor(KeyFirstDiffCurs);
                    vectorDriver.RemoveCrosshairCursor(KeySecondDiffCurs);
                }

                // The previous key cursor is looked up again by name, because the cursor object
                // was replaced above.
                if (selectedCursor != null) cursorMaster.KeyCursor = cursorMaster.GetCursor(selectedCursor.Name);
                // If the selector's time span box has focus, focus is moved to the chart.
                if (selectorPlot.TimeSpan.Focused)
                    chart.Focus();

                // The limit cursor command is also disabled while slow-roll compensation is on,
                // matching EnableDisableShowLimit.
                plotToolBar.EnableLimitCursorCommand(Settings.PlotMode != PlotModel.PlotModes.History && Settings.DisplayedMeasurements.Count > 0 && !Settings.SlowRollVectorCompensation);
                plotToolBar.EnableDeltadiffCursorCommand(Settings.PlotMode != PlotModel.PlotModes.History && Settings.DisplayedMeasurements.Count > 0);
                deltadiffReadout.Visible = Settings.ShowDeltadiffCursor && Settings.PlotMode != PlotModel.PlotModes.History && Settings.DisplayedMeasurements.Count > 0;

                selectorPlot.ShowSelectRange();

                // A Bounds layout triggers auxiliary_Layout, which squares the auxiliary chart for
                // the new data.
                auxiliary.PerformLayout(auxiliary, "Bounds");
                SetLabels();
                Settings.LastValidData = false;


            }
            catch (Exception e)
            {
                log.Warn("Caught this while updating display: " + e);
            }
        }

        /// <summary>
        /// Mirrors the main cursor as an unlabeled crosshair on the vector chart, at the index for
        /// the saved cursor x value.
        /// </summary>
        protected override void DoICursor_CursorChanged(object sender, CursorEventArgs e)
        {
            base.DoICursor_CursorChanged(sender, e);
            vectorDriver.SetCrosshairMultiCursor(userDisplay.GetXIndexFromValue(Settings.CursorXValue),
                                                       KeyCurs,
                                                       CompassColor.SlateBlue,
                                                       "")
                                                       ;
        }

        /// <summary>
        /// A delta-diff crosshair is drawn only when its readout value is not the localized
        /// out-of-range text. The check compares display strings.
        /// </summary>
        protected override void deltadiffcheckboxcursor_changed(object sender, DeltaDiffEventArgs e)
        {
            base.deltadiffcheckboxcursor_changed(sender, e);
            if (e.Position1Value != TextRepository.Instance.GetText("Plot.OutOfRange.Text"))
            {
                vectorDriver.SetCrosshairMultiCursor(userDisplay.GetXIndexFromValue(Settings.DeltaDiffXCursor1),
                                                     KeyFirstDiffCurs,
                                                     CompassColor.Green,
                                                     TextRepository.Instance.GetText("Plot.FirstDeltaDiff.Text"))
                                                     ;
            }
            if (e.Position2Value != TextRepository.Instance.GetText("Plot.OutOfRange.Text"))
            {
                vectorDriver.SetCrosshairMultiCursor(userDisplay.GetXIndexFromValue(Settings.DeltaDiffXCursor2),
                                                     KeySecondDiffCurs,
                                                                 CompassColor.Green,
                                                                 TextRepository.Instance.GetText("Plot.SecondDeltaDiff.Text"));
            }
        }

        /// <copydoc cref="PlotXplorer.isSupportedMeasurement"/>
        protected override bool isSupportedMeasurement(ITreeElement element)
        {
            // Only vector magnitude and vector phase measurements are accepted, and only after the
            // base check passes.
            if (!base.isSupportedMeasurement(element))
                return false;
            return element.IdValid && (element.Id.Measurement.Type.IsVectorMagnitude || element.Id.Measurement.Type.IsVectorPhase);
        }

        /// <copydoc cref="PlotXplorer.isSupportedSelectorMeasurement"/>
        protected override bool isSupportedSelectorMeasurement(ITreeElement element)
        {
            // The selector accepts scalar, machine-state, digital and logic measurements with a
            // valid id.
            return element.IdValid && (element.Id.Measurement.Type.IsValidScalar ||
                                       element.Id.Measurement.Type.IsMachineState ||
                                       element.Id.Measurement.Type.IsDigital ||
                                       element.Id.Measurement.Type.IsLogic);
        }

        /// <summary>
        /// A dropped measurement replaces any displayed one of the same kind. Magnitude is inserted
        /// at index 0 and phase appended, which keeps magnitude first. A measurement that is
        /// neither kind removes nothing and is not added.
        /// </summary>
        protected override void treeElementDropped(object sender, DragEventArgs e)
        {
            var element = extractMeasurementFromDrop(e);
            if (element == null)
                return;
            var meas = new ShowMeasurement(element) {ShowAlarmLimits = true};
            foreach (var actualMeas in Settings.DisplayedMeasurements)
            {
                if (isEqualTypes(meas, actualMeas))
                {
                    Settings.RemoveShowMeasurement(actualMeas);
                }
            }
            if (meas.Measurement.Id.Measurement.Type.IsVectorMagnitude)
            {
                Settings.InsertShowMeasurement(0, meas);
            }
            else if (meas.Measurement.Id.Measurement.Type.IsVectorPhase)
            {
                Settings.AddShowMeasurement(meas);
            }
            
            Settings.raisePlotModelChanged(PlotModel.plotCommands.refreshPlotAfterCylindeNr);
        }

        /// <summary>
        /// Two measurements match only when both are vector magnitude or both are vector phase.
        /// </summary>
        protected bool isEqualTypes(ShowMeasurement meas1, ShowMeasurement meas2)
        {
            if (meas1.Measurement.Id.Measurement.Type.IsVectorMagnitude && meas2.Measurement.Id.Measurement.Type.IsVectorMagnitude)
                return true;
            if (meas1.Measurement.Id.Measurement.Type.IsVectorPhase && meas2.Measurement.Id.Measurement.Type.IsVectorPhase)
                return true;
            return false;
        }


        /// <summary>
        /// Reacts only to Bounds changes on a control that is not being disposed. It adds the
        /// inside width minus the inside height to the chart height so the plot area becomes
        /// square. Example: an inside size of 180x150 grows the chart by 30 pixels, and a negative
        /// difference shrinks it.
        /// </summary>
        private void auxiliary_Layout(object sender, LayoutEventArgs e)
        {
            if (e.AffectedControl == null || e.AffectedProperty.ToString() != "Bounds")
                return;
            if (e.AffectedControl.Disposing)
                return;
            auxiliary.UpdateSizeNow();
            var size = vectorDriver.GetInsideSize();
            auxiliary.Height += size.Width - size.Height;
        }

        /// <summary>
        /// Forces the auxiliary chart to recompute its size immediately.
        /// </summary>
        protected override void UpdateSizeAuxilliary()
        {
            auxiliary.UpdateSizeNow();
        }

        #endregion

        #region Event Handling

        /// <summary>
        /// Clears every tooltip text, so the auxiliary chart shows no tooltips.
        /// </summary>
        void auxiliary_GetTip(object sender, GetTipEventArgs e)
        {
            e.Text = "";
        }

        /// <summary>
        /// A click on the auxiliary chart gives focus to this plot.
        /// </summary>
        private void auxiliary_MouseDown(object sender, HitTestEventArgs e)
        {
            setFocus();
        }

        private void auxiliary_MouseUp(object sender, HitTestEventArgs e)
        {
            keepFocus();
        }

        #endregion

        #region Context menu modified setup

        ///<copydoc cref="PlotXplorer.MouseHitAuxiliaryChart"/>
        private bool MouseHitAuxiliaryChart
        {
            // Hit-tests the current mouse position, converted to chart coordinates. It counts
            // series points, axes, series labels and the plot area as hits, and a null result as
            // no hit.
            get
            {
                Point ptMouse = auxiliary.PointToClient(MousePosition);

                HitTestEventArgs result = auxiliary.HitTest(ptMouse.X, ptMouse.Y);
                if (result == null)
                    return false;
                return result.HitType == HitType.SeriesPoint ||
                       result.HitType == HitType.Axis ||
                       result.HitType == HitType.SeriesLabel ||
                       result.HitType == HitType.PlotArea;
            }
        }

        ///<copydoc cref="PlotXplorer.Initialized"/>
        protected override bool Initialized
        {
            // The non-short-circuit & only joins the first two checks. ShowMeasurements[0] is read
            // only when the array is non-empty.
            get { return (userDisplay != null & Settings.ShowMeasurements.Length != 0 && Settings.ShowMeasurements[0].Measurement.IsLoaded); }

        }

        /// <copy-doc cref="PlotXplorer.DataExportScalar"/>
        protected override void DataExportScalar(object obj, EventArgs e)
        {
            // Exports the summary list from whichever mode is active, time or profile.
            DataExport.DataExportScalar(Settings.VsMode == PlotModel.VsModes.Time ? timedata.SumList : profiledata.SumList,
                                        userDisplay,
                                        dataRequest,
                                        Settings);
        }

        protected override void PlotXplorerContextMenuStrip_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Without a display or a first measurement, the menu is cancelled entirely.
            if (!Initialized || Settings.DisplayedMeasurements[0].Measurement == null)
            {
                e.Cancel = true; // this halts the opening of contextmenu
                return;
            }

            base.PlotXplorerContextMenuStrip_Opening(sender, e);

            // The vector-specific items are set up only in time or history min/max cursor modes
            // and only in the Bode plot mode.
            bool isTimeVector = (Settings.VsMode == PlotModel.VsModes.Time || Settings.VsMode == PlotModel.VsModes.HistoryMinMaxCursor);
            bool isBode = Settings.PlotMode == PlotModel.PlotModes.Bode;
            if (isTimeVector && isBode)
            {
                slowRollItemEx.Available = mouseHitPlotArea || MouseHitAuxiliaryChart;
                // Slow roll needs at least two measurements, and the first must not be a profile.
                slowRollItemEx.Enabled = Settings.DisplayedMeasurements.Count > 1 && !Settings.DisplayedMeasurements[0].Measurement.Id.Measurement.Type.IsProfile;

                vectorMenuShowLabelsItemEx.Available = MouseHitAuxiliaryChart;
                vectorMenuShowLabelsItemEx.Checked = Settings.ShowLabels;

                linearInterpolationItemEx.Available = mouseHitPlotArea;
                linearInterpolationItemEx.Checked = Settings.Smooth == PlotModel.SmoothType.Linear;

                cubicInterpolationItemEx.Available = mouseHitPlotArea;
                cubicInterpolationItemEx.Checked = Settings.Smooth == PlotModel.SmoothType.Cubic;
            }

            //Export shouldn't be possible, when XAxis containins unknown values
            plotXplorerContextMenuStrip.Items[ScalarDataExportMenuName].Enabled = 
                userDisplay.XAxis.UnitText == TextRepository.Instance.GetText("PhysUnit.UNIT_RPM.Text") || 
                userDisplay.XAxis.UnitText == TextRepository.Instance.GetText("PhysUnit.UNIT_HERTZ.Text") ||
                userDisplay.XAxis.PhysicalParameter == "Time";

            // The base helper makes the final decision on whether the menu opens.
            e.Cancel = CancelXplorerContextMenuOpening();
        }

        /// <summary>
        /// Both interpolation items share the Smoothening handler and are told apart by the
        /// smoothing type in their Tag.
        /// </summary>
        protected override void CreateXplorerContextMenuEntries()
        {
            base.CreateXplorerContextMenuEntries();
            cubicInterpolationItemEx = new ToolStripMenuItemEx(TextRepository.Instance.GetText("Plot.Cubic.Text"), Smoothening) { Tag = PlotModel.SmoothType.Cubic };
            linearInterpolationItemEx = new ToolStripMenuItemEx(TextRepository.Instance.GetText("Plot.Interpol.Text"), Smoothening) { Tag = PlotModel.SmoothType.Linear };
            slowRollItemEx = new ToolStripMenuItemEx(TextRepository.Instance.GetText("Plot.SlowRollCompensationDialog.Text"), MenuItem_SlowRollCompensation);
            vectorMenuShowLabelsItemEx = new ToolStripMenuItemEx(TextRepository.Instance.GetText("Plot.ShowLabels.Property.Text"), OriginSetupShowLabels);
        }

        protected override void AddItemsPlotXplorerContextMenu()
        {
            base.AddItemsPlotXplorerContextMenu();
            // The vector items are appended after the base items in this fixed order.
            plotXplorerContextMenuStrip.Items.AddRange(new ToolStripItem[] { cubicInterpolationItemEx, linearInterpolationItemEx, slowRollItemEx, vectorMenuShowLabelsItemEx });
        }


        #endregion

        #region SlowRollCompensation

        /// <summary>
        /// Toggles the labels flag and reapplies the labels at once.
        /// </summary>
        private void OriginSetupShowLabels(object sender, System.EventArgs e)
        {
            Settings.ShowLabels = !Settings.ShowLabels;
            SetLabels();
        }

        /// <summary>
        /// Opens the dialog only with at least two measurements and none already open. Creation can
        /// still return without a dialog, hence the second null check.
        /// </summary>
        private void MenuItem_SlowRollCompensation(object sender, EventArgs e)
        {
            if (Settings.DisplayedMeasurements.Count < 2 || slowRollDialog != null)
                return;

            CreateSlowRollCompensation();
            if (slowRollDialog != null) slowRollDialog.Show();
        }

        /// <summary>
        /// Closes and drops the dialog when fewer than two measurements or fewer than two unit
        /// entries remain; _dicUnits is filled in showData. Otherwise the dialog is pointed at the
        /// y axes of the first two measurements.
        /// </summary>
        private void RefreshSlowRollCompensation()
        {
            if (slowRollDialog == null)
                return;

            if (Settings.DisplayedMeasurements.Count < 2 || _dicUnits.Count < 2)
            {
                slowRollDialog.Close();
                slowRollDialog = null;
                return;
            }
            UpdateSlowRollDialog();
            slowRollDialog.Value1YAxis = userDisplay.GetYAxis(Settings.DisplayedMeasurements[0].Measurement);
            slowRollDialog.Value2YAxis = userDisplay.GetYAxis(Settings.DisplayedMeasurements[1].Measurement);
        }

        /// <summary>
        /// A disposed dialog is skipped, because its button can no longer be updated.
        /// </summary>
        private void UpdateSlowRollDialog()
        {
            if (slowRollDialog != null && !slowRollDialog.IsDisposed)
                slowRollDialog.ChangeEnableStatusGetCursorValueButton();
        }

        /// <summary>
        /// Compensation on turns off the limit cursor and the alarm limits of every displayed
        /// measurement. Compensation off turns the alarm limits back on for all of them, whatever
        /// they were before.
        /// </summary>
        private void EnableDisableShowLimit()
        {
            if (Settings.SlowRollVectorCompensation)
            {
                Settings.LimitCursor = false;
                foreach (var meas in Settings.DisplayedMeasurements)
                    meas.ShowAlarmLimits = false;
            }
            else
            {
                foreach (var meas in Settings.DisplayedMeasurements)
                    meas.ShowAlarmLimits = true;
            }
            plotToolBar.EnableLimitCursorCommand(!Settings.SlowRollVectorCompensation);
        }

        /// <summary>
        /// The closing handler is detached first, so closing the dialog here does not call back
        /// into this control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (slowRollDialog != null)
            {
                slowRollDialog.Closing -= SlowRoll_OnClosing;
                slowRollDialog.Close();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The dialog gets the y axes of the first two measurements and a callback for reading the
        /// current cursor values. It is owned by the parent form and placed 100 pixels inside the
        /// working area of this control's screen.
        /// </summary>
        private void CreateSlowRollCompensation()
        {
            if (slowRollDialog != null)
                return;
            if (Settings.DisplayedMeasurements.Count < 2)
                return;

            var yaxisChn1 = userDisplay.GetYAxis(Settings.DisplayedMeasurements[0].Measurement);
            var yaxisChn2 = userDisplay.GetYAxis(Settings.DisplayedMeasurements[1].Measurement);

            var settings = new VectorBodeOffsetSettings();
            slowRollDialog = new OffsetSettings(settings, Settings, GetCurrentCursorPosition, yaxisChn1, yaxisChn2);
            slowRollDialog.Closing += SlowRoll_OnClosing;
            slowRollDialog.Owner = ParentForm;
            slowRollDialog.StartPosition = FormStartPosition.Manual;
            slowRollDialog.Left = Screen.FromControl(this).WorkingArea.Left + 100;
            slowRollDialog.Top = Screen.FromControl(this).WorkingArea.Top + 100;
        }

        /// <summary>
        /// Clearing the field allows the menu item to open a new dialog later.
        /// </summary>
        private void SlowRoll_OnClosing(object sender, EventArgs e)
        {
            slowRollDialog = null;
        }

        /// <summary>
        /// With fewer than two measurements, the command is disabled and compensation is forced
        /// off. Otherwise it is enabled unless the first measurement is a profile.
        /// </summary>
        private void EnableDisableSlowRollButton()
        {
            if (Settings.DisplayedMeasurements.Count < 2)
            {
                plotToolBar.EnableSlowRollCommand(false);
                if (Settings.SlowRollVectorCompensation) Settings.SlowRollVectorCompensation = false;
                return;
            }
            ITreeElement meas1 = Settings.DisplayedMeasurements[0].Measurement;
            plotToolBar.EnableSlowRollCommand(!meas1.Id.Measurement.Type.IsProfile);
        }

        /// <summary>
        /// Collects the YLast value at the saved cursor x for each displayed measurement.
        /// Measurements without a value are skipped, so list positions can differ from measurement
        /// positions.
        /// </summary>
        private System.Collections.Generic.List<float> GetCurrentCursorPosition()
        {
            var result = new System.Collections.Generic.List<float>();
            foreach (ShowMeasurement meas in Settings.DisplayedMeasurements)
            {
                // Assumes the current display is a VectorDisplay.
                var yAxisValueData = ((VectorDisplay)userDisplay).GetYValue(meas.Measurement, Settings.CursorXValue);
                if (yAxisValueData.Value != null)
                {
                    result.Add((float)yAxisValueData.Value.YLast);
                }
            }

            return result;

        }

        #endregion

        #region Vars

        /// <summary>
        /// Added in InitializeComponent, where it stays hidden and disabled.
        /// </summary>
        private Splitter	splitter5;

        /// <summary>
        /// Plots the auxiliary axes
        /// </summary>
        protected Chart			auxiliary;

        /// <summary>
        /// Checkbox for cursor diff 
        /// </summary>
        private CursorDiffCheckboxReadout deltadiffReadout;
        
        /// <summary>
        /// Equal to the row count given to deltadiffReadout in InitializeComponent.
        /// </summary>
        private const int startingIndexForCheckBoxes = 5;

        /// <summary>
        /// The driver for the data display in the plot
        /// </summary>
        private ChartDriver vectorDriver;
        /// <summary>
        /// The dialog one uses for setting up slow roll compensation settings
        /// </summary>
        private OffsetSettings slowRollDialog;
        /// <summary>
        /// the singleton driving the calculations for the slowroll compenstaion
        /// </summary>
        private SlowRollCompensation vecCalc;

        /// <summary>
        /// Interpolation mode Linear.
        /// </summary>
        private ToolStripMenuItemEx linearInterpolationItemEx;

        /// <summary>
        /// Interpolation mode Cubic.
        /// </summary>
        private ToolStripMenuItemEx cubicInterpolationItemEx;
        /// <summary>
        /// Context menu item that opens the slow-roll compensation dialog.
        /// </summary>
        private ToolStripMenuItemEx slowRollItemEx;

        /// <summary>
        /// ContextMenu item one can use to show labels or not
        /// </summary>
        private ToolStripMenuItemEx vectorMenuShowLabelsItemEx;

        /// <summary>
        /// Keys under which the crosshair cursors are set and removed on the auxiliary chart: the
        /// two delta-diff cursors and the main cursor.
        /// </summary>
        private const string KeyFirstDiffCurs = "1st";
        private const string KeySecondDiffCurs = "2nd";
        private const string KeyCurs = "curs";

        #endregion
    }
}
