using System;
using NorsaVex.Compass;
using ChartFX.WinForms;
using ChartFX.WinForms.Adornments;
using System.Windows.Forms;
using System.Drawing;
using System.Xml.Serialization;
using System.Drawing.Drawing2D;

namespace NorsaVex.Compass.Plot.PlotCursor
{
    using Line = ChartFX.WinForms.Line;
	///public class UICursor - liefert eine einzelne Cursorlinie
	public class UISingleCursor : IuiCursor
	{
		protected Chart chart;
		protected CursorReadOut readout;
		protected bool moving = false;
		protected int cursorIndex;
		protected bool leftdirection = false;
		protected bool keyactive = false;
		protected bool keyCursor = false;
		protected DateTime starttime;
		protected PhysicalPin line;
		protected string name;
		protected int isnearDelta;

		public delegate double DelegateGetXValue(double X);


		///public UICursor() - Konstruktor
		public UISingleCursor() {
		}


		/// <summary>
		/// Construktor
		/// </summary>
		/// <param name="chart">Chart auf dem der Cursor angezeigt werden soll</param>
		/// <param name="readout">ReadOut für die Anzeige</param>
		public UISingleCursor(Chart chart, CursorReadOut readout, IXaxis xAxis) {
			this.chart = chart;
			this.readout = readout;
            this.line = new PhysicalPin(chart, xAxis);
            this.isnearDelta = 5;
        }

        /// <summary>
        /// Construktor
        /// </summary>
        /// <param name="chart">Chart auf dem der Cursor angezeigt werden soll</param>
        /// <param name="readout">ReadOut für die Anzeige</param>
        public UISingleCursor(Chart chart, CursorReadOut readout, IXaxis xAxis, Int32 xPlotpoints) {
            this.chart = chart;
            this.readout = readout;
            this.line = new PhysicalPin(chart, xAxis);
            // Hit tolerance grows with the plot resolution but never drops below 5, e.g. 3000 plot
            // points give 15, 600 points give 5.
            this.isnearDelta = (xPlotpoints / 200) < 5 ? 5 : (xPlotpoints / 200);
        }

        public event CursorEventHandler CursorChanged;
        public void CursorNotify(object cursor, CursorEventArgs de)
        {
            if (CursorChanged != null)
                CursorChanged(this, de);
        }


        /// <summary>
        /// Is called by CursorsCtl to initialize the cursor.
        /// </summary>
        /// <param name="position"></param>
        /// Set position to double.NaN to keep the pin position unchanged.
        /// Set position to inside the x axis range to set the pin to that position in X axis units (not in index!).
        /// sets the pos to 0 on each other case
        /// <returns></returns>
		public virtual int InitCursor(double position) {
			// Registers a readout slot first so that the index returned to the caller is valid
			// before the pin is shown or moved.
			this.cursorIndex = this.readout.AddCursor(50);
			this.Pin.Show = true;
			this.readout.ClearArea(this.cursorIndex);    //seams to be nessasary to undo the cursor in ChartFX!
            // Only a position in the range 0 up to (but not including) the point count is applied
            // and reported; NaN keeps the pin, anything else outside puts it at 0 without notifying.
            if (!double.IsNaN(position) && position >= 0 && position < chart.Data.Points)
            {
                this.Pin.SetValue((double)position);
                CursorNotify(this, new CursorEventArgs(this.Pin.Value));
            }
            else if (!double.IsNaN(position))
            {
                this.Pin.SetValue(0);
            }

			return this.cursorIndex;
		}


		/// <summary>
		/// initPos is ignored here; only the current pin value is re-sent, and only when notify is
		/// true.
		/// </summary>
		public virtual void RefreshCursor(double initPos, bool notify) {
            if (notify)
                CursorNotify(this, new CursorEventArgs(this.Pin.Value));
		}


        /// <summary>
        /// property CursorLine - PhysicalPin to manipulate the pin position.
        /// </summary>
		public PhysicalPin Pin {
			get { return this.line; }
		}


        /// <summary>
        /// gets true if cursor is moving
        /// </summary>
		public bool IsMoving {
			get { return this.moving; }
		}


        /// <summary>
        /// determins wether the mouse position is near the cursorline or not
        /// </summary>
        /// <param name="pixel">mouse pixel position</param>
        /// <returns>true if near</returns>
		public virtual bool IsNear(int pixel) {
			return this.Pin.IsNear(pixel, this.isnearDelta);
		}


		/// <summary>
		/// setter only! sets cursor to keyboard mode.
		/// </summary>
		public virtual bool KeyCursor {
			set {
				this.keyCursor = value;
                ((Line)this.line.pin).Style = this.keyCursor ? DashStyle.Solid : DashStyle.Dash;
			}
		}


		/// <summary>
		/// Name in an Array of multiple cursors
		/// </summary>
		public string Name {
			get { return this.name; }
			set { this.name = value; }
		}
		#region IuiCursor Member

		public virtual void WriteLine(Color col, int index, string text) {
			this.readout.ReadOutLine(this.cursorIndex, col, index, text);
		}

        #endregion

        /// <summary>
        /// must be called on chart.closing, removes the cursor elements from the chart has to be implemented in special cursor classes.
        /// </summary>
        public virtual void RemoveCursor()
        {
			readout.ClearCursors();
		}

		#region  Mouse and Keyboard utilities

		/// <summary>
		/// Mouse_Move event to move the cursor.
		/// </summary>
		public virtual void chart_MouseMove(object sender, HitTestEventArgs e)
        {
            // Fewer than 3 points leaves no usable range to drag over, so mouse input is ignored.
            if (((Chart)sender).Data.Points < 3)
                return;

			int points = ((Chart)sender).Data.Points;
			// Pixel bounds of the first and last data point; mouse positions outside them are
			// ignored so the pin cannot leave the data.
			double Ax0 = this.chart.AxisX.ValueToPixel(0.0), nax = this.chart.AxisX.ValueToPixel(points - 1.0);

            if (e.X < Ax0 || e.X > nax)
                return;

            if (this.moving) {
                this.Pin.SetValue(e.X);
                CursorNotify(this, new CursorEventArgs(this.Pin.Value));
                e.Handled = true;
            } else 
                this.chart.Cursor = this.Pin.IsNear(e.X, this.isnearDelta) ? System.Windows.Forms.Cursors.SizeWE : System.Windows.Forms.Cursors.Default;            
		}


		/// <summary>
		/// Mouse_Down event to move the pin directly with mouse click.
		/// </summary>
		public virtual void chart_MouseDown(object sender, HitTestEventArgs e) {

            // Clicks on the axis or its labels must not move the pin.
            if (e.HitType == HitType.Axis || e.HitType == HitType.AxisLabel) return;
            if (((Chart)sender).Data.Points < 3)
                return;

            int points = ((Chart)sender).Data.Points;
            double Ax0 = this.chart.AxisX.ValueToPixel(0.0), nax = this.chart.AxisX.ValueToPixel(points - 1.0);

            if (e.X < Ax0 || e.X > nax)
                return;


            if (this.Pin.IsNear(e.X, this.isnearDelta)) {
                this.chart.Cursor = System.Windows.Forms.Cursors.SizeWE;
                e.Handled = true;
                this.moving = true;
                this.Pin.SetValue(e.X);

            } else {
                this.chart.Cursor = System.Windows.Forms.Cursors.Default;
                // A click away from the pin jumps the pin there and starts dragging, but only when
                // zoom is off, so a zoom drag does not move the cursor.
                if (this.chart.Zoom == false) { // move cursor directly to mouse position
                    this.Pin.SetValue(e.X);
                    this.moving = true;
                }
            }

            // Listeners are notified on every accepted click, even when the pin did not move.
            CursorNotify(this, new CursorEventArgs(this.Pin.Value));
		}


		public virtual void chart_MouseUp(object sender, HitTestEventArgs e) {
			this.moving = false;
		}


		public virtual void chart_MouseLeave(object sender, EventArgs e) {
			this.moving = false;
			this.chart.Cursor = System.Windows.Forms.Cursors.Default;
		}


		public virtual void chart_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e) {
			this.keyactive = false;
		}


		public virtual void chart_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e) {
			if (this.chart.Data.Points == 0)
				return;

			// Direction and start time are latched on the first Left/Right press; auto-repeat
			// keeps them until KeyUp clears keyactive, and other keys are ignored.
			if (!this.keyactive) {
				if (e.KeyData == System.Windows.Forms.Keys.Left || e.KeyData == System.Windows.Forms.Keys.Right) {
					this.keyactive = true;
					this.leftdirection = e.KeyData == System.Windows.Forms.Keys.Left;
					this.starttime = DateTime.Now;
				} else
					return;

			}

			if (this.keyactive) {
				if (this.leftdirection) {
					// During the first second of holding a key the pin moves in single steps,
					// afterwards in fast steps.
					if (this.starttime + TimeSpan.FromSeconds(1) > DateTime.Now) {
                        CursorNotify(this, this.Pin.StepBack());
					} else {
						CursorNotify(this, this.Pin.StepBackFast());
					}
				} else { // rightdirection
					if (this.starttime + TimeSpan.FromSeconds(1) > DateTime.Now) {
                        CursorNotify(this, this.Pin.Step());
					} else {
                        CursorNotify(this, this.Pin.StepFast());
					}
				}
			}
		}

		#endregion
	}
}
