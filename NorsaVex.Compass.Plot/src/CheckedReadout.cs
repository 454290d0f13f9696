/*
 * Keeps a checkable list of sensor readouts and paints a header panel with the time span and speed
 * range of the current plot. Callers push rows through WriteLine or UpdateView, which copies each
 * SensorInfo into a row and stores it in the row's Tag; the selection properties read those tags
 * back. Check changes are reported through SelectionChangedEvent only when a mouse press or
 * release came just before. SetSpeedAndTime only stores the values, and the panel's Paint handler
 * draws them, resizing the panel and the control to fit one or two time lines.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.Extensions;
using NorsaVex.Compass.Plot.Common;

namespace NorsaVex.Compass.Plot
{
	/// <summary>
	/// Shows a checkable list of sensor readouts together with time and speed information.
	/// </summary>
	public class CheckedReadout : UserControl
	{
		/// <summary>
		/// Height of the control at the first panel paint; later paints set Height to this value or
		/// to this value plus 20.
		/// </summary>
		private int initialHeight;

		/// <summary>
		/// Speed and time fields written by SetSpeedAndTime and read only by panel1_Paint; a time
		/// stamp of DateTime.MinValue means no data.
		/// </summary>
		protected MeasurementValue currentMinSpeed;

		protected MeasurementValue currentMaxSpeed;

		protected DateTime currentTimeStamp;

		protected DateTime currentLastTimeStamp;

		private ListViewItem mouseOverItem = null;

		private ColumnHeader columnHeader1;

		private ColumnHeader columnHeader2;

		private ColumnHeader columnHeader3;

		private ColumnHeader columnHeader4;

		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Raised when the user changes the checked sensors.
		/// </summary>
		public EventHandler SelectionChangedEvent;

		private Panel panel1;

		private Label label1;

		private ListView listView;

		private bool isSingleSelection;

		private bool copyHasChanged;

		private Splitter splitter1;

		/// <summary>
		/// Set by mouse down and up on the list, and cleared by the first ItemChecked event that
		/// follows, so only user clicks are reported.
		/// </summary>
		private bool perClick;

		private bool firstDraw = true;

		/// <summary>
		/// Initializes a new instance of the <see cref="CheckedReadout"/> class.
		/// </summary>
		public CheckedReadout()
		{
			InitializeComponent();
			// The default "Sensor Selection" caption is kept only when the host executable path
			// contains devenv.exe; everywhere else the label starts empty until UpdateTitle sets
			// it.
			if ( Application.ExecutablePath.IndexOf( "devenv.exe", StringComparison.OrdinalIgnoreCase ) < 0 ) {
				label1.Text = string.Empty;
			}
		}

		public List<string> SelectedItems
		{
			get
			{
				// Lists channels of checked rows in list order; every row's Tag is a SensorInfo
				// placed there by UpdateView.
				var ret = new List<string>();
				foreach ( ListViewItem lvi in listView.CheckedItems ) {
					ret.Add( ( (SensorInfo)lvi.Tag ).Channel );
				}

				return ret;
			}
		}

		public List<SensorInfo> SelectedSensors
		{
			get
			{
				var ret = new List<SensorInfo>();
				foreach ( ListViewItem lvi in listView.CheckedItems ) {
					ret.Add( (SensorInfo)lvi.Tag );
				}

				return ret;
			}
		}

		public List<string> AllItems
		{
			get
			{
				var ret = new List<string>();
				foreach ( ListViewItem lvi in listView.Items ) {
					ret.Add( ( (SensorInfo)lvi.Tag ).Channel );
				}

				return ret;
			}
		}

		public void UpdateTitle( string title )
		{
			label1.Text = title;
		}

		public void WriteLine( List<SensorInfo> sensorInfos )
		{
			UpdateView( sensorInfos );
		}

		public void ClearAll()
		{
		}

		/// <summary>
		/// An out-of-range index, including any index on an empty list, leaves all checks
		/// unchanged; otherwise only the given row ends up checked.
		/// </summary>
		static void CheckListViewItem( ListView listView, int itemIndex )
		{
			if ( ( itemIndex < 0 ) || ( itemIndex >= listView.Items.Count ) ) {
				return;
			}

			foreach ( ListViewItem item in listView.Items ) {
				item.Checked = false;
			}

			listView.Items[ itemIndex ].Checked = true;
		}

		/// <summary>
		/// Gets/sets whether the sensor view should view one or more sensors.
		/// </summary>
		public bool IsSingleSelection
		{
			get
			{
				return isSingleSelection;
			}

			set
			{
				isSingleSelection = value;

				listView.MultiSelect = !isSingleSelection;
				if ( isSingleSelection ) {
					// The first checked row is kept; with nothing checked, row 0 becomes the only
					// checked one.
					int checkedItem = 0;
					foreach ( ListViewItem lvi in listView.Items ) {
						if ( lvi.Checked ) {
							checkedItem = lvi.Index;
							break;
						}
					}
					CheckListViewItem( listView, checkedItem );
				}
			}
		}

		internal void UpdateView( List<SensorInfo> sensorInfos )
		{
			// Calls from other threads are sent synchronously to the UI thread and rerun there.
			if ( this.InvokeRequired == true ) {
				this.Invoke( new MethodInvoker( () => UpdateView( sensorInfos ) ) );
			} else {
				// With an equal row count the rows are refreshed in place and their check states
				// stay as they are.
				if ( sensorInfos.Count == listView.Items.Count ) {
					// fast - up date all items, but dont change check status
					for ( int i = 0; i < listView.Items.Count; i++ ) {
						ListViewItem lvi = listView.Items[ i ];
						SensorInfo si = sensorInfos[ i ];
						lvi.SubItems.Clear();
						lvi.SubItems.Add( si.Value );
						lvi.SubItems.Add( si.Unit );
						lvi.SubItems.Add( si.Channel );
						lvi.Tag = si;
						lvi.BackColor = si.ItemColor;
					}
				} else {
					// otherwise - clear and refill
					var items = new List<ListViewItem>();
					foreach ( SensorInfo sensorInfo in sensorInfos ) {
						var item = new ListViewItem();
						item.Tag = sensorInfo;
						item.BackColor = sensorInfo.ItemColor;
						item.SubItems.Add( sensorInfo.Value );
						item.SubItems.Add( sensorInfo.Unit );
						item.SubItems.Add( sensorInfo.Channel );
						// The check state is read before the old rows are cleared, so a channel
						// keeps its check across the refill and a channel not in the list yet
						// starts checked.
						item.Checked = IsChecked( sensorInfo );
						items.Add( item );
					}

					listView.Items.Clear();
					// The handler is detached while the rows are added, so adding already checked
					// rows raises no selection events.
					listView.ItemChecked -= ListViewItemChecked;
					listView.Items.AddRange( items.ToArray() );
					listView.ItemChecked += ListViewItemChecked;
				}

				AutoSizeColumns();
			}
		}

		private bool IsChecked( SensorInfo sensorInfo )
		{
			if ( FindItem( sensorInfo ) ) {
				foreach ( ListViewItem lvi in listView.CheckedItems ) {
					if ( ( (SensorInfo)lvi.Tag ).Channel == sensorInfo.Channel ) {
						return true;
					}
				}

				return false;
			} else {
				return true; // default to true for new items
			}
		}

		private bool FindItem( SensorInfo sensorInfo )
		{
			foreach ( ListViewItem lvi in listView.Items ) {
				if ( ( (SensorInfo)lvi.Tag ).Channel == sensorInfo.Channel ) {
					return true;
				}
			}

			return false;
		}

		private void AutoSizeColumns()
		{
			// Column 0 only holds the check box, 20 pixels wide; middle columns size to their
			// content (-1). The last column is set to list width minus 20 plus the vertical scroll
			// bar width, for example 214 - 20 + 17 = 211.
			int colSpace = listView.CheckBoxes ? 20 : 0;
			foreach ( ColumnHeader lch in listView.Columns ) {
				lch.Width = lch.Index == 0 ? colSpace : ( lch.Index == listView.Columns.Count - 1 ? -2 : -1 );
				if ( lch.Index == listView.Columns.Count - 1 ) {
					lch.Width = listView.Width - colSpace + SystemInformation.VerticalScrollBarWidth;
				}
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">
		/// true if managed resources should be disposed; otherwise, false.
		/// </param>
		protected override void Dispose( bool disposing )
		{
			if ( disposing && ( components != null ) ) {
				components.Dispose();
			}

			base.Dispose( disposing );
		}

		#region Designer Code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.listView = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.panel1 = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // listView
            // 
            this.listView.AllowDrop = true;
            this.listView.BackColor = System.Drawing.Color.White;
            this.listView.CheckBoxes = true;
            this.listView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3,
            this.columnHeader4});
            this.listView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listView.Font = new System.Drawing.Font("Tahoma", 8F);
            this.listView.ForeColor = System.Drawing.Color.Black;
            this.listView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.listView.Location = new System.Drawing.Point(5, 58);
            this.listView.Name = "listView";
            this.listView.Size = new System.Drawing.Size(214, 201);
            this.listView.TabIndex = 12;
            this.listView.UseCompatibleStateImageBehavior = false;
            this.listView.View = System.Windows.Forms.View.Details;
            this.listView.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.ListViewItemChecked);
            this.listView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.listView_MouseDown);
            this.listView.MouseUp += new System.Windows.Forms.MouseEventHandler(this.listView_MouseUp);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Name = "columnHeader1";
            this.columnHeader1.Text = "1";
            this.columnHeader1.Width = 20;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Name = "columnHeader2";
            this.columnHeader2.Text = "2";
            this.columnHeader2.Width = 20;
            // 
            // columnHeader3
            // 
            this.columnHeader3.Name = "columnHeader3";
            this.columnHeader3.Text = "3";
            this.columnHeader3.Width = 20;
            // 
            // columnHeader4
            // 
            this.columnHeader4.Name = "columnHeader4";
            this.columnHeader4.Text = "4";
            this.columnHeader4.Width = 20;
            // 
            // splitter1
            // 
            this.splitter1.Cursor = System.Windows.Forms.Cursors.HSplit;
            this.splitter1.Dock = System.Windows.Forms.DockStyle.Top;
            this.splitter1.Location = new System.Drawing.Point(5, 58);
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new System.Drawing.Size(214, 3);
            this.splitter1.TabIndex = 13;
            this.splitter1.TabStop = false;
            this.splitter1.Visible = false;
            // 
            // panel1
            // 
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(5, 5);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(214, 35);
            this.panel1.TabIndex = 14;
            this.panel1.Paint += new System.Windows.Forms.PaintEventHandler(this.panel1_Paint);
            // 
            // label1
            // 
            this.label1.Dock = System.Windows.Forms.DockStyle.Top;
            this.label1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(5, 40);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(214, 18);
            this.label1.TabIndex = 0;
            this.label1.Text = "Sensor Selection";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // CheckedReadout
            // 
            this.Controls.Add(this.splitter1);
            this.Controls.Add(this.listView);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.panel1);
            this.Name = "CheckedReadout";
            this.Padding = new System.Windows.Forms.Padding(5);
            this.Size = new System.Drawing.Size(224, 264);
            this.Resize += new System.EventHandler(this.CheckedReaoutResize);
            this.ResumeLayout(false);

		}

		#endregion Designer Code

		private void CheckedReaoutResize( object sender, EventArgs e )
		{
			// Scrolling is turned off while the widths are computed and then turned back on.
			if ( listView.Scrollable ) {
				listView.Scrollable = false;
				AutoSizeColumns();
				listView.Scrollable = true;
			} else {
				AutoSizeColumns();
			}
		}

		private void ListViewItemChecked( object sender, ItemCheckedEventArgs e )
		{
			if ( !perClick ) {
				return;
			}

			// The flag is cleared first because CheckListViewItem changes checks and raises
			// ItemChecked again; those nested events return at the check above, so each click
			// raises one SelectionChangedEvent.
			perClick = false;

			if ( isSingleSelection ) {
				CheckListViewItem( listView, e.Item.Index );
			}
			SelectionChangedEvent?.Invoke( sender, e );
		}

		private void listView_MouseDown( object sender, MouseEventArgs e )
		{
			perClick = true;
		}

		private void listView_MouseUp( object sender, MouseEventArgs e )
		{
			perClick = true;
		}

		private void panel1_Paint( object sender, PaintEventArgs e )
		{
			// The height at the first paint becomes the base height for both layouts below.
			if ( firstDraw ) {
				initialHeight = Height;
				firstDraw = false;
			}

			bool currentTimeStampNull = currentTimeStamp.Equals( DateTime.MinValue );
			int height = e.ClipRectangle.Height;
			int width = e.ClipRectangle.Width;
			e.Graphics.FillRectangle( new SolidBrush( Color.FromKnownColor( KnownColor.Control ) ), e.ClipRectangle.X,
				e.ClipRectangle.Y, width, height );
			bool bothTimeStampsDisplayed = false;

			// One time line is drawn when there is no start time, when start equals end, or when
			// end is MinValue or MaxValue; the panel is then 40 high and the control has its base
			// height.
			if ( currentTimeStampNull || currentTimeStamp.Equals( currentLastTimeStamp ) || currentLastTimeStamp.Equals( DateTime.MinValue ) ||
				currentLastTimeStamp.Equals( DateTime.MaxValue ) ) {
				string buf = currentTimeStamp.ToString( "yyyy-MM-dd HH:mm:ss" );
				buf = currentTimeStampNull ? TextRepository.Instance.GetText( "AlarmCode.XPACOBADNODATAAVAILABLE.Text" ) : buf;
				e.Graphics.DrawString( TextRepository.Instance.GetText( "_Client.Common.Time.Text" ) + ":\t" + buf,
														new Font( "Tahoma", 8 ), Brushes.Black, 0, 0 );
				Height = initialHeight;
				panel1.Height = 40;
			} else {
				// A real span gets Start and End lines at y 0 and 20; the panel grows to 59 and
				// the control to base height plus 20.
				e.Graphics.DrawString( TextRepository.Instance.GetText( "_Client.Common.Start.Text" ) + ":\t" + currentTimeStamp.ToString( "yyyy-MM-dd HH:mm:ss" ),
														new Font( "Tahoma", 8 ), Brushes.Black, 0, 0 );
				e.Graphics.DrawString( TextRepository.Instance.GetText( "_Client.Common.End.Text" ) + ":\t" + currentLastTimeStamp.ToString( "yyyy-MM-dd HH:mm:ss" ),
													new Font( "Tahoma", 8 ), Brushes.Black, 0, 20 );
				bothTimeStampsDisplayed = true;
				panel1.Height = 59;
				Height = initialHeight + 20;
			}

			string speedString;
			// Speeds less than 1 apart show as one value, so 1500 and 1500.4 give one reading
			// while 1500 and 1520 give "min - max"; tabs are removed from the formatted text.
			if ( Math.Abs( currentMaxSpeed.Value - currentMinSpeed.Value ) < 1.0d ) {
				speedString = Formatter
					.FormatRpm( (float)currentMinSpeed, TextRepository.Instance.GetText( "PhysUnit.UNIT_RPM.Text" ) )
					.Replace( "\t", "" );
			} else {
				speedString = Formatter.FormatRpm( (float)currentMinSpeed,
					TextRepository.Instance.GetText( "PhysUnit.UNIT_RPM.Text" ) ).Replace( "\t", "" ) + " - " + Formatter
					.FormatRpm( (float)currentMaxSpeed, TextRepository.Instance.GetText( "PhysUnit.UNIT_RPM.Text" ) ).Replace( "\t", "" );
			}

			// With no time stamp the speed line shows the no-data text; an invalid minimum shows
			// its own text. The line goes at y 20, or at y 40 below two time lines.
			string currentMinSpeedStr = currentTimeStampNull
				? TextRepository.Instance.GetText( "AlarmCode.XPACOBADNODATAAVAILABLE.Text" )
				: ( currentMinSpeed.Invalid ? currentMinSpeed.ToString() : speedString );
			e.Graphics.DrawString( TextRepository.Instance.GetText( "Plot.Speed.Text" ) + ":\t" + currentMinSpeedStr,
				new Font( "Tahoma", 8 ), Brushes.Black, 0, bothTimeStampsDisplayed ? 40 : 20 );
		}

		/// <summary>
		/// Sets a new space speed and time.
		/// </summary>
		/// <param name="minSpeed">The lowest of the two speeds</param>
		/// <param name="maxSpeed">The highest of the two speeds</param>
		/// <param name="timeStamp">The first timestamp of the new plot</param>
		/// <param name="lastTimeStamp">The last timestamp of the new plot, 
		/// or the same as timeStamp if it is a phase plot, 
		/// or <see cref="DateTime.MinValue"/> if there is no time information.</param>
		public void SetSpeedAndTime( float minSpeed, float maxSpeed, DateTime timeStamp, DateTime lastTimeStamp )
		{
			// Math.Min and Math.Max order the arguments, so (1200, 900) stores a minimum of 900
			// and a maximum of 1200.
			currentMinSpeed = new MeasurementValue( Math.Min( minSpeed, maxSpeed ) );
			currentMaxSpeed = new MeasurementValue( Math.Max( minSpeed, maxSpeed ) );
			currentTimeStamp = timeStamp;
			currentLastTimeStamp = lastTimeStamp;
		}
	}
}
