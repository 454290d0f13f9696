/*
 * Marks a cursor position on a ChartFX chart's X axis with a custom grid line and moves it in
 * steps that depend on the axis type. Positions are kept as data indices, and the Value property
 * converts them to chart units through ReductionFactor. Every move ends in SetValue, which snaps
 * the index to the valid points for the axis type and clamps it between the first and last of
 * them. Each Step and StepBack family has three forms: a plain move, one that also shifts or
 * resizes a range passed by reference within xMin/xMax, and one that checks a caller-converted x
 * value against a limit.
 */
using System;
using System.Linq;
using NorsaVex.Compass.DataModel.Plot;
using ChartFX.WinForms;
using ChartFX.WinForms.Adornments;
using System.Windows.Forms;
using System.Drawing;
using NorsaVex.Compass;
using NorsaVex.Compass.Plot;
using NorsaVex.Compass.Plot.PlotCursor;

namespace NorsaVex.Compass.Plot
{
    /// <summary>
    /// Subclasses can override the virtual step and SetValue methods. The non-virtual overloads
    /// still end in the overridden SetValue.
    /// </summary>
    public class PhysicalPin
    {
        /// <summary>
        /// The pin and its chart are fixed at construction, but callers can restyle this line
        /// directly.
        /// </summary>
        public CustomGridLine pin;
        protected IXaxis xAxis;
        protected Chart chart;

        /// <summary>
        /// Each construction adds one more grid line to the chart's X axis collection, and nothing
        /// here removes it. The top plot-area margin is set to 20 for every pin.
        /// </summary>
        public PhysicalPin(Chart chart, IXaxis xAxis)
        {
            pin = new CustomGridLine();
            chart.AxisX.CustomGridLines.Add(pin);
            chart.PlotAreaMargin.Top = 20;
            pin.Width = 2;
            pin.StartCap = System.Drawing.Drawing2D.LineCap.DiamondAnchor;
            pin.Color = CompassColor.SlateBlue;
            pin.ShowLine = true;
            pin.ShowText = true;
            pin.OutsideText = true;
            pin.Alignment = StringAlignment.Far;
            pin.LineAlignment = StringAlignment.Center;
            pin.TextColor = CompassColor.SlateBlue;
            // The marker is the single glyph of this symbol font, drawn as the line's text.
            pin.Font = new Font("Wingdings", 12f, FontStyle.Bold);
            pin.Text = "ë";
            this.chart = chart;
            this.xAxis = xAxis;
        }

        /// <summary>
        /// Converts between data index and chart coordinate as chart = (index + 1) /
        /// ReductionFactor. With ReductionFactor 4, index 7 is stored as 2 and read back as 2*4-1 =
        /// 7. The getter floors results below zero to 0, so any chart position under
        /// 1/ReductionFactor reads as index 0. The setter does no snapping; SetValue does that.
        /// </summary>
        public double Value
        {
            set { pin.Value = (value + 1) / xAxis.ReductionFactor; }
            get { return Math.Max(pin.Value * xAxis.ReductionFactor - 1, 0); }
        }

        /// <summary>
        /// Compares in chart units, not indices or pixels. The ±5 window is ±20 indices when
        /// ReductionFactor is 4, and both bounds are exclusive.
        /// </summary>
        public bool IsNear(int pixel)
        {
            double Value = chart.AxisX.PixelToValue(pixel);
            return (pin.Value - 5 < Value && Value < pin.Value + 5);
        }

        /// <summary>
        /// Same exclusive test with a caller-chosen half-width, also in chart units.
        /// </summary>
        public bool IsNear(int pixel, int delta)
        {
            double Value = chart.AxisX.PixelToValue(pixel);
            return (pin.Value - delta < Value && Value < pin.Value + delta);
        }

        /// <summary>
        /// Установка движка в указанную координату (пиксель).
        /// </summary>
        public void SetValue(int pixel)
        {
            // Applies the Value getter's conversion to the pixel's chart value. It then passes the
            // index to the virtual SetValue(double), so a subclass's snapping also applies to
            // mouse placement.
            SetValue(Math.Max(chart.AxisX.PixelToValue(pixel) * xAxis.ReductionFactor - 1, 0));
        }

        /// <summary>
        /// Snaps an index to the nearest valid point for the axis type, clamps it between
        /// stepsPerFlag (lowest valid point) and plotPoints (highest), then stores it through
        /// Value. NaN becomes 0. Convert.ToInt32 and Math.Round round halves to even, and
        /// Convert.ToInt32 throws OverflowException outside the int range.
        /// </summary>
        public virtual void SetValue(double Val)
        {
            long valTemp;
            double val = double.IsNaN(Val) ? val = 0 : val = Val;
            // These defaults hold for axis types that don't replace them: lowest 0, highest
            // PlotPoints - 1.
            int stepsPerFlag = 0; int plotPoints = xAxis.PlotPoints - 1;
            switch (xAxis.Id)
            {
                case DataModel.Plot.Xtype.Ordinal:
                case DataModel.Plot.Xtype.Rpm:
                case DataModel.Plot.Xtype.Hz:
                case DataModel.Plot.Xtype.Time:
                    // With at most two points per spectrum pin, only odd indices are valid. OR-ing
                    // the rounded value with 1 turns 4.2 into 5 and 6 into 7, and the lowest bound
                    // is 1.
                    if (xAxis.PointsPerSpectrumPin <= 2)
                    {
                        stepsPerFlag = 1; valTemp = Convert.ToInt32(val) | 1;
                    }
                    else
                    {
                        // Otherwise the valid points sit at half + i*PointsPerSpectrumPin, up to
                        // the block for pin SpectrumPins - 1. With 8 points per pin and 10 pins,
                        // half is 4 and the top is 4 + 72 = 76, and 13 snaps via (13-4)/8 = 1.125
                        // → 1 to 12.
                        stepsPerFlag = xAxis.PointsPerSpectrumPin / 2; plotPoints = stepsPerFlag + xAxis.PointsPerSpectrumPin * (xAxis.SpectrumPins - 1);
                        int i = Convert.ToInt32(Math.Round((val - stepsPerFlag) / xAxis.PointsPerSpectrumPin));
                        valTemp = stepsPerFlag + (i * xAxis.PointsPerSpectrumPin);
                    }
                    break;
                case DataModel.Plot.Xtype.MultitachRpm:
                case DataModel.Plot.Xtype.MultitachTime:
                case DataModel.Plot.Xtype.GroupNumber:
                    // On index-based axes, valid points start at StartIndex + Steps/2 and repeat
                    // every Steps up to the one for MaxIndex. With StartIndex 0, Steps 4 and
                    // MaxIndex 5 the range is 2..18, and 9 snaps via (9-2)/4 = 1.75 → 2 to 10.
                    stepsPerFlag = xAxis.StartIndex + xAxis.Steps / 2;
                    plotPoints = xAxis.StartIndex - (xAxis.Steps / 2) + xAxis.MaxIndex * xAxis.Steps;

                    int j = Convert.ToInt32(Math.Round((val - stepsPerFlag) / xAxis.Steps));
                    valTemp = stepsPerFlag + (j * xAxis.Steps);
                    break;
                default:
                    // Other axis types are only rounded to an integer and clamped to 0..PlotPoints
                    // - 1.
                    valTemp = Convert.ToInt32(val);
                    break;
            }
            Value = (valTemp < stepsPerFlag ? stepsPerFlag : valTemp > plotPoints ? plotPoints : valTemp);
        }

        /// <summary>
        /// Сдвигает курсор вдоль оси X на 1 шаг в сторону увеличения этой оси 
        /// </summary>
        public virtual CursorEventArgs Step()
        {
            // Moves by one valid-point spacing for the axis type: 2 (keeping indices odd),
            // PointsPerSpectrumPin, Steps, or 1. SetValue then re-snaps and clamps, so at the top
            // bound the pin stays put.
            double val;
            switch (xAxis.Id)
            {
                case DataModel.Plot.Xtype.Ordinal:
                case DataModel.Plot.Xtype.Rpm:
                case DataModel.Plot.Xtype.Hz:
                case DataModel.Plot.Xtype.Time:
                    if (xAxis.PointsPerSpectrumPin <= 2)
                        val = Value + 2;
                    else
                        val = Value + xAxis.PointsPerSpectrumPin;
                    break;
                case DataModel.Plot.Xtype.MultitachRpm:
                case DataModel.Plot.Xtype.MultitachTime:
                case DataModel.Plot.Xtype.GroupNumber:
                    val = Value + xAxis.Steps;
                    break;
                default:
                    val = Value + 1;
                    break;
            }
            SetValue(val);
            // The event args carry the position after snapping and clamping, not the requested
            // one.
            return new CursorEventArgs(Value)
            { LeftDirection = false, MovedByKey = true, FastMove = false };
        }

        /// <summary>
        /// Сдвигает курсор вдоль оси X на 1 шаг в сторону увеличения этой оси, если правая граница при этом не выходит за xMax.
        /// </summary>
        public virtual CursorEventArgs Step(ref double absFrom, ref double absTo, double xMax, bool resize)
        {
            // The move starts from the current index, so a refused move just re-snaps the pin
            // where it is.
            double val = Value;
            switch (xAxis.Id)
            {
                case DataModel.Plot.Xtype.Ordinal:
                case DataModel.Plot.Xtype.Rpm:
                case DataModel.Plot.Xtype.Hz:
                case DataModel.Plot.Xtype.Time:
                    if (xAxis.PointsPerSpectrumPin <= 2)
                    {
                        // The move happens only if the range's right end stays within xMax. absTo
                        // then always advances, and absFrom advances too unless resize is set, so
                        // resize widens the range while the pin still moves. For example, with
                        // absTo 20 and xMax 21, a step of 2 gives 22 > 21 and nothing changes.
                        if (absTo + 2 <= xMax)
                        {
                            val = Value + 2;
                            absFrom = (resize) ? absFrom : absFrom + 2;
                            absTo += 2;
                        }
                    }
                    else
                    {
                        if (absTo + xAxis.PointsPerSpectrumPin <= xMax)
                        {
                            val = Value + xAxis.PointsPerSpectrumPin;
                            absFrom = (resize) ? absFrom : absFrom + xAxis.PointsPerSpectrumPin;
                            absTo += xAxis.PointsPerSpectrumPin;
                        }
                    }
                    break;
                case DataModel.Plot.Xtype.MultitachRpm:
                case DataModel.Plot.Xtype.MultitachTime:
                case DataModel.Plot.Xtype.GroupNumber:
                    if (absTo + xAxis.Steps <= xMax)
                    {
                        val = Value + xAxis.Steps;
                        absFrom = (resize) ? absFrom : absFrom + xAxis.Steps;
                        absTo += xAxis.Steps;
                    }
                    break;
                default:
                    if (absTo + 1 <= xMax)
                    {
                        val = Value + 1;
                        absFrom = (resize) ? absFrom : absFrom + 1;
                        absTo += 1;
                    }                
                    break;
            }
            SetValue(val);
            return new CursorEventArgs(Value)
            { LeftDirection = false, MovedByKey = true, FastMove = false };
        }

        /// <summary>
        /// Checks the candidate index in the caller's units. GetXVal converts it, the result is
        /// multiplied by K, and the step is cancelled when it reaches or passes XMax.
        /// </summary>
        public CursorEventArgs Step(double XMax, double K, UISingleCursor.DelegateGetXValue GetXVal)
        {
            double val;
            switch (xAxis.Id)
            {
                case DataModel.Plot.Xtype.Ordinal:
                case DataModel.Plot.Xtype.Rpm:
                case DataModel.Plot.Xtype.Hz:
                case DataModel.Plot.Xtype.Time:
                    if (xAxis.PointsPerSpectrumPin <= 2)
                        val = GetXVal(Value + 2) * K >= XMax ? Value : Value + 2;
                    else
                        val = GetXVal(Value + xAxis.PointsPerSpectrumPin) * K >= XMax ? Value : Value + xAxis.PointsPerSpectrumPin;
                    break;
                case DataModel.Plot.Xtype.MultitachRpm:
                case DataModel.Plot.Xtype.MultitachTime:
                case DataModel.Plot.Xtype.GroupNumber:
                    // On the index-based axis types the converted value is compared to XMax
                    // without applying K.
                    val = GetXVal(Value + xAxis.Steps) >= XMax ? Value : Value + xAxis.Steps;
                    break;
                default:
                    val = GetXVal(Value + 1) * K >= XMax ? Value : Value + 1;
                    break;
            }
            SetValue(val);
            return new CursorEventArgs(Value)
            { LeftDirection = false, MovedByKey = true, FastMove = false };
        }


        /// <summary>
        /// Сдвигает курсор вдоль оси X на 1 шаг в сторону уменьшения этой оси 
        /// </summary>
        public virtual CursorEventArgs StepBack()
        {
            // Subtracts the same spacings Step adds. Going below the lowest valid point is clamped
            // by SetValue, so the pin rests on the first point.
            double val;
            switch (xAxis.Id)
            {
                case DataModel.Plot.Xtype.Ordinal:
                case DataModel.Plot.Xtype.Rpm:
                case DataModel.Plot.Xtype.Hz:
                case DataModel.Plot.Xtype.Time:
                    if (xAxis.PointsPerSpectrumPin <= 2)
                        val = Value - 2;
                    else
                        val = Value - xAxis.PointsPerSpectrumPin;
                    break;
                case DataModel.Plot.Xtype.MultitachRpm:
                case DataModel.Plot.Xtype.MultitachTime:
                case DataModel.Plot.Xtype.GroupNumber:
                    val = Value - xAxis.Steps;
                    break;
                default:
                    val = Value - 1;
                    break;
            }
            SetValue(val);
            return new CursorEventArgs(Value)
            { LeftDirection = true, MovedByKey = true, FastMove = false };
        }

        /// <summary>
        /// Сдвигает курсор вдоль оси X на 1 шаг в сторону уменьшения этой оси
        /// </summary>
        public virtual CursorEventArgs StepBack(ref double absFrom, ref double absTo, double xMin, double minwidth, bool resize)
        {
            // With resize, only absTo moves back, and only while absTo - absFrom stays at least
            // minwidth; the pin does not move. Without resize, range and pin move together only if
            // absFrom stays at or above xMin. For example, with absFrom 10, absTo 20, minwidth 9
            // and step 2, resizing gives 20-2-10 = 8 < 9, so nothing moves.
            double val = Value;
            switch (xAxis.Id)
            {
                case DataModel.Plot.Xtype.Ordinal:
                case DataModel.Plot.Xtype.Rpm:
                case DataModel.Plot.Xtype.Hz:
                case DataModel.Plot.Xtype.Time:
                    if (xAxis.PointsPerSpectrumPin <= 2)
                        if (resize)
                        {
                            if (absTo - 2 - absFrom >= minwidth)
                                absTo -= 2;
                        }
                        else
                        {
                            if (absFrom - 2 >= xMin)
                            {
                                val = Value - 2;
                                absFrom -= 2;
                                absTo -= 2;
                            }
                        }
                    else
                        if (resize)
                        {
                            if (absTo - xAxis.PointsPerSpectrumPin - absFrom >= minwidth)
                                absTo -= xAxis.PointsPerSpectrumPin;
                        }
                        else
                        {
                            if (absFrom - xAxis.PointsPerSpectrumPin >= xMin)
                            {
                                val = Value - xAxis.PointsPerSpectrumPin;
                                absFrom -= xAxis.PointsPerSpectrumPin;
                                absTo -= xAxis.PointsPerSpectrumPin;
                            }
                        }
                    break;
                case DataModel.Plot.Xtype.MultitachRpm:
                case DataModel.Plot.Xtype.MultitachTime:
                case DataModel.Plot.Xtype.GroupNumber:
                    if (resize)
                    {
                        if (absTo - xAxis.Steps - absFrom >= minwidth)
                            absTo -= xAxis.Steps;
                    }
                    else
                    {
                        if (absFrom - xAxis.Steps >= xMin)
                        {
                            val = Value - xAxis.Steps;
                            absFrom -= xAxis.Steps;
                            absTo -= xAxis.Steps;
                        }
                    }
                    break;
                default:
                    if (resize)
                    {
                        if (absTo - 1 - absFrom >= minwidth)
                        {
                            absTo -= 1;
                        }
                    }
                    else if (absFrom - 1 >= xMin)
                    {
                        val = Value - 1;
                        absFrom -= 1;
                        absTo -= 1;
                    }
                    break;
            }
            SetValue(val);
            return new CursorEventArgs(Value)
            { LeftDirection = true, MovedByKey = true, FastMove = false };
        }

        public CursorEventArgs StepBack(double XMin, double K, UISingleCursor.DelegateGetXValue GetXVal, Boolean AutoAjustOn)
        {
            double val;
            // Dz is both the small-block threshold and the step size. With AutoAjustOn, axes with
            // up to 4 points per pin move 4 indices at a time instead of 2.
            int Dz = (AutoAjustOn) ? 4 : 2;
            switch (xAxis.Id)
            {
                case DataModel.Plot.Xtype.Ordinal:
                case DataModel.Plot.Xtype.Rpm:
                case DataModel.Plot.Xtype.Hz:
                case DataModel.Plot.Xtype.Time:
                    // The converted candidate is divided by K here, and the move is cancelled when
                    // the result falls below XMin.
                    if (xAxis.PointsPerSpectrumPin <= Dz)
                        val = GetXVal(Value - Dz) / K < XMin ? Value : Value - Dz;
                    else
                        val = GetXVal(Value - xAxis.PointsPerSpectrumPin) / K < XMin ? Value : Value - xAxis.PointsPerSpectrumPin;
                    break;
                case DataModel.Plot.Xtype.MultitachRpm:
                case DataModel.Plot.Xtype.MultitachTime:
                case DataModel.Plot.Xtype.GroupNumber:
                    // The index-based branch also divides by K, unlike the forward delegate
                    // overloads.
                    val = GetXVal(Value - xAxis.Steps) / K < XMin ? Value : Value - xAxis.Steps;
                    break;
                default:
                    val = GetXVal(Value - 1) / K < XMin ? Value : Value - 1;
                    break;
            }
            SetValue(val);
            return new CursorEventArgs(Value)
            { LeftDirection = true, MovedByKey = true, FastMove = false };
        }

        /// <summary>
        /// Сдвигает курсор вдоль оси X на 5 шагов в сторону увеличения этой оси 
        /// </summary>
        public virtual CursorEventArgs StepFast()
        {
            // For every axis type outside the three index-based ones, including types whose single
            // step is 1, a fast move is 10 indices or 5*PointsPerSpectrumPin. Index-based types
            // move just one Steps, as in Step.
            double val;
            switch (xAxis.Id)
            {
                case DataModel.Plot.Xtype.MultitachRpm:
                case DataModel.Plot.Xtype.MultitachTime:
                case DataModel.Plot.Xtype.GroupNumber:
                    val = Value + xAxis.Steps;
                    break;
                default:
                    if (xAxis.PointsPerSpectrumPin <= 2)
                        val = Value + 10;
                    else
                        val = Value + (5 * xAxis.PointsPerSpectrumPin);
                    break;
            }
            SetValue(val);
            return new CursorEventArgs(Value)
            { LeftDirection = false, MovedByKey = true, FastMove = true };
        }

        public virtual CursorEventArgs StepFast(ref double absFrom, ref double absTo, double xMax, bool resize)
        {
            // Follows the same guard and range rules as the single-step overload, using the fast
            // spacings. A move that would take absTo past xMax is dropped entirely, not shortened:
            // with absTo 95 and xMax 100, a 10-index move does nothing.
            double val = Value;
            switch (xAxis.Id)
            {
                case DataModel.Plot.Xtype.MultitachRpm:
                case DataModel.Plot.Xtype.MultitachTime:
                case DataModel.Plot.Xtype.GroupNumber:
                    if (absTo + xAxis.Steps <= xMax)
                    {
                        val = Value + xAxis.Steps;
                        absFrom = (resize) ? absFrom : absFrom + xAxis.Steps;
                        absTo += xAxis.Steps;
                    }
                    break;
                default:
                    if (xAxis.PointsPerSpectrumPin <= 2)
                    {
                        if (absTo + 10 <= xMax)
                        {
                            val = Value + 10;
                            absFrom = (resize) ? absFrom : absFrom + 10;
                            absTo += 10;
                        }
                    }
                    else
                    {
                        if (absTo + xAxis.PointsPerSpectrumPin * 5 <= xMax)
                        {
                            val = Value + (5 * xAxis.PointsPerSpectrumPin);
                            absFrom = (resize) ? absFrom : absFrom + xAxis.PointsPerSpectrumPin * 5;
                            absTo += xAxis.PointsPerSpectrumPin * 5;
                        }
                    }
                    break;
            }
            SetValue(val);
            return new CursorEventArgs(Value)
            { LeftDirection = false, MovedByKey = true, FastMove = true };
        }

        public CursorEventArgs StepFast(double XMax, double K, UISingleCursor.DelegateGetXValue GetXVal)
        {
            // Applies the same XMax test as the single-step delegate overload to the fast spacing.
            // Index-based types again skip K.
            double val;
            switch (xAxis.Id)
            {
                case DataModel.Plot.Xtype.MultitachRpm:
                case DataModel.Plot.Xtype.MultitachTime:
                case DataModel.Plot.Xtype.GroupNumber:
                    val = GetXVal(Value + xAxis.Steps) >= XMax ? Value : Value + xAxis.Steps;
                    break;
                default:
                    if (xAxis.PointsPerSpectrumPin <= 2)
                        val = GetXVal(Value + 10) * K >= XMax ? Value : Value + 10;
                    else
                        val = GetXVal(Value + (5 * xAxis.PointsPerSpectrumPin)) * K >= XMax ? Value : Value + (5 * xAxis.PointsPerSpectrumPin);
                    break;
            }
            SetValue(val);
            return new CursorEventArgs(Value)
            { LeftDirection = false, MovedByKey = true, FastMove = true };
        }

        public virtual CursorEventArgs StepBackFast()
        {
            // Subtracts the spacings StepFast adds, and SetValue's clamp stops it at the first
            // valid point.
            double val ;
            switch (xAxis.Id)
            {
                case DataModel.Plot.Xtype.MultitachRpm:
                case DataModel.Plot.Xtype.MultitachTime:
                case DataModel.Plot.Xtype.GroupNumber:
                    val = Value - xAxis.Steps;
                    break;
                default:
                    if (xAxis.PointsPerSpectrumPin <= 2)
                        val = Value - 10;
                    else
                        val = Value - (5 * xAxis.PointsPerSpectrumPin);
                    break;
            }
            SetValue(val);
            return new CursorEventArgs(Value)
            { LeftDirection = true, MovedByKey = true, FastMove = true };
        }

        public virtual CursorEventArgs StepBackFast(ref double absFrom, ref double absTo, double xMin, double minwidth, bool resize)
        {
            // Follows StepBack's range rules with the fast spacings. resize shrinks absTo only
            // while the width stays at least minwidth and leaves the pin in place. Otherwise range
            // and pin move back only if absFrom stays at or above xMin.
            double val = Value;
            switch (xAxis.Id)
            {
                case DataModel.Plot.Xtype.MultitachRpm:
                case DataModel.Plot.Xtype.MultitachTime:
                case DataModel.Plot.Xtype.GroupNumber:
                    if (resize)
                    {
                        if (absTo - xAxis.Steps - absFrom >= minwidth)
                            absTo -= xAxis.Steps;
                    }
                    else
                    {
                        if (absFrom - xAxis.Steps >= xMin)
                        {
                            val = Value - xAxis.Steps;
                            absFrom -= xAxis.Steps;
                            absTo -= xAxis.Steps;
                        }
                    }
                    break;
                default:
                    if (xAxis.PointsPerSpectrumPin <= 2)
                        if (resize)
                        {
                            if (absTo - 10 - absFrom >= minwidth)
                                absTo -= 10;
                        }
                        else
                        {
                            if (absFrom - 10 >= xMin)
                            {
                                val = Value - 10;
                                absFrom -= 10;
                                absTo -= 10;
                            }
                        }
                    else
                        if (resize)
                        {
                            if (absTo - xAxis.PointsPerSpectrumPin * 5 - absFrom >= minwidth)
                                absTo -= xAxis.PointsPerSpectrumPin * 5;
                        }
                        else
                        {
                            if (absFrom - xAxis.PointsPerSpectrumPin * 5 >= xMin)
                            {
                                val = Value - xAxis.PointsPerSpectrumPin * 5;
                                absFrom -= xAxis.PointsPerSpectrumPin * 5;
                                absTo -= xAxis.PointsPerSpectrumPin * 5;
                            }
                        }
                    break;
            }
            SetValue(val);
            return new CursorEventArgs(Value)
            { LeftDirection = true, MovedByKey = true, FastMove = true };
        }

        public CursorEventArgs StepBackFast(double XMin, double K, UISingleCursor.DelegateGetXValue GetXVal)
        {
            // The move is cancelled when the converted candidate divided by K falls below XMin.
            // Unlike the AutoAjustOn overload of StepBack, the small-block threshold stays at 2.
            double val;
            switch (xAxis.Id)
            {
                case DataModel.Plot.Xtype.MultitachRpm:
                case DataModel.Plot.Xtype.MultitachTime:
                case DataModel.Plot.Xtype.GroupNumber:
                    val = GetXVal(Value - xAxis.Steps) / K < XMin ? Value : Value - xAxis.Steps;
                    break;
                default:
                    if (xAxis.PointsPerSpectrumPin <= 2)
                        val = GetXVal(Value - 10) / K < XMin ? Value : Value - 10;
                    else
                        val = GetXVal(Value - (5 * xAxis.PointsPerSpectrumPin)) / K < XMin ? Value : Value - (5 * xAxis.PointsPerSpectrumPin);
                    break;
            }
            SetValue(val);
            return new CursorEventArgs(Value)
            { LeftDirection = true, MovedByKey = true, FastMove = true };
        }
        /// <summary>
        /// This property is write-only. It hides or shows both the line and its glyph without
        /// changing the position.
        /// </summary>
        public bool Show
        {
            set
            {
                pin.ShowLine = value;
                pin.ShowText = value;
            }
        }

    }
}
