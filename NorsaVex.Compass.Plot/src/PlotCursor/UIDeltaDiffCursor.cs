/*
 * Maintains a two-pin delta cursor on a chart: the main class wraps two UISingleCursor pins and
 * keeps their last positions in two readout fields. Mouse and keyboard handlers move only the pin
 * marked as selected, then call UpdateCursors, which sets both pin values and restyles each pin by
 * whether it lies inside the display's visible range. After most moves the class raises
 * DeltaDChanged with both positions and a flag that is true when the first pin is selected.
 * RefreshCursor lets outside code set both positions at once.
 */
using System;
using NorsaVex.Compass.Plot.Displays;
using ChartFX.WinForms;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Drawing;
using NorsaVex.Compass;
namespace NorsaVex.Compass.Plot.PlotCursor
{
    public class UIDeltaDiffCursor : UISingleCursor
    {
        /// <summary>
        /// The two pins the user drags; the base cursor's own pin is only a fallback in
        /// getOnMouseOver.
        /// </summary>
        private UISingleCursor _firstCursor;
        private UISingleCursor _secondCursor;
        private readonly Color pinColor = CompassColor.Green;
        private readonly Color pinColorOutFocus = CompassColor.DarkGreen;
        private readonly Font pinFont = new Font("Arial", 9, FontStyle.Regular);
        private int pinWidth = 2;
        /// <summary>
        /// Last positions written by UpdateCursors; drag and click handlers reuse the value of the
        /// pin that is not moving.
        /// </summary>
        private double _firstCursorReadoutValue;
        private double _secondCursorReadoutValue;
        private int _isnearDelta;
        /// <summary>
        /// False means the first pin is selected, true means the second; dragging, clicks and arrow
        /// keys act on the selected pin.
        /// </summary>
        private bool _secondCursorSeleted;
        /// <summary>
        /// Last pin the mouse hovered near; it keeps its value after the mouse moves away.
        /// </summary>
        private PhysicalPin _pinOnMouseOver;
        private Display _disp;

        public UIDeltaDiffCursor(Chart chart, CursorReadOut readout, Display disp)
            : base(chart,readout, disp.XAxis)
        {
            _disp = disp;
            line.pin.ExtraStyle = CustomGridLineStyles.ForceFirst;
            _firstCursor = new UISingleCursor(chart, readout, disp.XAxis);
            _secondCursor = new UISingleCursor(chart, readout, disp.XAxis);
            _secondCursorSeleted = false;
            // Hit tolerance is one two-hundredth of the plot points, never below 5, e.g. 3000
            // points gives 15 while 600 points gives 3 and is raised to 5.
            _isnearDelta = _disp.XAxis.PlotPoints / 200 < 5 ? 5 : _disp.XAxis.PlotPoints / 200;
        }

        public event DeltaDiffEventHandler DeltaDChanged;

        /// <summary>
        /// Raises DeltaDChanged with this instance as sender, whatever is passed as cursor.
        /// </summary>
        public void DeltaDiffNotify(object cursor, DeltaDiffEventArgs dde)
        {
            if (this.DeltaDChanged != null)
            {
                DeltaDChanged(this, dde);
            }
        }

        /// <summary>
        /// Ignores position and reserves a readout slot with an empty area; the readout itself is
        /// filled by DeltaDChanged subscribers.
        /// </summary>
        public override int InitCursor(double position)
        {
            cursorIndex = readout.AddCursor(50);
            readout.ClearArea(cursorIndex);
            return cursorIndex;
        }

        /// <summary>
        /// Update cursor after one cursor is moved
        /// </summary>
        public void RefreshCursor(double initPos1, double initPos2, bool firstselected,bool notify)
        {
            // Sorts the inputs so the first pin gets the smaller value, e.g. (8, 3) places the
            // first pin at 3 and the second at 8; dragging does not reorder them later.
            double c1 = Math.Min(initPos1, initPos2);
            double c2 = Math.Max(initPos1, initPos2);
            // The selection is stored before UpdateCursors so the flag sent in the event matches
            // the caller's choice.
            _secondCursorSeleted = !firstselected;
            UpdateCursors(c1, c2);

            if (notify)
            {
                DeltaDiffNotify(this, new DeltaDiffEventArgs(_firstCursorReadoutValue, _secondCursorReadoutValue, !_secondCursorSeleted));
            }

        }
        public double First { get { return _firstCursor.Pin.Value; } }
        public double Second { get { return _secondCursor.Pin.Value; } }

        public override bool IsNear(int pixel)
        {
            // True when the pixel is within _isnearDelta of either pin.
            return _firstCursor.Pin.IsNear(pixel, _isnearDelta) || _secondCursor.Pin.IsNear(pixel, _isnearDelta);
        }

        public override bool KeyCursor
        {
            set
            {
                // In focus, the selected pin is drawn solid and the other dash-dot-dot; out of
                // focus, both are dashed in the darker colour. UpdateCursors later resets colours
                // but not line styles.
                this.keyCursor = value;
                if (this.keyCursor)
                {
                    this._firstCursor.Pin.pin.Color = this.pinColor;
                    this._firstCursor.Pin.pin.TextColor = this.pinColor;
                    this._secondCursor.Pin.pin.Color = this.pinColor;
                    this._secondCursor.Pin.pin.TextColor = this.pinColor;
                    _firstCursor.Pin.pin.Style = this._secondCursorSeleted ?  DashStyle.DashDotDot : DashStyle.Solid;
                    _secondCursor.Pin.pin.Style = this._secondCursorSeleted ? DashStyle.Solid : DashStyle.DashDotDot;
                }
                else
                {
                    this._firstCursor.Pin.pin.Color = this.pinColorOutFocus;
                    this._firstCursor.Pin.pin.TextColor = this.pinColorOutFocus;
                    this._secondCursor.Pin.pin.Color = this.pinColorOutFocus;
                    this._secondCursor.Pin.pin.TextColor = this.pinColorOutFocus;
                    _firstCursor.Pin.pin.Style = DashStyle.Dash;
                    _secondCursor.Pin.pin.Style = DashStyle.Dash;
                }
            }
            


        }


        /// <summary>
        /// Falls back to the base cursor's own Pin until a pin has been hovered.
        /// </summary>
        public PhysicalPin getOnMouseOver { get { return _pinOnMouseOver ?? this.Pin; } }

        /// <summary>
        /// Stores both values before styling so the readout fields always follow the last positions
        /// given, even for pins outside the view.
        /// </summary>
        public void UpdateCursors(double c1, double c2)
        {
            _firstCursor.Pin.SetValue(c1);
            _firstCursorReadoutValue = c1;
            _secondCursor.Pin.SetValue(c2);
            _secondCursorReadoutValue = c2;

            // Inside the open interval between the indices of XFrom and XTo the pin is drawn
            // normally with its label text.
            if (c1 > _disp.GetXIndexFromValue(_disp.XFrom) && c1 < _disp.GetXIndexFromValue(_disp.XTo))
            {
                _firstCursor.Pin.pin.Color = pinColor;
                _firstCursor.Pin.pin.TextColor = pinColor;
                _firstCursor.Pin.pin.Width = pinWidth;
                _firstCursor.Pin.pin.Font = pinFont;
                _firstCursor.Pin.pin.Text = TextRepository.Instance.GetText("Plot.FirstDeltaDiff.Text");
            }
            else
            {
                // Outside the view the line is transparent with zero width, and a Wingdings glyph
                // shows which side the pin lies on, chosen by comparing against the XFrom index.
                _firstCursor.Pin.pin.Color = Color.Transparent;
                _firstCursor.Pin.pin.TextColor = pinColor;
                _firstCursor.Pin.pin.Width = 0;
                _firstCursor.Pin.pin.Font = new Font("Wingdings", 12, FontStyle.Bold);
                _firstCursor.Pin.pin.Text = string.Format("{0}", c1 > _disp.GetXIndexFromValue(_disp.XFrom) ? "  ê" : "  é");
            }

            if (c2 > _disp.GetXIndexFromValue(_disp.XFrom) && c2 < _disp.GetXIndexFromValue(_disp.XTo))
            {
                _secondCursor.Pin.pin.Color = pinColor;
                _secondCursor.Pin.pin.TextColor = pinColor;
                _secondCursor.Pin.pin.Width = pinWidth;
                _secondCursor.Pin.pin.Font = pinFont;
                _secondCursor.Pin.pin.Text = TextRepository.Instance.GetText("Plot.SecondDeltaDiff.Text");
            }
            else
            {
                _secondCursor.Pin.pin.Color = Color.Transparent;
                _secondCursor.Pin.pin.TextColor = pinColor;
                // Unlike the first pin, the off-view second pin keeps pinWidth, although its
                // colour is transparent.
                _secondCursor.Pin.pin.Width = pinWidth;
                _secondCursor.Pin.pin.Font = new Font("Wingdings", 12, FontStyle.Bold);
                _secondCursor.Pin.pin.Text = string.Format("{0}", c2 > _disp.GetXIndexFromValue(_disp.XFrom) ? " ê" : " é");
            }

        }

        public override void chart_MouseMove(object sender, HitTestEventArgs e)
        {
            // Charts with fewer than three points and pointer positions outside the pixels of
            // points 0 to Points-1 are ignored.
            if (((Chart)sender).Data.Points < 3)
            {
                return;
            }
            int points = ((Chart)sender).Data.Points;
            double minBoundry = chart.AxisX.ValueToPixel(0);
            double maxBoundry = chart.AxisX.ValueToPixel(points - 1);
            if (e.X < minBoundry || e.X > maxBoundry)
            {
                return;
            }
            // While dragging, only the selected pin follows the pointer and the other keeps its
            // stored value; an event is raised on every move.
            if (moving)
            {
                if (_secondCursorSeleted)
                {
                    UpdateCursors(_firstCursorReadoutValue, chart.AxisX.PixelToValue(e.X));
                }
                else
                {
                    UpdateCursors(chart.AxisX.PixelToValue(e.X), _secondCursorReadoutValue);
                }

                DeltaDiffNotify(this, new DeltaDiffEventArgs(_firstCursorReadoutValue, _secondCursorReadoutValue, !_secondCursorSeleted));

                e.Handled = true;
            }

            else
            {
                // Without a drag, this only changes the mouse pointer and records which pin is
                // hovered; the first pin wins when both are near.
                bool flag = _firstCursor.Pin.IsNear(e.X, _isnearDelta) || _secondCursor.Pin.IsNear(e.X, _isnearDelta);
                chart.Cursor = flag ? Cursors.SizeWE : Cursors.Default;

                if (flag)
                    _pinOnMouseOver = _firstCursor.Pin.IsNear(e.X, _isnearDelta) ? _firstCursor.Pin : _secondCursor.Pin;
            }
        }

        public override void chart_MouseDown(object sender, HitTestEventArgs e)
        {
            // Clicks on either axis are ignored so they do not move the pins.
            if (e.HitType == HitType.YAxis || e.HitType == HitType.XAxis)
                return;
            if (((Chart)sender).Data.Points < 3)
            {
                return;
            }
            int points = ((Chart)sender).Data.Points;
            double minBoundry = chart.AxisX.ValueToPixel(0);
            double maxBoundry = chart.AxisX.ValueToPixel(points - 1);
            if (e.X < minBoundry || e.X > maxBoundry)
            {
                return;
            }

            // The first pin is tested first, so when both pins lie within tolerance a click
            // selects the first.
            if (_firstCursor.Pin.IsNear(e.X, _isnearDelta))
            {
                chart.Cursor = Cursors.SizeWE;
                e.Handled = true;
                moving = true;
                _secondCursorSeleted = false;
                UpdateCursors(chart.AxisX.PixelToValue(e.X), _secondCursorReadoutValue);
            }

            else if (_secondCursor.Pin.IsNear(e.X, _isnearDelta))
            {
                chart.Cursor = Cursors.SizeWE;
                e.Handled = true;
                moving = true;
                _secondCursorSeleted = true;
                UpdateCursors(_firstCursorReadoutValue, chart.AxisX.PixelToValue(e.X));
            }
            else
            {
                chart.Cursor = Cursors.Default;
                // A click away from both pins, with zoom off, moves the selected pin to the click
                // and starts a drag; with zoom on no pin moves, but the event below is still
                // raised.
                if (!chart.Zoom)
                {
                    if (_secondCursorSeleted)
                    {
                        UpdateCursors(_firstCursorReadoutValue, chart.AxisX.PixelToValue(e.X));
                    }
                    else
                    {
                        UpdateCursors(chart.AxisX.PixelToValue(e.X), _secondCursorReadoutValue);
                    }
                    moving = true;
                }
            }
            DeltaDiffNotify(this, new DeltaDiffEventArgs(_firstCursorReadoutValue, _secondCursorReadoutValue, !_secondCursorSeleted));
        }

        public override void chart_MouseUp(object sender, HitTestEventArgs e)
        {
            // Ends any drag and reports final positions even if nothing moved.
            moving = false;
            DeltaDiffNotify(this, new DeltaDiffEventArgs(_firstCursorReadoutValue, _secondCursorReadoutValue, !_secondCursorSeleted));
        }

        public override void chart_KeyUp(object sender, KeyEventArgs e)
        {
            // Clearing keyactive makes the next arrow press restart the one-second timer.
            keyactive = false;
        }

        public override void chart_KeyDown(object sender, KeyEventArgs e)
        {
            if (this.chart.Data.Points == 0)
            {
                return;
            }
            // Only the first Left or Right press of a hold records direction and start time;
            // repeats reuse them while keyactive stays set.
            if (!keyactive && (e.KeyData == Keys.Left || e.KeyData == Keys.Right))
            {
                this.keyactive = true;
                this.leftdirection = e.KeyData == Keys.Left;
                this.starttime = DateTime.Now;
            }
            if (keyactive)
            {
                if (leftdirection)
                {
                    // During the first second of a hold the selected pin moves by single steps,
                    // then by fast steps.
                    if (this.starttime + TimeSpan.FromSeconds(1.0) > DateTime.Now)
                    {
                        if (_secondCursorSeleted)
                        {
                            _secondCursor.Pin.StepBack();
                        }
                        else
                        {
                            _firstCursor.Pin.StepBack();
                        }
                    }
                    else
                    {
                        if (_secondCursorSeleted)
                        {
                            _secondCursor.Pin.StepBackFast();
                        }
                        else
                        {
                            _firstCursor.Pin.StepBackFast();
                        }
                    }
                }
                else
                {
                    if (this.starttime + TimeSpan.FromSeconds(1.0) > DateTime.Now)
                    {
                        if (_secondCursorSeleted)
                        {
                            _secondCursor.Pin.Step();
                        }
                        else
                        {
                            _firstCursor.Pin.Step();
                        }
                    }
                    else
                    {
                        if (_secondCursorSeleted)
                        {
                            _secondCursor.Pin.StepFast();
                        }
                        else
                        {
                            _firstCursor.Pin.StepFast();
                        }
                    }
                }
                // The pins were moved directly, so UpdateCursors copies their values back into the
                // readout fields and restyles them by visibility.
                this.UpdateCursors(_firstCursor.Pin.Value, _secondCursor.Pin.Value);

                if (_secondCursorSeleted)
                {
                    DeltaDiffNotify(this, new DeltaDiffEventArgs(_firstCursorReadoutValue, _secondCursor.Pin.Value, !_secondCursorSeleted));
                }
                else
                {
                    DeltaDiffNotify(this, new DeltaDiffEventArgs(_firstCursor.Pin.Value, _secondCursorReadoutValue, !_secondCursorSeleted));
                }
            }
        }
    }
}
