/*
 * Implements a two-line trend cursor on a chart. Two inner single cursors supply the pins, and the
 * mouse and keyboard handlers move whichever pin is selected. Mouse input goes through
 * UpdateCursors, which places both pins from the two stored values, with one of them replaced by
 * the pointer position. Each pin is styled as a line or as a text marker, depending on whether it
 * lies between the display's XFrom and XTo indices. Key steps move the selected pin directly, and
 * its stored value is updated only on key release. Every change raises TrendCChanged with both
 * positions and whether the first pin is selected.
 */
using System;
using NorsaVex.Compass;
using ChartFX.WinForms;
using ChartFX.WinForms.Adornments;
using System.Windows.Forms;
using System.Drawing;
using NorsaVex.Compass.Plot.Displays;
using System.Xml.Serialization;
using System.Drawing.Drawing2D;

namespace NorsaVex.Compass.Plot.PlotCursor
{
    using Line = ChartFX.WinForms.Line;
	/// <summary>
	/// Beschreibung für UITrendCursor.
	/// </summary>
	public class UITrendCursor : UISingleCursor
    {
        /// <summary>
        /// The two visible pins. Each shares this chart and readout, but this class uses only their
        /// Pin members.
        /// </summary>
        UISingleCursor _firstCursor = null;
        UISingleCursor _secondCursor = null;

        /// <summary>
        /// Positions last placed by UpdateCursors or committed in chart_KeyUp. Dragging one pin
        /// rebuilds both from these values, so the unselected pin stays where its value says.
        /// </summary>
        private double _firstCursorReadoutValue = 0.0;
        private double _secondCursorReadoutValue = 0.0;
        
        private int _isnearDelta = 5;

        //cursor which is active for update actions
        private bool _secondCursorSeleted = false;

        /// <summary>
        /// pinColor is set again on every UpdateCursors call, as the line color of in-range pins
        /// and the text color of out-of-range pins. That can replace the out-of-focus color applied
        /// by KeyCursor.
        /// </summary>
        Color pinColor = NorsaVex.Compass.CompassColor.DarkSlateBlue,
            pinColorOutFocus = NorsaVex.Compass.CompassColor.DarkGreyBlue;

        int pinWidth = 2;

        /// <summary>
        /// Null until chart_MouseMove finds a pin within tolerance while not dragging. It keeps
        /// that pin after the pointer moves away.
        /// </summary>
        PhysicalPin _pinOnMouseOver;

        public event TrendEventHandler TrendCChanged;
        /// <summary>
        /// Raises TrendCChanged with this instance as sender; the cursor argument is not used. With
        /// no subscribers nothing happens.
        /// </summary>
        public void TrendNotify(object cursor, TrendEventArgs te)
        {
            if (TrendCChanged != null)
                TrendCChanged(this, te);
        }

        /// <summary>
        /// Display that supplies the XFrom and XTo bounds for pin styling and the plot point count
        /// for the hit tolerance.
        /// </summary>
        Display _disp;
        
        /// <summary>
        /// disp.XAxis is read before the body runs, so disp must not be null. The base pin only
        /// gets the DashAppend style here, while the two inner cursors carry the positions.
        /// </summary>
        public UITrendCursor(Chart chart, CursorReadOut readout, Display disp): base(chart, readout, disp.XAxis) {
            _disp = disp;

            this.line.pin.ExtraStyle = CustomGridLineStyles.DashAppend;

            this._firstCursor = new UISingleCursor(chart, readout, disp.XAxis);
            this._secondCursor = new UISingleCursor(chart, readout, disp.XAxis);
            this._secondCursorSeleted = false;
            // One pixel of tolerance per 200 plot points, with a minimum of 5. For example, 2000
            // points gives 10, and 600 points gives 3, which is raised to 5.
            _isnearDelta = (_disp.XAxis.PlotPoints / 200) < 5 ? 5 : (_disp.XAxis.PlotPoints / 200);
        }

        /// <summary>
        /// Registers a readout area like the base method, but does not show the base pin or use the
        /// position argument. The pins are placed only through RefreshCursor or the input handlers.
        /// </summary>
        public override Int32 InitCursor(double position) {
            this.cursorIndex = this.readout.AddCursor(50);
            this.readout.ClearArea(this.cursorIndex);  //seams to be nessasary to undo the cursor in ChartFX!
			return this.cursorIndex;
		}


        /// <summary>
        /// Puts the smaller position on the first pin: 80 and 30 place the first pin at 30 and the
        /// second at 80. firstSelected picks which pin later drags and key steps move. When notify
        /// is set, the event is raised with its third flag true.
        /// </summary>
        public void RefreshCursor(double initPos1, double initPos2, bool firstSelected, bool notify)
        {
            double cmin = (initPos1 < initPos2) ? initPos1 : initPos2;
            double cmax = (initPos1 > initPos2) ? initPos1 : initPos2;

            _secondCursorSeleted = !firstSelected;

            UpdateCursors(cmin, cmax);

            if (notify)
                TrendNotify(this, new TrendEventArgs(_firstCursorReadoutValue, _secondCursorReadoutValue, true, !_secondCursorSeleted));
        }
#region Properties

        /// <summary>
        /// Live pin position. During key stepping this can be ahead of the stored value until
        /// chart_KeyUp commits it.
        /// </summary>
        public double First {
            get { return this._firstCursor.Pin.Value; }
        }

        public double Second {
            get { return this._secondCursor.Pin.Value; }
        }

        /// <summary>
        /// determins wether the mouse position is near the cursorline or not
        /// </summary>
        /// <param name="pixel">mouse pixel position</param>
        /// <returns>true if near</returns>
        public override bool IsNear(int pixel) {
            // Uses the trend tolerance computed from plot points rather than the base isnearDelta.
            return (this._firstCursor.Pin.IsNear(pixel, this._isnearDelta) || this._secondCursor.Pin.IsNear(pixel, this._isnearDelta));
        }



        /// <summary>
        /// setter only! sets cursor to keyboard mode.
        /// </summary>
        /// 
        public override bool KeyCursor {
            set
            {
                // Only the field is set; the base setter is not called, so the base pin's style is
                // unchanged. The solid versus dash-dot-dot styles follow the selection at the
                // moment this runs, and a later selection change does not restyle the pins until
                // the setter runs again.
                keyCursor = value;

                if (keyCursor)
                {
                    ((Line)this._firstCursor.Pin.pin).Color = pinColor;
                    this._firstCursor.Pin.pin.TextColor = pinColor;
                    ((Line)this._secondCursor.Pin.pin).Color = pinColor;
                    this._secondCursor.Pin.pin.TextColor = pinColor;
                    ((Line)this._firstCursor.Pin.pin).Style = _secondCursorSeleted ? DashStyle.DashDotDot : DashStyle.Solid;
                    ((Line)this._secondCursor.Pin.pin).Style = _secondCursorSeleted ? DashStyle.Solid : DashStyle.DashDotDot;
                }
                else
                {

                    ((Line)this._firstCursor.Pin.pin).Color = pinColorOutFocus;
                    this._firstCursor.Pin.pin.TextColor = pinColorOutFocus;
                    ((Line)this._secondCursor.Pin.pin).Color = pinColorOutFocus;
                    this._secondCursor.Pin.pin.TextColor = pinColorOutFocus;
                    ((Line)this._firstCursor.Pin.pin).Style = DashStyle.Dash;
                    ((Line)this._secondCursor.Pin.pin).Style = DashStyle.Dash;

                }
            }
        }

        /// <summary>
        /// return the pin which is should be updated in onMouseOver based on mouse click event.
        /// </summary>
        public PhysicalPin getOnMouseOver {
            // Falls back to the base Pin until chart_MouseMove has found an inner pin under the
            // pointer.
            get { return _pinOnMouseOver ?? this.Pin;}
        }

#endregion

        /// <summary>
        /// Sets both pins and both stored values without reordering, so a drag can carry the first
        /// pin past the second. Styling is recomputed on every call from the current XFrom and XTo
        /// indices.
        /// </summary>
        private void UpdateCursors(double c1, double c2) {
            this._firstCursor.Pin.SetValue(c1);
            this._firstCursorReadoutValue = c1;
            this._secondCursor.Pin.SetValue(c2);
            this._secondCursorReadoutValue = c2;
            
            // In range means strictly between the two indices. With XFrom at index 100 and XTo at
            // 500, c1 = 300 is drawn as a line. c1 = 100 is out of range and, since it is not
            // above 100, gets the second marker text. c1 = 600 gets the first marker text.
            if (c1 > _disp.GetXIndexFromValue(_disp.XFrom) && c1 < _disp.GetXIndexFromValue(_disp.XTo)) {
                ((Line)this._firstCursor.Pin.pin).Color = pinColor;
                ((Line)this._firstCursor.Pin.pin).Width = pinWidth;
                this._firstCursor.Pin.pin.Font = new Font("Wingdings", 12, FontStyle.Bold);
                this._firstCursor.Pin.pin.Text = "ë";
            } else {
                ((Line)this._firstCursor.Pin.pin).Color = Color.Transparent;
                this._firstCursor.Pin.pin.TextColor = pinColor;
                ((Line)this._firstCursor.Pin.pin).Width = 0;

                this._firstCursor.Pin.pin.Font = new Font("Wingdings", 12, FontStyle.Bold);
                this._firstCursor.Pin.pin.Text = String.Format("{0}", (c1 > _disp.GetXIndexFromValue(_disp.XFrom)) ? "  ê" : "  é");
            }


            if (c2 > _disp.GetXIndexFromValue(_disp.XFrom) && c2 < _disp.GetXIndexFromValue(_disp.XTo)) {
                ((Line)this._secondCursor.Pin.pin).Color = pinColor;
                ((Line)this._secondCursor.Pin.pin).Width = pinWidth;
                this._secondCursor.Pin.pin.Font = new Font("Wingdings", 12, FontStyle.Bold);
                this._secondCursor.Pin.pin.Text = "ë";
            } else {
                ((Line)this._secondCursor.Pin.pin).Color = Color.Transparent;
                this._secondCursor.Pin.pin.TextColor = pinColor;
                ((Line)this._secondCursor.Pin.pin).Width = pinWidth;

                this._secondCursor.Pin.pin.Font = new Font("Wingdings", 12, FontStyle.Bold);
                this._secondCursor.Pin.pin.Text = String.Format("{0}", (c2 > _disp.GetXIndexFromValue(_disp.XFrom)) ? " ê" : " é");
            }
        }

        /// <summary>
        /// Mouse_Move event to move the cursor.
        /// </summary>
        public override void chart_MouseMove(object sender, HitTestEventArgs e)
        {

            if (((Chart)sender).Data.Points < 3)
                return;

            int points = ((Chart)sender).Data.Points;
            double Ax0 = this.chart.AxisX.ValueToPixel(0.0), nax = this.chart.AxisX.ValueToPixel(points - 1.0);

            // Ignores pointers outside the pixels of the first and last point index, and charts
            // with fewer than three points, as the base handler does.
            if (e.X < Ax0 || e.X > nax)
                return;

            if (this.moving)
            {
                // Only the selected pin follows the pointer; the other is rebuilt from its stored
                // value.
                if (_secondCursorSeleted)
                    UpdateCursors(_firstCursorReadoutValue, this.chart.AxisX.PixelToValue((double)e.X));
                else 
                    UpdateCursors(this.chart.AxisX.PixelToValue((double)e.X), _secondCursorReadoutValue);


                TrendNotify(this, new TrendEventArgs(_firstCursorReadoutValue, _secondCursorReadoutValue, false, !this._secondCursorSeleted));
                e.Handled = true;
            }
            else
            {
                bool near = this._firstCursor.Pin.IsNear(e.X, this._isnearDelta) || this._secondCursor.Pin.IsNear(e.X, this._isnearDelta);
                this.chart.Cursor = near ? System.Windows.Forms.Cursors.SizeWE : System.Windows.Forms.Cursors.Default;
                // When both pins are within tolerance, the first one is remembered.
                if (near){_pinOnMouseOver = this._firstCursor.Pin.IsNear(e.X, this._isnearDelta) ? this._firstCursor.Pin : this._secondCursor.Pin;}
            }
        }


        /// <summary>
        /// Mouse_Down event to move the pin directly with mouse click.
        /// </summary>
        public override void chart_MouseDown(object sender, HitTestEventArgs e)
        {
            if (e.HitType == HitType.Axis || e.HitType == HitType.AxisLabel) return;

            if (((Chart)sender).Data.Points < 3)
                return;

            int points = ((Chart)sender).Data.Points;
            double Ax0 = this.chart.AxisX.ValueToPixel(0.0), nax = this.chart.AxisX.ValueToPixel(points - 1.0);

            if (e.X < Ax0 || e.X > nax)
                return;


            // The first pin is tested first, so it wins when both pins are near. Grabbing a pin
            // also changes the selection that key steps use.
            if (_firstCursor.Pin.IsNear(e.X, this._isnearDelta))
            {
                this.chart.Cursor = System.Windows.Forms.Cursors.SizeWE;
                e.Handled = true;
                this.moving = true;
                this._secondCursorSeleted = false;
                UpdateCursors(this.chart.AxisX.PixelToValue((double)e.X), _secondCursorReadoutValue);
            }
            else if (_secondCursor.Pin.IsNear(e.X, this._isnearDelta))
            {
                this.chart.Cursor = System.Windows.Forms.Cursors.SizeWE;
                e.Handled = true;
                this.moving = true;
                this._secondCursorSeleted = true;
                UpdateCursors(_firstCursorReadoutValue, this.chart.AxisX.PixelToValue((double)e.X));
            }
            else
            {
                this.chart.Cursor = System.Windows.Forms.Cursors.Default;
                // With zoom off, a click away from both pins jumps the selected pin to the pointer
                // and starts a drag. With zoom on, nothing moves, but the event below is still
                // raised.
                if (this.chart.Zoom == false)
                { // move cursor directly to mouse position

                    if (_secondCursorSeleted)
                        UpdateCursors(_firstCursorReadoutValue, this.chart.AxisX.PixelToValue((double)e.X));
                    else
                        UpdateCursors(this.chart.AxisX.PixelToValue((double)e.X), _secondCursorReadoutValue);

                    this.moving = true;
                }
            }

            TrendNotify(this, new TrendEventArgs(_firstCursorReadoutValue, _secondCursorReadoutValue, false, !this._secondCursorSeleted));
        }


        public override void chart_MouseUp(object sender, HitTestEventArgs e)
        {
            this.moving = false;
            // Raised on every release, even without a drag. It reports the first pin's live
            // position with the stored second value.
            TrendNotify(this, new TrendEventArgs(_firstCursor.Pin.Value, _secondCursorReadoutValue, true, !this._secondCursorSeleted));
            
        }

        public override void chart_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            this.keyactive = false;
            // Runs for any released key. It copies the selected pin's live position into its
            // stored value, so later drags and refreshes start from there.
            if (_secondCursorSeleted) _secondCursorReadoutValue = _secondCursor.Pin.Value;
            else _firstCursorReadoutValue = _firstCursor.Pin.Value;
            if (_secondCursorSeleted) TrendNotify(this, new TrendEventArgs(_firstCursorReadoutValue, _secondCursor.Pin.Value, true, !this._secondCursorSeleted));
            else TrendNotify(this, new TrendEventArgs(_firstCursor.Pin.Value, _secondCursorReadoutValue, true, !this._secondCursorSeleted));
        }


        public override void chart_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (this.chart.Data.Points == 0)
                return;

            if (!this.keyactive)
            {
                // Unlike the base handler, a non-arrow key does not return here. keyactive stays
                // false, so the block below is skipped.
                if (e.KeyData == System.Windows.Forms.Keys.Left || e.KeyData == System.Windows.Forms.Keys.Right)
                {
                    this.keyactive = true;
                    this.leftdirection = e.KeyData == System.Windows.Forms.Keys.Left;
                    this.starttime = DateTime.Now;
                }
            }

            if (this.keyactive)
            {
                if (this.leftdirection)
                {
                    // For the first second after the arrow is pressed, each repeat uses Step or
                    // StepBack; after that, the Fast variants. The values these calls return are
                    // not used.
                    if (this.starttime + TimeSpan.FromSeconds(1) > DateTime.Now)
                    {
                        if (_secondCursorSeleted)
                            _secondCursor.Pin.StepBack();
                        else _firstCursor.Pin.StepBack();
                    }
                    else
                    {
                        if (_secondCursorSeleted)
                            _secondCursor.Pin.StepBackFast();
                        else _firstCursor.Pin.StepBackFast();

                    }
                }
                else
                { // rightdirection
                    if (this.starttime + TimeSpan.FromSeconds(1) > DateTime.Now)
                    {
                        if (_secondCursorSeleted)
                            _secondCursor.Pin.Step();
                        else _firstCursor.Pin.Step();
                    }
                    else
                    {
                        if (_secondCursorSeleted)
                            _secondCursor.Pin.StepFast();
                        else _firstCursor.Pin.StepFast();

                    }
                }

                // Reports the selected pin's live position together with the other pin's stored
                // value, with the third flag false.
                if (_secondCursorSeleted)
                    TrendNotify(this, new TrendEventArgs(_firstCursorReadoutValue, _secondCursor.Pin.Value, false, !this._secondCursorSeleted));
                else TrendNotify(this, new TrendEventArgs(_firstCursor.Pin.Value, _secondCursorReadoutValue, false, !this._secondCursorSeleted));
            }
        }
    }
}
