using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ChartFX.WinForms;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using ChartFX.WinForms.Adornments;
using System.Threading;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataCollector.DataCollector;
using NorsaVex.Compass.Plot.Common;
using NorsaVex.Compass.Plot.PlotCursor;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.MeasOnDemand;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.Extensions;
using NorsaVex.Compass.PlotProviders;
using NorsaVex.Compass.Plugin;
using NorsaVex.Compass.SetupInterface;
using NorsaVex.Compass.Plot.Axes;
using NorsaVex.Compass.Plot.Displays;
using log4net;
using PlotModel = NorsaVex.Compass.DataModel.Plot.PlotModel;
using Axis = ChartFX.WinForms.Axis;
using Timer = System.Windows.Forms.Timer;
using UnixTime = NorsaVex.CompassCore.DataCollectorFacade.DataModel.UnixTime;

namespace NorsaVex.Compass.Plot.Xplorer
{
    using Axis = ChartFX.WinForms.Axis;
  /// <summary>
  /// Base plot control placed in a container through IContainerChild; the constructor builds only
  /// the layout and menus, and a subclass supplies the model, the requests and the display before
  /// the data path can run.
  /// </summary>
  public class PlotXplorer : UserControl, IContainerChild
    {
        /// <summary>
        /// Shared one-element sentinel meaning "no cursor value"; FindVal returns this exact array
        /// and ComputeValDiffLabel tests it by reference, so its contents must not be changed by
        /// any instance.
        /// </summary>
        protected static double[] invalid = new double[] { -1 };

        #region IContainerChild Members

        public event EventHandler ChildSizeChanged;

        /// <summary>
        /// Raised by setFocus on every mouse-down inside the chart, selector, right panel, list or
        /// readouts, so the container can mark this plot as the selected one.
        /// </summary>
        public event EventHandler Selected;

        /// <summary>
        /// Title of the plot
        /// </summary>
        public virtual string Title { get { return PlotTitle; } set { PlotTitle = value; } }

        /// <summary>
        /// The container passes its handlers here; a double click anywhere on the control reaches
        /// the maximize handler through the control's own DoubleClick event.
        /// </summary>
        public virtual void InitEvents(EventHandler selectedhandler, EventHandler maximizehandler)
        {
            Selected += selectedhandler;
            DoubleClick += maximizehandler;
        }

        /// <summary>
        /// Returns the fixed 714 by 396 default size from plotdefaultWidth and plotdefaultHeight.
        /// </summary>
        public virtual Size GetDefaultSize()
        {
            return new Size(plotdefaultWidth, plotdefaultHeight);
        }

        /// <summary>
        /// Container flags of the base plot: maximize and close buttons shown, not locked, not
        /// serialized; subclasses may override each of them.
        /// </summary>
        public virtual Boolean MaximizeVisible { get { return true; } }

        public virtual Boolean Locked { get { return false; } }

        public virtual Boolean CloseVisible { get { return true; } }

        public virtual Boolean Shouldserialize { get { return false; } }
        #endregion
        /// <summary>
        /// Plot model holding the persistent state read and written across this class: plot and vs
        /// modes, cursor positions, selector and delta time ranges, panel sizes, manual scaling and
        /// live flags. It must be assigned before initializeCommon and before OnLoad, both of which
        /// dereference it.
        /// </summary>
        public PlotModel Settings;

        /// <summary>
        /// Lock object guarding the cursor throttle state (timerIsRunning, lastReceivedEventArgs,
        /// lastSender) shared by DoICursor_CursorChanged and UpdateTimerOnTick.
        /// </summary>
        protected readonly object threadSynchronizer = new object();
        protected string title = "";
        /// <summary>
        /// Background adornment set on the chart in the constructor after its assembly name is
        /// filled in.
        /// </summary>
        protected SolidBackground solidBackground1 = new SolidBackground();
        //stores the harmonic markers
        List<PhysicalPin> HarmoMarkerList = new List<PhysicalPin>();
        //stores the sideband markers
        List<PhysicalPin> SideBandMarkerList = new List<PhysicalPin>();

        //holds current delta diff cursorline readouts and last measurements on one spot
        protected Dictionary<NodeKey, CursorDiffCheckboxReadout.ItemCheckBoxes> _cursorDiffCheckBoxes = new Dictionary<NodeKey, CursorDiffCheckboxReadout.ItemCheckBoxes>();
        //holds dic for measurements corresponding with unit
        protected Dictionary<int, string> _dicUnits = new Dictionary<int, string>();
        //holds dic combining node and number of ShowMeasurement; important to fill _cursorDiffCheckBoxes and _dicUnits
        protected Dictionary<NodeKey, int> _measTable = new Dictionary<NodeKey, int>();
        //list of current delta diff cursorline readouts; one diff cursor per spot; sequence important
        protected Dictionary<int, cursorVal> _cursorDiff1Values = new Dictionary<int, cursorVal>();
        /// <summary>
        /// Same layout as _cursorDiff1Values but for the second delta-diff cursor; both
        /// dictionaries are replaced whole by FillCursValList and keyed by the curve's index in
        /// Settings.ShowMeasurements.
        /// </summary>
        protected Dictionary<int, cursorVal> _cursorDiff2Values = new Dictionary<int, cursorVal>();

        /// <summary>
        /// One reading of a delta-diff cursor for one curve: the value array at the cursor position
        /// (two entries when the overlay text held two parts separated by ';'), the unit text, the
        /// position itself and the measurement it belongs to.
        /// </summary>
        protected struct cursorVal
        {
            private double position;
            private object key;
            private double[] val;
            private string unit;

            public double Pos
            {
                get { return position; }
                set { position = value; }
            }
            public double[] Value
            {
                get { return val; }
                set { val = value; }
            }
            public object Key
            {
                get { return key; }
                set { key = value; }
            }
            public string Unit
            {
                get { return unit; }
                set { unit = value; }
            }
            /// <summary>
            /// Fills all four fields at once; the value array is stored as given, so
            /// FillCursValList hands over either a new array or the shared invalid sentinel.
            /// </summary>
            public cursorVal(double[] val, string unit, double position, object key)
            {
                this.val = val;
                this.unit = unit;
                this.position = position;
                this.key = key;
            }
        }

        /// <summary>
        /// Chooses which checkbox column (first or second cursor) FindInDicCheckBoxes, FindVal and
        /// FindUnit look at.
        /// </summary>
        public enum cursNum {first, second};

        protected IContainer components;
        protected Panel Panel2;
        protected Chart chart;
        protected Panel panel1;
        protected Panel rightPanel;
        protected Splitter splitter1;
        protected Splitter splitter2;
        protected Splitter splitter3;
        protected Splitter splitter4;
        protected DisplayedMeasurements displayedMeasurements;
        protected SelectorPlotControl selectorPlot;
        protected TimeData timedata;
        protected ProfileData profiledata;
        protected NorsaVex.Compass.DataModel.Plot.PlotExtension selectorPlotNode = null;
        /// <summary>
        /// Selector data of the last reload, replaced in DataRequest_DataReload from
        /// GetSelectorPlotData and handed to selectorPlot on F5.
        /// </summary>
        protected IScalarData plotData = null ;
        /// <summary>
        /// Map from measurement (ITreeElement) to its plot object, read back as IScalarPlot; the
        /// cursor handlers do nothing while it is empty, and DataRequest_DataReload clears it on
        /// every full reload.
        /// </summary>
        protected Hashtable plotArray;
        /// <summary>
        /// Request object for the main-plot data; its spectrum, profile and segment lists are
        /// cleared before each new selector load and refilled after DataRequest_DataReload.
        /// </summary>
        protected PlotDataRequest dataRequest = null;
        protected XplorerRessourceManager ressourceManager = null;
        /// <summary>
        /// Loads, saves and disables snapshots for one measurement on the current display.
        /// </summary>
        protected SnapshotHandler snapshothandler;
        /// <summary>
        /// Display that draws the curves and answers overlay, limit and axis queries; it is null
        /// until a subclass creates it, and RefreshDisplay falls back to showData while it is null.
        /// </summary>
        protected Displays.Display userDisplay = null;
        /// <summary>
        /// Throttle timer for cursor readouts, created on first use in DoICursor_CursorChanged and
        /// stopped and dropped in Dispose.
        /// </summary>
        private Timer updateTimer;
        /// <summary>
        /// Newest cursor event received while the throttle window is open; only the latest one is
        /// kept and replayed when the timer ticks.
        /// </summary>
        private CursorEventArgs lastReceivedEventArgs;
        private object lastSender;
        /// <summary>
        /// True while the 500 ms throttle window after a drawn cursor update is open.
        /// </summary>
        private bool timerIsRunning;

        /// <summary>
        /// Provider of the selector measurement's last measurement time; GetLastMeasTime replaces
        /// it and LastMeas_ValueChanged unregisters it after its first answer.
        /// </summary>
        protected LastMeasTimeProvider lastMeas;
        /// <summary>
        /// Holds the UI cursors by name; limitcursor_changed and mainPlot_GetTip look them up
        /// through CursorNames.
        /// </summary>
        protected CursorManager cursorMaster;

        protected IuiCursor limCursor;
        protected IuiCursor uicursor;
        protected UIDeltaDiffCursor deltadiffUICursor;
        protected UITrendCursor trendUICursor;
        protected ContextMenuStrip plotXplorerContextMenuStrip;

        /// <summary>
        /// Names given to the export and scaling menu items; the x and y axis scaling entries share
        /// the same name.
        /// </summary>
        protected const string ScalarDataExportMenuName = "scalarDataExportMenu";
        protected const string SpectrumDataExportMenuName = "spectrumDataExportMenu";
        protected const string AxisScalingMenuName = "axisScaling";

        //data Requests:
        protected SelectorDataRequest selectorRequest;

        /// <summary>
        /// Toolbar whose print, live update, last-valid-data, measurement-on-demand and vs-time
        /// commands are enabled and checked from this class.
        /// </summary>
        protected PlotToolBar plotToolBar;
        /// <summary>
        /// Tracks which shown measurements can be submitted for measurement on demand; Dispose
        /// detaches it from Settings and disposes it.
        /// </summary>
        protected EnableDisableMoDCommand enableDisableModCommand;

        //common context menu entries
        protected ToolStripMenuItemEx copySelectorSettings;
        protected ToolStripMenuItemEx pasteSelectorSettings;
        protected ToolStripMenuItemEx setupTimeMenu;
        protected ToolStripMenuItemEx dataExportSpectrumtMenu;
        protected ToolStripMenuItemEx dataExportScalarMenu;
        protected ToolStripMenuItemEx xAxisScalingMenu;
        protected ToolStripMenuItemEx yAxisScalingMenu;
        protected ToolStripMenuItemEx mainShowLastMenuItemEx;
        protected ToolStripMenuItemEx mainSetZoomSpanMenuItemEx;

        /// <summary>
        /// Pixel tolerance for RightPanel_Layout: when the lowest control bottom moves by 17 px or
        /// less since the last stored value, the scrollbar is not re-evaluated unless its
        /// visibility drifted.
        /// </summary>
        private const int diffSize = 17;
        /// <summary>
        /// Scrollbar visibility last set by SetScrollbarVisibility, compared with the panel's real
        /// state to detect that something else changed it.
        /// </summary>
        private bool vScrollVisible;
        /// <summary>
        /// Lowest control bottom last accepted by SetScrollbarVisibility; only moves larger than
        /// diffSize update it.
        /// </summary>
        private int lastLowestLocation;
        /// <summary>
        /// Re-entrancy guard set while SetScrollbarVisibility changes the scrollbar, so Resize and
        /// Layout handlers raised by that change return at once.
        /// </summary>
        private bool layoutProceeding;
        /// <summary>
        /// 500 ms timer started in the constructor that drains waitingRequests in sceduler_Tick.
        /// </summary>
        private Timer sceduler;
        /// <summary>
        /// Count of pending redraw requests; showDataWaiting adds one, and sceduler_Tick draws and
        /// lowers it to 1 or 0.
        /// </summary>
        private int waitingRequests;
        /// <summary>
        /// Chart y-axis hit when the context menu opened; axisScaling reads it to find the matching
        /// IYaxis.
        /// </summary>
        protected Axis chartAxis;
        
        #region public methods
        /// <summary>
        /// Builds the layout, fixes the chart culture, adds two default series, creates the context
        /// menu and starts the redraw timer. The timer ticks before Settings is set, which is
        /// harmless because sceduler_Tick reads Settings only when waitingRequests is above zero.
        /// </summary>
        public PlotXplorer()
        {
            // Writes the UI culture and the chart culture to the console for diagnosis; neither
            // value is used further.
            var language = Thread.CurrentThread.CurrentUICulture;
            Console.WriteLine("Current culture is: " + language.TwoLetterISOLanguageName);
            InitializeComponent();
            solidBackground1.AssemblyName = "ChartFX.WinForms.Adornments";
            chart.Background = solidBackground1;
            Console.WriteLine("Chartfx culture isset to: " + chart.Culture.TwoLetterISOLanguageName);

            //culture neutral culture in chart
            var ci = (CultureInfo) CultureInfo.InvariantCulture.Clone();
            // The invariant culture is cloned because CultureInfo.InvariantCulture itself is
            // read-only; the chart then formats numbers the same way whatever the user's UI
            // culture is.
            ci.NumberFormat.CurrencyDecimalSeparator = ".";
            chart.Culture = ci;

            //fill with default values, and nessesary for the "clone" method
            var series0 = new SeriesAttributes();
            var series1 = new SeriesAttributes();
            ((System.ComponentModel.ISupportInitialize)(this.chart)).BeginInit();
            // Both series are added inside BeginInit and EndInit so the chart applies them as one
            // initialization step.
            this.chart.Series.AddRange(new SeriesAttributes[] { series0, series1 });
            ((System.ComponentModel.ISupportInitialize)(this.chart)).EndInit();


            // The context menu items are created first, then added, then all hidden;
            // PlotXplorerContextMenuStrip_Opening decides on each opening which of them appear.
            plotXplorerContextMenuStrip = new ContextMenuStrip();
            plotXplorerContextMenuStrip.Opening += PlotXplorerContextMenuStrip_Opening;
            CreateXplorerContextMenuEntries();
            // Keeps the paste entry in step with the clipboard; Dispose unregisters the same
            // callback.
            ClipBoardStatus.Instance.Register(UpdateClipboardStatus);
            AddItemsPlotXplorerContextMenu();
            ContexMenuItemsAvailability(false);
            // Redraw pump: each tick checks waitingRequests, so redraws happen at most twice per
            // second from this path.
            sceduler = new Timer();
            sceduler.Interval = 500;
            sceduler.Tick += sceduler_Tick;
            sceduler.Start();
            plotArray = new Hashtable();
            // Inside the design-time host process the constructor stops here, so no server
            // connection event is subscribed while the control is only being designed.
            if (Application.ExecutablePath.IndexOf("devenv.exe", StringComparison.OrdinalIgnoreCase) > -1)
                    {
                       return;
                    }
            // Server connection changes can arrive off the UI thread;
            // OnServerConnectionStateChanged marshals its UI work itself, and Dispose removes this
            // subscription first.
            DataModelSubsystem.ConnectionService.ServerConnectionStateChanged += OnServerConnectionStateChanged;
        }

        /// <summary>
        /// Data labels are shown only when labels are switched on and the x-axis unit text equals
        /// the localized RPM unit text; any other axis hides them.
        /// </summary>
        protected void SetLabels()
        {
            if (Settings.ShowLabels && userDisplay.XAxis.UnitText == TextRepository.Instance.GetText("PhysUnit.UNIT_RPM.Text"))
            {
                userDisplay.SetDataLabels();
            }
            else
            {
                userDisplay.HideDataLabels();
            }
        }



        /// <summary>
        /// Opens the rotation dialog with the current orbit settings; on OK the type and direction
        /// are stored and the plot redrawn, and the dialog is disposed whether OK was pressed or
        /// not.
        /// </summary>
        protected void RotatePlot(SensorAngles orbitSensorAngles)
        {
            var dialog = new PlotRotationSettings(Settings.OrbitRotationAngleType, Settings.XAngle, orbitSensorAngles, Settings.PlotRotationDirection, Settings.UseOffset);
            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                Settings.OrbitRotationAngleType = dialog.RotationAngleType;
                // Off resets the angle to 0 and Manual takes the dialog's angle; any other
                // rotation type leaves the stored XAngle as it was.
                switch (Settings.OrbitRotationAngleType)
                {
                    case PlotModel.OrbitRotationType.Off :
                        Settings.XAngle = 0;
                        break;
                    case PlotModel.OrbitRotationType.Manual :
                        Settings.XAngle = dialog.XAngle;
                        break;
                }
                Settings.PlotRotationDirection = dialog.RotatingDirectionType;
                showData();

            }
            dialog.Dispose();
        }

        /// <summary>
        /// Creates every context menu entry; the selector entries call methods of selectorPlot
        /// directly, so InitializeComponent must have created selectorPlot before this runs.
        /// </summary>
        protected virtual void CreateXplorerContextMenuEntries()
        {
            // Copy and paste show Ctrl+C and Ctrl+V as shortcut keys; paste starts enabled only
            // when the selector control reports settings available for pasting.
            copySelectorSettings = new ToolStripMenuItemEx(TextRepository.Instance.GetText("_Client.Common.Copy.Text"), selectorPlot.CopySelectorSettings) { ShortcutKeys = Keys.Control | Keys.C };
            pasteSelectorSettings = new ToolStripMenuItemEx(TextRepository.Instance.GetText("Plot.SelectorPlotControl.Paste.Text"), selectorPlot.PasteSelectorSettings) { ShortcutKeys = Keys.Control | Keys.V, Enabled = SelectorPlotControl.EnablePasteSelectorSettings };
            setupTimeMenu = new ToolStripMenuItemEx(TextRepository.Instance.GetText("Plot.SetupTime.Text"), selectorPlot.SetSelectorTime);

            dataExportSpectrumtMenu = new ToolStripMenuItemEx(TextRepository.Instance.GetText("Plot.DataExport.Text"), DataExportSpectrum, SpectrumDataExportMenuName);
            dataExportScalarMenu = new ToolStripMenuItemEx(TextRepository.Instance.GetText("Plot.DataExport.Text"), DataExportScalar, ScalarDataExportMenuName);
            yAxisScalingMenu = new ToolStripMenuItemEx(TextRepository.Instance.GetText("Plot.AxisScaling.Text"), axisScaling, AxisScalingMenuName);
            xAxisScalingMenu = new ToolStripMenuItemEx(TextRepository.Instance.GetText("Plot.AxisScaling.Text"), xAxisScaling, AxisScalingMenuName);

            mainShowLastMenuItemEx = new ToolStripMenuItemEx(TextRepository.Instance.GetText("Plot.MainShowLast.Text"));
            // The five "show last" entries share selectorPlot.ShowLastX and differ only by the
            // PredefinedZoomSpans name given as third argument; the zoom-span submenu below is
            // built the same way with SetZoomSpanToX.
            var fiveMinMenuItemEx = new ToolStripMenuItemEx(TextRepository.Instance.GetText("Plot.FiveMinutes.Text"), selectorPlot.ShowLastX, PredefinedZoomSpans.FiveMinutes.ToString());
            var oneHourMenuItemEx = new ToolStripMenuItemEx(TextRepository.Instance.GetText("_Client.Common.Hour.Text"), selectorPlot.ShowLastX, PredefinedZoomSpans.OneHour.ToString());
            var oneDayMenuItemEx = new ToolStripMenuItemEx(TextRepository.Instance.GetText("_Client.Common.Day.Text"), selectorPlot.ShowLastX, PredefinedZoomSpans.OneDay.ToString());
            var oneMonthMenuItemEx = new ToolStripMenuItemEx(TextRepository.Instance.GetText("_Client.Common.Month.Text"), selectorPlot.ShowLastX, PredefinedZoomSpans.OneMonth.ToString());
            var oneYearMenuItemEx = new ToolStripMenuItemEx(TextRepository.Instance.GetText("_Client.Common.Year.Text"), selectorPlot.ShowLastX, PredefinedZoomSpans.OneYear.ToString());
            mainShowLastMenuItemEx.DropDownItems.AddRange(new ToolStripItem[] { fiveMinMenuItemEx, oneHourMenuItemEx, oneDayMenuItemEx, oneMonthMenuItemEx, oneYearMenuItemEx });

            mainSetZoomSpanMenuItemEx = new ToolStripMenuItemEx(TextRepository.Instance.GetText("Plot.SetZoomSpan.Text"));
            var fiveMinMenuItemEx2 = new ToolStripMenuItemEx(TextRepository.Instance.GetText("Plot.FiveMinutes.Text"), selectorPlot.SetZoomSpanToX, PredefinedZoomSpans.FiveMinutes.ToString());
            var oneHourMenuItemEx2 = new ToolStripMenuItemEx(TextRepository.Instance.GetText("Plot.OneHour.Text"), selectorPlot.SetZoomSpanToX, PredefinedZoomSpans.OneHour.ToString());
            var oneDayMenuItemEx2 = new ToolStripMenuItemEx(TextRepository.Instance.GetText("Plot.OneDay.Text"), selectorPlot.SetZoomSpanToX, PredefinedZoomSpans.OneDay.ToString());
            var oneMonthMenuItemEx2 = new ToolStripMenuItemEx(TextRepository.Instance.GetText("Plot.OneMonth.Text"), selectorPlot.SetZoomSpanToX, PredefinedZoomSpans.OneMonth.ToString());
            var oneYearMenuItemEx2 = new ToolStripMenuItemEx(TextRepository.Instance.GetText("Plot.OneYear.Text"), selectorPlot.SetZoomSpanToX, PredefinedZoomSpans.OneYear.ToString());
            mainSetZoomSpanMenuItemEx.DropDownItems.AddRange(new ToolStripItem[] { fiveMinMenuItemEx2, oneHourMenuItemEx2, oneDayMenuItemEx2, oneMonthMenuItemEx2, oneYearMenuItemEx2 });
        }

        /// <summary>
        /// Adds the entries in display order; subclasses may add more, but every item must be a
        /// ToolStripMenuItemEx because ContexMenuItemsAvailability and
        /// CancelXplorerContextMenuOpening cast each item to that type.
        /// </summary>
        protected virtual void AddItemsPlotXplorerContextMenu()
        {
            ToolStripItemCollection items = plotXplorerContextMenuStrip.Items;
            items.AddRange(new ToolStripMenuItemEx[]
                           {
                               setupTimeMenu,
                               copySelectorSettings,
                               pasteSelectorSettings,
                               mainShowLastMenuItemEx,
                               mainSetZoomSpanMenuItemEx,
                               dataExportSpectrumtMenu,
                               dataExportScalarMenu,
                               yAxisScalingMenu,
                               xAxisScalingMenu
                           });
        }

        /// <summary>
        /// Decides on each opening which entries appear: all are hidden first, then made available
        /// by what lies under the mouse and by the plot mode.
        /// </summary>
        protected virtual void PlotXplorerContextMenuStrip_Opening(object sender, CancelEventArgs e)
        {
            // Mouse position in chart client coordinates at the moment the menu opens, kept for
            // subclasses.
            ContextMousePoint = chart.PointToClient(MousePosition);
            ContexMenuItemsAvailability(false);
      
            // Both hit tests use the current screen position; mouseHitAxis also relies on
            // MouseEvent stored by the last ChartMouseMove.
            Axis ax = mouseHitAxis;
            bool IsSelector = mouseHitSelector;

            pasteSelectorSettings.Available = IsSelector;
            // Paste is enabled from the clipboard's content at this moment, independent of the
            // UpdateClipboardStatus callback.
            pasteSelectorSettings.Enabled = SelectorSettings.SelectorSettingsAvailableOnClipboard();
            copySelectorSettings.Available = IsSelector;
            setupTimeMenu.Available = IsSelector;
            mainShowLastMenuItemEx.Available = IsSelector;
            mainSetZoomSpanMenuItemEx.Available = IsSelector;

            // Scalar export is offered only for these time-sampled modes; a mode in neither this
            // list nor the spectrum list gets no export entry at all.
            var allItemsSampled = Settings.PlotMode == PlotModel.PlotModes.Time
                                  || Settings.PlotMode == PlotModel.PlotModes.TimeAvgMax
                                  || Settings.PlotMode == PlotModel.PlotModes.MaxHold
                                  || Settings.PlotMode == PlotModel.PlotModes.OrbitXY
                                  || Settings.PlotMode == PlotModel.PlotModes.Vector
                                  || Settings.PlotMode == PlotModel.PlotModes.ShaftCenterLine
                                  || Settings.PlotMode == PlotModel.PlotModes.FilteredOrbit;
            dataExportScalarMenu.Available = IsSelector && allItemsSampled && userDisplay != null;

            // Spectrum export is offered for the spectral and speed modes listed here, again only
            // over the selector and with a display present.
            var allItemsSpectra = Settings.PlotMode == PlotModel.PlotModes.Spec
                                  || Settings.PlotMode == PlotModel.PlotModes.SpecSpecWf
                                  || Settings.PlotMode == PlotModel.PlotModes.Orbit
                                  || Settings.PlotMode == PlotModel.PlotModes.Speed
                                  || Settings.PlotMode == PlotModel.PlotModes.Sos;
            dataExportSpectrumtMenu.Available = IsSelector && allItemsSpectra && userDisplay != null;

            // A vertical axis gets y scaling only when getAxis maps it to an IYaxis that allows
            // override; that axis is remembered in chartAxis for axisScaling.
            if (ax != null && !ax.Horizontal && isManualScalable(ax) )
            {
                chartAxis = ax;
                yAxisScalingMenu.Available = true;
            }
            else if (ax != null && ax.Horizontal && Settings.VsMode == PlotModel.VsModes.VsTime 
                && userDisplay.XAxis.YAxisHorizontal != null)
            {
                // A horizontal axis gets x scaling only in vs-time mode and only when the
                // display's x-axis has a horizontal y-axis to scale.
                xAxisScalingMenu.Available = true;
            }
        }

        /// <summary>
        /// Sets the Available flag of every item; the foreach casts each item, so any item of
        /// another type would throw.
        /// </summary>
        protected void ContexMenuItemsAvailability(bool available)
        {
            foreach (ToolStripMenuItemEx item in plotXplorerContextMenuStrip.Items)
            {
                item.Available = available;
            }
        }

        /// <summary>
        /// Clipboard callback: mirrors the selector control's paste flag onto the paste entry.
        /// </summary>
        protected void UpdateClipboardStatus(object sender, EventArgs e)
        {
            pasteSelectorSettings.Enabled = SelectorPlotControl.EnablePasteSelectorSettings;
        }

        /// <summary>
        /// True when no item is available after the opening logic ran, for example when the mouse
        /// is over no axis and not over the selector; an empty menu also gives true.
        /// </summary>
        protected bool CancelXplorerContextMenuOpening()
        {
            return !plotXplorerContextMenuStrip.Items.Cast<ToolStripMenuItemEx>().Aggregate(false, (current, item) => current || item.Available);
        }

    

        /// <summary>
        /// Sets the title of the plot, inactive for grid plot, must be overload ...
        /// 
        /// </summary>
        public virtual String PlotTitle { get { return ""; } set { } }

       /// <summary>
       /// Used by DisplayDocuWindow on the new copy so its toolbar print command is back.
       /// </summary>
       public void RestorePrintButton()
        {
            plotToolBar.RestorePrintCommand();
        }

        /// <summary>
        /// Gives internal callers the measurement list control.
        /// </summary>
        internal DisplayedMeasurements GetDisplayedMeasurements()
        {
            return displayedMeasurements;
        }
        #endregion

        #region private and protected method

        /// <summary>
        /// Dispatcher for commands raised by Settings.PlotModelChanged; commands not listed here
        /// are ignored.
        /// </summary>
        protected virtual void PlotModelChanged(PlotModel.plotCommands cmd)
        {
            switch (cmd)
            {
                case PlotModel.plotCommands.CopyToReport:
                    copyToReport();
                    break;
                case PlotModel.plotCommands.Print:
                    // Printing runs only when the toolbar allows it, and Update repaints the
                    // control right after the print.
                    if (plotToolBar.PrintEnabled())
                    {
                        print();
                        Update();
                    }
                    break;
                // LastValidData is set before getMostRecentData so the time lookup that follows
                // treats the plot as showing last valid data.
                case PlotModel.plotCommands.LastValidData:
                    Settings.LastValidData = true;
                    getMostRecentData();
                    break;
                // The span shown is the selector end minus start, both converted to unix time.
                case PlotModel.plotCommands.SelectorTimeChanged:
                    selectorPlot.UpdateTimeSpanValue(UnixTime.FromDateTime(Settings.SelectorEndTime) - UnixTime.FromDateTime(Settings.SelectorStartTime));
                    break;
                case PlotModel.plotCommands.GridOff:
                    ChartDriver.SetGrid(false);
                    break;
                case PlotModel.plotCommands.GridOn:
                    ChartDriver.SetGrid(true);
                    break;
                // Both commands end in toggleLive, which reads Settings.LiveUpdateActive, so the
                // flag must already be set when the command is raised.
                case PlotModel.plotCommands.LiveUpdateOn:
                case PlotModel.plotCommands.LiveUpdateOff:
                    toggleLive(this, EventArgs.Empty);
                    break;
                case PlotModel.plotCommands.MeasurementOnDemand:
                    RequestMeasurementOnDemand();
                    break;
                case PlotModel.plotCommands.Reload:
                    DataRequest_DataReload(this, EventArgs.Empty);
                    break;
            }
        }

        /// <summary>
        /// An exception from the base painting is caught and written to the console, so it does not
        /// leave the paint handler.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            try
            {
                base.OnPaint(e);
            }
            catch (Exception)
            {
                Console.WriteLine("paint exception");
            }
        }

        /// <summary>
        /// Shared setup a subclass calls after assigning Settings, dataRequest, selectorRequest and
        /// readOut; it wires the chart, the selector, the list and the readouts to this class, and
        /// Dispose removes most of these subscriptions.
        /// </summary>
        protected  void initializeCommon()
        {
            panel1.ContextMenuStrip = plotXplorerContextMenuStrip;

            // The list must be initialized with Settings before its snapshot and limit menu items
            // are touched below.
            displayedMeasurements.Init(Settings);
            displayedMeasurements.SnapshotMenu.Enabled = false;
            limitReadout.Visible = Settings.LimitCursor;
            rightPanel.AllowDrop = true;
            selectorPlot.AllowDrop = true;
            // The selector control gets the model, the readout box and the callback that reacts to
            // synchronization command changes.
            selectorPlot.InitSelectorPlot(Settings,readOut,EnableDisableLiveUpdateMostRecentData);
            selectorPlot.UpdateSelectorPlot(plotData,dataRequest.TimeOfLastRequest);


             // Mouse-down in any region raises Selected through setFocus; mouse-up calls
             // keepFocus, which leaves keyboard focus on the chart.
             rightPanel.MouseDown += rightPanel_MouseDown;
             rightPanel.MouseUp += rightPanel_MouseUp;
             displayedMeasurements.MouseDown += displayedMeasurements_MouseDown;
             displayedMeasurements.MouseUp += displayedMeasurements_MouseUp;
             readOut.MouseDown += readOut_MouseDown;
             readOut.MouseUp += readOut_MouseUp;
             limitReadout.MouseDown += limitReadout_MouseDown;
             limitReadout.MouseUp += limitReadout_MouseUp;
             chart.MouseDown += plot_MouseDown;
             chart.MouseUp += plot_MouseUp;
             selectorPlot.Selector.MouseDown += selector_MouseDown;
             selectorPlot.Selector.MouseUp += selector_MouseUp;



            // Menu items of the measurement list are wired to the snapshot, reference and limit
            // handlers of this class.
            displayedMeasurements.LoadSnapshotMenu.Click += loadSnapshot_Click;
            displayedMeasurements.SaveSnapshotMenu.Click += saveSnapshot_Click;
            displayedMeasurements.DisableSnapshotMenu.Click += disableSnapshot_Click;
            displayedMeasurements.contextMenuStrip.Opening +=  ContextMenuStripOpening;
            displayedMeasurements.CreateReferenceMenu.Click += CreateRefMenu_Click;
            displayedMeasurements.EditLimitMenu.Click += EditLimMenu_Click;
            // The edit-limit entry stays hidden; its handler is wired so Dispose can unhook it
            // symmetrically.
            displayedMeasurements.EditLimitMenu.Visible = false;

            displayedMeasurements.ShowLimitMenu.Click += menuItemAlarmLimit_Click;
            displayedMeasurements.ShowProfileLimitMenu.Click += menuItemProfileAlarmLimit_Click;
            // The right panel refuses drops, while the chart and the list accept measurements
            // below.
            rightPanel.DragEnter += rightPanel_DragEnter;
            // AutoScroll is off so that RightPanel_Resize and RightPanel_Layout control the
            // vertical scrollbar themselves.
            rightPanel.AutoScroll = false;
            rightPanel.VerticalScroll.Enabled = true;
            rightPanel.Resize += RightPanel_Resize;
            rightPanel.Layout += RightPanel_Layout;
            // Drops on the chart or the list add a shown measurement; drops on the selector
            // replace the selector measurement.
            chart.DragEnter += treeElementDragEnter;
            chart.DragDrop += treeElementDropped;
            chart.MouseMove += ChartMouseMove;
             
            displayedMeasurements.ListViewDisplayedMeasurements.DragEnter += treeElementDragEnter;
            displayedMeasurements.ListViewDisplayedMeasurements.DragDrop+= treeElementDropped;

            // Selector drops are judged by extractSelectorMeasurementFromDrop, which accepts
            // nothing unless a subclass overrides isSupportedSelectorMeasurement.
            selectorPlot.Selector.DragEnter += selectorElementDragEnter;
            selectorPlot.Selector.DragDrop += selectorElementDropped;
            chart.GetTip += mainPlot_GetTip;
            chart.KeyUp += Chart_KeyUp;
            chart.KeyDown += Chart_KeyDown;

            // Panel sizes are restored from Settings here and written back by the splitter
            // handlers when the user moves a splitter.
            Panel2.Height = Settings.BottomPanelHeight;
            rightPanel.Width = Settings.RightPanelWidth;

            splitter1.SplitterMoved += splitter1_SplitterMoved;
            splitter2.SplitterMoved += splitter2_SplitterMoved;

            // From here on the model's commands (print, grid, live, reload and others) reach
            // PlotModelChanged.
            Settings.PlotModelChanged += PlotModelChanged;

            // New main-plot data only queues a redraw; selector updates and changes of the
            // selected range start their own request paths.
            dataRequest.DisplayUpdate += dataRequest_DisplayUpdate;
            selectorPlot.PlotUpdate += selectorPlot_PlotUpdate;
            selectorPlot.Display.DeltaChanged += Select_Changed;

            // Selector title slots 4 and 5 get fixed glyph texts in the Webdings font, one docked
            // at the bottom and one at the top.
            selectorPlot.SelectorDriver.SetTitleSettings(4, new TitleSettings(new Font("Webdings", 10), GlobalSettings.XplorerBackGround, DockArea.Bottom, StringAlignment.Near, StringAlignment.Center));
            selectorPlot.SelectorDriver.SetPlotTitle(4, "ê");
            selectorPlot.SelectorDriver.SetTitleSettings(5, new TitleSettings(new Font("Webdings", 10), GlobalSettings.XplorerBackGround, DockArea.Top, StringAlignment.Far, StringAlignment.Center));
            selectorPlot.SelectorDriver.SetPlotTitle(5, "ê ");

            // Title slot 0 shows the not-available text until DataRequest_DataReload or
            // ShowRpmValueInSelector writes the measurement title into the same slot.
            SetSelectorTitleToNotAvailable();
             
        }

        /// <summary>
        /// Stores the hit test of each mouse move in MouseEvent for the context menu and the
        /// mouseHit properties, and turns chart tooltips off over the plot area and on elsewhere.
        /// </summary>
        void ChartMouseMove(object sender, HitTestEventArgs e)
        {
            try
            {
                // Hit testing uses absolute coordinates with the last argument true; a failure is
                // logged at info level and leaves MouseEvent as it was.
                MouseEvent = chart.HitTest(e.AbsoluteLocation.X, e.AbsoluteLocation.Y, true);
                if (sender.GetType() == typeof(Chart) && MouseEvent.HitType != HitType.PlotArea)
                {
                    (sender as Chart).ToolTips = true;
                }
                else if (sender.GetType() == typeof(Chart) && MouseEvent.HitType == HitType.PlotArea)
                {
                    (sender as Chart).ToolTips = false;
                }
            }
            catch (Exception ex)
            {
                log.Info("Mouse move in plot: " + ex.Message);
            }
         
        }


        /// <summary>
        /// Context menu strip handler for measurement list, measurement management and measurement attributes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void ContextMenuStripOpening(object sender, CancelEventArgs e)
        {
            // With nothing selected the menu is emptied and the opening cancelled.
            if (displayedMeasurements.SelectedMeasurement == null)
            {
                displayedMeasurements.contextMenuStrip.Items.Clear();
                e.Cancel = true;
                return;
            }
            // A snapshot counts as taken only when the measurement has an overlay, plotArray is
            // not empty and its plot object reports ShowSnapShot.
            bool snapshotTaken = false;

            // Items are rebuilt on every opening from the same menu item objects, depending on
            // whether the selected measurement has a valid id.
            ITreeElement measurement = displayedMeasurements.SelectedMeasurement.Measurement;
            if (measurement != null && measurement.IdValid)
            {
                if (userDisplay != null
                    && userDisplay.OverlayGet(measurement) != null // the overlay must be there.
                    && plotArray.Count > 0
                    && ((IScalarPlot)plotArray[measurement]).ShowSnapShot)
            {
                snapshotTaken = true;
            }
            // Fixed order: alarm limit, delete, snapshot, a new separator, go-to.
            displayedMeasurements.contextMenuStrip.Items.Clear();

            displayedMeasurements.contextMenuStrip.Items.AddRange(new ToolStripItem[] {displayedMeasurements.AlarmLimitMenu, displayedMeasurements.DeleteMenu, displayedMeasurements.SnapshotMenu, new ToolStripSeparator(), displayedMeasurements.GoToMenu});

            // Snapshot, disable-snapshot and delete are only possible with a valid selector
            // measurement; otherwise all three are disabled.
            if (Settings.SelectorMeasurement.Measurement != null && Settings.SelectorMeasurement.Measurement.IdValid)
            {
                // Snapshots need vs-time mode, a valid scalar selector and a shown measurement
                // that is not a profile.
                displayedMeasurements.SnapshotMenu.Enabled = Settings.VsMode == PlotModel.VsModes.VsTime
                    && Settings.SelectorMeasurement.Measurement.Id.Measurement.Type.IsValidScalar
                    && !measurement.Id.Measurement.Type.IsProfile;

                // Disable-snapshot follows whether a snapshot is currently shown for this
                // measurement.
                displayedMeasurements.DisableSnapshotMenu.Enabled = snapshotTaken;

                // remove is disabled for one-by-one handling
                displayedMeasurements.DeleteMenu.Enabled = Settings.ShowMeasurements.Count(item => item.Visible) > 1;
            }
            else
            {
                displayedMeasurements.SnapshotMenu.Enabled = false;
                displayedMeasurements.DisableSnapshotMenu.Enabled = false;
                displayedMeasurements.DeleteMenu.Enabled = false;
            }

                // A correlation CMM measurement from the same database as the current plant gets
                // the profile-limit wording on the show-limit item, with the separate
                // profile-limit item hidden.
                if (measurement.Id.Measurement.Type.IsCmm &&
                    measurement.Id.Measurement.Type.IsCorrelation &&
                    DataModelSubsystem.SetupChange.Plant != null &&
                    DataModelSubsystem.SetupChange.Plant.Key.Database == measurement.PlotKey.Database)
                {
                    displayedMeasurements.ShowProfileLimitMenu.Visible = false;
                    displayedMeasurements.ShowLimitMenu.Text = TextRepository.Instance.GetText("ProfileLimits.Show.Text");

                    ((ToolStripMenuItem)displayedMeasurements.ShowLimitMenu).Checked = displayedMeasurements.SelectedMeasurement.ShowAlarmLimits;
                }
                else
                {
                    // Removing before adding leaves exactly one subscription, because
                    // menuItemAlarmLimit_Click removes itself from this item on every click.
                    displayedMeasurements.AlarmLimitMenu.Click -= menuItemAlarmLimit_Click;
                    displayedMeasurements.AlarmLimitMenu.Click += menuItemAlarmLimit_Click;
                    displayedMeasurements.AlarmLimitMenu.DropDownItems.Clear();
                    ((ToolStripMenuItem)displayedMeasurements.AlarmLimitMenu).Checked = displayedMeasurements.SelectedMeasurement.ShowAlarmLimits;
                }

            }
            else
            {
                // A measurement without a valid id can only be deleted.
                displayedMeasurements.contextMenuStrip.Items.Clear();
                displayedMeasurements.contextMenuStrip.Items.Add(displayedMeasurements.DeleteMenu);
            }

            // The opening is cancelled only when no item was added.
            e.Cancel = displayedMeasurements.contextMenuStrip.Items.Count < 1;
        }

        /// <summary>
        /// Both export handlers pass the plot map, display, request and model to DataExport; the
        /// menu shows only the one that fits the plot mode.
        /// </summary>
        protected virtual void DataExportScalar(object sender, EventArgs e)
        {
            DataExport.DataExportScalar(plotArray, userDisplay, dataRequest, Settings);
        }

        private void DataExportSpectrum(Object sender, EventArgs e)
        {
            DataExport.DataExportSpectrum(plotArray, userDisplay, dataRequest, Settings);
        }

        /// <summary>
        /// Teardown: the server subscription goes first so no connection callback arrives
        /// mid-dispose, then timers and providers stop, then UI event handlers are removed and
        /// owned controls disposed before the base class.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Removal is safe even when the constructor returned early in the designer, since
            // removing a handler that was never added has no effect.
            DataModelSubsystem.ConnectionService.ServerConnectionStateChanged -= OnServerConnectionStateChanged;
            if (sceduler != null)
            {
                sceduler.Stop();
            }

            // The throttle timer is dropped so a later tick cannot replay a cursor update on
            // disposed controls.
            if (updateTimer != null)
            {
                updateTimer.Stop();
                updateTimer = null;
            }

            // Unregistering the providers stops callbacks that would otherwise start data loads
            // after disposal.
            if (lastMeas != null)
            {
                lastMeas.Unregister();
            }

            if (dataRequest != null)
            {
                dataRequest.DisplayUpdate -= dataRequest_DisplayUpdate;
                selectorRequest.CleanUp();
            }

            if (newData != null)
            {
                newData.Unregister();
            }

            ClipBoardStatus.Instance.Unregister(UpdateClipboardStatus);

            // Every handler added to the list in initializeCommon and ContextMenuStripOpening is
            // removed before disposal.
            if (displayedMeasurements != null)
            {
                displayedMeasurements.LoadSnapshotMenu.Click -= loadSnapshot_Click;
                displayedMeasurements.SaveSnapshotMenu.Click -= saveSnapshot_Click;
                displayedMeasurements.DisableSnapshotMenu.Click -= disableSnapshot_Click;
                displayedMeasurements.contextMenuStrip.Opening -= ContextMenuStripOpening;
                displayedMeasurements.CreateReferenceMenu.Click -= CreateRefMenu_Click;
                displayedMeasurements.EditLimitMenu.Click -= EditLimMenu_Click;
                displayedMeasurements.ShowLimitMenu.Click -= menuItemAlarmLimit_Click;
                displayedMeasurements.ShowProfileLimitMenu.Click -= menuItemProfileAlarmLimit_Click;
                displayedMeasurements.AlarmLimitMenu.Click -= menuItemAlarmLimit_Click;
                displayedMeasurements.ListViewDisplayedMeasurements.DragEnter -= treeElementDragEnter;
                displayedMeasurements.ListViewDisplayedMeasurements.DragDrop -= treeElementDropped;
            }

            // The chart's handlers are removed before the chart itself is disposed here, ahead of
            // the container's own disposal.
            if (chart != null)
            {
                chart.GetTip -= mainPlot_GetTip;
                chart.KeyUp -= Chart_KeyUp;
                chart.KeyDown -= Chart_KeyDown;
                chart.MouseDown -= plot_MouseDown;
                chart.MouseUp -= plot_MouseUp;
                chart.DragEnter -= treeElementDragEnter;
                chart.DragDrop -= treeElementDropped;
                chart.MouseMove -= ChartMouseMove;
                // The chart is disposed explicitly, besides any disposal through components in
                // base.Dispose.
                chart.Dispose();
            }

            if (selectorPlot != null)
            {
                selectorPlot.PlotUpdate -= selectorPlot_PlotUpdate;
                selectorPlot.Display.DeltaChanged -= Select_Changed;
                selectorPlot.Selector.DragEnter -= treeElementDragEnter;
                selectorPlot.Selector.DragDrop -= treeElementDropped;
                selectorPlot.Dispose();
            }

            if (selectorRequest != null)
            {
                selectorRequest.DataChanged -= selectorRequest_DisplayUpdate;
                selectorRequest.DataChanged -= selectorRequest_DataReload;
                selectorRequest.TimeDataChanged -= selectorRequest_TimeDataUpdated;
            }

            // Removes the model command subscription and the selector measurement's one-shot
            // change handlers that may still be pending.
            if (Settings != null)
            {
                Settings.PlotModelChanged -= PlotModelChanged;
                if (Settings.SelectorMeasurement != null)
                {
                    Settings.SelectorMeasurement.Changed -= LastMeas_element_Changed;
                    Settings.SelectorMeasurement.Changed -= firstelement_Changed;
                }
            }

            if (enableDisableModCommand != null && Settings != null)
            {
                Settings.ShowMeasurementAdded -= enableDisableModCommand.AddMeasurement;
                Settings.ShowMeasurementDeleted -= enableDisableModCommand.RemoveMeasurement;

            }
            if (enableDisableModCommand != null)
            {
                enableDisableModCommand.MoDButtonStatusChanged -= EnableDisableMeasurementOnDemand;
                enableDisableModCommand.Dispose();
            }
            // The chart driver is disposed through the virtual hook so subclasses can release
            // their own driver resources too.
            DiposeChartDriver();

            // components is disposed only on an explicit Dispose call, as in the designer pattern.
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }
        /// <summary>
        /// Disposes the current driver when present; subclasses may override to release more.
        /// </summary>
        protected virtual void DiposeChartDriver()
        {
            if(ChartDriver != null)
            {
                ChartDriver.Dispose();
            }
        }

        /// <summary>
        /// Setting a driver disposes the current one first, so code holding the old driver must not
        /// use it after assignment.
        /// </summary>
        protected ChartDriver ChartDriver
        {
            get
            {
                return _chartDriver;
            }
            set
            {
                if (_chartDriver != null)
                {
                    DiposeChartDriver();
                }
                _chartDriver = value;
            }
        }

        /// <summary>
        /// Rejects every drag over the right panel.
        /// </summary>
        protected void rightPanel_DragEnter(Object sender, DragEventArgs e)
        {
            e.Effect = DragDropEffects.None;
        }

        /// <summary>
        /// Redraw pump. With N pending requests it draws now and leaves 1 pending when N is above 1
        /// and live update is off, else 0. Example: 3 pending with live off draws now and once more
        /// on the next tick; with live on it draws once.
        /// </summary>
        protected virtual void sceduler_Tick(object sender, EventArgs e)
        {
            if (waitingRequests > 0)
            {
                // The remaining count is reduced to at most one follow-up draw, however many
                // requests arrived.
                this.waitingRequests = waitingRequests - 1 > 0 && !Settings.LiveUpdateActive ? 1 : 0;
                this.showData();
                // A selector sync requested by getMostRecentData is done only after the first
                // redraw following it.
                if (delayedSynchronization)
                {
                    delayedSynchronization = false;
                    this.selectorPlot.RequestSync();
                }
            }
        }

        /// <summary>
        /// Init all data needed for new meas -> must be call at the end of every overloaded one! 
        /// </summary>
        protected virtual void NewMeas()
        {
            // Without machine and plant keys the work is postponed; ParentMachineUpdated runs when
            // the parent machine is known and comes back here for time-array selectors.
            if (selectorPlot.MachineKey == null || selectorPlot.PlantKey == null)
            {
                Settings.SelectorMeasurement.RegisterParentMachineUpdated(new EventHandler(ParentMachineUpdated));
                return;
            }

            selectorPlot.UpdateSelectorSettings();
            // In live or last-valid mode the last measurement time is fetched first, and
            // LastMeas_ValueChanged then recenters the window and creates selector data; otherwise
            // selector data is created from the current window.
            if (Settings.LiveUpdateActive || Settings.LastValidData)
            {
                if (Settings.SelectorMeasurement.IsLoaded)
                {
                    // When the selector is not yet loaded, its next Changed event runs
                    // LastMeas_element_Changed, which fetches the time and reloads.
                    GetLastMeasTime();
                }
                else
                {
                    Settings.SelectorMeasurement.Changed += LastMeas_element_Changed;
                }
            }
            else
            {
                // Old request lists are cleared before creating selector data, so plots from the
                // previous selector are not requested again.
                if (Settings.SelectorMeasurement.IsLoaded)
                {
                    dataRequest.ClearSpectrumList();
                    dataRequest.ClearProfileList();
                    dataRequest.ClearSegList();
                    createSelectorData();
                }
                else
                {
                        Settings.SelectorMeasurement.Changed += Element_Changed;                    
                }
            }
            // Shows the current window length as end minus start in unix time.
            selectorPlot.UpdateTimeSpanValue(UnixTime.FromDateTime(Settings.SelectorEndTime) - UnixTime.FromDateTime(Settings.SelectorStartTime));

            // Live handling is started or stopped to match the model, and a redraw is queued for
            // the next tick.
            toggleLive(this, EventArgs.Empty);
            showDataWaiting();
        }

        /// <summary>
        /// Once loaded, the first Changed event of the selector measurement aligns live handling
        /// with the model; in the designer nothing is subscribed.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (Application.ExecutablePath.IndexOf("devenv.exe", StringComparison.OrdinalIgnoreCase) > -1) return;
            Settings.SelectorMeasurement.Changed += OnselectordataLoaded;
        }

        /// <summary>
        /// One-shot: removes itself before calling toggleLive.
        /// </summary>
        private void OnselectordataLoaded(object sender, EventArgs e)
        {
            Settings.SelectorMeasurement.Changed -= OnselectordataLoaded;
            toggleLive(this, EventArgs.Empty);
        }

        /// <summary>
        /// One-shot for NewMeas: the handler is removed before the sender check, so a change raised
        /// by an ITreeElement removes the subscription without creating selector data.
        /// </summary>
        protected void Element_Changed(object sender, EventArgs e)
        {
            Settings.SelectorMeasurement.Changed -= Element_Changed;
            if ((sender as ITreeElement) != null) return;

            createSelectorData();

        }

        /// <summary>
        /// Reacts to a change of the selected range in the selector: the range is stored in
        /// Settings, and with displayUpdate the spectrum and profile requests are refreshed and a
        /// redraw queued.
        /// </summary>
        protected virtual void Select_Changed(object sender, DeltaEventArgs e)
        {
           
            log.Info("select_Changed from" + sender);
            selectorPlot.ShowSelectRange();
            // XFromValue and XToValue are read after ShowSelectRange so the stored range matches
            // what the selector now shows.
            Settings.DeltaUnixStartTime = selectorPlot.XFromValue;
            Settings.DeltaUnixEndTime = selectorPlot.XToValue;

            if (e.displayUpdate)
            {
                dataRequest.UpdateProfileFromList();
                dataRequest.UpdateSpectrumFromList();
                
                log.Info("select_Changed: nearly finished");
                this.showDataWaiting();
            }
        }

        /// <summary>
        /// Runs the starting hook, the body and the ending hook in that order; the hooks are empty
        /// in the base class and the body may be throttled.
        /// </summary>
        protected void ICursor_CursorChanged(object sender, CursorEventArgs e)
        {
            ICursor_CursorChangedStartingHook(sender, e);
            DoICursor_CursorChanged(sender, e);
            ICursor_CursorChangedEndingHook(sender, e);
        }

        protected virtual void DoICursor_CursorChanged(object sender, CursorEventArgs e)
        {
            // Nothing happens while no plots are loaded.
            if (plotArray.Count > 0)
            {
                // Zero or negative positions are stored only in time mode. Other modes keep the
                // last positive position. It is stored before the throttle, so that a redraw in
                // between puts the cursors back where the user left them.
                if (e.Position > 0|| Settings.VsMode== PlotModel.VsModes.VsTime)
                {
                    Settings.CursorXValue = e.Position;
                }

                #region Throttling code
                // Monitor locks are re-entrant, so UpdateTimerOnTick can call this method while it
                // already holds the lock on the same thread.
                lock (threadSynchronizer)
                {
                    // Inside the window only the newest event is kept; it is drawn by
                    // UpdateTimerOnTick, which bypasses the hooks.
                    if (timerIsRunning)
                    {
                        lastReceivedEventArgs = e;
                        lastSender = sender;
                        return;
                    }
                    else
                    {
                        // The first update creates the timer, and each drawn update starts a new
                        // 500 ms window.
                        if (updateTimer == null)
                        {
                            updateTimer = new Timer();
                            updateTimer.Interval = 500;
                            updateTimer.Tick += UpdateTimerOnTick;
                        }
                        updateTimer.Start();
                        timerIsRunning = true;
                    }
                }
                #endregion

                string strx = CreateCursorXLabel(sender, e);

                ((ICursor)sender).WriteLine(Color.White, 0, strx);



                int i = 1;
                SortedList yval = userDisplay.GetOverlayValues(e.Position);
                InsertCursorTextForMeasurementsFromNotAvailableServers(yval);

                for (int de = 0; de < yval.Count; de++)
                {
                    ((ICursor)sender).WriteLine(((CursorString)yval.GetByIndex(de)).col, i++, ((CursorString)yval.GetByIndex(de)).text);
                }

                // Machine states of primary measurements are updated for the same position and the
                // list is refreshed.
                DisplayMachineStatesForPrimaries(e.Position);
            }
        }

        /// <summary>
        /// Closes the throttle window and replays the stored event; the replay opens a new window
        /// because timerIsRunning is false again when it runs.
        /// </summary>
        private void UpdateTimerOnTick(object sender, EventArgs eventArgs)
        {
            lock (threadSynchronizer)
            {
                // The state is reset under the lock before the replay, so events arriving
                // meanwhile are queued for the next window.
                timerIsRunning = false;
                updateTimer.Stop();
                if (lastReceivedEventArgs != null)
                {
                    object s = lastSender;
                    CursorEventArgs e = lastReceivedEventArgs;
                    lastSender = null;
                    lastReceivedEventArgs = null;
                    DoICursor_CursorChanged(s, e);
                }
            }
        }

        /// <summary>
        /// Adds a "no data" line for each visible measurement that has no overlay value, in the
        /// colour a y-axis with that display number uses; yval must be keyed by int display index
        /// for ContainsKey to match.
        /// </summary>
        protected virtual void InsertCursorTextForMeasurementsFromNotAvailableServers(SortedList yval)
        {
            for (int index = 0; index < Settings.ShowMeasurements.Length; index++)
            {
                if (Settings.ShowMeasurements[index].Visible && !yval.ContainsKey(index))
                {
                    CursorString pair;
                    pair.col = new Yaxis { DisplayNumber = index }.CurveColor;
                    pair.text = TextRepository.Instance.GetText("Plot.NoData.Text");
                    yval.Add(index, pair);
                }
            }
        }

        /// <summary>
        /// Hooks around the cursor update; both are empty here and run around the body but not
        /// around a throttled replay.
        /// </summary>
        protected virtual void ICursor_CursorChangedStartingHook(object sender, CursorEventArgs e)
        {
        }

        protected virtual void ICursor_CursorChangedEndingHook(object sender, CursorEventArgs e)
        {
        }

        protected virtual string CreateCursorXLabel(object sender, CursorEventArgs e)
        {
            string strx = "Unknown";
            if (e.PositionValue == TextRepository.Instance.GetText("Plot.OutOfRange.Text"))
            {
                strx = " " + e.PositionValue;
            }
            else if (userDisplay.XAxis.Id == Xtype.FreqHz)
            {
                // The prefix comes from the position itself when Hz are shown, or from its
                // reciprocal otherwise.
                EngineeringUnit unit = Settings.HzRatherThanCpm ? new EngineeringUnit(e.Position) : new EngineeringUnit(1 / e.Position);

                strx = userDisplay.XAxis.PhysicalParameter + ": " + e.PositionValue + " " + unit.Prefix + userDisplay.XAxis.UnitText;
            }
            else
            {
                strx = userDisplay.XAxis.PhysicalParameter + ": " + e.PositionValue + " " + userDisplay.XAxis.UnitText;
            }

            return strx;
        }


        /// <summary>
        /// Delta-diff readout with per-curve checkboxes: it samples both cursors, writes the
        /// header, value-difference and position-difference lines, then one position line per
        /// cursor, a "1 2" column header and one line per curve with both cursors' values.
        /// </summary>
        protected virtual void deltadiffcheckboxcursor_changed(object sender, DeltaDiffEventArgs e)
        {
            if (plotArray.Count > 0)
            {
                // A cursor that is out of range keeps its previous value list, so its last valid
                // readings stay in the readout.
                if (e.Position1Value != TextRepository.Instance.GetText("Plot.OutOfRange.Text"))
                {
                    _cursorDiff1Values = FillCursValList(e.Position1);
                }
                if (e.Position2Value != TextRepository.Instance.GetText("Plot.OutOfRange.Text"))
                {
                    _cursorDiff2Values = FillCursValList(e.Position2);
                }

                SortedList yval;

                // The value difference uses the curves whose checkboxes are ticked, see
                // ComputeValDiffLabel.
                string p1label = ComputeValDiffLabel();

                string p1label2 = ComputePositionDiffLabel(e);

                ((IDeltaDiffCursor)sender).WriteLine(Color.White, 0, TextRepository.Instance.GetText("Plot.ToggleDeltaDiffCursorCommand.Text"));

                ((IDeltaDiffCursor)sender).WriteLine(Color.White, 1, p1label);
                ((IDeltaDiffCursor)sender).WriteLine(Color.White, 2, p1label2);
                int i = 3;

                for (int cursNum = 0; cursNum < 2; cursNum++)
                {
                    // Each cursor's position is taken from the first entry of its value list; an
                    // empty list gives -1, which the branches below treat as out of range.
                    double position = cursNum == 0 ? ((_cursorDiff1Values.Count > 0) ? _cursorDiff1Values[0].Pos : -1) : ((_cursorDiff2Values.Count > 0) ? _cursorDiff2Values[0].Pos : -1);
                    string positionValue = TextRepository.Instance.GetText("Plot.OutOfRange.Text");
                    // Only time and degree axes get a formatted position; on any other axis the
                    // position stays the out-of-range text and the label falls back to the raw
                    // event value.
                    switch (userDisplay.XAxis.Id)
                    {
                        case Xtype.Time:
                            positionValue = position != -1
                                ? UnixTime.Format2String(position, "yyyy-MM-dd HH:mm:ss.ff")
                                : TextRepository.Instance.GetText("Plot.OutOfRange.Text");
                            break;
                        case Xtype.Deg:
                        case Xtype.Degrees:
                            positionValue = position != -1
                                ? (cursNum == 0 ? e.Position1Value : e.Position2Value)
                                : TextRepository.Instance.GetText("Plot.OutOfRange.Text");
                            break;
                    }
                    string preflabel = cursNum == 0
                        ? TextRepository.Instance.GetText("Plot.FirstDeltaDiff.Text")
                        : TextRepository.Instance.GetText("Plot.SecondDeltaDiff.Text");
                    // Time axes show the position as "yyyy-MM-dd HH:mm:ss.ff"; degree axes reuse
                    // the event's own value text.
                    string positionLabel = "Unknown";
                    if (positionValue == TextRepository.Instance.GetText("Plot.OutOfRange.Text"))
                    {
                        positionLabel = " " + (cursNum == 0 ? e.Position1Value : e.Position2Value);
                    }
                    else
                    {
                        switch (userDisplay.XAxis.Id)
                        {
                            case Xtype.Time:
                                positionLabel = string.Format("\t{0} {1}: \t{2} {3} ", preflabel, userDisplay.XAxis.PhysicalParameter, positionValue, userDisplay.XAxis.UnitText);
                                break;
                            case Xtype.Deg:
                            case Xtype.Degrees:
                                positionLabel = string.Format("\t{0} {1} : \t{2} {3}", preflabel, userDisplay.XAxis.PhysicalParameter, positionValue, userDisplay.XAxis.UnitText);
                                break;
                        }
                    }
                    ((IDeltaDiffCursor)sender).WriteLine(Color.White, i, positionLabel);
                    i++;
                }

                ((IDeltaDiffCursor)sender).WriteLine(Color.White, i++, string.Format("{0}   {1}", "1", "2"));

                // One line per curve combining both cursors' values; the colour comes from the
                // overlay entry the first time an index is seen, and later passes only replace the
                // text.
                Dictionary<int, CursorString> res = new Dictionary<int, CursorString>(_cursorDiffCheckBoxes.Count);
                for (int cursNum = 0; cursNum < 2; cursNum++)
                {
                    double position = cursNum == 0 ? ((_cursorDiff1Values.Count > 0) ? _cursorDiff1Values[0].Pos : -1) : ((_cursorDiff2Values.Count > 0) ? _cursorDiff2Values[0].Pos : -1);

                    // The overlay list at each cursor position only decides how many curve lines
                    // are written and their colours; the values come from the stored lists.
                    yval = userDisplay.GetOverlayValues(position);
                    for (int index = 0; index < yval.Count; index++)
                    {
                        string valstr1 = "";
                        string valstr2 = "";
                        // Each part of a cursor's value is formatted by that curve's y-axis
                        // FormattedDiff with tabs removed; an invalid unit or a missing index
                        // gives the invalid text instead.
                        if (_cursorDiff1Values.Count > index && _cursorDiff1Values.Count > 0)
                        {
                            for (int j = 0; j < _cursorDiff1Values[index].Value.Length; j++)
                            {
                                // The unit is compared with the localized invalid text, which
                                // FillCursValList stores when no unit was known for the curve.
                                if (_cursorDiff1Values[index].Unit != TextRepository.Instance.GetText("Plot.InvalidValue.Text"))
                                {
                                    valstr1 += string.Format("{0} ", userDisplay.OverlayGet(_cursorDiff1Values[index].Key).Axis.FormattedDiff(Convert.ToDouble(_cursorDiff1Values[index].Value[j].ToString().Replace("\t", "")), _cursorDiff1Values[index].Unit.Replace("\t", "")).Replace("\t", ""));
                                }
                                else
                                {
                                    valstr1 += TextRepository.Instance.GetText("Plot.InvalidValue.Text");
                                }
                            }
                        }
                        else
                        {
                            valstr1 = TextRepository.Instance.GetText("Plot.InvalidValue.Text");
                        }
                        // Same formatting for the second cursor's stored values.
                        if (_cursorDiff2Values.Count > index && _cursorDiff2Values.Count > 0)
                        {
                            for (int j = 0; j < _cursorDiff2Values[index].Value.Length; j++)
                            {
                                if (_cursorDiff2Values[index].Unit != TextRepository.Instance.GetText("Plot.InvalidValue.Text"))
                                {

                                    valstr2 += string.Format("{0} ", userDisplay.OverlayGet(_cursorDiff2Values[index].Key).Axis.FormattedDiff(Convert.ToDouble(_cursorDiff2Values[index].Value[j].ToString().Replace("\t", "")), _cursorDiff2Values[index].Unit.Replace("\t", "")).Replace("\t", ""));
                                }
                                else
                                {
                                    valstr2 += TextRepository.Instance.GetText("Plot.InvalidValue.Text");
                                }
                            }
                        }
                        else
                        {
                            valstr2 = TextRepository.Instance.GetText("Plot.InvalidValue.Text");
                        }
                        // The colour of a curve line is fixed by the first overlay entry met for
                        // that index.
                        if (!res.ContainsKey(index))
                        {
                            res.Add(index, (CursorString)yval.GetByIndex(index));
                        }
                        CursorString cs = res[index];
                        cs.text = string.Format("\t{2}: {0} \t{3}: {1}", valstr1, valstr2,
                            TextRepository.Instance.GetText("Plot.FirstDeltaDiff.Text"),
                            TextRepository.Instance.GetText("Plot.SecondDeltaDiff.Text"));
                        res[index] = cs;
                    }
                }
                // Curve lines follow the column header in the order their indexes were first
                // added.
                foreach (KeyValuePair<int, CursorString> cs in res)
                {
                    ((IDeltaDiffCursor)sender).WriteLine(cs.Value.col, i++, cs.Value.text);
                }
                // Positions of zero or below are not stored, so a reset cursor keeps its last
                // positive position in the model.
                if (e.Position1 > 0)
                {
                    Settings.DeltaDiffXCursor1 = e.Position1;
                }
                if (e.Position2 > 0)
                {
                    Settings.DeltaDiffXCursor2 = e.Position2;
                }

                // Which of the two cursors is selected is stored in every case.
                Settings.DeltaDiffSelected = e.FirstSelected;
            }
        }

        /// <summary>
        /// Writes the readout, stores the positions and then calls the subclass hook, only while
        /// plots are loaded.
        /// </summary>
        protected void IDeltaDiffCursor_CursorChanged(object sender, DeltaDiffEventArgs e)
        {
            if (plotArray.Count > 0)
            {
                IDeltaDiffCursor_WriteReadout(sender, e);
                IDeltaDiffCursor_UpdateSettings(e);
                IDeltaDiffCursor_DoCursorChanged(e);
            }    
        }

        /// <summary>
        /// Hook for subclasses after the readout and settings are updated; empty here.
        /// </summary>
        protected virtual void IDeltaDiffCursor_DoCursorChanged(DeltaDiffEventArgs e)
        {
        }

        /// <summary>
        /// Collects the parts of cursor j's label (0 first, otherwise second): its position and
        /// value text, the localized cursor name, the position caption (a fixed text for OrbitXY
        /// and Vector, the axis parameter otherwise) and the unit, which is empty when out of
        /// range.
        /// </summary>
        protected void CreateDeltaDiffSubstrings(DeltaDiffEventArgs e, int j, out double position,
                                                                out string positionValue, out string preflabel,
                                                                out string preflabelPart2, out string unit)
        {
            position = j == 0 ? e.Position1 : e.Position2;
            positionValue = j == 0 ? e.Position1Value : e.Position2Value;
            preflabel = j == 0
                ? TextRepository.Instance.GetText("Plot.FirstDeltaDiff.Text")
                : TextRepository.Instance.GetText("Plot.SecondDeltaDiff.Text");
            // Orbit XY and vector plots have no physical x parameter, so a generic position
            // caption is used.
            preflabelPart2 = Settings.PlotMode == PlotModel.PlotModes.OrbitXY || Settings.PlotMode == PlotModel.PlotModes.Vector
                ? TextRepository.Instance.GetText("Plot.DeltaDiffIosition.Text")
                : userDisplay.XAxis.PhysicalParameter;
            // An out-of-range value is shown without a unit.
            unit = positionValue == TextRepository.Instance.GetText("Plot.OutOfRange.Text") ? string.Empty : userDisplay.XAxis.UnitText;
        }

        /// <summary>
        /// Line order: header, value-difference lines, position-difference line, then the pin
        /// readouts of GetDeltaDiffPinsReadouts, each written at its index.
        /// </summary>
        protected virtual void IDeltaDiffCursor_WriteReadout(object sender, DeltaDiffEventArgs e)
        {
            List<CursorLine> strings = new List<CursorLine>
                               {
                                   new CursorLine(Color.White, TextRepository.Instance.GetText("Plot.ToggleDeltaDiffCursorCommand.Text"))
                               };

            // GetValueDiffCursorLine returns one line in the base class; overrides may return
            // more, and the lines after shift down accordingly.
            strings.AddRange(GetValueDiffCursorLine(e));
            strings.Add(GetPositionDiffCursorLine(e));
            strings.AddRange(GetDeltaDiffPinsReadouts(e));

            int i = 0;
            foreach (var str in strings)
            {
                ((IDeltaDiffCursor) sender).WriteLine(str.Color, i, str.FormattedText);
                i++;
            }
        }

        /// <summary>
        /// Shows the absolute distance between the two cursors with up to three decimals and
        /// thousands grouping. Example: 12.5 and 50 give "37.5".
        /// </summary>
        protected virtual CursorLine GetPositionDiffCursorLine(DeltaDiffEventArgs e)
        {
            string strp = string.Format("{0} {1}:\t\t {2}", userDisplay.XAxis.PhysicalParameter, TextRepository.Instance.GetText("Plot.DeltaDiffFreq.Text"), TextRepository.Instance.GetText("Plot.InvalidValue.Text"));
            // Abs makes the result the same whichever cursor is on the left.
            double distance = Math.Abs(e.Position1 - e.Position2);
            strp = string.Format("{0} {1}:\t\t {2:#,0.###}{3} ", userDisplay.XAxis.PhysicalParameter, TextRepository.Instance.GetText("Plot.DeltaDiffFreq.Text"), distance, userDisplay.XAxis.UnitText);
            return new CursorLine(Color.White, strp); 
        }

        /// <summary>
        /// Shows the ratio of the first curve's value at the left cursor to its value at the right
        /// cursor. Example: 2.0 on the left and 4.0 on the right give "0.5"; if either value is -1
        /// the invalid text is shown.
        /// </summary>
        protected virtual List<CursorLine> GetValueDiffCursorLine(DeltaDiffEventArgs e)
        {
            var strings = new List<CursorLine>();
            // The cursors are ordered by position first, so the ratio is left over right whichever
            // cursor the user moved.
            double position1 = e.Position1 >= e.Position2 ? e.Position2 : e.Position1;
            double position2 = e.Position1 >= e.Position2 ? e.Position1 : e.Position2;
            string value1 = e.Position1 >= e.Position2 ? e.Position2Value : e.Position1Value;
            string value2 = e.Position1 >= e.Position2 ? e.Position1Value : e.Position2Value;

            double temp1 = GetCursorValue(position1, value1);
            double temp2 = GetCursorValue(position2, value2);
                                
            string strp;
            // -1 is the "no value" mark returned by GetCursorValue.
            if (temp1 != -1 && temp2 != -1)
            {
                strp = string.Format("{0}:\t\t {1:#,0.##} ", TextRepository.Instance.GetText("Plot.DeltaDiffAmp.Text"), temp1 / temp2);
            }
            else
            {
                strp = string.Format("{0}:\t\t {1} ", TextRepository.Instance.GetText("Plot.DeltaDiffAmp.Text"), TextRepository.Instance.GetText("Plot.InvalidValue.Text"));
            }
            strings.Add(new CursorLine(Color.White, strp));

            return strings;
        }

        /// <summary>
        /// Returns null in the base class; IDeltaDiffCursor_WriteReadout passes the result to
        /// List.AddRange, which needs a non-null collection, so a subclass using that readout
        /// overrides this.
        /// </summary>
        protected virtual List<CursorLine> GetDeltaDiffPinsReadouts(DeltaDiffEventArgs e)
        {
            return null;
        }

        /// <summary>
        /// Reads the first curve's value at a position as a number, or -1 when it is invalid, out
        /// of range or consists of two parts separated by ';'.
        /// </summary>
        private double GetCursorValue(double position, string positionValue)
        {
            double cursorValue = -1;
            SortedList yval = userDisplay.GetOverlayValues(position);
            // Only overlay entry 0, the first curve, is considered.
            if ((((CursorString)yval.GetByIndex(0)).text == TextRepository.Instance.GetText("Plot.InvalidValue.Text")) || positionValue == TextRepository.Instance.GetText("Plot.OutOfRange.Text"))
            {
                cursorValue = -1;
            }
            else
            {
                // The unit-less overlay gives plain numbers; text with ';' holds two values and is
                // not converted.
                yval = userDisplay.GetOverlayValuesWU(position);
                if (yval.GetByIndex(0).ToString() != TextRepository.Instance.GetText("Plot.InvalidValue.Text") && !yval.GetByIndex(0).ToString().Contains(";"))
                {
                    cursorValue = Convert.ToDouble(yval.GetByIndex(0));
                }
            }
            return cursorValue;
        }

        /// <summary>
        /// Stores positive cursor positions only, and the selected cursor in every case.
        /// </summary>
        protected virtual void IDeltaDiffCursor_UpdateSettings(DeltaDiffEventArgs e)
        {
            if (e.Position1 > 0)
            {
                Settings.DeltaDiffXCursor1 = e.Position1;
            }
            if (e.Position2 > 0)
            {
                Settings.DeltaDiffXCursor2 = e.Position2;
            }

            Settings.DeltaDiffSelected = e.FirstSelected;
        }

        protected virtual void harmocursor_changed(object sender, HarmonicEventArgs e)
        {
            if (plotArray.Count > 0)
            {
                string preflabel = "Unknown";
                string ofLabel = "Unknown";
                int j;
                SortedList yval;
                string hs;
                // Ordinal suffix for HarmoSelected; the number shown is HarmoSelected + 1.
                // Example: 1 gives "2nd", 2 gives "3rd", 3 gives "4th"; 0 shows the fundamental
                // label without a number.
                switch (e.HarmoSelected)
                {
                    case 0:
                        hs = "";
                        break;
                    case 1:
                        hs = "nd";
                        break;
                    case 2:
                        hs = "rd";
                        break;
                    default:
                        hs = "th";
                        break;
                }
                // On a frequency axis the engineering prefix is put before the unit, taken from
                // the fundamental's position or its reciprocal when Hz are not used.
                if (userDisplay.XAxis.Id == Xtype.FreqHz)
                {
                    EngineeringUnit unit = Settings.HzRatherThanCpm ? new EngineeringUnit(e.Position) : new EngineeringUnit(1 / e.Position);

                    preflabel = String.Format("{0}{1} {2}: {3} {4}{5}",
                                              e.HarmoSelected == 0 ? TextRepository.Instance.GetText("Plot.HarmoFund.Text") : (e.HarmoSelected + 1).ToString(),
                                              hs, userDisplay.XAxis.PhysicalParameter, e.FreqHarmoSelectedValue, unit.Prefix, userDisplay.XAxis.UnitText);
                    ofLabel = String.Format("{3}:\t {0} {1}{2}\t ", e.PositionValue, unit.Prefix, userDisplay.XAxis.UnitText, TextRepository.Instance.GetText("Plot.HarmoFund.Text"));
                }
                else
                {
                    preflabel = String.Format("{0}{1} {2}: {3} {4}",
                                              e.HarmoSelected == 0 ? TextRepository.Instance.GetText("Plot.HarmoFund.Text") : (e.HarmoSelected + 1).ToString(),
                                              hs, userDisplay.XAxis.PhysicalParameter, e.FreqHarmoSelectedValue, userDisplay.XAxis.UnitText);
                    ofLabel = String.Format("{2}:\t {0} {1}\t ", e.PositionValue, userDisplay.XAxis.UnitText, TextRepository.Instance.GetText("Plot.HarmoFund.Text")); 
                }

                ((IHarmoCursor)sender).WriteLine(Color.White, 0, preflabel);

                // The fundamental's position is stored only when positive; the selected harmonic
                // and auto-adjust state are stored in every case.
                if (e.Position > 0)
                {
                    Settings.HarmoCursorXFund = e.Position;
                }
                Settings.HarmoCursorSelectedHarmo = e.HarmoSelected;
                Settings.HarmoCursorAutoAdjust = e.AutoAdjust.On;



                j = 1;
                // The values are read at the selected harmonic's frequency, not at the
                // fundamental.
                yval = userDisplay.GetOverlayValues(e.FreqHarmoSelected);
                for (int i = 0; i < yval.Count; i++)
                {
                    string strvals = ((CursorString)yval.GetByIndex(i)).text;
                    ((IHarmoCursor)sender).WriteLine(((CursorString)yval.GetByIndex(i)).col, j++, strvals);
                    // With auto adjust each curve gets a second line prefixed "(A)" whose first
                    // token is replaced by the auto-adjusted RMS.
                    if (e.AutoAdjust.On)
                    {
                        // The text is split on single whitespace characters, the first token
                        // replaced by the RMS with up to three decimals and a tab, empty tokens
                        // removed, a tab added to the last token and the rest joined by spaces.
                        // Example: "1.23 mm/s" with RMS 1.4 becomes "1.4\t mm/s\t".
                        List<string> SplittedStringArray = new List<string>(Regex.Split(strvals, @"\s"));
                        SplittedStringArray[0] = string.Format("{0:#,0.###}\t", e.AutoAdjust.AutoAdjustedRms);
                        while (SplittedStringArray.Remove("") && SplittedStringArray.Count > 0);
                        while (SplittedStringArray.Remove(" ") && SplittedStringArray.Count > 0);
                        // At least one token remains here, since the first token was just set to a
                        // non-empty value.
                        SplittedStringArray[SplittedStringArray.Count - 1] = SplittedStringArray[SplittedStringArray.Count - 1] + "\t";
                        strvals = string.Join(" ", SplittedStringArray.ToArray());
                        ((IHarmoCursor)sender).WriteLine(((CursorString)yval.GetByIndex(i)).col, j++, string.Format("(A) {0}", strvals));
                    }
                }
                // Without auto adjust a blank line keeps the fundamental line one row below the
                // values.
                if (!e.AutoAdjust.On)
                {
                    ((IHarmoCursor)sender).WriteLine(Color.White, j++, "");
                }
                // Markers are drawn only in spectrum mode.
                if (Settings.PlotMode == PlotModel.PlotModes.Spec)
                {
                    Color focusedMarkerColor = NorsaVex.Compass.CompassColor.DarkSlateBlue;
                    Color markerColor = NorsaVex.Compass.CompassColor.DarkGreyBlue;
                    // The driver receives the markers kept from the previous call together with
                    // the new ones; afterwards hidden copies of the new positions are kept for the
                    // next call.
                    this.ChartDriver.ShowMarkers(HarmoMarkerList, e.ListHarmos, e.MarkerOnFocus ? focusedMarkerColor : markerColor);
                    HarmoMarkerList = ClonePinList(e.ListHarmos);
                }

                ((IHarmoCursor) sender).WriteLine(Color.White, j, ofLabel);
            }
        }

        protected virtual void sidebandcursor_changed(object sender, SidebandEventArgs e)
        {
            if (plotArray.Count > 0)
            {
                string preflabel = "Unknown";
                string preflabel2 = "Unknown";
                string dtlabel = "Unknown";
                int j;
                SortedList yval;
                string ms;
                // Ordinal suffix for ModulationSelected, used with the number itself. Example: 1
                // gives "1st", 2 gives "2nd", 4 gives "4th"; 0 shows the central label without a
                // number.
                switch (e.ModulationSelected)
                {
                    case 0:
                        ms = "";
                        break;
                    case 1:
                        ms = "st";
                        break;
                    case 2:
                        ms = "nd";
                        break;
                    case 3:
                        ms = "rd";
                        break;
                    default:
                        ms = "th";
                        break;
                }
                // Same unit handling as the harmonic cursor, based on the central position.
                if (userDisplay.XAxis.Id == Xtype.FreqHz)
                {
                    EngineeringUnit unit = Settings.HzRatherThanCpm ? new EngineeringUnit(e.PositionCentral) : new EngineeringUnit(1 / e.PositionCentral);

                    preflabel = String.Format("{0}{1} {2}: {3} {4}{5}", e.ModulationSelected == 0 ? TextRepository.Instance.GetText("Plot.SidebandCentral.Text") : e.ModulationSelected.ToString(), ms, userDisplay.XAxis.PhysicalParameter, e.FreqModulSelectedValue, unit.Prefix, userDisplay.XAxis.UnitText);
                    preflabel2 = String.Format("{4} {0}:\t\t {1} {2}{3} ", userDisplay.XAxis.PhysicalParameter, e.PositionCentralValue, unit.Prefix, userDisplay.XAxis.UnitText, TextRepository.Instance.GetText("Plot.SidebandCentral.Text"));
                    dtlabel = String.Format("Delta:\t {0} {1}{2}\t ", e.DeltaValue, unit.Prefix, userDisplay.XAxis.UnitText);
                }
                else
                {
                    preflabel = String.Format("{0}{1} {2}: {3} {4}", e.ModulationSelected == 0 ? TextRepository.Instance.GetText("Plot.SidebandCentral.Text") : e.ModulationSelected.ToString(), ms, userDisplay.XAxis.PhysicalParameter, e.FreqModulSelectedValue, userDisplay.XAxis.UnitText);
                    preflabel2 = String.Format("{3} {0}:\t\t {1} {2} ", userDisplay.XAxis.PhysicalParameter, e.PositionCentralValue, userDisplay.XAxis.UnitText, TextRepository.Instance.GetText("Plot.SidebandCentral.Text"));
                    dtlabel = String.Format("Delta:\t {0} {1}\t ", e.DeltaValue, userDisplay.XAxis.UnitText);
                }
                ((ISidebandCursor)sender).WriteLine(Color.White, 0, preflabel);

                // Central position and delta are stored when the central position is positive or
                // the event comes from a zoom.
                if ((e.PositionCentral > 0) || e.Zoom)
                {
                    Settings.SidebandCursorXCentral = e.PositionCentral;
                    Settings.SidebandCursorXDelta = e.Delta;
                }
                Settings.SidebandCursorSelectedMod = e.ModulationSelected;
                Settings.SidebandCursorAutoAdjust = e.AutoAdjust.On;


                j = 1;
                // Values at the selected sideband's frequency, followed by the auto-adjust lines
                // built as in harmocursor_changed.
                yval = userDisplay.GetOverlayValues(e.FreqModulSelected);
                for (int i = 0; i < yval.Count; i++)
                {
                    string strvals = ((CursorString)yval.GetByIndex(i)).text;
                    ((ISidebandCursor)sender).WriteLine(((CursorString)yval.GetByIndex(i)).col, j++, strvals);
                    if (e.AutoAdjust.On)
                    {
                        List<string> SplittedStringArray = new List<string>(Regex.Split(strvals, @"\s"));
                        SplittedStringArray[0] = string.Format("{0:#,0.###}\t", e.AutoAdjust.AutoAdjustedRms);
                        while (SplittedStringArray.Remove("") && SplittedStringArray.Count > 0) ;
                        while (SplittedStringArray.Remove(" ") && SplittedStringArray.Count > 0) ;
                        SplittedStringArray[SplittedStringArray.Count - 1] = SplittedStringArray[SplittedStringArray.Count - 1] + "\t";
                        strvals = string.Join(" ", SplittedStringArray.ToArray());
                        ((ISidebandCursor)sender).WriteLine(((CursorString)yval.GetByIndex(i)).col, j++, string.Format("(A) {0}", strvals));
                    }
                }
                // Without auto adjust a blank line separates the sideband values from the central
                // block.
                if (!e.AutoAdjust.On)
                {
                    ((ISidebandCursor)sender).WriteLine(Color.White, j++, "");
                }
                ((ISidebandCursor)sender).WriteLine(Color.White, j++, preflabel2);
                // A second block lists each curve's value at the central frequency under its own
                // label.
                yval = userDisplay.GetOverlayValues(e.PositionCentral);
                for (int i = 0; i < yval.Count; i++)
                {
                    string strvals = ((CursorString)yval.GetByIndex(i)).text;
                    ((ISidebandCursor)sender).WriteLine(((CursorString)yval.GetByIndex(i)).col, j++, strvals);
                }
                // The sideband markers follow the same previous-and-new pattern as the harmonic
                // markers, in other colours.
                if (Settings.PlotMode == PlotModel.PlotModes.Spec)
                {
                   Color focusedMarkerColor = NorsaVex.Compass.CompassColor.LightBrown;
                   Color markerColor = NorsaVex.Compass.CompassColor.Brown;
                   this.ChartDriver.ShowMarkers(SideBandMarkerList, e.ListSB, e.MarkerOnFocus ? focusedMarkerColor : markerColor);
                   SideBandMarkerList = ClonePinList(e.ListSB);
                }
                ((ISidebandCursor) sender).WriteLine(Color.White, j, dtlabel);
            }
        }


        protected virtual void limitcursor_changed(object sender, CursorEventArgs e)
        {
            if (plotArray.Count > 0)
            {
                string strx = "";
                // Out of range gives the out-of-range text alone, with a leading space.
                if (e.PositionValue == TextRepository.Instance.GetText("Plot.OutOfRange.Text"))
                {
                    strx = " " + e.PositionValue;
                }
                else if (userDisplay.XAxis.Id == Xtype.FreqHz)
                {
                    EngineeringUnit unit = Settings.HzRatherThanCpm ? new EngineeringUnit(e.Position) : new EngineeringUnit(1 / e.Position);

                    strx = TextRepository.Instance.GetText("Plot.Limitsat.Text") + " " + e.PositionValue + " " + unit.Prefix + userDisplay.XAxis.UnitText;
                }
                else
                {
                    strx = TextRepository.Instance.GetText("Plot.Limitsat.Text") + " " + e.PositionValue + " " + userDisplay.XAxis.UnitText;
                }

                ((ICursor)sender).WriteLine(Color.White, 0, strx);

                // The limit position is stored in every case, even when out of range.
                Settings.LimitXValue = e.Position;

                int i = 1;

                // Limit values are read from the display, not from the overlay values used by the
                // other cursors.
                SortedList yval = userDisplay.GetLimitValues(e.Position);
                IuiCursor curs = cursorMaster.GetCursor(CursorNames.LimitcursorName);
                // The pin's line and text colour both follow the display's colour for the limit at
                // this position.
                curs.Pin.pin.Color = userDisplay.GetPinColor(e.Position);
                curs.Pin.pin.TextColor = curs.Pin.pin.Color;

                foreach (CursorString val in yval.Values)
                {
                    ((ICursor)sender).WriteLine(val.col, i++, val.text);
                }
            }
        }

        /// <summary>
        /// Trend cursor readout: a header, the left cursor's position, the time between the cursors
        /// and, when requested, the time until the fitted trend of the first shown measurement
        /// reaches a limit.
        /// </summary>
        protected void trendcursor_changed(object sender, TrendEventArgs e)
        {
            if (plotArray.Count > 0)
            {
                // The cursors are ordered by position so pos1 is always the left one whichever
                // cursor moved.
                double pos1 = (e.Position1 >= e.Position2) ? e.Position2 : e.Position1;
                string posVal1 = (e.Position1 >= e.Position2) ? e.Position2Value : e.Position1Value;
                double pos2 = (e.Position1 >= e.Position2) ? e.Position1 : e.Position2;
                string posVal2 = (e.Position1 >= e.Position2) ? e.Position1Value : e.Position2Value;
                // Each cursor's position is stored only when it is in range.
                if (posVal1 != TextRepository.Instance.GetText("Plot.OutOfRange.Text"))
                {
                    Settings.TrendXCursor1 = pos1;
                }
                if (posVal2 != TextRepository.Instance.GetText("Plot.OutOfRange.Text"))
                {
                    Settings.TrendXCursor2 = pos2;
                }

                // Which trend cursor is selected is stored in every case.
                Settings.TrendSelected = e.CurSelected;

                // The trend and its limits use the first shown measurement only.
                int index = 0;
                ITreeElement element = Settings.ShowMeasurements[index].Measurement;
                IScalarPlot plotrefData = userDisplay.OverlayGet(element);

                string preflabel="Unknown";
                if (posVal1 == TextRepository.Instance.GetText("Plot.OutOfRange.Text"))
                {
                    preflabel = "\t\t" + posVal1;
                }
                else
                {
                    preflabel = string.Format("\t{1} {2} \t({0}) ", TextRepository.Instance.GetText("Plot.TrendCursorPos.Text"), posVal1, userDisplay.XAxis.UnitText);
                }

                string preflabel2= "Unknown" ;
                // The interval needs both cursors in range; otherwise the invalid text is shown.
                if (e.Position1Value == TextRepository.Instance.GetText("Plot.OutOfRange.Text") || e.Position2Value == TextRepository.Instance.GetText("Plot.OutOfRange.Text"))
                {
                    preflabel2 = "\t\t" + TextRepository.Instance.GetText("Plot.InvalidValue.Text");
                }
                else
                {
                    string timeSpan = "";
                    // Both positions are converted from unix time to DateTime and the tick
                    // difference shown as days, hours, minutes and seconds. Example: 1 day 2 h 3
                    // min 4 s prints "1d 2h 3m 4s ".
                    TimeSpan diff = new TimeSpan(UnixTime.ToDateTime(pos2).Ticks - UnixTime.ToDateTime(pos1).Ticks);
                    timeSpan = String.Format("{0}d {1}h {2}m {3}s ",  diff.Days, diff.Hours, diff.Minutes, diff.Seconds);
                    preflabel2 = string.Format("\t{1}{2} \t({0}) ", TextRepository.Instance.GetText("Plot.TrendTimeInterval.Text"),timeSpan, userDisplay.XAxis.UnitText);
                }

                ((ITrendCursor)sender).WriteLine(Color.White, 0, TextRepository.Instance.GetText("Plot.ToggleTrendCursorCommand.Text"));
                ((ITrendCursor)sender).WriteLine(Color.White, 1, preflabel);
                ((ITrendCursor)sender).WriteLine(Color.White, 2, preflabel2);

                // The invalid marker is taken through float, matching the float cast used by
                // Trend, so the equality test below compares the same value.
                double highDangerPosition = (float)MeasurementValue.InvalidValue;
                Trend.LimitType criticLimitType = Trend.LimitType.inv;
                // The trend is fitted only when requested and both cursors are in range; otherwise
                // no limit is found and the danger time stays invalid.
                if (e.ComputeTrend)
                {
                    if (e.Position1Value != TextRepository.Instance.GetText("Plot.OutOfRange.Text") && e.Position2Value != TextRepository.Instance.GetText("Plot.OutOfRange.Text"))
                    {
                        Trend trd = new Trend(userDisplay, ChartDriver, plotrefData);
                        highDangerPosition = trd.ComputeTrend(pos1, pos2, index, out criticLimitType); 
                    }
                }
                
                string str = "Unknown";
                string tstr = " - ";

                string limstr = "Unknown";
                // The limit kind names the target in the label; when no limit was found (inv) the
                // high-high wording is used.
                switch (criticLimitType)
                {
                    case Trend.LimitType.highig:
                    case Trend.LimitType.inv:
                        limstr = TextRepository.Instance.GetText("Plot.TrendToHighHigh.Text");
                        break;
                    case Trend.LimitType.hig:
                        limstr = TextRepository.Instance.GetText("Plot.TrendToHigh.Text");
                        break;
                    case Trend.LimitType.lowlow:
                        limstr = TextRepository.Instance.GetText("Plot.TrendToLowLow.Text");
                        break;
                    case Trend.LimitType.low:
                        limstr = TextRepository.Instance.GetText("Plot.TrendToLow.Text");
                        break;
                }

                // A time to danger is shown only when the crossing lies at or after the left
                // cursor and within 1000 days; otherwise " - " remains.
                if (highDangerPosition != (float)MeasurementValue.InvalidValue)
                {
                    TimeSpan diff = new TimeSpan(UnixTime.ToDateTime(highDangerPosition).Ticks - UnixTime.ToDateTime(pos1).Ticks);
                    // The ticks are compared directly so a crossing before the left cursor is
                    // rejected, whatever TimeSpan rounding would give.
                    if ((UnixTime.ToDateTime(highDangerPosition).Ticks - UnixTime.ToDateTime(pos1).Ticks) >=0 && Math.Abs(diff.Days) <= 1000)
                    {
                        tstr = string.Format("{0}d {1}h {2}m {3}s ", diff.Days, diff.Hours, diff.Minutes, diff.Seconds);
                    }
                }

                str =  string.Format("\t{1} \t({0}) ", limstr, tstr);
                ((ITrendCursor)sender).WriteLine(Color.White, 3, str);
            }
        }

        /// <summary>
        /// For each shown primary measurement, finds the shown measurement whose PlotKey equals its
        /// MachineKey, reads that one's value at the cursor position and stores it as the machine
        /// state, or "*" when the text is empty.
        /// </summary>
        private void DisplayMachineStatesForPrimaries(double position)
        {
            // Primary measurements whose machine is not among the shown measurements keep their
            // previous state.
            foreach (var measurement in Settings.ShowMeasurements.Where(item=>item.Measurement.PlotKey.IsPrimaryMeasurement))
            {
                var primary =
              Settings.ShowMeasurements.FirstOrDefault(item => item.Measurement.PlotKey.Equals(measurement.MachineKey));
                if ( primary != null)
                {
                    var meas = userDisplay.GetValueFromPosition(primary.Measurement, position);
                    measurement.CurrentMachineState = string.IsNullOrEmpty(meas.text) ? "*" : meas.text;
                }
            }
            // The list is refreshed once after all states are set.
            displayedMeasurements.UpdateView(true);
        }

        /// <summary>
        /// Samples every curve at a position into a dictionary keyed by the overlay index; that
        /// index is also used for ShowMeasurements and _dicUnits, so the overlay order must match
        /// the shown measurements.
        /// </summary>
        private Dictionary<int, cursorVal> FillCursValList(double pos)
        {
            SortedList yval2 = userDisplay.GetOverlayValuesWU(pos);
            Dictionary<int, cursorVal> returnList = new Dictionary<int, cursorVal>();
            for (int de = 0; de < yval2.Count; de++)
            {
                // A valid entry is split on ';' and each part parsed with the current culture.
                // Example: "1.5;2.5" gives {1.5, 2.5}.
                if (yval2.GetByIndex(de).ToString() != TextRepository.Instance.GetText("Plot.InvalidValue.Text"))
                {
                    string unit = TextRepository.Instance.GetText("Plot.InvalidValue.Text");
                    string knownUnit;
                    // The unit comes from _dicUnits when known; otherwise the invalid text, which
                    // later makes this curve's values print as invalid.
                    if (_dicUnits.TryGetValue(de, out knownUnit)) unit = knownUnit;
                    string[] tempValue = yval2.GetByIndex(de).ToString().Split(';');
                    var tempD = new double[tempValue.Length];
                    for (int i = 0; i < tempValue.Length; i++)
                    {
                        tempD[i] = Convert.ToDouble(tempValue[i]);
                    }
                    // Valid entries get a new array; invalid ones share the invalid sentinel
                    // below.
                    returnList.Add(de, new cursorVal(tempD, unit, pos, Settings.ShowMeasurements[de].Measurement));
                }
                else
                {
                    // Invalid readings keep their position and measurement so the curve line still
                    // shows where the cursor was.
                    returnList.Add(de, new cursorVal(invalid, TextRepository.Instance.GetText("Plot.InvalidValue.Text"), pos, Settings.ShowMeasurements[de].Measurement));
                }
            }
            return returnList;
        }

        /// <summary>
        /// Maps the array position of each loaded measurement to its physical unit text; unloaded
        /// ones are skipped but still advance the index, so keys keep matching ShowMeasurements
        /// positions.
        /// </summary>
        protected Dictionary<int, string> FillUnitDic(ShowMeasurement[] shMeas)
        {
            Dictionary<int, string> res = new Dictionary<int, string>();
            int count = 0;
            foreach (ShowMeasurement meas in shMeas)
            {
                var el = new ViewObjectTreeElementProvider(meas.Measurement);
                // Example: loaded, not loaded, loaded gives keys 0 and 2.
                if (el.IsLoaded)
                {
                        var phys = new PhysicalsProvider(el.element);

                        res.Add(count, phys.Physicals.Unit);

                }
                // The counter advances for every entry, loaded or not.
                count++;
            }
            return res;
        }

        /// <summary>
        /// Maps each measurement's PlotKey to its array position; Dictionary.Add throws when two
        /// shown measurements have equal PlotKeys.
        /// </summary>
        protected Dictionary<NodeKey, int> FillMeasTable(ShowMeasurement[]  shMeas)
        {
            Dictionary<NodeKey, int> res = new Dictionary<NodeKey, int>();
            int count = 0;
            foreach (ShowMeasurement meas in shMeas)
            {
                // Positions are consecutive from 0 in array order.
                res.Add(meas.Measurement.PlotKey, count);
                count++;
            }
            return res;
        }

        /// <summary>
        /// Finds the value of the given cursor
        /// </summary>
        /// <param name="cursN">chooses first or second cursor from the checkboxes</param>
        /// <param name="cursValList">list with the current cursor values</param>
        /// <returns></returns>
        private double[] FindVal(cursNum cursN, Dictionary<int, cursorVal> cursValList)
        {
            // The index of the ticked curve is looked up in the cursor's values; no ticked curve
            // or no reading gives the invalid sentinel.
            int index = FindInDicCheckBoxes(cursN);// Find index for Axis
            if (index != -1 && cursValList.ContainsKey(index))
            {
                return cursValList[index].Value;
            }
            return invalid;
        }

        /// <summary>
        /// Returns the unit of the ticked curve for that cursor column, or the invalid text when
        /// none is ticked or no reading exists.
        /// </summary>
        private string FindUnit(cursNum cursN, Dictionary<int, cursorVal> cursVal)
        {
            int index = FindInDicCheckBoxes(cursN);// Find index for Axis
            if (index != -1 && cursVal.ContainsKey(index))
            {
                return cursVal[index].Unit;
            }
            // Two missing units compare equal in ComputeValDiffLabel, but FindVal then returns the
            // sentinel and the label shows the invalid text.
            return TextRepository.Instance.GetText("Plot.InvalidValue.Text");
        }

        /// <summary>
        /// Finds index of the given Checkbox in _dicUnits and _cursorDiffCheckBoxes
        /// </summary>
        /// <param name="cursN"></param>
        /// <returns></returns>
        private int FindInDicCheckBoxes(cursNum cursN)
        {
            // Returns the ShowMeasurements position of the first entry in the dictionary's
            // enumeration order whose box in the chosen column is ticked and whose key is in
            // _measTable, or -1 when none matches.
            foreach (var valPair in _cursorDiffCheckBoxes)
            {
                CursorDiffCheckboxReadout.ItemCheckBoxes tempRead;
                switch (cursN)
                {
                    case cursNum.first:
                        tempRead = valPair.Value;
                        // Entries whose key is missing from _measTable are skipped, as if not
                        // ticked.
                        if (tempRead.C1 && _measTable.ContainsKey(valPair.Key))
                        {
                            return _measTable[valPair.Key];
                        }
                        break;
                    case cursNum.second:
                        tempRead = valPair.Value;
                        if (tempRead.C2 && _measTable.ContainsKey(valPair.Key))
                        {
                            return _measTable[valPair.Key];
                        }
                        break;
                    default: return -1;
                }
            }
            // With no ticked entry, or only unknown keys, -1 tells the callers that no curve is
            // chosen.
            return -1;
        }

        /// <summary>
        /// Label for delta diff values
        /// </summary>
        /// <returns>label in form of string</returns>
        protected string ComputeValDiffLabel()
        {
            // Both start as the sentinel, so unequal units leave them invalid and give the invalid
            // label.
            double[] valuesCursorDiff1 = invalid;
            double[] valuesCursorDiff2 = invalid;
            string p2Label = string.Format("\t{0}: ", TextRepository.Instance.GetText("Plot.DeltaDiffDiff.Text"));
            // A difference is computed only when the two ticked curves have the same unit text.
            if (FindUnit(cursNum.first, _cursorDiff1Values) == FindUnit(cursNum.second, _cursorDiff2Values))
            {
                valuesCursorDiff1 = FindVal(cursNum.first, _cursorDiff1Values);
                valuesCursorDiff2 = FindVal(cursNum.second, _cursorDiff2Values);
            }


            // When one cursor has two parts and the other one, the shorter array is widened to two
            // by repeating its value. Example: {3} and {5, 7} give {3, 3}, so the differences are
            // 2 and 4.
            if (valuesCursorDiff1.Length > valuesCursorDiff2.Length)
            {
                Array.Resize(ref valuesCursorDiff2, 2);
                valuesCursorDiff2[1] = valuesCursorDiff2[0];
            }
            else if (valuesCursorDiff1.Length < valuesCursorDiff2.Length)
            {
                Array.Resize(ref valuesCursorDiff1, 2);
                valuesCursorDiff1[1] = valuesCursorDiff1[0];
            }

            // Reference comparison: only the exact sentinel array counts as missing.
            if (valuesCursorDiff1 != invalid && valuesCursorDiff2 != invalid)
            {
                for (int i = 0; i < valuesCursorDiff1.Length; i++)
                {
                    // Each part shows second minus first, formatted by the first ticked curve's
                    // y-axis with the first curve's unit and tabs removed.
                    p2Label += string.Format("{0}{1} ", "\t",
                                             userDisplay.OverlayGet(
                                                     _cursorDiff1Values[FindInDicCheckBoxes(cursNum.first)].Key).Axis.
                                                 FormattedDiff((valuesCursorDiff2[i] - valuesCursorDiff1[i]),
                                                               FindUnit(cursNum.first, _cursorDiff1Values)).Replace(
                                                                   "\t", ""));
                }
            }
            else
            {
                // The label is rebuilt with the invalid text instead of adding to the partly built
                // one.
                p2Label = string.Format("\t{0}: \t{1} ", TextRepository.Instance.GetText("Plot.DeltaDiffDiff.Text"), TextRepository.Instance.GetText("Plot.InvalidValue.Text"));
            }
            return p2Label;
        }

        /// <summary>
        /// Shows the x distance from the first to the second cursor; only time and degree axes get
        /// a value, other axes and an empty value list show the invalid text.
        /// </summary>
        private string ComputePositionDiffLabel(DeltaDiffEventArgs e)
        {
            string freqLabel = string.Format("\t{0} {1}: \t{2} ", userDisplay.XAxis.PhysicalParameter, TextRepository.Instance.GetText("Plot.DeltaDiffFreq.Text"), TextRepository.Instance.GetText("Plot.InvalidValue.Text"));
            // Both cursors need stored readings, since the time difference uses their stored
            // positions.
            if (_cursorDiff1Values.Count > 0 && _cursorDiff2Values.Count > 0)
            {
                switch (userDisplay.XAxis.Id)
                {
                    case Xtype.Time:
                        // Second minus first in ticks, shown with milliseconds padded to three
                        // digits; a left-moving second cursor gives negative parts.
                        TimeSpan diff = new TimeSpan(UnixTime.ToDateTime(_cursorDiff2Values[0].Pos).Ticks - UnixTime.ToDateTime(_cursorDiff1Values[0].Pos).Ticks);
                        string timeString = string.Format("{0}d {1}h {2}m {3}.{4:000}s ", diff.Days, diff.Hours, diff.Minutes, diff.Seconds, diff.Milliseconds);
                        freqLabel = string.Format("\t{0} {1}: \t{2}{3} ", userDisplay.XAxis.PhysicalParameter, TextRepository.Instance.GetText("Plot.DeltaDiffFreq.Text"), timeString, userDisplay.XAxis.UnitText);
                        break;
                    case Xtype.Deg:
                    case Xtype.Degrees:
                         // Degrees are parsed from the event's value texts, not the stored
                         // positions. Example: "30" and "75" give 45.
                         var temp = Convert.ToDouble(e.Position2Value) - Convert.ToDouble(e.Position1Value);                        
                         freqLabel = string.Format("\t{0} {1}: \t{2:#,0.##} {3}", userDisplay.XAxis.PhysicalParameter, TextRepository.Instance.GetText("Plot.DeltaDiffFreq.Text"), temp, userDisplay.XAxis.UnitText);
                       break;
                }
            }
            return freqLabel;
        }


        /// <summary>
        /// Erzeugt ein Copy der PinList mit neuer PinList
        /// </summary>
        /// <returns>PinList</returns>
        private List<PhysicalPin> ClonePinList(List<PhysicalPin> pinlist)
        {
            // Each copy is a new hidden, dashed pin on this chart and the current x-axis at the
            // source pin's value; an empty list gives an empty list.
            List<PhysicalPin> res = new List<PhysicalPin>();
            int count = 0;
            if (pinlist.Count > 0)
            {
                foreach (var t in pinlist)
                {
                    var pin = new PhysicalPin(chart, userDisplay.XAxis);
                    pin.Show = false;
                    pin.pin.ExtraStyle = CustomGridLineStyles.Dash1;
                    pin.SetValue(pinlist[count].Value);
                    res.Add(pin);
                    count++;
                }
            }
            return res;
        }
        /// <summary>
        /// Requests data for every shown measurement whose server is online, after the selector
        /// exists and its own server is online, then loads limits and queues a redraw.
        /// </summary>
        internal virtual void RequestDataFromModel()
        {
            // With no selector, or its server offline, nothing is requested and no redraw is
            // queued.
            if ((Settings.SelectorMeasurement == null) || (Settings.SelectorMeasurement.Measurement == null) ||
                !DataModelSubsystem.ConnectionService.IsServerOnline(Settings.SelectorMeasurement.Measurement.PlotKey.Server)) return;
            for (var index = 0; index < Settings.ShowMeasurements.Length; index++) // Load settings for all curves
            {
                ShowMeasurement item = Settings.ShowMeasurements[index];
                // Measurements on offline servers are skipped; the others keep their array index,
                // so request indexes match ShowMeasurements positions.
                if (!DataModelSubsystem.ConnectionService.IsServerOnline(item.Measurement.PlotKey.Server))
                    continue;
                // The parent machine is refreshed before the request so the request sees the
                // current machine.
                item.ForceUpdateParentMachine();
                var meas = item.Measurement != null && item.Measurement.Id != null &&
                           item.Measurement.Id.Measurement != null
                               ? item.Measurement.HeaderString
                               : string.Empty;
                log.InfoFormat("Requesting ShowMeasurementData for Plot of type: {0}, Measurement: {1}, NodeKey: {2}",
                               GetType(), meas, item.Measurement.PlotKey);
                // The index tells the request which curve slot the data belongs to.
                dataRequest.RequestShowMeasurementData(item, index);
            }
            // Limits are checked against the plots present in plotArray at this moment.
            dataRequest.checkForLoadOfLimits(plotArray);
            showDataWaiting();
        }

        /// <summary>
        /// Draws the plot; empty here, overridden by each plot type, and called by sceduler_Tick
        /// and by handlers that changed settings.
        /// </summary>
        protected virtual void showData()
        {}

        /// <summary>
        /// Does not draw; the next sceduler tick calls showData.
        /// </summary>
        protected void showDataWaiting()
        {
             waitingRequests++;
        }

        /// <summary>
        /// Refreshes the existing display, or draws at once when no display exists yet.
        /// </summary>
        public virtual void RefreshDisplay()
        {
            if (userDisplay != null)
            {
                userDisplay.Refresh();
            }
            else
            {
                this.showData();
            }
        }

        protected void RefreshCursors()
        {
            if (userDisplay == null) return;

            foreach (string key in userDisplay.Cursors.Keys)
            {
            }
        }

        /// <summary>
        /// Loads a snapshot for the selected measurement and queues a redraw; errors go to the
        /// error handler.
        /// </summary>
        protected virtual void loadSnapshot_Click(Object sender, EventArgs e)
        {
            try
            {
                // BlockByDialog is set while the load runs and cleared in finally, also on the
                // early return with no display.
                ressourceManager.BlockByDialog = true;
                if (userDisplay == null)
                    return;
                snapshothandler.LoadSnapshot(displayedMeasurements.SelectedMeasurement.Measurement, userDisplay);
                showDataWaiting();
            }
            catch (Exception ex)
            {
                ErrorHandler.GetInstance().Error(typeof(PlotXplorer).FullName + "loadSnapshot_Click", ex);
            }
            finally
            {
                // Cleared in every path so the resource manager is not left blocked.
                ressourceManager.BlockByDialog = false;
            }
        }

        /// <summary>
        /// Saves the selected measurement's data for the current selector selection, with a fresh
        /// y-axis built from the overlay's axis (measurement, units, log flag, size, display number
        /// and visibility) or no axis when there is no overlay.
        /// </summary>
        protected virtual void saveSnapshot_Click(Object sender, EventArgs e)
        {
            if (userDisplay == null)
                return;

            IYaxis Yax, temp = null;
            NorsaVex.Compass.DataModel.Plot.ShowMeasurement item = displayedMeasurements.SelectedMeasurement;
            if (item == null)
                return;

            // The axis is copied rather than passed on, so the snapshot keeps the scaling as it
            // was at save time.
            if (userDisplay.OverlayGet(item.Measurement) != null)
            {
                Yax = userDisplay.OverlayGet(item.Measurement).Axis;

                if (Yax != null) temp = NorsaVex.Compass.Plot.Axis.CreateYaxis(Yax.Meas, Yax.Units, Yax.Log, Yax.Size, Yax.DisplayNumber, item.Visible);
            }
            // The selection comes from the selector control at the moment of the click.
            snapshothandler.saveSnapshot(item.Measurement, selectorPlot.GetSelection(), temp);
        }

        /// <summary>
        /// Turns the snapshot off for the selected measurement and queues a redraw.
        /// </summary>
        protected virtual void disableSnapshot_Click(Object sender, EventArgs e)
        {
            snapshothandler.DisableSnapshot(displayedMeasurements.SelectedMeasurement.Measurement, userDisplay);
            showDataWaiting();
        }

        /// <summary>
        /// The clicked item's Tag holds the SmoothType it stands for; each item toggles its own
        /// type against DefaultDeactivatedByUser, then the plot is redrawn. Example: with Default
        /// active, clicking the SmoothActive item sets SmoothActive.
        /// </summary>
        protected void Smoothening(Object sender, EventArgs e)
        {
            // The sender must be a ToolStripMenuItem whose Tag is a PlotModel.SmoothType; other
            // types are not handled.
            switch ((PlotModel.SmoothType) ((ToolStripMenuItem) sender).Tag)
            {
                case PlotModel.SmoothType.SmoothActive:
                    Settings.Smooth = Settings.Smooth == PlotModel.SmoothType.SmoothActive ? PlotModel.SmoothType.DefaultDeactivatedByUser : PlotModel.SmoothType.SmoothActive;
                    break;
                case PlotModel.SmoothType.Default:
                    Settings.Smooth = Settings.Smooth == PlotModel.SmoothType.Default
                                          ? PlotModel.SmoothType.DefaultDeactivatedByUser
                                          : PlotModel.SmoothType.Default;
                    break;
            }

            showData();
        }

        /// <summary>
        /// Creates a reference for the selected measurement: a fresh view-limits provider is
        /// registered, reference data is taken from the current data, and the reference dialog runs
        /// through the limit controller, or a message is shown when no data is found.
        /// </summary>
        private void CreateRefMenu_Click(Object sender, EventArgs e)
        {
            if ((displayedMeasurements.SelectedMeasurement != null) && displayedMeasurements.SelectedMeasurement.Measurement.IsLoaded)
            {
                var propprov = new SetupLimitProvider(displayedMeasurements.SelectedMeasurement.Measurement.PlotKey);

                // The previous view-limits provider is unregistered before the new one, so only
                // one triggers viewLimitsUpdated.
                if (viewLimits != null)
                    viewLimits.Unregister();
                viewLimits = new LimitsProvider(displayedMeasurements.SelectedMeasurement.Measurement, LimitsProvider.LimitsType.View);
                viewLimits.Register(viewLimitsUpdated);

                ITreeElement treeNode = displayedMeasurements.SelectedMeasurement.Measurement;
                // Correlation measurements take profile reference data from the selector
                // selection; this needs the physicals to be loaded.
                if (treeNode != null && treeNode.IdValid && treeNode.Id.Measurement.Type.IsCorrelation)
                {
                    IScalarPlot scalarplot = userDisplay.OverlayGet(displayedMeasurements.SelectedMeasurement.Measurement);
                    var axistype = new PhysicalsProvider(treeNode);
                    if (axistype.IsLoaded)
                    {
                        limitPropertyCtrl = new LimitPropertyController(propprov);
                        propprov.Data = profiledata.GetReferenceData(selectorPlot.GetSelection(), scalarplot);
                    }
                }
                else
                {
                    limitPropertyCtrl = new LimitPropertyController(propprov);
                    // Segment data is converted to scalar data for the visible sensors; other
                    // types use the current max-hold spectrum.
                    if (treeNode.Id.Measurement.Type.IsSegData)
                    {
                        propprov.Data = dataRequest.GetActualSegData(displayedMeasurements.SelectedMeasurement.Measurement).ConvertToScalarData(treeNode.Id.Measurement.Type.MeasNameEnum, Settings.VisibleSensors);
                    }
                    else
                    {
                        propprov.Data = dataRequest.GetActualMaxHoldSpectrum(displayedMeasurements.SelectedMeasurement.Measurement);
                    }
                }

                // Without reference data the reference dialog is not started.
                if (propprov.Data != null)
                {
                    propprov.CreateReference(displayedMeasurements.SelectedMeasurement.Measurement, Settings, limitPropertyCtrl.MeasLoaded_CreateDialog);
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show(TextRepository.Instance.GetText("Plot.NoValidDataLoaded.Text"));
                }
            }
        }

        /// <summary>
        /// Updated view limits trigger a full selector update, which ends in a reload of the main
        /// plot.
        /// </summary>
        protected virtual void viewLimitsUpdated(object sender, EventArgs e)
        {
            selectorPlot_PlotUpdate(this, new DisplayUpdateArgs(PlotDataUpdateMode.All));
        }

        /// <summary>
        /// Opens the limit property editor for the selected, loaded measurement.
        /// </summary>
        private void LimitPropMenu_Click(Object sender, EventArgs e)
        {
            if ((displayedMeasurements.SelectedMeasurement != null) && displayedMeasurements.SelectedMeasurement.Measurement.IsLoaded)
            {
                var prop = new SetupLimitProvider(displayedMeasurements.SelectedMeasurement.Measurement.PlotKey);

                prop.EditProperties();
            }
        }


        private void EditLimMenu_Click(Object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Toggles alarm limits of the selected measurement; the handler removes itself from the
        /// alarm-limit item, and ContextMenuStripOpening adds it again before the next use.
        /// </summary>
        protected void menuItemAlarmLimit_Click(object sender, EventArgs e)
        {
            // Only the alarm-limit item loses the handler; the show-limit item keeps its
            // subscription.
            displayedMeasurements.AlarmLimitMenu.Click -= menuItemAlarmLimit_Click;
            displayedMeasurements.SelectedMeasurement.ShowAlarmLimits = !displayedMeasurements.SelectedMeasurement.ShowAlarmLimits;
        }

        /// <summary>
        /// Toggles profile alarm limits of the selected measurement.
        /// </summary>
        protected void menuItemProfileAlarmLimit_Click(object sender, EventArgs e)
        {
            displayedMeasurements.SelectedMeasurement.ShowProfileAlarmLimits = !displayedMeasurements.SelectedMeasurement.ShowProfileAlarmLimits;
        }

        /// <summary>
        /// Handles a mouse enter move over the plot axis
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void treeElementDragEnter(object sender, DragEventArgs e)
        {
            // The copy effect is offered only when a supported measurement can be taken from the
            // dragged data.
            ITreeElement sourceElement = extractMeasurementFromDrop(e);
            e.Effect = sourceElement == null ? DragDropEffects.None : DragDropEffects.Copy;
        }

        /// <summary>
        /// Checks the formats in order tree element, alarm, note; only the first present format is
        /// examined, even if a later one would be supported.
        /// </summary>
        protected ITreeElement extractMeasurementFromDrop(DragEventArgs e)
        {
            // Alarms and notes contribute the element they refer to.
            if (e.Data.GetDataPresent(typeof(ITreeElement)))
            {
                var treeElement = (ITreeElement)e.Data.GetData(typeof(ITreeElement));
                if(isSupportedMeasurement(treeElement))
                    return treeElement;
            }
            else if (e.Data.GetDataPresent(typeof(Alarm)))
            {
                var alm = (Alarm)e.Data.GetData(typeof(Alarm));
                if (isSupportedMeasurement(alm.Element))
                    return alm.Element;
            }
            else if (e.Data.GetDataPresent(typeof(Note)))
            {
                var note = (Note)e.Data.GetData(typeof(Note));
                if (isSupportedMeasurement(note.Element))
                    return note.Element;
            }
            return null;
        }

        /// <summary>
        /// Rejects elements belonging to the setup application; subclasses may narrow this further.
        /// </summary>
        protected virtual bool isSupportedMeasurement(ITreeElement element)
        {
            return element.PlotKey.ApplicationId != GlobalSettings.SetupApplicationId;
        }

        /// <summary>
        /// Adds the dropped measurement as a new shown measurement; the model reports the change to
        /// its subscribers.
        /// </summary>
        protected virtual void treeElementDropped(object sender, DragEventArgs e)
        {
            ITreeElement treeElement = extractMeasurementFromDrop(e);
            if (treeElement == null) return;
            // A new ShowMeasurement wraps the element with its default display settings.
            var showMeas = new ShowMeasurement(treeElement);
            Settings.AddShowMeasurement(showMeas);
        }

        /// <summary>
        /// Same check as treeElementDragEnter, but with the selector rules.
        /// </summary>
        protected void selectorElementDragEnter(object sender, DragEventArgs e)
        {
            var sourceElement = extractSelectorMeasurementFromDrop(e);
            e.Effect = sourceElement == null ? DragDropEffects.None : DragDropEffects.Copy;
        }

        /// <summary>
        /// Folders are rejected only when a tree element is dragged directly; alarms and notes are
        /// judged by isSupportedSelectorMeasurement alone.
        /// </summary>
        protected ITreeElement extractSelectorMeasurementFromDrop(DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(ITreeElement)))
            {
                var treeElement = (ITreeElement)e.Data.GetData(typeof(ITreeElement));
                // The folder check runs before the subclass test.
                if (treeElement.Type != NodeType.Folder && isSupportedSelectorMeasurement(treeElement))
                    return treeElement;
            }
            else if (e.Data.GetDataPresent(typeof(Alarm)))
            {
                var alm = (Alarm)e.Data.GetData(typeof(Alarm));
                if (isSupportedSelectorMeasurement(alm.Element))
                    return alm.Element;
            }
            else if (e.Data.GetDataPresent(typeof(Note)))
            {
                var note = (Note)e.Data.GetData(typeof(Note));
                if (isSupportedSelectorMeasurement(note.Element))
                    return note.Element;
            }
            return null;
        }

        /// <summary>
        /// The base plot accepts no selector drops; a subclass enables them by overriding this.
        /// </summary>
        protected virtual bool isSupportedSelectorMeasurement(ITreeElement element)
        {
            return false;
        }

        /// <summary>
        /// Replaces the selector measurement, clears manual x scaling, runs a full selector update
        /// and restarts live handling so it follows the new selector.
        /// </summary>
        protected void selectorElementDropped(object sender, DragEventArgs e)
        {
            ITreeElement treeElement = extractSelectorMeasurementFromDrop(e);
            if (treeElement == null) return;
            // The new selector is wrapped in a fresh SelectorMeasurement.
            Settings.SelectorMeasurement = new SelectorMeasurement(treeElement);
            // A manual x range from the old selector is not kept for the new one.
            Settings.XAxisManualScaling = false;

            selectorPlot_PlotUpdate(this, new DisplayUpdateArgs(PlotDataUpdateMode.All));

            // InitLiveHandling creates a provider only when none exists, so the old one is ended
            // first.
            if (Settings.LiveUpdateActive)
            {

                EndLiveHandling();
                InitLiveHandling();
            }
        }

        /// <summary>
        /// Handles a server going online or offline: selectors and plots on that server are emptied
        /// and re-requested, selector data is reloaded or waited for, and the selector title and
        /// main plot are updated on the UI thread.
        /// </summary>
        protected virtual void OnServerConnectionStateChanged(object sender, NorsaVex.CompassCore.DataCollectorFacade.DataModel.ConnectionStateChangedArgs e)
        {
            // Online servers get their physical data pushed again first.
            if (e.State == NorsaVex.CompassCore.DataCollectorFacade.DataModel.ConnectionState.Online)
            {
                PhysicalsProvider.PushAll(e.ServerName);
            }

            // Linked selector measurements are updated when the server came online; each one on
            // that server makes the selector show an empty collection over the current window.
            foreach (var linkedMeas in Settings.SelectorMeasurements.OfType<SelectorMeasurement>().ToList()) 
            {
                if (e.State == NorsaVex.CompassCore.DataCollectorFacade.DataModel.ConnectionState.Online) linkedMeas.Update();
                if (linkedMeas.Measurement == null || linkedMeas.Measurement.PlotKey.Server != e.ServerName) continue;

                // The empty collection spans the current selector window at the plot resolution.
                var dummySelectorData = new EmptyCollection(UnixTime.FromDateTime(Settings.SelectorStartTime), UnixTime.FromDateTime(Settings.SelectorEndTime), Settings.PlotResolution);
                // Once disposing, disposed or without a handle, the whole handler ends here and
                // none of the following steps run.
                if (Disposing || IsDisposed || !IsHandleCreated) return;
                RunOnUiThread(() => selectorPlot.UpdateSelectorPlot(dummySelectorData, dataRequest.TimeOfLastRequest));
                
            }

            // True when the changed server is the selector's own server, in which case every plot
            // is emptied below.
            var selectorIsOn = Settings.SelectorMeasurement != null && Settings.SelectorMeasurement.Measurement != null && Settings.SelectorMeasurement.Measurement.PlotKey.Server == e.ServerName;
            // The keys are copied first so the loop does not enumerate the Hashtable while
            // requests run. When the selector's own server changed, every plot is emptied, not
            // only that server's plots. The keys are read on the UI thread too, so that no reload
            // there clears them between the copy and the loop.
            RunOnUiThread(() =>
            {
                // RequestDataFromModel re-requests every shown measurement, so it runs once for
                // each plot emptied in this loop.
                foreach (var measurement in plotArray.Keys.OfType<ITreeElement>().ToList())
                {
                    if (measurement.PlotKey.Server != e.ServerName && !selectorIsOn) continue;
                    ((IScalarPlot)plotArray[measurement]).Data = new  EmptyCollection();
                    // Requests go out only when the selector's server is online, as checked inside
                    // RequestDataFromModel.
                    RequestDataFromModel();
                }
            });

            // Online: selector data is created now; offline: the selector's next Changed event
            // refetches the last measurement time.
            if (e.State == NorsaVex.CompassCore.DataCollectorFacade.DataModel.ConnectionState.Online)
            {
                createSelectorData();
            }
            else
            {
                // firstelement_Changed removes itself when it runs.
                Settings.SelectorMeasurement.Changed += firstelement_Changed;
            }

            // Without a window handle Invoke cannot be used, so the UI updates below are skipped.
            if (!IsHandleCreated) return;

            // The main plot is redrawn at once when the selector's server changed.
            if (selectorIsOn) Invoke(new MethodInvoker(showData));

            // An offline selector server shows the not-available title; otherwise the main plot is
            // fully reloaded.
            if (Settings.SelectorMeasurement != null && Settings.SelectorMeasurement.Measurement != null && !DataModelSubsystem.ConnectionService.IsServerOnline(Settings.SelectorMeasurement.Measurement.PlotKey.Server))
                Invoke(new MethodInvoker(() =>
                {
                    SetSelectorTitleToNotAvailable();
                }));
            else
            {
                Invoke(new MethodInvoker(() =>
                {
                    DataRequest_DataReload(this, EventArgs.Empty);
                }));
            }               
        }

        /// <summary>
        /// Runs a selector or plot update on the UI thread, through Invoke when called off it, so
        /// that it never runs beside a reload on the UI thread.
        /// </summary>
        private void RunOnUiThread(MethodInvoker update)
        {
            // Invoke blocks the calling thread until the delegate has finished on the UI thread.
            if (InvokeRequired)
                Invoke(update);
            else
                update();
        }

        /// <summary>
        /// Writes the not-available text into title slot 0, styled like the measurement title that
        /// replaces it.
        /// </summary>
        private void SetSelectorTitleToNotAvailable()
        {
            string plottitel = TextRepository.Instance.GetText("Plot.TagName.Text") + TextRepository.Instance.GetText("Plot.Server.NotAvailable");
            selectorPlot.SelectorDriver.SetTitleSettings(0, new TitleSettings(new Font("Tahoma", 8), Color.FromKnownColor(KnownColor.Black), DockArea.Left, StringAlignment.Far, StringAlignment.Center));
            selectorPlot.SelectorDriver.SetPlotTitle(0, plottitel);
        }
        // this is called when setup changes/ there is new plotdata in selector
        protected void DataRequest_DataReload(object sender, EventArgs e)
        {
            // Full reload of the main plot from the current selector data: plots and request lists
            // are cleared, the selector redrawn and titled, the range set and every measurement
            // requested again.
            log.Info("dataRequest_DataReload from" + sender);
            // Once cleared, the cursor handlers do nothing until plots are added back.
            plotArray.Clear();
            dataRequest.ClearProfileList();
            dataRequest.ClearSpectrumList();
            dataRequest.ClearSegList();

            // plotData is replaced here and used later by F5 handling.
            plotData = GetSelectorPlotData();
            // With no selector points nothing is requested and the main plot stays empty.
            if (plotData.Count > 0)
            {
                selectorPlot.UpdateSelectorPlot(plotData, dataRequest.TimeOfLastRequest);
                selectorPlot.Display.DeltaChanged += Select_Changed;
                if (Settings.SelectorMeasurement != null && Settings.SelectorMeasurement.Measurement != null)
                {
                    // The plot extension of the selector measurement decides below whether a title
                    // is written.
                    selectorPlotNode = Settings.SelectorMeasurement.Measurement.GetExtension("plot") as NorsaVex.Compass.DataModel.Plot.PlotExtension;
                }
                if (selectorPlotNode != null)
                {
                    string plottitel = TextRepository.Instance.GetText("Plot.TagName.Text") +
                                       Settings.SelectorMeasurement.TextID;
                    selectorPlot.SelectorDriver.SetTitleSettings(0, new TitleSettings(new Font("Tahoma", 8), Color.FromKnownColor(KnownColor.Black), DockArea.Left, StringAlignment.Far, StringAlignment.Center));
                    selectorPlot.SelectorDriver.SetPlotTitle(0, plottitel);
                }

                // The range is set before the requests so they use the current selection, and the
                // spectrum, profile and segment updates follow the requests.
                selectorPlot.SetDeltaRange();
                RequestDataFromModel();
                dataRequest.UpdateProfileFromList();
                dataRequest.UpdateSpectrumFromList();
                dataRequest.UpdateSegFromList();
            }
        }

        /// <summary>
        /// New main-plot data only queues a redraw.
        /// </summary>
        protected virtual void dataRequest_DisplayUpdate(object sender, EventArgs e)
        { 
            log.Info("dataRequest_DisplayUpdate from" + sender);
            showDataWaiting();
        }

        /// <summary>
        /// Clears the request lists, then either rebuilds selector data and reloads the main plot,
        /// or only redraws the selector.
        /// </summary>
        protected void selectorPlot_PlotUpdate(object sender, DisplayUpdateArgs e)
        {
            log.Info("selectorPlot_PlotUpdate from" + sender);
            dataRequest.ClearSpectrumList();
            dataRequest.ClearProfileList();
            dataRequest.ClearSegList();
            // Time-array selectors and full updates take the full path through createSelectorData.
            if (Settings.SelectorMeasurement.IsTimeArrayData || e.mode == PlotDataUpdateMode.All)
            {
                createSelectorData();
            }
            else
            {
                updateSelectorData();
            }
        }

        /// <summary>
        /// Starts a lookup of the selector's last measurement time unless one is still running; at
        /// most one provider is active.
        /// </summary>
        protected void GetLastMeasTime()
        {
            // A running lookup is left alone, and its answer still arrives in
            // LastMeas_ValueChanged.
            if ((lastMeas == null) || !lastMeas.Updating)
            {
                if (lastMeas != null) lastMeas.Unregister();
                lastMeas = new LastMeasTimeProvider(Settings.SelectorMeasurement.Measurement);
                lastMeas.Register(LastMeas_ValueChanged);
            }
        }

        /// <summary>
        /// One-shot answer: the provider is unregistered, the toolbar button unchecked, the window
        /// recentered on a positive time, and selector data created.
        /// </summary>
        protected void LastMeas_ValueChanged(object sender, EventArgs e)
        {
            // Unregistering first keeps later value changes from recentering again.
            lastMeas.Unregister();
            plotToolBar.UncheckDisplayLastValidData();
            // A time of zero or less leaves the window and Settings.LastMeas unchanged.
            if (UnixTime.FromDateTime(lastMeas.LastMeasTime) > 0)
            {
                CalculateStartEndTime();
                Settings.LastMeas = UnixTime.FromDateTime(lastMeas.LastMeasTime);
            }
            // Time-array selectors drop their request lists so old segments and spectra are not
            // requested again.
            if (Settings.UsingSelectorTimeArrayData)
            {
                dataRequest.ClearSegList();
                dataRequest.ClearSpectrumList();
                dataRequest.ClearProfileList();
            }
            // Creates selector data for the new window, which ends in a full reload.
            createSelectorData();
        }

        /// <summary>
        /// Keeps the window length and centers the window on the last measurement time, or on the
        /// current time when live data is valid. Example: a 2 h window and a last measurement at
        /// 12:00 give 11:00 to 13:00.
        /// </summary>
        private void CalculateStartEndTime()
        {
            // The length is kept from the current window before the bounds are changed.
            TimeSpan delta = Settings.SelectorEndTime - Settings.SelectorStartTime;
            if (Settings.UsingSelectorTimeArrayData)
            {
                Settings.SelectorEndTime = (lastMeas.LastMeasTime + TimeSpan.FromTicks(delta.Ticks / 2));
                Settings.SelectorStartTime = (lastMeas.LastMeasTime + TimeSpan.FromTicks(delta.Ticks / 2)) - delta;
            }
            else if (Settings.LiveUpdateActive && (newData == null || newData.Value != MeasurementValue.InvalidValue))
            {
                // Live mode with no provider yet, or with a valid newest value, centers on the
                // local current time.
                Settings.SelectorEndTime = (DateTime.Now + TimeSpan.FromTicks(delta.Ticks / 2));
                Settings.SelectorStartTime = (DateTime.Now + TimeSpan.FromTicks(delta.Ticks / 2)) - delta;
            }
            else
            {
                Settings.SelectorEndTime = (lastMeas.LastMeasTime + TimeSpan.FromTicks(delta.Ticks / 2));
                Settings.SelectorStartTime = (lastMeas.LastMeasTime + TimeSpan.FromTicks(delta.Ticks / 2)) - delta;
            }
        }

        /// <summary>
        /// One-shot: unregisters itself, keeps last-valid mode only if the selector also reports
        /// it, then continues through NewMeas or OnSelectorUpdate.
        /// </summary>
        private void ParentMachineUpdated(object sender, EventArgs e)
        {
            // Unregistering first keeps a second machine update from running this again.
            Settings.SelectorMeasurement.UnregisterParentMachineUpdated();
            // Last-valid mode stays on only when both the model and the selector report it.
            Settings.LastValidData = Settings.LastValidData && selectorPlot.LastValidData();

            // Time-array selectors take the NewMeas path, others OnSelectorUpdate.
            if (Settings.SelectorMeasurement.IsTimeArrayData)
            {
                NewMeas();
            }
            else
            {
                OnSelectorUpdate();
            }
        }

        /// <summary>
        /// Same flow as NewMeas, but without clearing request lists and with firstelement_Changed
        /// as the wait handler when the selector is not loaded.
        /// </summary>
        protected void OnSelectorUpdate()
        {
            if (selectorPlot.MachineKey == null || selectorPlot.PlantKey == null)
            {
                Settings.SelectorMeasurement.RegisterParentMachineUpdated(new EventHandler(ParentMachineUpdated));
                return;
            }

            selectorPlot.UpdateSelectorSettings();

            // Live or last-valid: fetch the last time first; otherwise create selector data for
            // the current window.
            if (Settings.LiveUpdateActive || Settings.LastValidData)
            {
                if (Settings.SelectorMeasurement.IsLoaded)
                {
                    GetLastMeasTime();
                }
                else
                {
                    // firstelement_Changed fetches the time and restarts live handling once the
                    // selector is loaded.
                    Settings.SelectorMeasurement.Changed += firstelement_Changed;
                }
            }
            else
            {
                createSelectorData();
            }

            selectorPlot.UpdateTimeSpanValue(UnixTime.FromDateTime(Settings.SelectorEndTime) - UnixTime.FromDateTime(Settings.SelectorStartTime));

            toggleLive(this, EventArgs.Empty);
            showDataWaiting();
        }

        /// <summary>
        /// One-shot: removed before the sender check, so a change raised by an ITreeElement removes
        /// it without fetching the time.
        /// </summary>
        protected void firstelement_Changed(object sender, EventArgs e)
        {
            Settings.SelectorMeasurement.Changed -= firstelement_Changed;
            // Only changes raised by something other than an ITreeElement continue.
            if ((sender as ITreeElement) != null) return;

            GetLastMeasTime();

            // Live handling is restarted so the provider watches the loaded selector.
            if (Settings.LiveUpdateActive)
            {
                EndLiveHandling();
                InitLiveHandling();
            }
        }

        /// <summary>
        /// One-shot like firstelement_Changed, but followed by a full reload of the main plot.
        /// </summary>
        protected void LastMeas_element_Changed(object sender, EventArgs e)
        {
            Settings.SelectorMeasurement.Changed -= LastMeas_element_Changed;
            if ((sender as ITreeElement) != null) return;

            GetLastMeasTime();
            // The reload runs at once; the time lookup answers later in LastMeas_ValueChanged.
            DataRequest_DataReload(this, EventArgs.Empty);
        }

        /// <summary>
        /// Releasing Ctrl triggers the selector's plot update; F5 jumps to the most recent data,
        /// and Shift+F5 first switches to the finest resolution.
        /// </summary>
        protected virtual void Chart_KeyUp(object sender, KeyEventArgs e)
        {
            // Ctrl release ends a Ctrl-held action in the selector, such as the Ctrl+arrow jumps
            // handled in Chart_KeyDown.
            if (e.KeyCode == Keys.ControlKey)
            {
                selectorPlot.DoPlotUpdate();
            }
            if (e.KeyCode == Keys.F5)
            {
                // Only Shift alone counts; Ctrl+Shift+F5 does not change the resolution.
                if (e.Modifiers == Keys.Shift)
                {
                    selectorPlot.SetToFinestResolution();
                }
                getMostRecentData();
                selectorPlot.AdjustAfterF5Update(plotData);
            }
        }

        /// <summary>
        /// Delete may remove a measurement first; Ctrl+Left and Ctrl+Right move the selector window
        /// backward or forward.
        /// </summary>
        private void Chart_KeyDown(object sender, KeyEventArgs e)
        {
            KeyDown_RemoveMeasurement(sender, e);
            // Both arrow checks run, so each key press moves the window at most once in its
            // direction.
            if (e.Control && e.KeyCode == Keys.Left)
            {
                selectorPlot.JumpBackward();
            }
            if (e.Control && e.KeyCode == Keys.Right)
            {
                this.selectorPlot.JumpForward();
            }
        }

        /// <summary>
        /// Delete removes through the list's own delete handler, which gets the KeyEventArgs as its
        /// event arguments.
        /// </summary>
        protected virtual void KeyDown_RemoveMeasurement(object sender, KeyEventArgs e)
        {
            // keyboard event delete and more than one measurement
            if (e.KeyCode == Keys.Delete && Settings.SelectorMeasurement.Measurement != null && Settings.SelectorMeasurement.Measurement.IdValid && Settings.ShowMeasurements.Length > 1)
            {
                // The existing rule keeps at least one measurement in the plot.
                displayedMeasurements.DeleteMenu_Click(this, e);
            }
        }

        /// <summary>
        /// Every mouse-down in the chart, selector, right panel, list or readouts raises Selected;
        /// every mouse-up calls keepFocus.
        /// </summary>
        private void plot_MouseDown(Object sender, HitTestEventArgs e)
        {
            setFocus();
        }

        /// <summary>
        /// Focus is moved back to the chart so its key handlers receive keys.
        /// </summary>
        private void plot_MouseUp(Object sender, HitTestEventArgs e)
        {
            keepFocus();
        }

        private void selector_MouseDown(Object sender, HitTestEventArgs e)
        {
            setFocus();
        }

        private void selector_MouseUp(Object sender, HitTestEventArgs e)
        {
            keepFocus();
        }

        private void rightPanel_MouseDown(Object sender, MouseEventArgs e)
        {
            setFocus();
        }

        private void rightPanel_MouseUp(Object sender, MouseEventArgs e)
        {
            keepFocus();
        }

        private void displayedMeasurements_MouseDown(Object sender, MouseEventArgs e)
        {
            setFocus();
        }

        private void displayedMeasurements_MouseUp(Object sender, MouseEventArgs e)
        {
            keepFocus();
        }

        private void readOut_MouseDown(Object sender, MouseEventArgs e)
        {
            setFocus();
        }

        private void readOut_MouseUp(Object sender, MouseEventArgs e)
        {
            keepFocus();
        }

        private void limitReadout_MouseDown(Object sender, MouseEventArgs e)
        {
            setFocus();
        }

        private void limitReadout_MouseUp(Object sender, MouseEventArgs e)
        {
            keepFocus();
        }

        /// <summary>
        /// Raises Selected with this control as sender when anyone listens.
        /// </summary>
        protected void setFocus()
        {
            if (Selected != null)
                Selected(this, new EventArgs());
        }

        /// <summary>
        /// Focuses the selector and then the chart, so the chart ends with keyboard focus.
        /// </summary>
        protected void keepFocus()
        {
            this.selectorPlot.Selector.Focus();
            this.chart.Focus();
        }

        private bool mouseHitSelector
        {
            // check if Mouse is over selector
            get
            {
                // Outside the selector's bounds the answer is false, with the edges counting as
                // inside.
                Point selectorLocation = selectorPlot.Selector.PointToClient(MousePosition);
                if (selectorLocation.X < 0 || selectorLocation.Y < 0 || selectorLocation.X > selectorPlot.Selector.Width || selectorLocation.Y > selectorPlot.Selector.Height)
                {
                    return false;
                }
                // Inside, it relies on the selector control's last hit test, which must be a data
                // element, chart element, x-axis item, plot area or series.
                return selectorPlot.SelectorMouseEvent != null &&
                    (selectorPlot.SelectorMouseEvent.HitType == HitType.DataElement || selectorPlot.SelectorMouseEvent.HitType == HitType.ChartElement || selectorPlot.SelectorMouseEvent.HitType == HitType.XAxisItem || selectorPlot.SelectorMouseEvent.HitType == HitType.PlotArea || selectorPlot.SelectorMouseEvent.HitType == HitType.Series);
            }
        }

        /// <summary>
        /// Handels mouse over the plotarea
        /// </summary>
        protected virtual bool mouseHitPlotArea
        {
          get
            {
                // Same bounds test for the chart, then MouseEvent from the last ChartMouseMove
                // decides.
                Point chartLocation = chart.PointToClient(MousePosition);
                if (chartLocation.X < 0 || chartLocation.Y < 0 || chartLocation.X > chart.Width || chartLocation.Y > chart.Height)
                {
                    return false;
                }
                // Plot area, x-axis items, chart elements and series count as the plot area; axes
                // do not.
                return MouseEvent != null &&
                    (MouseEvent.HitType == HitType.PlotArea || MouseEvent.HitType == HitType.XAxisItem || MouseEvent.HitType == HitType.ChartElement || MouseEvent.HitType == HitType.Series);
            }
        }

        /// <summary>
        /// The axis under the mouse from the last hit test, or null outside the chart or when no
        /// axis was hit.
        /// </summary>
        protected virtual Axis mouseHitAxis
        {
            get
            {
                Point chartLocation = chart.PointToClient(MousePosition);
                if (chartLocation.X < 0 || chartLocation.Y < 0 || chartLocation.X > chart.Width || chartLocation.Y > chart.Height)
                {
                    return null;
                }
                Axis ax=null;
                // The hit object is cast with as, so a non-axis object also gives null.
                if (MouseEvent != null && MouseEvent.HitType == HitType.Axis)
                {
                    ax = MouseEvent.Object as Axis;

                }
                return ax;
            }
        }

        /// <summary>
        /// Mouse position in chart client coordinates taken when the context menu opened.
        /// </summary>
        protected virtual Point ContextMousePoint { get; set; }

        /// <summary>
        /// Last hit test of the chart, written by ChartMouseMove.
        /// </summary>
        protected virtual HitTestEventArgs MouseEvent { get; set; }

        /// <summary>
        /// Supplies tooltip text: axis tips for axes, command names for cursor pins and cut
        /// sections, node ids for series, otherwise empty; exceptions are logged at debug level.
        /// </summary>
        protected virtual void mainPlot_GetTip(object sender, GetTipEventArgs e)
        {
            try
            {
                string str = string.Empty;
                // Each hit type is handled separately; empty text over the plot area turns
                // tooltips off at the end.
                switch (e.HitType)
                {
                    case HitType.Axis:
                        // The main x-axis gets getXAxisTip; any other axis is treated as a y-axis.
                        if ((e.Object).Equals(chart.AxisX))
                        {
                            e.Text = getXAxisTip(e.Object as Axis);
                        }
                        else
                        {
                            e.Text = getYAxisTip(e.Object as Axis);
                        }
                        break;
                    case HitType.ChartElement:
                        // Pins are compared in the order limit, single, harmonic, sideband,
                        // delta-diff, trend, and the first matching pin decides the text.
                        if (cursorMaster.GetCursor(CursorNames.LimitcursorName) != null && (e.Object).Equals(cursorMaster.GetCursor(CursorNames.LimitcursorName).Pin.pin))
                        {
                            e.Text = TextRepository.Instance.GetText("Plot.ToggleLimitCursorCommand.Text");
                        }
                        else if (cursorMaster.GetCursor(CursorNames.SingleCursorName) != null && (e.Object).Equals(cursorMaster.GetCursor(CursorNames.SingleCursorName).Pin.pin))
                        {
                            e.Text = TextRepository.Instance.GetText("Plot.NormalCursor.Text");
                        }
                        else if (cursorMaster.GetCursor(CursorNames.HarmocursorName) is UIHarmonicCursor && (e.Object).Equals((cursorMaster.GetCursor(CursorNames.HarmocursorName) as UIHarmonicCursor).getSelectedHarmoOnMouseOver.pin))
                        {
                            // One fixed pin text stands for the fundamental and is replaced by its
                            // localized label; other pins show their own text after the command
                            // name.
                            e.Text = string.Format("{0} {1}", TextRepository.Instance.GetText("Plot.ToggleHarmoCursorCommand.Text"), e.Object.ToString() == "ë" ? TextRepository.Instance.GetText("Plot.HarmoFund.Text") : e.Object.ToString());
                        }
                        else if (cursorMaster.GetCursor(CursorNames.SidebandcursorName) is UISidebandCursor && (e.Object).Equals((cursorMaster.GetCursor(CursorNames.SidebandcursorName) as UISidebandCursor).getSelectedModOnMouseOver.pin))
                        {
                            e.Text = string.Format("{0} {1}", TextRepository.Instance.GetText("Plot.ToggleSidebandCursorCommand.Text"), e.Object.ToString() == "ë" ? TextRepository.Instance.GetText("Plot.SidebandCentral.Text") : e.Object.ToString());
                        }
                        else if (cursorMaster.GetCursor(CursorNames.DeltadiffcursorName) is UIDeltaDiffCursor && (e.Object).Equals((cursorMaster.GetCursor(CursorNames.DeltadiffcursorName) as UIDeltaDiffCursor).getOnMouseOver.pin))
                        {
                            e.Text = TextRepository.Instance.GetText("Plot.ToggleDeltaDiffCursorCommand.Text");
                        }
                        else if (cursorMaster.GetCursor(CursorNames.TrendcursorName) is UITrendCursor && (e.Object).Equals((cursorMaster.GetCursor(CursorNames.TrendcursorName) as UITrendCursor).getOnMouseOver.pin))
                        {
                            e.Text = TextRepository.Instance.GetText("Plot.ToggleTrendCursorCommand.Text");
                        }
                        else
                        {
                            e.Text = str;
                        }
                        break;
                    case HitType.DataElement:
                        if (cursorMaster.GetCursor(CursorNames.CutcursorName) is UICutCursor && (e.Object).Equals((cursorMaster.GetCursor(CursorNames.CutcursorName) as UICutCursor).Sections))
                        {
                            e.Text = TextRepository.Instance.GetText("Plot.ToggleCutCursorCommand.Text");
                        }
                        else
                        {
                            e.Text = str;
                        }
                        break;
                    case HitType.Series:
                        // A single DUT measurement shows its node id for any series; otherwise the
                        // series index must be within ShowMeasurements.
                        if (Settings.ShowMeasurements[0] != null && (Settings.ShowMeasurements[0].Measurement.Id.Measurement.Type.IsDut) && Settings.ShowMeasurements.Count() == 1)
                        {
                            e.Text = Settings.ShowMeasurements[0].Measurement.NodeIdString;
                        }
                        else if (e.Series >= 0 && e.Series < Settings.ShowMeasurements.Length)
                        {
                            // The series index is used directly as the ShowMeasurements position.
                            e.Text = Settings.ShowMeasurements[e.Series].Measurement.NodeIdString;
                        }
                        else
                        {
                            e.Text = str;
                        }
                        break;
                    default:
                        e.Text = str;
                        break;
                }
                // Tooltips are switched off when the plot area got empty text, matching
                // ChartMouseMove.
                if (sender.GetType() == typeof(Chart) && e.Text == str && e.HitType == HitType.PlotArea)
                {
                    (sender as Chart).ToolTips = false;
                }
            }
            catch (Exception exception)
            {
                // A tooltip failure is only logged at debug level.
                log.Debug("Caught this while showing Tool Tip: " + exception);
            }
        }

        /// <summary>
        /// No x-axis tooltip in the base class; subclasses may override.
        /// </summary>
        protected virtual string getXAxisTip(Axis chartAxis)
        {
            return "";
        }

        /// <summary>
        /// Lists the node ids of all loaded measurements drawn on the hovered y-axis, separated by
        /// line breaks. Example: two curves on axis 1 give "A\nB".
        /// </summary>
        protected virtual string getYAxisTip(Axis chartAxis)
        {
            string retVal = "";
            IYaxis yaxis = null;
            AxisCollection axisCollection = chart.AxesY;
            // The measurement order gives the order of the ids in the tooltip.
            foreach (ShowMeasurement item in Settings.ShowMeasurements)
            {
                // Unloaded measurements and those without a y-axis are skipped.
                if (!item.Measurement.IsLoaded) continue;
                yaxis = userDisplay.GetYAxis(item.Measurement);
                if (yaxis == null)
                    continue;
                // With several panes the axis is matched to each pane's y-axis; otherwise to the
                // chart's y-axis list, both by the preferred axis index.
                if (chart.Panes != null && chart.Panes.Count > 1)
                {
                    for (int i = 0; i < chart.Panes.Count; i++)
                    {
                        if (chartAxis.Equals(chart.Panes[i].AxisY) && yaxis.PreferedChartYaxis == i)
                        {
                            if (retVal != "")
                            {
                                retVal += "\n";
                            }
                            retVal += item.Measurement.NodeIdString;

                        }
                    }
                }
                else
                {
                    // Single pane: the i-th chart y-axis matches curves whose preferred index is
                    // i.
                    for (int i = 0; i < axisCollection.Count; i++)
                    {
                        if (chartAxis.Equals(chart.AxesY[i]) && yaxis.PreferedChartYaxis == i)
                        {
                            if (retVal != "")
                            {
                                retVal += "\n";
                            }
                            retVal += item.Measurement.NodeIdString;
                        }
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Prints the whole control under the plot title.
        /// </summary>
        protected void print()
        {
            new PrintViewObject(this).Print(PlotTitle);
        }

        /// <summary>
        /// Passes this control to the event router under the PlotXplorer type.
        /// </summary>
        protected void copyToReport()
        {
            EventRouter.Activate(typeof(PlotXplorer), this);
        }

        /// <summary>
        /// Returns the visibility of the first shown measurement with the element's PlotKey, or
        /// true when the element is not shown.
        /// </summary>
        protected bool IsPlotVisible(ITreeElement element)
        {
            ShowMeasurement[]
            measurements = Settings.ShowMeasurements;
            bool isplotvisible = true;
            // The loop stops at the first match, so later duplicates are ignored.
            foreach (var showMeasurement in measurements)
            {
                if (showMeasurement.Measurement.PlotKey.Equals(element.PlotKey))
                {
                    isplotvisible = showMeasurement.Visible;
                    break;
                }
            }
            // Unknown elements count as visible.
            return isplotvisible;
        }

        /// <summary>
        /// Starts or ends the live provider to match Settings, then enables the last-valid-data
        /// command only when live update is off and the sync command is not most-recent-data or
        /// initial sync is ignored.
        /// </summary>
        protected void toggleLive(object sender, System.EventArgs e)
        {
            if (Settings.LiveUpdateActive)
            {
                InitLiveHandling();
            }
            else
            {
                EndLiveHandling();
            }

            // Example: live off with a snapshot command enables it; live on disables it in every
            // case.
            var enable = (SynchronizationServer.Instance.ActiveCommandType != ApplicationCommandType.MostRecentData ||
                          Settings.IgnoreInitialSync) && !Settings.LiveUpdateActive;
            plotToolBar.EnableLastValidDataCommand(enable);
        }



        
       /// <summary>
       /// Opens the scaling dialog for the y-axis remembered in chartAxis and applies the result to
       /// every loaded measurement on the same preferred axis.
       /// </summary>
       protected virtual  void axisScaling(Object sender, EventArgs e)
        {
            // getAxis returns null when the remembered axis belongs to no loaded measurement, and
            // then nothing happens.
            IYaxis axis = getAxis(chartAxis);
           

            if (axis != null)
            {
                AxisScale dlg = new AxisScale(axis, getYAxisTip(chartAxis));
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    // Every measurement sharing the axis gets the same limits so the axis stays
                    // consistent.
                    foreach (ShowMeasurement item in Settings.ShowMeasurements)
                    {
                        if (!item.Measurement.IsLoaded) continue;
                        IYaxis yaxis = userDisplay.GetYAxis(item.Measurement);
                        if (yaxis != null && yaxis.PreferedChartYaxis == axis.PreferedChartYaxis)
                        {
                            // Log and linear axes keep separate manual limits, so switching scale
                            // type later restores the matching pair.
                            if (axis.Log)
                            {
                                item.ManualOverrideLog = dlg.ManualScaling;
                                item.ScaleMaxLog = dlg.YMax;
                                item.ScaleMinLog = dlg.YMin;
                            }
                            else
                            {
                                item.ManualOverrideLin = dlg.ManualScaling;
                                item.ScaleMaxLin = dlg.YMax;
                                item.ScaleMinLin = dlg.YMin;
                            }
                        }
                    }
                    // The plot is redrawn only after OK.
                    showData();
                }
                dlg.Dispose();
            }
        }

        /// <summary>
        /// Opens the scaling dialog for the horizontal y-axis and stores manual x scaling, maximum
        /// and minimum in Settings.
        /// </summary>
        private void xAxisScaling(Object sender, EventArgs e)
        {
            if (userDisplay.XAxis.YAxisHorizontal != null)
            {
 
                AxisScale dlg = new AxisScale(userDisplay.XAxis.YAxisHorizontal, "");
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {

                    // The x-axis limits live in the model, not in a shown measurement.
                    Settings.XAxisManualScaling = dlg.ManualScaling;
                    Settings.XAxisMax = dlg.YMax;
                    Settings.XAxisMin = dlg.YMin;
                    showData();

                }
                dlg.Dispose();
            }
        }

        /// <summary>
        /// Hole den Axis
        /// </summary>
        /// <param name="chartAxis"></param>
        /// <returns></returns>
        protected virtual IYaxis getAxis(Axis chartAxis)
        {
            // Returns the y-axis of the first loaded measurement whose preferred index matches the
            // chart axis, or null when none does.
            IYaxis yaxis = null;
            AxisCollection axisCollection = chart.AxesY;
            foreach (ShowMeasurement item in Settings.ShowMeasurements)
            {
                // Unloaded measurements are skipped.
                if (item.Measurement.IsLoaded)
                {
                    yaxis = userDisplay.GetYAxis(item.Measurement);
                    if (yaxis != null)
                    {
                        // With several panes the pane axes are checked first; the chart y-axis
                        // list is then checked as well.
                        if (chart.Panes != null && chart.Panes.Count > 1)
                        {
                            for (int i = 0; i < chart.Panes.Count; i++)
                            {
                                if (chartAxis.Equals(chart.Panes[i].AxisY) && yaxis.PreferedChartYaxis == i)
                                {
                                    return yaxis;
                                }
                            }
                        }
                        // Matching on AxesY also runs after the pane check when that found
                        // nothing.
                        for (int i = 0; i < axisCollection.Count; i++)
                        {
                            if (chartAxis.Equals(chart.AxesY[i]) && yaxis.PreferedChartYaxis == i)
                            {
                                return yaxis;
                            }
                        }
                    }
                }
            }
            return null;
        }




        /// <summary>
        /// Shows RPM hint in upper line of selector plot.
        /// </summary>
        protected void ShowRpmValueInSelector()
        {
            // Builds the selector title from the selector's text id and, when available, the first
            // measurement's RPM, and writes it into title slot 0.
            string plotTitle = TextRepository.Instance.GetText("Plot.TagName.Text") + Settings.SelectorMeasurement.TextID;

            string rpm = "";

            // The RPM part needs a loaded first measurement whose data holds a valid, displayable
            // RPM of at least the minimum displayable value.
            if (Settings.ShowMeasurements.Length != 0 && Settings.ShowMeasurements[0].Measurement.IsLoaded)
            {
                ITreeElement element = Settings.ShowMeasurements[0].Measurement;
                if (((IScalarPlot)plotArray[element]).Data.Rpm != (float)MeasurementValue.InvalidValue
                    && ((IScalarPlot)plotArray[element]).Displayable
                    && ((IScalarPlot)plotArray[element]).Data.Rpm >= PlotConstants.MinDisplayableRPM)
                {
                    // The "######" format rounds to a whole number without leading zeros. Example:
                    // 1499.6 gives "1500".
                    rpm = " @ " + ((IScalarPlot)plotArray[element]).Data.Rpm.ToString("######") + "  "
                          + TextRepository.Instance.GetText("PhysUnit.UNIT_RPM.Text");
                }
            }

            plotTitle = plotTitle + rpm;
            // The title is written only when the selector measurement has a plot extension.
            if (selectorPlotNode != null)
            {
                selectorPlot.SelectorDriver.SetTitleSettings(0, new TitleSettings(new Font("Tahoma", 8), Color.FromKnownColor(KnownColor.Black), DockArea.Left, StringAlignment.Far, StringAlignment.Center));
                selectorPlot.SelectorDriver.SetPlotTitle(0, plotTitle);

            }
        }
        /// <summary>
        /// With a loaded selector, fetches the last measurement time, turns last-valid mode on,
        /// schedules a selector sync after the next redraw and drops the kept delta; otherwise just
        /// unchecks the toolbar button.
        /// </summary>
        protected virtual void getMostRecentData()
        {
            // An unloaded selector cannot be looked up.
            if (Settings.SelectorMeasurement.IsLoaded)
            {
                GetLastMeasTime();
                Settings.LastValidData = true;
                // sceduler_Tick performs the sync once a redraw has happened.
                delayedSynchronization = true;
                Settings.KeepDelta = false;
            }
            else
            {
                plotToolBar.UncheckDisplayLastValidData();
            }
        }

        /// <summary>
        /// True only when the axis belongs to a loaded measurement and that axis allows manual
        /// override.
        /// </summary>
        protected bool isManualScalable(Axis cAxis)
        {
            IYaxis axis = getAxis(cAxis);
            return axis != null && axis.CanOverride;
        }

        /// <summary>
        /// Base plots report not initialized; subclasses override.
        /// </summary>
        protected virtual bool Initialized
        {
            get { return false; }
        }

        /// <summary>
        /// Update Size of plot
        /// </summary>
        protected virtual void UpdateSizeAuxilliary()
        { }

        #region Scrollingcontrol

        /// <summary>
        /// On resize the auxiliary size hook runs and the scrollbar is re-evaluated with layout
        /// suspended.
        /// </summary>
        protected virtual void RightPanel_Resize(object sender, EventArgs e)
        {
            // Changes made by SetScrollbarVisibility can raise Resize again; the guard stops that
            // loop.
            if(layoutProceeding) return;
            UpdateSizeAuxilliary();
            rightPanel.SuspendLayout();
            // The panel's bottom edge in parent coordinates.
            var panelend = rightPanel.Location.Y + rightPanel.Size.Height;
            int maxheight = 0, lowest = 0;
            GetLayoutValues(ref maxheight, ref lowest);
            SetScrollbarVisibility(lowest, maxheight, panelend);

            rightPanel.ResumeLayout(true);
        }

        /// <summary>
        /// Re-evaluates the scrollbar only when the lowest control moved more than diffSize and its
        /// visibility disagrees with whether the content ends below the panel, or when the
        /// visibility drifted.
        /// </summary>
        protected virtual void RightPanel_Layout(object sender, EventArgs e)
        {
            if (layoutProceeding) return;
            var panelend = rightPanel.Location.Y + rightPanel.Size.Height;
            int maxheight = 0, lowest = 0;
            GetLayoutValues(ref maxheight, ref lowest);
            // Drift means something other than SetScrollbarVisibility changed the scrollbar's
            // visibility.
            var needsUpdate = (vScrollVisible != rightPanel.VerticalScroll.Visible);
            // Example: last 300, now 330, panel end 320 and no scrollbar: 30 exceeds 17 and the
            // content ends below, so the scrollbar is shown.
            if ((Math.Abs(lastLowestLocation - lowest) > diffSize && (rightPanel.VerticalScroll.Visible != lowest > panelend)) || needsUpdate)
            {
                SetScrollbarVisibility(lowest, maxheight, panelend);
            }
        }

        /// <summary>
        /// Shows the scrollbar when the lowest control ends below the panel and sets its range from
        /// 0 to the lowest control end.
        /// </summary>
        private void SetScrollbarVisibility(int lowestControlEnd, int vScrollMax, int lowerPanelEnd)
        {
            // Raised while the scrollbar changes so the Resize and Layout handlers skip the events
            // it causes.
            layoutProceeding = true;
            vScrollVisible = lowestControlEnd > lowerPanelEnd;
            // The stored lowest point moves only for changes above diffSize.
            lastLowestLocation = Math.Abs(lastLowestLocation - lowestControlEnd) > diffSize ? lowestControlEnd : lastLowestLocation;
            rightPanel.VerticalScroll.Visible = vScrollVisible;
            rightPanel.VerticalScroll.Maximum = vScrollMax;
            rightPanel.VerticalScroll.Minimum = 0;
            layoutProceeding = false;
        }

        /// <summary>
        /// Finds the lowest bottom edge of the visible, non-splitter child controls; the values
        /// start from what the caller passes, 0 in both callers.
        /// </summary>
        protected void GetLayoutValues(ref int vScrollMax, ref int lowestControlEnd)
        {
            foreach (Control ctrl in rightPanel.Controls)
            {
                var controlend = ctrl.Location.Y + ctrl.Height;
                // Hidden controls and splitters do not count.
                if (ctrl.Visible && ctrl != rightPanel && !(ctrl is Splitter))
                {
                    lowestControlEnd = Math.Max(lowestControlEnd, controlend);
                }
                // The scroll maximum equals the lowest end found so far, so after the loop it is
                // the lowest overall.
                vScrollMax = lowestControlEnd;
            }

        }

        /// <summary>
        /// Lets a container suspend and resume this control's layout during batch changes; resuming
        /// also performs the layout.
        /// </summary>
        public void SuspendResumeLayout(bool suspend)
        {
            if (suspend)
            {
                this.SuspendLayout();
            }
            else
            {
                this.ResumeLayout(true);
            }
        }

        #endregion

        /// <summary>
        /// Submits measurement on demand for all shown measurements that are ready, then in
        /// snapshot mode turns auto update on and unchecks the toolbar button.
        /// </summary>
        protected virtual void RequestMeasurementOnDemand()
        {
            // Nothing is submitted when no measurement is shown.
            if (Settings.ShowMeasurements.Length < 1)
            {
                return;
            }
            List<string> localModKeys = new List<string>();
            // Keys are collected as strings of the PlotKeys of measurements reported ready.
            foreach (var item in Settings.ShowMeasurements)
            {
                if (enableDisableModCommand.MeasurementReadyForSubmit(item.Measurement))
                {
                    localModKeys.Add(item.Measurement.PlotKey.ToString());
                }
            }
            // The commit runs even when no measurement was ready, with an empty list.
            MoDExtension.CommitMeasurementOnDemand(localModKeys);
            // In snapshot mode the plot switches to auto update after the request.
            if(SynchronizationServer.Instance.ActiveCommandType == ApplicationCommandType.Snapshot)
            { plotToolBar.ToggleAutoUpdate(true); }
            plotToolBar.UncheckMeasurementOnDemandChecked();

        }

        /// <summary>
        /// The toolbar command follows the availability reported by the measurement-on-demand
        /// tracker.
        /// </summary>
        protected void EnableDisableMeasurementOnDemand(object sender, MoDEventArgs e)
        {
            plotToolBar.EnableMeasurementOnDemandCommand(e.ModAvailable);
        }

        /// <summary>
        /// Adjusts the toolbar to a synchronization command: auto update, live update, last-valid
        /// data and kept delta.
        /// </summary>
        protected void EnableDisableLiveUpdateMostRecentData(object sender, SynchronizationEventArgs e)
        {
            // A changed sync type turns auto update on only for most-recent data; otherwise
            // most-recent data, or a snapshot while live, turns it on; ignoring the initial sync
            // keeps it off in both cases.
            bool enable = (e.SynchronizationTypeChanged? 
                        (e.CommandType == ApplicationCommandType.MostRecentData && !Settings.IgnoreInitialSync) :
                        (e.CommandType == ApplicationCommandType.MostRecentData || (Settings.LiveUpdateActive && e.CommandType == ApplicationCommandType.Snapshot)) && !Settings.IgnoreInitialSync);
            // Auto update is toggled before the other commands are enabled.
            plotToolBar.ToggleAutoUpdate(enable);
            // The live update command is available only under the snapshot command.
            plotToolBar.EnableLiveUpdateCommand(e.CommandType == ApplicationCommandType.Snapshot);
            // Same rule as toggleLive: last-valid data is enabled when live is off and the command
            // is not most-recent data or initial sync is ignored.
            var mostRecent = (e.CommandType != ApplicationCommandType.MostRecentData ||
                          Settings.IgnoreInitialSync) && !Settings.LiveUpdateActive;
            plotToolBar.EnableLastValidDataCommand(mostRecent);
            // Both commands drop any kept delta range.
            if (e.CommandType == ApplicationCommandType.MostRecentData || e.CommandType == ApplicationCommandType.Snapshot)
                Settings.KeepDelta = false;
        }

        /// <summary>
        /// Vs-time is disabled when the first shown measurement is a profile.
        /// </summary>
        protected void EnableDisableVsTimeCommand()
        {
            if (Settings.ShowMeasurements[0] != null && Settings.ShowMeasurements[0].Measurement != null)
            {
                plotToolBar.EnableVsTimeCommand(!Settings.ShowMeasurements[0].Measurement.Id.Measurement.Type.IsProfile);
            }
        }
        /// <summary>
        /// Selector-only path: its DataChanged handler redraws the selector without reloading the
        /// main plot.
        /// </summary>
        private void updateSelectorData()
        {
            
            // Subscribed as a one-shot handler before the request starts, so an answer cannot be
            // missed.
            selectorRequest.DataChanged += selectorRequest_DisplayUpdate;
            selectorRequest.CreateSelectorData();
        }

        /// <summary>
        /// Removes itself, then redraws the selector with the new data and the last request time.
        /// </summary>
        private void selectorRequest_DisplayUpdate(object sender, EventArgs e)
        {
            selectorRequest.DataChanged -= selectorRequest_DisplayUpdate;
            selectorPlot.UpdateSelectorPlot(selectorRequest.GetSelectorPlotData(), dataRequest.TimeOfLastRequest);
            selectorPlot.Display.DeltaChanged += Select_Changed;
        }

        /// <summary>
        /// Full path: the first DataChanged or TimeDataChanged answer removes both handlers, so
        /// exactly one of the two reload paths runs per request.
        /// </summary>
        protected virtual void createSelectorData()
        {

            // Builds the log text only when info logging is enabled, with null-conditional access
            // so a missing measurement gives empty text.
            if (log.IsInfoEnabled)
            {
                var measurement = Settings.SelectorMeasurement?.Measurement;
                var meas = (measurement?.Id?.Measurement != null
                                ? measurement.HeaderString
                                : string.Empty);
                var nodeKey = measurement?.PlotKey?.ToString() ?? string.Empty;
                log.InfoFormat("Requesting SelectorData for Plot of type: {0}, Measurement: {1}, NodeKey: {2}",
                               GetType(), meas, nodeKey);
            }
            // Both handlers are attached before the request starts.
            selectorRequest.DataChanged += selectorRequest_DataReload;
            selectorRequest.TimeDataChanged += selectorRequest_TimeDataUpdated;
            selectorRequest.CreateSelectorData();
        }

        /// <summary>
        /// The request time is taken from the new selector data before the full reload, so the
        /// main-plot requests made in DataRequest_DataReload use it. The selector data comes on
        /// the thread of its answer; the reload runs on the UI thread.
        /// </summary>
        private void selectorRequest_DataReload(object sender, EventArgs e)
        {
            // Both subscriptions are removed before the UI work, so a second event from the same
            // request finds no handler.
            selectorRequest.DataChanged -= selectorRequest_DataReload;
            selectorRequest.TimeDataChanged -= selectorRequest_TimeDataUpdated;
            RunOnUiThread(() =>
            {
                dataRequest.UpdateRequestTimefromData(GetSelectorPlotData());
                DataRequest_DataReload(sender, e);
            });
        }

        /// <summary>
        /// The selector is redrawn from the new data first, and the main plot is then reloaded
        /// through the same path as a full data change, on the UI thread.
        /// </summary>
        private void selectorRequest_TimeDataUpdated(object sender, EventArgs e)
        {
            // Removes both one-shot handlers for the same reason as selectorRequest_DataReload.
            selectorRequest.TimeDataChanged -= selectorRequest_TimeDataUpdated;
            selectorRequest.DataChanged -= selectorRequest_DataReload;
            RunOnUiThread(() =>
            {
                selectorPlot.UpdateSelectorPlot(selectorRequest.GetSelectorPlotData(), dataRequest.TimeOfLastRequest);
                selectorPlot.Display.DeltaChanged += Select_Changed;
                DataRequest_DataReload(sender, e);
            });
        }

        /// <summary>
        /// The selector data currently held by the selector request.
        /// </summary>
        internal IScalarData GetSelectorPlotData()
        {
            return selectorRequest.GetSelectorPlotData();
        }

        #region GUI Stuff
       /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.panel1 = new System.Windows.Forms.Panel();
            this.chart = new ChartFX.WinForms.Chart();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.Panel2 = new System.Windows.Forms.Panel();
            this.selectorPlot = new NorsaVex.Compass.Plot.SelectorPlotControl();
            this.splitter2 = new System.Windows.Forms.Splitter();
            this.rightPanel = new System.Windows.Forms.Panel();
            this.limitReadout = new NorsaVex.Compass.Plot.CursorReadOut();
            this.splitter4 = new System.Windows.Forms.Splitter();
            this.readOut = new NorsaVex.Compass.Plot.CursorReadOut();
            this.splitter3 = new System.Windows.Forms.Splitter();
            this.displayedMeasurements = new NorsaVex.Compass.Plot.DisplayedMeasurements();
            NorsaVex.Compass.Plot.Common.Extensions.DoubleBuffered(this.displayedMeasurements, true);
            this.panel1.SuspendLayout();
            this.Panel2.SuspendLayout();
            this.rightPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.WhiteSmoke;
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.chart);
            this.panel1.Controls.Add(this.splitter1);
            this.panel1.Controls.Add(this.Panel2);
            this.panel1.Controls.Add(this.splitter2);
            this.panel1.Controls.Add(this.rightPanel);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(740, 496);
            this.panel1.TabIndex = 0;
            // 
            // chart
            // 
            this.chart.AllowDrop = true;
            this.chart.AxesStyle = ChartFX.WinForms.AxesStyle.None;
            this.chart.BackColor = System.Drawing.SystemColors.Control;
            this.chart.Border.Color = System.Drawing.Color.WhiteSmoke;
            this.chart.Border = new ChartFX.WinForms.Adornments.SimpleBorder(ChartFX.WinForms.Adornments.SimpleBorderType.Color, System.Drawing.Color.FromArgb(((int)(((byte)(109)))), ((int)(((byte)(125)))), ((int)(((byte)(138))))));
            this.chart.ContextMenus = false;
            this.chart.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chart.PlotAreaColor = System.Drawing.Color.Black;
            this.chart.Location = new System.Drawing.Point(0, 0);
            this.chart.Name = "chart";
            this.chart.Size = new System.Drawing.Size(535, 371);
            this.chart.TabIndex = 4;
            this.chart.ToolBar.Visible = true;
            // 
            // splitter1
            // 
            this.splitter1.BackColor = System.Drawing.SystemColors.ControlDark;
            this.splitter1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.splitter1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.splitter1.Location = new System.Drawing.Point(0, 371);
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new System.Drawing.Size(535, 3);
            this.splitter1.TabIndex = 12;
            this.splitter1.TabStop = false;
            // 
            // Panel2
            // 
            this.Panel2.Controls.Add(this.selectorPlot);
            this.Panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.Panel2.Location = new System.Drawing.Point(0, 374);
            this.Panel2.Name = "Panel2";
            this.Panel2.Size = new System.Drawing.Size(535, 120);
            this.Panel2.TabIndex = 13;
            // 
            // selectorPlot
            // 
            this.selectorPlot.BackColor = System.Drawing.SystemColors.Control;
            this.selectorPlot.Dock = System.Windows.Forms.DockStyle.Fill;
            this.selectorPlot.Location = new System.Drawing.Point(0, 0);
            this.selectorPlot.Name = "selectorPlot";
            this.selectorPlot.Size = new System.Drawing.Size(535, 120);
            this.selectorPlot.TabIndex = 0;
            // 
            // splitter2
            // 
            this.splitter2.BackColor = System.Drawing.SystemColors.ControlDark;
            this.splitter2.Dock = System.Windows.Forms.DockStyle.Right;
            this.splitter2.Location = new System.Drawing.Point(535, 0);
            this.splitter2.Name = "splitter2";
            this.splitter2.Size = new System.Drawing.Size(3, 494);
            this.splitter2.TabIndex = 14;
            this.splitter2.TabStop = false;
            // 
            // rightPanel
            // 
            this.rightPanel.BackColor = System.Drawing.SystemColors.Control;
            this.rightPanel.Controls.Add(this.limitReadout);
            this.rightPanel.Controls.Add(this.splitter4);
            this.rightPanel.Controls.Add(this.readOut);
            this.rightPanel.Controls.Add(this.splitter3);
            this.rightPanel.Controls.Add(this.displayedMeasurements);
            this.rightPanel.Dock = System.Windows.Forms.DockStyle.Right;
            this.rightPanel.Location = new System.Drawing.Point(538, 0);
            this.rightPanel.Name = "rightPanel";
            this.rightPanel.Size = new System.Drawing.Size(200, 494);
            this.rightPanel.TabIndex = 10;
            // 
            // limitReadout
            // 
            this.limitReadout.Dock = System.Windows.Forms.DockStyle.Top;
            this.limitReadout.DockPadding.Bottom = 5;
            this.limitReadout.DockPadding.Left = 5;
            this.limitReadout.DockPadding.Right = 5;
            this.limitReadout.DockPadding.Top = 5;
            this.limitReadout.Location = new System.Drawing.Point(0, 292);
            this.limitReadout.Name = "limitReadout";
            this.limitReadout.Size = new System.Drawing.Size(200, 150);
            this.limitReadout.TabIndex = 15;
            this.limitReadout.TimeAndSpeedVisible = false;
            // 
            // splitter4
            // 
            this.splitter4.Dock = System.Windows.Forms.DockStyle.Top;
            this.splitter4.Enabled = true;
            this.splitter4.Location = new System.Drawing.Point(0, 289);
            this.splitter4.Name = "splitter4";
            this.splitter4.Size = new System.Drawing.Size(200, 3);
            this.splitter4.TabIndex = 14;
            this.splitter4.TabStop = false;
            this.splitter4.Visible = true;
            // 
            // readOut
            // 
            this.readOut.Dock = System.Windows.Forms.DockStyle.Top;
            this.readOut.DockPadding.Bottom = 5;
            this.readOut.DockPadding.Left = 5;
            this.readOut.DockPadding.Right = 5;
            this.readOut.DockPadding.Top = 5;
            this.readOut.Location = new System.Drawing.Point(0, 139);
            this.readOut.Name = "readOut";
            this.readOut.Size = new System.Drawing.Size(200, 150);
            this.readOut.TabIndex = 13;
            this.readOut.TimeAndSpeedVisible = false;
            // 
            // splitter3
            // 
            this.splitter3.Dock = System.Windows.Forms.DockStyle.Top;
            this.splitter3.Enabled = true;
            this.splitter3.Location = new System.Drawing.Point(0, 136);
            this.splitter3.Name = "splitter3";
            this.splitter3.Size = new System.Drawing.Size(200, 3);
            this.splitter3.TabIndex = 12;
            this.splitter3.TabStop = false;
            this.splitter3.Visible = true;
            // 
            // displayedMeasurements
            // 
            this.displayedMeasurements.Dock = System.Windows.Forms.DockStyle.Top;
            this.displayedMeasurements.DockPadding.Bottom = 5;
            this.displayedMeasurements.DockPadding.Left = 5;
            this.displayedMeasurements.DockPadding.Right = 5;
            this.displayedMeasurements.DockPadding.Top = 5;
            this.displayedMeasurements.Location = new System.Drawing.Point(0, 0);
            this.displayedMeasurements.Name = "displayedMeasurements";
            this.displayedMeasurements.Size = new System.Drawing.Size(200, 136);
            this.displayedMeasurements.TabIndex = 11;

            // 
            // PlotXplorer
            // 
            this.Controls.Add(this.panel1);
            this.Name = "PlotXplorer";
            this.Size = new System.Drawing.Size(740, 496);
            this.panel1.ResumeLayout(false);
            this.Panel2.ResumeLayout(false);
            this.rightPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        /// <summary>
        /// Stores the selector panel's height after the user moves the splitter; initializeCommon
        /// restores it.
        /// </summary>
        protected virtual void splitter1_SplitterMoved(object sender, SplitterEventArgs e)
        {
            Settings.BottomPanelHeight = Panel2.Height;
        }

        /// <summary>
        /// Stores the right panel's width after the user moves the splitter; initializeCommon
        /// restores it.
        /// </summary>
        protected virtual void splitter2_SplitterMoved(object sender, SplitterEventArgs e)
        {
            Settings.RightPanelWidth = rightPanel.Width;
        }

        #endregion
        #endregion

        /// <summary>
        /// Creates the live provider for the selector measurement unless one exists or there is no
        /// selector.
        /// </summary>
        protected void InitLiveHandling()
        {
            // A second call does not create a second provider, so switching selectors needs
            // EndLiveHandling first.
            if ((newData == null) && (Settings.SelectorMeasurement.Measurement != null))
            {
                newData = new LastMeasurementProvider(Settings.SelectorMeasurement.Measurement);
                newData.Register(ValueChanged);
            }
        }

        /// <summary>
        /// Unregisters and drops the live provider; CalculateStartEndTime treats a missing provider
        /// as valid live data.
        /// </summary>
        protected void EndLiveHandling()
        {
            if (newData != null)
            {
                newData.Unregister();
                newData = null;
            }
        }

        /// <summary>
        /// New live value: cached plot data is flushed, then the selector is reloaded through
        /// NewMeas for time-array selectors or OnSelectorUpdate otherwise.
        /// </summary>
        private void ValueChanged(object sender, EventArgs e)
        {
            // Flushing first keeps the reload from drawing data cached before the new value.
            Settings.FlushPlotData();
            // The choice between the two paths matches ParentMachineUpdated.
            if (Settings.SelectorMeasurement.IsTimeArrayData)
            {
                NewMeas();
            }
            else
            {
                OnSelectorUpdate();
            }
        }

        #region fields

        /// <summary>
        /// Backing field of ChartDriver; replace it only through the property so the old driver is
        /// disposed.
        /// </summary>
        private  ChartDriver _chartDriver;

        protected Stopwatch stopwatch;

        /// <summary>
        /// Box in GUI for showing cursor positions
        /// </summary>
        protected CursorReadOut readOut = null;

        /// <summary>
        /// Default size returned by GetDefaultSize.
        /// </summary>
        protected const int plotdefaultWidth = 714;

        protected const int plotdefaultHeight = 396;


        /// <summary>
        /// Box in GUI for showing cursor positions of limit cursors
        /// </summary>
        protected CursorReadOut limitReadout = null;

        /// <summary>
        /// HandleLimitpropertys
        /// </summary>
        protected LimitPropertyController limitPropertyCtrl;

        /// <summary>
        /// Set by getMostRecentData and cleared by sceduler_Tick after one selector sync.
        /// </summary>
        private bool delayedSynchronization = false;
        
        /// <summary>
        /// Provides the current Limits for the Plotview
        /// </summary>
        private LimitsProvider viewLimits;

        /// <summary>
        /// Live provider of the newest selector value; null while live update is off.
        /// </summary>
        private LastMeasurementProvider newData;

        #endregion

        /// <summary>
        /// Builds an independent copy of the given plot in a documentation panel: the model is
        /// cloned and prepared for reporting, a control of the same plot type is created on it,
        /// then docked and titled and sized like the source.
        /// </summary>
        public void DisplayDocuWindow(Object content, Panel docuPanel, IWindowService windowService)
        {
            PlotXplorer newXplorer = null;
            // KeepDelta is read from its own clone before PrepareReportWindow and reapplied to the
            // new control at the end, so the copy ends with the source's value.
            bool keepDeltaValues = ((content as PlotXplorer).Settings.Clone() as PlotModel).KeepDelta;
            PlotModel newModel = (content as PlotXplorer).Settings.Clone() as PlotModel;
            newModel.PrepareReportWindow();
            // Keeps the cloned model from calling this control's command handler.
            newModel.PlotModelChanged -= PlotModelChanged;
            // The type tests choose the constructor; the scalar plot gets the selector
            // measurement, the others the first shown measurement.
            if (content is ScalarXplorer)
            {
                newXplorer = new ScalarXplorer(newModel, newModel.SelectorMeasurement.Measurement);
            }
            else if (content is SpectrumXplorer)
            {
                newXplorer = new SpectrumXplorer(newModel, newModel.ShowMeasurements[0].Measurement);
            }
            else if (content is OrbitXplorer)
            {
                newXplorer = new OrbitXplorer(newModel, newModel.ShowMeasurements[0].Measurement);
            }
            else if (content is VectorXplorer)
            {
                newXplorer = new VectorXplorer(newModel, newModel.ShowMeasurements[0].Measurement);
            }
            else if (content is ShaftCenterlineXplorer)
            {
                newXplorer = new ShaftCenterlineXplorer(newModel, newModel.ShowMeasurements[0].Measurement);
            }
            else if (content is XYScalarXplorer)
            {
                newXplorer = new XYScalarXplorer(newModel, newModel.ShowMeasurements[0].Measurement);
            }
            else if (content is EGTXplorer)
            {
                newXplorer = new EGTXplorer(newModel, newModel.ShowMeasurements[0].Measurement);
            }
            else if(content is FilteredOrbitXplorer)
            {
                newXplorer = new FilteredOrbitXplorer(newModel, newModel.ShowMeasurements[0].Measurement);
            }
            else
            {
                // Other plot types get no copy and nothing is added to the panel.
                return;
            }
            // The print command is restored on the copy before it is shown.
            newXplorer.RestorePrintButton();
            docuPanel.Controls.Add(newXplorer);
            // The first control of the panel is docked to fill it.
            docuPanel.Controls[0].Dock = DockStyle.Fill;
            windowService.UpdateTitle(docuPanel, (content as PlotXplorer).PlotTitle);
            // The size is taken from the source's grandparent container.
            windowService.UpdateSize(docuPanel, (content as PlotXplorer).Parent.Parent.Size);
            windowService.Focus(docuPanel);
            // Applied last, after construction has finished.
            newXplorer.Settings.KeepDelta = keepDeltaValues;
        }

        /// <summary>
        /// Trend computation
        /// </summary>
        internal class Trend
        {
            /// <summary>
            /// Trend fit for one plot: fits a straight line to the YMax values between two cursors,
            /// draws it from the left cursor to the end of the plot and estimates when it reaches a
            /// limit.
            /// </summary>
            private ChartDriver chartDriver;
            private Displays.Display userDisplay;
            /// <summary>
            /// X width of one plot point, (XTo - XFrom) / PlotPoints. Example: 1000 to 2000 with
            /// 500 points gives 2.
            /// </summary>
            private double plotsteps;
            private IScalarPlot isplot;
            /// <summary>
            /// Limit kinds reported by FindLimit; inv means no limit was found.
            /// </summary>
            internal enum LimitType
            {
                highig, hig, low, lowlow, inv, none
            }
            /// <summary>
            /// The step is fixed at construction from the display's current range and point count.
            /// </summary>
            public Trend(Displays.Display userDisplay, ChartDriver chartDriver, IScalarPlot isplot)
            {
                this.userDisplay = userDisplay;
                this.chartDriver = chartDriver;
                // A display with zero plot points would give an infinite step.
                plotsteps = (userDisplay.XTo - userDisplay.XFrom) / userDisplay.XAxis.PlotPoints;
                this.isplot = isplot;
            }

            /// <summary>
            /// Evaluates c0 + c1·x + c2·x² + … at x. Example: {1, 2} at 3 gives 7.
            /// </summary>
            private static double PolynFunc(double x, double[] coeffs)
            {
                double y = 0;
                for (int i = 0; i < coeffs.Length; i++)
                {
                    y = y + coeffs[i] * Math.Pow(x, i);
                }
                return y;
            }
            /// <summary>
            /// For a straight line, returns the x where it reaches the limit: XFrom plus (limit -
            /// c0) / c1 plus start·plotsteps. Example: c0 = 2, c1 = 0.5, limit 5, XFrom 1000, start
            /// 10, step 2 gives 1026.
            /// </summary>
            private double TimeToDanger(double start, double[] coeffs)
            {
                double retVal = (float)MeasurementValue.InvalidValue;
                double yd = (float)MeasurementValue.InvalidValue;
                LimitType lt;
                yd = (float)FindLimit(coeffs, out lt);
                // Only a two-coefficient line has this closed form; otherwise, or without a limit,
                // the invalid value is returned.
                if (coeffs.Length == 2 && yd != (float)MeasurementValue.InvalidValue)
                {
                    // The fit's x starts at the left cursor, and XFrom + start·plotsteps brings
                    // the result back to that cursor's position on the axis.
                    retVal = (userDisplay.XFrom) + ((double)yd - coeffs[0]) / coeffs[1] + start * plotsteps;
                }

                return retVal;
            }

            /// <summary>
            /// Picks the limit a line heads for: a rising slope uses HighHigh, or High when that is
            /// invalid; a flat or falling slope uses LowLow, or Low. Only the plot's first limit
            /// set is used.
            /// </summary>
            private MeasurementValue FindLimit(double[] coeffs, out LimitType limitType)
            {
                MeasurementValue yd = MeasurementValue.InvalidValue;
                limitType = LimitType.inv;
                // A slope of exactly zero counts as falling.
                if (coeffs[1] > 0)
                {
                    if (isplot.Limits[0].HighHigh != MeasurementValue.InvalidValue)
                    {
                        yd = isplot.Limits[0].HighHigh;
                        limitType = LimitType.highig;
                    }
                    else
                    {
                        if (isplot.Limits[0].High != MeasurementValue.InvalidValue)
                        {
                            yd = isplot.Limits[0].High;
                            limitType = LimitType.hig;
                        }

                    }
                }
                else
                {
                    // The low side mirrors the high side.
                    if (isplot.Limits[0].LowLow != MeasurementValue.InvalidValue)
                    {
                        yd = isplot.Limits[0].LowLow;
                        limitType = LimitType.lowlow;
                    }
                    else
                    {
                        if (isplot.Limits[0].Low != MeasurementValue.InvalidValue)
                        {
                            yd = isplot.Limits[0].Low;
                            limitType = LimitType.low;
                        }

                    }

                }
                return yd;

            }


            /// <summary>
            /// Reads one overlay entry as a number: with two parts separated by ';' the second is
            /// used, invalid text gives false. Example: "1.2;3.4" gives 3.4.
            /// </summary>
            private static bool ExtractVals(SortedList overlay, int index, out double val)
            {
                val = -1;
                if (index >= overlay.Count) { return false; }

                // The entry is read by key through the SortedList indexer.
                string[] valStr = overlay[index].ToString().Split(';');
                // With two parts only the second is kept.
                if (valStr.Length == 2) { valStr[0] = valStr[1]; }
                if (valStr[0] == TextRepository.Instance.GetText("Plot.InvalidValue.Text")) { return false; }
                val = Convert.ToDouble(valStr[0]);

                return true;
            }


            /// <summary>
            /// Fits and draws the trend and returns the time to danger, or the invalid value with
            /// limit type inv on any exception.
            /// </summary>
            public double ComputeTrend(double positionLeft, double positionRight, int index, out LimitType limitType)
            {
                try
                {

                    Dictionary<double, double> actData = new Dictionary<double, double>(); // all available data

                    // The display data holds two series per measurement, so measurement index i
                    // maps to series 2·i.
                    int posIndex = index * 2;
                    int i = 0;
                    double ttd = (float)MeasurementValue.InvalidValue;
                    IScalarData data = isplot.Data;
                    // li is the plot point nearest the left cursor; ri is the last plot point, so
                    // the line is drawn to the end of the plot, not only to the right cursor.
                    // Example: XFrom 1000, XTo 2000, step 2 and left cursor at 1100 give li 50 and
                    // ri 500.
                    int li = Convert.ToInt32(Math.Round((positionLeft - userDisplay.XFrom)/ plotsteps));
                    // ri depends only on the display range, not on positionRight.
                    int ri = Convert.ToInt32(Math.Round((userDisplay.XTo - userDisplay.XFrom)/ plotsteps));
                    
                    // Points within the cursors with a valid YMax are collected; a repeated X
                    // value makes Dictionary.Add throw, which ends in the catch below.
                    for (; i < data.Count; i++)
                    {
                        if (data[i].X >= positionLeft && data[i].X <= positionRight)
                        {
                            if (data[i].YMax != MeasurementValue.InvalidValue)
                                actData.Add(data[i].X, (double)(float)data[i].YMax);
                        }
                    }

                    // The arrays follow the dictionary's enumeration order; the fit does not
                    // depend on point order.
                    double[] actTime = new double[actData.Count];
                    double[] actAmp = new double[actData.Count];

                    int count = 0;
                    foreach (KeyValuePair<double, double> kv in actData)
                    {
                        // X values are made relative to the left cursor, matching the offset
                        // applied in TimeToDanger.
                        actTime[count] = kv.Key - positionLeft;
                        actAmp[count] = kv.Value;
                        count++;
                    }

                    

                    ArrayList fittedArr = new ArrayList();
                    MeasurementValue yd = MeasurementValue.InvalidValue;
                    limitType = LimitType.inv;
                    // A line needs at least two points; with fewer the whole series is filled with
                    // invalid values and no limit is reported.
                    if (count > 1)
                    {
                        int PolyCount = 2;
                        int info;
                        double[] c;
                        alglib.barycentricinterpolant bc;
                        alglib.polynomialfitreport rep;
                        // Two basis functions make alglib fit a straight line, so c has two
                        // coefficients.
                        alglib.polynomialfit(actTime, actAmp, PolyCount, out info, out bc, out rep);

                        // The barycentric result is turned into power coefficients c0 and c1 for
                        // PolynFunc.
                        alglib.polynomialbar2pow(bc, out c);

                        IList chFxData = userDisplay.chartFXData;
                        // One value per display point: invalid before li and after ri, the fitted
                        // line at (ii - li)·plotsteps in between.
                        for (int ii = 0; ii < (chFxData[posIndex] as ArrayList).Count; ii++)
                        {
                            if(ii >= li && ii <= ri){
                                fittedArr.Add(PolynFunc((ii-li)*plotsteps, c));
                            }
                            else
                            {
                                fittedArr.Add((double)(float)MeasurementValue.InvalidValue);
                            }
                        }
                        // The danger time uses li as the start index; the limit kind is decided by
                        // the slope.
                        ttd = TimeToDanger(li, c);
                        yd = FindLimit(c, out limitType);
                    }
                    else
                    {
                        // Without a fit the whole trend series is invalid, so any previous trend
                        // disappears from the chart.
                        IList chFxData = userDisplay.chartFXData;
                        for (int ii = 0; ii < (chFxData[posIndex] as ArrayList).Count; ii++)
                        {
                            fittedArr.Add((double)(float)MeasurementValue.InvalidValue);
                        }
                    }


                    // The driver draws the series with the limit value and kind and the start
                    // index.
                    chartDriver.DrawTrend(userDisplay, posIndex, fittedArr, yd, limitType, li);
                    return ttd;

                }

                catch (Exception ex)
                {
                    // Any failure is logged as a warning and reported as "no trend".
                    log.Warn("Caught while processing trend: " + ex.Message);
                    limitType = LimitType.inv;
                    return (float)MeasurementValue.InvalidValue;

                }
            }

        }

        /// <summary>
        /// One readout line: text and colour fixed at construction.
        /// </summary>
        protected class CursorLine
        {
            public Color Color { get; private set; }
            public string FormattedText { get; private set; }

            public CursorLine(Color c, string text)
            {
                Color = c;
                FormattedText = text;
            }
        }

        /// <summary>
        /// Shared logger used by the instance code and the nested Trend class.
        /// </summary>
        protected static ILog log = LogManager.GetLogger(typeof(PlotXplorer));
    }
}
