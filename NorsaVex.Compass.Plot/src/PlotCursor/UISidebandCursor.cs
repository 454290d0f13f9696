/*
 * Draws and drives a sideband cursor on a ChartFX chart: a central pin plus pins at equal spacing
 * on each side, numbered by order (negative to the left, positive to the right, at most 20 per
 * side). Mouse and keyboard handlers move either the center, which shifts the whole comb, or a
 * selected sideband, which changes the spacing around a fixed center. Every move goes through
 * BuildSideband, which aligns the X index, rebuilds the readout list of (order, X index) pairs and
 * then the visible pin list. Each change is then published through SidebandChanged. The readout
 * list also supplies the center position during drags and key steps, and the rows for the text and
 * XML clipboard exports. Pin list index and order are linked through _firstVisibleMod, so that
 * field must be updated before pins are created or looked up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Serialization;

using ChartFX.WinForms;

using NorsaVex.Compass.Plot;
using NorsaVex.Compass.Plot.Displays;
using NorsaVex.Compass.DataModel.Plot;

namespace NorsaVex.Compass.Plot.PlotCursor
{
    /// <summary>
    /// Relies on inherited state such as chart, readout, line, moving, keyactive, leftdirection and
    /// starttime. Until the first BuildSideband, the pin list holds only a hidden placeholder pin.
    /// </summary>
    public class UISidebandCursor : UISingleCursor
    {
        /// <summary>
        /// Caps the order range: GetFirstMod stops at -20, CreateReadOutSidebandArray stops at +20,
        /// and GetFirstVisibleMod scans only -20 to 20.
        /// </summary>
        private int NumberModulations = 20;

        /// <summary>
        /// Order of the sideband being moved, where 0 is the center. It starts off and turns on the
        /// first time Num is assigned, because the Num setter also sets On.
        /// </summary>
        private SelectedModul _selectedModulation = new SelectedModul(false, 0);
        /// <summary>
        /// Lower bound for the spacing, used by RefreshCursor and CheckDeltaValue. CheckStep uses
        /// the same product as the origin of its step grid.
        /// </summary>
        private double _deltaminValue;

        /// <summary>
        /// Last pin the mouse hovered over; it is not reset when the mouse leaves.
        /// </summary>
        private PhysicalPin _selectedModulationOnMouseOver = null;

        /// <summary>
        /// Current spacing between neighbouring sidebands, in X-axis units. Every BuildSideband
        /// rewrites it.
        /// </summary>
        private double _deltaModulValue;
        private XAxisData _xAxisdata;
        /// <summary>
        /// Left limit for GetFirstMod. Together with _maxXvalue it also forms the open range
        /// RefreshCursor accepts for a center. Both are fixed at construction.
        /// </summary>
        private double _minXvalue;
        private double _maxXvalue;
        private AutoAdjustData _autoadjust;
        /// <summary>
        /// Order restored when the user clicks away from every pin. It is updated on mouse release,
        /// key release and in RefreshCursor.
        /// </summary>
        private SelectedModul _formerSelectedModulation = new SelectedModul(false, 0);
        /// <summary>
        /// Lowest order whose position lies within XFrom..XTo. Pin list index i holds order i +
        /// Num, so order k is found at index k - Num.
        /// </summary>
        private SelectedModul _firstVisibleMod = new SelectedModul(false, 0);

        /// <summary>
        /// Pins currently drawn, in ascending order.
        /// </summary>
        private List<PhysicalPin> _listSidebandForplot;
        /// <summary>
        /// One entry per order from GetFirstMod upward, each holding the order and its X index. The
        /// order-0 entry gives the center for drags and key steps.
        /// </summary>
        private List<RawSideband> _listSidebandForReadOut = new List<RawSideband>();

        /// <summary>
        /// Dash styles for unfocused, focused, selected and center pins. KeyCursor sets the same
        /// values as literals.
        /// </summary>
        private const DashStyle StyleOutFocus = DashStyle.Dash;
        private const DashStyle StyleOnFocus = DashStyle.Dot;
        private const DashStyle StyleOnSelected = DashStyle.DashDotDot;
        private const DashStyle StyleCentral = DashStyle.Solid;
        private Font pinFont = new Font("Arial", 9, FontStyle.Regular);
        private Color pinColor = CompassColor.LightBrown;
        private Color pinTextColor = CompassColor.DarkBlue;
        private Color pinColorOutFocus = CompassColor.Brown;
        private int pinWidth = 2;

        private Display _disp;

        /// <summary>
        /// Raised after each rebuild or restyle with the selected order, both lists, the spacing,
        /// the auto-adjust data and whether the cursor has focus.
        /// </summary>
        public event SidebandEventHandler SidebandChanged;

        /// <summary>
        /// Takes the order limits from the zoom range when zoomed, otherwise from the display
        /// range. The pin list starts with one hidden pin so it is never empty before the first
        /// BuildSideband.
        /// </summary>
        public UISidebandCursor( Chart chart, CursorReadOut sidebandreadout, Display disp, int selectmodul, XAxisData axisdata, AutoAdjustData autoadjust)
            : base(chart, sidebandreadout, disp.XAxis)
        {
                line.pin.ExtraStyle = CustomGridLineStyles.ShowGridInFront;
                _disp = disp;
                _xAxisdata = axisdata;
                _autoadjust = autoadjust;

                _minXvalue = _xAxisdata._zoom ? _xAxisdata._minXValue: _disp.XFrom;
                _maxXvalue = _xAxisdata._zoom ? _xAxisdata._maxXValue : _disp.XTo;

                // Spacing floor; for example, an offset of 0.5 and a minimum X of 2 give 1.
                _deltaminValue = _xAxisdata._xAxisOffset * _xAxisdata._minXValue;
                _selectedModulation.Num = selectmodul;
                _listSidebandForplot = new List<PhysicalPin>();
                _listSidebandForplot.Add(new PhysicalPin(chart, disp.XAxis) { Show = false });

                _listSidebandForplot[0].pin.ExtraStyle = CustomGridLineStyles.ShowGridInFront;
        }

        /// <summary>
        /// Reserves a readout area of size 200, clears it, and returns the index kept in
        /// cursorIndex.
        /// </summary>
        public override int InitCursor(double position)
        {
            cursorIndex = readout.AddCursor(200);
            readout.ClearArea(cursorIndex);
            return cursorIndex;
        }

        public override void RemoveCursor()
        {
            readout.ClearCursors();
        }

        /// <summary>
        /// Setting focus restyles every pin and then raises SidebandChanged with the focus flag. It
        /// does nothing while the pin list is empty.
        /// </summary>
        public override bool KeyCursor
        {
            set 
            {
                keyCursor = value;
                if (_listSidebandForplot.Count != 0)
                {
                    if (keyCursor)
                    {
                        foreach (PhysicalPin p in _listSidebandForplot)
                        {
                            p.pin.Color = pinColor;
                            p.pin.Style = DashStyle.Dot;
                        }
                        // The selected pin sits at index Num minus the first visible order. The
                        // range check skips it when that order was not drawn.
                        if (_selectedModulation.On)
                            if ((_selectedModulation.Num - _firstVisibleMod.Num) >= 0 &&
                                (_selectedModulation.Num - _firstVisibleMod.Num) < _listSidebandForplot.Count)
                                _listSidebandForplot[_selectedModulation.Num - _firstVisibleMod.Num].pin.Style = DashStyle.DashDotDot;

                        // The center pin sits at index minus the first visible order. It exists
                        // only when the first visible order is at most 0 and the list reaches past
                        // it; for example, first -3 with 5 pins gives index 3. It is styled after
                        // the selected pin, so a selected center stays solid.
                        if (((_firstVisibleMod.Num + _listSidebandForplot.Count) > 0) && (_firstVisibleMod.Num <= 0))
                        {
                            _listSidebandForplot[-_firstVisibleMod.Num].pin.Style = DashStyle.Solid;
                            _listSidebandForplot[-_firstVisibleMod.Num].pin.TextColor = pinColor;
                        }
                        SidebandNotify(new SidebandEventArgs(_selectedModulation.Num, _xAxisdata._zoom, _listSidebandForReadOut, _listSidebandForplot, _deltaModulValue, _autoadjust, true));
                    }
                    else
                    {
                        // Out of focus, every pin turns brown and dashed, but the center keeps a
                        // solid line.
                        foreach (PhysicalPin p in _listSidebandForplot)
                        {
                            p.pin.Color = pinColorOutFocus;
                            p.pin.Style = DashStyle.Dash;
                            p.pin.TextColor = pinColorOutFocus;
                        }
                        if (((_firstVisibleMod.Num + _listSidebandForplot.Count) > 0) && (_firstVisibleMod.Num <= 0))
                            _listSidebandForplot[-_firstVisibleMod.Num].pin.Style = DashStyle.Solid;
                        SidebandNotify(new SidebandEventArgs(_selectedModulation.Num, _xAxisdata._zoom, _listSidebandForReadOut, _listSidebandForplot, _deltaModulValue, _autoadjust, false));
                    }
                }
            }
        }

        public void SidebandNotify(SidebandEventArgs he)
        {
            if (SidebandChanged != null)
            {
                SidebandChanged(this, he);
            }
        }

        /// <summary>
        /// Re-centers the comb from outside values; nothing happens unless notify is true.
        /// </summary>
        public void RefreshCursor(double central, double delta, bool notify)
        {
            if (notify == true)
            {
                int mod;

                // A center outside the open range _minXvalue.._maxXvalue is replaced by the
                // display midpoint, and the spacing by a tenth of the display width; for example,
                // display 0..1000 gives center 500 and spacing 100. A valid center keeps delta,
                // raised to _deltaminValue if smaller.
                double freqCentral = (central > _minXvalue && central < _maxXvalue)? central: (_disp.XTo + _disp.XFrom) / 2;
                _deltaModulValue = (central > _minXvalue && central < _maxXvalue) ? 
                    (delta > _deltaminValue ? delta : _deltaminValue) : (_disp.XTo - _disp.XFrom) / 10;
                // If no order from -20 to 20 lands on the display, visibility is turned off and
                // the center is selected. BuildSideband may turn visibility back on when its own
                // scan finds an order.
                if (GetFirstVisibleMod(freqCentral, _deltaModulValue, out mod) == true)
                {
                    _firstVisibleMod.Num = mod;
                }
                else
                {
                    _firstVisibleMod.On = false;
                    _selectedModulation.Num = 0;
                }
                // Places the selected order at its expected index. After step alignment,
                // CreateReadOutSidebandList re-derives the spacing from it, or for order 0 the
                // center.
                BuildSideband(_selectedModulation.Num, _disp.GetXIndexFromValue(freqCentral + (_selectedModulation.Num * _deltaModulValue)),
                    _deltaModulValue, freqCentral, false);
                // Restyles and notifies first; the selection is clamped to the drawn pins only
                // afterwards and notified again below.
                KeyCursor = true;
                if (_firstVisibleMod.On == true)
                    if (((_selectedModulation.Num - _firstVisibleMod.Num) < 0) || (_selectedModulation.Num - _firstVisibleMod.Num) >= _listSidebandForplot.Count)
                        _selectedModulation.Num = _firstVisibleMod.Num;

                _formerSelectedModulation.Num = _selectedModulation.Num;
                SidebandNotify(new SidebandEventArgs(_selectedModulation.Num, _xAxisdata._zoom, _listSidebandForReadOut, _listSidebandForplot, _deltaModulValue, _autoadjust, true));

                // When zoomed with nothing visible, the pin list is cut back to its first element.
                if (_xAxisdata._zoom && _firstVisibleMod.On == false)
                {
                    foreach (PhysicalPin p in _listSidebandForplot)
                    {
                        p.pin.ExtraStyle = CustomGridLineStyles.ShowGridInFront;
                    }
                    _listSidebandForplot.RemoveRange(1, _listSidebandForplot.Count - 1);
                }
            }
        }

        /// <summary>
        /// True if any drawn pin is near the pixel, as judged by PhysicalPin.IsNear.
        /// </summary>
        public override bool IsNear(int pixel)
        {
            foreach (PhysicalPin modulation in _listSidebandForplot)
            {
                if (modulation.IsNear(pixel))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Finds the first drawn pin near x. rank is its list index, not its order, so callers add
        /// the first visible order.
        /// </summary>
        public bool SelectedModOnMouseOver(int x, out int rank)
        {
            bool isIn = false;
            rank = 0;

            for (int i = 0; i < _listSidebandForplot.Count; i++)
            {
                if (_listSidebandForplot[i].IsNear(x) == true)
                {
                    rank = i;
                    isIn = true;
                    break;
                }
            }

            return (isIn);
        }

        /// <summary>
        /// Returns the last hovered pin, or the base Pin before any hover.
        /// </summary>
        public PhysicalPin getSelectedModOnMouseOver
        {
            get
            {
                return _selectedModulationOnMouseOver ?? Pin;
            }
        }

        /// <summary>
        /// Ignores charts with fewer than 3 points and pixels outside the first-to-last sample,
        /// bounds excluded. The X axis is in sample index units, which is why pixel values are
        /// compared with raw indices.
        /// </summary>
        public override void chart_MouseMove(object sender, HitTestEventArgs e)
        {
            if (((Chart)sender).Data.Points < 3)
                return;
            int sampleCount = ((Chart)sender).Data.Points;

            double xmin = chart.AxisX.ValueToPixel(0);
            double xmax = chart.AxisX.ValueToPixel(sampleCount - 1);

            if (e.X <= xmin || e.X >= xmax)
                return;

            if (moving == true && _selectedModulation.On == true)
            {
                // A sideband may not cross the center: a negative order stops at the center index
                // from the left, and a positive one from the right.
                if ((_selectedModulation.Num < 0 && chart.AxisX.PixelToValue(e.X) > FindFormerCentralFreqIndex()) ||
                    (_selectedModulation.Num > 0 && chart.AxisX.PixelToValue(e.X) < FindFormerCentralFreqIndex()))
                    return;

                // Rebuilds with the selected order at the mouse index, takes the center from the
                // order-0 entry, and clamps to the bounds.
                BuildSideband(_selectedModulation.Num, chart.AxisX.PixelToValue(e.X),
                    _deltaModulValue, _disp.GetXvalue(FindFormerCentralFreqIndex()), true);
                SidebandNotify(new SidebandEventArgs(_selectedModulation.Num, _xAxisdata._zoom, _listSidebandForReadOut, _listSidebandForplot, _deltaModulValue, _autoadjust, true));
                e.Handled = true;
            }
            else
            {
                // When not dragging, only the mouse cursor shape and the hovered pin change.
                int rank;
                bool bIsNear = SelectedModOnMouseOver(e.X, out rank);
                chart.Cursor = bIsNear == true ? Cursors.SizeWE : Cursors.Default;
                if (bIsNear == true)
                {
                    _selectedModulationOnMouseOver = _listSidebandForplot[rank];
                }
            }
        }

        /// <summary>
        /// Ignores grid line and axis label hits, charts with fewer than 3 points, and pixels
        /// outside the sample range, here with bounds included.
        /// </summary>
        public override void chart_MouseDown(object sender, HitTestEventArgs e)
        {
            if (e.HitType == HitType.GridLine || e.HitType == HitType.AxisLabel)
                return;

            if (((Chart)sender).Data.Points < 3)
                return;
            int sampleCount = ((Chart)sender).Data.Points;

            double xmin = chart.AxisX.ValueToPixel(0);
            double xmax = chart.AxisX.ValueToPixel(sampleCount - 1);

            if (e.X < xmin || e.X > xmax)
                return;

            int rank;
            if (SelectedModOnMouseOver(e.X, out rank) == true)
            {
                // Pressing on a pin selects its order and starts a drag without rebuilding.
                _selectedModulation.Num = rank + _firstVisibleMod.Num;
                chart.Cursor = Cursors.SizeWE;
                e.Handled = true;
                moving = true;
            }
            else if (_selectedModulation.On == true)
            {
                // Applies the same center guard as mouse move to the current selection.
                if((_selectedModulation.Num < 0 && chart.AxisX.PixelToValue(e.X) > FindFormerCentralFreqIndex()) ||
                    (_selectedModulation.Num > 0 && chart.AxisX.PixelToValue(e.X) < FindFormerCentralFreqIndex()))
                        return;

              chart.Cursor = Cursors.Default;
                // While chart zoom is on, a click away from the pins changes nothing but is still
                // notified below.
                if (!chart.Zoom)
                {

                    e.Handled = true;
                    moving = true;

                    // With a visible comb, the remembered order jumps to the click. Otherwise the
                    // center jumps there and the spacing resets to a tenth of the display width.
                    if (_firstVisibleMod.On == true)
                        _selectedModulation.Num = _formerSelectedModulation.On == true ? _formerSelectedModulation.Num : 0;
                    else
                    {
                        _selectedModulation.Num = 0;
                        _deltaModulValue = (_disp.XTo - _disp.XFrom) / 10;
                    }

                    // The last argument turns bounds clamping on only when a comb was visible.
                    BuildSideband(_selectedModulation.Num, chart.AxisX.PixelToValue(e.X),
                        _deltaModulValue, _disp.GetXvalue(FindFormerCentralFreqIndex()), _firstVisibleMod.On);
                    KeyCursor = true;
                }
            }
            // Reached on every path that did not return early, including clicks that changed
            // nothing.
            SidebandNotify(new SidebandEventArgs(_selectedModulation.Num, _xAxisdata._zoom, _listSidebandForReadOut, _listSidebandForplot, _deltaModulValue, _autoadjust, true));
        }

        /// <summary>
        /// Ends a drag and remembers the order so the next click away from the pins reuses it.
        /// </summary>
        public override void chart_MouseUp(object sender, HitTestEventArgs e)
        {
            moving = false;
            _formerSelectedModulation.Num = _selectedModulation.Num;
        }

        /// <summary>
        /// Ends key stepping, so the next arrow press restarts the one-second slow phase.
        /// </summary>
        public override void chart_KeyUp(object sender, KeyEventArgs e)
        {
            keyactive = false;
            _formerSelectedModulation.Num = _selectedModulation.Num;
        }

        /// <summary>
        /// Ignored on empty charts and when no order is visible. Only a plain Left or Right starts
        /// stepping, because KeyData includes modifiers, so Alt+arrow does not set keyactive.
        /// </summary>
        public override void chart_KeyDown(object sender, KeyEventArgs e)
        {
            if (chart.Data.Points == 0) return;
            
            if (_firstVisibleMod.On == false) return;

            if (!keyactive)
            {
                if (e.KeyData == Keys.Left || e.KeyData == Keys.Right)
                {
                    keyactive = true;
                    leftdirection = (e.KeyData == Keys.Left);
                    starttime = DateTime.Now;
                }
            }

            if (_selectedModulation.On == true)
            {
                // Alt+Left or Alt+Right moves the selection by one order, kept within the drawn
                // pins from the first visible order to first visible plus count minus 1.
                if (((e.KeyCode == Keys.Left) && e.Alt == true) ||
                    ((e.KeyCode == Keys.Right) && e.Alt == true))
                {
                    if ((e.KeyCode == Keys.Left) && e.Alt == true)
                    {
                        _selectedModulation.Num = (_selectedModulation.Num > _firstVisibleMod.Num) ? _selectedModulation.Num - 1 : _selectedModulation.Num;
                    }
                    else
                    {
                        _selectedModulation.Num = (_selectedModulation.Num < _listSidebandForplot.Count + _firstVisibleMod.Num - 1) ? _selectedModulation.Num + 1 : _selectedModulation.Num;
                    }
                    KeyCursor = true;
                    SidebandNotify(new SidebandEventArgs(_selectedModulation.Num, _xAxisdata._zoom, _listSidebandForReadOut, _listSidebandForplot, _deltaModulValue, _autoadjust, true));
                }
            }

            // While an arrow is held, the selected pin steps toward XFrom or XTo: single steps for
            // the first second, fast steps for later repeats. The selected order must be drawn,
            // since it indexes the pin list.
            if (keyactive && _selectedModulation.On == true)
            {
                DelegateGetXValue GetXValue = new DelegateGetXValue(_disp.GetXvalue);

                if (leftdirection)
                {
                    if (starttime + TimeSpan.FromSeconds(1) > DateTime.Now)
                    {
                        _listSidebandForplot[_selectedModulation.Num - _firstVisibleMod.Num].StepBack(this._disp.XFrom, 1, GetXValue, _autoadjust.On);
                    }
                    else
                    {
                        _listSidebandForplot[_selectedModulation.Num - _firstVisibleMod.Num].StepBackFast(this._disp.XFrom, 1, GetXValue);
                    }
                }
                else
                {
                    if (starttime + TimeSpan.FromSeconds(1) > DateTime.Now)
                    {
                        _listSidebandForplot[_selectedModulation.Num - _firstVisibleMod.Num].Step(this._disp.XTo, 1, GetXValue);
                    }
                    else
                    {
                        _listSidebandForplot[_selectedModulation.Num - _firstVisibleMod.Num].StepFast(this._disp.XTo, 1, GetXValue);
                    }
                }
                // Rebuilds from the stepped pin's value, keeping the center from the order-0
                // entry.
                BuildSideband(_selectedModulation.Num, _listSidebandForplot[_selectedModulation.Num - _firstVisibleMod.Num].Value, 
                    _deltaModulValue, _disp.GetXvalue(FindFormerCentralFreqIndex()), true);
                SidebandNotify(new SidebandEventArgs(_selectedModulation.Num, _xAxisdata._zoom, _listSidebandForReadOut, _listSidebandForplot, _deltaModulValue, _autoadjust, true));
            }
        }

        /// <summary>
        /// Counts how many whole spacings fit left of the center down to _minXvalue, capped at 20,
        /// and returns that count negated. For example, center 500, spacing 100 and minimum 0:
        /// positions 400 through 0 fit and -100 does not, so the result is -5. A spacing of 0 runs
        /// to the cap.
        /// </summary>
        private int GetFirstMod(double freqCentralValue, double deltaModulValue)
        {
            int firstMod = 0;

            int i = 1;
            while ((freqCentralValue - Math.Abs(deltaModulValue * i)) >= _minXvalue)
            {
                i++;
                firstMod = i - 1;
                if (firstMod == NumberModulations)
                    break;
            }
            return (-firstMod);
        }

        /// <summary>
        /// Returns the lowest order from -20 to 20 whose position lies within XFrom..XTo, bounds
        /// included. Returns false when no order does.
        /// </summary>
        private bool GetFirstVisibleMod(double freqCentralValue, double deltaModulValue, out int firstMod)
        {
            firstMod = 0;
            bool b_resultOk = false;

            for(int i = -NumberModulations; i < NumberModulations + 1; i++)
            {
                double freq = freqCentralValue + (Math.Abs(deltaModulValue) * i);
                if (freq >= _disp.XFrom && freq <= _disp.XTo)
                {
                    b_resultOk = true;
                    firstMod = i;
                    break;
                }
            }
            return (b_resultOk);
        }

        /// <summary>
        /// Returns the X index of the order-0 entry. RawSideband is a struct, so when no such entry
        /// exists, Find returns the default value and the result is 0.
        /// </summary>
        private double FindFormerCentralFreqIndex()
        {
            return (_listSidebandForReadOut.Find(delegate(RawSideband rawSb)
            {
                return rawSb._modul == 0;
            })._rawFreq);
        }

        /// <summary>
        /// Snaps the index X to a grid whose origin is the index of the minimum-frequency value and
        /// whose step kx depends on the axis type. For example, origin 10, kx 4 and X 17: offset 7
        /// rounds to 8, so X becomes 18. Returns true if X was already on the grid.
        /// </summary>
        private bool CheckStep(ref double X)
        {
            double minFreq = _xAxisdata._xAxisOffset * _xAxisdata._minXValue;
            double valueToCheck = X - _disp.GetXIndexFromValue(minFreq);
            double kx;

            switch (_disp.XAxis.Id)
            {
                case Xtype.Frequencies:
                case Xtype.RPM:
                case Xtype.Orders:
                case Xtype.LinOrders:
                    // Spectrum-like axes step by points per spectrum pin, at least 2.
                    kx = _disp.XAxis.PointsPerSpectrumPin <= 2 ? 2 : _disp.XAxis.PointsPerSpectrumPin;
                    break;
                case Xtype.GPR:
                case Xtype.APR:
                    kx = _disp.XAxis.Steps;
                    break;
                default:
                    kx = 1;
                    break;
            }

            if ((valueToCheck % kx) != 0)
            {
                // Math.Round rounds halves to even, so with kx 4 an offset of 6 snaps to 8 and an
                // offset of 10 also snaps to 8.
                valueToCheck = Math.Round(valueToCheck / kx) * kx;
                X = valueToCheck + _disp.GetXIndexFromValue(minFreq);
                return (false);
            }
            return (true);
        }

        /// <summary>
        /// Clamps X to the indices of XFrom and XTo; returns false if it had to move.
        /// </summary>
        private bool CheckXBoundarys(ref double X)
        {
            if (_disp.GetXvalue(X) > _disp.XTo)
            {
                X = _disp.GetXIndexFromValue(_disp.XTo);
                return (false);
            }
            else if (_disp.GetXvalue(X) < _disp.XFrom)
            {
                X = _disp.GetXIndexFromValue(_disp.XFrom);
                return (false);
            }
            return (true);
        }

        /// <summary>
        /// Spacing implied by moving order selectedMod to X: the distance to the center divided by
        /// the order, made positive and floored at _deltaminValue. For example, center 500, X at
        /// 800 and order 3 give 100. Order 0 returns -1.
        /// </summary>
        private double CheckDeltaValue(int selectedMod, double X, double centralValue)
        {
            double delta;

            if (selectedMod == 0)
                return (-1);

            delta = Math.Abs((_disp.GetXvalue(X) - centralValue) / selectedMod);

            if (Math.Abs(delta) < _deltaminValue)
                delta = _deltaminValue;
            return (delta);
        }

        /// <summary>
        /// For order 0, the center becomes the value at X and is re-read after alignment; otherwise
        /// the center is kept and the spacing follows from X. The readout list is always replaced.
        /// The pins and the first visible order change only if some order lands on the display;
        /// otherwise the old pins stay drawn.
        /// </summary>
        private void BuildSideband(int selectedMod, double X, double deltaModulValue, double centralValue, bool bCheckStepBound)
        {
            int firstMod;
            List<RawSideband> listSidebandForReadOut = new List<RawSideband>();
            centralValue = selectedMod == 0 ? _disp.GetXvalue(X) : centralValue;

            listSidebandForReadOut = CreateReadOutSidebandList(selectedMod, X, ref centralValue, bCheckStepBound, ref deltaModulValue);

            _deltaModulValue = deltaModulValue;
            if (GetFirstVisibleMod(centralValue, deltaModulValue, out firstMod) == true)
            {
                // Must come before CreatePinSbList, which maps pin index to order through this
                // value.
                _firstVisibleMod.Num = firstMod;
                List<PhysicalPin> listSidebandForPlot = new List<PhysicalPin>();
                listSidebandForPlot = CreatePinSbList(selectedMod, listSidebandForReadOut);
                ClearPinSbList(_listSidebandForplot);
                ClearReadOutSbList(_listSidebandForReadOut);
                _listSidebandForplot = listSidebandForPlot;
            }
            _listSidebandForReadOut = listSidebandForReadOut;
        }

        /// <summary>
        /// Adjusts in a fixed order: snap to the step grid, auto-adjust if on, clamp to the display
        /// if asked, and only then derive the spacing or center so they reflect the final X.
        /// </summary>
        private List<RawSideband> CreateReadOutSidebandList(int selectedMod, double X, ref double centralValue, bool bCheckStepBound, ref double deltaModulValue)
        {
            CheckStep(ref X);
            
            if (_autoadjust.On)
                _autoadjust.AutoAdjust(_disp, ref X);
            
            if (bCheckStepBound)
                CheckXBoundarys(ref X);
            
            if (selectedMod != 0)
            {
                deltaModulValue = CheckDeltaValue(selectedMod, X, centralValue);
            }
            else
            {
                centralValue = _disp.GetXvalue(X);
            }

            List<RawSideband> listSidebandForReadOut = new List<RawSideband>();
            return (CreateReadOutSidebandArray(GetFirstMod(centralValue, deltaModulValue), 
                centralValue, deltaModulValue));
        }

        /// <summary>
        /// Adds entries from firstMod upward while the position stays at or below the upper limit
        /// (zoom maximum when zoomed, else XTo), stopping at order +20. For example, center 500,
        /// spacing 100, firstMod -5 and limit 1000 give orders -5 to 5, 11 entries.
        /// </summary>
        private List<RawSideband> CreateReadOutSidebandArray(int firstMod, double freqCentralValue, double deltaModulValue)
        {
            List<RawSideband> sidebandForReadOut = new List<RawSideband>();

            /* Selon la plus grand valeur des ordres visibles - plus grande valeur des ordres cachés, calcul du nombre de modulations visibles */
            int i = firstMod;
            int visibleMod = 1;
            while ((freqCentralValue + Math.Abs(deltaModulValue) * i) <= (_xAxisdata._zoom ? _xAxisdata._maxXValue : _disp.XTo))
            {
                i++;
                visibleMod++;
                // visibleMod runs one ahead of the entry count; this cap allows orders up to +20.
                if (visibleMod == ((NumberModulations - firstMod + 1) + 1))
                    break;
            }

            for (int k = 0, topIndexModul = visibleMod - 1; k < topIndexModul; k++)
            {
                sidebandForReadOut.Add(new RawSideband(firstMod + k,
                    _disp.GetXIndexFromValue(freqCentralValue + (Math.Abs(deltaModulValue) * (firstMod + k)))));
            }
            return (sidebandForReadOut);
        }

        /// <summary>
        /// Creates a fresh pin for each readout entry, skipping entries outside XFrom..XTo when
        /// zoomed. Pin i is styled as selected when i plus the first visible order equals
        /// selectedMod. The order-0 pin gets a solid line, a triangle end cap and a Wingdings glyph
        /// label.
        /// </summary>
        private List<PhysicalPin> CreatePinSbList(int selectedMod, List<RawSideband> listSbForReadOut)
        {
            List<PhysicalPin> listSbForplot = new List<PhysicalPin>();
            int i = 0;

            foreach (RawSideband raw in listSbForReadOut)
            {
                if (_xAxisdata._zoom)
                {
                    if (_disp.GetXvalue(raw._rawFreq) < _disp.XFrom ||
                            _disp.GetXvalue(raw._rawFreq) > _disp.XTo)
                            continue;
                }
                if (listSbForplot.Count < (i + 1))
                    listSbForplot.Add(new PhysicalPin(chart, _disp.XAxis) { Show = true });
                listSbForplot[i].SetValue(raw._rawFreq);

                listSbForplot[i].pin.Color = pinColor;
                listSbForplot[i].pin.Font = pinFont;
                listSbForplot[i].pin.TextColor = pinTextColor;
                listSbForplot[i].pin.Text = Convert.ToString(raw._modul);
                listSbForplot[i].pin.Width = pinWidth;
                listSbForplot[i].pin.Style = selectedMod == i + _firstVisibleMod.Num ? StyleOnSelected : StyleOnFocus;
                // Every pin copies the first pin's extra style.
                listSbForplot[i].pin.ExtraStyle = listSbForplot[0].pin.ExtraStyle;

                if (((i + _firstVisibleMod.Num) == 0))
                {
                    listSbForplot[i].pin.EndCap = LineCap.Triangle;
                    listSbForplot[i].pin.Font = new Font("Wingdings", 12, FontStyle.Bold);
                    listSbForplot[i].pin.Text = "ë";
                    listSbForplot[i].pin.TextColor = pinColor;
                    listSbForplot[i].pin.Style = DashStyle.Solid;
                }
                i++;
            }
            return (listSbForplot);
        }

        /// <summary>
        /// Resets each pin's extra style and drops its reference, then cuts the list back to its
        /// first slot, which is now null.
        /// </summary>
        private void ClearPinSbList(List<PhysicalPin> listSbForPlot)
        {
            if (listSbForPlot.Count > 0)
            {
                for (int i = 0; i < listSbForPlot.Count; i++)
                {
                    listSbForPlot[i].pin.ExtraStyle = CustomGridLineStyles.ShowGridInFront;
                    listSbForPlot[i] = null;
                }

                listSbForPlot.RemoveRange(1, listSbForPlot.Count - 1);
            }
        }

        private void ClearReadOutSbList(List<RawSideband> listSbForReadOut)
        {
            listSbForReadOut.Clear();
        }

        /// <summary>
        /// Builds a text table separated by the current culture's list separator: two header lines,
        /// one row per readout entry with its order label, X label and amplitude, and a closing
        /// Delta line with the spacing.
        /// </summary>
        public string GetDataForClipboardTxt(string displayName)
        {
            // Prepare the values for clipboard
            string strFreqValue = _disp.XAxis.GetXLabel(_deltaModulValue);
            string strListSeparator = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator;
            string strHeader = String.Format("Machine{0} Channel{0} Machine State{0} Measurement{0} Zoom factor(%){0} \r\n", strListSeparator);
            strHeader += String.Format("{0}{1}{2}\r\n", displayName, _xAxisdata._zoomfactor * 100, strListSeparator);
            strHeader += String.Format("{0} number{2}{0}({1}){2}Amplitude{2}\r\n",
                _disp.XAxis.PhysicalParameter,
                _disp.XAxis.UnitText,
                strListSeparator);
            foreach (RawSideband sb in _listSidebandForReadOut)
            {
                string suffix;
                // The suffix comes from the absolute order, so -2 is written as -2nd, and order 0
                // is labelled Center with no suffix.
                switch (Math.Abs(sb._modul))
                {
                    case (0): suffix = ""; break;
                    case (1): suffix = "st"; break;
                    case (2): suffix = "nd"; break;
                    case (3): suffix = "rd"; break;
                    default: suffix = "th"; break;
                }
                double xvalue = _disp.GetXvalue(sb._rawFreq);
                string strFreq = _disp.XAxis.GetXLabel(xvalue);
                // Amplitude is the first overlay value at that X, trimmed and with tabs removed.
                string strAmplitude = ((CursorString)_disp.GetOverlayValues(xvalue).GetByIndex(0)).text.Trim().Replace("\t", "");

                // For the selected order with auto-adjust on, the adjusted RMS is inserted after
                // the first word. Splitting on single whitespace leaves empty items for runs of
                // spaces, which the loops remove before rejoining; for example, '1.2  mm/s' with
                // RMS 0.8 becomes '1.2 - (A) 0.8 mm/s'.
                if (_autoadjust.On == true && _selectedModulation.Num == sb._modul)
                {
                    List<string> list_amplitude = new List<string>(Regex.Split(strAmplitude, "\\s"));
                    list_amplitude[0] = String.Format("{0} - (A) {1}", list_amplitude[0], String.Format("{0:#,0.###}", _autoadjust.AutoAdjustedRms));
                    do { } while (list_amplitude.Remove("") && list_amplitude.Count > 0);
                    do { } while (list_amplitude.Remove(" ") && list_amplitude.Count > 0);
                    strAmplitude = String.Join(" ", list_amplitude.ToArray());
                }
                strHeader += String.Format("{0}{1}{6} {3}{6} {5}{6}\r\n",
                    sb._modul != 0 ? sb._modul.ToString() : "Center",
                    suffix,
                    _disp.XAxis.PhysicalParameter,
                    strFreq,
                    _disp.XAxis.UnitText,
                    strAmplitude,
                    strListSeparator);
            }
            strHeader += String.Format("\r\nDelta {2}{5} {3} {4} \r\n", displayName, _xAxisdata._zoomfactor * 100,
                _disp.XAxis.PhysicalParameter, strFreqValue, _disp.XAxis.UnitText, strListSeparator);
            return strHeader;
        }

        /// <summary>
        /// Root of the XML export: name, zoom factor and delta as attributes, plus one Sideband
        /// element per entry. The parameterless constructors let XmlSerializer create these types.
        /// </summary>
        [XmlRoot("SidebandExport", Namespace = "")]
        public class SidebandExport
        {
            private ArrayList _listSb;

            [XmlAttribute("Name")]
            public string displayName;

            [XmlAttribute("ZoomFactor")]
            public string displayZoomFactor;
            
            [XmlAttribute("Delta")]
            public string delta;

            public SidebandExport()
            {
                _listSb = new ArrayList();
                displayName = "";
            }

            /// <summary>
            /// Exposed as an array for XmlSerializer. The getter copies the backing list, and the
            /// setter replaces its contents, ignoring null.
            /// </summary>
            [XmlElement("Sideband")]
            public Sideband[] sideband
            {
                get
                {
                    Sideband[] listSb = new Sideband[_listSb.Count];
                    _listSb.CopyTo(listSb);
                    return listSb;
                }
                set
                {
                    if (value == null) return;
                        Sideband[] listSb = (Sideband[])value;
                        _listSb.Clear();
                        foreach (Sideband sb in listSb)
                        {
                            _listSb.Add(sb);
                        }
                }
            }

            public string SetName
            {
                set { displayName = value; }
            }
            
            public string SetZoomFactor
            {
                set { displayZoomFactor = value; }
            }

            public string SetDelta
            {
                set { delta = value; }
            }

            /// <summary>
            /// Returns the index the ArrayList assigned to the new item.
            /// </summary>
            public int AddItem(Sideband sb)
            {
                return(_listSb.Add(sb));
            }
        }

        /// <summary>
        /// One exported row: order label, X value with unit, and amplitude, all as text.
        /// </summary>
        public class Sideband
        {
            [XmlElement("modul")]
            public string _modul;
            [XmlElement("freq")]
            public string _freq;
            [XmlElement("value")]
            public string _value;
            public Sideband() {}

            public Sideband(string modul, string freq, string value)
            {
                _modul = modul;
                _freq = freq;
                _value = value;
            }
        }

        /// <summary>
        /// Pairs an order with its position; _rawFreq holds an X index from GetXIndexFromValue, not
        /// an axis value.
        /// </summary>
        public struct RawSideband
        {
            public int _modul;
            public double _rawFreq;

            public RawSideband(int modul, double freq)
            {
                _modul = modul;
                _rawFreq = freq;
            }
        }

        /// <summary>
        /// Produces the same rows as the text export, but the X value is a plain number with up to
        /// four decimals. The result is XML from XmlSerializer written to a StringWriter.
        /// </summary>
        public string GetDataForClipboardXml(string displayName)
        {
            SidebandExport export = new SidebandExport();

            export.SetName = displayName;
            export.SetZoomFactor = String.Format("{0}%", _xAxisdata._zoomfactor * 100);


            // For example, 12.345678 formats as 12.3457.
            string delta = String.Format("{0:0.####}", _deltaModulValue);
            export.SetDelta = String.Format("{0} {1}", delta, _disp.XAxis.UnitText);
            foreach (RawSideband sb in _listSidebandForReadOut)
            {
                string suffix;
                switch (Math.Abs(sb._modul))
                {
                    case (0): suffix = ""; break;
                    case (1): suffix = "st"; break;
                    case (2): suffix = "nd"; break;
                    case (3): suffix = "rd"; break;
                    default: suffix = "th"; break;
                }
                double xvalue = _disp.GetXvalue(sb._rawFreq);
                string strFreq = String.Format("{0:0.####}", xvalue);
                string strAmplitude = ((CursorString)_disp.GetOverlayValues(xvalue).GetByIndex(0)).text.Trim().Replace("\t", "");

                if (_autoadjust.On == true && _selectedModulation.Num == sb._modul)
                {
                    List<string> list_amplitude = new List<string>(Regex.Split(strAmplitude, "\\s"));
                    list_amplitude[0] = String.Format("{0} - (A) {1}", list_amplitude[0], String.Format("{0:#,0.###}", _autoadjust.AutoAdjustedRms));
                    do { } while (list_amplitude.Remove("") && list_amplitude.Count > 0);
                    do { } while (list_amplitude.Remove(" ") && list_amplitude.Count > 0);
                    strAmplitude = String.Join(" ", list_amplitude.ToArray());
                }

                Sideband sideband = new Sideband(
                    String.Format("{0}{1} {2}", sb._modul != 0 ? sb._modul.ToString() : "Center", suffix, _disp.XAxis.PhysicalParameter),
                    String.Format("{0} {1}", strFreq, _disp.XAxis.UnitText),
                    strAmplitude);
                export.AddItem(sideband);
            }

            XmlSerializer s = new XmlSerializer(export.GetType());
            TextWriter w = new StringWriter();
            s.Serialize(w, export);
            string strHeader = w.ToString();
            w.Close();
            return (strHeader);
        }

        /// <summary>
        /// Holds an order number and whether one is set. Assigning Num also sets On, so only the On
        /// setter can clear it.
        /// </summary>
        public class SelectedModul
        {
            private bool _on;
            private int _number;

            public SelectedModul(bool on, int number)
            {
                _on = on;
                _number = number;
            }

            public bool On
            {
                get
                {
                    return _on;
                }
                set
                {
                    _on = value;
                }
            }

            public int Num
            {
                get
                {
                    return _number;
                }
                set
                {
                    _number = value;
                    _on = true;
                }
            }
        }
    }
}
