/*
 * Shows one measurement in a main chart alongside a second chart named orbit, which an Orbit
 * driver redraws and a single cursor keeps in step. Initialize creates the drivers, data requests,
 * toolbar and orbit event handlers, then calls the Init methods. Setting changes arrive through
 * PlotModelChanged, which redraws, switches the orbit grid or reloads. showData plots the first
 * entry of plotArray through orbitData, passes trigger points to the orbit and rebuilds the cursor
 * at the saved CursorXValue. Dropping a tree element replaces every shown measurement and raises
 * WaterfallPropertyChanged, which leads to NewMeas.
 */
namespace NorsaVex.Compass.Plot.Xplorer
{
    using Axis = ChartFX.WinForms.Axis;
    using NorsaVex.Compass;
    using NorsaVex.Compass.DataModel;
    using NorsaVex.Compass.DataModel.Plot;
    using NorsaVex.Compass.Plot.Common;
    using NorsaVex.Compass.Plot.PlotCursor;
    using NorsaVex.Compass.PlotInternals;
    using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
    using ChartFX.WinForms;
    using ChartFX.WinForms.Adornments;
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using UnixTime = NorsaVex.Compass.UnixTime;

    public class PVXplorer : PlotXplorer
    {
        /// <summary>
        /// Second chart, docked at the top of the right panel; OrbitLayout changes its height to
        /// follow its inner width.
        /// </summary>
        private Chart orbit;
        /// <summary>
        /// Builds base.userDisplay in showData from the first plot in plotArray.
        /// </summary>
        private PVData orbitData;
        /// <summary>
        /// Created as an Orbit and also set as the main ChartDriver's AuxDriver, so the same
        /// Settings reach both charts.
        /// </summary>
        private ChartDriver orbitDriver;

        /// <summary>
        /// The element is used only when the settings have no shown measurements yet; it then
        /// becomes the single shown measurement, with alarm limits hidden, and the selector
        /// measurement. Settings must be assigned before Initialize, because Initialize passes
        /// base.Settings to every driver and request it creates.
        /// </summary>
        public PVXplorer(PlotModel settings, ITreeElement element)
        {
            this.InitializeComponent();
            base.Settings = settings;
            if (base.Settings.ShowMeasurements.Length == 0)
            {
                ShowMeasurement measurement = new ShowMeasurement(element) {
                    ShowAlarmLimits = false
                };
                base.Settings.AddShowMeasurement(measurement);
                base.Settings.SelectorMeasurement = new SelectorMeasurement(element);
            }
            this.Initialize();
        }

        /// <summary>
        /// Starts from an empty PlotModel, so nothing is shown until a measurement is dropped or
        /// loaded.
        /// </summary>
        public PVXplorer()
        {
            this.InitializeComponent();
            base.Settings = new PlotModel();
            this.Initialize();
        }

        /// <summary>
        /// Every helper is created before base.initializeCommon runs, and plotArray is cleared
        /// before the three drivers' Init calls.
        /// </summary>
        private void Initialize()
        {
            this.cursorMaster = new NorsaVex.Compass.Plot.PlotCursor.CursorManager(this.chart);
            this.ChartDriver = new NorsaVex.Compass.Plot.ChartDriver(this.chart, base.Settings);
            this.orbitDriver = new Orbit(this.orbit, base.Settings);
            this.ChartDriver.AuxDriver = this.orbitDriver;
            // The data request and the resource manager share the same plotArray, which showData
            // later reads.
            this.dataRequest = new PlotDataRequest(base.Settings, this.plotArray);
            this.ressourceManager = new XplorerRessourceManager(this.plotArray, this.dataRequest);
            this.selectorRequest = new SelectorDataRequest(base.Settings);
            this.orbitData = new PVData(base.Settings, this.plotArray);
            this.plotToolBar = new PlotToolBar(base.Settings, this.chart);
            // The starting plot data is an empty collection spanning the selector's start and end
            // times at the current plot resolution.
            this.plotData = new EmptyCollection(UnixTime.FromDateTime(base.Settings.SelectorStartTime), UnixTime.FromDateTime(base.Settings.SelectorEndTime), base.Settings.PlotResolution);
            base.initializeCommon();
            this.orbit.MouseDown += new HitTestEventHandler(this.OrbitMouseDown);
            this.orbit.MouseUp += new HitTestEventHandler(this.OrbitMouseUp);
            this.orbit.DragEnter += new DragEventHandler(this.treeElementDragEnter);
            this.orbit.DragDrop += new DragEventHandler(this.treeElementDropped);
            this.orbit.Layout += new LayoutEventHandler(this.OrbitLayout);
            base.displayedMeasurements.ListViewDisplayedMeasurements.Scrollable = false;
            // A static handler is enough because it only blanks the tip text.
            this.orbit.GetTip += new GetTipEventHandler(PVXplorer.OrbitGetTip);
            base.plotArray.Clear();
            this.ChartDriver.Init();
            this.orbitDriver.Init();
            base.selectorPlot.SelectorDriver.Init();
        }

        /// <summary>
        /// Raising WaterfallPropertyChanged after the base load routes through PlotModelChanged to
        /// NewMeas, so the first measurement loads once the control exists.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            base.Settings.raisePlotModelChanged(PlotModel.plotCommands.WaterfallPropertyChanged);
        }

        /// <summary>
        /// Runs only for Bounds changes of a control that is not being disposed. UpdateSizeNow
        /// comes first so that GetInsideSize reflects the new bounds. The height then changes by
        /// the gap between inner width and inner height; for example, an inside size of 180 by 150
        /// raises Height by 30.
        /// </summary>
        private void OrbitLayout(object sender, LayoutEventArgs e)
        {
            if (e.AffectedControl == null || ((e.AffectedProperty != "Bounds") || e.AffectedControl.Disposing))
            {
                return;
            }
            this.orbit.UpdateSizeNow();
            Size insideSize = this.orbitDriver.GetInsideSize();
            this.orbit.Height += insideSize.Width - insideSize.Height;
        }

        /// <summary>
        /// Clears every orbit tooltip.
        /// </summary>
        private static void OrbitGetTip(object sender, GetTipEventArgs e)
        {
            e.Text = "";
        }

        private void OrbitMouseDown(object sender, HitTestEventArgs e)
        {
            base.setFocus();
        }

        private void OrbitMouseUp(object sender, HitTestEventArgs e)
        {
            base.keepFocus();
        }

        protected override void DoICursor_CursorChanged(object sender, CursorEventArgs e)
        {
            if (this.plotArray.Count <= 0)
            {
                return;
            }
            string text = "Unknown";
            if (e.PositionValue == TextRepository.Instance.GetText("Plot.OutOfRange.Text"))
            {
                text = " " + e.PositionValue;
            }
            else
            {
                switch (base.userDisplay.XAxis.Id)
                {
                    case Xtype._Time:
                    {
                        EngineeringUnit unit = new EngineeringUnit(e.Position);
                        text = base.userDisplay.XAxis.PhysicalParameter + ": " + e.PositionValue + " " + unit.Prefix + base.userDisplay.XAxis.UnitText;
                        break;
                    }
                    case Xtype.Frequency:
                        text = base.userDisplay.XAxis.PhysicalParameter + ": " + e.PositionValue + " " + base.userDisplay.XAxis.UnitText;
                        break;
                }
            }
            text = text + "  [# " + e.ArrayIndex.ToString() + "]";
            ((ICursor) sender).WriteLine(Color.White, 0, text);
            // CursorXValue is saved only when the position maps to an index above zero, so index 0
            // never replaces the stored value.
            if (base.userDisplay.GetXIndexFromValue(e.Position) > 0.0)
            {
                base.Settings.CursorXValue = e.Position;
            }
            // Overlay values follow on rows 1, 2 and so on, each in its own colour.
            int row = 1;
            SortedList overlayValues = base.userDisplay.GetOverlayValues(e.Position);
            for (int i = 0; i < overlayValues.Count; i++)
            {
                CursorString str = (CursorString) overlayValues.GetByIndex(i);
                ((ICursor) sender).WriteLine(str.col, row++, str.text);
            }
            // Moves the orbit crosshair to the same x index as the main cursor.
            this.orbitDriver.SetCrosshairPVCursor(base.userDisplay.GetXIndexFromValue(e.Position));
        }

        /// <summary>
        /// Reduces the displayed-measurements menu to the GoTo entry alone.
        /// </summary>
        protected override void ContextMenuStripOpening(object sender, CancelEventArgs e)
        {
            base.displayedMeasurements.contextMenuStrip.Items.Clear();
            base.displayedMeasurements.contextMenuStrip.Items.Add(base.displayedMeasurements.GoToMenu);
        }

        /// <summary>
        /// Returns the y axis of the first loaded measurement that has one and matches chartAxis.
        /// With more than one pane, any pane's AxisY counts as a match. With a single pane,
        /// AxesY[i] matches when PreferedChartYaxis is i or i-1; for example, preferred axis 0
        /// matches AxesY[0] and AxesY[1]. Returns null when nothing matches.
        /// </summary>
        protected override IYaxis getAxis(Axis chartAxis)
        {
            foreach (ShowMeasurement measurement in base.Settings.ShowMeasurements)
            {
                if (measurement.Measurement.IsLoaded)
                {
                    IYaxis iaxis = base.userDisplay.GetYAxis(measurement.Measurement);
                    if (iaxis != null)
                    {
                        if ((this.chart.Panes != null) && (this.chart.Panes.Count > 1))
                        {
                            for (int num2 = 0; num2 < this.chart.Panes.Count; num2++)
                            {
                                if (object.Equals(chartAxis, this.chart.Panes[num2].AxisY))
                                {
                                    return iaxis;
                                }
                            }
                        }
                        else
                        {
                            for (int i = 0; i < this.chart.AxesY.Count; i++)
                            {
                                if (object.Equals(chartAxis, this.chart.AxesY[i]) && ((iaxis.PreferedChartYaxis == i) || (iaxis.PreferedChartYaxis == (i - 1))))
                                {
                                    return iaxis;
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Shows the RPM of the first shown measurement, rounded to a whole number by the "######"
        /// format; for example, 1234.6 becomes "1235". A value of 0 formats to an empty number,
        /// leaving only the unit. An unloaded measurement or an invalid RPM gives an empty tip.
        /// </summary>
        protected override string getXAxisTip(Axis chartAxis)
        {
            string str = "";
            if (base.Settings.ShowMeasurements.Length != 0)
            {
                ITreeElement measurement = base.Settings.ShowMeasurements[0].Measurement;
                if (measurement.IsLoaded && (((IScalarPlot) this.plotArray[measurement]).Data.Rpm != (float) MeasurementValue.InvalidValue))
                {
                    str = ((IScalarPlot) this.plotArray[measurement]).Data.Rpm.ToString("######") + "  " + TextRepository.Instance.GetText("PhysUnit.UNIT_RPM.Text");
                }
            }
            return str;
        }

        /// <summary>
        /// Uses the same matching rule as getAxis, but collects the NodeIdString of every matching
        /// measurement, one per line. With several panes a measurement is added once for each pane
        /// whose AxisY equals chartAxis.
        /// </summary>
        protected override string getYAxisTip(Axis chartAxis)
        {
            string str = "";
            AxisCollection axesY = this.chart.AxesY;
            foreach (ShowMeasurement measurement in base.Settings.ShowMeasurements)
            {
                if (measurement.Measurement.IsLoaded)
                {
                    IYaxis yAxis = base.userDisplay.GetYAxis(measurement.Measurement);
                    if (yAxis != null)
                    {
                        if ((this.chart.Panes != null) && (this.chart.Panes.Count > 1))
                        {
                            for (int i = 0; i < this.chart.Panes.Count; i++)
                            {
                                if (object.Equals(chartAxis, this.chart.Panes[i].AxisY))
                                {
                                    if (str != "")
                                    {
                                        str = str + "\n";
                                    }
                                    str = str + measurement.Measurement.NodeIdString;
                                }
                            }
                        }
                        else
                        {
                            for (int i = 0; i < axesY.Count; i++)
                            {
                                if (object.Equals(chartAxis, this.chart.AxesY[i]) && ((yAxis.PreferedChartYaxis == i) || (yAxis.PreferedChartYaxis == (i - 1))))
                                {
                                    if (str != "")
                                    {
                                        str = str + "\n";
                                    }
                                    str = str + measurement.Measurement.NodeIdString;
                                }
                            }
                        }
                    }
                }
            }
            return str;
        }

        /// <summary>
        /// Sizes and positions are given in hex, for example 0x217 = 535. The SetChildIndex calls
        /// set the z-order, which decides the docking order inside rightPanel. The orbit chart
        /// hides both axes, draws on black and accepts drops.
        /// </summary>
        private void InitializeComponent()
        {
            this.orbit = new Chart();
            this.Panel2.SuspendLayout();
            this.panel1.SuspendLayout();
            this.rightPanel.SuspendLayout();
            base.SuspendLayout();
            this.Panel2.Location = new Point(0, 0x18a);
            this.Panel2.Name = "Panel2";
            this.Panel2.Size = new Size(0x217, 100);
            this.chart.Data.Series = 2;
            this.chart.Data.Points = 5;
            this.chart.Name = "chart";
            this.chart.Size = new Size(0x217, 0x187);
            this.readOut.BackColor = SystemColors.Control;
            this.readOut.DockPadding.Bottom = 5;
            this.readOut.DockPadding.Left = 5;
            this.readOut.DockPadding.Right = 5;
            this.readOut.DockPadding.Top = 5;
            this.readOut.Location = new Point(0, 0xfe);
            this.readOut.Name = "readOut";
            this.readOut.Size = new Size(200, 0x38);
            this.limitReadout.Dock = DockStyle.None;
            this.limitReadout.DockPadding.Bottom = 5;
            this.limitReadout.DockPadding.Left = 5;
            this.limitReadout.DockPadding.Right = 5;
            this.limitReadout.DockPadding.Top = 5;
            this.limitReadout.Location = new Point(0, 400);
            this.limitReadout.Name = "limitReadout";
            this.limitReadout.Size = new Size(200, 0x56);
            this.panel1.Name = "panel1";
            this.rightPanel.Controls.Add(this.orbit);
            this.rightPanel.Name = "rightPanel";
            this.rightPanel.Controls.SetChildIndex(this.displayedMeasurements, 0);
            this.rightPanel.Controls.SetChildIndex(this.splitter3, 0);
            this.rightPanel.Controls.SetChildIndex(this.orbit, 0);
            this.rightPanel.Controls.SetChildIndex(this.splitter4, 0);
            this.rightPanel.Controls.SetChildIndex(this.readOut, 0);
            this.rightPanel.Controls.SetChildIndex(this.limitReadout, 0);
            this.splitter1.Location = new Point(0, 0x187);
            this.splitter1.Name = "splitter1";
            this.displayedMeasurements.DockPadding.Bottom = 5;
            this.displayedMeasurements.DockPadding.Left = 5;
            this.displayedMeasurements.DockPadding.Right = 5;
            this.displayedMeasurements.DockPadding.Top = 5;
            this.displayedMeasurements.Name = "displayedMeasurements";
            this.displayedMeasurements.Size = new Size(200, 0x30);
            this.selectorPlot.Name = "selectorPlot";
            this.selectorPlot.Size = new Size(0x217, 100);
            this.splitter2.Name = "splitter2";
            this.splitter3.Location = new Point(0, 0x30);
            this.splitter3.Name = "splitter3";
            this.splitter4.Location = new Point(0, 0xfb);
            this.splitter4.Name = "splitter4";
            this.orbit.AllowDrop = true;
            this.orbit.AxesStyle = AxesStyle.None;
            this.orbit.AxisX.Visible = false;
            this.orbit.AxisY.Visible = false;
            this.orbit.BackColor = SystemColors.Control;
            this.orbit.Border.Color = Color.WhiteSmoke;
            this.solidBackground1.AssemblyName = "ChartFX.WinForms.Adornments";
            this.orbit.Background = this.solidBackground1;
            this.orbit.Border = new SimpleBorder(SimpleBorderType.Color, Color.FromArgb(0x6d, 0x7d, 0x8a));
            this.orbit.ContextMenus = false;
            this.orbit.Dock = DockStyle.Top;
            this.orbit.Location = new Point(0, 0x33);
            this.orbit.Name = "orbit";
            this.orbit.PlotAreaColor = Color.Black;
            this.orbit.PlotAreaMargin.Bottom = 5;
            this.orbit.PlotAreaMargin.Left = 5;
            this.orbit.PlotAreaMargin.Right = 15;
            this.orbit.PlotAreaMargin.Top = 5;
            this.orbit.Size = new Size(200, 200);
            this.orbit.TabIndex = 14;
            this.Name = "PVXplorer";
            this.Panel2.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.rightPanel.ResumeLayout(false);
            base.ResumeLayout(false);
        }

        /// <summary>
        /// The base handler always runs first. A frequency scale turns the orbit grid off and a
        /// time scale turns it on. Commands not listed here get only the base handling.
        /// </summary>
        protected override void PlotModelChanged(PlotModel.plotCommands cmd)
        {
            base.PlotModelChanged(cmd);
            switch (cmd)
            {
                case PlotModel.plotCommands.PlotTypeChanged:
                case PlotModel.plotCommands.DisplayTypeChanged:
                    this.showData();
                    return;

                case PlotModel.plotCommands.FrequencyScaleChanged:
                    this.orbitDriver.SetGrid(false);
                    return;

                case PlotModel.plotCommands.TimeScaleChanged:
                    this.orbitDriver.SetGrid(true);
                    return;

                case PlotModel.plotCommands.WaterfallPropertyChanged:
                    base.NewMeas();
                    return;
            }
        }

        /// <summary>
        /// Runs only while the resource manager allows updates. Only the first entry in plotArray
        /// is plotted; if there is none, the method returns before touching the cursor manager. Any
        /// exception is logged as a warning and not rethrown.
        /// </summary>
        protected override void showData()
        {
            if (base.ressourceManager.UpdateAllowed)
            {
                try
                {
                    IuiCursor keyCursor = base.cursorMaster.KeyCursor;
                    if (base.userDisplay != null)
                    {
                        // The old cursor is detached from the previous display before the new
                        // display replaces it.
                        base.userDisplay.CursorRemove(CursorNames.SingleCursorName);
                    }
                    IEnumerator enumerator = this.plotArray.GetEnumerator();
                    if (enumerator.MoveNext())
                    {
                        DictionaryEntry current = (DictionaryEntry) enumerator.Current;
                        base.userDisplay = this.orbitData.Show(this.ChartDriver, ((ScalarPlot) current.Value).Data, this.dataRequest.GetDitListData(((ScalarPlot) current.Value).Data));
                        DualTime data = ((ScalarPlot) current.Value).Data as DualTime;
                        if (data != null)
                        {
                            // Trigger points are set only for DualTime data, across x indices 0 to
                            // PlotPoints-1.
                            this.orbitDriver.SetOrbitTriggerPoints(data.GetTriggerPoints(), 0, 0, base.userDisplay.XAxis.PlotPoints - 1);
                        }
                    }
                    else
                    {
                        return;
                    }
                    if (this.uicursor != null)
                    {
                        base.cursorMaster.RemoveCursor(CursorNames.SingleCursorName);
                    }
                    // A fresh single cursor is bound to the new display's x axis and placed at the
                    // index of the saved CursorXValue.
                    this.uicursor = new UISingleCursor(this.chart, this.readOut, base.userDisplay.XAxis);
                    base.cursorMaster.AddCursor(CursorNames.SingleCursorName, this.uicursor);
                    ICursor cursor = new SingleCursor(this.uicursor, base.userDisplay.GetXIndexFromValue(base.Settings.CursorXValue));
                    base.userDisplay.CursorAdd(CursorNames.SingleCursorName, cursor, new CursorEventHandler(base.ICursor_CursorChanged));
                    cursor.Refresh(base.userDisplay.GetXIndexFromValue(base.Settings.CursorXValue), true);
                    if (keyCursor != null)
                    {
                        // Restores the key cursor by name, because the cursor object it pointed to
                        // was just replaced.
                        base.cursorMaster.KeyCursor = base.cursorMaster.GetCursor(keyCursor.Name);
                    }
                    if (base.selectorPlot.TimeSpan.Focused)
                    {
                        this.chart.Focus();
                    }
                    // Forces a Bounds layout so OrbitLayout resizes the orbit chart for the new
                    // data.
                    this.orbit.PerformLayout(this.orbit, "Bounds");
                }
                catch (Exception exception)
                {
                    PlotXplorer.log.Warn("Caught this while updating display: " + exception);
                }
            }
        }

        /// <summary>
        /// Accepts an element only if the base accepts it, its id is valid and its measurement type
        /// is Dut.
        /// </summary>
        protected override bool isSupportedMeasurement(ITreeElement element)
        {
            if (!base.isSupportedMeasurement(element))
            {
                return false;
            }
            return (element.IdValid && element.Id.Measurement.Type.IsDut);
        }

        /// <summary>
        /// No element is ever accepted as a selector measurement.
        /// </summary>
        protected override bool isSupportedSelectorMeasurement(ITreeElement element)
        {
            return false;
        }

        /// <summary>
        /// A valid drop replaces all shown measurements with the dropped one. Unlike the
        /// constructor, it shows alarm limits. It then reloads through the WaterfallPropertyChanged
        /// command.
        /// </summary>
        protected override void treeElementDropped(object sender, DragEventArgs e)
        {
            ITreeElement element = base.extractMeasurementFromDrop(e);
            if (element != null)
            {
                foreach (ShowMeasurement measurement in base.Settings.ShowMeasurements)
                {
                    base.Settings.RemoveShowMeasurement(measurement);
                }
                ShowMeasurement measurement2 = new ShowMeasurement(element) {
                    ShowAlarmLimits = true
                };
                base.Settings.AddShowMeasurement(measurement2);
                base.Settings.raisePlotModelChanged(PlotModel.plotCommands.WaterfallPropertyChanged);
            }
        }

        /// <summary>
        /// The title is looked up in the text repository rather than stored.
        /// </summary>
        public override string PlotTitle
        {
            get
            {
                return TextRepository.Instance.GetText("Plot.PVXplorer.Text");
            }
        }
    }
}
