/*
 * Shows a live two-channel orbit plot. The X channel is given at construction, and the Y channel
 * comes from saved settings or from drag and drop; an OrbitDataset supplies their paired data
 * while capture runs. Plot-model commands start and stop capture. Each dataset change first pushes
 * the selected harmonic's collection into the request pipeline through RequestDataFromModel, then
 * redraws through showData, which also rebuilds the cursor and trigger points. Both channel
 * providers report tree edits to ITreeElementChanged, and disposal stops capture, asks the
 * configuration server to remove the pairing and unregisters both providers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using log4net;

using ChartFX.WinForms;
using System.Linq.Expressions;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataCollector.DataCollector;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.GridDataConverters;
using NorsaVex.Compass.Plot.Displays;
using NorsaVex.Compass.Plot.PlotCursor;
using NorsaVex.Compass.PlotInternals;
using NorsaVex.Compass.WebServiceDef.PlotServer;
using NorsaVex.CompassCore.DataCollectorFacade.Commands;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;


namespace NorsaVex.Compass.Plot.Xplorer
{
    using Axis = ChartFX.WinForms.Axis;
    using Point = System.Drawing.Point;
    using SetupHelpers = NorsaVex.Compass.DataCollector.DataCollector.SetupHelpers;
    /// <summary>
    /// Reuses the OrbitXplorer layout but hides its selector, peak, delta and limit parts, leaving
    /// a single live orbit view with a harmonic chooser and its own cursor readout.
    /// </summary>
    public class OnlineOrbitXplorer : OrbitXplorer
    {
        /// <summary>
        /// Element passed in at construction; each OrbitDataset is built with it, and its key is
        /// the second parameter of the removal query sent on dispose.
        /// </summary>
        private readonly ITreeElement onlineDut;
        /// <summary>
        /// Provider for the X channel; it is set once in the constructor and registered with
        /// ITreeElementChanged there.
        /// </summary>
        private readonly ViewObjectTreeElementProvider xEleProvider;
        /// <summary>
        /// Provider for the Y channel; it stays null until AddChannelToMeasurement creates it, and
        /// that method unregisters any previous one before replacing it.
        /// </summary>
        private ViewObjectTreeElementProvider yEleProvider;
        /// <summary>
        /// Created in InitLocal to take the place of the inherited readOut in the right panel;
        /// cursor text, speed and time are written into it.
        /// </summary>
        private CursorReadOut orbitReadout;
        /// <summary>
        /// Live data source; null until capture starts or rotation setup runs, and set back to null
        /// when a new Y channel is paired with a loaded X channel.
        /// </summary>
        private OrbitDataset orbitDataSet;
        /// <summary>
        /// Created in CreateXplorerContextMenuEntries; the opening handler makes it available only
        /// under the export conditions.
        /// </summary>
        private ToolStripMenuItemEx onlineOrbitDataExport;
        /// <summary>
        /// Default height returned by GetDefaultSize, paired with the inherited default width.
        /// </summary>
        private const int onlineOrbitDefaultHeight = 470;

        /// <summary>
        /// Combo texts for the first and second harmonic; combo index 0 is the first harmonic and
        /// index 1 the second, matching the collection numbers 1 and 2 fetched in
        /// RequestDataFromModel.
        /// </summary>
        private readonly string[] harmos = new[]
		{
			TextRepository.Instance.GetText("Plot.OnlineOrbitXplorer.1stHarmo.Text"),
			TextRepository.Instance.GetText("Plot.OnlineOrbitXplorer.2ndHarmo.Text")
		};


        public OnlineOrbitXplorer(PlotModel settings, ITreeElement element, ITreeElement onlineDut) : base(settings, element)
        {
            // Runs before onlineDut and the providers are assigned, so InitLocal relies only on
            // inherited controls and Settings; it also creates orbitReadout, which the next line
            // configures.
            InitLocal();
            readOut.TimeAndSpeedVisible = false;
            orbitReadout.TimeAndSpeedVisible = true;

            this.onlineDut = onlineDut;
            xEleProvider = new ViewObjectTreeElementProvider(element);
            xEleProvider.Register(ITreeElementChanged);
            // A saved second measurement becomes the Y channel only if it still has online orbit
            // and Bode data; otherwise yEleProvider stays null and CanStartCapture fails until a
            // channel is dropped.
            if (Settings.ShowMeasurements.Length > 1 && Settings.ShowMeasurements[1] != null && OnlineMeasurementSetup.HasOnlineOrbitAndBode(Settings.ShowMeasurements[1].Measurement.PlotKey))
            {
                AddChannelToMeasurement(Settings.ShowMeasurements[1].Measurement);
            }
            if (xEleProvider.element != null)
            {
                // The associated tacho is named in the title only when it exists and is loaded.
                ITreeElement connectedTacho = OnlineMeasurementSetup.GetConnectedTacho(xEleProvider.element.PlotKey);
                if (connectedTacho != null && connectedTacho.IsLoaded)
                {
                    SetMainPlotTitle(0, TextRepository.Instance.GetText("Plot.OnlineVectorXplorer.AssocitedTacho.Text") + connectedTacho.Id.NodeName + "   " + connectedTacho.NameInTree);
                }
            }
        }

        protected void InitLocal()
        {
            displayedMeasurements.contextMenuStrip.Items.Clear();
            displayedMeasurements.contextMenuStrip.Opening -= ContextMenuStripOpening;
            displayedMeasurements.ListViewDisplayedMeasurements.Scrollable = false;
            displayedMeasurements.Size = new Size(200, 64);
            readOutSMax.Visible = false;
            deltadiffReadout.Visible = false;
            readOutPeak.Visible = false;
            // Alarm limits are switched off on every shown measurement.
            for (int i = 0; i < Settings.ShowMeasurements.Length; i++)
            {
                Settings.ShowMeasurements[i].ShowAlarmLimits = false;
            }
            Settings.KeepDelta = false;
            comboBoxHarmonic.Clear();
            selectorPlot.Visible = false;
            Panel2.Visible = false;
            splitter1.Visible = false;
            // Layout is suspended while controls are added, removed and reordered, then resumed
            // without an immediate layout pass.
            rightPanel.SuspendLayout();
            orbitReadout = new CursorReadOut();
            readOut.Visible = false;
            orbitReadout.Dock = DockStyle.Top;
            orbitReadout.TabIndex = 13;
            orbitReadout.BackColor = SystemColors.Control;
            orbitReadout.DockPadding.Bottom = 5;
            orbitReadout.DockPadding.Left = 5;
            orbitReadout.DockPadding.Right = 5;
            orbitReadout.DockPadding.Top = 5;
            orbitReadout.Location = new Point(0, 254);
            orbitReadout.Name = "orbitReadout";
            orbitReadout.Size = new Size(200, 106);
            orbitReadout.SetSplitPosition(30);

            // labelHarmo
            labelHarmo.BackColor = SystemColors.Control;
            labelHarmo.AutoSize = true;
            labelHarmo.Location = new Point(0, 455);
            labelHarmo.Name = "labelHarmo";
            labelHarmo.Size = new Size(90, 13);
            labelHarmo.TabIndex = 2;
            labelHarmo.Text = TextRepository.Instance.GetText("Plot.OnlineOrbitXplorer.Harmos.Text");
            labelHarmo.Dock = DockStyle.Top;
            labelHarmo.Padding = new Padding(5);

            // comboBoxHarmo
            comboBoxHarmonic.Location = new Point(6, 469);
            comboBoxHarmonic.Name = "comboBoxHarmo";
            comboBoxHarmonic.ComboText = "";
            comboBoxHarmonic.Size = new Size(150, 21);
            comboBoxHarmonic.ComboSize = new Size(120, 21);
            comboBoxHarmonic.ComboEnabled = false;
            comboBoxHarmonic.TabIndex = 4;
            comboBoxHarmonic.Dock = DockStyle.Top;
            comboBoxHarmonic.MaximumSize = new Size(150, 21);
            // The harmonic handler is attached here, while the combo stays disabled until
            // AddChannelToMeasurement fills it and checks the license.
            comboBoxHarmonic.SelectedIndexChangedEvent += ComboBoxHarmoSelectedIndexChanged; ;

            rightPanel.Controls.Add(labelHarmo);
            rightPanel.Controls.Add(comboBoxHarmonic);
            rightPanel.Controls.Add(orbitReadout);
            rightPanel.Controls.Remove(readOut);
            rightPanel.Controls.Remove(limitReadout);
            // Each call moves its control to index 0, so the controls are listed in reverse; after
            // the last call comboBoxHarmonic is first and displayedMeasurements is last of these
            // seven.
            rightPanel.Controls.SetChildIndex(displayedMeasurements, 0);
            rightPanel.Controls.SetChildIndex(splitter3, 0);
            rightPanel.Controls.SetChildIndex(orbit, 0);
            rightPanel.Controls.SetChildIndex(splitter4, 0);
            rightPanel.Controls.SetChildIndex(orbitReadout, 0);
            rightPanel.Controls.SetChildIndex(labelHarmo, 0);
            rightPanel.Controls.SetChildIndex(comboBoxHarmonic, 0);
            rightPanel.ResumeLayout(false);

            comboBoxHarmonic.ComboEnabled = false;
            // Live capture can be started from the toolbar only under an OEM or full license.
            plotToolBar.EnableCaptureLiveDataCommand(AnaLightLicense.Instance.IsOemLicense() || AnaLightLicense.Instance.IsFullLicense());
        }

        protected override void OnLoad(EventArgs e)
        {
            // Only asks the plot model to recompute chart bounds when the control loads.
            Settings.raisePlotModelChanged(PlotModel.plotCommands.UpdateChartBounds);
        }

       
        protected override void Dispose(bool disposing)
        {
            // Capture is stopped first so the dataset stops raising Changed into a control that is
            // being torn down.
            StopCapture();

            // The removal query is sent only when an onlineDut was given and the X channel is
            // loaded; its parameters are the X key, the onlineDut key and a callback that removes
            // a node from the view info and from the online detectors.
            if (onlineDut != null && xEleProvider != null && xEleProvider.IsLoaded)
            {
                List<object> parList = new List<object> { xEleProvider.element.PlotKey, onlineDut.PlotKey, new Action<NodeKey>(plot =>
                                                                                                                                 {
                                                                                                                                     ViewInfoHelper.RemoveElement(plot);
                                                                                                                                     OnlineDetectors.Instance.RemoveElementFromDetector(plot.ToString());
                                                                                                                                 })};
                ServerQuery query = new ServerQuery(ConnectionQueryType.ConfigServer, ServerQueryAction.Remove, parList);
                // The query goes to the server named in the X element's plot key.
                DataModelSubsystem.ConnectionService.SendQuery<SetupHelpers.VerifyContainer>(xEleProvider.element.PlotKey.Server, query);
            }
            if (xEleProvider != null)
            {
                // Both providers are unregistered so tree changes no longer reach
                // ITreeElementChanged after disposal.
                xEleProvider.Unregister();
            }
            if (yEleProvider != null)
            {
                yEleProvider.Unregister();
            }
            base.Dispose(disposing);
        }

        protected override void PlotModelChanged(PlotModel.plotCommands cmd)
        {
            // Base handling runs first; only the online start and stop commands are handled here,
            // and starting also shows the license expiry date.
            base.PlotModelChanged(cmd);
            switch (cmd)
            {
                case PlotModel.plotCommands.OnlineDataStart:
                    AnaLightLicense.Instance.ShowExpiryDate();
                    StartCapture();
                    break;
                case PlotModel.plotCommands.OnlineDataStop:
                    StopCapture();
                    break;
            }
        }

        protected override void TreeElement_Changed(object sender, EventArgs e)
        {
            // Any change of the tree element triggers a full redraw.
            showData();
        }

        public override Size GetDefaultSize()
        {
            return new Size(plotdefaultWidth, onlineOrbitDefaultHeight);
        }

        protected void StartCapture()
        {
            // When the setup is invalid, CanStartCapture has already put the reason into the
            // title, and the model's CaptureLiveData flag is set back to false.
            if (CanStartCapture)
            {
                // Each start builds a new dataset from the current X and Y elements and onlineDut;
                // its Changed event then drives every redraw.
                orbitDataSet = new OrbitDataset(xEleProvider.element, yEleProvider.element, onlineDut);
                if (orbitDataSet != null)
                {
                    orbitDataSet.StartAquisition();
                    orbitDataSet.Changed += OrbitDataSetChanged;
                }
            }
            else
            {
                Settings.AnalyzerLightPlotModel.CaptureLiveData = false;
            }
        }

        private void OrbitDataSetChanged(object sender, EventArgs e)
        {
            // The latest collection is pushed into dataRequest first, because showData draws from
            // plotArray rather than from the dataset.
            RequestDataFromModel();
            showData();
        }

        private void StopCapture()
        {
            // The dataset is stopped but kept, so RequestDataFromModel can still read its last
            // collections after capture ends.
            if (orbitDataSet != null)
            {
                orbitDataSet.Stop();
            }
        }

        protected override void createSelectorData()
        {
            // Selector data for this view is the same live data request.
            RequestDataFromModel();
        }

        internal override void RequestDataFromModel()
        {
            // Does nothing until a dataset exists.
            if (orbitDataSet != null)
            {
                var tempDut = orbitDataSet.GetDutElement();
                var elementProvider = new ViewObjectTreeElementProvider(tempDut);
                var temp = new ShowMeasurement(tempDut);

                // Combo index 0 fetches collection 1 (first harmonic); any other index fetches
                // collection 2, so ComboIndex 1 gives GetDutCollection(2).
                var dut = orbitDataSet.GetDutCollection((comboBoxHarmonic.ComboIndex == 0) ? 1 : 2);
                var pTime = new DualTime(dut);
                // LastMeas holds the collection's time, which the cursor readout later turns into
                // a date through UnixTime.ToDateTime.
                Settings.LastMeas = dut.Time;

                // The key uses index 0 and the measurement type of the dataset's element.
                var key = new PlotKey(elementProvider.element, 0, elementProvider.element.Id.Measurement.Type);
                dataRequest.ShowOnlineData(temp, pTime, key);

                var duts = new[] { dut };
                // The single collection is wrapped in a DutCollection whose start and end are both
                // the current time, then reported as new online data for tempDut.
                var dc = new DutCollection(tempDut.PlotKey, DateTime.Now, DateTime.Now, duts);

                dataRequest.GotNewOnlineDut(tempDut, dc);
            }
        }

        protected override void showData()
        {
            // The whole redraw is wrapped so any exception is logged as a warning instead of
            // escaping the event that called it.
            try
            {
                // Refreshes orbit physics from the dataset's first-order amplitudes before
                // drawing.
                InitializePlotSetup();
                IuiCursor last;
                // The key cursor is remembered so it can be made the key cursor again after the
                // cursor is rebuilt below.
                last = cursorMaster.KeyCursor;
                if (userDisplay != null)
                    userDisplay.CursorRemove("cursor");

                IDictionaryEnumerator enumerator = plotArray.GetEnumerator();
                // Only the first plotArray entry is drawn; if the array is empty the method
                // returns with the old cursor already removed from the display.
                if (!enumerator.MoveNext())
                {
                    return;
                }
                userDisplay = orbitData.Show(ChartDriver, ((ScalarPlot)enumerator.Value).Data,
                    dataRequest.GetDitListData(((ScalarPlot)enumerator.Value).Data));

                // Trigger points, direction and speed are set only when the plot data is a
                // DualTime.
                var temp = ((ScalarPlot) enumerator.Value).Data as DualTime;
                if (temp != null)
                {
                    ((Orbit) orbitDriver).ClearAllTriggerPoints(userDisplay.XAxis.PlotPoints, 0, CompassColor.C1);
                    // Trigger points and revolution direction cover the whole X axis, from index 0
                    // to PlotPoints - 1, so 1024 plot points give 0 to 1023.
                    orbitDriver.SetOrbitTriggerPoints(temp.GetTriggerPoints(), 0, 0, userDisplay.XAxis.PlotPoints - 1);
                    orbitDriver.SetOrbitRevolutionDirection(temp.GetTriggerPoints(), 0, 0,
                        userDisplay.XAxis.PlotPoints - 1);
                    // Speed, maximum speed and timestamp for the readout come from the DualTime.
                    orbitReadout.SetSpeedAndTime(temp.Rpm, temp.MaxRpm, temp.LastTimeStamp, temp.LastTimeStamp);
                }
                // The cursor is re-created on every redraw because it is bound to the X axis of
                // the newly created display.
                if (uicursor != null)
                {
                    cursorMaster.RemoveCursor("cursor");
                }
                uicursor = new UISingleCursor(chart, orbitReadout, userDisplay.XAxis);
                cursorMaster.AddCursor("cursor", uicursor);
                // The saved CursorXValue is converted to an index on the new axis, so the cursor
                // keeps its position across redraws.
                ICursor curs = new SingleCursor(uicursor, userDisplay.GetXIndexFromValue(Settings.CursorXValue));
                userDisplay.CursorAdd("cursor", curs, ICursor_CursorChanged);
                curs.Refresh(userDisplay.GetXIndexFromValue(Settings.CursorXValue), true);
                if (last != null)
                {
                    // The key cursor is looked up by name, because the old cursor object was
                    // replaced.
                    cursorMaster.KeyCursor = cursorMaster.GetCursor(last.Name);
                }

                orbit.PerformLayout(orbit, "Bounds");
                
            }
            catch(Exception ex)
            {
                log.Warn("Caught this while updating display: " + ex);
            }
        }

        protected override void Chart_KeyUp(object sender, KeyEventArgs e)
        {
            // F5 is ignored here; every other key goes to the base handler.
            if (e.KeyCode != Keys.F5)
            {
                base.Chart_KeyUp(sender, e);
            }
        }

        protected override void DoICursor_CursorChanged(object sender, CursorEventArgs e)
        {
            // Row 0 of the readout gets position, speed and time; each overlay value gets one row
            // after it.
            if (plotArray.Count > 0)
            {
                string newVal;
                // Detected by exact comparison with the localized out-of-range text; in that case
                // only that text is shown, prefixed by a space.
                if (e.PositionValue == TextRepository.Instance.GetText("Plot.OutOfRange.Text"))
                {
                    newVal = " " + e.PositionValue;
                }
                else
                {
                    // The RPM label is available only from a DualTimeDisplay; other displays leave
                    // it blank.
                    string rpmLabel = userDisplay is DualTimeDisplay ?
                                      ((DualTimeDisplay)userDisplay).GetRPMLabel(0) : string.Empty;

                    // The placeholders are ordered differently from the arguments: {5}, the tacho
                    // unit, prints before {4}, the measurement date, so the second line reads
                    // label, unit, "@" and date.
                    newVal = string.Format("{0}: {1} {2}\r\n{3} {5} @\t {4}\t",
                                           userDisplay.XAxis.PhysicalParameter,
                                           e.PositionValue,
                                           userDisplay.XAxis.UnitText,
                                           rpmLabel, UnixTime.ToDateTime(Settings.LastMeas),
                                           orbitDataSet != null ? (object)orbitDataSet.GetConnectedTachoUnit() : string.Empty);
                }
                ((ICursor)sender).WriteLine(Color.White, 0, newVal);
                // Only positive positions are saved, so a position of zero or below never
                // overwrites the stored cursor value.
                if (e.Position > 0)
                {
                    Settings.CursorXValue = e.Position;
                }
                int nextRow = 1;

                // Overlay values are written in their sorted order, starting at row 1.
                SortedList overlayVals = userDisplay.GetOverlayValues(e.Position);
                for (int k = 0; k < overlayVals.Count; k++)
                {
                    ((ICursor)sender).WriteLine(((CursorString)overlayVals.GetByIndex(k)).col, nextRow++, ((CursorString)overlayVals.GetByIndex(k)).text);
                }
                // The orbit crosshair follows the cursor, using the index of the same position on
                // the X axis.
                orbitDriver.SetCrosshairCursor(userDisplay.GetXIndexFromValue(e.Position));
            }
        }

        protected override void treeElementDropped(object sender, DragEventArgs e)
        {
            ITreeElement element = extractMeasurementFromDrop(e);
            // A dropped element always goes through AddChannelToMeasurement and so replaces the Y
            // channel.
            AddChannelToMeasurement(element);
        }

        protected override void CreateXplorerContextMenuEntries()
        {
            base.CreateXplorerContextMenuEntries();
            // The export entry is created here and added to the menu in
            // AddItemsPlotXplorerContextMenu, so it exists before it is added.
            onlineOrbitDataExport = new ToolStripMenuItemEx(TextRepository.Instance.GetText("Plot.DataExport.Text"), ExportPlotData);
        }

        protected override void AddItemsPlotXplorerContextMenu()
        {
            base.AddItemsPlotXplorerContextMenu();
            plotXplorerContextMenuStrip.Items.Add(onlineOrbitDataExport);
        }

        protected override void PlotXplorerContextMenuStrip_Opening(object sender, CancelEventArgs e)
        {
            // Every item is hidden first, and only the entries that apply are shown again below.
            foreach (ToolStripMenuItemEx item in plotXplorerContextMenuStrip.Items)
            {
                item.Available = false;
            }

            var hasLicense = AnaLightLicense.Instance.IsOemLicense() || AnaLightLicense.Instance.IsFullLicense();
            // The display must exist and its X range must not be effectively zero.
            var validXAxisRange = userDisplay != null && Math.Abs(userDisplay.XFrom - userDisplay.XTo) > 5e-323;
            // Export needs a click on the plot area, an OEM or full license, a usable X range and
            // no running capture.
            if (mouseHitPlotArea & hasLicense & validXAxisRange && !Settings.AnalyzerLightPlotModel.CaptureLiveData)
            {
                onlineOrbitDataExport.Available = true;
            }

            if (mouseHitAxis != null)
            {
                // Manual scaling is offered only for a vertical axis that allows it and only while
                // capture is off; the hit axis is kept in chartAxis for the scaling menu.
                if (!mouseHitAxis.Horizontal && isManualScalable(mouseHitAxis))
                {
                    if (!Settings.AnalyzerLightPlotModel.CaptureLiveData)
                    {
                            chartAxis = mouseHitAxis;
                            yAxisScalingMenu.Available = true;
                    }
                }
            }
            // Rotation setup is shown only when the orbit chart was hit, and it is enabled only
            // when both channels are loaded.
            orbitDirectionSetup.Available = MouseHitOrbitChart;
            orbitDirectionSetup.Enabled = xEleProvider != null && xEleProvider.IsLoaded && yEleProvider != null &&
                                          yEleProvider.IsLoaded;
            e.Cancel = CancelXplorerContextMenuOpening();
        }

        private void OrbitPlotRotationSetup(object sender, EventArgs e)
        {
            // A dataset is built if none exists, so the sensor amplitudes can be read even when
            // capture never ran.
            if (orbitDataSet == null)
            {
                orbitDataSet = new OrbitDataset(xEleProvider.element, yEleProvider.element, onlineDut);
            }
            orbitPhysicals.StartInitializationForOnlineOrbit(orbitDataSet.XAmp1, orbitDataSet.YAmp1);
            // The plot is rotated by the sensor angles computed after physics initialization.
            RotatePlot(orbitData.OrbitSensorAngles);
        }

        public override string PlotTitle
        {
            get
            {
                return TextRepository.Instance.GetText("Plot.OnlineOrbitXplorer.Text");
            }
        }

        protected override string getXAxisTip(Axis chartAx)
        {
            // The X axis and the main plot show no tooltips, while Y channel tips use the shared
            // channel tip.
            return string.Empty;
        }

        protected override string getYChannelTip(ITreeElement measurement)
        {
            return getChannelTip(measurement);
        }

        protected override void mainPlot_GetTip(object sender, GetTipEventArgs e)
        {
            e.Text = string.Empty;
        }

        protected override void ComboBoxHarmoSelectedIndexChanged(object sender, EventArgs e)
        {
            var enumerator = plotArray.GetEnumerator();
            // The harmonic is chosen by comparing the selected text with the first-harmonic text;
            // any other text, empty included, selects Second.
            if (comboBoxHarmonic.ComboText == TextRepository.Instance.GetText("Plot.OnlineOrbitXplorer.1stHarmo.Text"))
            {
                Settings.AnalyzerLightPlotModel.Harmonic = AnalyzerLightPlotModel.Harmonics.First;
            }
            else
            {
                Settings.AnalyzerLightPlotModel.Harmonic = AnalyzerLightPlotModel.Harmonics.Second;
            }
            // While capture runs, the next dataset change redraws with the new harmonic; otherwise
            // the first plot's data is replaced by an EmptyCollection and redrawn at once.
            if (!Settings.AnalyzerLightPlotModel.CaptureLiveData && enumerator.MoveNext())
            {
                var scalarPlot = enumerator.Value as ScalarPlot;
                scalarPlot.Data = new EmptyCollection();
                showData();
            }
        }

        /// <summary>
        /// The new element always replaces the Y provider, even when it is not loaded; the old
        /// provider is unregistered first.
        /// </summary>
        private void AddChannelToMeasurement(ITreeElement ele)
        {
            if (yEleProvider != null)
            {
                yEleProvider.Unregister();
            }
            yEleProvider = new ViewObjectTreeElementProvider(ele);
            yEleProvider.Register(ITreeElementChanged);
            // Both validators are built up front; the second harmonic is offered only when both
            // channels pass BothOrderValid.
            var orbit_elementValidatorX = new OrbitElementValidator(xEleProvider.element);
            var orbit_elementValidatorY = new OrbitElementValidator(yEleProvider.element);
            if (xEleProvider != null && xEleProvider.IsLoaded && yEleProvider != null && yEleProvider.IsLoaded)
            {
                // A dataset from the previous pair is detached from Changed, capture is switched
                // off in the model and the reference is dropped, so the next start builds a
                // dataset for the new pair.
                if (orbitDataSet != null)
                {
                    orbitDataSet.Changed -= OrbitDataSetChanged;
                    if (Settings.AnalyzerLightPlotModel.CaptureLiveData)
                    {
                        Settings.AnalyzerLightPlotModel.CaptureLiveData = false;
                    }
                    orbitDataSet = null;
                }
                comboBoxHarmonic.Clear();
                if (orbit_elementValidatorX.BothOrderValid() && orbit_elementValidatorY.BothOrderValid())
                {
                    comboBoxHarmonic.AddRangItems(harmos);
                }
                else
                {
                    comboBoxHarmonic.AddRangItems(new []{ harmos[0] });
                }
                // Harmonic enum values start at 1 for First, so subtracting 1 gives the combo
                // index; with only the first harmonic offered, index 0 is used.
                comboBoxHarmonic.ComboIndex = (orbit_elementValidatorX.BothOrderValid() && orbit_elementValidatorY.BothOrderValid())
                    ? (int)Settings.AnalyzerLightPlotModel.Harmonic - 1 : 0;
                // The combo is usable only under an OEM or full license.
                comboBoxHarmonic.ComboEnabled = AnaLightLicense.Instance.IsOemLicense() || AnaLightLicense.Instance.IsFullLicense();
                //remove otherwise add
                if (Settings.ShowMeasurements.Length > 1)
                {
                    // ShowMeasurements[1] is the Y slot: any existing entry there is removed
                    // before the new Y measurement is added.
                    Settings.RemoveShowMeasurement(Settings.ShowMeasurements[1]);
                }
                Settings.AddShowMeasurement(new ShowMeasurement(yEleProvider.element));
            }
            // Chart bounds are updated even when a channel is not loaded and nothing above
            // changed.
            Settings.raisePlotModelChanged(PlotModel.plotCommands.UpdateChartBounds);
        }

        private void InitializePlotSetup()
        {
            // Skipped while no dataset exists, leaving the physics as they are.
            if (orbitDataSet != null)
            {
                orbitPhysicals.StartInitializationForOnlineOrbit(orbitDataSet.XAmp1, orbitDataSet.YAmp1);
            }
        }

        private void ExportPlotData(object sender, EventArgs e)
        {
            // Exports what is currently shown, from plotArray and the current display.
            OnlineDataExport.OnlineDataExportScalar(plotArray, userDisplay, dataRequest, Settings);
        }

        protected override void NewMeas()
        {/*No Operation*/}

        protected override bool isSupportedMeasurement(ITreeElement element)
        {
            // An element is accepted when it passes first-order validation and its first-order
            // amplitude unit matches the X channel's.
            var validator = new OrbitElementValidator(element);
            return validator.FirstOrderValid() && AreBothMeasurementUnitsEqual(element);
        }

        private bool CanStartCapture
        {
            // Checks run in order: both providers exist and are loaded, both have online orbit and
            // Bode data, and both are online. The first failure writes its reason into the title
            // and returns false, so a loaded but offline Y channel shows the offline text.
            get
            {
                if (xEleProvider == null || yEleProvider == null
                    || !xEleProvider.IsLoaded || !yEleProvider.IsLoaded)
                {
                    SetMainPlotTitle(0, TextRepository.Instance.GetText("Plot.SetupInvalid.Text"));
                    return false;
                }
                if (!OnlineMeasurementSetup.HasOnlineOrbitAndBode(xEleProvider.element.PlotKey)
                    || !OnlineMeasurementSetup.HasOnlineOrbitAndBode(yEleProvider.element.PlotKey))
                {
                    SetMainPlotTitle(0, TextRepository.Instance.GetText("Plot.SetupInvalid.Text"));
                    return false;
                }
                if (!OnlineMeasurementSetup.IsOnline(xEleProvider.element.PlotKey)
                    || !OnlineMeasurementSetup.IsOnline(yEleProvider.element.PlotKey))
                {
                    SetMainPlotTitle(0, TextRepository.Instance.GetText("Plot.SMOffline.Text"));
                    return false;
                }
                return true;
            }
        }

        private bool AreBothMeasurementUnitsEqual(ITreeElement element)
        {
            // Compares the physical unit of the X channel's first-order amplitude with that of the
            // candidate element; ForceUpdate runs on both providers before Physicals is read.
            var elementProvider1 = new PhysicalsProvider(OnlineMeasurementSetup.GetFirstOrderAmplitude(xEleProvider.element.PlotKey));
            var elementProvider2 = new PhysicalsProvider(OnlineMeasurementSetup.GetFirstOrderAmplitude(element.PlotKey));
            elementProvider1.ForceUpdate();
            elementProvider2.ForceUpdate();
            return elementProvider1.Physicals.Unit == elementProvider2.Physicals.Unit;
        }

        private void SetMainPlotTitle(int index, string text)
        {
            // Each call creates a new font and applies black, top-left title settings to title
            // slot 1, then writes the text into the given slot; every caller here passes 0.
            Font titleFont = new Font("Tahoma", 8F);
            TitleSettings titleSettings = new TitleSettings(titleFont, Color.FromKnownColor(KnownColor.Black), DockArea.Top, StringAlignment.Near, StringAlignment.Near);
            ChartDriver.SetTitleSettings(1, titleSettings);
            ChartDriver.SetPlotTitle(index, text);
        }

        private void ITreeElementChanged(object sender, EventArgs e)
        {
            if (sender is ViewObjectTreeElementProvider)
            {
                var vo = sender as ViewObjectTreeElementProvider; 

                // Shown measurements are matched to the changed provider's element by the text of
                // their plot keys; if none matches, nothing is updated.
                var sm = Settings.ShowMeasurements.FirstOrDefault(s => s.Measurement.PlotKey.ToString() == vo.element.PlotKey.ToString());
                if (sm != null)
                {
                    // The matching entry takes the updated element, and chart bounds are
                    // recomputed.
                    sm.Measurement = vo.element;
                    Settings.raisePlotModelChanged(PlotModel.plotCommands.UpdateChartBounds);
                }
            }
        }

    }
}
