/*
 * A WinForms plot control shows measurements in a main ChartFX chart with an auxiliary chart
 * beside it that an EGT driver draws. The constructors set Settings first, then initialize()
 * builds the drivers, data-request helpers and event wiring around it. PlotModel commands reach
 * PlotModelChanged, which redraws, updates the selector or pulls new data. showData rebuilds the
 * display from plotArray in time or profile form and recreates the single cursor and the optional
 * limit cursor, keeping their positions and the key cursor. The auxiliary chart resizes its height
 * on layout and adds a context-menu entry that edits angular positions through a dialog on a
 * cloned model.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.ComponentModel;
using ChartFX.WinForms;
using ChartFX.WinForms.Adornments;
using NorsaVex.Compass;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.Plot.Common;
using NorsaVex.Compass.Plot.PlotCursor;
using NorsaVex.Compass.GlobalEnum;
using NorsaVex.CompassCore;
using NorsaVex.CompassCore.DataCollectorFacade;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;

namespace NorsaVex.Compass.Plot.Xplorer
{
	/// <summary>
	/// This component shows EGT plot.
	/// </summary>
	public class EGTXplorer : PlotXplorer
	{
		/// <summary>
		/// Auxiliary Chart displaying the EGT probe positions
		/// </summary> 
		private ChartFX.WinForms.Chart auxiliary;

		/// <summary>
		/// Added to rightPanel by InitializeComponent but kept disabled and hidden, so it never
		/// lets the user resize neighbouring panels.
		/// </summary>
		private System.Windows.Forms.Splitter splitter5;

		/// <summary>
		/// Instance of the EGTDriver to handle the drawing of the EGT schematics
		/// </summary>
		private EGT egtDriver;

		/// <summary>
		/// Menu item on context menu to edit the EGT properties.
		/// </summary>
		private ToolStripMenuItemEx egtPropertiesMenu;

		/// <summary>
		/// Constructor.
		/// </summary>
		public EGTXplorer(PlotModel settings, ITreeElement element)
		{
			InitializeComponent();

			Settings = settings;
			// The element is used only when the settings hold no shown measurements yet; settings
			// that already have measurements are left as they are. In that case it becomes both
			// the shown and the selector measurement.
			if (Settings.ShowMeasurements.Length == 0)
			{
				Settings.AddShowMeasurement(new ShowMeasurement(element) { ShowAlarmLimits = true });
				Settings.SelectorMeasurement = new SelectorMeasurement(element);

				// Profile types switch to Vec mode, so showData draws them through profiledata
				// instead of timedata.
				if (element.Id.Measurement.Type.IsProfile)
					Settings.VsMode = PlotModel.VsModes.Vec;
			}

			// Must run after Settings is assigned, because every driver and request helper built
			// there is given Settings.
			initialize();
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public EGTXplorer()
		{
			InitializeComponent();

			Settings = new PlotModel();

			initialize();
		}

		public override string PlotTitle
		{
			get { return TextRepository.Instance.GetText("Plot.EGTXplorer.Text"); }
		}

		/// <summary>
		/// OnLoad sets the data in the GUI control
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			// Announces a new selection range to the model's listeners, then updates the selector
			// directly.
			Settings.raisePlotModelChanged(PlotModel.plotCommands.NEW_SELECTION_RANGE);

			OnSelectorUpdate();
		}

		/// <summary>
		/// Event handler that is called when PlotModel is changed by delegation (pattern) from Plot Settings.
		/// </summary>
		/// <param name="cmd"></param>
		protected override void PlotModelChanged(PlotModel.plotCommands cmd)
		{
			base.PlotModelChanged(cmd);
			switch (cmd)
			{
				// These commands only redraw the data already in plotArray; no new data is
				// requested.
				case PlotModel.plotCommands.NEW_SELECTION_MEASUREMENTS:
				case PlotModel.plotCommands.NEW_MEASUREMENTS:
				case PlotModel.plotCommands.NEW_VEC_MODE:
				case PlotModel.plotCommands.NEW_TREND_LIMITS:
				case PlotModel.plotCommands.NEW_ALARM_LIMITS:
				case PlotModel.plotCommands.NEW_SCD_LIMITS:
					showData();
					break;
				case PlotModel.plotCommands.NEW_SELECTION_RANGE:
					OnSelectorUpdate();
					break;
				case PlotModel.plotCommands.NEW_PULL:
					// Deleted measurements are dropped before the new request, so the pull does
					// not ask for data that no longer exists.
					dataRequest.FindAndCleanupDeletedMeasurement();
					RequestDataFromModel();
					limitReadout.Visible = Settings.LimitCursor;
					showDataWaiting();
					break;
				case PlotModel.plotCommands.NEW_LIMITS:
					dataRequest.checkForLoadOfLimits(plotArray);
					break;
				case PlotModel.plotCommands.NEW_LIMIT_CURSOR_ENABLED:
					// The limit cursor is not offered in time3d mode. It becomes the key cursor
					// only after showData has created it under LimitcursorName.
					if (Settings.PlotMode != PlotModel.PlotModes.time3d)
					{
						dataRequest.checkForLoadOfLimits(plotArray);
						limitReadout.Visible = true;
						showData();
						cursorMaster.KeyCursor = cursorMaster.GetCursor(CursorNames.LimitcursorName);
					}
					break;
				case PlotModel.plotCommands.NEW_LIMIT_CURSOR_DISABLED:
					limitReadout.Visible = false;
					cursorMaster.RemoveCursor(CursorNames.LimitcursorName);
					// Clearing limCursor means the next showData takes the limit position from
					// Settings.LimitXValue, not from the removed cursor's pin.
					limCursor = null;
					showData();
					break;
				case PlotModel.plotCommands.NEW_PLOT_ANNOTATIONS_XY:
					egtDriver.SetPlotAnnotations(Settings.XYAnnotations);
					break;
				default:
					break;
			}
			// Runs after every command so the right panel picks up changed readout visibility.
			rightPanel.PerformLayout();
		}

		/// <summary>
		/// Update the plot with new data, just update data and
		/// do not redo all cursor settings.
		/// </summary>
		protected override void showData()
		{
			// While updates are not allowed, the display and cursors stay exactly as they are.
			if (!ressourceManager.UpdateAllowed)
			{
				return;
			}
			try
			{
				// The cursor objects are replaced below, so the key cursor is remembered here and
				// looked up again by name at the end.
				IuiCursor oldKeyCursor = cursorMaster.KeyCursor;

				if (userDisplay != null)
					userDisplay.CursorRemove(CursorNames.SingleCursorName);
				// When plotArray has no entries, the method returns after removing the single
				// cursor from the old display and draws nothing.
				if (plotArray.GetEnumerator().MoveNext()) // if there is something to show
				{
					userDisplay =
					        (Settings.VsMode == PlotModel.VsModes.Time) ?
					          timedata.Show(ChartDriver, plotData, dataRequest.TimeOfLastRequest) :
					          profiledata.Show(ChartDriver, selectorPlot.GetSelection());
				} else
				{
					return;
				}
				
				double cursorX = 0;
				double limitCursorX = 0;
				// An existing cursor's pin value takes precedence. Otherwise the stored X value is
				// converted to an index on the new display.
				if (uicursor != null)
				{
					cursorMaster.RemoveCursor(CursorNames.SingleCursorName);
					cursorX = uicursor.Pin.Value;
				}
				else
					cursorX = userDisplay.GetXIndexFromValue(Settings.CursorXValue);

				if (limCursor != null)
				{
					cursorMaster.RemoveCursor(CursorNames.LimitcursorName);
					limitCursorX = limCursor.Pin.Value;
				}
				else
					limitCursorX = userDisplay.GetXIndexFromValue(Settings.LimitXValue);

				// time3d needs a 3D cursor. Every other mode uses a single cursor bound to the new
				// display's X axis points.
				uicursor = (Settings.PlotMode == PlotModel.PlotModes.time3d) ?
				           (IuiCursor) new UI3DCursor(chart, readOut, userDisplay.XAxis) : 
				           (IuiCursor) new UISingleCursor(chart, readOut, userDisplay.XAxis, userDisplay.XAxis.PlotPoints);

				cursorMaster.AddCursor(CursorNames.SingleCursorName, uicursor);
				// During live update the cursor keeps its previous index (e.g. 40 stays 40 as data
				// scrolls). Otherwise it is placed from the stored X value.
				double cursorPos = (Settings.LiveUpdateActive) ? cursorX : userDisplay.GetXIndexFromValue(Settings.CursorXValue);
				ICursor cur = new SingleCursor(uicursor,cursorPos);
				userDisplay.CursorAdd(CursorNames.SingleCursorName, cur, ICursor_CursorChanged);
				cur.Refresh(cursorPos, true);

				// A limit cursor is built only when it is enabled, the mode is not time3d and at
				// least one measurement is shown; the same rule drives the toolbar command below.
				if (Settings.LimitCursor && Settings.PlotMode != PlotModel.PlotModes.time3d && Settings.ShowMeasurements.Length > 0)
				{
					limCursor = new UISingleCursor(chart, limitReadout, userDisplay.XAxis, userDisplay.XAxis.PlotPoints);
					                           
					cursorMaster.AddCursor(CursorNames.LimitcursorName, limCursor);
					double posX = (Settings.LiveUpdateActive) ? limitCursorX : userDisplay.GetXIndexFromValue(Settings.LimitXValue);
					ICursor lcur = new SingleCursor(limCursor,posX);
					userDisplay.CursorAdd(CursorNames.LimitcursorName, lcur, limitcursor_changed);
					lcur.Refresh(posX, true);
				}

				if (oldKeyCursor != null)
					cursorMaster.KeyCursor = cursorMaster.GetCursor(oldKeyCursor.Name);

				// Moves focus from the selector's time span to the chart.
				if (selectorPlot.TimeSpan.Focused)
					chart.Focus();

				plotToolBar.EnableLimitCursorCommand(Settings.PlotMode != PlotModel.PlotModes.time3d && Settings.ShowMeasurements.Length > 0);

				selectorPlot.ShowSelectRange();
				// Raises a "Bounds" layout so auxiliary_Layout recomputes the auxiliary chart's
				// height.
				auxiliary.PerformLayout(auxiliary, "Bounds");

 				Settings.LastValidData = false;
			} catch (Exception e)
			{
				// Failures are logged as warnings and not rethrown, so the display can be left
				// partly updated.
				log.Warn("Caught this while updating display: " + e.ToString());
			}
		}

		/// <summary>
		/// Update the position of the Auxillary cursor on one of the plots.  Not for the other
		/// This method is called from the UIcursor and when 
		/// this method is called UIcursor have already updated XValue
		/// </summary>
		protected override void ICursor_CursorChangedEndingHook(object sender, CursorEventArgs e)
		{
			// Moves the auxiliary plot to the same position as the cursor that changed.
			userDisplay.UpdateAuxplot(e.Position);
		}

		/// <summary>
		/// Determine if a measurement is supported by this component.
		/// </summary>
		protected override bool isSupportedMeasurement(ITreeElement element)
		{
			if (!base.isSupportedMeasurement(element))
				return false;
			
			// Reads the first shown measurement, so this expects at least one to be present.
			ITreeElement showElement = Settings.ShowMeasurements[0].Measurement;
			// Accepts only valid scalar, non-profile measurements in the same category as the
			// first shown one.
			if (!element.IdValid || !element.Id.Measurement.Type.IsValidScalar || element.Id.Measurement.Type.IsProfile || 
				showElement.Id.Measurement.Type.Category != element.Id.Measurement.Type.Category)
				return false;

			var elementPhysicalProviader = new PhysicalsProvider(showElement);
			var showPhysicalProviader = new PhysicalsProvider(element);

			// The element is accepted only when its extended unit string equals that of the first
			// shown measurement.
			return elementPhysicalProviader.Physicals.UnitExtended == showPhysicalProviader.Physicals.UnitExtended;
		}
		
		/// <summary>
		/// Determine if a measurement is supported as a selector by this component.
		/// </summary>
		protected override bool isSupportedSelectorMeasurement(ITreeElement element)
		{
			// Selectors have no category, profile or unit check.
			return (element.IdValid && element.Id.Measurement.Type.IsValidScalar);
		}
		
		#region ContextMenu
		/// <summary>
		/// Used to create the popup context menus.
		/// </summary>
		protected override void CreateXplorerContextMenuEntries()
		{
			base.CreateXplorerContextMenuEntries();

			// Enabled only if the user may modify global settings; this is checked once, when the
			// menu is created.
			egtPropertiesMenu = new ToolStripMenuItemEx(TextRepository.Instance.GetText("Plot.EGTProperties.Text"), editPlotSettings) { Enabled = userHasSaveGlobalSettingsPermission };
		}

		/// <summary>
		/// Add menu items to the xplorer context menu.
		/// </summary>
		protected override void AddItemsPlotXplorerContextMenu()
		{
			base.AddItemsPlotXplorerContextMenu();

			plotXplorerContextMenuStrip.Items.AddRange(new ToolStripItem[] { egtPropertiesMenu });
		}

		/// <summary>
		/// Check if we should stop opening context menu.
		/// </summary>
		protected override void PlotXplorerContextMenuStrip_Opening(object sender, CancelEventArgs e)
		{
			base.PlotXplorerContextMenuStrip_Opening(sender, e);

			// Shown only when the mouse is over the auxiliary chart's panel, title, legend or a
			// series.
			egtPropertiesMenu.Available = mouseHitAuxiliary;

			e.Cancel = CancelXplorerContextMenuOpening();
		}
		#endregion

		#region Initilization
		/// <summary>
		/// Designer layout: places the auxiliary chart and splitter5 in rightPanel and sets their
		/// child order. It also gives the auxiliary chart hidden axes, a black plot area and a
		/// simple border.
		/// </summary>
		private void InitializeComponent()
		{
			this.auxiliary = new ChartFX.WinForms.Chart();
			this.splitter5 = new System.Windows.Forms.Splitter();
			this.Panel2.SuspendLayout();
			this.panel1.SuspendLayout();
			this.rightPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// Panel2
			// 
			this.Panel2.Name = "panel2";
			// 
			// chart
			// 
			this.chart.Data.Series = 2;
			this.chart.Data.Points = 5;
			this.chart.Name = "chart";
			// 
			// readOut
			// 
			this.readOut.BackColor = System.Drawing.SystemColors.Control;
			this.readOut.DockPadding.Bottom = 5;
			this.readOut.DockPadding.Left = 5;
			this.readOut.DockPadding.Right = 5;
			this.readOut.DockPadding.Top = 5;
			this.readOut.Location = new System.Drawing.Point(0, 363);
			this.readOut.Name = "readOut";
			this.readOut.Size = new System.Drawing.Size(200, 149);
			// 
			// limitReadout
			// 
			this.limitReadout.DockPadding.Bottom = 5;
			this.limitReadout.DockPadding.Left = 5;
			this.limitReadout.DockPadding.Right = 5;
			this.limitReadout.DockPadding.Top = 5;
			this.limitReadout.Location = new System.Drawing.Point(0, 515);
			this.limitReadout.Name = "limitReadout";
			this.limitReadout.Size = new System.Drawing.Size(200, 110);
			// 
			// panel1
			// 
			this.panel1.Name = "panel1";
			// 
			// rightPanel
			// 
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
			// 
			// splitter1
			// 
			this.splitter1.Name = "splitter1";
			// 
			// displayedMeasurements
			// 
			this.displayedMeasurements.DockPadding.Bottom = 5;
			this.displayedMeasurements.DockPadding.Left = 5;
			this.displayedMeasurements.DockPadding.Right = 5;
			this.displayedMeasurements.DockPadding.Top = 5;
			this.displayedMeasurements.Name = "displayedMeasurements";
			this.displayedMeasurements.Size = new System.Drawing.Size(200, 160);
			// 
			// selectorPlot
			// 
			this.selectorPlot.Name = "selectorPlot";
			// 
			// splitter2
			// 
			this.splitter2.Name = "splitter2";
			// 
			// splitter3
			// 
			this.splitter3.Location = new System.Drawing.Point(0, 160);
			this.splitter3.Name = "splitter3";
			// 
			// splitter4
			// 
			this.splitter4.Location = new System.Drawing.Point(0, 360);
			this.splitter4.Name = "splitter4";
			// 
			// auxiliary
			// 
			this.auxiliary.AllowDrop = true;
			this.auxiliary.AxesStyle = ChartFX.WinForms.AxesStyle.Inline;
			this.auxiliary.AxisX.Visible = false;
			this.auxiliary.AxisY.Visible = false;
			this.auxiliary.BackColor = System.Drawing.SystemColors.Control;
			this.auxiliary.Border.Color = System.Drawing.Color.WhiteSmoke;

			this.solidBackground1.AssemblyName = "ChartFX.WinForms.Adornments";
			auxiliary.Background = this.solidBackground1;
			auxiliary.Border = new SimpleBorder(SimpleBorderType.Simple, System.Drawing.Color.FromArgb(((int)(((byte)(109)))), ((int)(((byte)(125)))), ((int)(((byte)(138))))));

			this.auxiliary.PlotAreaMargin.Bottom = 5;
			this.auxiliary.ContextMenus = false;
			this.auxiliary.Dock = System.Windows.Forms.DockStyle.Top;
			this.auxiliary.PlotAreaColor = System.Drawing.Color.Black;
			this.auxiliary.PlotAreaMargin.Left = 5;
			this.auxiliary.Location = new System.Drawing.Point(0, 163);
			this.auxiliary.Name = "auxiliary";
			this.auxiliary.PlotAreaMargin.Right = 15;
			this.auxiliary.Size = new System.Drawing.Size(200, 197);
			this.auxiliary.TabIndex = 14;
			this.auxiliary.PlotAreaMargin.Top = 5;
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
			// EGTXplorer
			// 
			this.Name = "EGTXplorer";
			this.Panel2.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.rightPanel.ResumeLayout(false);
			this.ResumeLayout(false);
		}


		/// <summary>
		/// Common initialization for all constructors.
		/// </summary>
		private void initialize()
		{
			// Order matters here: dataRequest needs snapshothandler, ressourceManager needs
			// dataRequest, and ChartDriver must exist before egtDriver is attached as its
			// AuxDriver.
			cursorMaster = new CursorManager(chart);

			ChartDriver = new ChartDriver(chart, Settings);
			egtDriver = new EGT(auxiliary, Settings);
			this.ChartDriver.AuxDriver = egtDriver;

			// Plot data for this type
			snapshothandler = new SnapshotHandler(plotArray, Settings);
			dataRequest = new PlotDataRequest(Settings, plotArray, snapshothandler);
			ressourceManager = new XplorerRessourceManager(plotArray, dataRequest);
			selectorRequest = new SelectorDataRequest(Settings);
			timedata = new TimeData(plotArray, Settings);
			profiledata = new ProfileData(plotArray, Settings);
			plotToolBar = new PlotToolBar(Settings, chart);

			// Allocate dummy data collection
			this.plotData = new EmptyCollection(UnixTime.FromDateTime(Settings.SelectorStartTime), UnixTime.FromDateTime(Settings.SelectorEndTime), Settings.PlotResolution);

			// Runs only after all drivers and request helpers above are set.
			initializeCommon();

			auxiliary.MouseDown += auxiliary_MouseDown;
			auxiliary.MouseUp += auxiliary_MouseUp;
			auxiliary.DragEnter += treeElementDragEnter;
			auxiliary.DragDrop += treeElementDropped;
			auxiliary.Layout += auxiliary_Layout;

			auxiliary.GetTip += auxiliary_GetTip;

			// plotArray is emptied before the drivers' Init calls, so they start with no plot
			// entries.
			plotArray.Clear();

			ChartDriver.Init();
			egtDriver.Init();
			selectorPlot.SelectorDriver.Init();
		}
		#endregion

		#region Underlying device events

		private bool mouseHitAuxiliary
		{
			get {
				// Converts the current screen mouse position to auxiliary client coordinates
				// before hit testing; a null hit counts as a miss.
				System.Drawing.Point p = this.auxiliary.PointToClient(Control.MousePosition);
				HitTestEventArgs hit = auxiliary.HitTest(p.X, p.Y);
				return (hit!=null) && (hit.HitType == HitType.Panel || hit.HitType == HitType.PanelTitle || hit.HitType == HitType.Legend || hit.HitType == HitType.Series);
			}
		}

		/// <summary>
		/// Adjust the height of the auxiliary chart after layout has taken place
		/// </summary>
		private void auxiliary_Layout(object sender, LayoutEventArgs e)
		{
			// Only bounds changes on a control that is not being disposed trigger a resize.
			if (e.AffectedControl != null && e.AffectedProperty == "Bounds")
			{
				if (!e.AffectedControl.Disposing)
				{
					auxiliary.UpdateSizeNow();
					System.Drawing.Size s = egtDriver.GetInsideSize();
					// Grows the chart by how much the probe's inner area is wider than it is high.
					// E.g. height 200 with inner size 180×150 gives 230.
					int newHeight = auxiliary.Height + (s.Width - s.Height);      // Add the difference between width and height of the probe(height should be lower)

					// Falls back to width/1.1 when nothing is drawn or the integer ratio exceeds
					// 1. E.g. width 200 and inner height 700 gives 500/200 = 2, so the height
					// becomes 182.
					if ((s.Height == 0 && s.Width == 0) || Math.Abs((s.Height - auxiliary.Width)) / auxiliary.Width > 1)  // set default ratio, if probe is not shown
					{
						auxiliary.Height = System.Convert.ToInt32(auxiliary.Width / 1.1);
						return;
					}

					auxiliary.Height = newHeight;
				}
			}
		}

		/// <summary>
		/// Forces the auxiliary chart to recompute its size at once.
		/// </summary>
		protected override void UpdateSizeAuxilliary()
		{
			auxiliary.UpdateSizeNow();
		}

		/// <summary>
		/// Link the CF label on the CustomElements to the plot tooltip
		/// </summary> 
		private void auxiliary_GetTip(object sender, GetTipEventArgs e)
		{
			try
			{
				if (e.HitType == HitType.Series)
				{
					// The last ShowMeasurements.Length series map in order to the shown
					// measurements. E.g. 5 series and 2 measurements: series 3 maps to 0 and
					// series 4 to 1, while series 2 gives -1 and an empty tip.
					int showMeasIdx = e.Series - (auxiliary.Data.Series) + Settings.ShowMeasurements.Length;
					e.Text = showMeasIdx < 0 ? "" : Settings.ShowMeasurements[showMeasIdx].Measurement.NodeIdString;
				}
				else
				{
					e.Text = "";
				}
			}
			catch (Exception ex)
			{
				// Tooltip failures are logged at debug level only, and the tip text is left
				// unchanged.
				log.Debug("Caught this while showing Tool Tip: " + ex.ToString());
			}
		}
	    

		#region Drag'n'drop, keep focus on container for mouse wheel to work + click menu
		private void auxiliary_MouseDown(object sender, HitTestEventArgs e)
		{
			// Focus is taken on mouse down and kept on mouse up so the mouse wheel keeps working.
			setFocus();
		}

		private void auxiliary_MouseUp(object sender, HitTestEventArgs e)
		{
			keepFocus();
		}

		/// <summary>
		/// Display the EGT settings dialog and apply the angular positions on OK
		/// </summary>
		private void editPlotSettings(object sender, EventArgs e)
		{
			// The dialog edits a clone, so Cancel leaves Settings unchanged. On OK only EGTAngles
			// is copied back before redrawing.
			var egtChange = new EGTSettings(Settings.Clone() as PlotModel);
			if (egtChange.ShowDialog(this) == DialogResult.OK)
			{
				Settings.EGTAngles = egtChange.AngularPositions;
				showData();
			}
			egtChange.Dispose();
		}

		private bool userHasSaveGlobalSettingsPermission
		{
			// With no user manager service the permission is treated as not granted.
			get { return ((DataModelSubsystem.UserManagerService != null) && DataModelSubsystem.UserManagerService.HasPermission(CompassPermissions.GLOBAL_SETTINGS_MODIFY)); }
		}
		#endregion
		#endregion
	}

}
