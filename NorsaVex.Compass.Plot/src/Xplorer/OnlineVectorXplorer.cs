/*
 * Shows live first-order amplitude and phase of an online measurement, with the connected tacho as
 * the selector measurement. The constructor finds the tacho, phase and amplitude elements, creates
 * one OnlineDataCollector per element keyed by its PlotKey, and registers change providers for
 * phase and amplitude. On Connect2Meas, StartCapturing checks CanStartCapture and then NewMeas
 * starts each collector and registers a LastMeasurementProvider on the selector. Each new selector
 * value recentres the time window if needed, requests data for every shown measurement and
 * redraws. Disconnect4Meas and Dispose unregister the collectors and providers again.
 */
#region Using directives
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ChartFX.WinForms;
using ChartFX.WinForms.Adornments;
using System.Xml.Serialization;
using log4net;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.DataCollector;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
#endregion

namespace NorsaVex.Compass.Plot.Xplorer
{
	public class OnlineVectorXplorer : VectorXplorer
	{
		/// <summary>
		/// Keyed by element PlotKey. RequestShowMeasurementData and LastMeasValueChanged index it
		/// directly, so a measurement whose key was never added here makes the lookup throw
		/// KeyNotFoundException.
		/// </summary>
		private readonly Dictionary<NodeKey, DataModel.Plot.OnlineDataCollector> onlineData = new Dictionary<NodeKey, DataModel.Plot.OnlineDataCollector>();
		/// <summary>
		/// Created lazily by NewMeas and reused by later captures. StopCapturing unregisters it
		/// without discarding it.
		/// </summary>
		private LastMeasurementProvider lastSelectorMeasurementValue;				
		private DataModel.ViewObjectTreeElementProvider amplitudeElementProvider;
		private DataModel.ViewObjectTreeElementProvider phaseElementProvider;

		private ToolStripMenuItemEx onlineVectorDataExportItemEx;

		/// <summary>
		/// Server of the plotted element, passed to LastMeasurementProvider.PushAll when capture
		/// starts.
		/// </summary>
		private string server;

		private const int onlineBodeDefaultHeight = 470; 

		/// <summary>
		/// The base explorer receives the first-order amplitude element of the key, not the element
		/// passed in.
		/// </summary>
		public OnlineVectorXplorer(PlotModel settings, DataModel.ITreeElement element) : base(settings, GridDataConverters.OnlineMeasurementSetup.GetFirstOrderAmplitude(element.PlotKey))
		{
            DataModel.ITreeElement tachoElement = GridDataConverters.OnlineMeasurementSetup.GetConnectedTacho(element.PlotKey);

			server = element.PlotKey.Server;

			// Without a tacho, no collectors are created and neither phase nor amplitude is wired
			// up.
			if (tachoElement != null)
			{
				DataModel.Plot.OnlineDataCollector tachoOnlineData = new DataModel.Plot.OnlineDataCollector(tachoElement.PlotKey);
                onlineData.Add(tachoElement.PlotKey, tachoOnlineData);

                new DataModel.PhysicalsProvider(tachoElement).ForceUpdate();

                DataModel.ITreeElement firstOrderPhaseElement = GridDataConverters.OnlineMeasurementSetup.GetFirstOrderPhase(element.PlotKey);
                if (firstOrderPhaseElement != null)
				{
                    new DataModel.PhysicalsProvider(firstOrderPhaseElement).ForceUpdate(); 

                    // The tacho becomes the selector measurement only when a phase element exists
                    // as well.
                    Settings.SelectorMeasurement = new DataModel.Plot.SelectorMeasurement(tachoElement);

					this.SetMainPlotTitle(0, TextRepository.Instance.GetText("Plot.OnlineVectorXplorer.AssocitedTacho.Text") +
												Settings.SelectorMeasurement.TextID);
                    
                    // Phase is added as a shown measurement here. CanStartCapture later requires
                    // exactly two shown measurements.
                    Settings.AddShowMeasurement(new DataModel.Plot.ShowMeasurement(firstOrderPhaseElement));

                    DataModel.Plot.OnlineDataCollector phaseOnlineData = new DataModel.Plot.OnlineDataCollector(firstOrderPhaseElement.PlotKey);
                    onlineData.Add(firstOrderPhaseElement.PlotKey, phaseOnlineData);

                    phaseElementProvider = new DataModel.ViewObjectTreeElementProvider(firstOrderPhaseElement);
					phaseElementProvider.Register(new EventHandler(ITreeElementChanged));
				}
				
				DataModel.ITreeElement firstOrderAmplitudeElement = GridDataConverters.OnlineMeasurementSetup.GetFirstOrderAmplitude(element.PlotKey);

                if (firstOrderAmplitudeElement != null)
				{
                    new DataModel.PhysicalsProvider(firstOrderAmplitudeElement).ForceUpdate();

                    DataModel.Plot.OnlineDataCollector amplitudeOnlineData = new DataModel.Plot.OnlineDataCollector(firstOrderAmplitudeElement.PlotKey);
                    onlineData.Add(firstOrderAmplitudeElement.PlotKey, amplitudeOnlineData);

					amplitudeElementProvider = new DataModel.ViewObjectTreeElementProvider(firstOrderAmplitudeElement);
					amplitudeElementProvider.Register(new EventHandler(ITreeElementChanged));
				}
			}

			this.InitLocal();
		}

		private void InitLocal()
		{
			selectorPlot.Visible = false;
			Panel2.Visible = false;
			splitter1.Visible = false;

			// Detaches the drag handlers from the chart, the auxiliary area and the measurement
			// list, so tree elements dropped there are ignored.
			chart.DragEnter -= this.treeElementDragEnter;
			chart.DragDrop -= this.treeElementDropped;
			auxiliary.DragEnter -= this.treeElementDragEnter;
			auxiliary.DragDrop -= this.treeElementDropped;
			displayedMeasurements.ListViewDisplayedMeasurements.DragEnter -= this.treeElementDragEnter;
			displayedMeasurements.ListViewDisplayedMeasurements.DragDrop -= this.treeElementDropped;

			displayedMeasurements.contextMenuStrip.Items.Clear();
			displayedMeasurements.contextMenuStrip.Opening -= this.ContextMenuStripOpening;

			for(int i=0; i<Settings.ShowMeasurements.Length; i++)
				Settings.ShowMeasurements[i].ShowAlarmLimits = false;

			Settings.VsMode = DataModel.Plot.PlotModel.VsModes.Time;
            Settings.KeepDelta = false;

			// Live capture can only be switched on with a full or OEM license.
			plotToolBar.EnableCaptureLiveDataCommand(AnaLightLicense.Instance.IsFullLicense() || AnaLightLicense.Instance.IsOemLicense());
		}

		protected override void OnLoad(EventArgs e)
		{
			// Raises the combined flags PDefault | PDisplayedMeasurementsPreset. In
			// PlotModelChanged this value matches no case, so it passes on to the base.
			Settings.raisePlotModelChanged(PlotModel.plotCommands.PDefault | PlotModel.plotCommands.PDisplayedMeasurementsPreset);
		}

		protected override void Dispose(bool disposing)
		{
			// Collectors and the selector provider are unregistered before the tree element
			// providers and the base are disposed.
			StopCapturing();

			if (phaseElementProvider != null) phaseElementProvider.Unregister();
			if (amplitudeElementProvider != null) amplitudeElementProvider.Unregister();

			base.Dispose(disposing);
		}

		/// <summary>
		/// Periodic refresh is suppressed. Redraws are driven by LastMeasValueChanged instead.
		/// </summary>
		protected override void sceduler_Tick(object sender, EventArgs e)
		{
			// Don't do anything
		}
	
		protected override void PlotModelChanged(PlotModel.plotCommands cmd)
		{
            switch (cmd)
			{
				case PlotModel.plotCommands.Connect2Meas:
					AnaLightLicense.Instance.ShowExpiryDate();
					StartCapturing();
					break;
				case PlotModel.plotCommands.Disconnect4Meas:
					StopCapturing();
					break;
				// The early return applies only when cmd is exactly PDefault. Combined values such
				// as PDefault | PDisplayedMeasurementsPreset fall through to
				// base.PlotModelChanged.
				case PlotModel.plotCommands.PDefault:
					// Don't do anything - target Settings.ShowMeasurements and Settings.selectorMeasurement not loaded yet
					return;
			}

			base.PlotModelChanged(cmd);
		}

		public override Size GetDefaultSize()
		{
			return new Size(plotdefaultWidth, onlineBodeDefaultHeight);
		}
				
		private void StartCapturing()
		{
			// CanStartCapture also writes an error text into the plot title when it fails.
			if (CanStartCapture)
			{
				NewMeas();
			}
			else
			{
				// Clears the live-capture flag when the setup check fails.
				Settings.AnalyzerLightPlotModel.CaptureLiveData = false;
			}
		}

		private void StopCapturing()
		{
			// Only unregisters. The collectors stay in onlineData, so a later NewMeas can start
			// them again.
			if (lastSelectorMeasurementValue != null)
				lastSelectorMeasurementValue.Unregister();

			foreach (DataModel.Plot.OnlineDataCollector collector in onlineData.Values)
				collector.Unregister();
		}

		private void PerformOnlineData()
		{
			// The array index becomes the display number in the PlotKey built by
			// RequestShowMeasurementData.
			for (int i = 0; i < Settings.ShowMeasurements.Length; i++)
            {
                DataModel.Plot.ShowMeasurement curShowMeasurement = Settings.ShowMeasurements[i];

				if (curShowMeasurement != null)
                {
					RequestShowMeasurementData(curShowMeasurement, i);
                }
			}
		}

		internal void RequestShowMeasurementData(DataModel.Plot.ShowMeasurement curShowMeasurement, int displayNumber)
		{
            // refresh element
            DataModel.ViewObjectTreeElementProvider elementProvider = new DataModel.ViewObjectTreeElementProvider(curShowMeasurement.Measurement);
            curShowMeasurement.Measurement = elementProvider.element;

			PlotKey plotKey = new PlotKey(elementProvider.element, displayNumber, elementProvider.element.Id.Measurement.Type);

			// The collector is looked up by the refreshed element's PlotKey.
			dataRequest.ShowOnlineData(curShowMeasurement, onlineData[curShowMeasurement.Measurement.PlotKey].GetDataCollection(), plotKey);
		}

		/// <summary>
		/// Centres a four-hour window on oddTime. For example, 10:00 gives a window of 08:00 to
		/// 12:00, and the span shown is end minus start in UnixTime units.
		/// </summary>
		private void AdjustOddTimeSettings(DateTime oddTime)
		{
			// Adjust selector settings, so oddTime is within limits
			Settings.SelectorEndTime = oddTime + TimeSpan.FromHours(2);
			Settings.SelectorStartTime = oddTime - TimeSpan.FromHours(2);

			Settings.LastMeas = UnixTime.FromDateTime(oddTime);
			selectorPlot.UpdateTimeSpanValue(UnixTime.FromDateTime(Settings.SelectorEndTime) - UnixTime.FromDateTime(Settings.SelectorStartTime));
		}

		/// <summary>
		/// Same four-hour window as AdjustOddTimeSettings, centred on the current time.
		/// </summary>
		protected override void NewMeas()
		{
			Settings.SelectorEndTime = DateTime.Now + TimeSpan.FromHours(2);
			Settings.SelectorStartTime = DateTime.Now - TimeSpan.FromHours(2);

			Settings.LastMeas = UnixTime.FromDateTime(DateTime.Now);
			selectorPlot.UpdateTimeSpanValue(UnixTime.FromDateTime(Settings.SelectorEndTime)
												- UnixTime.FromDateTime(Settings.SelectorStartTime));

			if (Settings.SelectorMeasurement.IsLoaded)
			{
				foreach (DataModel.Plot.OnlineDataCollector collector in onlineData.Values)
					collector.StartCapture();

				// Reused across captures, so only one provider exists per explorer.
				if (lastSelectorMeasurementValue == null)
					lastSelectorMeasurementValue = new LastMeasurementProvider(Settings.SelectorMeasurement.Measurement);

				lastSelectorMeasurementValue.Register(new EventHandler(this.LastMeasValueChanged));

                LastMeasurementProvider.PushAll(server);
			}
			else
			{
				Settings.SelectorMeasurement.Changed += LastMeas_element_Changed;
			}

			this.showData();
		}

		private void LastMeasValueChanged(object sender, EventArgs e)
		{
			// The handler unregisters itself while it updates the selector and the plots, and
			// registers again at the end.
			lastSelectorMeasurementValue.Unregister();

			// A time value that converts to zero Unix time or less skips the selector update, but
			// data is still requested and shown.
			if (UnixTime.FromDateTime(lastSelectorMeasurementValue.TimeValue) > 0)
			{
				// A value outside the current window recentres it. For example, a value at 15:00
				// with a 08:00–12:00 window gives 13:00–17:00.
				if (lastSelectorMeasurementValue.TimeValue > Settings.SelectorEndTime ||
					lastSelectorMeasurementValue.TimeValue < Settings.SelectorStartTime)
					AdjustOddTimeSettings(lastSelectorMeasurementValue.TimeValue);

				plotData = onlineData[Settings.SelectorMeasurement.Measurement.PlotKey].GetDataCollection();

				selectorPlot.UpdateSelectorPlot(plotData, lastSelectorMeasurementValue.TimeValue);

				// Reset delta range to have plot fully zoomed out at first
				selectorPlot.ResetDeltaRange(true);

				selectorPlot.UpdateTimeSpanValue(UnixTime.FromDateTime(Settings.SelectorEndTime) -
					UnixTime.FromDateTime(Settings.SelectorStartTime));
			}

			PerformOnlineData();	
			this.showData();
			lastSelectorMeasurementValue.Register(new EventHandler(this.LastMeasValueChanged));
		}

		/// <summary>
		/// Matches shown measurements by the string form of the PlotKey, replaces the element with
		/// the updated one and asks for a full redraw.
		/// </summary>
		private void ITreeElementChanged(object sender, EventArgs e)
		{
			if (sender is DataModel.ViewObjectTreeElementProvider)
			{
                DataModel.ViewObjectTreeElementProvider vo = sender as DataModel.ViewObjectTreeElementProvider;

				DataModel.Plot.ShowMeasurement sm =
					Settings.ShowMeasurements.FirstOrDefault(s => s.Measurement.PlotKey.ToString() == vo.element.PlotKey.ToString());

				if (sm != null) sm.Measurement = vo.element;

				Settings.raisePlotModelChanged(PlotModel.plotCommands.PDefault | PlotModel.plotCommands.PDisplayedMeasurementsPreset);
			}
		}

		protected override void showData()
		{
			// Does nothing while the resource manager disallows updates.
			if (!ressourceManager.UpdateAllowed)
				return;

			try
			{
				// The key cursor is remembered before the cursors are rebuilt, and is restored by
				// name afterwards.
				IuiCursor keyCursor = this.cursorMaster.KeyCursor;

				if (userDisplay != null)
					userDisplay.CursorRemove("cursor");

				// user display
				userDisplay = profiledata.Show(ChartDriver, selectorPlot.GetSelection());

				// cursor
				if (uicursor != null)
					this.cursorMaster.RemoveCursor("cursor");

				// The single cursor named "cursor" is recreated on each redraw because the user
				// display and its X axis are rebuilt.
				uicursor = new Plot.PlotCursor.UISingleCursor(chart, this.readOut, userDisplay.XAxis);
				this.cursorMaster.AddCursor("cursor", uicursor);

                ICursor cursor = new Plot.PlotCursor.SingleCursor(
                                                    uicursor, userDisplay.GetXIndexFromValue(Settings.CursorXValue));

                userDisplay.CursorAdd("cursor", cursor,
                                      new CursorEventHandler(ICursor_CursorChanged));

                // Places the cursor at the stored X value, converted to an index of the new
                // display.
                cursor.Refresh(userDisplay.GetXIndexFromValue(Settings.CursorXValue), true);

				if (keyCursor != null) {
					this.cursorMaster.KeyCursor = this.cursorMaster.GetCursor(keyCursor.Name);
				}

				auxiliary.PerformLayout(auxiliary, "Bounds");
			}
			catch (Exception e)
			{
				// Any failure while redrawing is only logged as a warning, so a broken update
				// leaves the previous display in place.
				log.Warn("Caught this while updating display: " + e);
			}
		}

		protected override void Chart_KeyUp(object sender, KeyEventArgs e)
		{
			// In OnlineVectorXplorer there is no reload, but capturing
			if (e.KeyCode != System.Windows.Forms.Keys.F5)
			{
				base.Chart_KeyUp(sender, e);
			}
		}

		protected override void treeElementDropped(object sender, DragEventArgs e)
		{
			// Existing measurements of the same type are removed first. A vector magnitude is then
			// inserted at index 0 and a vector phase is appended, so index 0 stays the magnitude
			// that CanStartCapture checks. Any other type is not added.
			DataModel.Plot.ShowMeasurement sm = new DataModel.Plot.ShowMeasurement(
				extractMeasurementFromDrop(e));

			sm.ShowAlarmLimits = false;

			// Key does already exist - remove it ...
			foreach (DataModel.Plot.ShowMeasurement showMeas in Settings.ShowMeasurements)
			{
				if (isEqualTypes(sm, showMeas)) Settings.RemoveShowMeasurement(showMeas);
			}

			// ... and insert new dropped type
			if (sm.Measurement.Id.Measurement.Type.IsVectorMagnitude)
				Settings.InsertShowMeasurement(0, sm);
			else if (sm.Measurement.Id.Measurement.Type.IsVectorPhase)
				Settings.AddShowMeasurement(sm);

			Settings.raisePlotModelChanged(PlotModel.plotCommands.PDefault | PlotModel.plotCommands.PDisplayedMeasurementsPreset);
		}

		protected override void PlotXplorerContextMenuStrip_Opening(object sender, CancelEventArgs e)
		{
			base.PlotXplorerContextMenuStrip_Opening(sender, e);
			// & binds tighter than &&, so the license checks combine with the null test. If
			// userDisplay is null, the && stops before XFrom is read.
			bool isExportItemAvailable = (AnaLightLicense.Instance.IsOemLicense() || AnaLightLicense.Instance.IsFullLicense()) &
										 userDisplay != null &&
										 userDisplay.XFrom != userDisplay.XTo &
										 !Settings.AnalyzerLightPlotModel.CaptureLiveData;

			// The export entry is shown only when the right-click hit the plot area.
			this.onlineVectorDataExportItemEx.Available = mouseHitPlotArea & isExportItemAvailable;

			e.Cancel = CancelXplorerContextMenuOpening();
		}

		protected override void CreateXplorerContextMenuEntries()
		{
			base.CreateXplorerContextMenuEntries();
			// Created here and added to the context menu in AddItemsPlotXplorerContextMenu.
			this.onlineVectorDataExportItemEx = new ToolStripMenuItemEx(TextRepository.Instance.GetText("Plot.DataExport.Text"), this.ExportPlotData, ScalarDataExportMenuName);
		}

		protected override void AddItemsPlotXplorerContextMenu()
		{
			base.AddItemsPlotXplorerContextMenu();

			this.plotXplorerContextMenuStrip.Items.AddRange(new ToolStripMenuItemEx[] { onlineVectorDataExportItemEx });
		}		

		/// <summary>
		/// Gets the title of the plot.
		/// </summary>
		public override string PlotTitle
		{ 
			get { return TextRepository.Instance.GetText("Plot.OnlineVectorXplorer.Text"); }
		}
		
		// Data export
		private void ExportPlotData(object sender, EventArgs e)
		{
			// Exports the data of the current plot and display.
			OnlineDataExport.OnlineDataExportScalar(plotArray, userDisplay, dataRequest, Settings);
		}

		private void SetMainPlotTitle(int index, string text)
		{
			this.ChartDriver.SetTitleSettings(1, new TitleSettings(new Font("Tahoma", 8),
																Color.FromKnownColor(KnownColor.Black),
																DockArea.Top,
																StringAlignment.Near, StringAlignment.Near));
			this.ChartDriver.SetPlotTitle(index, text);
		}

		private bool CanStartCapture
		{
			get
			{
				// Capture needs a loaded selector and exactly two shown measurements, amplitude
				// and phase.
				if (!Settings.SelectorMeasurement.IsLoaded || Settings.ShowMeasurements.Length != 2)
				{
					this.SetMainPlotTitle(0, TextRepository.Instance.GetText("Plot.SetupInvalid.Text"));
					return false;
				}
				else
				{
                    // The parent of the first shown measurement must have online orbit and Bode
                    // set up, and the measurement itself must be online. Each failure writes its
                    // own message into the title.
                    NodeKey parentKey = GridDataConverters.OnlineMeasurementSetup.GetParent(Settings.ShowMeasurements[0].Measurement.PlotKey);

                    if (parentKey == null || !GridDataConverters.OnlineMeasurementSetup.HasOnlineOrbitAndBode(parentKey))
					{
						this.SetMainPlotTitle(0, TextRepository.Instance.GetText("Plot.SetupInvalid.Text"));
						return false;
					}
					else if (!GridDataConverters.OnlineMeasurementSetup.IsOnline(Settings.ShowMeasurements[0].Measurement.PlotKey))
					{
						this.SetMainPlotTitle(0, TextRepository.Instance.GetText("Plot.SMOffline.Text"));
						return false;
					}
				}

				return true;
			}
		}
	}
}
