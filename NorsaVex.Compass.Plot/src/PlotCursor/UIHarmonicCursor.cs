/*
 * Keeps one cursor made of up to NumberHarmonics pins, all derived from a single fundamental.
 * BuildHarmos is the only place that computes the fundamental from one harmonic's position, and it
 * rebuilds both _listHarmosForReadOut and the pins in _listHarmosForplot in the same order. The
 * mouse, key and refresh handlers only choose which harmonic and which x index to pass to it.
 * After a change, HarmoNotify raises HarmChanged with both lists, and the KeyCursor setter
 * restyles the pins for focus and also notifies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using ChartFX.WinForms;
using NorsaVex.Compass.Plot.Displays;
using NorsaVex.Compass.DataModel.Plot;

namespace NorsaVex.Compass.Plot.PlotCursor
{
    /// <summary>
    /// The harmonic cursor: a fundamental pin and its harmonics at whole multiples of the
    /// fundamental, up to the end of the x range. Harmonic number h (0 = fundamental) sits at
    /// (h + 1) times the fundamental. Dragging any pin moves the fundamental so that the dragged
    /// harmonic follows the mouse; a click on empty area moves the selected harmonic there;
    /// Left/Right step the selected harmonic, Alt+Left/Right change the selection. Built like
    /// UISidebandCursor; pin positions are x indexes of the display, as there.
    /// </summary>
    public class UIHarmonicCursor : UISingleCursor
    {
        /// <summary>
        /// Caps the number of harmonics built, fundamental included.
        /// </summary>
        private const int NumberHarmonics = 20;

        private Font pinFont = new Font("Arial", 9, FontStyle.Regular);
        private Color pinColor = CompassColor.LightBrown;
        private Color pinTextColor = CompassColor.DarkBlue;
        private Color pinColorOutFocus = CompassColor.Brown;
        private int pinWidth = 2;

        private readonly Display _disp;
        private readonly XAxisData _xAxisdata;
        private readonly AutoAdjustData _autoadjust;
        /// <summary>
        /// Fixed at construction: the zoomed maximum while zoomed, otherwise the display's XTo.
        /// Harmonics beyond it are not built.
        /// </summary>
        private readonly double _maxXvalue;
        /// <summary>
        /// Index into both harmonic lists; BuildHarmos pulls it below their count.
        /// </summary>
        private int _selectedHarmo;
        /// <summary>
        /// X index of the fundamental, kept so that keyboard steps can locate the selected
        /// harmonic.
        /// </summary>
        private double _fundIndex;
        /// <summary>
        /// Pin last found under the mouse while not dragging.
        /// </summary>
        private PhysicalPin _selectedHarmoOnMouseOver;
        private List<PhysicalPin> _listHarmosForplot = new List<PhysicalPin>();
        private List<RawHarmo> _listHarmosForReadOut = new List<RawHarmo>();

        public event HarmonicEventHandler HarmChanged;

        public UIHarmonicCursor(Chart chart, CursorReadOut harmoreadout, Display disp, int selectedHarmo, XAxisData axisdata, AutoAdjustData autoadjust)
            : base(chart, harmoreadout, disp.XAxis)
        {
            line.pin.ExtraStyle = CustomGridLineStyles.ShowGridInFront;
            _disp = disp;
            _xAxisdata = axisdata;
            _autoadjust = autoadjust;
            _maxXvalue = _xAxisdata._zoom ? _xAxisdata._maxXValue : _disp.XTo;
            // A negative starting selection becomes the fundamental.
            _selectedHarmo = Math.Max(0, selectedHarmo);
        }

        public override int InitCursor(double position)
        {
            // Only reserves the readout area. Pins appear when RefreshCursor or a click builds
            // them.
            cursorIndex = readout.AddCursor(200);
            readout.ClearArea(cursorIndex);
            return cursorIndex;
        }

        public override void RemoveCursor()
        {
            ClearPins();
            readout.ClearCursors();
        }

        /// <summary>
        /// Places the fundamental at the x value pos (outside the display: its middle).
        /// </summary>
        public override void RefreshCursor(double pos, bool notify)
        {
            // Without notify the call leaves the pins as they are.
            if (!notify)
                return;
            // Example: with XFrom 0 and XTo 500, a pos of 0 or one at or beyond _maxXvalue puts
            // the fundamental at 250.
            double fund = (pos > _disp.XFrom && pos < _maxXvalue) ? pos : (_disp.XTo + _disp.XFrom) / 2;
            BuildHarmos(0, _disp.GetXIndexFromValue(fund));
            KeyCursor = true;
        }

        public override bool KeyCursor
        {
            set
            {
                keyCursor = value;
                for (int i = 0; i < _listHarmosForplot.Count; i++)
                {
                    PhysicalPin p = _listHarmosForplot[i];
                    p.pin.Color = keyCursor ? pinColor : pinColorOutFocus;
                    p.pin.TextColor = keyCursor ? pinTextColor : pinColorOutFocus;
                    // The fundamental pin is always solid. With focus, the selected harmonic is
                    // dash-dot-dot and the others are dotted; without focus, the others are
                    // dashed.
                    p.pin.Style = i == 0 ? DashStyle.Solid : (keyCursor && i == _selectedHarmo ? DashStyle.DashDotDot : (keyCursor ? DashStyle.Dot : DashStyle.Dash));
                }
                HarmoNotify(keyCursor);
            }
        }

        public override bool IsNear(int pixel)
        {
            int rank;
            return SelectedHarmoOnMouseOver(pixel, out rank);
        }

        public PhysicalPin getSelectedHarmoOnMouseOver
        {
            // Falls back to the base cursor's Pin until the mouse has hovered over a harmonic.
            get { return _selectedHarmoOnMouseOver ?? Pin; }
        }

        public override void chart_MouseMove(object sender, HitTestEventArgs e)
        {
            // Charts with fewer than three points are ignored, as are positions outside the data
            // range.
            if (((Chart)sender).Data.Points < 3)
                return;
            if (!InsideData((Chart)sender, e.X))
                return;
            if (moving)
            {
                // While dragging, the selected harmonic follows the mouse and the fundamental is
                // recomputed from it.
                BuildHarmos(_selectedHarmo, chart.AxisX.PixelToValue(e.X));
                HarmoNotify(true);
                e.Handled = true;
            }
            else
            {
                int rank;
                bool near = SelectedHarmoOnMouseOver(e.X, out rank);
                chart.Cursor = near ? Cursors.SizeWE : Cursors.Default;
                // The hovered pin is only remembered, not selected; the selection changes only on
                // mouse down.
                if (near)
                    _selectedHarmoOnMouseOver = _listHarmosForplot[rank];
            }
        }

        public override void chart_MouseDown(object sender, HitTestEventArgs e)
        {
            // Clicks on grid lines or axis labels are left to the chart.
            if (e.HitType == HitType.GridLine || e.HitType == HitType.AxisLabel)
                return;
            if (((Chart)sender).Data.Points < 3 || !InsideData((Chart)sender, e.X))
                return;
            int rank;
            // A click on a pin selects that harmonic and starts a drag without moving anything
            // yet.
            if (SelectedHarmoOnMouseOver(e.X, out rank))
            {
                _selectedHarmo = rank;
                chart.Cursor = Cursors.SizeWE;
                e.Handled = true;
                moving = true;
            }
            else if (!chart.Zoom)
            {
                // A click on empty area moves the selected harmonic there and starts a drag,
                // except when the chart is in zoom mode.
                e.Handled = true;
                moving = true;
                BuildHarmos(_selectedHarmo, chart.AxisX.PixelToValue(e.X));
                KeyCursor = true;
            }
            // Notifies for every click that passed the checks, even when neither branch ran.
            HarmoNotify(true);
        }

        public override void chart_MouseUp(object sender, HitTestEventArgs e)
        {
            moving = false;
        }

        public override void chart_KeyUp(object sender, KeyEventArgs e)
        {
            keyactive = false;
        }

        public override void chart_KeyDown(object sender, KeyEventArgs e)
        {
            if (chart.Data.Points == 0 || _listHarmosForReadOut.Count == 0)
                return;
            if (e.KeyCode != Keys.Left && e.KeyCode != Keys.Right)
                return;
            bool left = e.KeyCode == Keys.Left;
            if (e.Alt)
            {
                // Alt changes only the selection, clamped to the harmonics that exist.
                _selectedHarmo = left ? Math.Max(0, _selectedHarmo - 1) : Math.Min(_listHarmosForReadOut.Count - 1, _selectedHarmo + 1);
                KeyCursor = true;
            }
            else
            {
                // The code takes _fundIndex times (h + 1) as the selected harmonic's index and
                // moves it by one index. Example: fundamental index 10 and selection 2 give 30, so
                // Right passes 31, and the fundamental becomes a third of the x value at that
                // index.
                double x = _fundIndex * (_selectedHarmo + 1) + (left ? -1 : 1);
                BuildHarmos(_selectedHarmo, x);
                KeyCursor = true;
            }
            e.Handled = true;
        }

        /// <summary>
        /// One line per harmonic: number, x value and the value of each shown measurement there.
        /// </summary>
        public string GetDataForClipboardTxt(string displayName, ShowMeasurement[] showMeasurements)
        {
            // Fields are separated by the culture's list separator, so the text splits into
            // columns in that same culture.
            string sep = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator;
            string text = String.Format("Machine{0} Channel{0} Machine State{0} Measurement{0} Zoom factor(%){0} \r\n", sep);
            text += String.Format("{0}{1}{2}\r\n", displayName, _xAxisdata._zoomfactor * 100, sep);
            text += String.Format("Harmonic{2}{0}({1}){2}Amplitude{2}\r\n", _disp.XAxis.PhysicalParameter, _disp.XAxis.UnitText, sep);
            foreach (RawHarmo h in _listHarmosForReadOut)
            {
                // Each harmonic's x index is turned back into an x value, and the overlay values
                // are looked up there.
                double xvalue = _disp.GetXvalue(h._rawFreq);
                SortedList values = _disp.GetOverlayValues(xvalue);
                List<string> amplitudes = new List<string>();
                // With showMeasurements given, at most one amplitude per shown measurement is
                // listed; with null, every overlay value is listed.
                for (int i = 0; i < values.Count && (showMeasurements == null || i < showMeasurements.Length); i++)
                {
                    amplitudes.Add(((CursorString)values.GetByIndex(i)).text.Trim().Replace("\t", ""));
                }
                // Harmonic 0 is labelled Fundamental and the others h + 1, matching the pin texts.
                text += String.Format("{0}{3} {1}{3} {2}{3}\r\n",
                    h._harmo == 0 ? "Fundamental" : (h._harmo + 1).ToString(),
                    _disp.XAxis.GetXLabel(xvalue),
                    String.Join(sep + " ", amplitudes.ToArray()),
                    sep);
            }
            return text;
        }

        private bool InsideData(Chart sender, int x)
        {
            int sampleCount = sender.Data.Points;
            // The test is strict, so the pixels of the first and last sample count as outside.
            return x > chart.AxisX.ValueToPixel(0) && x < chart.AxisX.ValueToPixel(sampleCount - 1);
        }

        private bool SelectedHarmoOnMouseOver(int x, out int rank)
        {
            rank = 0;
            // When several pins are near, the first in list order wins, which is the lowest
            // harmonic.
            for (int i = 0; i < _listHarmosForplot.Count; i++)
            {
                if (_listHarmosForplot[i].IsNear(x))
                {
                    rank = i;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sets the fundamental so that harmonic number harmo sits at the x index x, and rebuilds
        /// the readout list and the pins.
        /// </summary>
        private void BuildHarmos(int harmo, double x)
        {
            // Auto-adjust may move x before the fundamental is derived from it.
            if (_autoadjust.On)
                _autoadjust.AutoAdjust(_disp, ref x);
            // Example: harmonic 2 placed at an x value of 300 gives a fundamental of 300 / 3 =
            // 100.
            double fund = _disp.GetXvalue(x) / (harmo + 1);
            // minFund is the x width of the first index step from XFrom. A fundamental that is
            // zero, negative or smaller than that is raised to the larger of that width and XFrom.
            double minFund = _disp.GetXvalue(_disp.GetXIndexFromValue(_disp.XFrom) + 1) - _disp.XFrom;
            if (fund <= 0 || fund < minFund)
                fund = Math.Max(minFund, _disp.XFrom);
            _fundIndex = _disp.GetXIndexFromValue(fund);
            _listHarmosForReadOut = new List<RawHarmo>();
            // Harmonics stop at 20 or at _maxXvalue, whichever comes first: a fundamental of 100
            // with _maxXvalue 450 yields 100, 200, 300 and 400.
            for (int h = 0; h < NumberHarmonics && fund * (h + 1) <= _maxXvalue; h++)
            {
                _listHarmosForReadOut.Add(new RawHarmo(h, _disp.GetXIndexFromValue(fund * (h + 1))));
            }
            // If even the fundamental lies beyond _maxXvalue, it is kept alone, so the readout
            // list is never empty after a build.
            if (_listHarmosForReadOut.Count == 0)
            {
                _listHarmosForReadOut.Add(new RawHarmo(0, _fundIndex));
            }
            // When the list shrinks, the selection is pulled down to the highest harmonic left.
            if (_selectedHarmo >= _listHarmosForReadOut.Count)
                _selectedHarmo = _listHarmosForReadOut.Count - 1;
            // Old pins are taken off the chart before new ones are added, so pins do not pile up
            // on the axis.
            ClearPins();
            foreach (RawHarmo raw in _listHarmosForReadOut)
            {
                PhysicalPin p = new PhysicalPin(chart, _disp.XAxis) { Show = true };
                p.SetValue(raw._rawFreq);
                p.pin.Color = pinColor;
                p.pin.Font = pinFont;
                p.pin.TextColor = pinTextColor;
                p.pin.Text = raw._harmo == 0 ? "F" : Convert.ToString(raw._harmo + 1);
                p.pin.Width = pinWidth;
                // This style lasts until the KeyCursor setter runs, which mouse down, keys and
                // refresh trigger right after the build; a drag keeps it.
                p.pin.Style = raw._harmo == _selectedHarmo ? DashStyle.DashDotDot : DashStyle.Dot;
                _listHarmosForplot.Add(p);
            }
        }

        private void ClearPins()
        {
            foreach (PhysicalPin p in _listHarmosForplot)
            {
                chart.AxisX.CustomGridLines.Remove(p.pin);
            }
            _listHarmosForplot.Clear();
        }

        private void HarmoNotify(bool markerOnFocus)
        {
            // Nothing is sent before the first build, while the readout list is still empty.
            if (HarmChanged != null && _listHarmosForReadOut.Count > 0)
            {
                // The lists are passed as they are. The readout list is a new object after each
                // build, but the pin list is the same object, cleared and refilled.
                HarmChanged(this, new HarmonicEventArgs(_selectedHarmo, _xAxisdata._zoom, _listHarmosForReadOut,
                    _listHarmosForplot, _autoadjust, markerOnFocus));
            }
        }

        /// <summary>
        /// A harmonic as the readout needs it: its number (0 = fundamental) and its x index.
        /// </summary>
        public struct RawHarmo
        {
            public int _harmo;
            /// <summary>
            /// An x index of the display, not an x value; GetXvalue converts it.
            /// </summary>
            public double _rawFreq;

            public RawHarmo(int harmo, double freq)
            {
                _harmo = harmo;
                _rawFreq = freq;
            }
        }
    }
}
