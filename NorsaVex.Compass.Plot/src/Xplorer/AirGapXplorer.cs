/*
 * Shows AirGap data by adding an auxiliary ChartFX chart, driven by an AirGap instance, beside the
 * scalar plot inherited from ScalarXplorer. The constructor seeds an empty PlotModel with the
 * given element, then initialize creates the driver on the auxiliary chart, wires its events and
 * starts PlotPhysicals loaders for displayed waveform measurements. Plot model commands lead to
 * redraws, and selector binding changes rebuild the loaders. When loaders finish, their sensor
 * angles turned by 90 degrees go to Settings.EGTAngles, but only once every loader has physicals.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.Plot.PlotCursor;
using System.Drawing;

namespace NorsaVex.Compass.Plot.Xplorer
{
    /// <summary>
    /// Graphical user interface for plotting AirGap data
    /// </summary>
    public class AirGapXplorer : ScalarXplorer
    {
        ChartFX.WinForms.Chart auxiliary;
        Splitter splitter5;
        Splitter splitter7;
        Splitter splitter6;

        /// <summary>
        /// Created in initialize and handed to ChartDriver.AuxDriver there and again on every plot
        /// model command.
        /// </summary>
        AirGap airgapDriver;
        private ToolStripMenuItemEx egtPropertiesMenu;
        /// <summary>
        /// Null until the first UpdatePlotPhysicalList call; afterwards it holds the loaders whose
        /// completion feeds EGTAngles.
        /// </summary>
        private List<PlotPhysicals> plotPhysicalsList;
        /// <summary>
        /// Added to each sensor angle before storing it, so a sensor at 30 degrees gives 120.
        /// </summary>
        const double TurningAngle = 90.0;

        public AirGapXplorer(PlotModel settings, ITreeElement element)
            : base(settings, element)
        {
            InitializeComponent();

            Settings = settings;
            // Seeding happens only for a model with no shown measurements; a model that already
            // has some is used unchanged.
            if (settings.ShowMeasurements.Length == 0)
            {
                ShowMeasurement sm = new ShowMeasurement(element);
                // Alarm limits are shown for every measurement type except machine state.
                sm.ShowAlarmLimits = !element.Id.Measurement.Type.IsMachineState;
                Settings.AddShowMeasurement(sm);

                Settings.SelectorMeasurement = new SelectorMeasurement(element);
                if (element.Id.Measurement.Type.IsProfile || element.Id.Measurement.Type.IsCorrelation)
                {
                    Settings.VsMode = PlotModel.VsModes.VsTime;
                }
            }
            // Must follow InitializeComponent and the Settings assignment, because initialize
            // builds the driver from the auxiliary chart and Settings.
            initialize();
        }

        public AirGapXplorer()
        {
            InitializeComponent();

            Settings = new PlotModel();
            initialize();
        }


        #region Public Functions
        /// <summary>
        /// Title to display in tab.
        /// </summary>
        public override string PlotTitle
        {
            get { return TextRepository.Instance.GetText("Plot.AirGapXplorer.Text"); }
        }
        #endregion

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Update the left panel. This is done here because it should not be updated
            // when one of the graphs is closed in the D6a3d view
            Settings.raisePlotModelChanged(PlotModel.plotCommands.PlotUpDisplay);

            OnSelectorUpdate();
        }

        protected override void PlotModelChanged(PlotModel.plotCommands cmd)
        {
            base.PlotModelChanged(cmd);
            // Re-attaches the AirGap driver after the base handling, before any case below
            // redraws.
            ChartDriver.AuxDriver = airgapDriver;
            switch (cmd)
            {
                case PlotModel.plotCommands.LimitType:
                case PlotModel.plotCommands.ShowChanged:
                    showData();
                    break;

                case PlotModel.plotCommands.LimitsDisplay:
                case PlotModel.plotCommands.CursorDisplay:
                    limitReadout.Visible = Settings.LimitCursor;
                    if (cmd == PlotModel.plotCommands.LimitsDisplay)
                    {
                        // Only a limits display change drops the axis change registration before
                        // the redraw.
                        ChartDriver.DeregisterAxisChange();
                    }
                    showData();
                    break;

                // Removes deleted measurements, requests fresh data and rebuilds the loaders for
                // the new measurement set before showing the waiting state.
                case PlotModel.plotCommands.SelectorBindingChange:
                    dataRequest.FindAndCleanupDeletedMeasurement();
                    RequestDataFromModel();
                    limitReadout.Visible = Settings.LimitCursor;
                    UpdatePlotPhysicalList();
                    showDataWaiting();
                    break;

                case PlotModel.plotCommands.PlotAnnotationChange:
                    airgapDriver.SetPlotAnnotations(Settings.XYAnnotations);
                    break;
            }
            // Runs for every command, including those the switch ignores.
            rightPanel.PerformLayout();
        }

        /// <summary>
        /// Detaches every old loader from the finish handler before clearing, so a late completion
        /// from a discarded loader cannot change EGTAngles.
        /// </summary>
        private void UpdatePlotPhysicalList()
        {
            if (plotPhysicalsList == null)
            {
                plotPhysicalsList = new List<PlotPhysicals>();
            }
            else
            {
                foreach (PlotPhysicals pp in plotPhysicalsList)
                {
                    pp.Unregister(PlotPhysicals_Finished);
                }
                plotPhysicalsList.Clear(); 
            }

            foreach (ShowMeasurement showMeasurement in Settings.DisplayedMeasurements)
            {
                // Only waveform measurements get a loader; the existence check only sees loaders
                // from this pass whose physicals are already available.
                if (showMeasurement.Measurement.Type.Equals(NodeType.Waveform)
                    && !this.IsPhysicalProviderExist(showMeasurement)) 
                {
                    PlotPhysicals physical = new PlotPhysicals(showMeasurement.Measurement);
                    physical.RegisterForFinished(PlotPhysicals_Finished);
                    plotPhysicalsList.Add(physical);
                    // The handler is registered before starting, so a completion raised during the
                    // start call still reaches it.
                    physical.StartInititalizationOrbit();
                }
            }
        }

        protected override bool isSupportedMeasurement(ITreeElement element)
        {
            if (!base.isSupportedMeasurement(element))
                return false;


            // Reads ShowMeasurements[0], so at least one measurement must already be shown; a new
            // element must be a valid DC scalar whose extended unit equals that first
            // measurement's.
            PhysicalsProvider firstMeas =  new PhysicalsProvider(Settings.ShowMeasurements[0].Measurement);
            PhysicalsProvider sameMeas = new PhysicalsProvider(element);

            return element.IdValid && element.Id.Measurement.Type.IsValidScalar
                && element.Id.Measurement.Type.IsDc && firstMeas.Physicals.UnitExtended == sameMeas.Physicals.UnitExtended;
        }

        protected override bool isSupportedSelectorMeasurement(ITreeElement element)
        {
            // The selector accepts any valid scalar, with no DC or unit check.
            return element.IdValid && element.Id.Measurement.Type.IsValidScalar;
        }

        protected override void ICursor_CursorChangedEndingHook(object sender, PlotCursor.CursorEventArgs e)
        {
            // When a cursor move ends, the auxiliary plot is redrawn at the cursor position.
            this.userDisplay.UpdateAuxplot(e.Position);
        }

        protected override void UpdateSizeAuxilliary()
        {
            if (auxiliary != null)
            {
                auxiliary?.UpdateSizeNow();
            }
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Each SetChildIndex call with 0 moves that control to the front, so the right panel ends
        /// with the reverse of the call order; the three extra splitters stay hidden and disabled.
        /// </summary>
        private void InitializeComponent()
        {
            this.auxiliary = new ChartFX.WinForms.Chart();
            this.splitter5 = new System.Windows.Forms.Splitter();
            this.splitter6 = new System.Windows.Forms.Splitter();
            this.splitter7 = new System.Windows.Forms.Splitter();
            this.Panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chart)).BeginInit();
            this.panel1.SuspendLayout();
            this.rightPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.auxiliary)).BeginInit();
            this.SuspendLayout();
            // 
            // chart
            // 
            this.chart.RandomData.Points = 5;
            this.chart.RandomData.Series = 2;
            this.chart.ToolBar.Visible = true;
            // 
            // rightPanel
            // 
            this.rightPanel.Controls.Add(this.splitter7);
            this.rightPanel.Controls.Add(this.splitter6);
            this.rightPanel.Controls.Add(this.splitter5);
            this.rightPanel.Controls.Add(this.auxiliary);
            this.rightPanel.Controls.SetChildIndex(this.displayedMeasurements, 0);
            this.rightPanel.Controls.SetChildIndex(this.splitter3, 0);
            this.rightPanel.Controls.SetChildIndex(this.auxiliary, 0);
            this.rightPanel.Controls.SetChildIndex(this.splitter4, 0);
            this.rightPanel.Controls.SetChildIndex(this.readOut, 0);
            this.rightPanel.Controls.SetChildIndex(this.splitter5, 0);
            this.rightPanel.Controls.SetChildIndex(this.limitReadout, 0);
            this.rightPanel.Controls.SetChildIndex(this.splitter6, 0);
            this.rightPanel.Controls.SetChildIndex(this.deltadiffReadout, 0);
            this.rightPanel.Controls.SetChildIndex(this.splitter7, 0);
            this.rightPanel.Controls.SetChildIndex(this.trendReadout, 0);
            // 
            // splitter1
            // 
            this.splitter1.Location = new System.Drawing.Point(0, 555);
            this.splitter1.Size = new System.Drawing.Size(617, 3);
            // 
            // displayedMeasurements
            // 
            this.displayedMeasurements.Size = new System.Drawing.Size(200, 160);
            // 
            // selectorPlot
            // 
            this.selectorPlot.Size = new System.Drawing.Size(617, 120);
            // 
            // splitter2
            // 
            this.splitter2.Location = new System.Drawing.Point(617, 0);
            this.splitter2.Size = new System.Drawing.Size(3, 678);
            // 
            // splitter3
            // 
            this.splitter3.Location = new System.Drawing.Point(0, 160);
            // 
            // splitter4
            // 
            this.splitter4.Location = new System.Drawing.Point(0, 360);
            // 
            // limitReadout
            // 
            this.limitReadout.Location = new System.Drawing.Point(0, 515);
            this.limitReadout.Size = new System.Drawing.Size(200, 110);
            // 
            // readOut
            // 
            this.readOut.BackColor = System.Drawing.SystemColors.Control;
            this.readOut.Location = new System.Drawing.Point(0, 363);
            this.readOut.Size = new System.Drawing.Size(200, 149);
            // 
            // auxiliary
            // 
            this.auxiliary.AllowDrop = true;
            this.auxiliary.AxesStyle = ChartFX.WinForms.AxesStyle.None;
            this.auxiliary.AxisX.Visible = false;
            this.auxiliary.AxisY.Visible = false;
            this.auxiliary.BackColor = System.Drawing.SystemColors.Control;
            this.auxiliary.Border = new ChartFX.WinForms.Adornments.SimpleBorder(ChartFX.WinForms.Adornments.SimpleBorderType.Line, System.Drawing.Color.FromArgb(((int)(((byte)(109)))), ((int)(((byte)(125)))), ((int)(((byte)(138))))));
            this.auxiliary.ContextMenus = false;
            this.auxiliary.Dock = System.Windows.Forms.DockStyle.Top;
            this.auxiliary.Location = new System.Drawing.Point(0, 163);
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
            this.splitter5.Location = new System.Drawing.Point(0, 512);
            this.splitter5.Name = "splitter5";
            this.splitter5.Size = new System.Drawing.Size(200, 3);
            this.splitter5.TabIndex = 19;
            this.splitter5.TabStop = false;
            this.splitter5.Visible = false;
            // 
            // splitter6
            // 
            this.splitter6.Dock = System.Windows.Forms.DockStyle.Top;
            this.splitter6.Enabled = false;
            this.splitter6.Location = new System.Drawing.Point(0, 625);
            this.splitter6.Name = "splitter6";
            this.splitter6.Size = new System.Drawing.Size(200, 3);
            this.splitter6.TabIndex = 20;
            this.splitter6.TabStop = false;
            this.splitter6.Visible = false;
            // 
            // splitter7
            // 
            this.splitter7.Dock = System.Windows.Forms.DockStyle.Top;
            this.splitter7.Enabled = false;
            this.splitter7.Location = new System.Drawing.Point(0, 628);
            this.splitter7.Name = "splitter7";
            this.splitter7.Size = new System.Drawing.Size(200, 3);
            this.splitter7.TabIndex = 21;
            this.splitter7.TabStop = false;
            this.splitter7.Visible = false;
            // 
            // AirGapXplorer
            // 
            this.Name = "AirGapXplorer";
            this.Size = new System.Drawing.Size(822, 680);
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
        #endregion

        private void initialize()
        {
            airgapDriver = new AirGap(auxiliary, Settings);
            ChartDriver.AuxDriver = airgapDriver;
        
            auxiliary.MouseDown += new ChartFX.WinForms.HitTestEventHandler(auxiliary_MouseDown);
            auxiliary.MouseUp += new ChartFX.WinForms.HitTestEventHandler(auxiliary_MouseUp);
            auxiliary.DragEnter += new DragEventHandler(treeElementDragEnter);
            auxiliary.DragDrop += new DragEventHandler(treeElementDropped);
            auxiliary.Layout += new LayoutEventHandler(auxiliary_Layout);

            auxiliary.GetTip += new ChartFX.WinForms.GetTipEventHandler(auxiliary_GetTip);

            // The driver is initialised after its events are wired, and loaders start last, once
            // the driver exists.
            airgapDriver.Init();
            UpdatePlotPhysicalList();
        }

        private void auxiliary_Layout(object sender, LayoutEventArgs e)
        {
            // Reacts only to bounds changes of a control that is not being disposed.
            if (e.AffectedControl != null && e.AffectedProperty == "Bounds" && !e.AffectedControl.Disposing)
            {
                auxiliary.UpdateSizeNow();
                Size sz = airgapDriver.GetInsideSize();
                // Adds the gap between inside width and height to the chart height to square the
                // inside area: height 197 with an inside area of 180 by 150 gives 227.
                int h = auxiliary.Height + sz.Width - sz.Height;
                // Integer division makes this true only when the gap between inside height and
                // chart width is at least twice the width; then, or when the driver reports no
                // size, the height becomes width divided by 1.1, so 200 gives 182.
                if ((sz.Height == 0 && sz.Width == 0) || Math.Abs(sz.Height - auxiliary.Width) / auxiliary.Width > 1)
                {
                    //else the size doesn't fit the layout
                    //accept it for now
                    auxiliary.Height = Convert.ToInt32(auxiliary.Width / 1.1);
                }
                else
                {
                    auxiliary.Height = h;
                }
            }
        }

        void auxiliary_GetTip(object sender, ChartFX.WinForms.GetTipEventArgs e)
        {
            try
            {
                if (e.HitType == ChartFX.WinForms.HitType.Pac)
                {
                    // The last ShowMeasurements.Length series map to the measurements in order:
                    // with 5 series and 3 measurements, series 2 maps to index 0 and series 1
                    // gives -1 and an empty tip.
                    int s = e.Series - auxiliary.Data.Series + Settings.ShowMeasurements.Length;
                    e.Text = s < 0 ? "" : Settings.ShowMeasurements[s].Measurement.NodeIdString;
                }
                else
                {
                    e.Text = "";
                }
            }
            catch (System.Exception ex)
            {
                // Any failure while building the tip is only logged at debug level.
                log.Debug("Caught this while showing Tool Tip: " + ex.ToString());
            }
        }

        private void auxiliary_MouseDown(object sender, ChartFX.WinForms.HitTestEventArgs e)
        {
            setFocus();
        }

        private void auxiliary_MouseUp(object sender, ChartFX.WinForms.HitTestEventArgs e)
        {
            keepFocus();
        }

        private bool IsPhysicalProviderExist(ShowMeasurement showMeasurement)
        {
            foreach (PlotPhysicals plotPhysicals in this.plotPhysicalsList)
            {
                // Loaders match when the text forms of the physicals node key and the measurement
                // plot key are equal.
                if (plotPhysicals.PhysicalsX?.Physicals != null
                    && plotPhysicals.PhysicalsX.Physicals.NodeKey.ToString() == showMeasurement.Measurement.PlotKey.ToString())
                    return true;
            }

            return false;
        }

        private void PlotPhysicals_Finished(object sender, EventArgs e)
        {
            // Each finished loader stops listening; others keep their handlers until they finish
            // or the list is rebuilt.
            if (sender is PlotPhysicals plotPhysicals)
            {
                plotPhysicals.Unregister(PlotPhysicals_Finished);
            }

            List<double> angles = new List<double>();
            foreach (PlotPhysicals tmp in this.plotPhysicalsList)
            {
                if (tmp.PhysicalsX != null && tmp.PhysicalsX.Physicals != null)
                {
                    angles.Add(tmp.PhysicalsX.Physicals.SensorAngle + TurningAngle);
                }
            }
            // Angles are written only when every loader has physicals: with 3 loaders and 2 ready,
            // EGTAngles stays unchanged until the third finishes.
            if (angles.Count == this.plotPhysicalsList.Count)
                this.Settings.EGTAngles = angles.ToArray();
        }
    }

}
