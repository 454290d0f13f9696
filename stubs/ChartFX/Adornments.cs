// Stands in for the commercial chart control ChartFX.WinForms: borders, backgrounds, titles,
// annotations and the plain settings objects of the chart.
using System;
using System.Collections.Generic;
using System.Drawing;
using ChartFX.WinForms.Adornments;

namespace ChartFX.WinForms
{
    public enum DockArea { Top, Bottom, Left, Right }

    public class TitleDockable : Attr
    {
        public string Text { get => Get(nameof(Text), ""); set => Set(nameof(Text), value); }
        public Font Font { get => Get<Font>(nameof(Font), null); set => Set(nameof(Font), value); }
        public Color TextColor { get => Get(nameof(TextColor), Color.Black); set => Set(nameof(TextColor), value); }
        public DockArea Dock { get => Get(nameof(Dock), DockArea.Top); set => Set(nameof(Dock), value); }
        public StringAlignment Alignment { get => Get(nameof(Alignment), StringAlignment.Center); set => Set(nameof(Alignment), value); }
        public StringAlignment LineAlignment { get => Get(nameof(LineAlignment), StringAlignment.Center); set => Set(nameof(LineAlignment), value); }
    }

    public class TitleCollection : ChartList<TitleDockable> { }

    /// <summary>Margins around the plot area in pixels; -1 leaves the chart's own margin.</summary>
    public class Margin : Attr
    {
        public int Left { get => Get(nameof(Left), -1); set => Set(nameof(Left), value); }
        public int Top { get => Get(nameof(Top), -1); set => Set(nameof(Top), value); }
        public int Right { get => Get(nameof(Right), -1); set => Set(nameof(Right), value); }
        public int Bottom { get => Get(nameof(Bottom), -1); set => Set(nameof(Bottom), value); }
    }

    /// <summary>3D settings; the stand-in draws every chart flat.</summary>
    public class View3D
    {
        public bool Enabled { get; set; }
        public bool Cluster { get; set; }
        public bool Rotated { get; set; }
        public int Perspective { get; set; }
        public int AngleX { get; set; }
        public int AngleY { get; set; }
        public int Depth { get; set; }
        public int BoxThickness { get; set; }
    }

    public class LegendBox
    {
        public bool Visible { get; set; }
    }

    public class Highlight
    {
        public bool Enabled { get; set; }
    }
}

namespace ChartFX.WinForms.Adornments
{
    public enum SimpleBorderType { None, Color, Line, Thin, Simple, Etched, Rectangle, Unraised }
    public enum ImageMode { Normal, Center, Stretch, Zoom }

    /// <summary>A border drawn around the chart in one colour; None draws nothing.</summary>
    public class SimpleBorder
    {
        public SimpleBorder() { }
        public SimpleBorder(SimpleBorderType type, Color color) { Type = type; Color = color; }
        public SimpleBorderType Type { get; set; } = SimpleBorderType.Line;
        public Color Color { get; set; } = Color.Gray;
    }

    public abstract class Background
    {
        public string AssemblyName { get; set; }
        public Color BackColor { get; set; } = Color.Empty;
        internal abstract void Draw(Graphics g, Rectangle r);
    }

    public class SolidBackground : Background
    {
        internal override void Draw(Graphics g, Rectangle r)
        {
            if (!BackColor.IsEmpty) using (var b = new SolidBrush(BackColor)) g.FillRectangle(b, r);
        }
    }

    public class ImageBackground : Background
    {
        public Image Image { get; set; }
        public ImageMode Mode { get; set; }
        internal override void Draw(Graphics g, Rectangle r)
        {
            if (!BackColor.IsEmpty) using (var b = new SolidBrush(BackColor)) g.FillRectangle(b, r);
            if (Image == null) return;
            if (Mode == ImageMode.Stretch || Mode == ImageMode.Zoom) g.DrawImage(Image, r);
            else if (Mode == ImageMode.Center) g.DrawImage(Image, r.Left + (r.Width - Image.Width) / 2, r.Top + (r.Height - Image.Height) / 2, Image.Width, Image.Height);
            else g.DrawImage(Image, r.Left, r.Top, Image.Width, Image.Height);
        }
    }
}

namespace ChartFX.WinForms.Annotation
{
    /// <summary>An annotation attached to a point given in axis values.</summary>
    public abstract class AnnotationObject
    {
        protected double x = double.NaN, y = double.NaN;
        protected StringAlignment alignX = StringAlignment.Center, alignY = StringAlignment.Center;
        internal Rectangle Bounds;
        public Border Border { get; } = new Border();
        public object Tag { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public bool PlotAreaOnly { get; set; }
        public void Attach(double x, double y) { this.x = x; this.y = y; Chart.Touch(); }
        public void Attach(StringAlignment alignX, double x, StringAlignment alignY, double y) { this.alignX = alignX; this.alignY = alignY; Attach(x, y); }
        public void Refresh() { Chart.Touch(); }
        internal abstract void Draw(Graphics g, Chart chart);
        protected Point Anchor(Chart chart) => new Point(chart.AxisX.ValueToPixel(x), chart.AxisY.ValueToPixel(y));
        protected static int Offset(StringAlignment a, int size) => a == StringAlignment.Near ? 0 : a == StringAlignment.Center ? -size / 2 : -size;
    }

    public class AnnotationText : AnnotationObject
    {
        static readonly Font font = new Font(FontFamily.GenericSansSerif, 8.25f);
        public string Text { get; set; } = "";
        public Color TextColor { get; set; } = Color.Black;
        /// <summary>Sizes the annotation to its text.</summary>
        public void SizeToFit()
        {
            Size s = System.Windows.Forms.TextRenderer.MeasureText(Text ?? "", font);
            Width = s.Width; Height = s.Height;
        }
        internal override void Draw(Graphics g, Chart chart)
        {
            if (double.IsNaN(x)) return;
            Point a = Anchor(chart);
            Bounds = new Rectangle(a.X + Offset(alignX, Width), a.Y + Offset(alignY, Height), Width, Height);
            using (var b = new SolidBrush(TextColor)) g.DrawString(Text, font, b, Bounds.Location);
        }
    }

    public class AnnotationCircle : AnnotationObject
    {
        internal override void Draw(Graphics g, Chart chart)
        {
            if (double.IsNaN(x)) return;
            Point a = Anchor(chart);
            Bounds = new Rectangle(a.X - Math.Abs(Width) / 2, a.Y - Math.Abs(Height) / 2, Math.Abs(Width), Math.Abs(Height));
            using (Pen p = Border.MakePen(Color.White)) g.DrawEllipse(p, Bounds);
        }
    }

    /// <summary>A set of annotations that the chart draws once added to its Extensions.</summary>
    public class Annotations
    {
        public List<AnnotationObject> List { get; } = new List<AnnotationObject>();
        public Chart Chart { get; set; }
        /// <summary>The last-drawn annotation at a client point, or null.</summary>
        public AnnotationObject HitTest(int x, int y)
        {
            for (int i = List.Count - 1; i >= 0; i--)
                if (List[i].Bounds.Contains(x, y)) return List[i];
            return null;
        }
        internal void Draw(Graphics g, Chart chart) { foreach (AnnotationObject a in List) a.Draw(g, chart); }
    }
}
