// Stands in for the commercial chart control ChartFX.WinForms: the attribute objects of series,
// points, lines and grid lines. Values not set on an object are taken from its parent (point ->
// series -> all series), so setting one point overrides only that point.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ChartFX.WinForms
{
    /// <summary>
    /// Every gallery but Scatter is drawn as joined lines with markers in this stub, whereas
    /// ChartFX draws Curve, Area, Pies and Surface as their own chart types.
    /// </summary>
    public enum Gallery { Lines, Curve, Area, Scatter, Pies, Surface }
    public enum MarkerShape { None, Rect, Circle, Rhombus, Cross }
    public enum FillMode { None, Solid, Gradient }
    public enum BorderEffect { None, Outline, Frame3d }
    [Flags] public enum CustomGridLineStyles { None = 0, ForceFirst = 1, ShowGridInFront = 2, Dash1 = 4, DashAppend = 8 }
    public enum TickMark { None, Outside, Inside }

    /// <summary>Property bag with a parent: unset values come from the parent, then the default.
    /// Every change marks the charts for repainting.</summary>
    public abstract class Attr
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        internal Attr Parent;
        protected T Get<T>(string name, T def)
        {
            for (Attr a = this; a != null; a = a.Parent)
                if (a.values.TryGetValue(name, out object v)) return (T)v;
            return def;
        }
        protected void Set<T>(string name, T value)
        {
            if (values.TryGetValue(name, out object old) && Equals(old, value)) return;
            values[name] = value;
            Chart.Touch();
        }
    }

    /// <summary>Collection that marks the charts for repainting on every change.</summary>
    public class ChartList<T> : Collection<T>
    {
        protected override void InsertItem(int index, T item) { base.InsertItem(index, item); Chart.Touch(); }
        protected override void SetItem(int index, T item) { base.SetItem(index, item); Chart.Touch(); }
        protected override void RemoveItem(int index) { base.RemoveItem(index); Chart.Touch(); }
        protected override void ClearItems() { base.ClearItems(); Chart.Touch(); }
        public void AddRange(IEnumerable<T> items) { foreach (T t in items) Add(t); }
    }

    public class Line : Attr
    {
        public Color Color { get => Get(nameof(Color), Color.Empty); set => Set(nameof(Color), value); }
        public int Width { get => Get(nameof(Width), 1); set => Set(nameof(Width), value); }
        public DashStyle Style { get => Get(nameof(Style), DashStyle.Solid); set => Set(nameof(Style), value); }
        internal Pen MakePen(Color fallback)
        {
            return new Pen(Color.IsEmpty ? fallback : Color, Math.Max(1, Width)) { DashStyle = Style };
        }
    }

    public class GridLine : Line
    {
        public bool Visible { get => Get(nameof(Visible), false); set => Set(nameof(Visible), value); }
        public TickMark TickMark { get => Get(nameof(TickMark), TickMark.Outside); set => Set(nameof(TickMark), value); }
    }

    public class Grids
    {
        public GridLine Major { get; } = new GridLine();
        public GridLine Minor { get; } = new GridLine();
    }

    /// <summary>A line across the plot area at an axis value, with an optional text.</summary>
    public class CustomGridLine : Line
    {
        public double Value { get => Get(nameof(Value), 0.0); set => Set(nameof(Value), value); }
        public string Text { get => Get(nameof(Text), ""); set => Set(nameof(Text), value); }
        public Color TextColor { get => Get(nameof(TextColor), Color.Empty); set => Set(nameof(TextColor), value); }
        public Font Font { get => Get<Font>(nameof(Font), null); set => Set(nameof(Font), value); }
        public CustomGridLineStyles ExtraStyle { get => Get(nameof(ExtraStyle), CustomGridLineStyles.None); set => Set(nameof(ExtraStyle), value); }
        public bool ShowLine { get => Get(nameof(ShowLine), true); set => Set(nameof(ShowLine), value); }
        public bool ShowText { get => Get(nameof(ShowText), true); set => Set(nameof(ShowText), value); }
        public bool OutsideText { get => Get(nameof(OutsideText), false); set => Set(nameof(OutsideText), value); }
        public StringAlignment Alignment { get => Get(nameof(Alignment), StringAlignment.Near); set => Set(nameof(Alignment), value); }
        public StringAlignment LineAlignment { get => Get(nameof(LineAlignment), StringAlignment.Near); set => Set(nameof(LineAlignment), value); }
        public LineCap StartCap { get => Get(nameof(StartCap), LineCap.Flat); set => Set(nameof(StartCap), value); }
        public LineCap EndCap { get => Get(nameof(EndCap), LineCap.Flat); set => Set(nameof(EndCap), value); }
        public override string ToString() { return Text; }
    }

    public class CustomGridLineCollection : ChartList<CustomGridLine> { }

    /// <summary>A band of an axis between two values, filled with BackColor.</summary>
    public class AxisSection : Attr
    {
        public Axis Axis { get; internal set; }
        public bool Visible { get => Get(nameof(Visible), true); set => Set(nameof(Visible), value); }
        public Grids Grids { get; } = new Grids();
        public double From { get => Get(nameof(From), 0.0); set => Set(nameof(From), value); }
        public double To { get => Get(nameof(To), 0.0); set => Set(nameof(To), value); }
        public Color BackColor { get => Get(nameof(BackColor), Color.Empty); set => Set(nameof(BackColor), value); }
    }

    public class AxisSectionCollection : ChartList<AxisSection>
    {
        readonly Axis axis;
        internal AxisSectionCollection(Axis axis) { this.axis = axis; }
        protected override void InsertItem(int index, AxisSection item) { item.Axis = axis; base.InsertItem(index, item); }
    }

    public class Border : Line
    {
        /// <summary>Width of a plain one-pixel border.</summary>
        public const short Plain = 1;
        public bool Visible { get => Get(nameof(Visible), false); set => Set(nameof(Visible), value); }
        public BorderEffect Effect { get => Get(nameof(Effect), BorderEffect.None); set => Set(nameof(Effect), value); }
        public bool BetweenSegments { get => Get(nameof(BetweenSegments), false); set => Set(nameof(BetweenSegments), value); }
        public bool UseForLines { get => Get(nameof(UseForLines), false); set => Set(nameof(UseForLines), value); }
    }

    public class PointLabels : Attr
    {
        public bool Visible { get => Get(nameof(Visible), false); set => Set(nameof(Visible), value); }
        public Color TextColor { get => Get(nameof(TextColor), Color.White); set => Set(nameof(TextColor), value); }
        public Font Font { get => Get<Font>(nameof(Font), null); set => Set(nameof(Font), value); }
        public StringAlignment Alignment { get => Get(nameof(Alignment), StringAlignment.Center); set => Set(nameof(Alignment), value); }
        public Point Offset { get => Get(nameof(Offset), Point.Empty); set => Set(nameof(Offset), value); }
        public short Angle { get => Get(nameof(Angle), (short)0); set => Set(nameof(Angle), value); }
        public string Format { get => Get(nameof(Format), ""); set => Set(nameof(Format), value); }
        public bool RichText { get => Get(nameof(RichText), false); set => Set(nameof(RichText), value); }
    }

    /// <summary>Attributes of one point; base of the series and all-series attributes.</summary>
    public class PointAttributes : Attr, IDisposable
    {
        /// <summary>Ends a use of the attributes; they stay set on the chart.</summary>
        public void Dispose() { }
        public PointAttributes()
        {
            Border = new Border(); Line = new Line(); PointLabels = new PointLabels();
        }
        internal void Inherit(PointAttributes parent)
        {
            Parent = parent; Border.Parent = parent.Border; Line.Parent = parent.Line; PointLabels.Parent = parent.PointLabels;
        }
        public Border Border { get; }
        public Line Line { get; }
        public PointLabels PointLabels { get; }
        public virtual Color Color { get => Get(nameof(Color), Color.Empty); set => Set(nameof(Color), value); }
        public Color AlternateColor { get => Get(nameof(AlternateColor), Color.Empty); set => Set(nameof(AlternateColor), value); }
        public MarkerShape MarkerShape { get => Get(nameof(MarkerShape), MarkerShape.Rect); set => Set(nameof(MarkerShape), value); }
        public short MarkerSize { get => Get(nameof(MarkerSize), (short)2); set => Set(nameof(MarkerSize), value); }
        public Gallery Gallery { get => Get(nameof(Gallery), Gallery.Lines); set => Set(nameof(Gallery), value); }
        public bool Visible { get => Get(nameof(Visible), true); set => Set(nameof(Visible), value); }
        public FillMode FillMode { get => Get(nameof(FillMode), FillMode.Solid); set => Set(nameof(FillMode), value); }
        public string Text { get => Get(nameof(Text), ""); set => Set(nameof(Text), value); }
        public short Volume { get => Get(nameof(Volume), (short)100); set => Set(nameof(Volume), value); }
    }

    /// <summary>
    /// Nothing in this stub reads these settings, so point labels are never moved apart, unlike
    /// ChartFX, where an enabled organizer rearranges labels that overlap.
    /// </summary>
    public class PointLabelOrganizer
    {
        public bool Enabled { get; set; }
        public bool AutoArrange { get; set; }
        public int MaximumCollisions { get; set; }
        public int MaximumTime { get; set; }
        public bool Cache { get; set; }
    }

    /// <summary>Attributes shared by all series (the type AllSeries is read as).</summary>
    public class GlobalAttributes : PointAttributes { }

    public class AllSeriesAttributes : GlobalAttributes
    {
        public PointLabelOrganizer PointLabelOrganizer { get; } = new PointLabelOrganizer();
    }

    public class SeriesAttributes : PointAttributes
    {
        /// <summary>
        /// Series colours come from this fixed list in this stub, whatever palette the chart names;
        /// in ChartFX the palette chosen on the chart supplies them.
        /// </summary>
        static readonly Color[] palette = { Color.DodgerBlue, Color.OrangeRed, Color.LimeGreen, Color.Gold, Color.Magenta,
            Color.Cyan, Color.Orange, Color.MediumPurple, Color.LightPink, Color.YellowGreen };
        Chart chart;
        internal int Index;
        public SeriesAttributes() { }
        internal SeriesAttributes Bind(Chart chart, int index) { this.chart = chart; Index = index; Inherit(chart.AllSeries); return this; }
        public override Color Color { get => Get(nameof(Color), palette[Index % palette.Length]); set => Set(nameof(Color), value); }
        public Axis AxisY { get => Get<Axis>(nameof(AxisY), null) ?? chart.AxisY; set => Set(nameof(AxisY), value); }
        public Axis AxisX { get => Get<Axis>(nameof(AxisX), null) ?? chart.AxisX; set => Set(nameof(AxisX), value); }
        public Pane Pane { get => Get<Pane>(nameof(Pane), null) ?? AxisY.Pane ?? chart.Panes[0]; set => Set(nameof(Pane), value); }
        public int MarkerStep { get => Get(nameof(MarkerStep), 1); set => Set(nameof(MarkerStep), value); }
        /// <summary>Draws this series after all others.</summary>
        public void BringToFront() { chart.frontSeries.Remove(Index); chart.frontSeries.Add(Index); Chart.Touch(); }
    }
}
