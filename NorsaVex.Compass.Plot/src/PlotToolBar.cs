/*
 * Builds and runs the toolbar of a ChartFX chart for one plot view, keeping its buttons in step
 * with a shared PlotModel. The constructor subscribes to the model's change event and to the
 * chart's internal-command, user-command and resize events. It then appends embedded GIF images to
 * the chart's command images, builds the buttons for the model's current plot mode, and copies the
 * model into their checked states. Clicks on custom buttons go through plot_UserCommand into
 * PlotModel properties or raisePlotModelChanged calls, and listed change events come back through
 * PlotSettingsChangedHandler into updButtons. Print and the 3D rotate commands go through
 * plot_InternalCommand, which keeps the rotation angles in the settings rather than in the chart.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;
using ChartFX.WinForms;
using System.IO;
using System.Reflection;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.DataModel;

namespace NorsaVex.Compass.Plot
{
    using ToolBar = ChartFX.WinForms.ToolBar;
    using Command = ChartFX.WinForms.Command;
    /// <summary>
    /// Owns no toolbar of its own: every button lives in chart1's Commands and ToolBar collections,
    /// and this class only adds, removes and updates entries there by integer command id. ChartFX
    /// CommandId values and plotCommands values are both used as ids in the same collections.
    /// </summary>
    public class PlotToolBar
    {
        #region ---- Private Variablen ------

        /// <summary>
        /// One logger shared by all instances, named after this class.
        /// </summary>
        private static readonly log4net.ILog log =
            log4net.LogManager.GetLogger(typeof(PlotToolBar));

        private ImageList imageListCustomCommands = new ImageList();

        /// <summary>
        /// One slot per plotCommands value, indexed by the enum's integer value; this assumes the
        /// enum values run densely from zero, or the array is too small.
        /// </summary>
        int[] picIndexes = new int[Enum.GetValues(typeof(PlotModel.plotCommands)).Length];

        /// <summary>
        /// Both read and written: updButtons copies its values into button states, and
        /// plot_UserCommand writes clicks back into it. The constructor subscribes to its
        /// PlotModelChanged event, so its change events come back into this toolbar.
        /// </summary>
        private PlotModel settings;

        /// <summary>
        /// The chart whose Commands and ToolBar collections are edited here. Commands is indexed by
        /// int id, and an id missing in the current mode is treated as null by the checks
        /// throughout this class.
        /// </summary>
        private ChartFX.WinForms.Chart chart1;

        /// <summary>
        /// These ids are the matching plotCommands values, because user commands are matched by the
        /// enum while Commands is read by these constants.
        /// </summary>
        const int toggleGridCommand = (int)PlotModel.plotCommands.toggleGridCommand;
        const int toggleSMaxCommand = (int)PlotModel.plotCommands.toggleSMaxCommand;
        const int togglePeakCommand = (int)PlotModel.plotCommands.togglePeakCommand;
        const int toggleLimitCursorCommand = (int)PlotModel.plotCommands.toggleLimitCursorCommand;
        const int toggleCutCursorCommand = (int)PlotModel.plotCommands.toggleCutCursorCommand;
        const int toggleHarmoCursorCommand = (int)PlotModel.plotCommands.toggleHarmoCursorCommand;
        const int toggleSidebandCursorCommand = (int)PlotModel.plotCommands.toggleSidebandCursorCommand;
        const int toggleDeltadiffCursorCommand = (int)PlotModel.plotCommands.toggleDeltadiffCursorCommand;
        const int toggleTrendCursorCommand = (int)PlotModel.plotCommands.toggleTrendCursorCommand;
        const int toggleAutoUpdateCommand = (int)PlotModel.plotCommands.toggleAutoUpdateCommand;
        const int toggleCaptureLiveDataCommand = (int)PlotModel.plotCommands.toggleCaptureLiveDataCommand;
        const int toggleSlowRollCommand = (int)PlotModel.plotCommands.toggleSlowRollCommand;
        const int toggleSubmitModCommand = (int)PlotModel.plotCommands.toggleSubmitModCommand;
        const int toggleAirGapCommand = (int)PlotModel.plotCommands.toggleAirGapCommand;
        const int toggleStatorCommand = (int)PlotModel.plotCommands.toggleStatorCommand;
        /// <summary>
        /// Set to true only by RestorePrintCommand and reset to false each time InitToolBar runs;
        /// PrintEnabled reports it.
        /// </summary>
        private bool printEnabled = false;

        /// <summary>
        /// Toolbar height in pixels that chart_sizeChanged restores when the toolbar has shrunk
        /// below it.
        /// </summary>
        const int minimumHeight = 28;

        #endregion

        #region ---- Constructors -----
         
        /// <summary>
        /// The order of steps matters. Images are appended first so that picIndexes is filled
        /// before the AddCommand calls in InitToolBar read it, and updButtons runs last so the new
        /// buttons start out showing the model's state. Both settings and chart are dereferenced at
        /// once, so neither may be null.
        /// </summary>
        public PlotToolBar(
            PlotModel settings,
            ChartFX.WinForms.Chart chart)
        {
            this.settings = settings;
            // From here on, every raisePlotModelChanged call on this model reaches
            // PlotSettingsChangedHandler, including the calls that plot_UserCommand makes in this
            // class.
            settings.PlotModelChanged += PlotSettingsChangedHandler;
            chart1 = chart;
            // Built-in ids such as Print and the rotate commands are handled in
            // plot_InternalCommand; the custom plotCommands ids added by AddCommand are handled in
            // plot_UserCommand.
            chart1.InternalCommand += plot_InternalCommand;
            chart1.UserCommand += plot_UserCommand;
            // Lets chart_sizeChanged put the toolbar back to its minimum height when the chart is
            // resized.
            chart.SizeChanged += chart_sizeChanged;

            // Walks every plotCommands value, so each enum member gets an image lookup, including
            // members that no mode ever puts on the toolbar.
            foreach (PlotModel.plotCommands curCmdInit in Enum.GetValues(typeof(PlotModel.plotCommands)))
            {
                // Every branch of the switch below assigns this, so the empty start value is never
                // used as a resource name.
                string imgText = string.Empty;

                // The explicit cases cover members whose image file name differs from the member
                // name. For example, toggleAutoUpdateCommand maps to rotateCCW.gif and
                // toggleAirGapCommand maps to MinMaxAvg.gif.
                switch (curCmdInit)
                {
                    case PlotModel.plotCommands.toggleGridCommand:
                        imgText = "NorsaVex.Compass.Plot.Images.gridCommand.gif";
                        break;
                    case PlotModel.plotCommands.toggleSMaxCommand: //  56:
                        imgText = "NorsaVex.Compass.Plot.Images.smaxCommand.gif";
                        break;
                    case PlotModel.plotCommands.togglePeakCommand: //58:
                        imgText = "NorsaVex.Compass.Plot.Images.peakCommand.gif";
                        break;
                    case PlotModel.plotCommands.toggleShowLastValidDataCommand: //30:
                        imgText = "NorsaVex.Compass.Plot.Images.LastValidData.gif";
                        break;
                    case PlotModel.plotCommands.toggleLimitCursorCommand: //31:
                        imgText = "NorsaVex.Compass.Plot.Images.limitCursor.gif";
                        break;
                    case PlotModel.plotCommands.toggleHarmoCursorCommand: //48:
                        imgText = "NorsaVex.Compass.Plot.Images.harmoCursor.gif";
                        break;
                    case PlotModel.plotCommands.toggleSidebandCursorCommand: //50:
                        imgText = "NorsaVex.Compass.Plot.Images.sidebandCursor.gif";
                        break;
                    case PlotModel.plotCommands.toggleDeltadiffCursorCommand: //52:
                        imgText = "NorsaVex.Compass.Plot.Images.deltadiffCursor.gif";
                        break;
                    case PlotModel.plotCommands.toggleTrendCursorCommand: //54:
                        imgText = "NorsaVex.Compass.Plot.Images.trendCursor.gif";
                        break;
                    case PlotModel.plotCommands.toggleAutoUpdateCommand: //  64:
                        imgText = "NorsaVex.Compass.Plot.Images.rotateCCW.gif";
                        break;
                    case PlotModel.plotCommands.threeDVsSpeed: //8:
                        imgText = "NorsaVex.Compass.Plot.Images.vsSpeedCommand.gif";
                        break;
                    case PlotModel.plotCommands.threeDVsTime: //7:
                        imgText = "NorsaVex.Compass.Plot.Images.vsTimeCommand.gif";
                        break;
                    case PlotModel.plotCommands.toggleSubmitModCommand: //62:
                        imgText = "NorsaVex.Compass.Plot.Images.MeasurementOnDemand.gif";
                        break;
                    case PlotModel.plotCommands.showOverlayCommand: //10:
                        imgText = "NorsaVex.Compass.Plot.Images.dualCommand.gif";
                        break;
                    case PlotModel.plotCommands.showMultiCommand: //11:
                        imgText = "NorsaVex.Compass.Plot.Images.dualMultiCommand.gif";
                        break;
                    case PlotModel.plotCommands.showMaxHoldCommand: //76
                        imgText = "NorsaVex.Compass.Plot.Images.MaxHoldMode.gif";
                        break;
                    case PlotModel.plotCommands.showMinHoldCommand: //77
                        imgText = "NorsaVex.Compass.Plot.Images.MinHoldMode.gif";
                        break;
                    case PlotModel.plotCommands.showSingleDisplayCommand: //78
                        imgText = "NorsaVex.Compass.Plot.Images.SingleDisplayMode.gif";
                        break;
                    case PlotModel.plotCommands.toggleAirGapCommand: 
                        imgText = "NorsaVex.Compass.Plot.Images.MinMaxAvg.gif";
                        break;
                    case PlotModel.plotCommands.toggleStatorCommand:
                        imgText = "NorsaVex.Compass.Plot.Images.StatorProfileCommand.gif";
                        break;
                    default:
                        // Unlisted commands look for an image named after the enum member, so
                        // renaming a member silently drops its picture.
                        imgText = "NorsaVex.Compass.Plot.Images." + curCmdInit.ToString() + ".gif";
                        break;
                }
                // Commands with no embedded image keep index 0 in picIndexes, so they show
                // whatever image sits first in the chart's image list.
                Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream(imgText);
                // GetManifestResourceStream returns null when no resource of that name is
                // embedded, so a missing image is skipped rather than raising an exception.
                if (s != null)
                {
                    // The bitmap is handed to the chart's command image list, and the position
                    // AppendImage returns becomes this command's image index.
                    Bitmap picBmp = new Bitmap(s);
                    int pic = chart1.Commands.AppendImage(picBmp);
                    // The slot is the enum's integer value, the same key that AddCommand and the
                    // drop-down handlers use to look up an image.
                    picIndexes[(int)curCmdInit] = pic;
                };
            }
            
            // The capture-live-data button reuses the last-valid-data image; this must run after
            // the loop so the source index is already filled.
            picIndexes[(int)PlotModel.plotCommands.toggleCaptureLiveDataCommand] = picIndexes[(int)PlotModel.plotCommands.toggleShowLastValidDataCommand];
            //INSTANTMODE
            picIndexes[(int)PlotModel.plotCommands.showOverlayLightCommand] = picIndexes[(int)PlotModel.plotCommands.showOverlayInstantCommand];
            // The light-model overlay and multi buttons reuse the instant-mode overlay and multi
            // images. Like the capture copy above, this works only after the loop has filled the
            // source slots.
            picIndexes[(int)PlotModel.plotCommands.showMultiLightCommand] = picIndexes[(int)PlotModel.plotCommands.showMultiInstantCommand];
                        
            // InitToolBar runs nowhere else in this class, so the set of buttons stays fixed to
            // the mode at construction. Later plot-mode changes made through the buttons only
            // change checked states, through updButtons.
            InitToolBar(settings.PlotMode);

            // Copies the model's current values into the buttons just added, since AddCommand
            // leaves each one in ChartFX's default checked state.
            updButtons();
        }

        #endregion

        #region ------  Public Functions --------

        /// <summary>
        /// Does nothing when the current mode has no vsLog button. Unlike EnableVsTimeCommand, it
        /// does not refresh the other buttons afterwards.
        /// </summary>
        public void EnableLogCommand(bool enable)
        {
            if (chart1.Commands[(int)PlotModel.plotCommands.vsLog] != null)
            {
                chart1.Commands[(int)PlotModel.plotCommands.vsLog].Enabled = enable;
            }
        }
        /// <summary>
        /// Refreshes all buttons after the change, and only when the vsTime button exists in the
        /// current mode.
        /// </summary>
        public void EnableVsTimeCommand(bool enable)
        {
            if (chart1.Commands[(int)PlotModel.plotCommands.vsTime] != null)
            {
                chart1.Commands[(int)PlotModel.plotCommands.vsTime].Enabled = enable;
                updButtons();
            }
        }
        /// <summary>
        /// Null-checked because only some modes add the limit cursor; live-run, torsional and hydro
        /// modes do not.
        /// </summary>
        public void EnableLimitCursorCommand(bool enable)
        {
            if (chart1.Commands[toggleLimitCursorCommand] != null)
            {
                chart1.Commands[toggleLimitCursorCommand].Enabled = enable;
                updButtons();
            }
        }
        /// <summary>
        /// Has no null check, so it may be called only in the displayMeas_ modes that InitToolBar
        /// gives a cut cursor button; in other modes the indexer yields no command to set.
        /// </summary>
        public void EnableCutCursorCommand(bool enable)
        {
            chart1.Commands[toggleCutCursorCommand].Enabled = enable;
        }

        /// <summary>
        /// Has no null check; the harmonic cursor button exists only in the displayMeas_
        /// multi-chart, PSD, time-wave, orbit, Campbell and waterfall modes.
        /// </summary>
        public void EnableHarmoCursorCommand(bool enable)
        {
            chart1.Commands[toggleHarmoCursorCommand].Enabled = enable;
        }
        /// <summary>
        /// Has no null check; the sideband cursor button exists only in the same displayMeas_ group
        /// as the harmonic cursor.
        /// </summary>
        public void EnableSidebandCursorCommand(bool enable)
        {
            chart1.Commands[toggleSidebandCursorCommand].Enabled = enable;
        }
        /// <summary>
        /// Has no null check; the delta-diff cursor is added in the instant, displayMeas_,
        /// XY-compare, vector, torsional and light-model modes, but not in the others.
        /// </summary>
        public void EnableDeltadiffCursorCommand(bool enable)
        {
            chart1.Commands[toggleDeltadiffCursorCommand].Enabled = enable;
        }
        /// <summary>
        /// Has no null check; the trend cursor is added only in the instant, airgap, light-model
        /// and hydro modes.
        /// </summary>
        public void EnableTrendCursorCommand(bool enable)
        {
            chart1.Commands[toggleTrendCursorCommand].Enabled = enable;
        }

        /// <summary>
        /// Acts on the Zoom command in Commands. InitToolBar takes Zoom off the toolbar, and
        /// RemoveCommand touches only the toolbar, never Commands.
        /// </summary>
        public void EnableZoomCommand(bool enable)
        {
            chart1.Commands[(int)ChartFX.WinForms.CommandId.Zoom].Enabled = enable;
        }
        public void EnableCampbellCommand(bool enable)
        {
            // The campbell button is addressed by the bare id 38, not by an enum member.
            chart1.Commands[38].Enabled = enable;
        }
        /// <summary>
        /// Calls updButtons afterwards because that method shows threeDVsTime as checked only while
        /// it is enabled, so its checked state has to be worked out again here.
        /// </summary>
        public void EnableThreeDVsTimeCommand(bool enable)
        {
            chart1.Commands[(int)PlotModel.plotCommands.threeDVsTime].Enabled = enable;
            updButtons();
        }
        /// <summary>
        /// Calls updButtons for the same reason as EnableThreeDVsTimeCommand: the checked state of
        /// threeDVsSpeed depends on its Enabled flag.
        /// </summary>
        public void EnableThreeDVsSpeedCommand(bool enable)
        {
            chart1.Commands[(int)PlotModel.plotCommands.threeDVsSpeed].Enabled = enable;
            updButtons();
        }
        /// <summary>
        /// Has no null check; the capture button exists only in the three live-run modes.
        /// </summary>
        public void EnableCaptureLiveDataCommand(bool enable)
        {
            chart1.Commands[toggleCaptureLiveDataCommand].Enabled = enable;
        }

        /// <summary>
        /// Has no null check; the slow-roll button exists only in the XY-compare and vector modes.
        /// </summary>
        public void EnableSlowRollCommand(bool enable)
        {
            chart1.Commands[toggleSlowRollCommand].Enabled = enable;
        }
        /// <summary>
        /// Null-checked because the overlay multi-chart, trend, overlay PSD and time-wave,
        /// peak-to-peak and live-run modes have no submit-mod button.
        /// </summary>
        public void EnableMeasurementOnDemandCommand(bool enable)
        {
            if (chart1.Commands[toggleSubmitModCommand] != null)
                chart1.Commands[toggleSubmitModCommand].Enabled = enable;
        }

        /// <summary>
        /// Null-checked because the live-run modes remove the auto-update button.
        /// </summary>
        public void EnableLiveUpdateCommand(bool enable)
        {
            if (chart1.Commands[toggleAutoUpdateCommand] != null)
                chart1.Commands[toggleAutoUpdateCommand].Enabled = enable;
        }

        /// <summary>
        /// Null-checked because the live-run modes have no last-valid-data button.
        /// </summary>
        public void EnableLastValidDataCommand(bool enable)
        {
            if (chart1.Commands[(int)PlotModel.plotCommands.toggleShowLastValidDataCommand] != null)
                chart1.Commands[(int)PlotModel.plotCommands.toggleShowLastValidDataCommand].Enabled = enable;
        }

        /// <summary>
        /// Clears only the button and tells the model nothing. It has no null check, so the current
        /// mode must be one that adds the submit-mod button.
        /// </summary>
        public void UncheckMeasurementOnDemandChecked()
        {
            chart1.Commands[toggleSubmitModCommand].Checked = false;
        }
      

        /// <summary>
        /// Clears only the button and raises no event. updButtons never sets this button, so it
        /// stays cleared until the user clicks it again.
        /// </summary>
        public void UncheckDisplayLastValidData()
        {
            if (chart1.Commands[(int)PlotModel.plotCommands.toggleShowLastValidDataCommand] != null)
                chart1.Commands[(int)PlotModel.plotCommands.toggleShowLastValidDataCommand].Checked = false;

        }

        /// <summary>
        /// Does nothing when the state already matches, so no change event is raised twice for the
        /// same state.
        /// </summary>
        public void ToggleAutoUpdate(bool enabled)
        {
            if (settings.LiveUpdateActive == enabled)
                return;

            settings.LiveUpdateActive = enabled;
            // Switching off is announced as toggleStopUpdateCommand rather than the auto-update
            // command.
            var cmd = enabled
                       ? PlotModel.plotCommands.toggleAutoUpdateCommand
                       : PlotModel.plotCommands.toggleStopUpdateCommand;
            // Neither toggleAutoUpdateCommand nor toggleStopUpdateCommand is in
            // PlotSettingsChangedHandler's list, so the updButtons call below is what brings the
            // button in line with LiveUpdateActive.
            settings.raisePlotModelChanged(cmd);

            updButtons();
        }

        /// <summary>
        /// Swaps the copy button for ChartFX's own Print at the toolbar's front; the print click is
        /// still routed to copyBitmapCommand in plot_InternalCommand.
        /// </summary>
        public void RestorePrintCommand()
        {
            // The int overload removes the first toolbar item with the copy id, and the insert at
            // position 0 puts Print at the front. Nothing checks for an existing Print item, so
            // each call inserts another.
            RemoveCommand((int)PlotModel.plotCommands.copyDocuCommand);
            chart1.ToolBar.Insert(0, new ToolBarItem((ChartFX.WinForms.CommandId.Print)));
            printEnabled = true;
        }
        /// <summary>
        /// True only after RestorePrintCommand has run; InitToolBar resets it.
        /// </summary>
        public bool PrintEnabled()
        {
            return printEnabled;
        }

        #endregion
        
        #region ----- Private Functions -------
        /// <summary>
        /// Rebuilds the toolbar for one plot mode. Built-in ChartFX buttons and all separators are
        /// stripped first, then copy and live-update buttons always lead; print is off until
        /// RestorePrintCommand is called.
        /// </summary>
        private void InitToolBar(PlotModel.PlotModes mode)
        {
            // Takes ChartFX's default items off the toolbar by id. Each RemoveCommand call removes
            // only the first matching item, and the commands themselves stay in Commands.
            RemoveCommand((int)ChartFX.WinForms.CommandId.Zoom);
            RemoveCommand((int)ChartFX.WinForms.CommandId.RotatedView);
            RemoveCommand((int)ChartFX.WinForms.CommandId.ZoomOut);
            RemoveCommand((int)ChartFX.WinForms.CommandId.VScrollBar);
            RemoveCommand((int)ChartFX.WinForms.CommandId.HScrollBarContiguous);
            RemoveCommand((int)ChartFX.WinForms.CommandId.Orthogonal);
            RemoveCommand((int)ChartFX.WinForms.CommandId.ScrollLeft);
            RemoveCommand((int)ChartFX.WinForms.CommandId.HScrollBar);
            RemoveCommand((int)ChartFX.WinForms.CommandId.Center);
            RemoveCommand((int)ChartFX.WinForms.CommandId.ScrollDown);
            RemoveCommand((int)ChartFX.WinForms.CommandId.Normal);
            RemoveCommand((int)ChartFX.WinForms.CommandId.ScrollRight);
            RemoveCommand((int)ChartFX.WinForms.CommandId.RotatedViewY);
            RemoveCommand((int)ChartFX.WinForms.CommandId.Print);
            RemoveCommand((int)ChartFX.WinForms.CommandId.ExportAs);
            RemoveCommand((int)ChartFX.WinForms.CommandId.ScrollUp);
            RemoveCommand((int)ChartFX.WinForms.CommandId.RotatedViewX);

            // Clears the separators among the default items, so the separators added below are the
            // only ones left.
            RemoveSeparators();

            // AddCommand always appends at the end, so copy and live-update come first and each
            // mode's buttons follow in the order of their calls below.
            AddCommand(PlotModel.plotCommands.copyDocuCommand, TextRepository.Instance.GetText("ViewObjects.CopyDocu.Text"), CommandStyles.Button);
            AddCommand(PlotModel.plotCommands.toggleAutoUpdateCommand, TextRepository.Instance.GetText("Plot.ToggleLiveDisplay.Text"), CommandStyles.Button);
            // Print is restored only by an explicit RestorePrintCommand after this rebuild.
            printEnabled = false;

            // A mode without a case here gets only the copy and live-update buttons, because the
            // switch has no default.
            switch (mode)
            {
                // Instant and airgap modes: scale, x-axis and plot-mode buttons, then the 3D
                // rotate group, grid, and the limit, delta-diff and trend cursors. The overlay,
                // multi and 3D buttons set PlotMode to one of this case's own modes, so all three
                // choices share this button set.
                case PlotModel.PlotModes.displayInstantMeas_MultiChartMode:
                case PlotModel.PlotModes.displayInstantMeas_PSDMode:
                case PlotModel.PlotModes.displayInstantMeas_TimeWaveMode:      
                case PlotModel.PlotModes.Airgap:
                    AddSeparator();
                    AddCommand(PlotModel.plotCommands.vsLin, TextRepository.Instance.GetText("Plot.LinCommand.Text"), CommandStyles.Button);
                    AddCommand(PlotModel.plotCommands.vsLog, TextRepository.Instance.GetText("Plot.LogCommand.Text"), CommandStyles.Button);                    
                    AddSeparator();
                    AddCommand(PlotModel.plotCommands.vsTime, TextRepository.Instance.GetText("Plot.VsTimeCommand.Text"), CommandStyles.Button);
                    AddCommand(PlotModel.plotCommands.vsScalar, TextRepository.Instance.GetText("Plot.VsScalar.Text"), CommandStyles.Button);
                    AddCommand(PlotModel.plotCommands.toggleShowLastValidDataCommand, TextRepository.Instance.GetText("Plot.ToggleValidDataCommand.Text"), CommandStyles.Button);

                    AddCommand(PlotModel.plotCommands.toggleSubmitModCommand, TextRepository.Instance.GetText("Plot.MeasurementOnDemandCommand.Text"), CommandStyles.Button);
                    AddSeparator();
                    AddCommand(PlotModel.plotCommands.showOverlayInstantCommand, TextRepository.Instance.GetText("Plot.OverlayCommand.Text"), CommandStyles.Button);
                    AddCommand(PlotModel.plotCommands.showMultiInstantCommand, TextRepository.Instance.GetText("Plot.MultiCommand.Text"), CommandStyles.Button);
                    AddCommand(PlotModel.plotCommands.show3DCommand, TextRepository.Instance.GetText("Plot.3DCommand.Text"), CommandStyles.Button);
                    AddSeparator();
                    // These three use the CommandId overload, which sets only the text and keeps
                    // ChartFX's own image for each built-in command.
                    AddCommand(ChartFX.WinForms.CommandId.RotatedView, TextRepository.Instance.GetText("Plot.View3DCommand.Text"));
                    AddCommand(ChartFX.WinForms.CommandId.RotatedViewY, TextRepository.Instance.GetText("Plot.RotateXCommand.Text"));
                    AddCommand(ChartFX.WinForms.CommandId.RotatedViewX, TextRepository.Instance.GetText("Plot.RotateYCommand.Text"));
                    AddSeparator();
                    
                    AddCommand(PlotModel.plotCommands.toggleGridCommand, TextRepository.Instance.GetText("Plot.ToggleGridCommand.Text"), CommandStyles.Button);
                    AddSeparator();
                    AddCommand(PlotModel.plotCommands.toggleLimitCursorCommand, TextRepository.Instance.GetText("Plot.ToggleLimitCursorCommand.Text"), CommandStyles.Button);
                    AddCommand(PlotModel.plotCommands.toggleDeltadiffCursorCommand, TextRepository.Instance.GetText("Plot.ToggleDeltaDiffCursorCommand.Text"), CommandStyles.Button);
                    AddCommand(PlotModel.plotCommands.toggleTrendCursorCommand, TextRepository.Instance.GetText("Plot.ToggleTrendCursorCommand.Text"), CommandStyles.Button);
                    break;

                // Measurement modes get the richest toolbar: the single, waterfall and Campbell
                // drop-down, 3D vs time and speed, every cursor, and the compression drop-down.
                case PlotModel.PlotModes.displayMeas_MultiChartMode:
                case PlotModel.PlotModes.displayMeas_PSDMode:
                case PlotModel.PlotModes.displayMeas_TimeWaveMode:
                case PlotModel.PlotModes.displayMeas_OrbitMode:
                case PlotModel.PlotModes.displayMeas_Campbell:
                case PlotModel.PlotModes.displayMeas_WaterfallMode:
                    AddSeparator();
                    AddCommand(PlotModel.plotCommands.vsLin, TextRepository.Instance.GetText("Plot.LinCommand.Text"), CommandStyles.Button);
                    AddCommand(PlotModel.plotCommands.vsLog, TextRepository.Instance.GetText("Plot.LogCommand.Text"), CommandStyles.Button);                                     
                    AddSeparator();
                    AddCommand(PlotModel.plotCommands.toggleShowLastValidDataCommand, TextRepository.Instance.GetText("Plot.ToggleValidDataCommand.Text"), CommandStyles.Button);
                    AddCommand(PlotModel.plotCommands.toggleSubmitModCommand, TextRepository.Instance.GetText("Plot.MeasurementOnDemandCommand.Text"), CommandStyles.Button);
                    AddSeparator();
                    // These pairs become the drop-down's subitems. Their order here is the
                    // SubCommands order that GetSelectedSubCommand indexes into.
                    KeyValuePair<PlotModel.plotCommands, string>[] subcmds = 
                        {
                            new KeyValuePair<PlotModel.plotCommands, string>(PlotModel.plotCommands.showSingleChartCommand, TextRepository.Instance.GetText("Plot.SingleCommand.Text")), 
                            new KeyValuePair<PlotModel.plotCommands, string>(PlotModel.plotCommands.showWaterFallCommand, TextRepository.Instance.GetText("Plot.WaterFallCommand.Text")), 
                            new KeyValuePair<PlotModel.plotCommands, string>(PlotModel.plotCommands.submSingleChart_CampbellCommand, TextRepository.Instance.GetText("Plot.CampbellCommand.Text")) 
                        };
                    // The container starts with empty text. updButtons later copies the image and
                    // text of the chosen subitem onto it, so the drop-down shows the current
                    // choice.
                    AddCommand(PlotModel.plotCommands.cmdContainer, string.Empty, CommandStyles.Drop, subcmds);
                    AddSeparator();
                    AddCommand(PlotModel.plotCommands.threeDVsTime, TextRepository.Instance.GetText("Plot.ThreeDVsTimeCommand.Text"), CommandStyles.Button);
                    AddCommand(PlotModel.plotCommands.threeDVsSpeed, TextRepository.Instance.GetText("Plot.ThreeDVsSpeedCommand.Text"), CommandStyles.Button);
                    AddSeparator();
                    AddCommand(ChartFX.WinForms.CommandId.RotatedView, TextRepository.Instance.GetText("Plot.View3DCommand.Text"));
                    AddCommand(ChartFX.WinForms.CommandId.RotatedViewY, TextRepository.Instance.GetText("Plot.RotateXCommand.Text"));
                    AddCommand(ChartFX.WinForms.CommandId.RotatedViewX, TextRepository.Instance.GetText("Plot.RotateYCommand.Text"));
                    AddSeparator();
                    AddCommand(PlotModel.plotCommands.toggleGridCommand, TextRepository.Instance.GetText("Plot.ToggleGridCommand.Text"), CommandStyles.Button);
                    AddSeparator();
                    AddCommand(PlotModel.plotCommands.toggleLimitCursorCommand, TextRepository.Instance.GetText("Plot.ToggleLimitCursorCommand.Text"), CommandStyles.Button);
                    AddCommand(PlotModel.plotCommands.toggleCutCursorCommand, TextRepository.Instance.GetText("Plot.ToggleCutCursorCommand.Text"), CommandStyles.Button);
                    AddCommand(PlotModel.plotCommands.toggleHarmoCursorCommand, TextRepository.Instance.GetText("Plot.ToggleHarmoCursorCommand.Text"), CommandStyles.Button);
                    AddCommand(PlotModel.plotCommands.toggleSidebandCursorCommand, TextRepository.Instance.GetText("Plot.ToggleSidebandCursorCommand.Text"), CommandStyles.Button);
                    AddCommand(PlotModel.plotCommands.toggleDeltadiffCursorCommand, TextRepository.Instance.GetText("Plot.ToggleDeltaDiffCursorCommand.Text"), CommandStyles.Button);
                    AddSeparator();
                    // UpdateToolBarForMeasurement may later remove the min-hold or max-hold entry
                    // from this list, depending on the measurement type.
                    KeyValuePair<PlotModel.plotCommands, string>[] subCmds =
                        {
                            new KeyValuePair<PlotModel.plotCommands, string>(PlotModel.plotCommands.showMaxHoldCommand, TextRepository.Instance.GetText("Plot.MaxHoldCompression.Text")), 
                            new KeyValuePair<PlotModel.plotCommands, string>(PlotModel.plotCommands.showMinHoldCommand, TextRepository.Instance.GetText("Plot.MinHoldCompression.Text")), 
                            new KeyValuePair<PlotModel.plotCommands, string>(PlotModel.plotCommands.showSingleDisplayCommand, TextRepository.Instance.GetText("Plot.SingleDisplay.Text")) 
                        };
                    // updButtons enables or disables this drop-down according to whether the plot
                    // mode is waterfall, Campbell or something else.
                    AddCommand(PlotModel.plotCommands.cmdCompressionContainer, string.Empty, CommandStyles.Drop, subCmds);
                    break;

                // The overlay multi-chart mode has no submit-mod, 3D or cursor buttons apart from
                // the limit cursor, and adds dot and join for the XY drawing style.
                case PlotModel.PlotModes.displayMeas_Overlay_MultiChartMode:
                    AddSeparator();
                    AddCommand(PlotModel.plotCommands.vsLin, TextRepository.Instance.GetText("Plot.LinCommand.Text"), CommandStyles.Button);
                    AddCommand(PlotModel.plotCommands.vsLog, TextRepository.Instance.GetText("Plot.LogCommand.Text"), CommandStyles.Button);
                    AddSeparator();
                    AddCommand(PlotModel.plotCommands.vsTime, TextRepository.Instance.GetText("Plot.VsTimeCommand.Text"), CommandStyles.Button);
                    AddCommand(PlotModel.plotCommands.vsScalar, TextRepository.Instance.GetText("Plot.VsScalar.Text"), CommandStyles.Button);
                    AddCommand(PlotModel.plotCommands.toggleShowLastValidDataCommand, TextRepository.Instance.GetText("Plot.ToggleValidDataCommand.Text"), CommandStyles.Button);
                    AddSeparator();
                    AddCommand(PlotModel.plotCommands.toggleGridCommand, TextRepository.Instance.GetText("Plot.ToggleGridCommand.Text"), CommandStyles.Button);
                    AddSeparator();
                    AddCommand(PlotModel.plotCommands.toggleLimitCursorCommand, TextRepository.Instance.GetText("Plot.ToggleLimitCursorCommand.Text"), CommandStyles.Button);
                    AddSeparator();
                    AddCommand(PlotModel.plotCommands.dotCommand, TextRepository.Instance.GetText("Plot.DotCommand.Text"), CommandStyles.Button);
                    AddCommand(PlotModel.plotCommands.joinCommand, TextRepository.Instance.GetText("Plot.JoinCommand.Text"), CommandStyles.Button);

                    break;
                // XY-compare and vector are the only modes that add the slow-roll button; they
                // also carry dot and join and the delta-diff cursor.
                case PlotModel.PlotModes.displayXYCompare:
                case PlotModel.PlotModes.Vector:
                    AddSeparator();
                    AddCommand(PlotModel.plotCommands.vsLin, TextRepository.Instance.GetText("Plot.LinCommand.Text"), CommandStyles.Button);
                    AddCommand(PlotModel.plotCommands.vsLog, TextRepository.Instance.GetText("Plot.LogCommand.Text"), CommandStyles.Button);
                    AddSeparator();
                    AddCommand(PlotModel.plotCommands.vsTime, TextRepository.Instance.GetText("Plot.VsTimeCommand.Text"), CommandStyles.Button);
                    AddCommand(PlotModel.plotCommands.vsScalar, TextRepository.Instance.GetText("Plot.VsScalar.Text"), CommandStyles.Button);
                    AddCommand(PlotModel.plotCommands.toggleShowLastValidDataCommand, TextRepository.Instance.GetText("Plot.ToggleValidDataCommand.Text"), CommandStyles.Button);
                    AddCommand(PlotModel.plotCommands.toggleSubmitModCommand, TextRepository.Instance.GetText("Plot.MeasurementOnDemandCommand.Text"), CommandStyles.Button);
                    AddSeparator();
                    AddCommand(PlotModel.plotCommands.toggleGridCommand, TextRepository.Instance.GetText("Plot.ToggleGridCommand.Text"), CommandStyles.Button);
                    AddSeparator();
                    AddCommand(PlotModel.plotCommands.toggleLimitCursorCommand, TextRepository.Instance.GetText("Plot.ToggleLimitCursorCommand.Text"), CommandStyles.Button);
                    AddSeparator();
                    AddCommand(PlotModel.plotCommands.dotCommand, TextRepository.Instance.GetText("Plot.DotCommand.Text"), CommandStyles.Button);
                    AddCommand(PlotModel.plotCommands.joinCommand, TextRepository.Instance.GetText("Plot.JoinCommand.Text"), CommandStyles.Button);
                    AddSeparator();
                    AddCommand(PlotModel.plotCommands.toggleDeltadiffCursorCommand, TextRepository.Instance.GetText("Plot.ToggleDeltaDiffCursorCommand.Text"), CommandStyles.Button);
                    AddSeparator();
                    AddCommand(PlotModel.plotCommands.toggleSlowRollCommand, TextRepository.Instance.GetText("Plot.ToggleSlowRollCommand.Text"), CommandStyles.Button);
                    break;

                // The trend mode has no lin and log scale buttons, only the time and scalar x-axis
                // buttons.
                case PlotModel.PlotModes.displayMeas_Trend:
                    AddSeparator();
                    AddCommand(PlotModel.plotCommands.vsTime, TextRepository.Instance.GetText("Plot.VsTimeCommand.Text"), CommandStyles.Button);
                    AddCommand(PlotModel.plotCommands.vsScalar, TextRepository.Instance.GetText("Plot.VsScalar.Text"), CommandStyles.Button);
                    AddSeparator();
                    AddCommand(PlotModel.plotCommands.toggleShowLastValidDataCommand, TextRepository.Instance.GetText("Plot.ToggleValidDataCommand.Text"), CommandStyles.Button);
                    AddSeparator();
                    AddCommand(PlotModel.plotCommands.toggleGridCommand, TextRepository.Instance.GetText("Plot.ToggleGridCommand.Text"), CommandStyles.Button);
                    AddSeparator();

                    AddCommand(PlotModel.plotCommands.toggleLimitCursorCommand, TextRepository.Instance.GetText("Plot.ToggleLimitCursorCommand.Text"), CommandStyles.Button);
                    AddSeparator();
                    AddCommand(PlotModel.plotCommands.dotCommand, TextRepository.Instance.GetText("Plot.DotCommand.Text"), CommandStyles.Button);
                    AddCommand(PlotModel.plotCommands.joinCommand, TextRepository.Instance.GetText("Plot.JoinCommand.Text"), CommandStyles.Button);

                    break;
                // The overlay PSD and time-wave modes share one layout without x-axis or
                // submit-mod buttons.
                case PlotModel.PlotModes.displayMeas_Overlay_PSDMode:
                case PlotModel.PlotModes.displayMeas_Overlay_TimeWaveMode:
                    AddSeparator();
                    AddCommand(PlotModel.plotCommands.vsLin, TextRepository.Instance.GetText("Plot.LinCommand.Text"), CommandStyles.Button);
                    AddCommand(PlotModel.plotCommands.vsLog, TextRepository.Instance.GetText("Plot.LogCommand.Text"), CommandStyles.Button);
                    AddSeparator();
                    AddCommand(PlotModel.plotCommands.toggleShowLastValidDataCommand, TextRepository.Instance.GetText("Plot.ToggleValidDataCommand.Text"), CommandStyles.Button);
                    AddSeparator();
                    AddCommand(PlotModel.plotCommands.toggleGridCommand, TextRepository.Instance.GetText("Plot.ToggleGridCommand.Text"), CommandStyles.Button);
                    AddSeparator();
                    AddCommand(PlotModel.plotCommands.toggleLimitCursorCommand, TextRepository.Instance.GetText("Plot.ToggleLimitCursorCommand.Text"), CommandStyles.Button);
                    AddSeparator();
                    AddCommand(PlotModel.plotCommands.dotCommand, TextRepository.Instance.GetText("Plot.DotCommand.Text"), CommandStyles.Button);
                    AddCommand(PlotModel.plotCommands.joinCommand, TextRepository.Instance.GetText("Plot.JoinCommand.Text"), CommandStyles.Button);
                    break;
                // The overlay and multi buttons here switch PlotMode between exactly these two
                // modes, as plot_UserCommand shows, so both choices share this button list.
                case PlotModel.PlotModes.displayMeas_Torsional:
                case PlotModel.PlotModes.displayMeas_TorsionalMulti:
                    AddSeparator();
                    AddCommand(PlotModel.plotCommands.toggleShowLastValidDataCommand, TextRepository.Instance.GetText("Plot.ToggleValidDataCommand.Text"), CommandStyles.Button);
                    AddCommand(PlotModel.plotCommands.toggleSubmitModCommand, TextRepository.Instance.GetText("Plot.MeasurementOnDemandCommand.Text"), CommandStyles.Button);
                    AddCommand(PlotModel.plotCommands.toggleGridCommand, TextRepository.Instance.GetText("Plot.ToggleGridCommand.Text"), CommandStyles.Button);
                    AddSeparator();
                    AddCommand(PlotModel.plotCommands.toggleSMaxCommand, TextRepository.Instance.GetText("Plot.ToggleSMaxCommand.Text"), CommandStyles.Button);
                    AddCommand(PlotModel.plotCommands.togglePeakCommand, TextRepository.Instance.GetText("Plot.TogglePeakCommand.Text"), CommandStyles.Button);
                    AddCommand(PlotModel.plotCommands.toggleDeltadiffCursorCommand, TextRepository.Instance.GetText("Plot.ToggleDeltaDiffCursorCommand.Text"), CommandStyles.Button);
                    AddSeparator();
                    AddCommand(PlotModel.plotCommands.showOverlayCommand, TextRepository.Instance.GetText("Plot.OverlayCommand.Text"), CommandStyles.Button);
                    AddCommand(PlotModel.plotCommands.showMultiCommand, TextRepository.Instance.GetText("Plot.MultiCommand.Text"), CommandStyles.Button);

                    break;
                // The instant torsional mode keeps the S-max and peak toggles but has no overlay
                // or multi switch.
                case PlotModel.PlotModes.displayInstantMeas_Torsional:
                    AddSeparator();
                    AddCommand(PlotModel.plotCommands.vsLin, TextRepository.Instance.GetText("Plot.LinCommand.Text"), CommandStyles.Button);
                    AddCommand(PlotModel.plotCommands.vsLog, TextRepository.Instance.GetText("Plot.LogCommand.Text"), CommandStyles.Button);
                    AddSeparator();
                    AddCommand(PlotModel.plotCommands.toggleShowLastValidDataCommand, TextRepository.Instance.GetText("Plot.ToggleValidDataCommand.Text"), CommandStyles.Button);
                    AddCommand(PlotModel.plotCommands.toggleSubmitModCommand, TextRepository.Instance.GetText("Plot.MeasurementOnDemandCommand.Text"), CommandStyles.Button);
                    AddSeparator();
                    AddCommand(PlotModel.plotCommands.toggleGridCommand, TextRepository.Instance.GetText("Plot.ToggleGridCommand.Text"), CommandStyles.Button);
                    AddSeparator();
                    AddCommand(PlotModel.plotCommands.toggleSMaxCommand, TextRepository.Instance.GetText("Plot.ToggleSMaxCommand.Text"), CommandStyles.Button);
                    AddCommand(PlotModel.plotCommands.togglePeakCommand, TextRepository.Instance.GetText("Plot.TogglePeakCommand.Text"), CommandStyles.Button);
                    break;
                // The peak-to-peak mode gets scale, last-valid-data and grid only.
                case PlotModel.PlotModes.displayMeas_Peak2Peak:
                    AddSeparator();
                    AddCommand(PlotModel.plotCommands.vsLin, TextRepository.Instance.GetText("Plot.LinCommand.Text"), CommandStyles.Button);
                    AddCommand(PlotModel.plotCommands.vsLog, TextRepository.Instance.GetText("Plot.LogCommand.Text"), CommandStyles.Button);
                    AddSeparator();
                    AddCommand(PlotModel.plotCommands.toggleShowLastValidDataCommand, TextRepository.Instance.GetText("Plot.ToggleValidDataCommand.Text"), CommandStyles.Button);
                    AddCommand(PlotModel.plotCommands.toggleGridCommand, TextRepository.Instance.GetText("Plot.ToggleGridCommand.Text"), CommandStyles.Button);
                    break;

                // Live-run modes drop even the leading copy and live-update buttons and keep only
                // the capture button.
                case PlotModel.PlotModes.displayLiveRun1_3:
                case PlotModel.PlotModes.displayLiveRun1_2:
                case PlotModel.PlotModes.displayLiveRun3_4:
                    RemoveCommand((int)PlotModel.plotCommands.copyDocuCommand);

                    RemoveCommand(toggleAutoUpdateCommand);
                    RemoveCommand(ChartFX.WinForms.CommandId.Print);
                    RemoveCommand(ChartFX.WinForms.CommandId.RotatedView);
                    RemoveCommand(ChartFX.WinForms.CommandId.RotatedViewY);
                    RemoveCommand(ChartFX.WinForms.CommandId.RotatedViewX);
                    RemoveSeparators();

                    // The capture button is the only item these modes add after the removals
                    // above.
                    AddCommand(PlotModel.plotCommands.toggleCaptureLiveDataCommand, TextRepository.Instance.GetText("Plot.ToggleNewOnlineMeasCapture.Text"), CommandStyles.Button);

                    break;
                // The two light-model modes switch between each other through
                // showOverlayLightCommand and showMultiLightCommand, so they share one layout.
                case PlotModel.PlotModes.displayInstantMeas_LightModelMinMaxAvgMode:
                case PlotModel.PlotModes.displayInstantMeas_LightModelOverlayMode:
                    AddSeparator();
                    AddCommand(PlotModel.plotCommands.toggleShowLastValidDataCommand, TextRepository.Instance.GetText("Plot.ToggleValidDataCommand.Text"), CommandStyles.Button);
                    AddCommand(PlotModel.plotCommands.toggleSubmitModCommand, TextRepository.Instance.GetText("Plot.MeasurementOnDemandCommand.Text"), CommandStyles.Button);
                    AddSeparator();
                    AddCommand(PlotModel.plotCommands.showOverlayLightCommand, TextRepository.Instance.GetText("Plot.OverlayCommand.Text"), CommandStyles.Button);
                    AddCommand(PlotModel.plotCommands.showMultiLightCommand, TextRepository.Instance.GetText("Plot.MultiCommand.Text"), CommandStyles.Button);
                    AddSeparator();
                    AddCommand(PlotModel.plotCommands.toggleGridCommand, TextRepository.Instance.GetText("Plot.ToggleGridCommand.Text"), CommandStyles.Button);
                    AddSeparator();
                    AddCommand(PlotModel.plotCommands.toggleLimitCursorCommand, TextRepository.Instance.GetText("Plot.ToggleLimitCursorCommand.Text"), CommandStyles.Button);
                    AddCommand(PlotModel.plotCommands.toggleDeltadiffCursorCommand, TextRepository.Instance.GetText("Plot.ToggleDeltaDiffCursorCommand.Text"), CommandStyles.Button);
                    AddCommand(PlotModel.plotCommands.toggleTrendCursorCommand, TextRepository.Instance.GetText("Plot.ToggleTrendCursorCommand.Text"), CommandStyles.Button);
                    AddCommand(PlotModel.plotCommands.dotCommand, TextRepository.Instance.GetText("Plot.DotCommand.Text"), CommandStyles.Button);
                    AddCommand(PlotModel.plotCommands.joinCommand, TextRepository.Instance.GetText("Plot.JoinCommand.Text"), CommandStyles.Button);

                    break;

                // The four hydro modes share the last-valid-data, submit-mod, air-gap, trend and
                // compression items and differ only in the stator button handled below.
                case PlotModel.PlotModes.displayHydroAC:
                case PlotModel.PlotModes.displayHydroDC:
                case PlotModel.PlotModes.displayHydroDCStacked:
                case PlotModel.PlotModes.displayHydroEccentricity:
                    AddSeparator();
                    AddCommand(PlotModel.plotCommands.toggleShowLastValidDataCommand, TextRepository.Instance.GetText("Plot.ToggleValidDataCommand.Text"), CommandStyles.Button);
                    AddCommand(PlotModel.plotCommands.toggleSubmitModCommand, TextRepository.Instance.GetText("Plot.MeasurementOnDemandCommand.Text"), CommandStyles.Button);
                    AddSeparator();
                    AddCommand(PlotModel.plotCommands.toggleAirGapCommand, TextRepository.Instance.GetText("Plot.ToggleAirGapCommand.Text"), CommandStyles.Button);
                    AddSeparator();
                    // Hydro AC and DC share one stator command id with different labels; the
                    // stacked and eccentricity modes get no stator button.
                    if (mode.Equals(PlotModel.PlotModes.displayHydroAC))
                    {
                        AddCommand(PlotModel.plotCommands.toggleStatorCommand, TextRepository.Instance.GetText("Plot.ToggleStatorCommand.Text"), CommandStyles.Button);
                        AddSeparator();
                    }
                    if (mode.Equals(PlotModel.PlotModes.displayHydroDC))
                    {
                        AddCommand(PlotModel.plotCommands.toggleStatorCommand, TextRepository.Instance.GetText("Plot.TogglerRunnerHousingCommand.Text"), CommandStyles.Button);
                        AddSeparator();
                    }
                    // The hydro modes reuse the trend cursor id, but with a hydro-specific label.
                    AddCommand(PlotModel.plotCommands.toggleTrendCursorCommand, TextRepository.Instance.GetText("Plot.Hydro.Trend.Text"), CommandStyles.Button);
                    AddSeparator();
                    KeyValuePair<PlotModel.plotCommands, string>[] subCommands =
                        {
                            new KeyValuePair<PlotModel.plotCommands, string>(PlotModel.plotCommands.showMaxHoldCommand, TextRepository.Instance.GetText("Plot.MaxHoldCompression.Text")), 
                            new KeyValuePair<PlotModel.plotCommands, string>(PlotModel.plotCommands.showMinHoldCommand, TextRepository.Instance.GetText("Plot.MinHoldCompression.Text")), 
                            new KeyValuePair<PlotModel.plotCommands, string>(PlotModel.plotCommands.showSingleDisplayCommand, TextRepository.Instance.GetText("Plot.SingleDisplay.Text")) 
                        };
                    // Unlike the other compression drop-down, this one gets a fixed English label.
                    AddCommand(PlotModel.plotCommands.cmdCompressionContainer, "Compression", CommandStyles.Drop, subCommands);
                    break;
            }



        }

        /// <summary>
        /// Only the listed commands refresh the buttons; any other change event, such as
        /// compression or submit-mod, leaves them untouched.
        /// </summary>
        private void PlotSettingsChangedHandler(PlotModel.plotCommands cmd)
        {
            switch (cmd)
            {
                case PlotModel.plotCommands.vsLin:
                case PlotModel.plotCommands.vsLog:
                case PlotModel.plotCommands.vsTime:
                case PlotModel.plotCommands.vsSpeed:
                case PlotModel.plotCommands.vsScalar:
                case PlotModel.plotCommands.threeDVsTime:
                case PlotModel.plotCommands.threeDVsSpeed:
                case PlotModel.plotCommands.showSingleChartCommand:
                case PlotModel.plotCommands.showOverlayCommand:
                case PlotModel.plotCommands.showMultiCommand:
                case PlotModel.plotCommands.dualCommand:
                case PlotModel.plotCommands.dualMultiCommand:
                case PlotModel.plotCommands.showWaterFallCommand:
                case PlotModel.plotCommands.showOverlayInstantCommand:
                case PlotModel.plotCommands.showMultiInstantCommand:
                case PlotModel.plotCommands.show3DCommand:
                case PlotModel.plotCommands.show3DLightCommand:
                case PlotModel.plotCommands.toggleGridCommand:
                case PlotModel.plotCommands.toggleShowLastValidDataCommand:
                case PlotModel.plotCommands.toggleLimitCursorCommand:
                case PlotModel.plotCommands.submSingleChart_CampbellCommand:
                case PlotModel.plotCommands.dotCommand:
                case PlotModel.plotCommands.joinCommand:
                case PlotModel.plotCommands.copyDocuCommand:
                case PlotModel.plotCommands.toggleHarmoCursorCommand:
                case PlotModel.plotCommands.toggleSidebandCursorCommand:
                case PlotModel.plotCommands.toggleDeltadiffCursorCommand:
                case PlotModel.plotCommands.toggleTrendCursorCommand:
                case PlotModel.plotCommands.toggleSlowRollCommand:
                case PlotModel.plotCommands.toggleSlowRollToggled:
                case PlotModel.plotCommands.toggleCaptureLiveDataCommand:
                case PlotModel.plotCommands.showOverlayCommand_LiveRun:
                case PlotModel.plotCommands.showOverlayLightCommand:
                case PlotModel.plotCommands.showMultiLightCommand:
                case PlotModel.plotCommands.toggleAirGapCommand:
                case PlotModel.plotCommands.toggleHydroEccentricityCommand:
                case PlotModel.plotCommands.toggleStatorCommand:
                case PlotModel.plotCommands.toggleRunnerHousingCommand:                
                    // Any listed event, whether raised elsewhere or by this toolbar's own click
                    // handling, copies the whole model into every button again, not only into the
                    // one named by the event.
                    updButtons();
                    break;
            }
            
        }


        /// <summary>
        /// Toggle buttons are read after ChartFX has flipped their checked state, so the new
        /// Checked value is copied into the settings.
        /// </summary>
        void plot_UserCommand(object sender, ChartFX.WinForms.CommandUIEventArgs e)
        {


            // Ids without a case are ignored. Each case reads a plotCommands value cast to int,
            // which matches the ids registered through AddCommand.
            switch (e.CommandId)
            {
                // Each of the lin and log buttons sets ScaleMode to one value, and updButtons
                // checks exactly one of the pair, so the two act as radio buttons.
                case (int)PlotModel.plotCommands.vsLin:
                    settings.ScaleMode = PlotModel.ScaleModes.Lin;
                    break;
                case (int)PlotModel.plotCommands.vsLog:
                    settings.ScaleMode = PlotModel.ScaleModes.Log;
                    break;
                case (int)PlotModel.plotCommands.vsSpeed:
                    settings.VsMode = PlotModel.VsModes.Speed;
                    break;
                case (int)PlotModel.plotCommands.vsTime:
                    settings.VsMode = PlotModel.VsModes.Time;
                    break;
                case (int)PlotModel.plotCommands.vsScalar:
                    settings.VsMode = PlotModel.VsModes.Scalar;
                    break;

                // Stores the 3D x-axis choice; updButtons then shows it as checked only if that
                // button is enabled.
                case (int)PlotModel.plotCommands.threeDVsTime:
                    settings.ThreeDVsMode = PlotModel.ThreeDVsModes.Time;
                    break;
                case (int)PlotModel.plotCommands.threeDVsSpeed:
                    settings.ThreeDVsMode = PlotModel.ThreeDVsModes.Speed;
                    break;
                // The plot-mode buttons change only settings.PlotMode; the toolbar's set of
                // buttons stays as it was built for the mode at construction.
                case (int)PlotModel.plotCommands.showOverlayCommand:
                    settings.PlotMode = PlotModel.PlotModes.displayMeas_Torsional;
                    break;
                case (int)PlotModel.plotCommands.showMultiCommand:
                    settings.PlotMode = PlotModel.PlotModes.displayMeas_TorsionalMulti;
                    break;
                case (int)PlotModel.plotCommands.showOverlayInstantCommand:
                    settings.PlotMode = PlotModel.PlotModes.displayInstantMeas_PSDMode;
                    break;
                case (int)PlotModel.plotCommands.showMultiInstantCommand:
                    settings.PlotMode = PlotModel.PlotModes.displayInstantMeas_TimeWaveMode;
                    break;
                case (int)PlotModel.plotCommands.show3DCommand:
                    settings.PlotMode = PlotModel.PlotModes.displayInstantMeas_MultiChartMode;
                    break;

                // The grid, S-max and peak cases copy the button's current Checked value straight
                // into the matching model flag.
                case (int)PlotModel.plotCommands.toggleGridCommand:
                    settings.ShowGrid = chart1.Commands[toggleGridCommand].Checked;
                    break;
                case (int)PlotModel.plotCommands.toggleSMaxCommand:
                    settings.ShowSMax = chart1.Commands[toggleSMaxCommand].Checked;
                    break;
                case (int)PlotModel.plotCommands.togglePeakCommand:
                    settings.ShowPeak = chart1.Commands[togglePeakCommand].Checked;
                    break;
                // No flag is stored for last-valid-data. The click is only forwarded as an event,
                // and the button's checked state is left to ChartFX and
                // UncheckDisplayLastValidData.
                case (int)PlotModel.plotCommands.toggleShowLastValidDataCommand:
                    settings.raisePlotModelChanged(PlotModel.plotCommands.toggleShowLastValidDataCommand);
                    break;
                case (int)PlotModel.plotCommands.toggleLimitCursorCommand:
                    settings.LimitCursor = chart1.Commands[toggleLimitCursorCommand].Checked;
                    break;
                case (int)PlotModel.plotCommands.toggleCutCursorCommand: 
                    settings.ShowCutCursor = chart1.Commands[toggleCutCursorCommand].Checked;
                    break;
                // Writes LiveUpdateActive directly, without the equal-state check in
                // ToggleAutoUpdate. The event id is toggleAutoUpdateCommand even when the button
                // was just unchecked, whereas ToggleAutoUpdate raises toggleStopUpdateCommand when
                // switching off.
                case (int)PlotModel.plotCommands.toggleAutoUpdateCommand:
                     settings.LiveUpdateActive = chart1.Commands[toggleAutoUpdateCommand].Checked;
                     settings.raisePlotModelChanged(PlotModel.plotCommands.toggleAutoUpdateCommand);
                    break;
                case (int)PlotModel.plotCommands.toggleHarmoCursorCommand:
                    settings.ShowHarmoCursor = chart1.Commands[toggleHarmoCursorCommand].Checked;
                    break;
                case (int)PlotModel.plotCommands.toggleSidebandCursorCommand:
                    settings.ShowSidebandCursor = chart1.Commands[toggleSidebandCursorCommand].Checked;
                    break;
                case (int)PlotModel.plotCommands.toggleDeltadiffCursorCommand:
                    settings.ShowDeltadiffCursor = chart1.Commands[toggleDeltadiffCursorCommand].Checked;
                    break;
                case (int)PlotModel.plotCommands.toggleTrendCursorCommand:
                    settings.ShowTrendCursor = chart1.Commands[toggleTrendCursorCommand].Checked;
                    break;
                // Dot and join set one XYPlotMode value, so updButtons shows them as a mutually
                // exclusive pair.
                case (int)PlotModel.plotCommands.dotCommand:
                    settings.XYPlotMode = PlotModel.XYPlotModes.PlotAsDots;
                    break;
                case (int)PlotModel.plotCommands.joinCommand:
                    settings.XYPlotMode = PlotModel.XYPlotModes.PlotAsJoin;
                    break;
                case (int)PlotModel.plotCommands.copyDocuCommand:
                    settings.raisePlotModelChanged(PlotModel.plotCommands.copyDocuCommand);
                    // Copy is a one-shot action, so its button is unchecked again at once.
                    chart1.Commands[(int)PlotModel.plotCommands.copyDocuCommand].Checked = false;
                    break;

                // Writes into the nested AnalyzerLightPlotModel, which must be non-null whenever
                // the capture button can be clicked.
                case (int)PlotModel.plotCommands.toggleCaptureLiveDataCommand:
                    settings.AnalyzerLightPlotModel.CaptureLiveData = chart1.Commands[toggleCaptureLiveDataCommand].Checked;
                    break;
                case (int)PlotModel.plotCommands.toggleSlowRollCommand:
                    settings.SlowRollVectorCompensation = chart1.Commands[toggleSlowRollCommand].Checked;
                    break;
                // Forwarded as an event only. The button keeps the checked state ChartFX gave it
                // until UncheckMeasurementOnDemandChecked clears it.
                case (int)PlotModel.plotCommands.toggleSubmitModCommand:
                    settings.raisePlotModelChanged(PlotModel.plotCommands.toggleSubmitModCommand);
                    break;
             //INSTANTMODE
                case (int)PlotModel.plotCommands.showOverlayLightCommand:
                    // The two light-model buttons switch PlotMode between the overlay and
                    // min-max-average light modes.
                    settings.PlotMode = PlotModel.PlotModes.displayInstantMeas_LightModelOverlayMode;
                    break;
                case (int)PlotModel.plotCommands.showMultiLightCommand:
                    settings.PlotMode = PlotModel.PlotModes.displayInstantMeas_LightModelMinMaxAvgMode;
                    break;
            
                //HYDRO            
                case (int)PlotModel.plotCommands.toggleAirGapCommand:
                    // Copies the air-gap button's state into ShowAirGap; the same id is labelled
                    // per hydro mode in InitToolBar.
                    settings.ShowAirGap = chart1.Commands[toggleAirGapCommand].Checked;
                    break;

                case (int)PlotModel.plotCommands.toggleStatorCommand:
                    // The stator profile counts as shown only while the button is also enabled.
                    settings.ShowStatorProfile = chart1.Commands[toggleStatorCommand].Checked && chart1.Commands[toggleStatorCommand].Enabled;
                    break;

                //show Compression
                case (int)PlotModel.plotCommands.cmdCompressionContainer:
                    // The container's image follows the chosen subcommand so the drop-down shows
                    // the current choice.
                    PlotModel.plotCommands cmdCompressionSelected = GetSelectedSubCommand(PlotModel.plotCommands.cmdCompressionContainer);
                    chart1.Commands[(int)PlotModel.plotCommands.cmdCompressionContainer].ImageIndex = picIndexes[(int)cmdCompressionSelected];

                    // A selected subcommand outside these three leaves CompressionDisplayMode
                    // unchanged, but the event below is still raised.
                    switch (cmdCompressionSelected)
                    {
                        case PlotModel.plotCommands.showMaxHoldCommand:
                            settings.CompressionDisplayMode = PlotModel.CompressionMode.MaxHoldCompression;
                            break;
                        case PlotModel.plotCommands.showMinHoldCommand:
                            settings.CompressionDisplayMode = PlotModel.CompressionMode.MinHoldCompression;
                            break;
                        case PlotModel.plotCommands.showSingleDisplayCommand:
                            settings.CompressionDisplayMode = PlotModel.CompressionMode.SingleDisplay;
                            break;
                    }

                    // toggleCompressionDisplayModeCommand is not in PlotSettingsChangedHandler's
                    // list, which is why the container image was set directly above instead of
                    // through updButtons.
                    settings.raisePlotModelChanged(PlotModel.plotCommands.toggleCompressionDisplayModeCommand);
                    break;
                //show Wtf or Campbell container
                case (int)PlotModel.plotCommands.cmdContainer:
                    // Example: picking the waterfall entry sets the container's image and text to
                    // those of showWaterFallCommand, sets PlotMode to displayMeas_WaterfallMode,
                    // and then raises PLOTMODEWATER.
                    PlotModel.plotCommands curCommand = GetSelectedSubCommand(PlotModel.plotCommands.cmdContainer);

                    chart1.Commands[(int)PlotModel.plotCommands.cmdContainer].ImageIndex = picIndexes[(int)curCommand];
                    chart1.Commands[(int)PlotModel.plotCommands.cmdContainer].Text = chart1.Commands[(int)curCommand].Text;
                    switch (curCommand)
                    {
                        case PlotModel.plotCommands.showSingleChartCommand:
                            settings.PlotMode = PlotModel.PlotModes.displayMeas_SingleChartMode;
                            break;
                        case PlotModel.plotCommands.showWaterFallCommand:
                            settings.PlotMode = PlotModel.PlotModes.displayMeas_WaterfallMode;
                            break;
                        case PlotModel.plotCommands.submSingleChart_CampbellCommand:
                            settings.PlotMode = PlotModel.PlotModes.displayMeas_Campbell;
                            break;
                    }
                    // PLOTMODEWATER is not among PlotSettingsChangedHandler's ids, so this event
                    // alone does not rerun updButtons.
                    settings.raisePlotModelChanged(PlotModel.plotCommands.PLOTMODEWATER);
                    break;
            }
        }

        /// <summary>
        /// Maps the selected entry of a drop-down to its plotCommands value; the parent must have
        /// at least one subcommand and a valid selection.
        /// </summary>
        private PlotModel.plotCommands GetSelectedSubCommand(PlotModel.plotCommands parentCommand)
        {
            // Example: if UpdateToolBarForMeasurement has removed min-hold, the compression list
            // is [showMaxHold, showSingleDisplay]. A SelectedIndex of 1 then yields
            // showSingleDisplayCommand, not the third original entry.
            int selectedIndex = chart1.Commands[(int)parentCommand].SubCommands.SelectedIndex;
            int command = chart1.Commands[(int)parentCommand].SubCommands[selectedIndex];
            // Enum.ToObject converts the int without checking that it is a defined plotCommands
            // member.
            return (PlotModel.plotCommands)Enum.ToObject(typeof(PlotModel.plotCommands), command);
        }

        /// <summary>
        /// Handles ChartFX's built-in Print and 3D rotate commands. Print returns at once; every
        /// other command ends by syncing the rotate buttons and the chart's Rotated flag from
        /// settings. While the rotated view is off, any internal command other than Print reaches
        /// the final else branch, which resets both angles and marks the event handled.
        /// </summary>
        void plot_InternalCommand(object sender, ChartFX.WinForms.CommandUIEventArgs e)
        {
            if (e.CommandId == (int)ChartFX.WinForms.CommandId.Print)
            {
                // Marking Print handled stops ChartFX from running its own print dialog; the
                // toolbar's print button raises copyBitmapCommand instead.
                e.Handled = true;  // if we don't must tag as handled we will have
                // the print information box popped up
                settings.raisePlotModelChanged(PlotModel.plotCommands.copyBitmapCommand);
                return;
            }
            else if (e.CommandId == (int)ChartFX.WinForms.CommandId.RotatedView)
            {
                // Rotation state lives in the settings, so the chart's own flag is overwritten
                // from it at the end of this handler.
                settings.RotatedView = !settings.RotatedView;
                // Set at once so the angle writes below apply to a rotated chart; the same flag is
                // written again at the end of the handler.
                this.chart1.View3D.Rotated = settings.RotatedView;
                if (settings.RotatedView)
                {
                    // Entering the rotated view starts 15 degrees below the stored X angle and 55
                    // below the stored Y angle; e.g. a stored 45/90 shows as 30/35.
                    this.chart1.View3D.AngleX = settings.Angle3DX - 15;
                    this.chart1.View3D.AngleY = settings.Angle3DY - 55;
                }
                e.Handled = true;
            }
            // This check also runs after the RotatedView toggle above, so switching rotation off
            // falls into the else branch and resets both angles to 15.
            if (settings.RotatedView)
            {
                if (e.CommandId == (int)ChartFX.WinForms.CommandId.RotatedViewY)
                {

                    // Control.ModifierKeys equals Keys.Shift only when Shift is the sole modifier
                    // held, so Shift together with Ctrl counts as no Shift and rotates forward.
                    if (System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Shift)
                        settings.Angle3DX -= 15;
                    else
                        settings.Angle3DX += 15;

                    // X is kept out of the 90..270 band: going up (no Shift) from 90 to 105 jumps
                    // to 270, going down (Shift) from 270 to 255 jumps to 90; wrap past 360 or
                    // below 0 comes first or last.
                    if (settings.Angle3DX > 360)
                        settings.Angle3DX -= 360;
                    else if (settings.Angle3DX > 90 && settings.Angle3DX < 270 && System.Windows.Forms.Control.ModifierKeys != System.Windows.Forms.Keys.Shift)
                        settings.Angle3DX = 270;
                    else if (settings.Angle3DX > 90 && settings.Angle3DX < 270 && System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Shift)
                        settings.Angle3DX = 90;
                    else if (settings.Angle3DX < 0)
                        settings.Angle3DX += 360;

                    // Only settings.Angle3DX changes here; the chart's own angles are set from the
                    // stored ones only when the rotated view is switched on.
                    e.Handled = true;
                }
                else if (e.CommandId == (int)ChartFX.WinForms.CommandId.RotatedViewX)
                {
                    if (System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Shift)
                        settings.Angle3DY -= 15;
                    else
                        settings.Angle3DY += 15;
                    // Y wraps fully: 360 + 15 gives 15 and 0 - 15 gives 345; exactly 360 or 0 stay
                    // as they are.
                    if (settings.Angle3DY > 360)
                        settings.Angle3DY -= 360;
                    else if (settings.Angle3DY < 0)
                        settings.Angle3DY += 360;

                    e.Handled = true;
                }
            }
            else
            {
                // Non-rotated views always use 15 degrees for both angles. The stored Angle3DX and
                // Angle3DY are not touched, so switching rotation back on starts again from them.
                this.chart1.View3D.AngleX = 15;
                this.chart1.View3D.AngleY = 15;
                e.Handled = true;
            }



            // The rotate commands exist only in modes that add them, so each is checked for null
            // before use.
            if (chart1.Commands[(int)ChartFX.WinForms.CommandId.RotatedView] != null)
                chart1.Commands[(int)ChartFX.WinForms.CommandId.RotatedView].Checked = settings.RotatedView;

            // The Y and X rotate buttons are usable only while the rotated view is on.
            if (chart1.Commands[(int)ChartFX.WinForms.CommandId.RotatedViewY] != null)
                chart1.Commands[(int)ChartFX.WinForms.CommandId.RotatedViewY].Enabled = settings.RotatedView;
            if (chart1.Commands[(int)ChartFX.WinForms.CommandId.RotatedViewX] != null)
                chart1.Commands[(int)ChartFX.WinForms.CommandId.RotatedViewX].Enabled = settings.RotatedView;

            // This final write makes the chart's flag match settings, whatever ChartFX did with
            // the command before.
            chart1.View3D.Rotated = settings.RotatedView;
        }


        /// <summary>
        /// Example: with a chart height of 200 and a toolbar height of 20, the toolbar is set to 28
        /// and AutoSize is switched on. With a chart height of 30, nothing changes.
        /// </summary>
        void chart_sizeChanged(object sender, EventArgs e)
        {
            // Below 38 pixels of chart height the toolbar is left alone; 38 is noted as the
            // default dockable bar size.
            if (chart1.ToolBar.Height < minimumHeight &&
                chart1.Height > 38)//default size of dockablebar
            {
                // The height is raised before AutoSize is switched on, and this happens only when
                // the toolbar is below minimumHeight.
                chart1.ToolBar.Height = minimumHeight;
                chart1.ToolBar.AutoSize = true;
            }
        }

        /// <summary>
        /// Pushes the settings into every button's checked state. Commands absent in the current
        /// mode are skipped by the null checks; any other failure is swallowed so a partial update
        /// never throws.
        /// </summary>
        private void updButtons()
        {
            // All updates share one try block, so their order matters: an exception at any step
            // leaves every later button with its old state.
            try
            {
                if (chart1.Commands[(int)PlotModel.plotCommands.vsLin] != null)
                {
                    // Each scale, x-axis and plot-mode button is checked by comparing one model
                    // value with its own constant, so exactly one button of each group can be
                    // checked.
                    chart1.Commands[(int)PlotModel.plotCommands.vsLin].Checked = settings.ScaleMode == PlotModel.ScaleModes.Lin;
                }
                if (chart1.Commands[(int)PlotModel.plotCommands.vsLog] != null)
                {
                    chart1.Commands[(int)PlotModel.plotCommands.vsLog].Checked = settings.ScaleMode == PlotModel.ScaleModes.Log;
                }

                // The plot-mode buttons are checked by PlotMode equality; for example, with
                // PlotMode at displayInstantMeas_PSDMode, only showOverlayInstantCommand shows as
                // checked among the instant buttons.
                if (chart1.Commands[(int)PlotModel.plotCommands.showMultiInstantCommand] != null)
                {
                    chart1.Commands[(int)PlotModel.plotCommands.showMultiInstantCommand].Checked = settings.PlotMode == PlotModel.PlotModes.displayInstantMeas_TimeWaveMode;
                }
                if (chart1.Commands[(int)PlotModel.plotCommands.showOverlayInstantCommand] != null)
                {
                    chart1.Commands[(int)PlotModel.plotCommands.showOverlayInstantCommand].Checked = settings.PlotMode == PlotModel.PlotModes.displayInstantMeas_PSDMode;
                }
                if (chart1.Commands[(int)PlotModel.plotCommands.showOverlayCommand] != null)
                {
                    chart1.Commands[(int)PlotModel.plotCommands.showOverlayCommand].Checked = settings.PlotMode == PlotModel.PlotModes.displayMeas_Torsional;
                }
                if (chart1.Commands[(int)PlotModel.plotCommands.showMultiCommand] != null)
                {
                    chart1.Commands[(int)PlotModel.plotCommands.showMultiCommand].Checked = settings.PlotMode == PlotModel.PlotModes.displayMeas_TorsionalMulti;
                }

                if (chart1.Commands[(int)PlotModel.plotCommands.showMultiLightCommand] != null)
                {
                    chart1.Commands[(int)PlotModel.plotCommands.showMultiLightCommand].Checked = settings.PlotMode == PlotModel.PlotModes.displayInstantMeas_LightModelMinMaxAvgMode;
                }
                if (chart1.Commands[(int)PlotModel.plotCommands.showOverlayLightCommand] != null)
                {
                    chart1.Commands[(int)PlotModel.plotCommands.showOverlayLightCommand].Checked = settings.PlotMode == PlotModel.PlotModes.displayInstantMeas_LightModelOverlayMode;
                }

                if (chart1.Commands[(int)PlotModel.plotCommands.show3DCommand] != null)
                {
                    chart1.Commands[(int)PlotModel.plotCommands.show3DCommand].Checked = settings.PlotMode == PlotModel.PlotModes.displayInstantMeas_MultiChartMode;
                }

                if (chart1.Commands[(int)PlotModel.plotCommands.vsTime] != null)
                {
                    chart1.Commands[(int)PlotModel.plotCommands.vsTime].Checked = settings.VsMode == PlotModel.VsModes.Time;
                }
                if (chart1.Commands[(int)PlotModel.plotCommands.vsScalar] != null)
                {
                    chart1.Commands[(int)PlotModel.plotCommands.vsScalar].Checked = settings.VsMode == PlotModel.VsModes.Scalar;
                }
                if (chart1.Commands[(int)PlotModel.plotCommands.vsSpeed] != null)
                {
                    chart1.Commands[(int)PlotModel.plotCommands.vsSpeed].Checked = settings.VsMode == PlotModel.VsModes.Speed;

                }
                if (chart1.Commands[(int)PlotModel.plotCommands.threeDVsSpeed] != null)
                {
                    // The 3D buttons show checked only while they are enabled, so a disabled
                    // button never looks selected.
                    chart1.Commands[(int)PlotModel.plotCommands.threeDVsSpeed].Checked = settings.ThreeDVsMode == PlotModel.ThreeDVsModes.Speed && chart1.Commands[(int)PlotModel.plotCommands.threeDVsSpeed].Enabled;
                }
                if (chart1.Commands[(int)PlotModel.plotCommands.threeDVsTime] != null)
                {
                    chart1.Commands[(int)PlotModel.plotCommands.threeDVsTime].Checked = settings.ThreeDVsMode == PlotModel.ThreeDVsModes.Time && chart1.Commands[(int)PlotModel.plotCommands.threeDVsTime].Enabled;
                }

                // The toggle buttons from here on simply mirror a boolean model flag and are
                // skipped in modes that do not add them.
                if (chart1.Commands[toggleGridCommand] != null)
                    chart1.Commands[toggleGridCommand].Checked = settings.ShowGrid;

                if (chart1.Commands[toggleSMaxCommand] != null)
                    chart1.Commands[toggleSMaxCommand].Checked = settings.ShowSMax;

                if (chart1.Commands[togglePeakCommand] != null)
                    chart1.Commands[togglePeakCommand].Checked = settings.ShowPeak;

                if (chart1.Commands[toggleLimitCursorCommand] != null)
                {
                    chart1.Commands[toggleLimitCursorCommand].Checked = settings.LimitCursor;
                }

                if (chart1.Commands[toggleCutCursorCommand] != null)
                {
                    chart1.Commands[toggleCutCursorCommand].Checked = settings.ShowCutCursor;
                }
                if (chart1.Commands[toggleHarmoCursorCommand] != null)
                {
                    chart1.Commands[toggleHarmoCursorCommand].Checked = settings.ShowHarmoCursor;
                }
                if (chart1.Commands[toggleSidebandCursorCommand] != null)
                {
                    chart1.Commands[toggleSidebandCursorCommand].Checked = settings.ShowSidebandCursor;
                }
                if (chart1.Commands[toggleDeltadiffCursorCommand] != null)
                {
                    chart1.Commands[toggleDeltadiffCursorCommand].Checked = settings.ShowDeltadiffCursor;
                }
                if (chart1.Commands[toggleTrendCursorCommand] != null)
                {
                    chart1.Commands[toggleTrendCursorCommand].Checked = settings.ShowTrendCursor;
                }

                // Mirrors LiveUpdateActive, the flag that ToggleAutoUpdate and the auto-update
                // click both write.
                if (chart1.Commands[toggleAutoUpdateCommand] != null)
                    chart1.Commands[toggleAutoUpdateCommand].Checked = settings.LiveUpdateActive;

                if (chart1.Commands[(int)PlotModel.plotCommands.dotCommand] != null)
                    chart1.Commands[(int)PlotModel.plotCommands.dotCommand].Checked = settings.XYPlotMode == PlotModel.XYPlotModes.PlotAsDots;

                if (chart1.Commands[(int)PlotModel.plotCommands.joinCommand] != null)
                    chart1.Commands[(int)PlotModel.plotCommands.joinCommand].Checked = settings.XYPlotMode == PlotModel.XYPlotModes.PlotAsJoin;

                // The command is null-checked but AnalyzerLightPlotModel is not. If that model is
                // null, the exception ends the whole update here and the slow-roll, hydro and
                // drop-down buttons after it keep their old state.
                if (chart1.Commands[(int)PlotModel.plotCommands.toggleCaptureLiveDataCommand] != null)
                    chart1.Commands[(int)PlotModel.plotCommands.toggleCaptureLiveDataCommand].Checked = settings.AnalyzerLightPlotModel.CaptureLiveData;

                if (chart1.Commands[toggleSlowRollCommand] != null)
                    chart1.Commands[toggleSlowRollCommand].Checked = settings.SlowRollVectorCompensation;
               
                //HYDRO
                if (chart1.Commands[toggleAirGapCommand] != null)
                    chart1.Commands[toggleAirGapCommand].Checked = settings.ShowAirGap;
                if (chart1.Commands[toggleStatorCommand] != null)
                    chart1.Commands[toggleStatorCommand].Checked = settings.ShowStatorProfile;

                //Compression
                if (chart1.Commands[(int)PlotModel.plotCommands.cmdCompressionContainer] != null)
                {
                    // Any compression mode other than min-hold or single display is shown as
                    // max-hold.
                    switch (settings.CompressionDisplayMode)
                    {
                        case PlotModel.CompressionMode.MinHoldCompression:
                            chart1.Commands[(int)PlotModel.plotCommands.showMinHoldCommand].Checked = true;
                            chart1.Commands[(int)PlotModel.plotCommands.cmdCompressionContainer].ImageIndex = 
                                picIndexes[(int)PlotModel.plotCommands.showMinHoldCommand];
                            chart1.Commands[(int)PlotModel.plotCommands.cmdCompressionContainer].Text = 
                                chart1.Commands[(int)PlotModel.plotCommands.showMinHoldCommand].Text;
                            break;
                        case PlotModel.CompressionMode.SingleDisplay:
                            chart1.Commands[(int)PlotModel.plotCommands.showSingleDisplayCommand].Checked = true;
                            chart1.Commands[(int)PlotModel.plotCommands.cmdCompressionContainer].ImageIndex =
                                picIndexes[(int)PlotModel.plotCommands.showSingleDisplayCommand];
                            chart1.Commands[(int)PlotModel.plotCommands.cmdCompressionContainer].Text =
                                chart1.Commands[(int)PlotModel.plotCommands.showSingleDisplayCommand].Text;
                            break;
                        default:
                            chart1.Commands[(int)PlotModel.plotCommands.showMaxHoldCommand].Checked = true;
                            chart1.Commands[(int)PlotModel.plotCommands.cmdCompressionContainer].ImageIndex =
                                picIndexes[(int)PlotModel.plotCommands.showMaxHoldCommand];
                            chart1.Commands[(int)PlotModel.plotCommands.cmdCompressionContainer].Text =
                                chart1.Commands[(int)PlotModel.plotCommands.showMaxHoldCommand].Text;
                            break;
                    }
                }

                //Wtf or Campbell container
                if (chart1.Commands[(int)PlotModel.plotCommands.cmdContainer] != null)
                {
                    // The single, waterfall and Campbell drop-down mirrors PlotMode. Example: in
                    // displayMeas_Campbell, the Campbell entry is checked, its image and text go
                    // onto the container, and compression is disabled.
                    Command cmdContainer = chart1.Commands[(int)PlotModel.plotCommands.cmdContainer];
                    switch (settings.PlotMode)
                    {
                        case PlotModel.PlotModes.displayMeas_WaterfallMode:
                            chart1.Commands[(int)PlotModel.plotCommands.showWaterFallCommand].Checked = true;
                            cmdContainer.ImageIndex = picIndexes[(int)PlotModel.plotCommands.showWaterFallCommand];
                            cmdContainer.Text = chart1.Commands[(int)PlotModel.plotCommands.showWaterFallCommand].Text;
                            // Waterfall and Campbell views disable the compression drop-down; all
                            // other modes enable it. This assumes the compression container exists
                            // whenever cmdContainer does, which holds for the modes that add both.
                            chart1.Commands[(int)PlotModel.plotCommands.cmdCompressionContainer].Enabled = false;
                            break;
                        case PlotModel.PlotModes.displayMeas_Campbell:
                            chart1.Commands[(int)PlotModel.plotCommands.submSingleChart_CampbellCommand].Checked = true;
                            cmdContainer.ImageIndex = picIndexes[(int)PlotModel.plotCommands.submSingleChart_CampbellCommand];
                            cmdContainer.Text = chart1.Commands[(int)PlotModel.plotCommands.submSingleChart_CampbellCommand].Text;
                            chart1.Commands[(int)PlotModel.plotCommands.cmdCompressionContainer].Enabled = false;
                            break;
                        default:
                            chart1.Commands[(int)PlotModel.plotCommands.showSingleChartCommand].Checked = true;
                            cmdContainer.ImageIndex = picIndexes[(int)PlotModel.plotCommands.showSingleChartCommand];
                            cmdContainer.Text = chart1.Commands[(int)PlotModel.plotCommands.showSingleChartCommand].Text;
                            chart1.Commands[(int)PlotModel.plotCommands.cmdCompressionContainer].Enabled = true;
                            break;
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Treats the measurement multi-chart, PSD, time-wave, orbit and single-chart modes as
        /// single views; Campbell and waterfall are not included.
        /// </summary>
        private bool isSingle()
        {
            // Reads PlotMode fresh on each call and returns true only for the five modes listed.
            PlotModel.PlotModes mode = settings.PlotMode;
            if (mode == PlotModel.PlotModes.displayMeas_MultiChartMode ||
                mode == PlotModel.PlotModes.displayMeas_PSDMode ||
                mode == PlotModel.PlotModes.displayMeas_TimeWaveMode ||
                mode == PlotModel.PlotModes.displayMeas_OrbitMode ||
                mode == PlotModel.PlotModes.displayMeas_SingleChartMode
                )
            {
                return true;
            }
            return false;
        }

       
        /// <summary>
        /// Appends an item with command id -1, the marker that RemoveSeparators searches for.
        /// </summary>
        void AddSeparator()
        {
            ToolBar toolBar = chart1.ToolBar;
            toolBar.Insert(toolBar.Length, new ToolBarItem(-1));
        }

        /// <summary>
        /// Registers a command with its image and text, adds any subitems under it, and appends it
        /// to the toolbar's end. Failures, such as adding an id already present, are swallowed.
        /// </summary>
        private void AddCommand(PlotModel.plotCommands curCmdInit, string cmdText, ChartFX.WinForms.CommandStyles curStyle, params KeyValuePair<PlotModel.plotCommands, string>[] subcommands)
        {
            // Everything sits in one try, so a failure on a subcommand leaves the parent
            // registered in Commands but not placed on the toolbar.
            try
            {
                int curCmd = (int)curCmdInit;
                chart1.Commands.Add(new Command(curCmd));
                chart1.Commands[curCmd].Style = curStyle;
                // picIndexes holds 0 for a command whose image was not found, so such a button
                // shows the first appended image.
                chart1.Commands[curCmd].ImageIndex = picIndexes[curCmd];
                chart1.Commands[curCmd].Text = cmdText;

                // When no subcommands are passed, params supplies an empty array rather than null,
                // so the loop simply does not run; the null check covers an explicit null.
                if (subcommands != null)
                {
                    foreach (KeyValuePair<PlotModel.plotCommands, string> cmdObj in subcommands)
                    { 
                        int subCmd = (int)cmdObj.Key;
                        chart1.Commands.Add(new Command(subCmd));
                        chart1.Commands[subCmd].Style = CommandStyles.SubItem;
                        chart1.Commands[subCmd].ImageIndex = picIndexes[subCmd];
                        chart1.Commands[subCmd].Text = cmdObj.Value;
                        // The parent's SubCommands list keeps the ids in the order given, and
                        // GetSelectedSubCommand maps a selected position back through this list.
                        chart1.Commands[curCmd].SubCommands.Add(subCmd);
                    }
                }

                ToolBar toolBar = chart1.ToolBar;
                // Both branches give toolBar.Length, so the item always goes to the end of the
                // toolbar.
                toolBar.Insert(toolBar.Length == 0 ? 0 : toolBar.Length, new ToolBarItem(curCmd));
            }
            catch { }
        }

        /// <summary>
        /// Adds a built-in ChartFX command with text only; its image comes from ChartFX.
        /// </summary>
        void AddCommand(ChartFX.WinForms.CommandId id, string cmdText)
        {
            // If the id is already in Commands and Add throws, the text is not set and no toolbar
            // item is appended.
            try
            {
                int cmdId = (int)id;
                chart1.Commands.Add(new Command(cmdId));
                chart1.Commands[cmdId].Text = cmdText;
                ToolBar toolBar = chart1.ToolBar;
                toolBar.Insert(toolBar.Length, new ToolBarItem(cmdId));
            }
            catch { }
        }

        /// <summary>
        /// Removes every separator, marked by command id -1, one per pass until FindCommand finds
        /// none.
        /// </summary>
        void RemoveSeparators()
        {
            // Example: for [copy, -1, lin, -1], the first pass finds index 1 and removes it,
            // giving [copy, lin, -1]. The second pass removes index 2, and the third finds none
            // and stops.
            int idx = 0;
            while (idx != -1)
            {
                idx = chart1.ToolBar.FindCommand(-1);
                if (idx == -1) break;
                // The inner scan only confirms that a separator exists; the item removed is the
                // one at the index FindCommand reported.
                for (int i = 0; i < chart1.ToolBar.Length; i++)
                {
                    if (chart1.ToolBar[i].CommandId == -1)
                    {
                        chart1.ToolBar.RemoveAt(idx);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Removes only the first toolbar item with this id.
        /// </summary>
        void RemoveCommand(int id)
        {
            // Stops after the first match, so removing an item never shifts the indices under a
            // running loop, and any later duplicates of the id remain.
            for (int i = 0; i < chart1.ToolBar.Length; i++)
            {
                if (chart1.ToolBar[i].CommandId == id)
                {
                    chart1.ToolBar.RemoveAt(i);
                    break;
                }
            }
        }

        /// <summary>
        /// The position comes from FindCommand, and the loop only confirms a matching item exists
        /// before that position is removed.
        /// </summary>
        void RemoveCommand(ChartFX.WinForms.CommandId removeId)
        {
            int idx = chart1.ToolBar.FindCommand(removeId);

            for (int i = 0; i < chart1.ToolBar.Length; i++)
            {
                if (chart1.ToolBar[i].CommandId == (int)removeId)
                {
                    chart1.ToolBar.RemoveAt(idx);
                    break;
                }
            }
        }


        /// <summary>
        /// Null-checked because only the hydro AC and DC modes add the stator button.
        /// </summary>
        private void EnableShowStatorCommand(bool enable)
        {
            if (chart1.Commands[toggleStatorCommand] != null)
                chart1.Commands[toggleStatorCommand].Enabled = enable;
        }



        /// <summary>
        /// Trims the compression drop-down per measurement type: trend-like and transient types
        /// lose min-hold, hydro eccentricity and rotor lose max-hold. Nothing happens on a null
        /// measurement or when the drop-down is absent.
        /// </summary>
        public void UpdateToolBarForMeasurement(ITreeElement measurement)
        {
            if (measurement == null)
                return;

            ChartFX.WinForms.Command cmd 
                = chart1.Commands[(int)PlotModel.plotCommands.cmdCompressionContainer];

            if (cmd == null)
                return;

            int idx;
            // Assumes measurement.Id, its Measurement and its Type are all non-null. Types not
            // listed leave the drop-down unchanged.
            switch (measurement.Id.Measurement.Type.MeasNameEnum)
            {
                case NorsaVex.Compass.WebServiceDef.LogViewService.MeasName.measTorsional:
                case NorsaVex.Compass.WebServiceDef.LogViewService.MeasName.measTrend:
                case NorsaVex.Compass.WebServiceDef.LogViewService.MeasName.measXYCompare:
                case NorsaVex.Compass.WebServiceDef.LogViewService.MeasName.measPeak2Peak:
                case NorsaVex.Compass.WebServiceDef.LogViewService.MeasName.measUnknown:
                case NorsaVex.Compass.WebServiceDef.LogViewService.MeasName.measTransAE:
                case NorsaVex.Compass.WebServiceDef.LogViewService.MeasName.measTransVelocity:
                case NorsaVex.Compass.WebServiceDef.LogViewService.MeasName.measTransValues:
                case NorsaVex.Compass.WebServiceDef.LogViewService.MeasName.measTransCrest:
                    // IndexOf returns -1 once the entry is gone, so calling again for the same
                    // type does nothing. A removed entry is never added back, even when a later
                    // measurement's type would keep it.
                    idx = cmd.SubCommands.IndexOf((int)PlotModel.plotCommands.showMinHoldCommand);
                    if (idx >= 0)
                    {
                        cmd.SubCommands.RemoveAt(idx);
                    }
                    break;

                case NorsaVex.Compass.WebServiceDef.LogViewService.MeasName.measHydroEccentricity:
                case NorsaVex.Compass.WebServiceDef.LogViewService.MeasName.measHydroRotor:
                    idx = cmd.SubCommands.IndexOf((int)PlotModel.plotCommands.showMaxHoldCommand);
                    if (idx >= 0)
                    {
                        cmd.SubCommands.RemoveAt(idx);
                    }
                    // The stator button is usable only with exactly one shown measurement and more
                    // than two segment channels.
                    EnableShowStatorCommand(settings.ShowMeasurements.Length == 1 && settings.SegChannels.Count > 2);
                    break;
            }
        }


        #endregion
    }

}
