/*
 * Shows measurements in a WinForms explorer as a main time chart plus a square orbit chart, with
 * peak, SMax, limit and delta/diff readouts and a harmonic filter combo. The constructors build
 * the controls, seed the settings and call Initialize, which creates the drivers and data request
 * objects, wires the events and runs TreeElement_Changed once to load physicals and draw. The
 * PlotModel in Settings is the shared state: commands raised on it come back through
 * PlotModelChanged, which shows or hides readouts, refetches data or calls showData. showData asks
 * orbitData for a fresh user display, resets every orbit series from DualTime trigger points,
 * feeds the peak and SMax controllers and recreates the cursors. Cursor events then read overlay
 * values from that user display to write readout lines and move the orbit crosshair.
 */
using System ;
using System.Collections ;
using System.Collections.Generic ;
using System.ComponentModel ;
using System.Drawing ;
using System.Linq ;
using System.Windows.Forms ;
using NorsaVex.Compass ;
using NorsaVex.Compass.CommonDataModel ;
using NorsaVex.Compass.DataCollector.DataCollector ;
using NorsaVex.Compass.DataModel ;
using NorsaVex.Compass.DataModel.Plot ;
using NorsaVex.Compass.Plot.Axes ;
using NorsaVex.Compass.Plot.Common ;
using NorsaVex.Compass.Plot.Displays ;
using NorsaVex.Compass.Plot.PlotCursor ;
using NorsaVex.Compass.PlotInternals ;
using NorsaVex.Compass.WebServiceDef.PlotServer ;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel ;
using ChartFX.WinForms ;

namespace NorsaVex.Compass.Plot.Xplorer
{
    using Axis = ChartFX.WinForms.Axis;
	/// <summary>
	/// Extends PlotXplorer with a second chart, orbit, whose Orbit driver is attached as AuxDriver
	/// of the main ChartDriver. Inherited members such as chart, plotArray, userDisplay,
	/// cursorMaster and readOut are used throughout.
	/// </summary>
	public class OrbitXplorer : PlotXplorer
	{
		/// <summary>
		/// Second chart, docked in the right panel, on which the orbit curves are drawn.
		/// OrbitLayout keeps its plot area square.
		/// </summary>
		protected Chart orbit ;
		/// <summary>
		/// Rebuilt by UpdatePhysicalProvider whenever the watched measurement changes. showData and
		/// the cursor handlers read the user display and the orbit plot array through it, so it
		/// must be set before the first showData.
		/// </summary>
		protected OrbitData orbitData ;
		/// <summary>
		/// Created as an Orbit in Initialize and cast back to Orbit wherever ResetPlot or
		/// UpdateCrosshairCursor is needed.
		/// </summary>
		protected ChartDriver orbitDriver ;
		/// <summary>
		/// Visible only while Settings.ShowSMax holds. SMaxReadOutController fills it during
		/// showData.
		/// </summary>
		protected OrbitReadOut readOutSMax ;
		/// <summary>
		/// Delta/diff readout. Its own context menu is rebuilt on every opening by
		/// ContextMenuDeltaDiff_Opening.
		/// </summary>
		protected Cursor3TabReadout deltadiffReadout ;
		/// <summary>
		/// Visible only while Settings.ShowPeak holds. PeakReadOutController fills it during
		/// showData.
		/// </summary>
		protected OrbitReadOut readOutPeak ;
		/// <summary>
		/// Physicals of the first shown measurement. They are replaced when that measurement's plot
		/// key no longer matches their node key.
		/// </summary>
		protected PlotPhysicals orbitPhysicals ;

		/// <summary>
		/// Serves as the default width in GetDefaultSize and as the control and panel height in
		/// InitializeComponent.
		/// </summary>
		protected const int orbitdefaultWidth = 734 ;

		/// <summary>
		/// ShowDeltaDiffReadoutDifferenceAs compares item names against these four constants to
		/// choose the readout difference type. The Rpm-named constant selects CPM.
		/// </summary>
		private const string differencePositionRevsMenuName = "differencePositionRevsMenuName" ;
		private const string differencePositionHzMenuName = "differencePositionHzMenuName" ;
		private const string differencePositionRpmMenuName = "differencePositionRpmMenuName" ;
		private const string differencePositionTimeMenuName = "differencePositionTimeMenuName" ;

		/// <summary>
		/// Each splitter is shown and hidden together with the readout above it, so no empty gap or
		/// stray splitter stays behind.
		/// </summary>
		private Splitter splitterSmax ;
		private Splitter splitterLimit ;
		private Splitter splitterDiff ;
		private Splitter splitterPeak ;
		/// <summary>
		/// Spectrum-tracking flag of the last loaded physicals. It is passed to orbitData.Show and
		/// enables the harmonic combo.
		/// </summary>
		private bool isTracking ;

		#region Construction/Disposal/Initialization

		/// <summary>
		/// Entry point for a tree element. It stores the settings, seeds the element as first shown
		/// and selector measurement when none are stored, initializes, and then registers
		/// TreeElement_Changed for later physicals changes of that element.
		/// </summary>
		public OrbitXplorer(PlotModel settings, ITreeElement element)
		{
			// Controls must exist first, because Initialize and the designer-host return below
			// both rely on them.
			InitializeComponent() ;

			// xHost disable
			if ( Application.ExecutablePath.IndexOf( "devenv.exe", StringComparison.OrdinalIgnoreCase ) > -1 )
			{
				// Inside the designer host only the layout is built. Settings, drivers and data
				// objects stay unset.
				return ;
			}

			// Keep settings around, needed later in case duts are dropped
			this.Settings = settings ;
			// With no stored measurements, the given element becomes the first shown and selector
			// measurement. It starts with alarm limits hidden.
			if ( ( Settings.ShowMeasurements ).Length == 0 )
			{
				ShowMeasurement initialMeasurement = new ShowMeasurement( element ) { ShowAlarmLimits = false } ;
				Settings.AddShowMeasurement( initialMeasurement ) ;
				Settings.SelectorMeasurement = new SelectorMeasurement( element ) ;
			}

			// Initialize reads ShowMeasurements[0], which the branch above guarantees when the
			// stored list was empty. Registration follows Initialize so the handler finds
			// orbitData and the drivers already built.
			Initialize() ;
			( new PhysicalsProvider( element ) ).Register( TreeElement_Changed ) ;
		}

		/// <summary>
		/// Parameterless construction with a new PlotModel. No measurement is added here, so
		/// Initialize reads ShowMeasurements[0] from whatever the new model holds.
		/// </summary>
		public OrbitXplorer()
		{
			InitializeComponent() ;

			// xHost disable
			if ( Application.ExecutablePath.IndexOf( "devenv.exe", StringComparison.OrdinalIgnoreCase ) > -1 )
			{
				return ;
			}

			Settings = new PlotModel() ;
			// Setting the harmonic before Initialize lets the combo index assignment there start
			// on the unfiltered entry.
			Settings.AnalyzerLightPlotModel.Harmonic = AnalyzerLightPlotModel.Harmonics.Unfiltered ;
			Initialize() ;
		}

		/// <summary>
		/// Order matters here. The drivers come before the data request objects,
		/// UpdatePhysicalProvider creates orbitData before anything plots, and the events are wired
		/// before the first TreeElement_Changed call draws.
		/// </summary>
		private void Initialize()
		{
			// Cursors live on the main time chart, not on the orbit chart.
			cursorMaster = new PlotCursor.CursorManager( chart ) ;
			ChartDriver = new ChartDriver( chart, Settings ) ;
			// The orbit driver gets the same settings. Assigning it as AuxDriver lets
			// ChartDriver.AuxDriver.ColorPlotSection reach the orbit chart.
			orbitDriver = new Orbit( orbit, Settings ) ;
			( ChartDriver ).AuxDriver = orbitDriver ;

			// snapshothandler, dataRequest and ressourceManager all share plotArray, the table
			// from tree elements to scalar plots that the rest of this class reads.
			snapshothandler = new SnapshotHandler( plotArray, Settings ) ;
			dataRequest = new PlotDataRequest( Settings, plotArray, snapshothandler ) ;
			ressourceManager = new XplorerRessourceManager( plotArray, dataRequest ) ;
			selectorRequest = new SelectorOverlayDataRequest( Settings ) ;

			// Creates orbitPhysicals and orbitData, which showData needs.
			UpdatePhysicalProvider() ;

			plotToolBar = new PlotToolBar( Settings, chart ) ;

			// Empty placeholder spanning the selector window at the plot resolution until real
			// data arrives.
			plotData = new EmptyCollection( UnixTime.FromDateTime( Settings.SelectorStartTime ), UnixTime.FromDateTime( Settings.SelectorEndTime ),
											 Settings.PlotResolution ) ;

			initializeCommon() ;

			// Snapshots are allowed in this explorer, so the measurement list's snapshot item is
			// enabled.
			this.displayedMeasurements.SnapshotMenu.Enabled = true ;

			// Mouse down and up on the orbit chart manage focus the same way as the main chart.
			orbit.MouseDown += OrbitMouseDown ;
			orbit.MouseUp += OrbitMouseUp ;
			// Measurements can also be dropped onto the orbit chart. The same drag handlers as the
			// main chart are used.
			orbit.DragEnter += treeElementDragEnter ;
			orbit.DragDrop += treeElementDropped ;
			// OrbitLayout re-squares the orbit chart after each Bounds layout.
			orbit.Layout += OrbitLayout ;
			// Suppresses tooltips on the orbit chart.
			orbit.GetTip += OrbitGetTip ;
			// The delta/diff readout menu is rebuilt on each opening so its items match the
			// current axis and rpm.
			deltadiffReadout.contextMenuStripReadOut.Opening += ContextMenuDeltaDiff_Opening ;

			// plotArray is emptied before the driver Init calls, so no plots left from a previous
			// setup reach them.
			plotArray.Clear() ;
			ChartDriver.Init() ;
			orbitDriver.Init() ;
			selectorPlot.SelectorDriver.Init() ;

			enableDisableModCommand = EnableDisbaleModCreator.CreateEnableDisableModCommand( Settings, EnableDisableMeasurementOnDemand ) ;

			// The stored enum value is cast to the combo index. The combo entries follow the enum
			// order.
			comboBoxHarmonic.ComboIndex = (int) Settings.AnalyzerLightPlotModel.Harmonic ;

			// The first refresh runs synchronously through the same handler that tracks physicals
			// changes.
			TreeElement_Changed( Settings.ShowMeasurements[0].Measurement, null ) ;
		}

		#region UI

		#region Controls

		/// <summary>
		/// Combo entries in the same order as the Harmonics enum values. As a field initializer it
		/// runs before the constructor body, so it is filled when InitializeComponent adds it to
		/// the combo.
		/// </summary>
		readonly string[] harmos = { TextRepository.Instance.GetText( "Plot.OnlineOrbitXplorer.Unfiltered.Text" ),
									 TextRepository.Instance.GetText( "Plot.OnlineOrbitXplorer.1stHarmo.Text" ),
									 TextRepository.Instance.GetText( "Plot.OnlineOrbitXplorer.2ndHarmo.Text" ) } ;

		protected ComBoxOnline comboBoxHarmonic ;
		protected Label labelHarmo ;

		#endregion

		#region Context menu

		/// <summary>
		/// Created in CreateXplorerContextMenuEntries and available only when the mouse is over the
		/// orbit chart.
		/// </summary>
		protected ToolStripMenuItemEx orbitDirectionSetup ;	// rotate orbit plot
		/// <summary>
		/// These two items act as a radio pair that switches how the delta/diff range is shown in
		/// the orbit chart.
		/// </summary>
		private ToolStripMenuItemEx showDeltaDiffAsSection ;
		private ToolStripMenuItemEx showDeltaDiffAsColor ;

		/// <summary>
		/// Used both for physicals changes and for the first refresh. Nothing happens unless sender
		/// is an ITreeElement. showData runs only when the physicals could be loaded, and any
		/// exception is logged as a warning, leaving the previous display in place.
		/// </summary>
		protected virtual void TreeElement_Changed( object sender, EventArgs e )
		{
			try
			{
				if ( sender is ITreeElement )
				{
					var physicalsProvider = new PhysicalsProvider( sender as ITreeElement ) ;
					if ( !physicalsProvider.IsLoaded )
					{
						// Loads the physicals synchronously, so IsLoaded can be checked again
						// right away.
						physicalsProvider.UpdateSync() ;
					}
					if ( physicalsProvider.IsLoaded )
					{
						// The harmonic filter applies only to spectrum-tracking setups, so the
						// combo is enabled only for them.
						isTracking = physicalsProvider.Physicals.IsSpectrumTracking ;
						comboBoxHarmonic.ComboEnabled = isTracking ;
						showData() ;
					}
				}
			}
			catch ( Exception ex )
			{
				log.Warn( "Error at TreeElement_Changed: " + ex.Message ) ;
			}
		}

		#endregion

		/// <summary>
		/// Builds the orbit chart, readouts, splitters and harmonic combo, then stacks them in
		/// rightPanel with Dock Top. With docking, each control moved to index 0 docks below the
		/// ones moved before it, so the SetChildIndex order gives the top-to-bottom order:
		/// measurement list, orbit chart, readout, SMax, peak, delta/diff, limit, harmonic label
		/// and combo. The combo gets its items and change handler here, and each Suspend or
		/// BeginInit is paired with Resume or EndInit at the end.
		/// </summary>
		private void InitializeComponent()
		{
			this.readOutSMax = new OrbitReadOut() ;
			this.readOutPeak = new OrbitReadOut() ;
			this.orbit = new Chart() ;
			this.deltadiffReadout = new Cursor3TabReadout() ;
			this.splitterLimit = new Splitter() ;
			this.splitterSmax = new Splitter() ;
			this.splitterPeak = new Splitter() ;
			this.splitterDiff = new Splitter() ;
			this.comboBoxHarmonic = new ComBoxOnline() ;
			this.labelHarmo = new Label() ;

			this.Panel2.SuspendLayout() ;
			( ( System.ComponentModel.ISupportInitialize )( this.chart ) ).BeginInit() ;
			this.panel1.SuspendLayout() ;
			this.rightPanel.SuspendLayout() ;
			( ( System.ComponentModel.ISupportInitialize )( this.orbit ) ).BeginInit() ;
			this.SuspendLayout() ;
			// 
			// Panel2
			// 
			this.Panel2.BackColor = System.Drawing.Color.WhiteSmoke ;
			this.Panel2.Location = new System.Drawing.Point( 0, 632 ) ;
			this.Panel2.Size = new System.Drawing.Size( 687, 100 ) ;
			// 
			// chart
			// 
			this.chart.RandomData.Points = 5 ;
			this.chart.RandomData.Series = 2 ;
			this.chart.Size = new System.Drawing.Size( 687, 629 ) ;
			this.chart.ToolBar.Visible = true ;
			// 
			// panel1
			// 
			this.panel1.Size = new System.Drawing.Size( 921, OrbitXplorer.orbitdefaultWidth ) ;
			// 
			// rightPanel
			// 
			this.rightPanel.Controls.Add( this.comboBoxHarmonic ) ;
			this.rightPanel.Controls.Add( this.labelHarmo ) ;
			this.rightPanel.Controls.Add( this.splitterLimit ) ;
			this.rightPanel.Controls.Add( this.splitterDiff ) ;
			this.rightPanel.Controls.Add( this.deltadiffReadout ) ;
			this.rightPanel.Controls.Add( this.splitterPeak ) ;
			this.rightPanel.Controls.Add( this.readOutPeak ) ;
			this.rightPanel.Controls.Add( this.splitterSmax ) ;
			this.rightPanel.Controls.Add( this.readOutSMax ) ;
			this.rightPanel.Controls.Add( this.orbit ) ;
			this.rightPanel.Location = new System.Drawing.Point( 690, 0 ) ;
			this.rightPanel.Size = new System.Drawing.Size( 229, 732 ) ;
			this.rightPanel.Controls.SetChildIndex( this.displayedMeasurements, 0 ) ;
			this.rightPanel.Controls.SetChildIndex( this.splitter3, 0 ) ;
			this.rightPanel.Controls.SetChildIndex( this.orbit, 0 ) ;
			this.rightPanel.Controls.SetChildIndex( this.readOut, 0 ) ;
			this.rightPanel.Controls.SetChildIndex( this.splitter4, 0 ) ;
			this.rightPanel.Controls.SetChildIndex( this.readOutSMax, 0 ) ;
			this.rightPanel.Controls.SetChildIndex( this.splitterSmax, 0 ) ;
			this.rightPanel.Controls.SetChildIndex( this.readOutPeak, 0 ) ;
			this.rightPanel.Controls.SetChildIndex( this.splitterPeak, 0 ) ;
			this.rightPanel.Controls.SetChildIndex( this.deltadiffReadout, 0 ) ;
			this.rightPanel.Controls.SetChildIndex( this.splitterDiff, 0 ) ;
			this.rightPanel.Controls.SetChildIndex( this.limitReadout, 0 ) ;
			this.rightPanel.Controls.SetChildIndex( this.splitterLimit, 0 ) ;
			this.rightPanel.Controls.SetChildIndex( this.labelHarmo, 0 ) ;
			this.rightPanel.Controls.SetChildIndex( this.comboBoxHarmonic, 0 ) ;
			// 
			// splitter1
			// 
			this.splitter1.Location = new System.Drawing.Point( 0, 629 ) ;
			this.splitter1.Size = new System.Drawing.Size( 687, 3 ) ;
			// 
			// displayedMeasurements
			// 
			this.displayedMeasurements.Size = new System.Drawing.Size( 229, 120 ) ;
			this.displayedMeasurements.TabIndex = 20 ;
			// 
			// selectorPlot
			// 
			this.selectorPlot.Size = new System.Drawing.Size( 687, 100 ) ;
			// 
			// splitter2
			// 
			this.splitter2.Location = new System.Drawing.Point( 687, 0 ) ;
			this.splitter2.Size = new System.Drawing.Size( 3, 732 ) ;
			// 
			// splitter3
			// 
			this.splitter3.BackColor = System.Drawing.SystemColors.Control ;
			this.splitter3.Location = new System.Drawing.Point( 0, 114 ) ;
			this.splitter3.Size = new System.Drawing.Size( 229, 3 ) ;
			this.splitter3.TabIndex = 11 ;
			// 
			// splitter4
			// 
			this.splitter4.BackColor = System.Drawing.SystemColors.Control ;
			this.splitter4.Location = new System.Drawing.Point( 0, 372 ) ;
			this.splitter4.Size = new System.Drawing.Size( 229, 3 ) ;
			// 
			// limitReadout
			// 
			this.limitReadout.Location = new System.Drawing.Point( 0, 588 ) ;
			this.limitReadout.Size = new System.Drawing.Size( 229, 54 ) ;
			// 
			// readOut
			// 
			this.readOut.AutoScroll = true ;
			this.readOut.BackColor = System.Drawing.SystemColors.Control ;
			this.readOut.Location = new System.Drawing.Point( 0, 317 ) ;
			this.readOut.Size = new System.Drawing.Size( 229, 110 ) ;
			this.readOut.TimeAndSpeedVisible = true ;
			// 
			// readOutSMax
			// 
			this.readOutSMax.Dock = System.Windows.Forms.DockStyle.Top ;
			this.readOutSMax.ListboxVisible = true ;
			this.readOutSMax.Location = new System.Drawing.Point( 0, 375 ) ;
			this.readOutSMax.Name = "readOutSMax" ;
			this.readOutSMax.Padding = new System.Windows.Forms.Padding( 5 ) ;
			this.readOutSMax.Size = new System.Drawing.Size( 229, 59 ) ;
			this.readOutSMax.TabIndex = 17 ;
			// 
			// readOutPeak
			// 
			this.readOutPeak.Dock = System.Windows.Forms.DockStyle.Top ;
			this.readOutPeak.ListboxVisible = true ;
			this.readOutPeak.Location = new System.Drawing.Point( 0, 437 ) ;
			this.readOutPeak.Name = "readOutPeak" ;
			this.readOutPeak.Padding = new System.Windows.Forms.Padding( 5 ) ;
			this.readOutPeak.Size = new System.Drawing.Size( 229, 57 ) ;
			this.readOutPeak.TabIndex = 16 ;
			// 
			// orbit
			// 
			this.orbit.AllowDrop = true ;
			this.orbit.AxesStyle = ChartFX.WinForms.AxesStyle.None ;
			this.orbit.AxisX.Visible = false ;
			this.orbit.AxisY.Visible = false ;
			this.orbit.BackColor = System.Drawing.SystemColors.Control ;
			this.orbit.Border = new ChartFX.WinForms.Adornments.SimpleBorder( ChartFX.WinForms.Adornments.SimpleBorderType.Color, System.Drawing.Color.FromArgb( 109, 125, 138 ) ) ;
			this.orbit.ContextMenus = false ;
			this.orbit.Dock = System.Windows.Forms.DockStyle.Top ;
			this.orbit.Location = new System.Drawing.Point( 0, 117 ) ;
			this.orbit.Name = "orbit" ;
			this.orbit.PlotAreaColor = System.Drawing.Color.Black ;
			this.orbit.PlotAreaMargin.Bottom = 5 ;
			this.orbit.PlotAreaMargin.Left = 5 ;
			this.orbit.PlotAreaMargin.Right = 15 ;
			this.orbit.PlotAreaMargin.Top = 5 ;
			this.orbit.Size = new System.Drawing.Size( 220, 200 ) ;
			this.orbit.TabIndex = 14 ;
			// 
			// deltadiffReadout
			// 
			this.deltadiffReadout.Dock = System.Windows.Forms.DockStyle.Top ;
			this.deltadiffReadout.ListboxVisible = true ;
			this.deltadiffReadout.Location = new System.Drawing.Point( 0, 497 ) ;
			this.deltadiffReadout.Name = "deltadiffReadout" ;
			this.deltadiffReadout.Padding = new System.Windows.Forms.Padding( 5 ) ;
			this.deltadiffReadout.Size = new System.Drawing.Size( 229, 88 ) ;
			this.deltadiffReadout.TabIndex = 25 ;
			// 
			// splitterLimit
			// 
			this.splitterLimit.Dock = System.Windows.Forms.DockStyle.Top ;
			this.splitterLimit.Location = new System.Drawing.Point( 0, 642 ) ;
			this.splitterLimit.Name = "splitterLimit" ;
			this.splitterLimit.Size = new System.Drawing.Size( 229, 3 ) ;
			this.splitterLimit.TabIndex = 27 ;
			this.splitterLimit.TabStop = false ;
			// 
			// splitterSmax
			// 
			this.splitterSmax.Dock = System.Windows.Forms.DockStyle.Top ;
			this.splitterSmax.Location = new System.Drawing.Point( 0, 434 ) ;
			this.splitterSmax.Name = "splitterSmax" ;
			this.splitterSmax.Size = new System.Drawing.Size( 229, 3 ) ;
			this.splitterSmax.TabIndex = 28 ;
			this.splitterSmax.TabStop = false ;
			// 
			// splitterPeak
			// 
			this.splitterPeak.Dock = System.Windows.Forms.DockStyle.Top ;
			this.splitterPeak.Location = new System.Drawing.Point( 0, 494 ) ;
			this.splitterPeak.Name = "splitterPeak" ;
			this.splitterPeak.Size = new System.Drawing.Size( 229, 3 ) ;
			this.splitterPeak.TabIndex = 29 ;
			this.splitterPeak.TabStop = false ;
			// 
			// splitterDiff
			// 
			this.splitterDiff.Dock = System.Windows.Forms.DockStyle.Top ;
			this.splitterDiff.Location = new System.Drawing.Point( 0, 585 ) ;
			this.splitterDiff.Name = "splitterDiff" ;
			this.splitterDiff.Size = new System.Drawing.Size( 229, 3 ) ;
			this.splitterDiff.TabIndex = 30 ;
			this.splitterDiff.TabStop = false ;
			// 
			// comboBoxHarmonic
			// 
			this.comboBoxHarmonic.ComboSize = new System.Drawing.Size( 120, 21 ) ;
			this.comboBoxHarmonic.BackColor = System.Drawing.SystemColors.Control ;
			this.comboBoxHarmonic.ComboIndex = -1 ;
			this.comboBoxHarmonic.ComboText = "" ;
			this.comboBoxHarmonic.Dock = System.Windows.Forms.DockStyle.Top ;
			this.comboBoxHarmonic.Location = new System.Drawing.Point( 0, 668 ) ;
			this.comboBoxHarmonic.MaximumSize = new System.Drawing.Size( 150, 21 ) ;
			this.comboBoxHarmonic.Name = "comboBoxHarmonic" ;
			this.comboBoxHarmonic.Size = new System.Drawing.Size( 150, 21 ) ;
			this.comboBoxHarmonic.TabIndex = 32 ;
			this.comboBoxHarmonic.AddRangItems( harmos ) ;
			this.comboBoxHarmonic.SelectedIndexChangedEvent += ComboBoxHarmoSelectedIndexChanged ;
			// 
			// labelHarmo
			// 
			this.labelHarmo.AutoSize = true ;
			this.labelHarmo.BackColor = System.Drawing.SystemColors.Control ;
			this.labelHarmo.Dock = System.Windows.Forms.DockStyle.Top ;
			this.labelHarmo.Location = new System.Drawing.Point( 0, 645 ) ;
			this.labelHarmo.Name = "labelHarmonicCombo" ;
			this.labelHarmo.Padding = new System.Windows.Forms.Padding( 5 ) ;
			this.labelHarmo.Size = new System.Drawing.Size( 70, 23 ) ;
			this.labelHarmo.TabIndex = 31 ;
			this.labelHarmo.Text = "Harmonics:" ;
			// 
			// OrbitXplorer
			// 
			this.Name = "OrbitXplorer" ;
			this.Size = new System.Drawing.Size( 921, OrbitXplorer.orbitdefaultWidth ) ;
			this.Controls.SetChildIndex( this.panel1, 0 ) ;
			this.Panel2.ResumeLayout( false ) ;
			( ( System.ComponentModel.ISupportInitialize )( this.chart ) ).EndInit() ;
			this.panel1.ResumeLayout( false ) ;
			this.panel1.PerformLayout() ;
			this.rightPanel.ResumeLayout( false ) ;
			this.rightPanel.PerformLayout() ;
			( ( System.ComponentModel.ISupportInitialize )( this.orbit ) ).EndInit() ;
			this.ResumeLayout( false ) ;
		}

		#endregion

		#region Utilities

		/// <summary>
		/// Tooltip text for the first pane's Y axis. It is the Y channel's node id, or empty when
		/// the physicals or the Y channel are missing.
		/// </summary>
		protected virtual string getYChannelTip( ITreeElement measurement )
		{
			string ret = string.Empty ;
			var physicalProvider = new PhysicalsProvider( measurement ) ;
			if ( physicalProvider.Physicals != null && physicalProvider.Physicals.YChannel != null )
			{
				ret = physicalProvider.Physicals.YChannel.NodeIdString ;
			}
			return ret ;
		}

		#endregion

		#endregion UI

		public override string PlotTitle => TextRepository.Instance.GetText( "Plot.OrbitXplorer.Text" ) ;

		#region Events

		/// <summary>
		/// After the base load, raises ResetScaling on the settings. That command returns through
		/// PlotModelChanged into showData, and the selector is refreshed afterwards.
		/// </summary>
		protected override void OnLoad( EventArgs e )
		{
			base.OnLoad( e ) ;
			Settings.raisePlotModelChanged( PlotModel.plotCommands.ResetScaling ) ;
			OnSelectorUpdate() ;
		}

		protected override void DoICursor_CursorChanged( object sender, CursorEventArgs e )
		{
			if ( plotArray.Count <= 0 )
			{
				return ;
			}

			// Stays "Unknown" for X axis types other than time and revolutions.
			string text = "Unknown" ;
			if ( e.PositionValue != TextRepository.Instance.GetText( "Plot.OutOfRange.Text" ) )
			{
				switch ( userDisplay.XAxis.Id )
				{
					case Xtype.Time :
						{
							// The engineering prefix is derived from the raw position, so a time
							// such as 0.002 gets a milli-style prefix in front of the axis unit.
							var format = new EngineeringUnit( e.Position ) ;
							text = userDisplay.XAxis.PhysicalParameter + ": " + e.PositionValue + " " + format.Prefix + userDisplay.XAxis.UnitText ;
							break ;
						}
					case Xtype.Revolutions :
						{
							text = userDisplay.XAxis.PhysicalParameter + ": " + e.PositionValue + " " + userDisplay.XAxis.UnitText ;
							break ;
						}
				}
			}
			else
			{
				// The out-of-range text is shown as is, without parameter name or unit.
				text = " " + e.PositionValue ;
			}

			// First() throws when the orbit plot array contains no IScalarPlot. The Count check
			// above only guards the main plotArray.
			var dualTime = orbitData.GetPlotArray().Values.OfType<IScalarPlot>().First() ;
			if ( dualTime.Data != null )
			{
				DateTime dataTime = dualTime.Data.TimeStamp ;
				// Data that cannot be displayed reports DateTime.MinValue instead of a stale time
				// stamp.
				dataTime = dualTime.Displayable ? dataTime : DateTime.MinValue ;
				// Speed and time come from the first scalar plot in the orbit data, not from the
				// measurement under the cursor.
				readOut.SetSpeedAndTime( dualTime.Data.Rpm, dualTime.Data.MaxRpm, dataTime, dataTime ) ;
			}
			// Example of the finished line: time text followed by "  [# 42]" for array index 42.
			text = text + "  [# " + e.ArrayIndex + "]" ;
			( ( ICursor )sender ).WriteLine( Color.White , 0, text ) ;

			// The X value is stored only when it maps to an index above 0. A position at index 0
			// keeps the previously stored value.
			if (userDisplay.GetXIndexFromValue(e.Position) > 0)
			{
				Settings.CursorXValue = e.Position;
			}

			int i = 1 ;

			// Measurements whose servers gave no value are filled in next, so every visible
			// measurement gets a line.
			var yvalues = ( ( DualTimeDisplay )userDisplay ).GetOverlayValues( e.Position, true ) ;
			InsertCursorTextForMeasurementsFromNotAvailableServers( yvalues ) ;

			// The SortedList is walked by index, so the lines follow key order, which is the
			// display number.
			for ( int serie = 0 ; serie < yvalues.Count ; serie++ )
			{
				( ( ICursor )sender ).WriteLine(((CursorString)yvalues.GetByIndex(serie)).col, i++, ((CursorString)yvalues.GetByIndex(serie)).text);
			}

			// The X and Y point lists at the cursor position drive the crosshair on the orbit
			// chart.
			ArrayList xPoints ;
			ArrayList yPoints ;
			( ( DualTimeDisplay )userDisplay ).GetCursorValues( e.Position, out xPoints, out yPoints ) ;
			( ( Orbit )orbitDriver ).UpdateCrosshairCursor( xPoints, yPoints ) ;
		}

		/// <summary>
		/// Adds a "no data" line for each visible measurement whose base display number has no
		/// overlay entry. Keying on that number sorts the line into the measurement's place among
		/// the others.
		/// </summary>
		protected override void InsertCursorTextForMeasurementsFromNotAvailableServers( SortedList yval )
		{
			for ( int serie = 0 ; serie < Settings.ShowMeasurements.Length ; serie++ )
			{
				if ( Settings.ShowMeasurements[serie].Visible )
				{
					// Each shown measurement has three consecutive display numbers, starting at
					// serie * 3 + 1. Example: series 0 uses 1..3 and series 1 uses 4..6.
					int displayNumber = serie * 3 + 1 ;
					for ( int j = 0 ; j < 3 ; j++ )
					{
						// Only the base display number is checked and added. After the first Add,
						// the key exists, so the later j iterations add nothing.
						if ( !yval.ContainsKey( displayNumber ) )
						{
							// The colour is read from a temporary Yaxis given the display number,
							// so it matches the curve colour of that number.
							var displayNumberColor = new CursorString()
													 {
														 col = new Yaxis { DisplayNumber = displayNumber + j }.CurveColor,
														 text = TextRepository.Instance.GetText( "Plot.NoData.Text" )
													 } ;
							yval.Add( displayNumber, displayNumberColor ) ;
						}
					}
				}
			}
		}

		#region Delta/Diffcursor
		/// <summary>
		/// Redraws both charts for the delta/diff range once the cursor is at rest. The range is
		/// coloured in the time chart, and the orbit chart is then either coloured the same way or
		/// redrawn with only that range. Exceptions are logged instead of being thrown.
		/// </summary>
		protected override void IDeltaDiffCursor_DoCursorChanged( DeltaDiffEventArgs e )
		{
			try
			{
				// Nothing is redrawn while the cursor is still being dragged. The update happens
				// once it stops.
				IuiCursor deltadiffcursor = cursorMaster.GetCursor( CursorNames.DeltadiffcursorName ) ;

				if ( deltadiffcursor != null && !deltadiffcursor.IsMoving )
				{
					// The two cursor positions may come in either order, so the smaller one
					// becomes the start index and the larger one the end index.
					int startIndex = e.Position1 < e.Position2 ? userDisplay.GetDataIndex( e.Position1 ) : userDisplay.GetDataIndex( e.Position2 ) ;
					// Positions are mapped to data indices first, so the range is in plot points.
					// For example, positions 2.0 and 1.0 give start index of 1.0 and end index of
					// 2.0.
					int endIndex = ( e.Position1 < e.Position2 ? userDisplay.GetDataIndex( e.Position2 ) : userDisplay.GetDataIndex( e.Position1 ) ) ;

					// Order of execution is important
					Settings.ShowDeltaDiffAsSection = Settings.ShowDeltaDiffAsSection || Settings.ShowMeasurements.Count() > 1 ;
					// The time chart section is always coloured. The orbit chart is coloured only
					// in colour mode; in section mode it shows just the selected range instead.
					ChartDriver.ColorPlotSection( startIndex, endIndex, userDisplay.XAxis.PlotPoints, CompassColor.Danger ) ;
					if ( !Settings.ShowDeltaDiffAsSection )
					{
						ChartDriver.AuxDriver.ColorPlotSection( startIndex, endIndex, userDisplay.XAxis.PlotPoints, CompassColor.Danger ) ;
					}
					if ( Settings.ShowDeltaDiffAsSection )
					{
						( ( DualTimeDisplay )userDisplay ).ShowSectionInOrbitWindow( startIndex, endIndex ) ;
					}

					// Trigger ticks for delta diff cursor
					IDictionaryEnumerator enumerator = plotArray.GetEnumerator() ;
					// Every plot holding DualTime data gets its trigger and direction marks again.
					// In section mode the series is cleared first and the marks cover only
					// startIndex..endIndex; otherwise they cover all points 0..PlotPoints-1.
					while ( enumerator.MoveNext() )
					{
						ITreeElement key = ( ITreeElement )enumerator.Key ;
						var ret1 = (( ScalarPlot )enumerator.Value).Data as DualTime;
						if (ret1 != null)
						{
							// The series index is the measurement's position in ShowMeasurements,
							// which is how the orbit driver numbers its curves.
							var serie = GetSerieIndex(key);
							if ( Settings.ShowDeltaDiffAsSection )
							{
								(( Orbit )orbitDriver).ResetPlot( userDisplay.XAxis.PlotPoints, serie );
								orbitDriver.SetOrbitTriggerPoints(ret1.GetTriggerPoints(), serie, startIndex, endIndex) ;
								orbitDriver.SetOrbitRevolutionDirection(ret1.GetTriggerPoints(), serie, startIndex, endIndex) ;
							}
							else
							{
								orbitDriver.SetOrbitTriggerPoints(ret1.GetTriggerPoints(), serie, 0, userDisplay.XAxis.PlotPoints - 1) ;
								orbitDriver.SetOrbitRevolutionDirection(ret1.GetTriggerPoints(), serie, 0, userDisplay.XAxis.PlotPoints - 1) ;
							}
						}
					}
				}
			}
			catch ( Exception ex )
			{
				log.ErrorFormat( "DoCursorChanged error {0}", ex.Message ) ;
			}
		}

		/// <summary>
		/// Builds the delta/diff readout. A title line comes first, then the position difference,
		/// then for each shown measurement its value-difference lines followed by its pin lines.
		/// The lines are written in order with indices 0, 1, 2 and so on, and any exception is
		/// logged.
		/// </summary>
		protected override void IDeltaDiffCursor_WriteReadout( object sender, DeltaDiffEventArgs e )
		{
			try
			{
				var cursorStrings = new List<CursorLine>() ;

				cursorStrings.Add( new CursorLine( Color.White, TextRepository.Instance.GetText( "Plot.ToggleDeltaDiffCursorCommand.Text" ) ) ) ;

				// Position Diff
				var differenceInPosition = GetPositionDiffCursorLine( e ) ;
				// The position difference is a single white line shared by all measurements.
				cursorStrings.Add( differenceInPosition ) ;

				// Value Delta
				var differenceInValueAxis = GetValueDiffCursorLine( e ) ;

				// Each block is assumed to hold the same number of lines per shown measurement.
				// Example: 8 value lines and 4 measurements give 2 per measurement. Integer
				// division drops any remainder, and a ShowMeasurements array of length zero would
				// throw, which the catch below logs.
				int differenceInValueAxisCount = differenceInValueAxis.Count() / Settings.ShowMeasurements.Length ;

				// Deltadiff Markers
				var differenceInPins = GetDeltaDiffPinsReadouts( e ) ;
				// Pins give 6 lines per measurement when all overlay entries exist: two cursors,
				// each with one header and two values.
				int differenceInPinsCount = differenceInPins.Count() / Settings.ShowMeasurements.Length ;

				// The value lines and the pin lines are interleaved per measurement, so every
				// measurement's readout is kept together.
				for ( int index = 0 ; index < Settings.ShowMeasurements.Count() ; index++ )
				{
					// Takes the slice index*count up to index*count + count. Example: with count
					// 2, measurement 1 gets entries 2 and 3.
					for ( int start = index * differenceInValueAxisCount ; start < ( index * differenceInValueAxisCount + differenceInValueAxisCount ) ; ++start )
					{
						cursorStrings.Add( differenceInValueAxis[start] ) ;
					}
					for ( int start = index * differenceInPinsCount ; start < ( index * differenceInPinsCount + differenceInPinsCount ) ; ++start )
					{
						cursorStrings.Add( differenceInPins[start] ) ;
					}
				}

				// Write Diff
				int j = 0 ;
				// The line index j matches the position in cursorStrings, so the readout shows the
				// lines in the order built above.
				foreach ( CursorLine cursorString in cursorStrings )
				{
					( ( IDeltaDiffCursor )sender ).WriteLine(cursorString.Color, j, cursorString.FormattedText);
					j++ ;
				}
			}
			catch ( Exception ex )
			{
				log.ErrorFormat( "DoCursorChanged: {DiffCursor Readout error: }", ex.Message ) ;
			}
		}

		/// <summary>
		/// Returns one line per curve holding the value at the lower position minus the value at
		/// the higher one. Example: 3.2 at 1.0 s and 2.5 at 2.0 s gives 0.7, so a rising curve
		/// yields a negative difference.
		/// </summary>
		protected override List<CursorLine> GetValueDiffCursorLine( DeltaDiffEventArgs e )
		{
			List<CursorLine> ret = new List<CursorLine>() ;
			// The positions are normalised so position1 is never greater than position2, and their
			// readout strings are swapped along with them.
			double position1 = ( e.Position1 >= e.Position2 ) ? e.Position2 : e.Position1 ;
			double position2 = ( e.Position1 >= e.Position2 ) ? e.Position1 : e.Position2 ;
			string position1Value = ( e.Position1 >= e.Position2 ) ? e.Position2Value : e.Position1Value ;
			string position2Value = ( e.Position1 >= e.Position2 ) ? e.Position1Value : e.Position2Value ;
			var colors = new List<Color>() ;
			// Values are read at both positions through GetCursorValue, which returns -1 where a
			// reading is invalid.
			List<double> cursorValuesWOUnit1 = GetCursorValue( position1, position1Value, out colors ) ;
			// Both calls overwrite the colour list, so the colours come from position2. That is
			// valid only because both positions yield the same curves in the same order.
			List<double> cursorValuesWOUnit2 = GetCursorValue( position2, position2Value, out colors ) ;
			string text ;

			// The first measurement with a Y axis supplies the unit for every curve's difference.
			IYaxis yAxisForUnit = null ;
			foreach ( ShowMeasurement measurement in Settings.ShowMeasurements )
			{
				IYaxis curYaxis = userDisplay.GetYAxis( measurement.Measurement ) ;
				if ( curYaxis != null )
					{
					yAxisForUnit = curYaxis ;
					break ;
				}
			}

			// The loop stops at the shortest list, because GetCursorValue can skip entries while
			// still adding a colour for them.
			for ( int curveDisplayed = 0 ; curveDisplayed < cursorValuesWOUnit1.Count && curveDisplayed < cursorValuesWOUnit2.Count && curveDisplayed < colors.Count ; curveDisplayed++ )
			{
				// A value of -1 marks an invalid or out-of-range reading in GetCursorValue. Any
				// curve with that marker shows the invalid text instead of a difference.
				if ( cursorValuesWOUnit1[curveDisplayed] != -1 && cursorValuesWOUnit2[curveDisplayed] != -1 )
				{
					if ( yAxisForUnit == null )
					{
						text = string.Format( "{0}:\t\t {1} ", TextRepository.Instance.GetText( "Plot.DeltaDiffOrbitAmp.Text" ), TextRepository.Instance.GetText( "Plot.InvalidValue.Text" ) ) ;
					}
					else
					{
						text = string.Format( "{0}:\t\t {1} ",
							TextRepository.Instance.GetText( "Plot.DeltaDiffOrbitAmp.Text" ),
							yAxisForUnit.FormattedDiff( cursorValuesWOUnit1[curveDisplayed] - cursorValuesWOUnit2[curveDisplayed], yAxisForUnit.Units.Unit )
							.Replace( "\t", " " ) ) ;
					}
				}
				else
				{
					text = string.Format( "{0}:\t\t {1} ", TextRepository.Instance.GetText( "Plot.DeltaDiffOrbitAmp.Text" ), TextRepository.Instance.GetText( "Plot.InvalidValue.Text" ) ) ;
				}

				// Each curve's line keeps that curve's colour, so the readout matches the plot
				// colours.
				ret.Add( new CursorLine( colors[curveDisplayed], text ) ) ;
			}
			return ret ;
		}

		/// <summary>
		/// For each shown measurement and for each of the two cursors (i = 0 and 1), adds a header
		/// line with the cursor position, followed by up to two value lines from the overlay values
		/// at that position. WriteReadout relies on this fixed per-measurement layout when it
		/// slices the list.
		/// </summary>
		protected override List<CursorLine> GetDeltaDiffPinsReadouts( DeltaDiffEventArgs e )
		{
			List<CursorLine> ret = new List<CursorLine>() ;
			for ( int measurementDisplayed = 0 ; measurementDisplayed < Settings.ShowMeasurements.Length ; measurementDisplayed++ )
			{
				for ( int i = 0 ; i < 2 ; i++ )
				{
					double tempPosition ;
					string positionText ;
					string strDeltaDiff ;
					string text1 ;
					string unitText ;
					// tempPosition selects the overlay values and appears in the header.
					// positionText decides below whether the values are replaced by the invalid
					// text.
					this.CreateDeltaDiffSubstrings( e, i, out tempPosition, out positionText, out strDeltaDiff, out text1, out unitText ) ;

					SortedList ypoints = userDisplay.GetOverlayValues( tempPosition ) ;

					// The position is printed with two decimals, for example 12.345 becomes
					// "12.35", followed by the unit text.
					string text = string.Format( "{0} {1}:\t\t {2} {3}\t ", strDeltaDiff, text1, tempPosition.ToString( "#0.00" ), unitText ) ;

					// The header takes the measurement's settings colour, while the value lines
					// below take the curve colours.
					ret.Add( new CursorLine( Settings.GetColor( measurementDisplayed ), text ) ) ;

					// The overlay values are taken to hold two entries per measurement, laid out
					// consecutively. Missing entries are skipped by the Count check.
					for ( int j = measurementDisplayed * 2 ; j < ( measurementDisplayed * 2 ) + 2 ; j++ )
					{
						if ( ypoints.Count > j )
						{
							var yValue = ( CursorString )ypoints.GetByIndex( j ) ;
							// When the cursor is out of range, every value line of that cursor
							// shows the invalid text instead of a stale value.
							string value = ( positionText == TextRepository.Instance.GetText( "Plot.OutOfRange.Text" ) ? TextRepository.Instance.GetText( "Plot.InvalidValue.Text" ) : yValue.text ) ;

							ret.Add( new CursorLine( yValue.col, string.Format( "\t{0}", value ) ) ) ;
						}
					}
				}
			}
			return ret ;
		}

		/// <summary>
		/// Returns the cursor span |Position1 - Position2|, by default in X axis units. Depending
		/// on Settings.ReadoutDifftype, it is converted to revolutions, seconds, Hz or CPM when the
		/// rpm of the first plot allows it.
		/// </summary>
		protected override CursorLine GetPositionDiffCursorLine( DeltaDiffEventArgs e )
		{
			// Invalid-value text, used when Hz or CPM cannot be computed.
			string result1 = string.Format( "{0} {1}:\t\t {2}",
				TextRepository.Instance.GetText( "Plot.DeltaDiffDiff.Text" ), TextRepository.Instance.GetText( "Plot.DeltaDiffInPosition.Text" ),
				TextRepository.Instance.GetText( "Plot.InvalidValue.Text" ) ) ;

			// The absolute value makes the span independent of which cursor is on the left.
			double num1 = Math.Abs( e.Position1 - e.Position2 ) ;
			string unitText = userDisplay.XAxis.UnitText ;
			// Default text in axis units. It stays unchanged whenever a case below does not
			// replace it, including Auto.
			string text = string.Format( "{0} {1}:\t\t {2:#,0.###}{3} ",
				TextRepository.Instance.GetText( "Plot.DeltaDiffDiff.Text" ),
				TextRepository.Instance.GetText( "Plot.DeltaDiffInPosition.Text" ), num1, unitText ) ;

			IDictionaryEnumerator enumerator = plotArray.GetEnumerator() ;
			// Without a leading DualTime, no rpm is available, so the plain position difference in
			// axis units is returned.
			if ( !enumerator.MoveNext() || ! ( (( ScalarPlot )enumerator.Value).Data is DualTime ) )
			{
				return new CursorLine( Color.White, text ) ;
			}

			DualTime ret = (( ScalarPlot )enumerator.Value).Data as DualTime ;
			bool isRevolutions = ( userDisplay.XAxis.Id == Xtype.Revolutions ) ;
			// The rpm comes only from the first entry in plotArray, so it stands for every
			// overlaid measurement.
			bool hasRPM = ( ret.Rpm > 0 ) ;

			string strDifferenceValue = string.Empty ;

			switch ( Settings.ReadoutDifftype )
			{
				case PlotModel.ReadoutDiffType.Revolutions :
				{
					// On a revolution axis, or without rpm, the default text in axis units stays.
					if ( ( !isRevolutions ) )
					{
						if ( hasRPM )
						{
							// A time span converts to revolutions by span * rpm / 60. Example: 0.5
							// s at 1200 rpm gives 10 revolutions.
							Double strDifferenceValueDouble = num1 * ret.Rpm / 60 ;
							strDifferenceValue = TextRepository.Instance.GetText( "PhysUnit.UNIT_REVOLUTIONS.Text" ) ;

							text = string.Format( "{0} {1}:\t\t {2:#,0.###}{3} ",
								TextRepository.Instance.GetText( "Plot.DeltaDiffDiff.Text" ),
								TextRepository.Instance.GetText( "Plot.DeltaDiffInPosition.Text" ), strDifferenceValueDouble, strDifferenceValue ) ;
						}
					}
					break ;
				}
				case PlotModel.ReadoutDiffType.Time :
				{
					// On a time axis, or without rpm, the default text in seconds stays.
					if ( ( isRevolutions ) )
					{
						if ( hasRPM )
						{
							// Revolutions convert to seconds by revs * 60 / rpm. Example: 10
							// revolutions at 1200 rpm gives 0.5 s.
							Double strDifferenceValueDouble = num1 * 60 / ( ret.Rpm ) ;
							strDifferenceValue = TextRepository.Instance.GetText( "PhysUnit.UNIT_SECOND.Text" ) ;
							text = string.Format( "{0} {1}:\t\t {2:#,0.###}{3} ",
								TextRepository.Instance.GetText( "Plot.DeltaDiffDiff.Text" ),
								TextRepository.Instance.GetText( "Plot.DeltaDiffInPosition.Text" ), strDifferenceValueDouble, strDifferenceValue ) ;
						}
					}
					break ;
				}
				case PlotModel.ReadoutDiffType.Hz :
				{
					// A zero span or a missing rpm would divide by zero, so the invalid-value text
					// is shown instead.
					if ( num1 < double.Epsilon || !hasRPM )
					{
						text = result1 ;
					}
					else
						{
						strDifferenceValue = TextRepository.Instance.GetText( "PhysUnit.UNIT_HERTZ.Text" ) ;
						double strDifferenceValueDouble ;
						if ( isRevolutions )
						{
							// The revolution span is first turned into a period in seconds.
							// Example: 2 revolutions at 1200 rpm is 0.1 s, which gives 10 Hz.
							strDifferenceValueDouble = 1 / ( num1 * 60 / ret.Rpm ) ;
						}
						else
						{
							// On a time axis the span already is the period. Example: 0.05 s gives
							// 20 Hz.
							strDifferenceValueDouble = 1 / ( num1 ) ;
						}
						text = string.Format( "{0} {1}:\t\t {2:#,0.###}{3} ",
								TextRepository.Instance.GetText( "Plot.DeltaDiffDiff.Text" ),
								TextRepository.Instance.GetText( "Plot.DeltaDiffInPosition.Text" ), strDifferenceValueDouble, strDifferenceValue ) ;
						}
					break ;
				}
				case PlotModel.ReadoutDiffType.CPM :
				{
					if ( num1 < double.Epsilon || !hasRPM )
					{
						text = result1 ;
					}
					else
						{
						strDifferenceValue = TextRepository.Instance.GetText( "PhysUnit.UNIT_CPM.Text" ) ;

						double strDifferenceValueDouble ;
						if ( isRevolutions )
						{
							// Same as Hz, times 60. Example: 2 revolutions at 1200 rpm gives 600
							// cpm.
							strDifferenceValueDouble = 1 / ( num1 * 60 / ( ret.Rpm ) ) * 60 ;
						}
						else
						{
							// On a time axis: 0.05 s gives 1 / 0.05 * 60 = 1200 cpm.
							strDifferenceValueDouble = 1 / ( num1 ) * 60 ;
						}

						text = string.Format( "{0} {1}:\t\t {2:#,0.###}{3} ", TextRepository.Instance.GetText( "Plot.DeltaDiffDiff.Text" ), TextRepository.Instance.GetText( "Plot.DeltaDiffInPosition.Text" ), strDifferenceValueDouble, strDifferenceValue ) ;
						}
					break ;
				}
			}

			return new CursorLine( Color.White, text ) ;
		}

		#endregion

		/// <summary>
		/// The base handling runs first. Each command then updates readout visibility, redraws
		/// through showData, or, for Update, refetches data and the selector. Commands not listed
		/// need nothing extra here.
		/// </summary>
		protected override void PlotModelChanged( PlotModel.plotCommands cmd )
		{
			base.PlotModelChanged( cmd ) ;
			switch ( cmd )
			{
				case PlotModel.plotCommands.AxisChange :
				case PlotModel.plotCommands.ShowAlarmLimits :
					{
						// The limit readout and its splitter follow Settings.LimitCursor together.
						limitReadout.Visible = Settings.LimitCursor ;
						splitterLimit.Visible = limitReadout.Visible ;
						if ( cmd == PlotModel.plotCommands.AxisChange )
						{
							// Only an axis change deregisters the chart's axis-change handling
							// before the redraw.
							ChartDriver.DeregisterAxisChange() ;
						}
						showData() ;
						break ;
					}
				case PlotModel.plotCommands.ResetScaling :
				case PlotModel.plotCommands.dualCommand :
				case PlotModel.plotCommands.dualMultiCommand :
					{
						showData() ;
						break ;
					}
				case PlotModel.plotCommands.Update :
					{
						// Deleted measurements are cleaned up before new data is requested.
						dataRequest.FindAndCleanupDeletedMeasurement() ;

						RequestDataFromModel() ;

						// Show hide limit cursor
						limitReadout.Visible = Settings.LimitCursor ;
						splitterLimit.Visible = limitReadout.Visible ;

						// Update Selector
						selectorRequest.CleanUp() ;
						( selectorRequest as SelectorOverlayDataRequest ).FindAndCleanupDeletedMeasurement() ;
						// The selector is redrawn directly after its data request has been cleaned
						// up.
						selectorPlot_PlotUpdate( this, new DisplayUpdateArgs( PlotDataUpdateMode.Selector ) ) ;

						// May rebuild orbitPhysicals and orbitData when this update changed the
						// first shown measurement.
						UpdatePhysicalProvider() ;

						break ;
					}
				case PlotModel.plotCommands.ShowGrid :
				{
					// Grid commands affect only the orbit chart here.
					orbitDriver.SetGrid( true ) ;
					break ;
				}
				case PlotModel.plotCommands.HideGrid :
				{
					orbitDriver.SetGrid( false ) ;
					break ;
				}
				case PlotModel.plotCommands.ShowPeakCursor :
				{
					readOutPeak.Visible = true ;
					splitterPeak.Visible = true ;
					break ;
				}
				case PlotModel.plotCommands.HidePeakCursor :
				{
					readOutPeak.Visible = false ;
					splitterPeak.Visible = false ;
					break ;
				}
				case PlotModel.plotCommands.ShowSMaxCursor :
				{
					readOutSMax.Visible = true ;
					splitterSmax.Visible = true ;
					break ;
				}
				case PlotModel.plotCommands.HideSMaxCursor :
				{
					readOutSMax.Visible = false ;
					splitterSmax.Visible = false ;
					break ;
				}
				case PlotModel.plotCommands.ShowDeltaDiffCursor :
					{
						deltadiffReadout.Visible = true ;
						if ( Settings.XAxisManualScaling )
						{
							// With manual X scaling, both stored delta/diff positions are set to
							// -1 before showData creates the cursor.
							Settings.DeltaDiffXCursor1 = Settings.DeltaDiffXCursor2 = -1 ;
						}
						showData() ;
						// showData has just recreated the delta/diff cursor, so it is fetched
						// again by name and made the key cursor.
						cursorMaster.KeyCursor = cursorMaster.GetCursor( CursorNames.DeltadiffcursorName ) ;
						break ;
					}
				case PlotModel.plotCommands.HideDeltaDiffCursor :
					{
						deltadiffReadout.Visible = false ;
						// The cursor is removed before the colours are reset, and the redraw
						// follows.
						cursorMaster.RemoveCursor( CursorNames.DeltadiffcursorName ) ;
						ChartDriver.ColorPlotSection( 0, 0, userDisplay.XAxis.PlotPoints, CompassColor.Danger ) ; // reset colors
						showData() ;
						break ;
					}
			}
		}

		/// <summary>
		/// Recreates orbitPhysicals and orbitData only when they are missing or when the first
		/// shown measurement's plot key no longer matches the node key of the current physicals.
		/// Both keys are compared in their string forms.
		/// </summary>
		private void UpdatePhysicalProvider()
		{
			// Index 0 needs at least one shown measurement. The constructor adds one when the list
			// is empty.
			var elemToWatch = Settings.ShowMeasurements[0].Measurement ;

			// Create Physicals if first time use
			if ( orbitPhysicals == null || orbitPhysicals.PhysicalsX == null || orbitPhysicals.PhysicalsX.Physicals == null || orbitPhysicals.PhysicalsX.Physicals.NodeKey.ToString() != elemToWatch.PlotKey.ToString() )
			{
				orbitPhysicals = new PlotPhysicals( elemToWatch ) ;
				// The finished handler is registered before initialization starts, so it is in
				// place whenever initialization completes.
				orbitPhysicals.RegisterForFinished(OrbitPlotPhysicals_Finished);
				orbitPhysicals.StartInititalizationOrbit();
				// orbitData shares Settings and plotArray with the rest of this class and is built
				// on the new physicals.
				orbitData = new OrbitData(Settings, plotArray, orbitPhysicals) ;
			}
		}

		/// <summary>
		/// Central redraw, skipped while the resource manager disallows updates. It drops the
		/// single cursor, gets a fresh user display, resets each orbit series from its trigger
		/// points, collects one DualTime per visible measurement for the peak and SMax readouts,
		/// recreates the cursors, restores the key cursor and re-squares the orbit chart.
		/// Exceptions are logged as warnings.
		/// </summary>
		protected override void showData()
		{
			if ( ressourceManager.UpdateAllowed )
			{
				try
				{
					// The key cursor is remembered because RemoveAllCursors below discards it. It
					// is restored by name afterwards.
					var keydisplay = cursorMaster.KeyCursor ;

					if ( userDisplay != null )
					{
						userDisplay.CursorRemove( CursorNames.SingleCursorName ) ;
					}

					ArrayList plotarray = new ArrayList() ;
					// A new user display replaces the old one on every redraw, so references to
					// the previous display go stale here.
					userDisplay = orbitData.Show(ChartDriver, isTracking) ;
					Hashtable plots = orbitData.GetPlotArray() ;
					// Sort out data for various axis
					for ( int num = 0 ; num < plots.Count ; num++ )
					{
						// An outer loop over display numbers 0..Count-1 with an inner scan picks
						// the plots in display-number order instead of hashtable order. A plot
						// whose display number lies outside that range is never picked.
						foreach ( DictionaryEntry item in plots )
						{
							var plot = ( ScalarPlot )item.Value ;
							var elem = ( ITreeElement )item.Key ;
							if ( plot.Axis.DisplayNumber == num )
							{
								DualTime ret1 = plot.Data as DualTime ;
								if ( ret1 != null )
								{
									var serie = GetSerieIndex(elem);

									var triggerPoints = ( ret1 ).GetTriggerPoints() ;
									( ( Orbit )orbitDriver ).ResetPlot( userDisplay.XAxis.PlotPoints, serie ) ;
									// Trigger and direction marks cover the full range
									// 0..PlotPoints-1. The delta/diff handler narrows them later
									// when section mode is active.
									orbitDriver.SetOrbitTriggerPoints( triggerPoints, serie, 0, userDisplay.XAxis.PlotPoints - 1 ) ;
									orbitDriver.SetOrbitRevolutionDirection( triggerPoints, serie, 0, userDisplay.XAxis.PlotPoints - 1 ) ;
								}

								ShowRpmValueInSelector() ;

								// A plot that cannot be displayed is swapped for an empty DualTime
								// so the readout controllers still get one entry per visible
								// measurement.
								if ( !plot.Displayable || ret1 == null )
								{
									ret1 = new DualTime( ( Dut )null ) ;
								}
								if ( ret1 == null || !IsMeasurementVisible( elem ) )
								{
									break ;
								}
								// Only visible measurements reach the readout controllers, one
								// entry each, in display-number order.
								plotarray.Add( ret1 ) ;
								break ;
							}
						}

						// show hide readouts
						readOutPeak.Visible = Settings.ShowPeak ;
						// Readout visibility is reapplied from the settings on every pass of the
						// loop.
						splitterPeak.Visible = Settings.ShowPeak ;
						readOutSMax.Visible = Settings.ShowSMax ;
						splitterSmax.Visible = Settings.ShowSMax ;
					}

					// The peak readout is computed from the collected DualTime list against the
					// current user display.
					var peakReadOutController = new PeakReadOutController( plotarray, userDisplay, readOutPeak, Settings ) ;
					peakReadOutController.CalculatePeak() ;

					var sMaxReadOutController = new SMaxReadOutController( plotarray, readOutSMax, userDisplay, Settings ) ;
					sMaxReadOutController.CalculateSMaxMulti() ;

					// Create Cursors
					cursorMaster.RemoveAllCursors() ;
					// Each redraw creates a new delta/diff cursor, and a single cursor only if
					// that cursor is active in the settings.
					var factory = new CursorFactory( cursorMaster, Settings ) ;
					factory.CreateDeltaDiffCursor( userDisplay, deltadiffReadout, IDeltaDiffCursor_CursorChanged ) ;
					factory.CreateSingleCursorIfActive( userDisplay, readOut, ICursor_CursorChanged ) ;
					deltadiffReadout.Visible = Settings.ShowDeltadiffCursor ;
					splitterDiff.Visible = deltadiffReadout.Visible ;

					if ( keydisplay != null )
					{
						cursorMaster.KeyCursor = cursorMaster.GetCursor( keydisplay.Name ) ;
					}

					// Always refocus on the selector!
					if ( selectorPlot.TimeSpan.Focused )
					{
						chart.Focus() ;
					}

					// Raising a Bounds layout makes OrbitLayout re-square the orbit plot.
					orbit.PerformLayout( orbit, "Bounds" ) ;
					// Resetting the flag after each display marks the shown data as consumed.
					Settings.LastValidData = false ;
				}
				catch ( Exception ex )
				{
					log.Warn( "Caught this while updating display: " + ex ) ;
				}
			}
		}

		/// <summary>
		/// An element that is not among the shown measurements counts as hidden.
		/// </summary>
		private bool IsMeasurementVisible( ITreeElement elem )
		{
			foreach ( var measurement in Settings.ShowMeasurements )
			{
				// Measurements are matched by the string form of their plot key, not by reference,
				// so elements rebuilt from the cache still match.
				if ( measurement.Measurement.PlotKey.ToString() == elem.PlotKey.ToString() )
				{
					return measurement.Visible ;
				}
			}
			return false ;
		}

		/// <summary>
		/// Maps a plot key to the orbit series index, which is its position in ShowMeasurements.
		/// For example, the third shown measurement draws into series 2.
		/// </summary>
		private int GetSerieIndex( ITreeElement key )
		{
			int index = 0 ;
			foreach ( var t in Settings.ShowMeasurements )
			{
				if ( t.Measurement.PlotKey.ToString().Equals( key.PlotKey.ToString() ) )
				{
					return index ;
				}
				index++ ;
			}
			// An unknown key falls back to series 0 and so draws into the first series.
			return 0 ;
		}

		#region Event handlers

		#region Context menu/Plot change

		/// <summary>
		/// Restages the measurement list menu on each opening. When a measurement is selected, the
		/// go-to, snapshot and delete items are added, and delete and disable-snapshot are enabled
		/// only when allowed.
		/// </summary>
		protected override void ContextMenuStripOpening( object sender, CancelEventArgs e )
		{
			// Cleating all items from context menu strip allows dynamic staging
			displayedMeasurements.contextMenuStrip.Items.Clear() ;

			if ( displayedMeasurements.SelectedMeasurement != null )
			{
				// Deleting is allowed only while more than one measurement remains.
				displayedMeasurements.DeleteMenu.Enabled = Settings.SelectorMeasurement.Measurement != null && Settings.SelectorMeasurement.Measurement.IdValid && Settings.ShowMeasurements.Length > 1 ;

				displayedMeasurements.contextMenuStrip.Items.AddRange( new ToolStripItem[]
															 {
																displayedMeasurements.GoToMenu,
																displayedMeasurements.SnapshotMenu,
																displayedMeasurements.DeleteMenu
															 } ) ;

				// Define if disable snapshot should be enabled
				bool showDisableSnapshot = false ;
				ITreeElement measurement = displayedMeasurements.SelectedMeasurement.Measurement ;
				// Disable-snapshot is enabled only when the measurement has an overlay and its
				// plot is currently showing a snapshot.
				if ( userDisplay != null && userDisplay.OverlayGet( measurement ) != null && plotArray.Count > 0 && ( ( IScalarPlot )plotArray[measurement] ).ShowSnapShot )
				{
					showDisableSnapshot = true ;
				}
				displayedMeasurements.DisableSnapshotMenu.Enabled = showDisableSnapshot ;
			}

			// Cancels menu if no entries are staged (could come from external call)
			e.Cancel = displayedMeasurements.contextMenuStrip.Items.Count < 1 ;
		}

		#endregion

		#region Drag and drop

		/// <summary>
		/// Filter for drops. It requires the base checks, a measurement id, fewer than four shown
		/// measurements, a DUT type, a valid id and a setup that matches the first measurement.
		/// Each rejection with a reason writes that reason to the status bar.
		/// </summary>
		protected override bool isSupportedMeasurement( ITreeElement element )
		{
			if ( !base.isSupportedMeasurement( element ) )
			{
				return false ;
			}

			// Any previous drop message is cleared before the new checks post their own.
			DataModelSubsystem.StatusBarService.ShowText( string.Empty ) ;

			if ( element.Id == null || element.Id.Measurement == null )
			{
				return false ;
			}

			// At most four measurements can be overlaid.
			if ( Settings.ShowMeasurements.Count() >= 4 )
			{
				DataModelSubsystem.StatusBarService.ShowText( TextRepository.Instance.GetText( "Plot.UnsupportedDrop.Text" ) + ": " + TextRepository.Instance.GetText( "Plot.MaximumOverlayDuts.Text" ) ) ;
				return false ;
			}

			if ( ! element.Id.Measurement.Type.IsDut )
			{
				DataModelSubsystem.StatusBarService.ShowText( TextRepository.Instance.GetText( "Plot.UnsupportedDrop.Text" ) + ": " + TextRepository.Instance.GetText( "Plot.WrongSetup.Text" ) ) ;
				return false ;
			}

			// IdValid is checked before the setup comparison, so physicals are loaded only for
			// valid ids.
			return element.IdValid && IsSetupCompatible( element ) ;
		}

		/// <summary>
		/// With no shown measurements, any element is accepted.
		/// </summary>
		private bool IsSetupCompatible( ITreeElement element )
		{
			if ( Settings.ShowMeasurements.Any() )
			{
				var baseProvider = new PhysicalsProvider( Settings.ShowMeasurements[0].Measurement ) ;
				var testProvider = new PhysicalsProvider( element ) ;

				// testProvider is null-checked but baseProvider is not. A new measurement must
				// share the unit and the tracking mode of the first one.
				bool isUnit = ( testProvider.Physicals != null && baseProvider.Physicals.Unit == testProvider.Physicals.Unit ) ;
				bool isSpectrumTracking = testProvider.Physicals != null && baseProvider.Physicals.IsSpectrumTracking == testProvider.Physicals.IsSpectrumTracking ;
				bool supported = isUnit && isSpectrumTracking ;
				if ( !supported )
				{
					DataModelSubsystem.StatusBarService.ShowText( TextRepository.Instance.GetText("Plot.UnsupportedDrop.Text") + ": " + TextRepository.Instance.GetText("Plot.WrongSetup.Text") );
				}
				return supported ;
			}
			return true ;
		}

		/// <summary>
		/// Nothing can be dropped onto the selector of this explorer.
		/// </summary>
		protected override bool isSupportedSelectorMeasurement( ITreeElement element )
		{
			return false ;
		}

		/// <summary>
		/// A dropped measurement is added both as selector and as shown measurement. Nothing is
		/// redrawn directly here.
		/// </summary>
		protected override void treeElementDropped( object sender, DragEventArgs e )
		{
			ITreeElement measurement = extractMeasurementFromDrop( e ) ;

			SelectorMeasurement selectorMeasurement = new SelectorMeasurement( measurement ) ;
			Settings.AddSelectorMeasurement( selectorMeasurement ) ;

			// Dropped measurements show alarm limits, unlike the initial one.
			ShowMeasurement newMeasurement = new ShowMeasurement( measurement ) { ShowAlarmLimits = true } ;
			Settings.AddShowMeasurement( newMeasurement ) ;
		}

		#endregion

		/// <summary>
		/// Creates the three orbit-specific items after the base entries.
		/// AddItemsPlotXplorerContextMenu appends them to the menu.
		/// </summary>
		protected override void CreateXplorerContextMenuEntries()
		{
			base.CreateXplorerContextMenuEntries() ;

			showDeltaDiffAsSection = new ToolStripMenuItemEx( TextRepository.Instance.GetText( "Plot.DeltaDiffAsSection.Text" ), ShowDeltaDiffAsSection ) ;
			showDeltaDiffAsColor = new ToolStripMenuItemEx( TextRepository.Instance.GetText( "Plot.DeltaDiffAsColor.Text" ), ShowDeltaDiffAsColor ) ;
			orbitDirectionSetup = new ToolStripMenuItemEx( TextRepository.Instance.GetText( "Plot.ShaftCenterlineProperties.Text" ), OrbitPlotRotationSetup ) ;
		}

		protected override void AddItemsPlotXplorerContextMenu()
		{
			base.AddItemsPlotXplorerContextMenu() ;
			plotXplorerContextMenuStrip.Items.AddRange( new ToolStripItem[] { showDeltaDiffAsSection, showDeltaDiffAsColor, orbitDirectionSetup } ) ;
		}

		/// <summary>
		/// The three orbit items are available only when the mouse is over the orbit chart. The
		/// section and colour items behave as a radio pair and are enabled only while the
		/// delta/diff cursor is shown. Exceptions are logged as warnings.
		/// </summary>
		protected override void PlotXplorerContextMenuStrip_Opening( object sender, CancelEventArgs e )
		{
			try
			{
				base.PlotXplorerContextMenuStrip_Opening( sender, e ) ;
				bool xyplot = MouseHitOrbitChart ;
				showDeltaDiffAsSection.Available = xyplot ;
				showDeltaDiffAsColor.Available = xyplot ;
				orbitDirectionSetup.Available = xyplot ;

				showDeltaDiffAsSection.Checked = Settings.ShowDeltaDiffAsSection ;
				showDeltaDiffAsSection.Enabled = Settings.ShowDeltadiffCursor ;
				// With several measurements, only section mode is allowed. Opening the menu writes
				// that back to the settings.
				if ( Settings.ShowMeasurements.Count() <= 1 )
				{
					showDeltaDiffAsColor.Checked = !Settings.ShowDeltaDiffAsSection ;
					showDeltaDiffAsColor.Enabled = Settings.ShowDeltadiffCursor ;
				}
				else
				{
					Settings.ShowDeltaDiffAsSection = true ;
					showDeltaDiffAsSection.Checked = true ;
					showDeltaDiffAsColor.Checked = false ;
					showDeltaDiffAsColor.Enabled = false ;
				}

				// Cancels menu if no entries are staged (could come from external call)
				e.Cancel = CancelXplorerContextMenuOpening() ;
			}
			catch ( Exception ex )
			{
				log.Warn( "Caught this while executing context menu of orbit plot: " + ex ) ;
			}
		}

		/// <summary>
		/// Turns snapshots off for all measurements, then loads one for the first shown
		/// measurement. BlockByDialog stays set for the whole call and is cleared in finally, on
		/// the early returns as well.
		/// </summary>
		protected override void loadSnapshot_Click( object sender, EventArgs e )
		{
			try
			{
				// loading the snapshot should not show any dialogs
				ressourceManager.BlockByDialog = true ;

				if ( userDisplay == null )
				{
					return ;
				}

				snapshothandler.DisableSnapshotForAll( userDisplay ) ;

				ITreeElement elem = Settings.ShowMeasurements[0].Measurement ;
				if ( elem == null )
				{
					return ;
				}
				snapshothandler.LoadSnapshot(elem, userDisplay);
				// The waiting variant of showData is used after loading.
				showDataWaiting() ;
			}
			catch ( Exception ex )
			{
				ErrorHandler.GetInstance().Error( typeof( PlotXplorer ).FullName + "loadSnapshot_Click", ex ) ;
			}
			finally
			{
				ressourceManager.BlockByDialog = false ;
			}
		}

		protected override void disableSnapshot_Click( object sender, EventArgs e )
		{
			// Turns snapshots off for every measurement, not just the selected one, and then
			// redraws.
			snapshothandler.DisableSnapshotForAll( userDisplay ) ;
			showDataWaiting() ;
		}

		#region Chart axis / Y Axis

		/// <summary>
		/// Builds a Y axis tooltip listing, one per line, each loaded measurement that owns the
		/// axis. With several panes, pane 0 shows the Y channel id, pane 1 the bearing id and any
		/// further pane the measurement id. With one pane, ownership follows PreferedChartYaxis:
		/// for example, preferred axis 2 matches chart axes 2 and 3.
		/// </summary>
		protected override string getYAxisTip( ChartFX.WinForms.Axis chartAxis )
		{
			string ret = "" ;
			IYaxis displayedAxis ;
			ChartFX.WinForms.AxisCollection axesY = chart.AxesY ;

			foreach ( ShowMeasurement measurement in Settings.ShowMeasurements )
			{
				if ( measurement.Measurement.IsLoaded )
				{
					displayedAxis = userDisplay.GetYAxis( measurement.Measurement ) ;
					if ( displayedAxis != null )
					{
						if ( chart.Panes != null && chart.Panes.Count > 1 )
						{
							for ( int i = 0 ; i < chart.Panes.Count ; i++ )
							{
								if ( chartAxis.Equals( chart.Panes[i].AxisY ) )
								{
									if ( ret != "" )
									{
										ret = ret + "\n" ;
									}
									if ( i == 0 )
									{
										ret = ret + ( getYChannelTip( measurement.Measurement ) ) ;
									}
									else if ( i == 1 )
									{
										ret = ret + ( getChannelTip( measurement.Measurement ) ) ;
									}
									else
									{
										ret = ret + ( measurement.Measurement.NodeIdString ) ;
									}
								}
							}
						}
						else
						{
							for ( int i = 0 ; i < axesY.Count ; i++ )
							{
								if ( chartAxis.Equals( chart.AxesY[i] ) )
								{
									// Each measurement owns its preferred chart axis and the axis
									// after it.
									if ( displayedAxis.PreferedChartYaxis == i || displayedAxis.PreferedChartYaxis == i - 1 )
									{
										if ( ret != "" )
										{
											ret = ret + "\n" ;
										}
										ret = ret + ( measurement.Measurement.NodeIdString ) ;
									}
								}
							}
						}
					}
				}
			}
			return ret ;
		}

		/// <summary>
		/// Returns the node id of the element at server/database/node id of the measurement's plot
		/// key. Without a cached element it returns the measurement's own id.
		/// </summary>
		protected string getChannelTip( ITreeElement measurement )
		{
			string result = string.Empty ;
			NodeKey pKey = measurement.PlotKey ;
			// The bearing is looked up as the node under server/database/node id. When it is not
			// in the cache, the measurement's own id is used.
			ITreeElement bearing = TreeElementProvider.GetElementFromCache( new NodeKey( String.Format( "{0}/{1}/{2}", pKey.Server, pKey.Database, pKey.NodeId ) ) ) ;
			if ( bearing != null )
			{
				result = ( bearing ).NodeIdString ;
			}
			else
			{
				result = measurement.NodeIdString ;
			}

			return result ;
		}

		/// <summary>
		/// Returns the rpm of the first shown measurement, printed as a whole number with the rpm
		/// unit, or empty text when the measurement is not loaded or the rpm is invalid or not
		/// positive.
		/// </summary>
		protected override string getXAxisTip( Axis chartAxis )
		{
			string text = "" ;
			if ( Settings.ShowMeasurements.Length != 0 && Settings.ShowMeasurements[0].Measurement.IsLoaded )
			{
				var refmeasurement = Settings.ShowMeasurements[0].Measurement ;
				// The rpm is shown only when it is valid and positive. A plotArray missing the key
				// would throw here.
				if ( ( ( IScalarPlot )plotArray[refmeasurement] ).Data.Rpm != ( float )MeasurementValue.InvalidValue && ( ( IScalarPlot )plotArray[refmeasurement] ).Data.Rpm > 0 )
				{
					text = ( ( IScalarPlot )plotArray[refmeasurement] ).Data.Rpm.ToString( "######" ) + "  " + TextRepository.Instance.GetText( "PhysUnit.UNIT_RPM.Text" ) ;
				}
			}
			return text ;
		}

		/// <summary>
		/// Applies the same ownership rules as getYAxisTip but returns the first match. With
		/// several panes the pane index alone picks the axis, so the first loaded measurement's
		/// pass decides. Returns null when no axis matches.
		/// </summary>
		protected override IYaxis getAxis( Axis chartAxis )
		{
			ChartFX.WinForms.AxisCollection axesY = chart.AxesY ;
			foreach (ShowMeasurement measurement in Settings.ShowMeasurements)
			{
				if (measurement.Measurement.IsLoaded)
				{
					if (chart.Panes != null && chart.Panes.Count > 1)
					{
						for (int i = 0; i < chart.Panes.Count; i++)
						{
							if (chartAxis.Equals(chart.Panes[i].AxisY))
							{
								return ((DualTimeDisplay)userDisplay).GetYAxis(i);
							}
						}
					}
					else
					{
						IYaxis yaxis = userDisplay.GetYAxis(measurement.Measurement);

						for (int i = 0 ; i < axesY.Count ; i++)
						{
							if ( chartAxis.Equals( chart.AxesY[i] ) )
							{
								if ( yaxis.PreferedChartYaxis == i || yaxis.PreferedChartYaxis == i - 1 )
								{
									return yaxis ;
								}
							}
						}
					}
				}
			}
			return null ;
		}

		/// <summary>
		/// Opens the scaling dialog for the clicked axis. On OK it applies the result and redraws,
		/// and the dialog is disposed whichever button closed it.
		/// </summary>
		protected override void axisScaling( object sender, EventArgs e )
		{
			IYaxis yAxis = getAxis( chartAxis ) ;
			if ( yAxis != null )
			{
				AxisScale scale = new AxisScale( yAxis, getYAxisTip( chartAxis ) ) ;
				if ( scale.ShowDialog( this ) == DialogResult.OK )
				{
					// The chosen scale is applied to every loaded measurement, both linear and
					// log, not only the clicked axis.
					foreach ( ShowMeasurement measurement in Settings.ShowMeasurements )
					{
						if ( measurement.Measurement.IsLoaded )
						{
							measurement.ManualOverrideLin = scale.ManualScaling ;
							measurement.ScaleMaxLin = scale.YMax ;
							measurement.ScaleMinLin = scale.YMin ;
							measurement.ScaleMaxLog = scale.YMax ;
							measurement.ScaleMinLog = scale.YMin ;
						}
					}
					showData() ;
				}
				scale.Dispose() ;
			}
		}

		#endregion

		/// <summary>
		/// Hit test at the current mouse position, converted from screen to orbit client
		/// coordinates.
		/// </summary>
		protected bool MouseHitOrbitChart
		{
			get
			{
				var pos = orbit.PointToClient( Control.MousePosition ) ;
				var hitInfo = orbit.HitTest( pos.X, pos.Y ) ;

				// Clicks anywhere but the axis regions count as hits on the orbit chart for menu
				// purposes.
				return hitInfo != null && !( hitInfo.HitType == HitType.AxisScroll || hitInfo.HitType == HitType.AxisScrollEnd || hitInfo.HitType == HitType.AxisArea || hitInfo.HitType == HitType.AxisBar ) ;
			}
		}

		#region ServerConnectionStateChange
		/// <summary>
		/// Updates cached selector data for the server whose state changed, then lets the base
		/// refresh the plots. The keys are copied to a list first, because the loop assigns into
		/// the same dictionary it would otherwise be enumerating. Exceptions are logged as
		/// warnings.
		/// </summary>
		protected override void OnServerConnectionStateChanged( object sender, ConnectionStateChangedArgs e )
		{
			try
			{
				// Update Modified Selectorcache
				foreach ( var item in Settings.OverlaySelectorPlotData.Keys.OfType<ITreeElement>().ToList() )
				{
					if ( item.PlotKey.Server == e.ServerName )
					{
						if ( e.State == ConnectionState.Connected )
						{
							// On reconnect the cached tree element is refreshed instead of the
							// selector data being replaced.
							TreeElementProvider.Update( new CacheKey( typeof( ITreeElement ), item.PlotKey.ToString() ) ) ;
						}
						else
						{
							// A disconnected server's selector data is replaced by an empty range,
							// so stale values are not drawn.
							Settings.OverlaySelectorPlotData[item] = new EmptyCollection( UnixTime.FromDateTime( Settings.SelectorStartTime ), UnixTime.FromDateTime( Settings.SelectorEndTime ), Settings.PlotResolution ) ;
						}
					}
				}

				// Update Plots
				base.OnServerConnectionStateChanged( sender, e ) ;
				if ( e.State == ConnectionState.Connected )
				{
					// Selector data is rebuilt only after the base handler has refreshed the
					// plots.
					createSelectorData() ;
				}
			}
			catch ( Exception ex )
			{
				log.Warn( "Exception at OnServerConnetionStateChanged: " + ex.Message ) ;
			}
		}
		#endregion

		#region Harmonics combo
		/// <summary>
		/// Stores the chosen harmonic in the settings and redraws right away.
		/// </summary>
		protected virtual void ComboBoxHarmoSelectedIndexChanged( object sender, EventArgs e )
		{
			// The combo index maps directly onto the Harmonics enum order, which must match the
			// harmos array.
			Settings.AnalyzerLightPlotModel.Harmonic = ( AnalyzerLightPlotModel.Harmonics )comboBoxHarmonic.ComboIndex ;
			showData() ;
		}
		#endregion
		#endregion
		#endregion

		/// <summary>
		/// Width comes from this class and height from the base default.
		/// </summary>
		public override Size GetDefaultSize()
		{
			return new Size( OrbitXplorer.orbitdefaultWidth, plotdefaultHeight ) ;
		}

		#region Delta/Diff/Rotation

		/// <summary>
		/// Returns one numeric value per overlay curve at the position and, through colors, one
		/// colour per curve. Invalid readings become -1, and entries that cannot be converted are
		/// dropped, so ret can be shorter than colors.
		/// </summary>
		private List<double> GetCursorValue( double position, string positionValue, out List<Color> colors )
		{
			colors = new List<Color>() ;
			List<double> ret = new List<double>() ;
			SortedList ypoints1 = userDisplay.GetOverlayValues( position ) ;
			for ( int i = 0 ; i < ypoints1.Count ; i++ )
			{
				// Both the invalid text and an out-of-range position produce the -1 marker. The
				// colour is still recorded for every index.
				if ( ( ( CursorString )ypoints1.GetByIndex( i ) ).text == TextRepository.Instance.GetText( "Plot.InvalidValue.Text" ) ||
					 positionValue == TextRepository.Instance.GetText( "Plot.OutOfRange.Text" ) )
				{
					ret.Add( -1 ) ;
				}
				else
				{
					// Values without units are read at the same index i as the formatted list, so
					// both lists must share one order.
					SortedList ypoints = userDisplay.GetOverlayValuesWU( position ) ;
					// Values that are invalid or contain ';' are skipped without a marker. This
					// shortens ret compared with colors.
					if ( ypoints.GetByIndex( i ).ToString() != TextRepository.Instance.GetText( "Plot.InvalidValue.Text" ) && !ypoints.GetByIndex( i ).ToString().Contains( ";" ) )
					{
						ret.Add( Convert.ToDouble( ypoints.GetByIndex( i ) ) ) ;
					}
				}
				colors.Add( ( ( CursorString )ypoints1.GetByIndex( i ) ).col ) ;
			}
			return ret ;
		}

		/// <summary>
		/// RotatePlot.
		/// </summary>
		private void OrbitPlotRotationSetup( object sender, EventArgs e )
		{
			// Rotation setup uses the sensor angles held by the current orbitData.
			this.RotatePlot( this.orbitData.OrbitSensorAngles ) ;
		}

		/// <summary>
		/// Rebuilds the four difference-unit items on every opening. Nothing happens unless the
		/// delta/diff cursor is shown and the first plot holds DualTime data.
		/// </summary>
		private void ContextMenuDeltaDiff_Opening( object sender, CancelEventArgs e )
		{
			if ( Settings.ShowDeltadiffCursor )
			{
				IDictionaryEnumerator enumerator = plotArray.GetEnumerator() ;
				if ( !enumerator.MoveNext() || !((( ScalarPlot )enumerator.Value).Data is DualTime) )
				{
					return ;
				}

				DualTime arr = (( ScalarPlot )enumerator.Value).Data as DualTime ;
				bool isRevolutions = ( userDisplay.XAxis.Id == Xtype.Revolutions ) ;
				bool hasRPM = ( arr.Rpm > 0 ) ;

				// Auto is resolved to the current X axis type the first time this menu opens, so a
				// menu item is always checked.
				if ( Settings.ReadoutDifftype == PlotModel.ReadoutDiffType.Auto )
				{
					Settings.ReadoutDifftype = isRevolutions ? PlotModel.ReadoutDiffType.Revolutions : PlotModel.ReadoutDiffType.Time ;
				}

				string nameDiffRev = TextRepository.Instance.GetText( "Plot.DeltaDiffContextMenu.Text" ) + " " + TextRepository.Instance.GetText( "PhysUnit.UNIT_REVOLUTIONS.Text" ) ;
				string nameDiffTime = TextRepository.Instance.GetText( "Plot.DeltaDiffContextMenu.Text" ) + " " + TextRepository.Instance.GetText( "PhysUnit.UNIT_SECOND.Text" ) ;
				string nameDiffHz = TextRepository.Instance.GetText( "Plot.DeltaDiffContextMenu.Text" ) + " " + TextRepository.Instance.GetText( "PhysUnit.UNIT_HERTZ.Text" ) ;
				string nameDiffcpm = TextRepository.Instance.GetText( "Plot.DeltaDiffContextMenu.Text" ) + " " + TextRepository.Instance.GetText( "PhysUnit.UNIT_CPM.Text" ) ;

				ToolStripMenuItemEx diffRev = new ToolStripMenuItemEx( nameDiffRev, ShowDeltaDiffReadoutDifferenceAs, differencePositionRevsMenuName ) ;
				ToolStripMenuItemEx diffTime = new ToolStripMenuItemEx( nameDiffTime, ShowDeltaDiffReadoutDifferenceAs, differencePositionTimeMenuName ) ;
				ToolStripMenuItemEx diffHz = new ToolStripMenuItemEx( nameDiffHz, ShowDeltaDiffReadoutDifferenceAs, differencePositionHzMenuName ) ;
				ToolStripMenuItemEx diffCpm = new ToolStripMenuItemEx( nameDiffcpm, ShowDeltaDiffReadoutDifferenceAs, differencePositionRpmMenuName ) ;

				// A conversion is offered when it needs no rpm (the axis already uses that unit)
				// or when an rpm is known.
				diffRev.Enabled = isRevolutions | hasRPM ;
				// Example: on a time axis without rpm, revolutions, Hz and CPM are disabled and
				// only time remains enabled.
				diffTime.Enabled = ! isRevolutions | hasRPM ;
				diffHz.Enabled = hasRPM ;
				diffCpm.Enabled = hasRPM ;

				diffRev.Checked = Settings.ReadoutDifftype == PlotModel.ReadoutDiffType.Revolutions ;
				diffTime.Checked = Settings.ReadoutDifftype == PlotModel.ReadoutDiffType.Time ;
				diffHz.Checked = Settings.ReadoutDifftype == PlotModel.ReadoutDiffType.Hz ;
				diffCpm.Checked = Settings.ReadoutDifftype == PlotModel.ReadoutDiffType.CPM ;

				// Clearing the menu before adding avoids duplicates from earlier openings.
				deltadiffReadout.contextMenuStripReadOut.Items.Clear() ;
				deltadiffReadout.contextMenuStripReadOut.Items.Add( diffRev ) ;
				deltadiffReadout.contextMenuStripReadOut.Items.Add( diffTime ) ;
				deltadiffReadout.contextMenuStripReadOut.Items.Add( diffHz ) ;
				deltadiffReadout.contextMenuStripReadOut.Items.Add( diffCpm ) ;

				e.Cancel = deltadiffReadout.contextMenuStripReadOut.Items.Count < 1 ;
			}
		}

		/// <summary>
		/// Maps the clicked item's name to a ReadoutDiffType, with any other name meaning Auto. It
		/// then refreshes the delta/diff cursor at the stored positions so the readout is rewritten
		/// in the new unit.
		/// </summary>
		private void ShowDeltaDiffReadoutDifferenceAs( object sender, EventArgs e )
		{
			if ( !( sender is ToolStripMenuItemEx ) )
			{
				return ;
			}

			var item = ( ToolStripMenuItemEx )sender ;

			if ( item.Name == differencePositionRevsMenuName )
			{
				Settings.ReadoutDifftype = PlotModel.ReadoutDiffType.Revolutions ;
			}
			else if ( item.Name == differencePositionTimeMenuName )
			{
				Settings.ReadoutDifftype = PlotModel.ReadoutDiffType.Time ;
			}
			else if ( item.Name == differencePositionHzMenuName )
			{
				Settings.ReadoutDifftype = PlotModel.ReadoutDiffType.Hz ;
			}
			else if ( item.Name == differencePositionRpmMenuName )
			{
				Settings.ReadoutDifftype = PlotModel.ReadoutDiffType.CPM ;
			}
			else
			{
				Settings.ReadoutDifftype = PlotModel.ReadoutDiffType.Auto ;
			}

			try
			{
				var cursor = ( ( UIDeltaDiffCursor )cursorMaster.GetCursor( CursorNames.DeltadiffcursorName ) ) ;
				// The stored X values are turned back into indices for the refresh. A failure is
				// reported through ErrorHandler rather than thrown.
				cursor.RefreshCursor( userDisplay.GetXIndexFromValue( Settings.DeltaDiffXCursor1 ), userDisplay.GetXIndexFromValue( Settings.DeltaDiffXCursor2 ), Settings.DeltaDiffSelected, true ) ;
			}
			catch ( Exception ex )
			{
				ErrorHandler.GetInstance().Error( typeof( OrbitXplorer ).FullName + "ShowDeltaDiffReadoutDifferenceAs", ex ) ;
			}
		}
		#endregion

		/// <summary>
		/// Reacts only to Bounds layouts of a control that is not being disposed. showData raises
		/// exactly such a layout after each redraw.
		/// </summary>
		private void OrbitLayout( object sender, LayoutEventArgs e )
		{
			// ensure to get squared orbit plot after external height change (e.g. caused by resizing selector area)
			if ( ( e.AffectedControl != null ) && e.AffectedProperty == "Bounds" && e.AffectedControl.Disposing == false )
			{
				// The chart size is refreshed first so GetInsideSize measures the current layout
				// rather than the previous one.
				orbit.UpdateSizeNow() ;

				// The inner size is the plot area measured by the orbit driver, without the
				// margins set in InitializeComponent.
				Size insideSize = orbitDriver.GetInsideSize() ;
				// Squares the plot area by adding the inner width-minus-height gap to the outer
				// height. Example: height 200, inside 190 x 170 gives a new height of 220.
				int newHeight = orbit.Height + insideSize.Width - insideSize.Height ;
				// A ratio above 1 means the inner height differs from the control width by more
				// than the width itself, so the plot falls back to width / 1.1 instead of the
				// correction. Both operands are int, so this is integer division: with width 220
				// it only triggers once the difference reaches 440.
				if ( Math.Abs( insideSize.Height - orbit.Width ) / orbit.Width > 1 )
				{
					newHeight = Convert.ToInt32( ( orbit.Width / 1.1 ) ) ;
				}
				// Setting Height can raise another Bounds layout, which then finds a gap close to
				// zero.
				orbit.Height = newHeight ;
			}
		}

		protected override void UpdateSizeAuxilliary()
		{
			// Keeps the orbit chart's size in step whenever the base recomputes its sizes.
			orbit.UpdateSizeNow() ;
		}

		private void ShowDeltaDiffAsSection( object sender, EventArgs e )
		{
			// Switches the orbit chart to showing only the delta/diff range and redraws.
			Settings.ShowDeltaDiffAsSection = true ;
			this.showData() ;
		}

		private void ShowDeltaDiffAsColor( object sender, EventArgs e )
		{
			// Switches the orbit chart to colouring the delta/diff range within the full orbit and
			// redraws.
			Settings.ShowDeltaDiffAsSection = false ;
			this.showData() ;
		}

		#region Orbit mouse events
		/// <summary>
		/// Every tip on the orbit chart gets empty text.
		/// </summary>
		private static void OrbitGetTip( object sender, GetTipEventArgs e )
		{
			e.Text = "" ;
		}

		private void OrbitMouseDown( object sender, HitTestEventArgs e )
		{
			setFocus() ;
		}

		private void OrbitMouseUp( object sender, HitTestEventArgs e )
		{
			keepFocus() ;
		}
		#endregion

		/// <summary>
		/// Unregisters itself so it runs once per PlotPhysicals, then refreshes the measurement
		/// list view with the finished physicals.
		/// </summary>
		private void OrbitPlotPhysicals_Finished( object sender, EventArgs e )
		{
			if ( sender is PlotPhysicals )
			{
				(( PlotPhysicals )sender).Unregister( OrbitPlotPhysicals_Finished );
			}
			displayedMeasurements.UpdateView( true ) ;
		}
	}
}
