/*
 * Drives a scalar plot window built on PlotXplorer. The constructors fill an empty PlotModel from
 * the chosen tree element and then call Initialize, which connects the chart driver, data
 * requests, time and profile data, and two extra readout panels to one shared plotArray.
 * PlotModelChanged turns model commands into redraws. showData rebuilds the display through either
 * the time path or the profile path. It then recreates the single, limit, delta-diff and trend
 * cursors at their earlier positions and restores the key cursor. Correlation measurements fetch
 * their reference measurement through providers whose callbacks call HandleCorrelationMeasurement
 * again. The context menu gains linear and cubic interpolation entries.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using log4net;
using NorsaVex.Compass.DataCollector.DataCollector;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.Plot.Common;
using NorsaVex.Compass.Plot.PlotCursor;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;

namespace NorsaVex.Compass.Plot.Xplorer
{
    /// <summary>
    /// The readout panels are built in Initialize. The interpolation menu items are built in
    /// CreateXplorerContextMenuEntries, so both are null until those methods run.
    /// </summary>
    public class ScalarXplorer : PlotXplorer
    {
        /// <summary>
        /// Delta-diff readout with per-measurement checkboxes. PlotModelChanged shows or hides it
        /// when the delta-diff cursor is turned on or off, and showData recomputes its visibility.
        /// </summary>
        protected CursorDiffCheckboxReadout     deltadiffReadout;
        /// <summary>
        /// Trend cursor readout. showData lets it become visible only in vsTime mode, in 2D, with a
        /// first measurement that is neither digital nor logic.
        /// </summary>
        protected Cursor3TabReadout    trendReadout;
        /// <summary>
        /// Both interpolation items carry their PlotModel.SmoothType in Tag.
        /// PlotXplorerContextMenuStrip_Opening sets whether they are Available and Checked.
        /// </summary>
        private ToolStripMenuItemEx    cubicInterpolationItemEx;
        private ToolStripMenuItemEx    linearInterpolationItemEx;


        /// <summary>
        /// Created only when a correlation's reference measurement is not yet present. It is kept
        /// in a field so that ReferenceLoaded can unregister from it.
        /// </summary>
        private ViewObjectTreeElementProvider refProvider;
        /// <summary>
        /// Assigned only in the model constructor, and only for correlation measurements. It stays
        /// null in every other case.
        /// </summary>
        private readonly PhysicalsProvider detailsProvider;


        /// <summary>
        /// Passed to the CursorDiffCheckboxReadout constructor in Initialize.
        /// </summary>
        private const int startingIndexForCheckBoxes = 5;

        /// <summary>
        /// Parameterless constructor that runs with a fresh, default PlotModel.
        /// </summary>
        public ScalarXplorer()
        {
            // When the process is devenv.exe, construction stops here. Settings and everything
            // Initialize creates are left unset.
            if (Application.ExecutablePath.IndexOf("devenv.exe", StringComparison.OrdinalIgnoreCase) > -1)
            {
                return;
            }

            Settings = new PlotModel();
            Initialize();
        }

        /// <summary>
        /// Uses the given model. If the model lists no measurements, it is seeded from element, and
        /// correlation elements start loading their reference measurement.
        /// </summary>
        public ScalarXplorer(PlotModel settings, ITreeElement element)
        {
            if (Application.ExecutablePath.IndexOf("devenv.exe", StringComparison.OrdinalIgnoreCase) > -1)
            {
                return;
            }

            Settings = settings;
            // Only an empty model is seeded. A model that already lists measurements keeps them,
            // and element is then used only for the correlation check further down.
            if (settings.ShowMeasurements.Length == 0)
            {
                // Alarm limits are shown for every measurement type except machine state.
                var showMeasurement = new ShowMeasurement(element)
                {
                    ShowAlarmLimits = !element.Id.Measurement.Type.IsMachineState
                };
                Settings.AddShowMeasurement(showMeasurement);
                Settings.SelectorMeasurement = new SelectorMeasurement(element);

                // Profile and correlation measurements start in vsSums mode instead of the model's
                // default VsMode.
                if (element.Id.Measurement.Type.IsProfile || element.Id.Measurement.Type.IsCorrelation)
                {
                    Settings.VsMode = PlotModel.VsModes.vsSums;
                }
            }
            // Runs after Settings is filled, because Initialize reads ShowMeasurements, PlotMode
            // and the selector times. It must also run before HandleCorrelationMeasurement, which
            // calls selectorPlot_PlotUpdate.
            Initialize();

            var physMeas = element.Id.Measurement;
            // If the correlation details are already loaded, they are handled at once. Otherwise
            // DetailsLoaded is registered and does the handling later.
            if ((physMeas != null) && physMeas.Type.IsCorrelation)
            {
                detailsProvider = new PhysicalsProvider(element);
                if (!detailsProvider.IsLoaded)
                {
                    detailsProvider.Register(DetailsLoaded);
                    
                }
                else
                {
                    HandleCorrelationMeasurement();
                }
            }
        }

        /// <summary>
        /// Title text is looked up from the text repository on each read.
        /// </summary>
        public override string PlotTitle
        {
            get { return TextRepository.Instance.GetText("Plot.ScalarXplorer.Text"); }
        }

        /// <summary>
        /// Builds the collaborators in dependency order. The snapshot handler must exist before the
        /// data request, and the data request before the resource manager. Every one of them shares
        /// the same plotArray and Settings. The readouts are added after initializeCommon. The
        /// drivers are initialized last, once plotArray has been cleared.
        /// </summary>
        private void Initialize()
        {
            cursorMaster = new CursorManager(chart);
            // Picks the S3D driver in 3D mode and the plain ChartDriver otherwise.
            // PlotModelChanged repeats the same choice.
            ChartDriver = Settings.PlotMode == PlotModel.PlotModes.__3D ? new S3D(chart, Settings) : new ChartDriver(chart, Settings);

            snapshothandler = new SnapshotHandler(plotArray, Settings);
            dataRequest = new PlotDataRequest(Settings, plotArray, snapshothandler);
            ressourceManager = new XplorerRessourceManager(plotArray, dataRequest);
            selectorRequest = new SelectorDataRequest(Settings);

            timedata = new TimeData(plotArray, Settings);
            // profiledata uses the first measurement when the model lists one. With an empty
            // list it is created without a measurement.
            if (Settings.ShowMeasurements != null && Settings.ShowMeasurements.Length != 0)
            {
                // If the first entry is null or has no measurement, ProfileData is also created
                // without one.
                if (Settings.ShowMeasurements[0] != null && Settings.ShowMeasurements[0].Measurement != null)
                {
                    profiledata = new ProfileData(plotArray, Settings, Settings.ShowMeasurements[0].Measurement);
                }
                else
                {
                    profiledata = new ProfileData(plotArray, Settings);
                }
            }
            else
            {
                profiledata = new ProfileData(plotArray, Settings);
            }
            plotToolBar = new PlotToolBar(Settings, chart);
            // The starting plot data is an empty collection that spans the selector's start and
            // end times, converted to Unix time, at the model's plot resolution.
            plotData = new EmptyCollection(UnixTime.FromDateTime(Settings.SelectorStartTime), UnixTime.FromDateTime(Settings.SelectorEndTime), Settings.PlotResolution);

            initializeCommon();

            // Each readout is inserted at child index 0 and docked to the top, and starts hidden.
            // With DockStyle.Top, WinForms layout sets the position and width, so of Location and
            // Size only the height (200 here, 90 for the trend readout) has an effect.
            deltadiffReadout = new CursorDiffCheckboxReadout(startingIndexForCheckBoxes);
            rightPanel.Controls.Add(deltadiffReadout);
            rightPanel.Controls.SetChildIndex(deltadiffReadout, 0);
            deltadiffReadout.Dock = DockStyle.Top;
            deltadiffReadout.ListboxVisible = true;
            deltadiffReadout.Visible = false;
            deltadiffReadout.Location = new Point(3, 441);
            deltadiffReadout.Name = "deltadiffReadout";
            deltadiffReadout.Padding = new Padding(5);
            deltadiffReadout.Size = new Size(200, 200);
            deltadiffReadout.TabIndex = 5;
            // Checkbox clicks on the readout go to DeltadiffReadout_On_CheckClick, which keeps the
            // cursor checkboxes exclusive.
            deltadiffReadout.On_CheckClick += DeltadiffReadout_On_CheckClick;
            
            trendReadout = new Cursor3TabReadout(new int[3]{5, 140, 180}, 280);
            rightPanel.Controls.Add(trendReadout);
            rightPanel.Controls.SetChildIndex(trendReadout, 0);
            trendReadout.Dock = DockStyle.Top;
            trendReadout.ListboxVisible = true;
            trendReadout.Visible = false;
            trendReadout.Location = new Point(3, 650);
            trendReadout.Name = "trendReadout";
            trendReadout.Padding = new Padding(5);
            trendReadout.Size = new Size(200, 90);
            trendReadout.TabIndex = 6;
                        
            // plotArray is emptied before either driver's Init, so both drivers start without
            // data.
            plotArray.Clear();
            ChartDriver.Init();
            selectorPlot.SelectorDriver.Init();
            // The enable/disable command is bound to Settings and calls back into
            // EnableDisableMeasurementOnDemand.
            enableDisableModCommand = EnableDisbaleModCreator.CreateEnableDisableModCommand(Settings, EnableDisableMeasurementOnDemand);
        }

        /// <summary>
        /// Keeps each cursor column exclusive across measurement rows. If the clicked checkbox in
        /// the first column is now set, every other row's first-column box is cleared and
        /// second-column values are kept. For example, {0:(T,F), 1:(T,T)} with a first-column click
        /// on row 1 becomes {0:(F,F), 1:(T,T)}. Unchecking a box leaves the dictionary unchanged.
        /// Afterward both lookup tables are rebuilt from the dictionary and the readout is
        /// refreshed.
        /// </summary>
        private void DeltadiffReadout_On_CheckClick(object sender, CursorDiffCheckboxReadout.CheckClickArg e)
        {
            var chkNum = e._chkNum;
            var indexNum = e._indexNum;
            var dicCheckBoxes = new Dictionary<int, CursorDiffCheckboxReadout.ItemCheckBoxes>();
            dicCheckBoxes = e.DicCheckBoxes;

            switch(chkNum)
            {
                case PlotXplorer.cursNum.first:
                {
                    // If indexNum is not a key in the dictionary, the indexer throws
                    // KeyNotFoundException.
                    var old = dicCheckBoxes[indexNum];
                    if(old.C1)
                    {
                        // The result goes into a new dictionary, so the dictionary supplied by the
                        // event args is left unchanged.
                        var dicCheckBoxes2 = new Dictionary<int, CursorDiffCheckboxReadout.ItemCheckBoxes>();
                        foreach(var item in dicCheckBoxes)
                        {
                            if(item.Key == indexNum)
                            {
                                dicCheckBoxes2.Add(item.Key, new CursorDiffCheckboxReadout.ItemCheckBoxes(true, item.Value.C2));
                            }
                            else
                            {
                                dicCheckBoxes2.Add(item.Key, new CursorDiffCheckboxReadout.ItemCheckBoxes(false, item.Value.C2));
                            }
                        }
                        dicCheckBoxes = dicCheckBoxes2;
                    }
                    break;
                }
                // Same as the first-cursor case, but for the second column. C1 values are kept and
                // C2 is cleared on every row except the clicked one.
                case PlotXplorer.cursNum.second:
                {
                    var old = dicCheckBoxes[indexNum];
                    if (old.C2)
                    {
                        var dicCheckBoxes2 = new Dictionary<int, CursorDiffCheckboxReadout.ItemCheckBoxes>();
                        foreach (var item in dicCheckBoxes)
                        {
                            if (item.Key == indexNum)
                            {
                                dicCheckBoxes2.Add(item.Key, new CursorDiffCheckboxReadout.ItemCheckBoxes(item.Value.C1, true));
                            }
                            else
                            {
                                dicCheckBoxes2.Add(item.Key, new CursorDiffCheckboxReadout.ItemCheckBoxes(item.Value.C1, false));
                            }
                        }
                        dicCheckBoxes = dicCheckBoxes2;
                    }
                    break;
                }    
                default:
                    break;
            }

            // Both tables are cleared and refilled so that they mirror the checkbox state exactly.
            // This happens before ComputeValDiffLabel is called.
            _cursorDiffCheckBoxes.Clear();
            _measTable.Clear();

            foreach (var items in dicCheckBoxes)
            {
                // Rows whose index is not below the number of shown measurements are skipped. For
                // example, key 3 is dropped when two measurements are shown.
                if (items.Key < Settings.ShowMeasurements.Length)
                {
                    // _cursorDiffCheckBoxes maps a measurement's PlotKey to its checkbox pair.
                    // _measTable maps the same PlotKey back to its row index.
                    _cursorDiffCheckBoxes.Add(Settings.ShowMeasurements[items.Key].Measurement.PlotKey, items.Value);
                    _measTable.Add(Settings.ShowMeasurements[items.Key].Measurement.PlotKey, items.Key);
                }
            }

            // The label goes into readout row 0, and the checkbox dictionary from the switch is
            // pushed back to the readout.
            var label = ComputeValDiffLabel();
            deltadiffReadout.setItemText(label, 0);
            deltadiffReadout.setCheckBoxes(dicCheckBoxes);
        }

        /// <summary>
        /// Runs base handling first, then replaces the chart driver for every command so that a
        /// PlotMode change takes effect. Commands not matched by the switch only get that new
        /// driver and the final layout pass.
        /// </summary>
        protected override void PlotModelChanged(PlotModel.plotCommands cmd)
        {
            base.PlotModelChanged(cmd);
            ChartDriver = Settings.PlotMode == PlotModel.PlotModes.__3D ? new S3D(chart, Settings) : new ChartDriver(chart, Settings);
            switch (cmd)
            {
                case PlotModel.plotCommands.enableMeasurementOnDemand:
                case PlotModel.plotCommands.disableMeasurementOnDemand:
                case PlotModel.plotCommands.overlapLimitsChanged:
                case PlotModel.plotCommands.vsTime:
                case PlotModel.plotCommands.vsScalar:
                case PlotModel.plotCommands.overlayCommand:
                case PlotModel.plotCommands.multiCommand:
                case PlotModel.plotCommands.threeDCommand:
                    {
                        showData();
                        break;
                    }
                // The limit readout follows Settings.LimitCursor. Axis-change handling is
                // deregistered only on a toggle, not when limits are hidden.
                case PlotModel.plotCommands.alarmLimitsShowToggled:
                case PlotModel.plotCommands.alarmLimitsHidden:
                    {
                        limitReadout.Visible = Settings.LimitCursor;
                        if (cmd == PlotModel.plotCommands.alarmLimitsShowToggled)
                        {
                            ChartDriver.DeregisterAxisChange();
                        }
                        showData();
                        break;
                    }
                // Showing log limits always hides the limit readout before redrawing.
                case PlotModel.plotCommands.logLimitsShown:
                    {
                        limitReadout.Visible = false;
                        ChartDriver.DeregisterAxisChange();
                        showData();
                        break;
                    }
                // A time-range change goes through OnSelectorUpdate and does not call showData
                // directly.
                case PlotModel.plotCommands.selectTimerangeChanged:
                    {
                        OnSelectorUpdate();
                        break;
                    }
                // Deleted measurements are cleaned up before new data is requested. The limit
                // readout is hidden when the first measurement is digital or logic. The redraw
                // uses showDataWaiting instead of showData.
                case PlotModel.plotCommands.showMeasurementsChanged:
                    {
                        dataRequest.FindAndCleanupDeletedMeasurement();
                        RequestDataFromModel();
                        if (Settings.ShowMeasurements.Length > 0 && Settings.ShowMeasurements[0].Measurement.Id.Measurement != null && (Settings.ShowMeasurements[0].Measurement.Id.Measurement.Type.IsDigital || Settings.ShowMeasurements[0].Measurement.Id.Measurement.Type.IsLogic))
                        {
                            limitReadout.Visible = false;
                        }
                        else
                        {
                            limitReadout.Visible = Settings.LimitCursor;
                        }

                        showDataWaiting();
                        break;
                    }
                case PlotModel.plotCommands.loadRange:
                    {
                        dataRequest.checkForLoadOfLimits(plotArray);
                        break;
                    }
                // Ignored in 3D mode. KeyCursor is set after showData because showData creates the
                // limit cursor and registers it with cursorMaster. It also replaces the key cursor
                // that showData restored.
                case PlotModel.plotCommands.shouldLimitCursorBeTurnOn:
                    {
                        if (Settings.PlotMode != PlotModel.PlotModes.__3D)
                        {
                            dataRequest.checkForLoadOfLimits(plotArray);
                            limitReadout.Visible = true;
                            showData();
                            cursorMaster.KeyCursor = cursorMaster.GetCursor(CursorNames.LimitcursorName);
                        }
                        break;
                    }
                // limCursor is nulled so that the next showData takes the limit position from
                // Settings.LimitXValue instead of the removed cursor's pin.
                case PlotModel.plotCommands.shouldLimitCursorBeTurnOff:
                    {
                        limitReadout.Visible = false;
                        cursorMaster.RemoveCursor(CursorNames.LimitcursorName);
                        limCursor = null;
                        showData();
                        break;
                    }
                // Setting both positions to -1 makes showData place the cursors at 10% and 30% of
                // the visible X range.
                case PlotModel.plotCommands.shouldDeltadiffCursorBeTurnOn:
                    {
                        deltadiffReadout.Visible = true;

                        Settings.DeltaDiffXCursor1 = -1;
                        Settings.DeltaDiffXCursor2 = -1;

                        showData();
                        cursorMaster.KeyCursor = cursorMaster.GetCursor(CursorNames.DeltadiffcursorName);
                        break;
                    }
                // deltadiffUICursor is nulled so that showData reads the delta-diff positions from
                // Settings, not from the removed cursor.
                case PlotModel.plotCommands.shouldDeltadiffCursorBeTurnOff:
                    {
                        deltadiffReadout.Visible = false;
                        cursorMaster.RemoveCursor(CursorNames.DeltadiffcursorName);
                        deltadiffUICursor = null;

                        showData();
                        break;
                    }
                // Setting both positions to -1 makes showData place the trend cursors at 20% and
                // 60% of the visible X range.
                case PlotModel.plotCommands.shouldTrendCursorBeTurnOn:
                    {
                        trendReadout.Visible = true;

                        Settings.TrendXCursor1 = -1;
                        Settings.TrendXCursor2 = -1;

                        showData();
                        cursorMaster.KeyCursor = cursorMaster.GetCursor(CursorNames.TrendcursorName);
                        break;
                    }
                case PlotModel.plotCommands.shouldTrendCursorBeTurnOff:
                    {
                        trendReadout.Visible = false;
                        cursorMaster.RemoveCursor(CursorNames.TrendcursorName);
                        trendUICursor = null;

                        showData();
                        break;
                    }
                // Resets only the delta-diff positions, so showData re-places them at 10% and 30%
                // of the range. Trend positions are kept.
                case PlotModel.plotCommands.displayUnitChanged:
                case PlotModel.plotCommands.axisFormatChanged:
                    {
                        Settings.DeltaDiffXCursor1 = -1;
                        Settings.DeltaDiffXCursor2 = -1;

                        showData();
                        break;
                    }
            }
            // Forces a layout pass so that readout visibility changes made above take effect.
            rightPanel.PerformLayout();
        }

        /// <summary>
        /// Does nothing unless the resource manager allows updates. The old display's cursors are
        /// detached and a new display is built. Earlier cursor positions are captured from the live
        /// UI cursors, or from the X values stored in Settings, and the cursors are recreated on
        /// the new display. Any exception is logged as a warning and the chart driver is
        /// reinitialized.
        /// </summary>
        protected override void showData()
        {
            if (ressourceManager.UpdateAllowed)
            {
                try
                {
                    log.Debug("Updating Plot Display");
                    EnableDisableVsTimeCommand();

                    // The key cursor is saved by reference here. It is restored by name later,
                    // because every cursor object is replaced.
                    var lastKeyCursor = cursorMaster.KeyCursor;

                    // Only the single, delta-diff and trend cursors are removed from the previous
                    // display here.
                    if(userDisplay != null)
                    {
                        userDisplay.CursorRemove(CursorNames.SingleCursorName);
                        userDisplay.CursorRemove(CursorNames.DeltadiffcursorName);
                        userDisplay.CursorRemove(CursorNames.TrendcursorName);
                    }

                    // vsTime draws plotData through timedata, using the time of the last request.
                    // Every other mode draws the selector's current selection through profiledata.
                    userDisplay = Settings.VsMode == PlotModel.VsModes.vsTime ? timedata.Show(ChartDriver, plotData, dataRequest.TimeOfLastRequest) : profiledata.Show(ChartDriver, selectorPlot.GetSelection());

                    // Positions are read before the new UI cursors are created. An existing UI
                    // cursor gives its index directly. Otherwise the stored X value is mapped to
                    // an index on the new display.
                    double valuePosInSignal = 0, limValuePosInSignal = 0, dValue1 = 0, dValue2 = 0, tValue1 = 0, tValue2 = 0;
                    if (uicursor != null)
                    {
                        cursorMaster.RemoveCursor(CursorNames.SingleCursorName);
                        valuePosInSignal = uicursor.Pin.Value;
                    }
                    else
                    {
                        valuePosInSignal = userDisplay.GetXIndexFromValue(Settings.CursorXValue);
                    }
                    if (limCursor != null)
                    {
                        cursorMaster.RemoveCursor(CursorNames.LimitcursorName);
                        limValuePosInSignal = limCursor.Pin.Value;
                    }
                    else
                    {
                        limValuePosInSignal = userDisplay.GetXIndexFromValue(Settings.LimitXValue);
                    }

                    if (deltadiffUICursor != null)
                    {
                        cursorMaster.RemoveCursor(CursorNames.DeltadiffcursorName);
                        dValue1 = deltadiffUICursor.First;
                        dValue2 = deltadiffUICursor.Second;
                    }
                    else
                    {
                        dValue1 = userDisplay.GetXIndexFromValue(Settings.DeltaDiffXCursor1);
                        dValue2 = userDisplay.GetXIndexFromValue(Settings.DeltaDiffXCursor2);
                    }
                    if (trendUICursor != null)
                    {
                        cursorMaster.RemoveCursor(CursorNames.TrendcursorName);
                        tValue1 = trendUICursor.First;
                        tValue2 = trendUICursor.Second;
                    }
                    else
                    {
                        tValue1 = userDisplay.GetXIndexFromValue(Settings.TrendXCursor1);
                        tValue2 = userDisplay.GetXIndexFromValue(Settings.TrendXCursor2);
                    }

                    // 3D mode uses a UI3DCursor. 2D uses a single cursor bound to the X axis's
                    // plot points.
                    uicursor = Settings.PlotMode == PlotModel.PlotModes.__3D ? (IuiCursor) new UI3DCursor(chart, readOut, userDisplay.XAxis) : new UISingleCursor(chart, readOut, userDisplay.XAxis, userDisplay.XAxis.PlotPoints);
                    cursorMaster.AddCursor(CursorNames.SingleCursorName, uicursor);
                    // With live update on, the cursor keeps its previous index. Without it, the
                    // cursor is re-mapped from Settings.CursorXValue on the new axis.
                    var cV = Settings.LiveUpdateActive
                                 ? valuePosInSignal
                                 : userDisplay.GetXIndexFromValue(Settings.CursorXValue);
                    ICursor cursor = new SingleCursor(uicursor, cV);
                    userDisplay.CursorAdd(CursorNames.SingleCursorName, cursor, ICursor_CursorChanged);
                    cursor.Refresh(cV /*X*/, true);

                    // The limit cursor needs LimitCursor, 2D mode, at least one measurement, and a
                    // first measurement that is neither digital nor logic.
                    if (Settings.LimitCursor && Settings.PlotMode != PlotModel.PlotModes.__3D 
                        && Settings.ShowMeasurements.Length > 0 
                        && !Settings.ShowMeasurements[0].Measurement.Id.Measurement.Type.IsDigital
                        && !Settings.ShowMeasurements[0].Measurement.Id.Measurement.Type.IsLogic)
                    {
                        limCursor = new UISingleCursor(chart, limitReadout, userDisplay.XAxis, userDisplay.XAxis.PlotPoints);
                        cursorMaster.AddCursor(CursorNames.LimitcursorName, limCursor);
                        cV = Settings.LiveUpdateActive ? limValuePosInSignal : userDisplay.GetXIndexFromValue(Settings.LimitXValue);
                        ICursor limcursor = new SingleCursor(limCursor, cV);
                        userDisplay.CursorAdd(CursorNames.LimitcursorName, limcursor, limitcursor_changed);
                        limcursor.Refresh(cV /*X*/, true);
                    }

                    if (Settings.ShowDeltadiffCursor && Settings.PlotMode != PlotModel.PlotModes.__3D && Settings.ShowMeasurements.Length > 0)
                    {
                        //fill dictionary with units to remember the units of all measurements in plot
                        _dicUnits = FillUnitDic(Settings.DisplayedMeasurements.ToArray()); // plotKey --> Unit
                        //fill table
                        _measTable = FillMeasTable(Settings.ShowMeasurements);

                        // -1 on both is the marker set when the cursor is turned on or units
                        // change. With XFrom 0 and XTo 1000, the cursors land at 100 and 300.
                        if (Settings.DeltaDiffXCursor1 == -1 && Settings.DeltaDiffXCursor2 == -1)
                        {
                            Settings.DeltaDiffXCursor1 = userDisplay.XFrom + (userDisplay.XTo - userDisplay.XFrom) / 10;
                            Settings.DeltaDiffXCursor2 = userDisplay.XFrom + 3 * (userDisplay.XTo - userDisplay.XFrom) / 10;
                        }

                        // A new UI cursor is registered under the delta-diff name each time. Both
                        // indices and Settings.DeltaDiffSelected go into the refresh.
                        deltadiffUICursor = new UIDeltaDiffCursor(chart, deltadiffReadout, userDisplay);
                        cursorMaster.AddCursor(CursorNames.DeltadiffcursorName, deltadiffUICursor);
                        cV = Settings.LiveUpdateActive ? dValue1 : userDisplay.GetXIndexFromValue(Settings.DeltaDiffXCursor1);
                        var cV2 = Settings.LiveUpdateActive ? dValue2 : userDisplay.GetXIndexFromValue(Settings.DeltaDiffXCursor2);
                        IDeltaDiffCursor cursor2 = new DeltaDiffCursor(deltadiffUICursor, cV);
                        userDisplay.CursorAdd(CursorNames.DeltadiffcursorName, cursor2, deltadiffcheckboxcursor_changed);
                        cursor2.Refresh(cV, cV2, Settings.DeltaDiffSelected, true /*X*/);
                    }


                    // Trend cursors also require vsTime. With XFrom 0 and XTo 1000, unset
                    // positions become 200 and 600.
                    if (Settings.ShowTrendCursor 
                        && Settings.PlotMode != PlotModel.PlotModes.__3D 
                        && Settings.VsMode == PlotModel.VsModes.vsTime 
                        && Settings.ShowMeasurements.Length > 0)
                    {
                        if (Settings.TrendXCursor1 == -1 && Settings.TrendXCursor2 == -1)
                        {
                            Settings.TrendXCursor1 = userDisplay.XFrom + (userDisplay.XTo - userDisplay.XFrom) / 5;
                            Settings.TrendXCursor2 = userDisplay.XFrom + 3 * (userDisplay.XTo - userDisplay.XFrom) / 5;
                        }
                        trendUICursor = new UITrendCursor(chart, trendReadout, userDisplay);
                        cursorMaster.AddCursor(CursorNames.TrendcursorName, trendUICursor);
                        cV = Settings.LiveUpdateActive ? tValue1 : userDisplay.GetXIndexFromValue(Settings.TrendXCursor1);
                        var cV2 = Settings.LiveUpdateActive ? tValue2 : userDisplay.GetXIndexFromValue(Settings.TrendXCursor2);
                        ITrendCursor cursor2 = new TrendCursor(trendUICursor, cV);
                        userDisplay.CursorAdd(CursorNames.TrendcursorName, cursor2, trendcursor_changed);
                        cursor2.Refresh(cV, cV2, Settings.TrendSelected, true /*X*/);
                    }

                    // The key cursor is looked up by name among the newly added cursors.
                    if(lastKeyCursor != null)
                        cursorMaster.KeyCursor = cursorMaster.GetCursor(lastKeyCursor.Name);

                    // If the time-span control has focus, focus moves to the chart.
                    if (selectorPlot.TimeSpan.Focused) chart.Focus();

                    // Toolbar availability uses the same conditions as the cursors. Limit and
                    // delta-diff need 2D and a first measurement that is neither digital nor
                    // logic. Trend also needs vsTime.
                    plotToolBar.EnableLimitCursorCommand(Settings.PlotMode != PlotModel.PlotModes.__3D && Settings.ShowMeasurements.Length > 0
                        && !Settings.ShowMeasurements[0].Measurement.Id.Measurement.Type.IsDigital
                        && !Settings.ShowMeasurements[0].Measurement.Id.Measurement.Type.IsLogic);

                    plotToolBar.EnableDeltadiffCursorCommand(Settings.PlotMode != PlotModel.PlotModes.__3D && Settings.ShowMeasurements.Length > 0
                        && !Settings.ShowMeasurements[0].Measurement.Id.Measurement.Type.IsDigital
                        && !Settings.ShowMeasurements[0].Measurement.Id.Measurement.Type.IsLogic);
                    plotToolBar.EnableTrendCursorCommand(Settings.VsMode == PlotModel.VsModes.vsTime && Settings.PlotMode != PlotModel.PlotModes.__3D && Settings.ShowMeasurements.Length > 0
                        && !Settings.ShowMeasurements[0].Measurement.Id.Measurement.Type.IsDigital
                        && !Settings.ShowMeasurements[0].Measurement.Id.Measurement.Type.IsLogic);

                    // Readout visibility is recomputed from the same conditions, plus whether the
                    // cursor is switched on.
                    deltadiffReadout.Visible = Settings.ShowDeltadiffCursor && Settings.PlotMode != PlotModel.PlotModes.__3D && Settings.ShowMeasurements.Length > 0
                        && !Settings.ShowMeasurements[0].Measurement.Id.Measurement.Type.IsDigital
                        && !Settings.ShowMeasurements[0].Measurement.Id.Measurement.Type.IsLogic;
                    trendReadout.Visible = Settings.ShowTrendCursor && Settings.VsMode == PlotModel.VsModes.vsTime && Settings.PlotMode != PlotModel.PlotModes.__3D && Settings.ShowMeasurements.Length > 0
                        && !Settings.ShowMeasurements[0].Measurement.Id.Measurement.Type.IsDigital
                        && !Settings.ShowMeasurements[0].Measurement.Id.Measurement.Type.IsLogic;

                    // ShowMeasurements[0] is read here without a length check. With an empty list
                    // this throws, and the catch below handles it.
                    plotToolBar.UpdateToolBarForMeasurement(Settings.ShowMeasurements[0].Measurement);
                    selectorPlot.ShowSelectRange();
                    // The flag is cleared only after a display update finishes without an
                    // exception.
                    Settings.LastValidData = false;//reset flag
                }
                catch(Exception ex)
                {
                    // The exception is logged as a warning, and the chart driver is reinitialized
                    // so that drawing can start again.
                    log.Warn("Caught this while updating display: " + ex);
                    ChartDriver.Init();
                }
            }
        }

        /// <summary>
        /// The base check must pass first. After that, a valid Id must be a valid scalar, a machine
        /// state that has machine-state data, digital, or logic. In C#, &amp;&amp; binds tighter
        /// than ||, so HasMachineState only qualifies IsMachineState.
        /// </summary>
        protected override bool isSupportedMeasurement(ITreeElement element)
        {
            if (!base.isSupportedMeasurement(element))
            {
                return false;
            }
            if (element.IdValid)
            {
                return element.Id.Measurement.Type.IsValidScalar || element.Id.Measurement.Type.IsMachineState && element.Id.Measurement.Type.HasMachineState || element.Id.Measurement.Type.IsDigital || element.Id.Measurement.Type.IsLogic;
            }
            return false;
        }


        /// <summary>
        /// Unlike isSupportedMeasurement, this does not consult the base class and accepts any
        /// machine state without requiring HasMachineState.
        /// </summary>
        protected override bool isSupportedSelectorMeasurement(ITreeElement element)
        {
            return element.IdValid && (element.Id.Measurement.Type.IsValidScalar || element.Id.Measurement.Type.IsMachineState || element.Id.Measurement.Type.IsDigital || element.Id.Measurement.Type.IsLogic);
        }

        /// <summary>
        /// Base loading runs first and the devenv.exe check follows. Outside that host,
        /// axisFormatChanged is raised on the model, and then the selector is updated.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (Application.ExecutablePath.IndexOf("devenv.exe", StringComparison.OrdinalIgnoreCase) > -1)
            {
                return;
            }

            Settings.raisePlotModelChanged(PlotModel.plotCommands.axisFormatChanged);
            OnSelectorUpdate();
        }

        /// <summary>
        /// If the reference measurement is already present, it becomes the selector measurement and
        /// a full selector update is triggered. Otherwise a provider for the reference key is
        /// registered and a cache update is requested. ReferenceLoaded then calls this method
        /// again.
        /// </summary>
        private void HandleCorrelationMeasurement()
        {
            var physMeas = detailsProvider.Physicals.ReferenceMeasurement;
            if (physMeas != null)
            {
                Settings.SelectorMeasurement = new SelectorMeasurement(physMeas);
                selectorPlot_PlotUpdate(this, new DisplayUpdateArgs(PlotDataUpdateMode.All));
                return;
            }

            // The same ReferenceKey string is used both as the provider key and as the cache key
            // passed to TreeElementProvider.Update.
            refProvider = new ViewObjectTreeElementProvider(detailsProvider.Physicals.ReferenceKey.ToString());
            refProvider.Register(ReferenceLoaded);
            TreeElementProvider.Update(new CacheKey(typeof(ITreeElement), detailsProvider.Physicals.ReferenceKey.ToString()));
        }

        /// <summary>
        /// Unregisters before handling, so a later load notification does not run
        /// HandleCorrelationMeasurement again through this provider.
        /// </summary>
        private void DetailsLoaded(object sender, EventArgs e)
        {
            detailsProvider.Unregister();
            HandleCorrelationMeasurement();
        }

        /// <summary>
        /// Same pattern as DetailsLoaded, but for the reference element's provider.
        /// </summary>
        private void ReferenceLoaded(object sender, EventArgs e)
        {
            refProvider.Unregister();
            HandleCorrelationMeasurement();
        }

        /// <summary>
        /// vsSums exports the profile sums. Every other mode exports plotArray, together with the
        /// current display and data request.
        /// </summary>
        protected override void DataExportScalar(object obj, EventArgs e)
        {
            DataExport.DataExportScalar(Settings.VsMode == PlotModel.VsModes.vsSums ? profiledata.SumList : plotArray, userDisplay, dataRequest, Settings);
        }

        /// <summary>
        /// Both items are created with the Smoothening handler. Each carries its own SmoothType in
        /// Tag.
        /// </summary>
        protected override void CreateXplorerContextMenuEntries()
        {
            base.CreateXplorerContextMenuEntries();

            cubicInterpolationItemEx = new ToolStripMenuItemEx(TextRepository.Instance.GetText("Plot.Cubic.Text"), Smoothening)
            {
                Tag = PlotModel.SmoothType.cubic
            };
            linearInterpolationItemEx = new ToolStripMenuItemEx(TextRepository.Instance.GetText("Plot.Interpol.Text"), Smoothening)
            {
                Tag = PlotModel.SmoothType.linear
            };
        }

        /// <summary>
        /// The interpolation items are appended after the base context menu entries, cubic first.
        /// </summary>
        protected override void AddItemsPlotXplorerContextMenu()
        {
            base.AddItemsPlotXplorerContextMenu();
            plotXplorerContextMenuStrip.Items.AddRange(new ToolStripItem[] { cubicInterpolationItemEx,  linearInterpolationItemEx });
        }

        /// <summary>
        /// Base handling runs first. The early returns below leave the interpolation items and
        /// e.Cancel as they were.
        /// </summary>
        protected override void PlotXplorerContextMenuStrip_Opening(object sender, CancelEventArgs e)
        {
            base.PlotXplorerContextMenuStrip_Opening(sender, e);

            // Nothing is added when the list is empty or its first entry has no measurement.
            if (Settings.ShowMeasurements.Length == 0 || Settings.ShowMeasurements[0].Measurement == null)
            { 
                return;
            }

            if (Settings.PlotMode == PlotModel.PlotModes.__3D)
            {
                return;//no linear or cubical interpolation in 3D
            }
            // Interpolation is offered only when the mouse is over the plot area and the mode is
            // vsTime or vsSums. Checked mirrors Settings.Smooth, so at most one of the two items
            // is checked.
            linearInterpolationItemEx.Available = mouseHitPlotArea && (Settings.VsMode == PlotModel.VsModes.vsTime || Settings.VsMode == PlotModel.VsModes.vsSums);
            linearInterpolationItemEx.Checked = Settings.Smooth == PlotModel.SmoothType.linear;

            cubicInterpolationItemEx.Available = mouseHitPlotArea && (Settings.VsMode == PlotModel.VsModes.vsTime || Settings.VsMode == PlotModel.VsModes.vsSums);
            cubicInterpolationItemEx.Checked = Settings.Smooth == PlotModel.SmoothType.cubic;


            // Whether the menu opens is decided by CancelXplorerContextMenuOpening, after the
            // items are set up.
            e.Cancel = CancelXplorerContextMenuOpening();
        }
    }
}
