/*
 * Hosts a WinForms selector strip: a ChartFX chart that shows a long time range, with a delta
 * cursor marking a narrower sub-range, plus a logarithmic track bar that sets how long the shown
 * range is. The shown range (SelectorStartTime/SelectorEndTime) and the delta range
 * (DeltaUnixStartTime/DeltaUnixEndTime) live in the shared PlotModel. Mouse, keyboard and menu
 * handlers rewrite that model, call selectorDisplay.Expand to redraw, rebuild the delta cursor
 * through ResetDeltaRange and refresh the titles through ShowSelectRange. They then raise
 * PlotUpdate and broadcast the ranges through SynchronizationServer, and incoming broadcasts are
 * applied the same way. InitSelectorPlot must run before UpdateSelectorPlot, because the latter
 * needs the driver and cursor objects the former creates.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using log4net;
using ChartFX.WinForms;
using NorsaVex.Compass;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.PlotInternals;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.Plot.Displays;
using NorsaVex.Compass.Plot.PlotCursor;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;

namespace NorsaVex.Compass.Plot
{
    /// <summary>
    /// Summary description for SelectorPlot.
    /// </summary>
    public class SelectorPlotControl : System.Windows.Forms.UserControl
    {
        #region static fields and properties...
        /// <summary>
        /// One logger shared by all instances; it is used only to record failed zoom-span parsing
        /// and paste errors.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(SelectorPlotControl));
        /// <summary>
        /// Menu-enable state for paste: true only while the clipboard holds selector settings, so
        /// it is evaluated fresh on each read.
        /// </summary>
        public static bool EnablePasteSelectorSettings
        {
            get
            {
                return SelectorSettings.SelectorSettingsAvailableOnClipboard();
            }
        }
        #endregion

        #region fields and properties...
        /// <summary>
        /// Identifier handed out by SynchronizationServer.Register; it stays -1 until
        /// InitSelectorPlot runs, and incoming events carrying this ID are our own broadcasts and
        /// are ignored.
        /// </summary>
        private int syncID = -1;
        /// <summary>
        /// Logarithmic span slider: a value v stands for 10^(v/100) seconds, so its designer range
        /// of 100..900 covers 10 s up to 1e9 s.
        /// </summary>
        public TrackBar TimeSpan;
        public Chart Selector;
        private Panel panel1;
        private ToolTip timeSpanTool;
        private Panel panel2;
        private Panel panel3;
        private Panel panel4;
        private Panel panel5;
        /// <summary>
        /// Current display strategy; it is replaced on every UpdateSelectorPlot, and most
        /// navigation methods assume it is non-null.
        /// </summary>
        private SelectorDisplay selectorDisplay;
        /// <summary>
        /// Data last passed to UpdateSelectorPlot; the readout and next/previous-point searches
        /// walk this collection.
        /// </summary>
        private IScalarData displaySource;

        /// <summary>
        /// Created once in InitSelectorPlot and shared with each new display; it also owns the two
        /// title lines written by ShowSelectRange.
        /// </summary>
        private ChartDriver selectorDriver;
        /// <summary>
        /// Single cursor object reused across display rebuilds; UpdateSelectorPlot removes its old
        /// delta before a new display is built.
        /// </summary>
        private UIDeltaCursor deltaCurs;
        /// <summary>
        /// Shared plot model holding the selector and delta ranges; nearly every method reads and
        /// writes it, so other views see changes made here.
        /// </summary>
        private PlotModel settings;
        /// <summary>
        /// Kept so Dispose can unregister the same handler and UpdateSelectorSettings can replay
        /// the current sync state to it.
        /// </summary>
        private SynchronizationEventHandler syncTypeHandler;

        /// <summary>
        /// Pixel X where the last track-bar mouse press began; TimeSpan_MouseMove ignores movement
        /// within 1 pixel of it.
        /// </summary>
        private int startmousevalue;
        /// <summary>
        /// Last non-zero chart X of the delta start. A mapped X of exactly 0 does not overwrite it,
        /// so a cursor clamped at the left edge keeps its previous position.
        /// </summary>
        private double leftx;
        /// <summary>
        /// Last non-zero chart X of the delta end, kept under the same rule as leftx.
        /// </summary>
        private double rightx;
        /// <summary>
        /// Unix time of the delta centre captured on track-bar mouse down; drag and release rebuild
        /// the selector range around it.
        /// </summary>
        private double centerValue;
        /// <summary>
        ///  Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Exposes the current display strategy; it is null until UpdateSelectorPlot has run.
        /// </summary>
        public SelectorDisplay Display
        {
            get { return selectorDisplay; }
        }

        /// <summary>
        /// returns the machine key for the current selector plot.
        /// null is returned, if Selector Measurement is empty.
        /// </summary>
        public NodeKey MachineKey
        {
            get
            {
                // For an axis measurement the measurement's own key serves as the machine key;
                // otherwise the parent machine's key is used, and any null link in the chain
                // yields null.
                if (settings?.SelectorMeasurement?.Measurement?.Type == NodeType.Axis)
                {
                    return settings.SelectorMeasurement.Measurement.PlotKey;
                }
                return settings?.SelectorMeasurement?.ParentMachine?.PlotKey;
            }
        }

        /// <summary>
        /// returns the plant key for the current selector plot.
        /// null is returned, if Selector Measurement is empty.
        /// </summary>
        public NodeKey PlantKey
        {
            get
            {
                // Builds the plant key from the measurement key's server and database. Because a
                // new NodeKey is always constructed, this never returns null, even when every part
                // is null.
                return new NodeKey(settings?.SelectorMeasurement?.Measurement?.PlotKey?.Server,
                                    settings?.SelectorMeasurement?.Measurement?.PlotKey?.Database);
            }
        }

        /// <summary>
        /// Chart X value under the delta cursor's left edge, mapped through the current display's
        /// axis.
        /// </summary>
        public double XFromValue
        {
            get
            {
                return selectorDisplay.GetXvalue(selectorDisplay.Delta.From);
            }
        }
        /// <summary>
        /// Chart X value under the delta cursor's right edge.
        /// </summary>
        public double XToValue
        {
            get
            {
                return selectorDisplay.GetXvalue(selectorDisplay.Delta.To);
            }
        }


        /// <summary>
        /// Raised after navigation so the host reloads data; the argument says whether all plots or
        /// only the selector need new data.
        /// </summary>
        public event PlotDataHandler PlotUpdate;

        /// <summary>
        /// Last hit-test result from mouse movement over the chart; SelectorMouseMove updates it on
        /// every move.
        /// </summary>
        public virtual HitTestEventArgs SelectorMouseEvent
        { get; set; }

        #endregion

        public SelectorPlotControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// called by outside
        /// </summary>
        /// <param name="pmSettings"></param>
        /// <param name="readOut"></param>
        public void InitSelectorPlot(PlotModel pmSettings, CursorReadOut readOut, SynchronizationEventHandler syncHandler)
        {
            // Registers for synchronization first, so the ID is valid before any user action can
            // call Synchronize.
            syncTypeHandler = syncHandler;
            syncID = SynchronizationServer.Instance.Register(SynchronizationRequested, syncTypeHandler);
            settings = pmSettings;
            // The driver wraps the chart and the model. It is built once here and handed to every
            // display that UpdateSelectorPlot creates later.
            selectorDriver = new SelectorDriver(this.Selector, pmSettings);
            selectorDriver.Init();
            deltaCurs = new UIDeltaCursor(Selector);

            // Each handler attached here is detached again in Dispose; keep both lists in step
            // when adding events.
            TimeSpan.KeyUp += new KeyEventHandler(TimeSpan_KeyUp);
            TimeSpan.MouseUp += new MouseEventHandler(TimeSpan_MouseUp);
            TimeSpan.MouseMove += new MouseEventHandler(TimeSpan_MouseMove);
            TimeSpan.MouseDown += new MouseEventHandler(TimeSpan_MouseDown);
            Selector.MouseDoubleClick += new HitTestEventHandler(Selector_DoubleClick);
            Selector.GetTip += new GetTipEventHandler(Selector_GetTip);
            Selector.KeyUp += new KeyEventHandler(Selector_KeyUp);
            Selector.MouseUp += new HitTestEventHandler(Selector_MouseUp);
            Selector.MouseMove += new HitTestEventHandler(SelectorMouseMove);

        }

        private void SelectorMouseMove(object sender, HitTestEventArgs e)
        {
            try
            {
                // Converts the event's absolute position into a full hit test; if ChartFX throws,
                // the exception is swallowed and the previous hit-test result stays in place.
                SelectorMouseEvent = Selector.HitTest(e.AbsoluteLocation.X, e.AbsoluteLocation.Y, true);
            }
            catch (Exception)
            { }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            // Removes the measurement-change subscription that ShowSelectRange may have added
            // while the measurement was not yet loaded.
            if (settings?.SelectorMeasurement != null)
            {
                settings.SelectorMeasurement.Changed -= SelectorMeasurement_Changed;
            }

            // Detaching with a freshly created delegate works because delegates with the same
            // target and method compare equal. These removals run whether or not disposing is
            // true.
            TimeSpan.KeyUp -= new KeyEventHandler(TimeSpan_KeyUp);
            TimeSpan.MouseUp -= new MouseEventHandler(TimeSpan_MouseUp);
            TimeSpan.MouseMove -= new MouseEventHandler(TimeSpan_MouseMove);
            TimeSpan.MouseDown -= new MouseEventHandler(TimeSpan_MouseDown);
            Selector.MouseDoubleClick -= new HitTestEventHandler(Selector_DoubleClick);
            Selector.GetTip -= new GetTipEventHandler(Selector_GetTip);
            Selector.KeyUp -= new KeyEventHandler(Selector_KeyUp);
            Selector.MouseUp -= new HitTestEventHandler(Selector_MouseUp);
            Selector.MouseMove -= new HitTestEventHandler(SelectorMouseMove);

            // Stops this control from receiving further synchronization broadcasts once it is
            // disposed.
            SynchronizationServer.Instance.Unregister(SynchronizationRequested, syncTypeHandler);
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.panel1 = new System.Windows.Forms.Panel();
            this.TimeSpan = new System.Windows.Forms.TrackBar();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.panel4 = new System.Windows.Forms.Panel();
            this.Selector = new ChartFX.WinForms.Chart();
            this.panel5 = new System.Windows.Forms.Panel();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.TimeSpan)).BeginInit();
            this.panel4.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.TimeSpan,
            this.panel2,
            this.panel3});
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 76);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(626, 38);
            this.panel1.TabIndex = 1;
            // 
            // TimeSpan
            // 
            this.TimeSpan.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TimeSpan.Location = new System.Drawing.Point(46, 0);
            this.TimeSpan.Maximum = 900;
            this.TimeSpan.Minimum = 100;
            this.TimeSpan.Name = "TimeSpan";
            this.TimeSpan.Size = new System.Drawing.Size(554, 38);
            this.TimeSpan.TabIndex = 1;
            this.TimeSpan.TickFrequency = 50;
            this.TimeSpan.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
            this.TimeSpan.Value = 100;
            // 
            // timeSpanTool
            // 
            this.timeSpanTool = new System.Windows.Forms.ToolTip();
            // 
            // panel2
            // 
            this.panel2.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel2.Location = new System.Drawing.Point(600, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(26, 38);
            this.panel2.TabIndex = 2;
            // 
            // panel3
            // 
            this.panel3.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(46, 38);
            this.panel3.TabIndex = 3;
            // 
            // panel4
            // 
            this.panel4.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.Selector,
            this.panel5});
            this.panel4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(626, 114);
            this.panel4.TabIndex = 2;
            // 
            // Selector
            // 
            this.Selector.AllowDrop = true;
            this.Selector.AxisX.Visible = false;
            this.Selector.AxisY.Visible = true;
            this.Selector.BackColor = System.Drawing.SystemColors.Control;
            this.Selector.Border = new ChartFX.WinForms.Adornments.SimpleBorder(ChartFX.WinForms.Adornments.SimpleBorderType.Color, System.Drawing.Color.FromArgb(((System.Byte)(109)), ((System.Byte)(125)), ((System.Byte)(138))));
            this.Selector.ContextMenus = false;
            this.Selector.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Selector.Gallery = ChartFX.WinForms.Gallery.Lines;
            this.Selector.PlotAreaColor = System.Drawing.Color.Black;
            this.Selector.Name = "Selector";
            this.Selector.Palette = "Default.ChartFX6";
            this.Selector.Size = new System.Drawing.Size(626, 114);
            this.Selector.TabIndex = 1;
            // 
            // panel5
            // 
            this.panel5.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel5.Location = new System.Drawing.Point(0, 102);
            this.panel5.Name = "panel5";
            this.panel5.Size = new System.Drawing.Size(626, 12);
            this.panel5.TabIndex = 0;
            // 
            // SelectorPlotControl
            // 
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.panel1,
            this.panel4});
            this.Name = "SelectorPlotControl";
            this.Size = new System.Drawing.Size(626, 114);
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.TimeSpan)).EndInit();
            this.panel4.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        #region interface methods for updating the display with new data
        public ChartDriver SelectorDriver
        {
            get { return selectorDriver; }
        }

        /// <summary>
        /// Delegates to the display; the result is the data under the delta cursor, which
        /// ShowSelectRange also uses for its min/max text.
        /// </summary>
        public IScalarData GetSelection()
        {
            return selectorDisplay.GetSelection();
        }

        /// <summary>
        /// Reports a readout only where the selector point is a single, valid value: YMin, YMax and
        /// YLast must all be equal and differ from MeasurementValue.InvalidValue. For example, min
        /// 2, max 2, last 2 gives true, while min 1, max 3 gives false. Either way, value receives
        /// YLast narrowed through float.
        /// </summary>
        public bool TryGetValidReadoutYValue(double index, out double value)
        {
            IScalarPoint yValue = selectorDisplay.GetSelectorDisplayYValue(displaySource, index);
            value = (float)yValue.YLast;
            if (yValue.YMin != yValue.YMax || yValue.YLast != yValue.YMin || yValue.YLast == MeasurementValue.InvalidValue) return false;
            return true;
        }

        public void UpdateSelectorPlot(IScalarData plotData, DateTime reqTime)
        {
			// Clears the old display's delta and the cursor graphic before the display is
			// replaced, so no stale cursor stays on the chart.
			if (selectorDisplay != null)
			{
				selectorDisplay.DeltaRemove();
                deltaCurs.RemoveDeltaCursor();
            }

            // Machine-state data gets its own display type and skips the min/max scaling used for
            // scalar data.
            if (plotData is MachineStateCollection)
            {
                selectorDisplay = new MachineStateSelectorDisplay(deltaCurs, selectorDriver, plotData, reqTime,
                    Axis.CreateXaxis(Xtype.DateTime, PlotDisplay.Resolution(Xtype.DateTime)));
            }
            else
            {
                MinMaxComputer s = new MinMaxComputer(plotData);
                if (settings.UsingSelectorTimeArrayData)
                {
                    // In these plot modes the selector shows overlays on a fixed 0..1 Y range. The
                    // last argument evaluates to false here, because this branch requires
                    // UsingSelectorTimeArrayData.
                    if (settings.PlotMode.Equals(PlotModel.PlotModes.CompleteOrbit) ||
                        settings.PlotMode.Equals(PlotModel.PlotModes.Orbit) ||
                        settings.PlotMode.Equals(PlotModel.PlotModes.Waterfall) ||
                        settings.PlotMode.Equals(PlotModel.PlotModes.Spectrum) ||
                        settings.PlotMode.Equals(PlotModel.PlotModes.TimeWaveform) ||
                        settings.PlotMode.Equals(PlotModel.PlotModes.SelectorVector))
                    {
                        selectorDisplay = new SelectorOverlayDisplay(deltaCurs, selectorDriver, plotData, reqTime, 0.0, 1.0,
                            Axis.CreateXaxis(Xtype.DateTime, PlotDisplay.Resolution(Xtype.DateTime)), !settings.UsingSelectorTimeArrayData);

                        // Adds one overlay per extra selector series; each overlay's display
                        // number is its position among the shown measurements.
                        if(settings.OverlaySelectorPlotData != null)
                        {
                            foreach(ITreeElement key in settings.OverlaySelectorPlotData.Keys)
                            {
                                IScalarData data = (IScalarData)settings.OverlaySelectorPlotData[key];

                                PlotKey pk = new PlotKey(key, GetDisplayNo(key), key.Id.Measurement.Type);
                                ((SelectorOverlayDisplay)selectorDisplay).AddSelectorOverlay(pk, data);
                            }
                        }
                    }
                    else
                    {
                        // Other time-array modes scale Y from the data minimum up to 1.2 times the
                        // maximum. For example, values from 0 to 50 give a Y range of 0..60.
                        selectorDisplay = new SelectorDisplay(deltaCurs, selectorDriver, plotData, reqTime, (float)s.MinValue, (float)s.MaxValue * 1.2,
                                        Axis.CreateXaxis(Xtype.DateTime, PlotDisplay.Resolution(Xtype.DateTime)), !settings.UsingSelectorTimeArrayData);
                    }
                }
                else
                {
                    selectorDisplay = new SelectorDisplay(deltaCurs, selectorDriver, plotData, reqTime,
                        Axis.CreateXaxis(Xtype.DateTime, PlotDisplay.Resolution(Xtype.DateTime)), !settings.UsingSelectorTimeArrayData);
                }
            }
            // Stored only after the display is built; FindNextCenterTime, FindPrevCenterTime and
            // the readout use this reference.
            displaySource = plotData;
            selectorDisplay.Delta = new DeltaCursor(deltaCurs);
            // Looks for the newest data inside the current selector range; a result of 0 or less
            // counts as no data.
            double newest = selectorDisplay.GetNewestData(UnixTime.FromDateTime(settings.SelectorStartTime), UnixTime.FromDateTime(settings.SelectorEndTime));
            
            // In live or last-valid-data mode the selector re-centres on the newest data.
            // Otherwise the existing delta range is kept, unless it maps to under 10 chart points,
            // in which case SetDeltaRange rebuilds it.
            if (newest > 0 &&
               (settings.LiveUpdateActive || settings.LastValidData))
            {
                deltaCurs.InitDeltaCursor(false); // don't initialize the real delta range 
                SetCenterTime(UnixTime.ToDateTime(CalculateCenterTime(plotData, newest)), false);
            }
            else
            {
				deltaCurs.InitDeltaCursor(false); // don't initialize the real delta range 
                SetDeltaRange();
            }
            // Redraws the display over the final selector range before the cursor positions are
            // read back.
            selectorDisplay.Expand(UnixTime.FromDateTime(settings.SelectorStartTime), UnixTime.FromDateTime(settings.SelectorEndTime));

            // Records the delta cursor's chart X positions and SelectorFraction for the new
            // layout.
            UpdateDeltaCursorValues();

        }

        /// <summary>
        /// Returns the zero-based index of the shown measurement whose PlotKey string matches the
        /// element's. If none matches, the count of shown measurements is returned, one past the
        /// last index.
        /// </summary>
        private int GetDisplayNo(ITreeElement element)
        {
            int i = 0;
            foreach (ShowMeasurement measurement in settings.ShowMeasurements)
            {
                if (measurement.Measurement.PlotKey.ToString() == element.PlotKey.ToString())
                {
                    return i;
                }
                i++;
            }
            return i;
        }

        /// <summary>
        /// Re-centres on the newest data after a refresh while keeping the delta cursor values;
        /// nothing happens when no data is found.
        /// </summary>
        public void AdjustAfterF5Update(IScalarData plotData)
        {
            double newest = selectorDisplay.GetNewestData(UnixTime.FromDateTime(settings.SelectorStartTime), UnixTime.FromDateTime(settings.SelectorEndTime));
            if (newest > 0)
            {
                SetCenterTime(UnixTime.ToDateTime(CalculateCenterTime(plotData, newest)), true);
            }
        }

        /// <summary>
        /// Picks the time to centre on. When the request time is later than the newest point and
        /// the data is not a ScalarDataWrapper, plotData.MaxX is used; otherwise the newest point
        /// is used. Without time-array data the centre is pulled back by 0.375 of the delta span.
        /// For example, newest 10000 with a delta span of 800 gives 9700.
        /// </summary>
        private double CalculateCenterTime(IScalarData plotData, double newest)
        {
            double oldSelectorSpan = settings.DeltaUnixEndTime - settings.DeltaUnixStartTime;
            double newTimeValue;
            if (UnixTime.FromDateTime(selectorDisplay.RequestTime) > newest && !(plotData is ScalarDataWrapper))
            {
                newTimeValue = settings.UsingSelectorTimeArrayData ? plotData.MaxX : plotData.MaxX - oldSelectorSpan * 0.375;
            }
            else
            {
                newTimeValue = settings.UsingSelectorTimeArrayData ? newest : newest - oldSelectorSpan * 0.375;
            }
            return newTimeValue;
        }

        public void SetToFinestResolution()
        {
            // Finest span is 10 seconds, which maps to the track-bar minimum of 100.
            double finestSpan = 10;
            // The selector starts 5 s before the delta start, so the delta start sits at the
            // centre of the new 10 s window.
            this.settings.SelectorStartTime = UnixTime.ToDateTime(this.settings.DeltaUnixStartTime) - System.TimeSpan.FromSeconds(finestSpan / 2);
            this.settings.SelectorEndTime = this.settings.SelectorStartTime + System.TimeSpan.FromSeconds(finestSpan);

            this.UpdateTimeSpanValue(finestSpan);

            this.selectorDisplay.Expand(UnixTime.FromDateTime(this.settings.SelectorStartTime), UnixTime.FromDateTime(this.settings.SelectorEndTime));
            // Drops cached data before the delta is rebuilt, so the next update fetches data for
            // the new range.
            this.settings.FlushPlotData();
            this.settings.KeepDelta = false;
            this.ResetDeltaRange(true);
            this.ShowSelectRange();
        }

        private void Selector_GetTip(object sender, GetTipEventArgs e)
        {
            // Only series hits get a tooltip; any other hit clears the text.
            if (e.HitType == HitType.Series)
            {
                // A tip containing the localized tag-name text is replaced by the selector
                // measurement's node ID string.
                if (e.Text.IndexOf(TextRepository.Instance.GetText("Plot.TagName.Text")) >= 0)
                {
                    if (settings.SelectorMeasurement.Measurement != null)
                    {
                        e.Text = settings.SelectorMeasurement.Measurement.NodeIdString;
                    }
                }
                else if (e.Text == "ê ")
                {
                    e.Text = TextRepository.Instance.GetText("_Client.Common.Back.Text");
                }
                else if (e.Text == "ê")
                {
                    e.Text = TextRepository.Instance.GetText("TagBrowser.Forward.Text");
                }
                else
                {
                    e.Text = "";
                }
            }
            else
            {
                e.Text = "";
            }
        }

        internal void SetSelectorTime(object sender, EventArgs e)
        {
            // The dialog opens on the current delta range, and an accepted range is applied as the
            // new zoom span.
            PlotTimeSelect dlg = new PlotTimeSelect();
            dlg.StartTime = UnixTime.ToDateTime(settings.DeltaUnixStartTime);
            dlg.EndTime = UnixTime.ToDateTime(settings.DeltaUnixEndTime);
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                DateTime startTime = dlg.StartTime;
                DateTime endTime = dlg.EndTime;
                this.UpdateZoomSpanFixedFraction(startTime, endTime);
            }
            // Broadcasts the current settings whether the dialog was accepted or cancelled.
            this.Synchronize(this.SelectorSettings);
        }

        public void ShowLastX(object sender, EventArgs e)
        {
            PredefinedZoomSpans PredefinedZoomSpan;
            // The menu item's name selects the span. A failed parse is only logged; TryParse then
            // leaves the enum's default value, and the switch decides what happens with it.
            if (!Enum.TryParse<PredefinedZoomSpans>(((ToolStripMenuItemEx)sender).Name, true, out PredefinedZoomSpan))
            {
                Log.ErrorFormat("Parse of PredefinedZoomSpans failed. Unknown input string: {0}", ((ToolStripMenuItemEx)sender).Name);
            }
            System.TimeSpan compareTime, extendTime;
            // Each choice pairs a look-back span with a smaller look-ahead of about a tenth of it,
            // so the window ends a little after now.
            switch (PredefinedZoomSpan)
            {
                case PredefinedZoomSpans.FiveMinutes:
                    {
                        compareTime = new System.TimeSpan(0, 5, 0); // 5 minutes
                        extendTime = new System.TimeSpan(0, 0, 30); // 30 seconds;
                        break;
                    }
                case PredefinedZoomSpans.OneHour:
                    {
                        compareTime = new System.TimeSpan(1, 0, 0); // 1 hour
                        extendTime = new System.TimeSpan(0, 6, 0);  // 6 minutes
                        break;
                    }
                case PredefinedZoomSpans.OneDay:
                    {
                        compareTime = new System.TimeSpan(1, 0, 0, 0); // 1 day
                        extendTime = new System.TimeSpan(0, 144, 0); // 144 minutes = 2,4 hours
                        break;

                    }
                case PredefinedZoomSpans.OneMonth:
                    {
                        compareTime = new System.TimeSpan(30, 0, 0, 0); // 1 month = 30 days
                        extendTime = new System.TimeSpan(3, 0, 0, 0);  // 3 days
                        break;
                    }
                case PredefinedZoomSpans.OneYear:
                    {
                        compareTime = new System.TimeSpan(365, 0, 0, 0); // 1 year = 365 days
                        extendTime = new System.TimeSpan(30, 0, 0, 0);  // 30 days = 1 month
                        break;
                    }
                default:
                    throw new ArgumentOutOfRangeException(String.Format("New Enum Value Unknown: {0}", PredefinedZoomSpan));
            }
            // For example, OneHour gives now minus 1 h to now plus 6 min, a 66-minute zoom span.
            // UpdateZoomSpanFixedFraction then widens the selector to 264 minutes around the same
            // centre.
            DateTime zoomStartDateTime = DateTime.Now - compareTime;
            DateTime zoomEndDateTime = DateTime.Now + extendTime;
            this.UpdateZoomSpanFixedFraction(zoomStartDateTime, zoomEndDateTime);
            this.Synchronize(this.SelectorSettings);
        }

        /// <summary>
        /// Sets the zoom span to a fixed width around the current delta centre, keeping that centre
        /// in place.
        /// </summary>
        public void SetZoomSpanToX(object sender, EventArgs e)
        {
            PredefinedZoomSpans PredefinedZoomSpan;
            if (!Enum.TryParse<PredefinedZoomSpans>(((ToolStripMenuItemEx)sender).Name, true, out PredefinedZoomSpan))
            {
                Log.ErrorFormat("Parse of PredefinedZoomSpans failed. Unknown Input string: {0}", ((ToolStripMenuItemEx)sender).Name);
            }
            System.TimeSpan pOneX2;
            // pOneX2 is the half-width, so the full zoom span is 5 min, 1 h, 1 day, 30 days or 366
            // days.
            switch (PredefinedZoomSpan)
            {
                case PredefinedZoomSpans.FiveMinutes:
                    {
                        pOneX2 = new System.TimeSpan(0, 0, 150); // 150 seconds
                        break;
                    }
                case PredefinedZoomSpans.OneHour:
                    {

                        pOneX2 = new System.TimeSpan(0, 30, 0); // 30 minutes
                        break;
                    }
                case PredefinedZoomSpans.OneDay:
                    {

                        pOneX2 = new System.TimeSpan(0, 12, 0, 0); // 12 hours
                        break;

                    }
                case PredefinedZoomSpans.OneMonth:
                    {

                        pOneX2 = new System.TimeSpan(15, 0, 0, 0); // 15 days
                        break;
                    }
                case PredefinedZoomSpans.OneYear:
                    {
                        pOneX2 = new System.TimeSpan(183, 0, 0, 0);  // 183 days
                        break;
                    }
                default:
                    {
                        throw new ArgumentOutOfRangeException(String.Format("New Enum Value unknown: {0}", PredefinedZoomSpan));
                    }
            }
            // The centre is the midpoint of the delta range in Unix seconds.
            DateTime dCenter = UnixTime.ToDateTime((this.settings.DeltaUnixStartTime + this.settings.DeltaUnixEndTime) / 2);
            DateTime zoomStartDateTime = dCenter - pOneX2;
            DateTime zoomEndDateTime = dCenter + pOneX2;
            this.UpdateZoomSpanFixedFraction(zoomStartDateTime, zoomEndDateTime);
            this.Synchronize(this.SelectorSettings);
        }

        /// <summary>
        /// Makes the selector four times as long as the requested span and centred on it.
        /// SelectorFraction is set to a quarter of the plot points, so the ResetDeltaRange inside
        /// RefreshAfterNewerOrOlder draws a delta exactly over the requested span.
        /// </summary>
        private void UpdateZoomSpanFixedFraction(DateTime zoomStart, DateTime zoomEnd)
        {
            double fractionspan = 4;
            // Time-array mode takes its point count from the display resolution; otherwise it uses
            // the current axis's plot points.
            int plotpoints = settings.UsingSelectorTimeArrayData ? PlotDisplay.Resolution(Xtype.DateTime) : selectorDisplay.XAxis.PlotPoints;
            settings.SelectorFraction = plotpoints / fractionspan;
            settings.KeepDelta = false;

            // The span is floored at 0.1 s, and Math.Abs allows a reversed start and end. For
            // example, a 10-minute request gives a 40-minute selector.
            double spancompare = Math.Max(0.1, Math.Abs((zoomEnd - zoomStart).TotalSeconds) * fractionspan);
            DateTime centertime = zoomStart + System.TimeSpan.FromSeconds(Math.Abs((zoomEnd - zoomStart).TotalSeconds) / 2);
            this.settings.SelectorStartTime = centertime - System.TimeSpan.FromSeconds(spancompare * 0.5);
            this.settings.SelectorEndTime = this.settings.SelectorStartTime + System.TimeSpan.FromSeconds(spancompare);

            UpdateTimeSpanValue(spancompare);
            this.selectorDisplay.Expand(UnixTime.FromDateTime(this.settings.SelectorStartTime), UnixTime.FromDateTime(this.settings.SelectorEndTime));
            // This refresh also recomputes the delta range and raises PlotUpdate.
            RefreshAfterNewerOrOlder();
        }

        private void Synchronize(SelectorSettings selSet)
        {
            // Broadcasts only when a machine key resolves; PlantKey is never null, so that check
            // always passes. IgnoreInitialSync suppresses outgoing broadcasts as well as incoming
            // ones.
            if (MachineKey != null && PlantKey != null && !settings.IgnoreInitialSync) // consider sync id is guaranteed to be != -1 at this point in time
            {
                SynchronizationServer.Instance.Synchronize(selSet, MachineKey, PlantKey, syncID);
            }
        }

        protected void SynchronizationRequested(object sender, SynchronizationEventArgs e)
        {
            // Our own broadcasts come back with our ID and are dropped; that keeps a change from
            // being applied twice.
            if (syncID == e.SychronizationID || settings.IgnoreInitialSync) return; // do not change anything
            // SynchronizeAll always applies the settings, while the plant and machine scopes apply
            // them only when the keys match this plot's. Command types that carry no selector
            // change are ignored, and any unhandled type throws.
            switch (e.CommandType)
            {
                case ApplicationCommandType.SynchronizeAll:
                    DisplayUpdatedSelectorSettings(e.SelectorSettings);
                    break;
                case ApplicationCommandType.SynchronizePlant:
                    if (e.PlantKey.Equals(PlantKey))
                    {
                        DisplayUpdatedSelectorSettings(e.SelectorSettings);
                    }
                    break;
                case ApplicationCommandType.SynchronizeMachine:
                    if (e.MachineKey.Equals(MachineKey))
                    {
                        DisplayUpdatedSelectorSettings(e.SelectorSettings);
                    }
                    break;
                case ApplicationCommandType.Disabled:
                case ApplicationCommandType.LiveDisplaySync:
                case ApplicationCommandType.IsAlive:
                case ApplicationCommandType.StopServer:
                    // nothing to do;
                    break;

                default:
                    throw new NotImplementedException(String.Format("Not Implemented Command Type: {0}", e.CommandType));
            }
        }

        /// <summary>
        /// Broadcasts a zoom span recomputed from SelectorFraction rather than the stored delta
        /// times. For example, a 4000 s selector with fraction 100 of 400 points gives the centre
        /// ±500 s.
        /// </summary>
        public void RequestSync()
        {
            SelectorSettings s = SelectorSettings;
            DateTime center = new DateTime((s.TimeSpanFrom.Ticks + s.TimeSpanTo.Ticks) / 2);
            long deltaTicks = (long)(((s.TimeSpanTo.Ticks - s.TimeSpanFrom.Ticks) * (this.settings.SelectorFraction / this.selectorDisplay.XAxis.PlotPoints)) / 2);
            TimeSpan delta = new TimeSpan(deltaTicks);

            s.ZoomSpanFrom = center - delta;
            s.ZoomSpanTo = center + delta;
            Synchronize(s);
        }

        private DateTime FindNextCenterTime()
        {
            // Searches from 0.1 s past the delta centre, so the point currently at the centre is
            // not found again.
            double timeTarget = settings.DeltaUnixStartTime + ((settings.DeltaUnixEndTime - settings.DeltaUnixStartTime) / 2) + 0.1;
            foreach (IScalarPoint p in displaySource)
            {
                // The first point in enumeration order that is later than the target and whose
                // YMax is valid is returned.
                if (p.X > timeTarget)
                {
                    if (!p.YMax.Invalid)
                    {
                        return UnixTime.ToDateTime(p.X);
                    }
                }
            }
            // With no such point, a time one hour past the selector end is returned; JumpForward
            // then sees it past the end and takes a small step instead.
            return settings.SelectorEndTime + System.TimeSpan.FromHours(1);
        }

        private DateTime FindPrevCenterTime()
        {
            // Searches from 0.1 s before the delta centre; the fallback lies one hour before the
            // selector start, so JumpBackward treats it as out of range.
            double timeTarget = settings.DeltaUnixStartTime + ((settings.DeltaUnixEndTime - settings.DeltaUnixStartTime) / 2) - 0.1;
            double newTime = UnixTime.FromDateTime(settings.SelectorStartTime - System.TimeSpan.FromHours(1));
            foreach (IScalarPoint p in displaySource)
            {
                if (p.X < timeTarget)
                {
                    if (!p.YMax.Invalid)
                    {
                        // The last match in enumeration order wins, which is the nearest earlier
                        // valid point when displaySource is ordered by X.
                        newTime = p.X;
                    }
                }
            }
            return UnixTime.ToDateTime(newTime);
        }

        /// <summary>
        /// Moves the selector so it is centred on the given time while keeping its length, then
        /// redraws. When savedelta is true, the cursor X positions and SelectorFraction are
        /// captured before ResetDeltaRange rebuilds the delta.
        /// </summary>
        private void SetCenterTime(DateTime center, bool savedelta)
        {
            double oldSpan = UnixTime.FromDateTime(settings.SelectorEndTime) - UnixTime.FromDateTime(settings.SelectorStartTime);
            settings.SelectorStartTime = center - System.TimeSpan.FromSeconds(oldSpan * 0.5);
            settings.SelectorEndTime = settings.SelectorStartTime + System.TimeSpan.FromSeconds(oldSpan);

            selectorDisplay.Expand(UnixTime.FromDateTime(settings.SelectorStartTime), UnixTime.FromDateTime(settings.SelectorEndTime));

			if (savedelta) {UpdateDeltaCursorValues();}

            ResetDeltaRange(true);
            ShowSelectRange();
        }

        private void DeltaZoom(bool zoomOut)
        {
            if (selectorDisplay != null)
            {
                // Zooming out makes the selector four times longer, unless it already exceeds 8
                // years; then the span stays the same and nothing moves.
                double orgRange = UnixTime.FromDateTime(this.settings.SelectorEndTime) - UnixTime.FromDateTime(settings.SelectorStartTime);
                double newRange = orgRange > 8.0 * 365 * 24 * 3600 ? orgRange : orgRange * 4;
                if (zoomOut)
                {
                    double diffRange = newRange - orgRange;

                    double eps = 5e-323;
                    // The distances from the delta edges to the selector edges set how the added
                    // length is split. A distance of zero is treated as 1 so the divisor cannot be
                    // 0. For example, selector 0..1000 with delta 100..300 and 3000 s added moves
                    // the start back 2625 s and the end forward 375 s.
                    double startDistance = System.Math.Abs(settings.DeltaUnixStartTime - UnixTime.FromDateTime(this.settings.SelectorStartTime)) < eps ? 1 :
                                                            settings.DeltaUnixStartTime - UnixTime.FromDateTime(this.settings.SelectorStartTime);
                    double endDistance = System.Math.Abs(UnixTime.FromDateTime(this.settings.SelectorEndTime) - settings.DeltaUnixEndTime) < eps ? 1 :
                                                            UnixTime.FromDateTime(this.settings.SelectorEndTime) - settings.DeltaUnixEndTime;

                    settings.SelectorStartTime = settings.SelectorStartTime - System.TimeSpan.FromSeconds(diffRange * endDistance / (startDistance + endDistance));
                    settings.SelectorEndTime = settings.SelectorEndTime + System.TimeSpan.FromSeconds(diffRange * startDistance / (startDistance + endDistance));
                    selectorDisplay.Expand(UnixTime.FromDateTime(settings.SelectorStartTime), UnixTime.FromDateTime(settings.SelectorEndTime));
                }
                else
                {
                    // Zooming in sets the selector to the delta range, widened by one chart point
                    // on each side; the slider then shows the delta span.
                    newRange = selectorDisplay.GetXvalue(selectorDisplay.Delta.To) - selectorDisplay.GetXvalue(selectorDisplay.Delta.From);

                    this.settings.SelectorStartTime = UnixTime.ToDateTime(selectorDisplay.GetXvalue(selectorDisplay.Delta.From - 1));
                    this.settings.SelectorEndTime = UnixTime.ToDateTime(selectorDisplay.GetXvalue(selectorDisplay.Delta.To + 1));
                    selectorDisplay.Zoom();
                }
                UpdateTimeSpanValue(newRange);
            }
        }

        /// <summary>
        /// Converts seconds to the slider scale with round(log10(span)*100), clamped to 100..900.
        /// For example, 3600 s gives 356. Non-positive spans are ignored, because Log10 has no
        /// value for them.
        /// </summary>
        internal void UpdateTimeSpanValue(double newSpan)
        {
            if (newSpan > 0)
            {
                // Adding 0.5 before Convert.ToInt32 shifts the rounding upward.
                int newvalue = Convert.ToInt32(Math.Log10(newSpan) * 100 + 0.5);
                if (newvalue < TimeSpan.Minimum) newvalue = TimeSpan.Minimum;
                if (newvalue > TimeSpan.Maximum) newvalue = TimeSpan.Maximum;
                TimeSpan.Value = newvalue;
                timeSpanTool.SetToolTip(this.TimeSpan, GetTimeSpanTool(Convert.ToDouble(TimeSpan.Value)));
                ShowSelectRange();
            }
        }

        private void Selector_DoubleClick(object sender, HitTestEventArgs e)
        {
            ChartFX.WinForms.Axis xAxis = this.Selector.AxisX;
            double xValueUnderMouse = xAxis.PixelToValue(e.X);
            // A double-click right of the last plot point pages newer and one left of 0 pages
            // older. Shift+double-click inside zooms out, and a plain double-click inside zooms in
            // on the delta.
            if (xValueUnderMouse > selectorDisplay.XAxis.PlotPoints)
            {
                UpdateDeltaCursorValues();
                // A full step moves the selector by half its span.
                Newer_Click(false);
            }
            else if (xValueUnderMouse < 0)
            {
                UpdateDeltaCursorValues();
                Older_Click(false);
            }
            else if (ModifierKeys == Keys.Shift)
            {
                UpdateDeltaCursorValues();
                DeltaZoom(true);
            }
            else
            {
                // Zooming in drops KeepDelta, so ResetDeltaRange re-centres the delta in the new
                // range.
                this.settings.KeepDelta = false;
                UpdateDeltaCursorValues();
                DeltaZoom(false);
            }
            // Every branch then rebuilds the delta, raises PlotUpdate and broadcasts.
            RefreshAfterNewerOrOlder();
            Synchronize(this.SelectorSettings);
        }

        private void Selector_MouseUp(object sender, HitTestEventArgs e)
        {
            // A left click on a series outside the plotted X range jumps forward or backward. A
            // left click on a series inside that range does nothing here; any other release only
            // records the cursor and broadcasts.
            if (e.Button == MouseButtons.Left &&
                e.HitType == HitType.Series)
            {
                ChartFX.WinForms.Axis xAxis = this.Selector.AxisX;
                double xValue = xAxis.PixelToValue(e.X);
                // The right edge is tested against PlotResolution, while double-click uses the
                // axis's PlotPoints.
                if (xValue > settings.PlotResolution)
                {
                    JumpForward();
                }
                else if (xValue < 0)
                {
                    JumpBackward();
                }

            }
            else
            {
                UpdateDeltaCursorValues();
                Synchronize(this.SelectorSettings);
            }
        }

        /// <summary>
        /// With time-array data this steps to the next valid data point, or shifts 5% when that
        /// point lies past the selector end. Without it, the selector pages by half its span.
        /// </summary>
        public void JumpForward()
        {
            settings.KeepDelta = false;
            if (settings.UsingSelectorTimeArrayData)
            {
                DateTime c = FindNextCenterTime();
                if (c > settings.SelectorEndTime)
                {
                    UpdateDeltaCursorValues();
                    Newer_Click(true);
                }
                else
                {
                    SetCenterTime(c, true);
                }
                RefreshAfterNewerOrOlder();
            }
            else
            {
                UpdateDeltaCursorValues();
                Newer_Click(false);
                RefreshAfterNewerOrOlder();
            }
            Synchronize(this.SelectorSettings);
        }

        /// <summary>
        /// Mirror of JumpForward: it moves to the previous valid point or shifts 5% older in
        /// time-array mode, and otherwise pages half a span older.
        /// </summary>
        public void JumpBackward()
        {
            settings.KeepDelta = false;
            if (settings.UsingSelectorTimeArrayData)
            {
                DateTime c = FindPrevCenterTime();
                if (c < settings.SelectorStartTime)
                {
                    UpdateDeltaCursorValues();
                    Older_Click(true);
                }
                else
                {
                    SetCenterTime(c, true);
                }
                RefreshAfterNewerOrOlder();
            }
            else
            {
                UpdateDeltaCursorValues();
                Older_Click(false);
                RefreshAfterNewerOrOlder();
            }
            Synchronize(this.SelectorSettings);

        }

        /// <summary>
        /// Rebuilds the delta and titles, then asks the host for new data. Holding Control
        /// restricts the request to the selector, and releasing Control later triggers the full
        /// update through the KeyUp handlers.
        /// </summary>
        private void RefreshAfterNewerOrOlder()
        {
            ResetDeltaRange(true);
            ShowSelectRange();
            if (PlotUpdate != null)
            {
                if (ModifierKeys != Keys.Control)
                {
                    PlotUpdate(this, new DisplayUpdateArgs(PlotDataUpdateMode.All));
                }
                else
                {
                    PlotUpdate(this, new DisplayUpdateArgs(PlotDataUpdateMode.Selector));
                }
            }
        }

        /// <summary>
        /// When KeepDelta is set, the stored delta times are kept and only redrawn. Otherwise a new
        /// delta is centred in the selector range: its width is SelectorFraction points of
        /// PlotPoints, or a fallback when that fraction is under 10 points.
        /// </summary>
        internal void ResetDeltaRange(bool initCursor)
        {
            if (this.settings.KeepDelta)
            {
                deltaCurs.InitDeltaCursor(GetXFromTime(settings.DeltaUnixStartTime),
                                          GetXFromTime(settings.DeltaUnixEndTime), true);
                ShowSelectRange();
                return;
            }
            double orgRange = UnixTime.FromDateTime(this.settings.SelectorEndTime) - UnixTime.FromDateTime(settings.SelectorStartTime);
            if (settings.UsingSelectorTimeArrayData)
            {
                if (this.settings.SelectorFraction < 10.0)
                {
                    // Time-array fallback: the delta is 16 points wide, centred. The start uses
                    // the axis's PlotPoints and the width uses PlotResolution.
                    settings.DeltaUnixStartTime = UnixTime.FromDateTime(this.settings.SelectorStartTime) + orgRange * (selectorDisplay.XAxis.PlotPoints - 16) / (2 * selectorDisplay.XAxis.PlotPoints);
                    settings.DeltaUnixEndTime = settings.DeltaUnixStartTime + orgRange * 16 / settings.PlotResolution;
                }
                else
                {
                    // For example, a 4000 s range with 400 points and fraction 100 starts 1500 s
                    // in and lasts 1000 s, which puts it exactly in the middle.
                    settings.DeltaUnixStartTime = UnixTime.FromDateTime(this.settings.SelectorStartTime) + orgRange * (selectorDisplay.XAxis.PlotPoints - this.settings.SelectorFraction) / (2 * selectorDisplay.XAxis.PlotPoints);
                    settings.DeltaUnixEndTime = settings.DeltaUnixStartTime + orgRange * this.settings.SelectorFraction / selectorDisplay.XAxis.PlotPoints;
                }
            }
            else
            {
                if (this.settings.SelectorFraction < 10.0)
                {
                    // Without time-array data the fallback is the middle quarter, from 3/8 to 5/8
                    // of the selector range.
                    settings.DeltaUnixStartTime = UnixTime.FromDateTime(this.settings.SelectorStartTime) + orgRange * 3.0 / 8.0;
                    settings.DeltaUnixEndTime = settings.DeltaUnixStartTime + orgRange / 4;
                }
                else
                {
                    settings.DeltaUnixStartTime = UnixTime.FromDateTime(this.settings.SelectorStartTime) + orgRange * (selectorDisplay.XAxis.PlotPoints - this.settings.SelectorFraction) / (2 * selectorDisplay.XAxis.PlotPoints);
                    settings.DeltaUnixEndTime = settings.DeltaUnixStartTime + orgRange * this.settings.SelectorFraction / selectorDisplay.XAxis.PlotPoints;
                }
            }
            // The delta times are converted to clamped chart X; initCursor is passed on to the
            // cursor, and track-bar dragging passes false here.
            deltaCurs.InitDeltaCursor(this.GetXFromTime(settings.DeltaUnixStartTime),
                                      this.GetXFromTime(settings.DeltaUnixEndTime), initCursor);
        }

        /// <summary>
        /// Keeps the stored delta when it spans at least 10 chart points; a narrower delta is
        /// rebuilt by ResetDeltaRange.
        /// </summary>
        internal void SetDeltaRange()
        {
            if (this.GetXFromTime(this.settings.DeltaUnixEndTime) - this.GetXFromTime(this.settings.DeltaUnixStartTime) < 10.0)
            {
                ResetDeltaRange(true);
            }
            else
            {
                deltaCurs.InitDeltaCursor(this.GetXFromTime(settings.DeltaUnixStartTime), this.GetXFromTime(settings.DeltaUnixEndTime), true);
            }
            ShowSelectRange();
        }

        /// <summary>
        /// Shifts the selector later by 5% of its span for a small step or 50% otherwise, keeping
        /// its length. For example, a 1000 s span moves 50 s or 500 s.
        /// </summary>
        private void Newer_Click(bool small)
        {
            double span = UnixTime.FromDateTime(this.settings.SelectorEndTime) - UnixTime.FromDateTime(settings.SelectorStartTime);
            if (small)
            {
                settings.SelectorStartTime = settings.SelectorStartTime + System.TimeSpan.FromSeconds(span * 0.05);
                settings.SelectorEndTime = settings.SelectorEndTime + System.TimeSpan.FromSeconds(span * 0.05);
            }
            else
            {
                settings.SelectorStartTime = settings.SelectorStartTime + System.TimeSpan.FromSeconds(span * 0.5);
                settings.SelectorEndTime = settings.SelectorEndTime + System.TimeSpan.FromSeconds(span * 0.5);
            }

            selectorDisplay.Expand(UnixTime.FromDateTime(settings.SelectorStartTime), UnixTime.FromDateTime(settings.SelectorEndTime));
            ShowSelectRange();
        }

        /// <summary>
        /// Shifts the selector earlier by 5% or 50% of its span, mirroring Newer_Click.
        /// </summary>
        private void Older_Click(bool small)
        {
            double span = UnixTime.FromDateTime(this.settings.SelectorEndTime) - UnixTime.FromDateTime(settings.SelectorStartTime);
            if (small)
            {
                settings.SelectorStartTime = settings.SelectorStartTime - System.TimeSpan.FromSeconds(span * 0.05);
                settings.SelectorEndTime = settings.SelectorEndTime - System.TimeSpan.FromSeconds(span * 0.05);
            }
            else
            {
                settings.SelectorStartTime = settings.SelectorStartTime - System.TimeSpan.FromSeconds(span * 0.5);
                settings.SelectorEndTime = settings.SelectorEndTime - System.TimeSpan.FromSeconds(span * 0.5);
            }

            selectorDisplay.Expand(UnixTime.FromDateTime(settings.SelectorStartTime), UnixTime.FromDateTime(settings.SelectorEndTime));
            ShowSelectRange();
        }

        /// <summary>
        /// Writes two chart title lines: the delta span with its centre time, and the delta's start
        /// and end.
        /// </summary>
        internal void ShowSelectRange()
        {
            #region selector plot title

            // selector delta time range...
            String title = TextRepository.Instance.GetText("Plot.TimeSpanDelta.Text");
            System.TimeSpan span = System.TimeSpan.FromSeconds(settings.DeltaUnixEndTime - settings.DeltaUnixStartTime);

            // Spans over 730 days are shown in whole years (days/365) and spans over 90 days in
            // 30-day months. For example, 800 days shows 2 years and 100 days shows 3 months.
            if (span.Days > 730)
            {
                title += (span.Days / 365).ToString() + " " + TextRepository.Instance.GetText("TimeSpanUnit.years.Text");
            }
            else if (span.Days > 90)
            {
                title += (span.Days / 30).ToString() + " " + TextRepository.Instance.GetText("TimeSpanUnit.months.Text");
            }
            else if (span.Days >= 1)
            {
                title += span.Days.ToString() + " " + TextRepository.Instance.GetText("TimeSpanUnit.days.Text");
            }
            else
            {
                // Under a day, TimeSpan text has the form hh:mm:ss.fffffff, and splitting on '.'
                // keeps only hh:mm:ss.
                String[] parts = span.ToString().Split('.');
                title += parts[0];
            }
            double unixCenterTime = (settings.DeltaUnixStartTime + settings.DeltaUnixEndTime) / 2;
            title += " @ " + UnixTime.Format2String(unixCenterTime);
            selectorDriver.SetTitleSettings(1, new TitleSettings(new Font("Tahoma", 8), Color.Black, DockArea.Left, StringAlignment.Far, StringAlignment.Center));
            selectorDriver.SetPlotTitle(1, title);

            // selector delta data range...
            string zoomRangeString2 = String.Format("{0}{1}{2}",
                TextRepository.Instance.GetText("_Client.Common.Start.Text"),
                TextRepository.Instance.GetText("_Client.Common.Colon.Text")," ");
            string zoomRangeMin = UnixTime.Format2String(settings.DeltaUnixStartTime);
            string zoomRangeString3 = String.Format("{0}{1}{2}",
                TextRepository.Instance.GetText("_Client.Common.End.Text"),
                TextRepository.Instance.GetText("_Client.Common.Colon.Text"), " ");
            string zoomRangeMax = UnixTime.Format2String(settings.DeltaUnixEndTime);
            // In Xo1 mode with a selector measurement the second line shows values instead of
            // times: an RPM range for profiles, the min/max of the selected data for valid
            // scalars, and DateTime text otherwise.
            if (this.settings.SelectorMeasurement != null && settings.VsMode == PlotModel.VsModes.Xo1)
            {
                zoomRangeString2 = TextRepository.Instance.GetText("Plot.From.Text");
                zoomRangeString3 = TextRepository.Instance.GetText("_Client.Common.To.Text");
                // A measurement that is not loaded yet gets a change subscription; the handler
                // redraws these titles once loading completes.
                if (!this.settings.SelectorMeasurement.IsLoaded)
                {
                    settings.SelectorMeasurement.Changed += new EventHandler(SelectorMeasurement_Changed);
                }
                else if (settings.SelectorMeasurement.Measurement.Id.Measurement.Type.IsValidScalar)
                {
                    if (settings.SelectorMeasurement.Measurement.Id.Measurement.Type.IsProfile)
                    {
                        zoomRangeMin = settings.ProfileMinRPM.ToString("0") + " " + TextRepository.Instance.GetText("PhysUnit.UNIT_RPM.Text");
                        zoomRangeMax = settings.ProfileMaxRPM.ToString("0") + " " + TextRepository.Instance.GetText("PhysUnit.UNIT_RPM.Text");
                    }
                    else
                    {
                        MeasurementType measurementType = settings.SelectorMeasurement.Measurement.Id.Measurement.Type;
                        MinMaxComputer minMax = new MinMaxComputer(this.selectorDisplay.GetSelection());
                        string measurementInvalidString = TextRepository.Instance.GetText("Plot.Invalid.Text");
                        string measurementUnitsString = settings.VsMode == PlotModel.VsModes.Xo1 ? settings.SelectorMeasurement.Units.SvsReferenceUnit : settings.SelectorMeasurement.Units.Unit;
                        // Each bound falls back to the localized invalid text when the selection's
                        // min or max is invalid.
                        zoomRangeMin = minMax.MinValue.Invalid ? measurementInvalidString :
                            MeasValueFormatter.Format(measurementType, minMax.MinValue.Value, measurementUnitsString);
                        zoomRangeMax = minMax.MaxValue.Invalid ? measurementInvalidString :
                            MeasValueFormatter.Format(measurementType, minMax.MaxValue.Value, measurementUnitsString);
                    }
                }
                else
                {
                    zoomRangeMin = UnixTime.ToDateTime(settings.DeltaUnixStartTime).ToString();
                    zoomRangeMax = UnixTime.ToDateTime(settings.DeltaUnixEndTime).ToString();
                }
            }
            String zoomRange = String.Format("{0} {1} {2} {3}", zoomRangeString2, zoomRangeMin, zoomRangeString3, zoomRangeMax);
            selectorDriver.SetTitleSettings(2, new TitleSettings(new Font("Tahoma", 8), Color.FromKnownColor(KnownColor.Black), DockArea.Left, StringAlignment.Far, StringAlignment.Center));
            selectorDriver.SetPlotTitle(2, zoomRange);

            #endregion
        }

        private void TimeSpan_MouseDown(object sender, MouseEventArgs e)
        {
            // Remembers the press position for the drag threshold and recentres the selector on
            // the delta midpoint. That midpoint is stored in centerValue, which later drag and
            // release steps scale around.
            startmousevalue = e.X;
            timeSpanTool.SetToolTip(this.TimeSpan, GetTimeSpanTool(Convert.ToDouble(TimeSpan.Value)));
            double oldSelectorSpan = UnixTime.FromDateTime(this.settings.SelectorEndTime) - UnixTime.FromDateTime(settings.SelectorStartTime);
            double oldDeltaSpan = settings.DeltaUnixEndTime - settings.DeltaUnixStartTime;
            centerValue = settings.DeltaUnixStartTime + oldDeltaSpan * 0.5;
            settings.SelectorStartTime = UnixTime.ToDateTime(centerValue) - System.TimeSpan.FromSeconds(oldSelectorSpan * 0.5);
            settings.SelectorEndTime = settings.SelectorStartTime + System.TimeSpan.FromSeconds(oldSelectorSpan);
            selectorDisplay.Expand(UnixTime.FromDateTime(settings.SelectorStartTime), UnixTime.FromDateTime(settings.SelectorEndTime));

            UpdateDeltaCursorValues();
            this.settings.KeepDelta = false;
            // Passes false so the cursor is rebuilt without the full initialisation used on
            // release.
            ResetDeltaRange(false);
            ShowSelectRange();
        }

        private void UpdateDeltaCursorValues()
        {
            // A mapped X of exactly 0, such as a time clamped at the selector start, keeps the
            // previous value. SelectorFraction becomes the delta width in chart points.
            this.leftx = this.GetXFromTime(this.settings.DeltaUnixStartTime) == 0 ? this.leftx : this.GetXFromTime(this.settings.DeltaUnixStartTime);
            this.rightx = this.GetXFromTime(this.settings.DeltaUnixEndTime) == 0 ? this.rightx : this.GetXFromTime(this.settings.DeltaUnixEndTime);
            this.settings.SelectorFraction = this.rightx - this.leftx;
        }

        private void TimeSpan_MouseUp(object sender, MouseEventArgs e)
        {
            settings.FlushPlotData();
            // Converts the slider back to seconds. For example, 300 gives 1000 s, so the selector
            // becomes centerValue ±500 s.
            double newDelta = Math.Pow(10, Convert.ToDouble(TimeSpan.Value) / 100);
            settings.SelectorStartTime = UnixTime.ToDateTime(centerValue) - System.TimeSpan.FromSeconds(newDelta * 0.5);
            settings.SelectorEndTime = settings.SelectorStartTime + System.TimeSpan.FromSeconds(newDelta);

            selectorDisplay.Expand(UnixTime.FromDateTime(settings.SelectorStartTime), UnixTime.FromDateTime(settings.SelectorEndTime));
            String tool = GetTimeSpanTool(Convert.ToDouble(TimeSpan.Value));
            timeSpanTool.SetToolTip(this.TimeSpan, tool);
            this.settings.KeepDelta = false;
            ResetDeltaRange(true);
            ShowSelectRange();
            if (PlotUpdate != null)
            {
                if (ModifierKeys != Keys.Control)
                {
                    PlotUpdate(this, new DisplayUpdateArgs(PlotDataUpdateMode.All));
                }
                else
                {
                    PlotUpdate(this, new DisplayUpdateArgs(PlotDataUpdateMode.Selector));
                }
            }
           
            // Release is the only track-bar step that broadcasts; drag movements update locally
            // only.
            this.Synchronize(this.SelectorSettings);
        }

        private void TimeSpan_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // Movement of up to 1 pixel from the press point is ignored, so a plain click does
                // not rescale.
                if (e.X > startmousevalue + 1 || e.X < startmousevalue - 1)
                {
                    double newDelta = Math.Pow(10, Convert.ToDouble(TimeSpan.Value) / 100);
                    settings.SelectorStartTime = UnixTime.ToDateTime(centerValue) - System.TimeSpan.FromSeconds(newDelta * 0.5);
                    settings.SelectorEndTime = settings.SelectorStartTime + System.TimeSpan.FromSeconds(newDelta);

                    selectorDisplay.Expand(UnixTime.FromDateTime(settings.SelectorStartTime), UnixTime.FromDateTime(settings.SelectorEndTime));
                    this.settings.KeepDelta = false;
                    ResetDeltaRange(false);
                    ShowSelectRange();
                    string tool = GetTimeSpanTool(Convert.ToDouble(TimeSpan.Value));
                    timeSpanTool.SetToolTip(this.TimeSpan, tool);
                }
            }
        }

        private void TimeSpan_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Right || e.KeyCode == Keys.Left)
            {
                // Arrow keys reuse the drag path with a synthetic left-button event at X 0. It
                // rescales only when startmousevalue is more than 1 away from 0, and uses the
                // centerValue from the last mouse press.
                TimeSpan_MouseMove(this, new MouseEventArgs(System.Windows.Forms.MouseButtons.Left, 1, 0, 0, 0));
            }
            else if (e.KeyCode == Keys.ControlKey && PlotUpdate != null)
            {
                PlotUpdate(this, new DisplayUpdateArgs(PlotDataUpdateMode.All));
            }
        }

        /// <summary>
        /// Requests a full data update from the host when someone is listening.
        /// </summary>
        public void DoPlotUpdate()
        {
            if (PlotUpdate != null)
            {
                PlotUpdate(this, new DisplayUpdateArgs(PlotDataUpdateMode.All));
            }
        }

        private void Selector_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.ControlKey && PlotUpdate != null)
            {
                PlotUpdate(this, new DisplayUpdateArgs(PlotDataUpdateMode.All));
            }
        }

        /// <summary>
        /// Maps Unix seconds to a chart point index: (time - selector start) / (selector span /
        /// plotpoints), clamped to 0..plotpoints-1. For example, a 1000 s span over 500 points maps
        /// start+300 s to 150.
        /// </summary>
        private double GetXFromTime(double timeValue)
        {
            int plotpoints = selectorDisplay.XAxis.PlotPoints;
            double delta = (UnixTime.FromDateTime(settings.SelectorEndTime) - UnixTime.FromDateTime(settings.SelectorStartTime)) / plotpoints;
            // A zero-length selector would divide by 0, so a tiny step is used instead.
            if (System.Math.Abs(delta) < 5e-323)
            {
                delta = 0.000001;
            }
            double xValue = (timeValue - UnixTime.FromDateTime(settings.SelectorStartTime)) / delta;
            if (xValue > plotpoints - 1) xValue = plotpoints - 1;
            if (xValue < 0) xValue = 0;
            return xValue;
        }

        /// <summary>
        /// Formats a slider value as a span label. The value is converted with 10^(value/100)
        /// seconds and shown with the same unit rules as ShowSelectRange. For example, 356 gives
        /// about 3631 s, shown as 01:00:30, and 900 shows 31 years.
        /// </summary>
        private String GetTimeSpanTool(double timeValue)
        {
            System.TimeSpan span = System.TimeSpan.FromSeconds(Math.Pow(10, timeValue / 100));
            string title = TextRepository.Instance.GetText("Plot.TimeSpan.Text");
            if (span.Days > 730)
            {
                return title + Convert.ToString((span.Days / 365).ToString() + " " + TextRepository.Instance.GetText("TimeSpanUnit.years.Text"));
            }
            else if (span.Days > 90)
            {
                return title + Convert.ToString((span.Days / 30).ToString() + " " + TextRepository.Instance.GetText("TimeSpanUnit.months.Text"));
            }
            else if (span.Days >= 1)
            {
                return title + Convert.ToString(span.Days.ToString() + " " + TextRepository.Instance.GetText("TimeSpanUnit.days.Text"));
            }
            else
            {
                String[] parts = span.ToString().Split('.');
                return title + parts[0];
            }
        }

        private void SelectorMeasurement_Changed(object sender, EventArgs e)
        {
            // Runs once: it unsubscribes itself before redrawing the titles with the now-loaded
            // measurement.
            settings.SelectorMeasurement.Changed -= new EventHandler(SelectorMeasurement_Changed);
            ShowSelectRange();
        }

        internal SelectorSettings SelectorSettings
        {
            get
            {
                // Each read builds a new snapshot of the selector range and the delta range as
                // DateTime values.
                return new SelectorSettings()
                {
                    TimeSpanFrom = settings.SelectorStartTime,
                    TimeSpanTo = settings.SelectorEndTime,
                    ZoomSpanFrom = UnixTime.ToDateTime(settings.DeltaUnixStartTime),
                    ZoomSpanTo = UnixTime.ToDateTime(settings.DeltaUnixEndTime),
                };
            }
        }

        internal void CopySelectorSettings(object sender, EventArgs e)
        {
            // Raises the clipboard status change so paste menu items can re-read
            // EnablePasteSelectorSettings.
            this.SelectorSettings.SendToClipboard();
            ClipBoardStatus.Instance.RaiseClipBoardStatusChanged();
        }

        internal void PasteSelectorSettings(object sender, EventArgs e)
        {
            try
            {
                // A null result, meaning no settings on the clipboard, leaves the plot unchanged,
                // but the current settings are still broadcast.
                SelectorSettings copiedSelectorSettings = SelectorSettings.GetElementFromClipboard();
                if (copiedSelectorSettings != null)
                {
                    DisplayUpdatedSelectorSettings(copiedSelectorSettings);
                }
                Synchronize(this.SelectorSettings);
            }
            catch (Exception ex)
            {
                Log.ErrorFormat("Caught Exception in PasteSelectorSettings: Exception Messasge: {0}", ex.Message);
            }
            // the above exception might happen if user didn't copy selector plot 

        }

        
        internal void DisplayUpdatedSelectorSettings(SelectorSettings selectorSettings)
        {
            // Applies incoming ranges directly to the shared model, converting the zoom span to
            // Unix seconds for the delta.
            settings.SelectorStartTime = selectorSettings.TimeSpanFrom;
            settings.SelectorEndTime = selectorSettings.TimeSpanTo;
            settings.DeltaUnixStartTime = UnixTime.FromDateTime(selectorSettings.ZoomSpanFrom);
            settings.DeltaUnixEndTime = UnixTime.FromDateTime(selectorSettings.ZoomSpanTo);

            // Computes SelectorFraction under the same zero rule as UpdateDeltaCursorValues but
            // does not update leftx/rightx.
            double left = this.GetXFromTime(this.settings.DeltaUnixStartTime) == 0 ? this.leftx : this.GetXFromTime(this.settings.DeltaUnixStartTime);
            double right = this.GetXFromTime(this.settings.DeltaUnixEndTime) == 0 ? this.rightx : this.GetXFromTime(this.settings.DeltaUnixEndTime);
            this.settings.SelectorFraction = right - left;
            // KeepDelta must be set before RefreshAfterNewerOrOlder, so that ResetDeltaRange keeps
            // the applied delta times instead of re-centring them.
            this.settings.KeepDelta = true;
            UpdateTimeSpanValue((settings.SelectorEndTime - settings.SelectorStartTime).TotalSeconds);
            selectorDisplay.Expand(UnixTime.FromDateTime(settings.SelectorStartTime), UnixTime.FromDateTime(settings.SelectorEndTime));
            RefreshAfterNewerOrOlder();
        }


        /// <summary>
        /// explicitly called by outside
        /// </summary>
        public void UpdateSelectorSettings()
        {
            SynchronizationEventArgs syncEventArgs;
            // Fetches the current sync state for this plot's machine and plant and passes it to
            // the registered handler before applying its selector settings.
            SynchronizationServer.Instance.GetSynchronizationState(this.MachineKey, this.PlantKey, out syncEventArgs);
            syncTypeHandler?.Invoke(this, syncEventArgs);
            // Settings are applied only when present and initial sync is not suppressed.
            if (syncEventArgs.SelectorSettings != null && !settings.IgnoreInitialSync)
            {
                DisplayUpdatedSelectorSettings(syncEventArgs.SelectorSettings);
            }
        }

        /// <summary>
        /// determines if the last synchronization state was a server stop or carried no selector settings
        /// </summary>
        /// <returns></returns>
        public bool LastValidData()
        {
            SynchronizationEventArgs syncEventArgs;
            SynchronizationServer.Instance.GetSynchronizationState(this.MachineKey, this.PlantKey, out syncEventArgs);
            // True when the stored state came from a server stop or carries no selector settings.
            return syncEventArgs.CommandType == ApplicationCommandType.StopServer || syncEventArgs.SelectorSettings == null;
        }
        #endregion
    } //end of public class SelectorPlotControl : System.Windows.Forms.UserControl
}
