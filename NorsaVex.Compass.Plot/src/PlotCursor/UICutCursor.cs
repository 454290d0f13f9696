/*
 * Provides two interactive x-axis range selectors for a ChartFX chart. UICutCursor draws a
 * coloured AxisSection between two hidden pins and raises CutChanged after each change. The user
 * can move the band, drag either edge, click elsewhere to recentre it, or step it with the arrow
 * keys. When the zoom data reports zoom, the range is held in _absoluteFrom/_absoluteTo and
 * bounded by the display's min and max x values; otherwise it is read back from the pins and
 * bounded by the chart's point count. UIDeltaCursor is a simpler stripe with a centre grid line
 * that hooks the chart's mouse events itself and raises DeltaChanged. Both classes depend on
 * MouseDown capturing the start values that MouseMove offsets and on MouseUp clearing the drag
 * flags.
 */
using System;
using ChartFX.WinForms;
using System.Windows.Forms;
using System.Drawing;
using System.Linq;
using NorsaVex.Compass;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.Plot.Axes;
using NorsaVex.Compass.Plot.Displays;
using log4net;

namespace NorsaVex.Compass.Plot.PlotCursor
{
    /// <summary>
    /// The band's edges live in lineFrom and lineTo. The drawn section is the band widened by half
    /// of minimumStripeWidth on each side, and the single label pin sits at the band centre.
    /// </summary>
    public class UICutCursor : UISingleCursor
    {
        /// <summary>
        /// Added to chart.AxisX in the constructor, so the section exists before the first refresh
        /// positions it.
        /// </summary>
        private readonly AxisSection section = new AxisSection();
        private readonly PhysicalPin lineFrom;
        private readonly PhysicalPin lineTo;

        /// <summary>
        /// Set by MouseDown when the press lands within 5 scaled units of the matching edge;
        /// cleared only by MouseUp.
        /// </summary>
        private bool resizingLeft;
        private bool resizingRight;

        /// <summary>
        /// Record whether the key sequence began with Up or Down. Those keys step only through
        /// lineTo, while Left and Right step both pins.
        /// </summary>
        private bool up;
        private bool down;

        /// <summary>
        /// Snapshot taken at MouseDown: MouseMove adds (current value - startValue) to these, so a
        /// drag is measured from the press, not from the previous move.
        /// </summary>
        private double fromStart;
        private double toStart;
        private double startValue;
        
        /// <summary>
        /// Padding added around the pins when drawing the section, e.g. Steps 8 and ReductionFactor
        /// 2 give 4, so each side of the section extends 2 beyond its pin.
        /// </summary>
        private readonly double minimumStripeWidth;
        /// <summary>
        /// Smallest edge gap UpdateStripe enforces: 1 on a CPB axis, else twice
        /// PointsPerSpectrumPin when that exceeds 2 (3 gives 6), otherwise 4.
        /// </summary>
        private readonly double minimumLineWidth;
        /// <summary>
        /// Multiplies every PixelToValue result so pointer positions compare against section edges
        /// on the same scale.
        /// </summary>
        private readonly double reductionFactor;
        
        /// <summary>
        /// When _zoom is true the range is tracked in _absoluteFrom/_absoluteTo and checked against
        /// _minXValue/_maxXValue through _disp.GetXvalue. Both fields stay 0 until RefreshCursor
        /// with notify, a click or a key step sets them.
        /// </summary>
        private XAxisData _zoomdata = default(XAxisData);
        private double _absoluteFrom = 0;
        private double _absoluteTo = 0;
        private Display _disp;

        /// <summary>
        /// Raised through DeltaNotify after each range change; in zoom mode the arguments also
        /// carry the zoom flag.
        /// </summary>
        public event DeltaEventHandler CutChanged;

        /// <summary>
        /// Pins start hidden, so only the section and the centre label are visible. The label takes
        /// the section colour and is shown only when 3D view is off.
        /// </summary>
        public UICutCursor(Chart chart, CursorReadOut readout, Display disp, XAxisData zoomdata)
            : base(chart, readout, disp.XAxis)
        {
            _disp = disp;
            lineFrom = new PhysicalPin(chart, _disp.XAxis) { Show = false };
            lineTo = new PhysicalPin(chart, _disp.XAxis) { Show = false };

            chart.AxisX.Sections.Add(section);
            section.BackColor = CompassColor.DarkRed;

            this.line.pin.ShowLine = false;
            this.line.pin.ShowText = !chart.View3D.Enabled;
            this.line.pin.TextColor = section.BackColor;

            // Math.Max keeps the padding at least 1 even when Steps is smaller than
            // ReductionFactor.
            this.minimumStripeWidth = Math.Max(1, _disp.XAxis.Steps / _disp.XAxis.ReductionFactor);

            // A CPB axis allows a 1-unit gap; other axes scale the minimum gap with
            // PointsPerSpectrumPin.
            var cpbxAxis = _disp.XAxis as XaxisCPB;
            if (cpbxAxis != null)
            {
                this.minimumLineWidth = 1;
            }
            else
            {
                if (_disp.XAxis.PointsPerSpectrumPin > 2)
                {
                    this.minimumLineWidth = _disp.XAxis.PointsPerSpectrumPin * 2;
                }
                else
                {
                    this.minimumLineWidth = 4;
                }
            }

            this.reductionFactor = _disp.XAxis.ReductionFactor;
            _zoomdata = zoomdata;
        }

        /// <summary>
        /// Reserves a readout slot, clears it, then places the band with notify on, so listeners
        /// receive the initial range.
        /// </summary>
        public int InitCursor(double from, double to)
        {
            cursorIndex = readout.AddCursor(50);
            readout.ClearArea(cursorIndex);
            RefreshCursor(from, to, true);
            return cursorIndex;
        }
        
        public void DeltaNotify(DeltaEventArgs de)
        {
            if (CutChanged != null)
            {
                CutChanged(this, de);
            }
        }

        /// <summary>
        /// Does nothing unless notify is true; a false call leaves the band, the pins and the
        /// listeners untouched.
        /// </summary>
        public void RefreshCursor(double from, double to, bool notify)
        {
            if (notify)
            {
                // Storing the values as absolute ones makes later mouse and key steps start from
                // them.
                if (_zoomdata._zoom)
                {
                    _absoluteFrom = from;
                    _absoluteTo = to;
                    this.lineFrom.SetValue(_absoluteFrom);
                    this.lineTo.SetValue(_absoluteTo);
                    // Passing minimumLineWidth widens the band if the requested range is narrower
                    // than the minimum gap.
                    this.UpdateStripe(minimumLineWidth);
                    DeltaNotify(new DeltaEventArgs(_zoomdata._zoom, _absoluteFrom, _absoluteTo));
                    
                }
                else
                {                    
                    this.lineFrom.SetValue(from);
                    this.lineTo.SetValue(to);

                    this.UpdateStripe(minimumLineWidth);
                    
                    // Reports the pin values after UpdateStripe, so listeners see any widening
                    // rather than the raw arguments.
                    DeltaNotify(new DeltaEventArgs(lineFrom.Value, lineTo.Value));
                }


            }
        }
       
        /// <summary>
        /// Toggles the major and minor grid lines together for the band's section only.
        /// </summary>
        public void ShowGridlines(bool showGridLines)
        {
            this.section.Grids.Major.Visible = showGridLines;
            this.section.Grids.Minor.Visible = showGridLines;
        }

        public AxisSection Sections
        {
            get { return this.section; }
        }

        /// <summary>
        /// True when the pointer is strictly inside the band or while any drag is in progress, so a
        /// drag keeps control after the pointer leaves the band.
        /// </summary>
        public override bool IsNear(int pixel)
        {
            double cursorPosition = chart.AxisX.PixelToValue(pixel) * reductionFactor;
            return (section.From < cursorPosition && cursorPosition < section.To) || moving || resizingLeft || resizingRight;
        }

        /// <summary>
        /// Keeps the section's RGB and changes only alpha: 255 for the key cursor, 180 otherwise.
        /// </summary>
        public override bool KeyCursor
        {
            set
            {
                keyCursor = value;
                int r = section.BackColor.R;
                int g = section.BackColor.G;
                int b = section.BackColor.B;
                int alpha = (keyCursor) ? 255 : 180;
                section.BackColor = Color.FromArgb(alpha, r, g, b);
            }
        }

        
        #region events
        
        /// <summary>
        /// Ignores charts with fewer than 3 points and pointers outside the pixel span of the first
        /// to last point. A drag applies the offset from the press to the start edges, while a
        /// plain hover only changes the pointer shape.
        /// </summary>
        public override void chart_MouseMove(object sender, HitTestEventArgs e)
        {
            int points = ((Chart)sender).Data.Points;

            if (points < 3)
            {
                return;
            }

            double startX = chart.AxisX.ValueToPixel(0);
            double endX = chart.AxisX.ValueToPixel(points - 1);
            if (e.X < startX || e.X > endX)
            {
                return;
            }
            double value = chart.AxisX.PixelToValue(e.X) * reductionFactor;
            
            var delta = value - startValue;
            if (_zoomdata._zoom)
            {
                // Width is taken from the press-time edges, so a moved band keeps the width it had
                // when the drag began.
                double lineDelta = toStart - fromStart;
                if (moving)
                {
                    // Snaps the offset to the axis step, e.g. step 4 and delta 5.3 become
                    // round(1.325)*4 = 4, so the band moves in whole steps.
                    CheckDeltaStep(ref delta);
               
                    // Moves both edges only if both new edges map inside the zoom range; otherwise
                    // the band stays where it last was.
                    if (_disp.GetXvalue(fromStart + delta) > _zoomdata._minXValue && _disp.GetXvalue(toStart + delta) < _zoomdata._maxXValue)
                    {
                        _absoluteFrom = fromStart + delta;
                        _absoluteTo = toStart + delta;


                        this.lineFrom.SetValue(_absoluteFrom);
                        this.lineTo.SetValue(_absoluteTo);
                        this.UpdateStripe(lineDelta);
                    }
                    
                }
                else if (resizingLeft && fromStart + delta > 0 && fromStart + delta < toStart - minimumLineWidth)
                {
                    _absoluteFrom = fromStart + delta;
                    this.lineFrom.SetValue(fromStart + delta);
                    this.UpdateStripe(minimumLineWidth);                   
                }
                else if (resizingRight && toStart + delta < points && fromStart - delta < toStart)
                {
                    _absoluteTo = toStart + delta;
                    this.lineTo.SetValue(toStart + delta);
                    this.UpdateStripe(minimumLineWidth);
                }
            }
            else
            {
                // Outside zoom the width comes from the current pins, not the press-time snapshot.
                double lineDelta = lineTo.Value - lineFrom.Value;
                // Both new edges must lie strictly between 0 and the point count, or the move is
                // skipped for this event.
                if (moving && fromStart + delta > 0 && toStart + delta < points)
                {
                    this.lineFrom.SetValue(fromStart + delta);
                    this.lineTo.SetValue(toStart + delta);
                    this.UpdateStripe(lineDelta);
                }
                else if (resizingLeft && fromStart + delta > 0 && fromStart + delta < toStart - minimumLineWidth)
                {
                    this.lineFrom.SetValue(fromStart + delta);
                    this.UpdateStripe(minimumLineWidth);
                }
                else if (resizingRight && toStart + delta < points && fromStart - delta < toStart)
                {
                    this.lineTo.SetValue(toStart + delta);
                    this.UpdateStripe(minimumLineWidth);
                }
            }

            // During a drag every move reports the range and marks the event handled, so other
            // chart handlers skip it.
            if (moving || resizingLeft || resizingRight)
            {
                if (_zoomdata._zoom)
                {
                    DeltaNotify(new DeltaEventArgs(_zoomdata._zoom, _absoluteFrom, _absoluteTo));                    
                }
                else
                {
                    DeltaNotify(new DeltaEventArgs(lineFrom.Value, lineTo.Value));
                }

                e.Handled = true;
            }
            else if (section.From - 5 < value && value < section.From + 5
                     || section.To - 5 < value && value < section.To + 5)
            {
                chart.Cursor = Cursors.VSplit;
            }
            else if (section.From < value && value < section.To)
            {
                chart.Cursor = Cursors.SizeWE;
            }
            else
            {
                chart.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Chooses the action by where the press lands: near the left edge, near the right edge,
        /// inside the band, or elsewhere, which recentres the band on the pointer.
        /// </summary>
        public override void chart_MouseDown(object sender, HitTestEventArgs e)
        {            
            if (e.HitType == HitType.Border || e.HitType == HitType.Axis)
            {
                return;
            }

            if (((Chart)sender).View3D.Rotated)
            {
                return;
            }

            bool view3d = ((Chart)sender).View3D.Enabled;
            // Border hits already returned above, so in 3D only data-element hits get here, and
            // the !view3d tests below make every such click a recentre.
            if (view3d && e.HitType != HitType.Border && e.HitType != HitType.DataElement)
                return;
            
            int points = ((Chart)sender).Data.Points;

            if (points < 3)
            {
                return;
            }

            double startX = chart.AxisX.ValueToPixel(0);
            double endX = chart.AxisX.ValueToPixel(points - 1);
            if (e.X < startX || e.X > endX)
            {
                return;
            }

            if (_zoomdata._zoom)
            {
                double value = chart.AxisX.PixelToValue(e.X) * reductionFactor; //разворачиваем индекс значение на точеность канвасс
                startValue = value;
                // Drag start edges come from the absolute values in zoom mode.
                fromStart = _absoluteFrom;
                toStart = _absoluteTo;
              
                // Edge zones are checked before the interior, so a press within 5 units of the
                // left edge resizes even though it is also inside the band.
                if (!view3d && section.From - 5 < value && value < section.From + 5)
                {
                    resizingLeft = true;
                    e.Handled = true;
                }
                else if (!view3d && section.To - 5 < value && value < section.To + 5)
                {
                    resizingRight = true;
                    e.Handled = true;
                }
                else if (!view3d && section.From < value && value < section.To)
                {
                    moving = true;
                    
                    e.Handled = true;
                }
                else
                {
                    // Recentres with the current width snapped to the axis step, e.g. width 10
                    // with step 4 becomes 8, giving edges at value-4 and value+4.
                    double lineDelta = toStart - fromStart;
                    CheckDeltaStep(ref lineDelta);
                   
                    // When both snapped halves fit the zoom range the band is centred on the
                    // press; otherwise one edge is set and read back from its pin.
                    if (_disp.GetXvalue(value - lineDelta / 2) >= _zoomdata._minXValue &&
                        _disp.GetXvalue(value + lineDelta / 2) <= _zoomdata._maxXValue)
                    {
                        _absoluteFrom = value - lineDelta / 2;
                        _absoluteTo = value + lineDelta / 2;
                    }
                    else
                    {
                        // The edge past its limit is set first and read back from the pin, and the
                        // other edge is derived by adding or subtracting the width, so the band
                        // keeps its snapped width.
                        if (_disp.GetXvalue(value - lineDelta / 2) < _zoomdata._minXValue)
                        {                            
                            this.lineFrom.SetValue(value - lineDelta / 2);
                            _absoluteFrom = this.lineFrom.Value;
                            _absoluteTo = _absoluteFrom + lineDelta;
                        }
                        else
                        {                            
                            this.lineTo.SetValue(value + lineDelta / 2);
                            _absoluteTo = this.lineTo.Value;
                            _absoluteFrom = _absoluteTo - lineDelta;
                        }
                    }

                    this.lineFrom.SetValue(_absoluteFrom);
                    this.lineTo.SetValue(_absoluteTo);
                    this.UpdateStripe(lineDelta);
                    
                }
                
                // The pointer shape shows the chosen action at once, without waiting for the next
                // move.
                chart.Cursor = moving ? Cursors.SizeWE : resizingLeft || resizingRight ? Cursors.VSplit : Cursors.Default;
                                
                // Notifies on every accepted press, including the start of a drag when nothing has
                // moved yet.
                DeltaNotify(new DeltaEventArgs(_zoomdata._zoom, _absoluteFrom, _absoluteTo));
            }
            else
            {
                double value = chart.AxisX.PixelToValue(e.X) * reductionFactor; //разворачиваем индекс значение на точеность канвасс
                startValue = value;
                fromStart = this.lineFrom.Value;
                toStart = this.lineTo.Value;

                if (!view3d && section.From - 5 < value && value < section.From + 5)
                {
                    resizingLeft = true;
                    e.Handled = true;
                }
                else if (!view3d && section.To - 5 < value && value < section.To + 5)
                {
                    resizingRight = true;
                    e.Handled = true;
                }
                else if (!view3d && section.From < value && value < section.To)
                {
                    moving = true;                    
                    e.Handled = true;
                }
                else
                {
                    // Recentres without a bounds check; UpdateStripe then applies only the
                    // minimum-width rule.
                    double lineDelta = toStart - fromStart;
                    this.lineFrom.SetValue(value - lineDelta / 2);
                    this.lineTo.SetValue(value + lineDelta / 2);
                    this.UpdateStripe(lineDelta);
                }
                
                // The pointer shape shows the chosen action at once, without waiting for the next
                // move.
                chart.Cursor = moving ? Cursors.SizeWE : resizingLeft || resizingRight ? Cursors.VSplit : Cursors.Default;
                
                DeltaNotify(new DeltaEventArgs(lineFrom.Value, lineTo.Value));
            }
        }

        /// <summary>
        /// Ends any drag without notifying; the last MouseMove already reported the final range.
        /// </summary>
        public override void chart_MouseUp(object sender, HitTestEventArgs e)
        {
            moving = false;
            resizingLeft = false;
            resizingRight = false;
        }

        /// <summary>
        /// The first arrow key of a sequence fixes the direction and start time. Later calls reuse
        /// the stored direction while keyactive stays set, whatever key they carry.
        /// </summary>
        public override void chart_KeyDown(object sender, KeyEventArgs e)
        {            
            if (chart.Data.Points == 0)
                return;

            if (!keyactive)
            {
                if (e.KeyData == Keys.Left || e.KeyData == Keys.Right || e.KeyData == Keys.Up || e.KeyData == Keys.Down)
                {
                    keyactive = true;
                    leftdirection = e.KeyData == Keys.Left;
                    up = e.KeyData == Keys.Up;
                    down = e.KeyData == Keys.Down;
                    starttime = DateTime.Now;
                }
            }
            if (keyactive)
            {
                // Band width before stepping; Left and Right pass it to UpdateStripe so a shifted
                // band keeps its width.
                double deltaStripe = lineTo.Value - lineFrom.Value;

                // After the keys have been active for more than one second, the fast step variants
                // are used.
                bool bigstep = DateTime.Now > starttime + TimeSpan.FromSeconds(1);

                // Zoom mode steps the absolute edges by reference and limits them with the point
                // indexes of the zoom range's min or max x value.
                if (_zoomdata._zoom)
                {

                    CursorEventArgs ev1;
                    CursorEventArgs ev2;

                    // Up and Down step only through lineTo, with minimumLineWidth as the floor for
                    // stepping back.
                    if (up)
                    {

                        ev1 = new CursorEventArgs(_absoluteFrom);

                        ev2 = bigstep
                                  ? lineTo.StepFast(ref _absoluteFrom, ref _absoluteTo,
                                                    _disp.GetXIndexFromValue(_zoomdata._maxXValue), true)
                                  : lineTo.Step(ref _absoluteFrom, ref _absoluteTo,
                                                _disp.GetXIndexFromValue(_zoomdata._maxXValue), true);


                        this.lineFrom.SetValue(_absoluteFrom);
                        this.lineTo.SetValue(_absoluteTo);
                        
                        this.UpdateStripe(minimumLineWidth);
                    }
                    else if (down)
                    {
                        ev1 = new CursorEventArgs(_absoluteFrom);

                        ev2 = bigstep
                                  ? lineTo.StepBackFast(ref _absoluteFrom, ref _absoluteTo,
                                                        _disp.GetXIndexFromValue(_zoomdata._minXValue), minimumLineWidth, true)
                                  : lineTo.StepBack(ref _absoluteFrom, ref _absoluteTo,
                                                    _disp.GetXIndexFromValue(_zoomdata._minXValue), minimumLineWidth, true);


                        this.lineFrom.SetValue(_absoluteFrom);
                        this.lineTo.SetValue(_absoluteTo);
                        
                        this.UpdateStripe(minimumLineWidth);
                    }
                    else if (leftdirection)
                    {
                        ev1 = bigstep
                                  ? lineFrom.StepBackFast(ref _absoluteFrom, ref _absoluteTo, _disp.GetXIndexFromValue(_zoomdata._minXValue), minimumLineWidth, false)
                                  : lineFrom.StepBack(ref _absoluteFrom, ref _absoluteTo, _disp.GetXIndexFromValue(_zoomdata._minXValue), minimumLineWidth, false);

                        ev2 = bigstep
                                  ? lineTo.StepBackFast(ref _absoluteFrom, ref _absoluteTo, _disp.GetXIndexFromValue(_zoomdata._minXValue), minimumLineWidth, false)
                                  : lineTo.StepBack(ref _absoluteFrom, ref _absoluteTo, _disp.GetXIndexFromValue(_zoomdata._minXValue), minimumLineWidth, false);

                        this.lineFrom.SetValue(_absoluteFrom);
                        this.lineTo.SetValue(_absoluteTo);                        
                        this.UpdateStripe(deltaStripe);

                    }
                    else
                    {
                        ev1 = bigstep
                                  ? lineFrom.StepFast(ref _absoluteFrom, ref _absoluteTo, _disp.GetXIndexFromValue(_zoomdata._maxXValue), false)
                                  : lineFrom.Step(ref _absoluteFrom, ref _absoluteTo, _disp.GetXIndexFromValue(_zoomdata._maxXValue), false);

                        ev2 = bigstep
                                  ? lineTo.StepFast(ref _absoluteFrom, ref _absoluteTo, _disp.GetXIndexFromValue(_zoomdata._maxXValue), false)
                                  : lineTo.Step(ref _absoluteFrom, ref _absoluteTo, _disp.GetXIndexFromValue(_zoomdata._maxXValue), false);
                        this.lineFrom.SetValue(_absoluteFrom);
                        this.lineTo.SetValue(_absoluteTo);

                       
                        this.UpdateStripe(deltaStripe);
                    }
                    // Event positions are overwritten with the final absolute edges, so the report
                    // matches the band after both steps.
                    ev1.Position = _absoluteFrom;
                    ev2.Position = _absoluteTo;

                    DeltaNotify(new DeltaEventArgs(_zoomdata._zoom, ev1.Position, ev2.Position));
                }
                else 
                {
                    // Outside zoom the pins step themselves with no explicit bounds, and the
                    // reported positions are read back from the pins.
                    CursorEventArgs ev1;
                    CursorEventArgs ev2;
                    if (up)
                    {
                        ev1 = new CursorEventArgs(lineFrom.Value);
                        ev2 = bigstep ? lineTo.StepFast() : lineTo.Step();
                        this.UpdateStripe(minimumLineWidth);
                    }
                    else if (down)
                    {
                        ev1 = new CursorEventArgs(lineFrom.Value);
                        ev2 = bigstep ? lineTo.StepBackFast() : lineTo.StepBack();
                        this.UpdateStripe(minimumLineWidth);
                    }
                    else if (leftdirection)
                    {
                        ev1 = bigstep
                                  ? lineFrom.StepBackFast()
                                  : lineFrom.StepBack();
                        ev2 = bigstep ? lineTo.StepBackFast() : lineTo.StepBack();
                        this.UpdateStripe(deltaStripe);
                    }
                    else
                    {
                        ev1 = bigstep ? lineFrom.StepFast() : lineFrom.Step();
                        ev2 = bigstep ? lineTo.StepFast() : lineTo.Step();
                        this.UpdateStripe(deltaStripe);
                    }

                    ev1.Position = lineFrom.Value;
                    ev2.Position = lineTo.Value;

                    DeltaNotify(new DeltaEventArgs(ev1.Position, ev2.Position));
                }
            }
        }

        #endregion

        /// <summary>
        /// Rounds delta to the nearest multiple of the axis step and returns true only when it was
        /// already a multiple; callers here ignore the result.
        /// </summary>
        private bool CheckDeltaStep(ref double delta)
        {
            double step;
            switch (_disp.XAxis.Id)
            {
                case Xtype.Om:
                case Xtype.Orders:
                    step = _disp.XAxis.Steps;
                    break;
                default:
                    step = _disp.XAxis.PointsPerSpectrumPin <= 2 ? 2 : _disp.XAxis.PointsPerSpectrumPin;
                    break;
            }
            if (delta % step != 0)
            {
                // Math.Round uses banker's rounding, e.g. step 2 and delta 5 give 2.5, rounded to
                // 2, so delta becomes 4, while delta 3 gives 1.5, rounded to 2, so delta also
                // becomes 4.
                delta = (Math.Round(delta / step) * step);
                return false;                    
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Enforces a minimum gap between the pins, then derives the drawn section and the label
        /// position from the pin values.
        /// </summary>
        private void UpdateStripe(double width)
        {
            if (_zoomdata._zoom)
            {
                // Both new values come from the unchanged absolute edges, e.g. 10..12 with width 4
                // gives pins 8..14. The absolute fields are not updated, so afterwards the pins
                // can differ from them.
                if (_absoluteTo - _absoluteFrom < width)
                {
                    this.lineTo.SetValue(Math.Max(_absoluteTo, _absoluteFrom + width));
                    this.lineFrom.SetValue(Math.Min(_absoluteFrom, _absoluteTo - width));
                }
                this.section.From = this.lineFrom.pin.Value - minimumStripeWidth / 2.0;
                this.section.To = this.lineTo.pin.Value + minimumStripeWidth / 2.0;

                // The label is centred on the absolute edges rather than on the pins.
                this.line.pin.Value = (_absoluteFrom + _absoluteTo) / 2.0;
                // Hides the section when the band lies wholly outside the display's XFrom..XTo.
                this.section.Visible = (_disp.GetXvalue(_absoluteFrom) > _disp.XTo || _disp.GetXvalue(_absoluteTo) < _disp.XFrom) ? false : true;
            }
            else 
            {
                // Here lineFrom uses the already moved lineTo, e.g. 10..12 with width 4 gives
                // lineTo 14, then lineFrom min(10, 10) = 10, an exact 4-unit gap.
                if (this.lineTo.Value - this.lineFrom.Value < width)
                {
                    this.lineTo.SetValue(Math.Max(lineTo.Value, lineFrom.Value + width));
                    this.lineFrom.SetValue(Math.Min(lineFrom.Value, lineTo.Value - width));
                }
                this.section.From = lineFrom.pin.Value - minimumStripeWidth / 2.0;
                this.section.To = lineTo.pin.Value + minimumStripeWidth / 2.0;

                this.line.pin.Value = (lineFrom.pin.Value + lineTo.pin.Value) / 2.0;
            }
        }
    }

    /// <summary>
    /// Stripe selector on raw (unscaled) axis values, kept between 1 and the point count. A red
    /// custom grid line marks its centre.
    /// </summary>
    public class UIDeltaCursor
    {
        protected static ILog log = LogManager.GetLogger(typeof(UIDeltaCursor));
        protected Chart plot;
        protected AxisSection stripe;
        protected CustomGridLine cLine;
        /// <summary>
        /// Drag flags set by select_MouseDown and cleared by select_MouseUp; the three start values
        /// are the press snapshot the move offsets.
        /// </summary>
        private bool moving;
        private bool leftMove;
        private bool rightMove;
        private double startValue;
        private double fromStart;
        private double toStart;

        public event DeltaEventHandler DeltaChanged;

        public UIDeltaCursor(Chart plot)
        {
            this.plot = plot;
        }

        private void DeltaNotify(DeltaEventArgs de)
        {
            if (DeltaChanged != null)
            {
                DeltaChanged(this, de);
            }
        }

        /// <summary>
        /// Clears every section and custom grid line on the x axis, including ones added by others,
        /// before adding the stripe. With 400 points, left gives 1..100, otherwise 200..300.
        /// </summary>
        public virtual void InitDeltaCursor(bool left)
        {
            this.plot.AxisX.Sections.Clear();
            this.plot.AxisX.CustomGridLines.Clear();
            stripe = new AxisSection();
            this.plot.AxisX.Sections.Add(stripe);
            stripe.BackColor = CompassColor.SlateBlue;

            if (left)
            {
                stripe.From = 1;
                stripe.To = plot.Data.Points * 1.0f / 4.0f;
            }
            else
            {
                stripe.From = plot.Data.Points * 2.0f / 4.0f;
                stripe.To = plot.Data.Points * 3.0f / 4.0f;
            }

            // Each call subscribes the handlers again; RemoveDeltaCursor removes one subscription
            // of each.
            plot.MouseDown += new HitTestEventHandler(select_MouseDown);
            plot.MouseUp += new HitTestEventHandler(select_MouseUp);
            plot.MouseMove += new HitTestEventHandler(select_MouseMove);

            // Listeners are notified before cLine is created below.
            DeltaNotify(new DeltaEventArgs(stripe.From, stripe.To));

            this.cLine = new CustomGridLine();
            this.stripe.Axis.CustomGridLines.Add(this.cLine);
            this.plot.AxisX.CustomGridLines.Add(this.cLine);
            cLine.Width = 1;
            cLine.StartCap = System.Drawing.Drawing2D.LineCap.DiamondAnchor;
            cLine.Alignment = System.Drawing.StringAlignment.Far;
            cLine.LineAlignment = System.Drawing.StringAlignment.Near;
            cLine.Color = Color.Red;
            cLine.ShowLine = true;
            cLine.Value = GetcLineValue();
        }

        /// <summary>
        /// Needs InitDeltaCursor(bool) to have run first, since that creates stripe and cLine.
        /// </summary>
        public void InitDeltaCursor(double from, double to, bool notify)
        {
            this.stripe.From = from;
            this.stripe.To = to;
            cLine.Value = GetcLineValue();
            if (notify)
            {
                DeltaNotify(new DeltaEventArgs(stripe.From, stripe.To));
            }            
        }

        /// <summary>
        /// New delegate instances still remove the earlier ones because delegates compare by target
        /// and method. The stripe stays on the chart.
        /// </summary>
        public virtual void RemoveDeltaCursor()
        {
            plot.MouseDown -= new HitTestEventHandler(select_MouseDown);
            plot.MouseUp -= new HitTestEventHandler(select_MouseUp);
            plot.MouseMove -= new HitTestEventHandler(select_MouseMove);
        }

        /// <summary>
        /// Midpoint plus one, rounded by Convert.ToInt32 with banker's rounding, e.g. 200..300
        /// gives 251.
        /// </summary>
        private double GetcLineValue()
        {
            return Convert.ToInt32(stripe.From + (stripe.To - stripe.From) / 2.0 + 1);
        }

        /// <summary>
        /// The edge tolerance is points/200 in integer division, e.g. 1000 points give 5. Below 200
        /// points it is 0, so the edge tests can never match and only the interior test applies.
        /// </summary>
        protected virtual void select_MouseMove(object sender, HitTestEventArgs e)
        {
            double delta = 0;

            int points = ((Chart)sender).Data.Points;
            double value = plot.AxisX.PixelToValue(e.X);

            if (value < stripe.From + points / 200 && value > stripe.From - points / 200)
            {
                plot.Cursor = Cursors.VSplit;
            }
            else if (value < stripe.To + points / 200 && value > stripe.To - points / 200)
            {
                plot.Cursor = Cursors.VSplit;
            }
            else if (value < stripe.To - points / 200 && value > stripe.From + points / 200)
            {
                plot.Cursor = Cursors.SizeWE;
            }
            else
            {
                plot.Cursor = Cursors.Default;
            }

            if (moving || leftMove || rightMove)
            {
                value = plot.AxisX.PixelToValue(e.X);
                // Clamps the pointer to the data range before computing the offset from the press.
                if (value < 1)
                {
                    value = 1;
                }
                if (value > points)
                {
                    value = points - 1;
                }

                delta = value - startValue;
                // Computed from the stripe before this move changes it, so the line lags one move
                // behind until MouseUp sets it again.
                cLine.Value = GetcLineValue();
            }

            if (moving)
            {
                // Moves the whole stripe only if both edges stay inside; otherwise each edge that
                // would overflow is clamped on its own.
                if (fromStart + delta > 1 && toStart + delta < points)
                {
                    stripe.From = fromStart + delta;
                    stripe.To = toStart + delta;
                }
                if (fromStart + delta < 1) stripe.From = 1;
                if (toStart + delta > points) stripe.To = points - 1;
            }

            if (leftMove)
            {
                // The left edge must stay more than 1 and over 2 units below the press-time right
                // edge.
                if (fromStart + delta > 1 && fromStart + delta < toStart - 2)
                {
                    stripe.From = fromStart + delta;
                }
                if (fromStart + delta < 1) stripe.From = 1;
            }


            if (rightMove)
            {
                // The right edge must stay over 2 units above the press-time left edge and below
                // the point count.
                if (toStart + delta > fromStart + 2 && toStart + delta < points)
                {
                    stripe.To = toStart + delta;
                }
                if (toStart + delta > points) stripe.To = points - 1;
            }

            if (moving || leftMove || rightMove)
            {
                // Drag updates use the three-argument form with false; the final report on MouseUp
                // uses the two-argument form.
                DeltaNotify(new DeltaEventArgs(stripe.From, stripe.To, false));
            }
        }

        /// <summary>
        /// The press snapshot is taken before clamping, so startValue may lie outside 1..points.
        /// The left edge is tested first when the zones overlap.
        /// </summary>
        protected virtual void select_MouseDown(object sender, HitTestEventArgs e)
        {
            int points = ((Chart)sender).Data.Points;
            double value = plot.AxisX.PixelToValue(e.X);
            this.startValue = value;
            this.fromStart = stripe.From;
            this.toStart = stripe.To;

            if (value < 1)
            {
                value = 1;
            }
            if (value > points)
            {
                value = points-1;
            }

            if (value < stripe.From + points / 200 && value > stripe.From - points / 200)
            {
                leftMove = true;
            }
            else if (value < stripe.To + points / 200 && value > stripe.To - points / 200)
            {
                rightMove = true;
            }
            else if (value < stripe.To - points / 200 && value > stripe.From + points / 200)
            {
                moving = true;
            }

            // Notifies on every press, even when it starts no drag.
            DeltaNotify(new DeltaEventArgs(stripe.From, stripe.To, false));
        }

        /// <summary>
        /// Only a press that started a drag sends a final report, clears the flags and recentres
        /// the line.
        /// </summary>
        protected void select_MouseUp(object sender, HitTestEventArgs e)
        {
            if (moving || leftMove || rightMove)
            {
                DeltaNotify(new DeltaEventArgs(stripe.From, stripe.To));
                moving = leftMove = rightMove = false;
                cLine.Value = GetcLineValue();
            }
        }
    }
}
