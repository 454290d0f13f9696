using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

using log4net;

using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.Plot.Common;


namespace NorsaVex.Compass.Plot
{
	/// <summary>
	/// Summary description for CursorReadOut.
	/// </summary>
	public class CursorReadOut : UserControl
	{
        #region Members
        protected static ILog Log = LogManager.GetLogger(typeof(CursorReadOut));
        /// <summary>
        /// Lets the first panel paint record the control's height as the baseline that later paints
        /// resize from.
        /// </summary>
        private bool firstDraw = true;
        /// <summary>
        /// Holds BKCursor objects. The index AddCursor returns is the position in this list and the
        /// cIndex that ReadOutLine expects.
        /// </summary>
        protected ArrayList cursors = new ArrayList();
        /// <summary>
        /// Holds one cursor's pixel position and the lines written for it, kept by line index.
        /// </summary>
        protected class BKCursor
        {
            private int pixel;
            private ArrayList lines = new ArrayList ();
            public BKCursor (int pixelPosition)
            {
                this.pixel = pixelPosition;
            }
            public ArrayList Lines
            {
                get
                {
                    return this.lines;
                }
                set
                {
                    this.lines = value;
                }
            }
            /// <summary>
            /// Pads with null entries so the slot exists before assignment. For example, with 0
            /// lines and index 2, three nulls are added and slot 2 is then set, leaving slots 0 and
            /// 1 null.
            /// </summary>
            public void LineAdd (int index, UserLine line)
            {
                if (index >= Lines.Count)
                    Lines.AddRange (new UserLine[index - Lines.Count + 1]);
                Lines[index] = line;
            }
            public int Pixel
            {
                get
                {
                    return this.pixel;
                }
                set
                {
                    this.pixel = value;
                }
            }
        }
        private System.ComponentModel.IContainer components;
        private int initialHeight;
        public EventHandler SelectionChangedEvent;
        private System.Windows.Forms.Splitter splitter1;
        protected System.Windows.Forms.ListBox listBox1;
        protected System.Windows.Forms.Panel panel1;
        protected string cursorlabel;
        protected MeasurementValue currentMinSpeed;
        protected MeasurementValue currentMaxSpeed;
        protected DateTime currentTimeStamp;
        protected DateTime currentLastTimeStamp;
        /// <summary>
        /// A single read-out row: its text, which may be tab-separated into columns, and its
        /// background colour. The Draw overloads lay out the columns.
        /// </summary>
        protected class UserLine
        {
            private Color color;
            private string cString;
            private Font cFont = new Font ("Tahoma", 8);

            // format properties
            private readonly int[] tabstop = {35, 130, 170, 5};

            public UserLine ()
            {
                this.color = Color.White;
                this.cString = "";
            }
            public string CString
            {
                get
                {
                    return this.cString;
                }
                set
                {
                    this.cString= value;
                }
            }
            public Color CColor
            {
                get
                {
                    return this.color;
                }
                set
                {
                    this.color = value;
                }
            }
            public override string ToString()
            {
                return this.cString;
            }
            /// <summary>
            /// Splits the text on tabs and lays it out by part count. One part ends at tabstop[1]
            /// (130) when alignRight is set, or starts at 0 when it is not. Three parts, such as
            /// "Max\t12.3\t", right-align the first to 130 and start the second at 130. Five parts
            /// use 35 and 130 the same way for two label/value pairs. The last part is not drawn,
            /// and other counts draw nothing. Only b.Y is used; x is absolute.
            /// </summary>
            public void Draw (Graphics g, Rectangle b, bool alignRight = true)
            {
                string[] strings = this.cString.Split ('\t');
                // White text only on the Danger colour, black otherwise. The background is filled
                // by the caller.
                Brush myBrush = (this.color == CompassColor.Danger) ? Brushes.White : Brushes.Black;
                if (strings.Length == 1)
                {
                    // Clamped at 0 so text wider than 130 pixels starts at the left edge.
                    float offset = Math.Max (0, tabstop[1] - g.MeasureString (strings[0], cFont).Width);
                    g.DrawString (strings[0], cFont, myBrush, (alignRight ? offset : 0), b.Y);
                }
                else if (strings.Length == 3)
                {
                    g.DrawString (strings[0], cFont, myBrush, this.tabstop[1] - g.MeasureString (strings[0], cFont).Width, b.Y);
                    g.DrawString (strings[1], cFont, myBrush, this.tabstop[1], b.Y);
                }
                else if (strings.Length == 5)
                {
                    g.DrawString (strings[0], cFont, myBrush, this.tabstop[0] - g.MeasureString (strings[0], cFont).Width, b.Y);
                    g.DrawString (strings[1], cFont, myBrush, this.tabstop[0], b.Y);
                    g.DrawString (strings[2], cFont, myBrush, this.tabstop[1] - g.MeasureString (strings[2], cFont).Width, b.Y);
                    g.DrawString (strings[3], cFont, myBrush, this.tabstop[1], b.Y);
                }
            }
            /// <summary>
            /// Places part 0 at x 0 and part i at tab[i-1]. With tab {50, 100}, "a\tb\tc" draws a
            /// at 0, b at 50 and c at 100.
            /// </summary>
            public void Draw (Graphics g, Rectangle b, int[] tab)
            {
                string[] strings = this.cString.Split ('\t');
                Brush myBrush = (this.color == CompassColor.Danger) ? Brushes.White : Brushes.Black;
                // Text with more parts than tab.Length+1 is not drawn at all. With two tab stops,
                // four parts draw nothing.
                if (strings.Length > tab.Length + 1)
                {
                    return;
                }
                int i = 0;
                foreach (string s in strings)
                {
                    if ((i - 1) < tab.Length)
                        g.DrawString (strings[i], cFont, myBrush, i == 0 ? 0 : tab[i - 1], b.Y);
                    i++;
                }
            }

            /// <summary>
            /// Uses the tabstops that are defined by the tabstop variable. (different to Draw with parameters)
            /// </summary>
            public void Draw (Graphics g, Rectangle b) // used for draw headers
            {
                string[] strings = this.cString.Split ('\t');
                Brush myBrush = (this.color == CompassColor.Danger) ? Brushes.White : Brushes.Black;
                
                // Header rows need exactly four parts. The first is right-aligned to tabstop[0],
                // the second starts there, and the third and fourth are right-aligned to
                // tabstop[2] and tabstop[3].
                if (strings.Length != 4)
                {
                    return;
                }
                g.DrawString (strings[0], cFont, myBrush, this.tabstop[0] - g.MeasureString (strings[0], cFont).Width, b.Y);
                g.DrawString (strings[1], cFont, myBrush, this.tabstop[0], b.Y);
                g.DrawString (strings[2], cFont, myBrush, this.tabstop[2] - g.MeasureString (strings[2], cFont).Width, b.Y);
                g.DrawString (strings[3], cFont, myBrush, this.tabstop[3] - g.MeasureString (strings[3], cFont).Width, b.Y);
            }

        }
        private Pen frame = new Pen (new SolidBrush (Color.FromKnownColor (KnownColor.ControlDark)), 1);
        private ToolTip tip = new ToolTip ();

        internal System.Windows.Forms.ContextMenuStrip contextMenuStripReadOut;
        #endregion
        #region Properties

        /// <summary>
        /// When false, the panel paints only the cursor label and shrinks to 15 pixels.
        /// </summary>
        public bool TimeAndSpeedVisible
        {
            get;
            set;
        }

        public bool ListboxVisible
        {
            get
            {
                return listBox1.Visible;
            }
            set
            {
                listBox1.Visible = value;
            }
        }

        ArrayList Cursors
        {
            get
            {
                return this.cursors;
            }
            
            set
            {
                this.cursors = value;
            }
        }
        #endregion

		public CursorReadOut()
		{
            // Set before InitializeComponent, so the panel paints time and speed by default.
            TimeAndSpeedVisible = true;
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			this.InitMenuStrip ();

		    // Replaces the designer's OwnerDrawVariable with fixed-height owner drawing, so rows
		    // are painted by listBox1_DrawItem without per-item measuring.
		    this.listBox1.DrawMode  = DrawMode.OwnerDrawFixed;
		}

        #region Methods
        #region public Methods

        /// <summary>
        /// Removes every cursor, so indexes returned by earlier AddCursor calls no longer refer to
        /// anything. Also empties the list and the label and repaints both areas.
        /// </summary>
        public void ClearCursors ()
        {
            this.Cursors.Clear();
            this.listBox1.Items.Clear ();
            this.listBox1.Invalidate ();
            cursorlabel = "";
            panel1.Invalidate ();
        }

        /// <summary>
        /// Returns the new cursor's index for later ReadOutLine calls.
        /// </summary>
        public int AddCursor (int pixel)
        {
            cursors.Add (new BKCursor(pixel));
            return cursors.Count-1;
        }
        
        /// <summary>
        /// Blanks the text of the cursor's stored lines, keeping their colours and slots, and skips
        /// null padding. It also empties the list box; the panel label is left unchanged.
        /// </summary>
        public void ClearArea (int CursorIndex)
        {
            foreach (UserLine ul in ((BKCursor) cursors[CursorIndex]).Lines)
                if (ul != null)
                    ul.CString = "";
            this.listBox1.Items.Clear ();
        }
        
        /// <summary>
        /// Virtual so derived read-outs can change how a cursor line is handled. The default both
        /// records the line under cursor cIndex and shows it.
        /// </summary>
        public virtual void  ReadOutLine (int cIndex, Color col, int index, string text)
        {
             readWriteLine(cIndex, col, index, text); 
        }
        
        /// <summary>
        /// A cursor index of -1 shows the line without storing it in any cursor.
        /// </summary>
        public void  WriteLine (Color col, int index, string text)
        {
             readWriteLine(-1, col, index, text);
        }
        
        /// <summary>
        /// Positions at or beyond the control's current height are ignored. The splitter is
        /// disabled, so only this call moves it.
        /// </summary>
        public void SetSplitPosition(int position)
        {
            if (position < this.Size.Height)
            {
                splitter1.SplitPosition = position;
            }
        }

        #endregion
        #region private Methods
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.listBox1 = new System.Windows.Forms.ListBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.contextMenuStripReadOut = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.SuspendLayout();
            // 
            // splitter1
            // 
            this.splitter1.Dock = System.Windows.Forms.DockStyle.Top;
            this.splitter1.Enabled = false;
            this.splitter1.Location = new System.Drawing.Point(5, 59);
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new System.Drawing.Size(140, 1);
            this.splitter1.TabIndex = 1;
            this.splitter1.TabStop = false;
            // 
            // listBox1
            // 
            this.listBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listBox1.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.listBox1.Location = new System.Drawing.Point(5, 60);
            this.listBox1.Name = "listBox1";
            this.listBox1.Size = new System.Drawing.Size(140, 85);
            this.listBox1.TabIndex = 2;
            this.listBox1.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.listBox1_DrawItem);
            this.listBox1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.listBox1_MouseDown);
            this.listBox1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.listBox1_MouseUp);
            // 
            // panel1
            // 
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.panel1.Location = new System.Drawing.Point(5, 5);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(140, 54);
            this.panel1.TabIndex = 3;
            this.panel1.Paint += new System.Windows.Forms.PaintEventHandler(this.panel1_Paint);
            // 
            // contextMenuStripReadOut
            // 
            this.contextMenuStripReadOut.Name = "contextMenuStripReadOut";
            this.contextMenuStripReadOut.Size = new System.Drawing.Size(61, 4);
            // 
            // CursorReadOut
            // 
            this.Controls.Add(this.listBox1);
            this.Controls.Add(this.splitter1);
            this.Controls.Add(this.panel1);
            this.Name = "CursorReadOut";
            this.Padding = new System.Windows.Forms.Padding(5);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Builds the row and stores it in the cursor only when cIndex is not negative; an
        /// out-of-range cIndex throws from the ArrayList. The index must not be negative, because
        /// Insert(index - 1) would then throw.
        /// </summary>
        private void readWriteLine (int cIndex, Color col, int index, string text)
        {
            UserLine line = new UserLine ();
            line.CColor = col;
            line.CString = text;
            if (cIndex >= 0)
                ((BKCursor)cursors[cIndex]).LineAdd (index, line);
            // Index 0 is the label painted in panel1 rather than a list row.
            if (index == 0)
            {
                this.cursorlabel = text;
                panel1.Invalidate ();
            }
            else
            {
                // Pads with blank rows so slot index-1 exists. For example, with 2 rows and index
                // 5, three blanks bring the count to 5, then the insert at 4 and removal at 5
                // replace the blank in slot 4.
                if (index > listBox1.Items.Count)
                {
                    UserLine[] ull = new UserLine[index - listBox1.Items.Count];
                    for (int i = 0; i < ull.Length; i++)
                        ull[i] = new UserLine ();
                    listBox1.Items.AddRange (ull);
                }
                    
                // Insert-then-remove replaces slot index-1 in place. Restoring TopIndex keeps the
                // scroll position, and Begin/EndUpdate hide the intermediate state.
                listBox1.BeginUpdate ();
                int top = listBox1.TopIndex;
                listBox1.Items.Insert (index - 1, line);
                listBox1.Items.RemoveAt (index); 
                listBox1.TopIndex = (top);
                listBox1.EndUpdate ();
            }
            listBox1.Invalidate ();
        }

        private void InitMenuStrip()
        {
            this.listBox1.ContextMenuStrip = contextMenuStripReadOut;
		}
        #endregion
        #region eventhandler

        /// <summary>
        /// Fills each row with its line's colour and draws its text left-aligned.
        /// </summary>
        protected virtual void listBox1_DrawItem (object sender, System.Windows.Forms.DrawItemEventArgs e)
        {
            // The list raises DrawItem with index -1 when it has no item to paint.
            if (e.Index == -1)
            {
                return;
            }
            Color myColor = ((UserLine) listBox1.Items[e.Index]).CColor;
            Brush myBrush = (myColor == CompassColor.Danger) ? 
                Brushes.White :
                Brushes.Black;
            e.DrawBackground ();
            e.Graphics.FillRectangle (new SolidBrush (myColor), e.Bounds);
            ((UserLine) listBox1.Items[e.Index]).Draw (e.Graphics, e.Bounds,false);

            e.DrawFocusRectangle ();

        }

        /// <summary>
        /// Passes selection changes on to whoever has set SelectionChangedEvent; nothing happens
        /// when it is null.
        /// </summary>
        private void SensorSelectionChanged(object sender, EventArgs e)
        {
            if (this.SelectionChangedEvent != null)
            {
                this.SelectionChangedEvent (sender,e);
            }
        }

        /// <summary>
        /// Lays out up to four text rows 20 pixels apart and resizes the panel and the control to
        /// fit. Text is at y 0 for the single-time layout, and at y 0 and 20 for the start and end
        /// times.
        /// </summary>
        private void panel1_Paint (object sender, PaintEventArgs e)
        {
            int panelHeight = e.ClipRectangle.Height;
            int panelWidth = e.ClipRectangle.Width;
            bool dt = false;
            bool NoData = false;
            
            if (firstDraw)
            {
                initialHeight = this.Height;
                firstDraw = false;
            }
            
            // A timestamp still at MinValue, for example before SetSpeedAndTime has set one, is
            // treated as no data.
            if (this.currentTimeStamp.Equals (DateTime.MinValue))
                NoData = true;
            
            e.Graphics.FillRectangle (new SolidBrush (Color.FromKnownColor (KnownColor.Control)), e.ClipRectangle.X, e.ClipRectangle.Y, panelWidth, panelHeight);

            if (TimeAndSpeedVisible)
            {
                string strSpeed, strTime;
                // One time row is shown when there is no data, the two stamps are equal, or the
                // last stamp is MinValue or MaxValue. Otherwise Start and End rows are shown, with
                // the panel at 74 and the control 20 pixels taller than its first-paint height.
                if (NoData || this.currentTimeStamp.Equals (this.currentLastTimeStamp) ||
                    this.currentLastTimeStamp.Equals (DateTime.MinValue) ||
                    this.currentLastTimeStamp.Equals (DateTime.MaxValue))
                {
                    string sCurTimeStamp = currentTimeStamp.ToString("yyyy-MM-dd HH:mm:ss");
                    sCurTimeStamp = NoData ? TextRepository.Instance.GetText ("AlarmCode.XPACOBADNODATAAVAILABLE.Text") : sCurTimeStamp;
                    e.Graphics.DrawString (TextRepository.Instance.GetText ("_Client.Common.Time.Text") + ":\t" + sCurTimeStamp, new Font ("Tahoma", 8), Brushes.Black, 0, 0);
                    this.Height = initialHeight;
                    panel1.Height = 54;
                }
                else
                {
                    e.Graphics.DrawString (TextRepository.Instance.GetText ("_Client.Common.Start.Text") + ":\t" + currentTimeStamp.ToString ("yyyy-MM-dd HH:mm:ss"), new Font ("Tahoma", 8), Brushes.Black, 0, 0);
                    e.Graphics.DrawString (TextRepository.Instance.GetText ("_Client.Common.End.Text") + ":\t" + currentLastTimeStamp.ToString ("yyyy-MM-dd HH:mm:ss"), new Font ("Tahoma", 8), Brushes.Black, 0, 20);
                    dt = true;
                    panel1.Height = 74;
                    this.Height = initialHeight + 20;
                }

                // Speeds less than 1 rpm apart show one value. For example, 1499.6 and 1500.2 show
                // only the minimum, while 1000 and 1500 show "1000 - 1500" in the formatter's
                // style, with tabs removed.
                if (Math.Abs (currentMaxSpeed.Value - currentMinSpeed.Value) < 1.0)
                {
                    strSpeed = Formatter.FormatRpm ((float)currentMinSpeed, TextRepository.Instance.GetText ("PhysUnit.UNIT_RPM.Text")).Replace ("\t", "");
                }
                else
                {
                    strSpeed = Formatter.FormatRpm ((float)currentMinSpeed, TextRepository.Instance.GetText ("PhysUnit.UNIT_RPM.Text")).Replace ("\t", "") + " - "
                                                                              + Formatter.FormatRpm ((float)currentMaxSpeed, TextRepository.Instance.GetText ("PhysUnit.UNIT_RPM.Text")).Replace ("\t", "");

                }
                // An invalid minimum speed is shown in its own string form instead of the
                // formatted range.
                strTime = NoData ? TextRepository.Instance.GetText ("AlarmCode.XPACOBADNODATAAVAILABLE.Text") : (currentMinSpeed.Invalid ? currentMinSpeed+"" : strSpeed);

                // draw speed depends on current time stamp - don't replace "currentTimeStamp" with "timeStamp".
                e.Graphics.DrawString (TextRepository.Instance.GetText ("Plot.Speed.Text") + ":\t" + strTime, new Font ("Tahoma", 8), Brushes.Black, 0, dt  ? 40 : 20);
            }
            else
            {
                // Leaves room for only the label row.
                panel1.Height = 15;
            }

            // The label goes below the speed row: at 60 with two time rows, at 40 with one, and at
            // 0 when time and speed are hidden.
            e.Graphics.DrawString (cursorlabel, new Font ("Tahoma", 8), Brushes.Black, 0, TimeAndSpeedVisible ?  dt ? 60 : 40 : 0);
        }

        /// <summary>
        /// Raises the control's own MouseDown from clicks on the list box, passing the list box's
        /// event arguments unchanged.
        /// </summary>
        protected virtual void listBox1_MouseDown(object sender, MouseEventArgs e)
        {
            this.OnMouseDown (e);
        }

        private void listBox1_MouseUp(object sender, MouseEventArgs e)
        {
            this.OnMouseUp (e);
          
        }

        #endregion

        /// <summary>
        /// Only stores the values. The panel shows them at its next repaint, since nothing here
        /// invalidates it.
        /// </summary>
        public void SetSpeedAndTime(float minSpeed, float maxSpeed, DateTime timeStamp, DateTime lastTimeStamp)
        {
            Log.Debug(string.Format("SetSpeedAndTime({0}, {1}, {2}, {3})", minSpeed, maxSpeed, timeStamp, lastTimeStamp));
            // Min and max are ordered here, so swapped arguments still give min <= max for the
            // range test in panel1_Paint.
            currentMinSpeed = new MeasurementValue(Math.Min(minSpeed, maxSpeed));
            currentMaxSpeed = new MeasurementValue(Math.Max(minSpeed, maxSpeed));
            currentTimeStamp = timeStamp;
            currentLastTimeStamp = lastTimeStamp;
        }
        #endregion
    }
}
