// Stands in for the commercial chart control ChartFX.WinForms: axes, panes and their scale.
// Pixel positions are client coordinates of the chart; a log axis maps log(value) linearly.
// A chart without X values places point p at X value p + 1.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

namespace ChartFX.WinForms
{
    /// <summary>
    /// Maps axis values to chart pixels through a position fraction from 0 to 1 between Min and
    /// Max: linear, or over log(value) when LogBase is above 1, running from the plot's left edge
    /// for X axes and upward from the bottom of the axis's pane for Y axes. Min or Max that is
    /// unset or NaN falls back to a data range scanned from the series bound to the axis, cached
    /// until Chart.Version changes. Ticks picks labelled values in one of three ways: every few
    /// points when the chart has no X values, powers of LogBase on log axes, or rounded 1, 2, 5
    /// steps that double until they fit the pixel length. Inserting into the axis and pane
    /// collections links each item to the chart and pane, and clearing them adds the main axis or
    /// pane back.
    /// </summary>
    [Flags]
    public enum AxisStyles
    {
        None = 0, Line = 1, Tick = 2, Labels = 4, Values = 8, MinorTicks = 16, ReserveGapMin = 32, ReserveGapMax = 64,
        Arrow = 128, DoubleLine = 256, Standard = Line | Tick | Labels | Values | ReserveGapMin | ReserveGapMax
    }
    public enum AxisPosition { Near, Far, Min, Max, Standard }
    public enum AxesStyle { Default, None, Inline, Exterior }

    public class Title : Attr
    {
        public string Text { get => Get(nameof(Text), ""); set => Set(nameof(Text), value); }
    }

    public class ValueFormat : Attr
    {
        public int Decimals { get => Get(nameof(Decimals), -1); set => Set(nameof(Decimals), value); }
    }

    /// <summary>Labels by index; reading an index never set gives null.</summary>
    public class LabelCollection : IEnumerable<string>
    {
        readonly List<string> items = new List<string>();
        public string this[int index]
        {
            get { return index >= 0 && index < items.Count ? items[index] : null; }
            set { while (items.Count <= index) items.Add(null); items[index] = value; Chart.Touch(); }
        }
        public int Count => items.Count;
        public void Add(string label) { items.Add(label); Chart.Touch(); }
        public void Clear() { items.Clear(); Chart.Touch(); }
        public IEnumerator<string> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public class Axis : Attr
    {
        internal Chart Chart;
        internal Pane Pane;
        readonly bool horizontal;

        protected Axis(bool horizontal)
        {
            this.horizontal = horizontal;
            Sections = new AxisSectionCollection(this);
        }

        public bool Horizontal => horizontal;
        public double Min { get => Get(nameof(Min), double.NaN) is double v && !double.IsNaN(v) ? v : AutoRange().Min; set => Set(nameof(Min), value); }
        public double Max { get => Get(nameof(Max), double.NaN) is double v && !double.IsNaN(v) ? v : AutoRange().Max; set => Set(nameof(Max), value); }
        public bool AutoScale { get => Get(nameof(AutoScale), true); set => Set(nameof(AutoScale), value); }
        public bool Visible { get => Get(nameof(Visible), true); set => Set(nameof(Visible), value); }
        public AxisStyles Style { get => Get(nameof(Style), AxisStyles.Standard); set => Set(nameof(Style), value); }
        public AxisPosition Position { get => Get(nameof(Position), AxisPosition.Near); set => Set(nameof(Position), value); }
        public double LabelValue { get => Get(nameof(LabelValue), 1.0); set => Set(nameof(LabelValue), value); }
        public double LogBase { get => Get(nameof(LogBase), 0.0); set => Set(nameof(LogBase), value); }
        public int FirstLabel { get => Get(nameof(FirstLabel), 0); set => Set(nameof(FirstLabel), value); }
        public double Step { get => Get(nameof(Step), 0.0); set => Set(nameof(Step), value); }
        public short LabelAngle { get => Get(nameof(LabelAngle), (short)0); set => Set(nameof(LabelAngle), value); }
        public bool ForceZero { get => Get(nameof(ForceZero), false); set => Set(nameof(ForceZero), value); }
        public bool Notify { get => Get(nameof(Notify), false); set => Set(nameof(Notify), value); }
        public Title Title { get; } = new Title();
        public LabelCollection Labels { get; } = new LabelCollection();
        public ValueFormat DataFormat { get; } = new ValueFormat();
        public ValueFormat LabelsFormat { get; } = new ValueFormat();
        public Grids Grids { get; } = new Grids();
        public Line Line { get; } = new Line();
        public AxisSectionCollection Sections { get; }
        public CustomGridLineCollection CustomGridLines { get; } = new CustomGridLineCollection();

        /// <summary>Drops the set Min and Max, so the scale follows the data again.</summary>
        public void AdjustScale()
        {
            Min = double.NaN;
            Max = double.NaN;
        }

        internal bool IsLog => LogBase > 1;

        /// <summary>Position along the axis in 0..1 for a value.</summary>
        internal double Fraction(double value)
        {
            double min = Min, max = Max;
            if (IsLog)
            {
                if (min <= 0) min = max > 0 ? max / 1e6 : 1e-6;
                if (max <= min) max = min * LogBase;
                value = Math.Max(value, min * 1e-12);
                return (Math.Log(value) - Math.Log(min)) / (Math.Log(max) - Math.Log(min));
            }
            if (max == min) max = min + 1;
            return (value - min) / (max - min);
        }

        internal double FromFraction(double f)
        {
            double min = Min, max = Max;
            if (IsLog)
            {
                if (min <= 0) min = max > 0 ? max / 1e6 : 1e-6;
                if (max <= min) max = min * LogBase;
                return Math.Exp(Math.Log(min) + f * (Math.Log(max) - Math.Log(min)));
            }
            if (max == min) max = min + 1;
            return min + f * (max - min);
        }

        internal Rectangle Area => horizontal || Chart == null ? Chart?.PlotRect ?? Rectangle.Empty : Chart.PaneRect(Pane);

        public int ValueToPixel(double value)
        {
            Rectangle r = Area;
            double f = Fraction(value);
            double px = horizontal ? r.Left + f * r.Width : r.Bottom - f * r.Height;
            return (int)Math.Round(Math.Max(-1e6, Math.Min(1e6, px)));
        }

        public double PixelToValue(double pixel)
        {
            Rectangle r = Area;
            if (horizontal) return FromFraction(r.Width == 0 ? 0 : (pixel - r.Left) / (double)r.Width);
            return FromFraction(r.Height == 0 ? 0 : (r.Bottom - pixel) / (double)r.Height);
        }

        /// <summary>The data range of the series drawn on this axis, with the end gaps of a chart
        /// without X values.</summary>
        int rangeVersion = -1;
        (double Min, double Max) range;

        internal (double Min, double Max) AutoRange()
        {
            if (Chart == null) return (0, 1);
            if (rangeVersion != Chart.Version) { range = ComputeRange(); rangeVersion = Chart.Version; }
            return range;
        }

        (double Min, double Max) ComputeRange()
        {
            double lo = double.PositiveInfinity, hi = double.NegativeInfinity;
            ChartData data = Chart.Data;
            if (horizontal && !data.X.HasData)
            {
                double gapMin = (Style & AxisStyles.ReserveGapMin) != 0 ? 0.5 : 0, gapMax = (Style & AxisStyles.ReserveGapMax) != 0 ? 0.5 : 0;
                return (1 - gapMin, Math.Max(2, data.Points) + gapMax);
            }
            for (int s = 0; s < data.Series; s++)
            {
                SeriesAttributes sa = Chart.Series[s];
                if (horizontal ? sa.AxisX != this : sa.AxisY != this) continue;
                for (int p = 0; p < data.Points; p++)
                {
                    double v = horizontal ? data.X[s, p] : data.Y[s, p];
                    if (double.IsNaN(v) || Math.Abs(v) >= Chart.Hidden || (IsLog && v <= 0)) continue;
                    lo = Math.Min(lo, v); hi = Math.Max(hi, v);
                }
            }
            if (lo > hi) return IsLog ? (1, 10) : (0, 1);
            if (ForceZero && !IsLog) { lo = Math.Min(lo, 0); hi = Math.Max(hi, 0); }
            if (lo == hi) { lo -= IsLog ? lo / 2 : 1; hi += IsLog ? hi : 1; }
            return (lo, hi);
        }

        /// <summary>Values of the labelled ticks and their texts.</summary>
        internal List<KeyValuePair<double, string>> Ticks(int lengthPx)
        {
            var ticks = new List<KeyValuePair<double, string>>();
            double min = Min, max = Max;
            if (Chart == null || double.IsNaN(min) || double.IsNaN(max) || max <= min) return ticks;
            int maxCount = Math.Max(2, lengthPx / (horizontal ? 70 : 25));
            if (horizontal && !Chart.Data.X.HasData)
            {
                // Points without X values: every Step-th point from FirstLabel, labelled by its
                // point label or axis label.
                int step = Step >= 1 ? (int)Step : Math.Max(1, (int)Math.Ceiling((max - min) / maxCount));
                while ((max - min) / step > maxCount * 2) step *= 2;
                for (int p = Math.Max(0, FirstLabel); p + 1 <= max; p += step)
                    if (p + 1 >= min)
                        ticks.Add(new KeyValuePair<double, string>(p + 1, Labels[p] ?? Chart.PointLabel(p) ?? (p + 1).ToString()));
                return ticks;
            }
            if (IsLog)
            {
                double lmin = min > 0 ? min : max / 1e6;
                for (double v = Math.Pow(LogBase, Math.Ceiling(Math.Log(lmin, LogBase) - 1e-9)); v <= max * (1 + 1e-9); v *= LogBase)
                    ticks.Add(new KeyValuePair<double, string>(v, Labels[(int)Math.Round(v / lmin) - 1] ?? Format(v)));
                return ticks;
            }
            double tick = Labels.Count > 0 && LabelValue > 0 ? LabelValue : Step > 0 ? Step : Nice((max - min) / maxCount);
            int thin = 1;
            while ((max - min) / (tick * thin) > maxCount * 1.5) thin *= 2;
            double first = Labels.Count > 0 ? min : Math.Ceiling(min / tick - 1e-9) * tick;
            for (int k = 0; first + k * tick <= max + tick * 1e-9; k += thin)
            {
                double v = first + k * tick;
                int index = Labels.Count > 0 ? k : -1;
                ticks.Add(new KeyValuePair<double, string>(v, Labels[index] ?? Format(v)));
            }
            return ticks;
        }

        string Format(double v)
        {
            int dec = LabelsFormat.Decimals;
            IFormatProvider culture = Chart?.Culture;
            return dec >= 0 ? v.ToString("F" + Math.Min(dec, 15), culture) : Math.Abs(v) < 1e-12 ? "0" : v.ToString("G5", culture);
        }

        static double Nice(double raw)
        {
            if (raw <= 0 || double.IsNaN(raw) || double.IsInfinity(raw)) return 1;
            double p = Math.Pow(10, Math.Floor(Math.Log10(raw))), f = raw / p;
            return (f <= 1 ? 1 : f <= 2 ? 2 : f <= 5 ? 5 : 10) * p;
        }
    }

    public class AxisX : Axis
    {
        public AxisX() : base(true) { }
    }

    public class AxisY : Axis
    {
        public AxisY() : base(false) { }
        public AxisY(int index) : base(false) { }
    }

    /// <summary>Y axes of a pane (or X axes of the chart). Clear keeps the main axis, which the
    /// chart and its pane always have.</summary>
    public class AxisCollection : ChartList<Axis>
    {
        readonly Chart chart;
        readonly Pane pane;
        readonly Axis main;
        internal AxisCollection(Chart chart, Pane pane, Axis main) { this.chart = chart; this.pane = pane; this.main = main; Add(main); }
        protected override void InsertItem(int index, Axis item)
        {
            item.Chart = chart;
            if (!item.Horizontal) item.Pane = pane;
            base.InsertItem(index, item);
        }
        protected override void ClearItems() { base.ClearItems(); Add(main); }
    }

    public class Pane : Attr
    {
        public Pane() : this(null) { }
        public Pane(int index) : this(null) { }
        internal Pane(Chart chart)
        {
            AxisY = new AxisY();
            if (chart != null) Attach(chart);
        }
        internal void Attach(Chart chart)
        {
            if (Axes != null) return;
            Axes = new AxisCollection(chart, this, AxisY);
        }
        public Axis AxisY { get; }
        public AxisCollection Axes { get; private set; }
        public bool Visible { get => Get(nameof(Visible), true); set => Set(nameof(Visible), value); }
    }

    /// <summary>Panes of the chart; Clear keeps the main pane.</summary>
    public class PaneCollection : ChartList<Pane>
    {
        readonly Chart chart;
        internal PaneCollection(Chart chart) { this.chart = chart; Add(new Pane(chart)); }
        internal Pane Main => Items[0];
        protected override void InsertItem(int index, Pane item) { item.Attach(chart); base.InsertItem(index, item); }
        protected override void ClearItems()
        {
            Pane main = Main;
            base.ClearItems();
            Add(main);
        }
    }
}
