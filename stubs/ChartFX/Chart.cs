// Stands in for the commercial chart control ChartFX.WinForms: a plain renderer. It keeps the
// series data, axes, panes, sections, custom grid lines, titles, annotations and commands it is
// given and draws them flat with GDI+ (lines and markers on axes, no 3D). Hit testing uses the
// same layout and scales as the drawing, so ValueToPixel/PixelToValue and HitTest agree with
// what is on screen.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using ChartFX.WinForms.Adornments;
using ChartFX.WinForms.Annotation;

namespace ChartFX.WinForms
{
    public enum HitType
    {
        None, Background, Border, Title, Other, PlotArea, Axis, AxisY, XAxis, YAxis, AxisArea, AxisBar, AxisBorder,
        AxisLabel, AxisLabelBackground, AxisScroll, AxisScrollEnd, XAxisItem, XAxisLabel, XAxisTitle, GridLine,
        ChartElement, DataElement, Series, SeriesPoint, SeriesLabel, Points, Between, Legend, Panel, PanelTitle,
        Rectangle, Pac, AccessibilityRow
    }

    /// <summary>What lies under a point of the chart: series and point are -1 when no series is
    /// hit; Object is the axis, custom grid line or section hit.</summary>
    public class HitTestEventArgs : EventArgs
    {
        public HitTestEventArgs(HitType hitType, object obj, int series, int point, int x, int y, Point absoluteLocation, MouseButtons button)
        {
            HitType = hitType; Object = obj; Series = series; Point = point; X = x; Y = y; AbsoluteLocation = absoluteLocation; Button = button;
        }
        public HitType HitType { get; }
        public object Object { get; }
        public int Series { get; }
        public int Point { get; }
        public int X { get; }
        public int Y { get; }
        public Point AbsoluteLocation { get; }
        public MouseButtons Button { get; }
        public bool Handled { get; set; }
    }
    public delegate void HitTestEventHandler(object sender, HitTestEventArgs e);

    public class GetTipEventArgs : HitTestEventArgs
    {
        public GetTipEventArgs(HitTestEventArgs hit, string text)
            : base(hit.HitType, hit.Object, hit.Series, hit.Point, hit.X, hit.Y, hit.AbsoluteLocation, hit.Button) { Text = text; }
        public string Text { get; set; }
    }
    public delegate void GetTipEventHandler(object sender, GetTipEventArgs e);

    public class PointLabelEventArgs : EventArgs
    {
        public PointLabelEventArgs(int series, int point, string text, Axis axis) { Series = series; Point = point; Text = text; Axis = axis; }
        public int Series { get; }
        public int Point { get; }
        public string Text { get; set; }
        public Axis Axis { get; }
    }
    public delegate void PointLabelEventHandler(object sender, PointLabelEventArgs e);

    public class AxisLabelEventArgs : EventArgs
    {
        public AxisLabelEventArgs(Axis axis) { Axis = axis; }
        public Axis Axis { get; }
    }
    public delegate void AxisLabelEventHandler(object sender, AxisLabelEventArgs e);

    public class SeriesAttributesCollection : IEnumerable
    {
        readonly Chart chart;
        readonly List<SeriesAttributes> items = new List<SeriesAttributes>();
        internal SeriesAttributesCollection(Chart chart) { this.chart = chart; }
        public int Count => chart.Data.Series;
        public SeriesAttributes this[int index]
        {
            get
            {
                while (items.Count <= index) items.Add(new SeriesAttributes().Bind(chart, items.Count));
                return items[index];
            }
        }
        public void AddRange(SeriesAttributes[] series) { foreach (SeriesAttributes s in series) items.Add(s.Bind(chart, items.Count)); Chart.Touch(); }
        /// <summary>Drops the attributes set on the series.</summary>
        public void Clear() { items.Clear(); chart.frontSeries.Clear(); Chart.Touch(); }
        public IEnumerator GetEnumerator() { for (int i = 0; i < Count; i++) yield return this[i]; }
    }

    public class PointAttributesCollection
    {
        readonly Chart chart;
        readonly Dictionary<long, PointAttributes> items = new Dictionary<long, PointAttributes>();
        readonly HashSet<int> series = new HashSet<int>();
        internal PointAttributesCollection(Chart chart) { this.chart = chart; }
        public PointAttributes this[int s, int p]
        {
            get
            {
                long key = ((long)s << 32) | (uint)p;
                if (!items.TryGetValue(key, out PointAttributes a))
                {
                    a = new PointAttributes();
                    a.Inherit(chart.Series[s]);
                    items[key] = a;
                    series.Add(s);
                }
                return a;
            }
        }
        internal PointAttributes Find(int s, int p) => series.Contains(s) && items.TryGetValue(((long)s << 32) | (uint)p, out PointAttributes a) ? a : null;
        internal bool Any(int s) => series.Contains(s);
        public void Clear() { items.Clear(); series.Clear(); Chart.Touch(); }
    }

    public class Chart : Control, ISupportInitialize
    {
        /// <summary>A value at or beyond this magnitude is not drawn.</summary>
        public const double Hidden = 1e108;

        static int version;
        /// <summary>Marks every chart for repainting; called on each change of what they draw.</summary>
        internal static void Touch() { System.Threading.Interlocked.Increment(ref version); }
        internal static int Version => version;

        const int AxisBand = 58, XAxisBand = 34;
        readonly Timer repaint = new Timer { Interval = 100 };
        readonly ToolTip toolTip = new ToolTip();
        string tipText;
        int painted = -1, laidOut = -1;
        Size laidOutSize;
        Rectangle plot, toolbarRect;
        readonly List<KeyValuePair<Rectangle, Axis>> axisBands = new List<KeyValuePair<Rectangle, Axis>>();
        readonly List<KeyValuePair<Rectangle, int>> toolbarButtons = new List<KeyValuePair<Rectangle, int>>();
        readonly List<KeyValuePair<Rectangle, TitleDockable>> titleRects = new List<KeyValuePair<Rectangle, TitleDockable>>();
        readonly Dictionary<Pane, Rectangle> paneRects = new Dictionary<Pane, Rectangle>();
        internal readonly List<int> frontSeries = new List<int>();

        public Chart()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            AllSeries = new AllSeriesAttributes();
            Panes = new PaneCollection(this);
            AxisX = new AxisX();
            AxesX = new AxisCollection(this, null, AxisX);
            Data = new ChartData(this);
            Series = new SeriesAttributesCollection(this);
            Points = new PointAttributesCollection(this);
            DataSourceSettings = new DataSourceSettings(this);
            repaint.Tick += (s, e) => { if (painted != version && Visible) Invalidate(); };
            repaint.Start();
        }

        public AxisX AxisX { get; }
        public Axis AxisY => Panes.Main.AxisY;
        public AxisCollection AxesX { get; }
        public AxisCollection AxesY => Panes.Main.Axes;
        public PaneCollection Panes { get; }
        public SeriesAttributesCollection Series { get; }
        public AllSeriesAttributes AllSeries { get; }
        public PointAttributesCollection Points { get; }
        public ChartData Data { get; }
        public DataSourceSettings DataSourceSettings { get; }
        public object DataSource { get => DataSourceSettings.DataSource; set => DataSourceSettings.DataSource = value; }
        public CommandCollection Commands { get; } = new CommandCollection();
        public ToolBar ToolBar { get; } = new ToolBar();
        public View3D View3D { get; } = new View3D();
        public TitleCollection Titles { get; } = new TitleCollection();
        /// <summary>
        /// This stub never draws a legend box, whatever its settings, unlike ChartFX, which draws a
        /// visible legend beside the plot area.
        /// </summary>
        public LegendBox LegendBox { get; } = new LegendBox();
        /// <summary>
        /// Only kept here: the stub never highlights the item under the mouse, unlike ChartFX,
        /// where highlighting marks the series or point being pointed at.
        /// </summary>
        public Highlight Highlight { get; } = new Highlight();
        public RandomData RandomData { get; } = new RandomData();
        public Margin PlotAreaMargin { get; } = new Margin();
        public ChartList<object> Extensions { get; } = new ChartList<object>();
        Color plotAreaColor = Color.White;
        public Color PlotAreaColor { get => plotAreaColor; set { plotAreaColor = value; Touch(); } }
        Background plotAreaBackground, background;
        public Background PlotAreaBackground { get => plotAreaBackground; set { plotAreaBackground = value; Touch(); } }
        public Background Background { get => background; set { background = value; Touch(); } }
        SimpleBorder border = new SimpleBorder();
        public SimpleBorder Border { get => border; set { border = value; Touch(); } }
        /// <summary>
        /// Only stored in this stub: the axes are drawn the same way whatever the value, unlike
        /// ChartFX, where the style changes how the axes and plot are framed.
        /// </summary>
        public AxesStyle AxesStyle { get; set; }
        public bool Antialiasing { get; set; }
        /// <summary>
        /// Only stored in this stub: dragging over the plot never zooms, unlike ChartFX, where
        /// turning this on lets the user zoom into the chart.
        /// </summary>
        public bool Zoom { get; set; }
        /// <summary>
        /// This stub never opens a menu on a right click, whatever this value, unlike ChartFX,
        /// which offers its own context menus on chart elements when it is on.
        /// </summary>
        public bool ContextMenus { get; set; } = true;
        public bool ToolTips { get; set; } = true;
        public Gallery Gallery { get => AllSeries.Gallery; set => AllSeries.Gallery = value; }
        public string Palette { get; set; }
        public System.Globalization.CultureInfo Culture { get; set; } = System.Globalization.CultureInfo.CurrentCulture;

        public new event HitTestEventHandler MouseDown;
        public new event HitTestEventHandler MouseUp;
        public new event HitTestEventHandler MouseMove;
        public new event HitTestEventHandler MouseDoubleClick;
        public event GetTipEventHandler GetTip;
        public event AxisLabelEventHandler GetAxisLabel;
        public event PointLabelEventHandler GetPointLabel;
        public event CommandUIEventHandler UserCommand;
        public event CommandUIEventHandler InternalCommand;

        public void BeginInit() { }
        public void EndInit() { }

        /// <summary>Lays the chart out again for its current size.</summary>
        public void UpdateSizeNow() { laidOut = -1; Touch(); }

        internal string PointLabel(int point) => Data.labels != null && point >= 0 && point < Data.labels.Length ? Data.labels[point] : null;

        #region Layout

        internal Rectangle PlotRect { get { Arrange(); return plot; } }

        IEnumerable<Pane> VisiblePanes()
        {
            for (int i = 0; i < Panes.Count; i++)
                if (i == 0 || Panes[i].Visible) yield return Panes[i];
        }

        /// <summary>The part of the plot area given to a pane: the visible panes share its height.</summary>
        internal Rectangle PaneRect(Pane pane)
        {
            Arrange();
            return paneRects.TryGetValue(pane ?? Panes.Main, out Rectangle r) ? r : paneRects[Panes.Main];
        }

        void Arrange()
        {
            if (laidOut == version && laidOutSize == ClientSize) return;
            laidOut = version; laidOutSize = ClientSize;
            Rectangle r = ClientRectangle;
            toolbarRect = Rectangle.Empty;
            if (ToolBar.Visible)
            {
                int bottom = LayOutToolBar(r);
                toolbarRect = new Rectangle(r.Left, r.Top, r.Width, bottom - r.Top);
                r.Y += toolbarRect.Height; r.Height -= toolbarRect.Height;
            }
            titleRects.Clear();
            foreach (TitleDockable t in Titles)
            {
                if (string.IsNullOrEmpty(t.Text)) continue;
                int size = (t.Font ?? Font).Height + 2;
                Rectangle tr;
                switch (t.Dock)
                {
                    case DockArea.Bottom: tr = new Rectangle(r.Left, r.Bottom - size, r.Width, size); r.Height -= size; break;
                    case DockArea.Left: tr = new Rectangle(r.Left, r.Top, size, r.Height); r.X += size; r.Width -= size; break;
                    case DockArea.Right: tr = new Rectangle(r.Right - size, r.Top, size, r.Height); r.Width -= size; break;
                    default: tr = new Rectangle(r.Left, r.Top, r.Width, size); r.Y += size; r.Height -= size; break;
                }
                titleRects.Add(new KeyValuePair<Rectangle, TitleDockable>(tr, t));
            }
            var left = new List<Axis>();
            var right = new List<Axis>();
            foreach (Pane p in VisiblePanes())
            {
                int l = 0, rr = 0;
                foreach (Axis a in p.Axes)
                    if (a.Visible)
                    {
                        if (a.Position == AxisPosition.Max || a.Position == AxisPosition.Far) { if (rr++ >= right.Count) right.Add(a); }
                        else if (l++ >= left.Count) left.Add(a);
                    }
            }
            int ml = PlotAreaMargin.Left >= 0 ? PlotAreaMargin.Left : 10, mt = PlotAreaMargin.Top >= 0 ? PlotAreaMargin.Top : 10;
            int mr = PlotAreaMargin.Right >= 0 ? PlotAreaMargin.Right : 10, mb = PlotAreaMargin.Bottom >= 0 ? PlotAreaMargin.Bottom : 10;
            ml += left.Count * AxisBand; mr += right.Count * AxisBand;
            if (AxisX.Visible) mb += XAxisBand;
            plot = new Rectangle(r.Left + ml, r.Top + mt, Math.Max(1, r.Width - ml - mr), Math.Max(1, r.Height - mt - mb));
            var panes = new List<Pane>(VisiblePanes());
            const int gap = 8;
            int h = Math.Max(1, (plot.Height - gap * (panes.Count - 1)) / panes.Count);
            paneRects.Clear();
            for (int i = 0; i < panes.Count; i++) paneRects[panes[i]] = new Rectangle(plot.Left, plot.Top + i * (h + gap), plot.Width, h);

            axisBands.Clear();
            if (AxisX.Visible) axisBands.Add(new KeyValuePair<Rectangle, Axis>(new Rectangle(plot.Left, plot.Bottom, plot.Width, XAxisBand), AxisX));
            foreach (Pane p in VisiblePanes())
            {
                Rectangle pr = PaneRect(p);
                int l = 0, rr = 0;
                foreach (Axis a in p.Axes)
                {
                    if (!a.Visible) continue;
                    bool onRight = a.Position == AxisPosition.Max || a.Position == AxisPosition.Far;
                    int k = onRight ? rr++ : l++;
                    int x = onRight ? plot.Right + k * AxisBand : plot.Left - (k + 1) * AxisBand;
                    axisBands.Add(new KeyValuePair<Rectangle, Axis>(new Rectangle(x, pr.Top, AxisBand, pr.Height), a));
                }
            }
        }

        #endregion

        #region Hit testing

        public HitTestEventArgs HitTest(int x, int y) => HitTest(x, y, false);

        /// <summary>What lies under a client point, or under a screen point when absolute.</summary>
        public HitTestEventArgs HitTest(int x, int y, bool absolute)
        {
            Point pt = absolute ? PointToClient(new Point(x, y)) : new Point(x, y);
            return Hit(pt, MouseButtons.None);
        }

        HitTestEventArgs Hit(Point pt, MouseButtons button)
        {
            Arrange();
            Point abs = IsHandleCreated ? PointToScreen(pt) : pt;
            HitTestEventArgs Result(HitType t, object o = null, int s = -1, int p = -1) => new HitTestEventArgs(t, o, s, p, pt.X, pt.Y, abs, button);
            if (!ClientRectangle.Contains(pt)) return Result(HitType.None);
            if (toolbarRect.Contains(pt)) return Result(HitType.Other, ToolBar);
            // Custom grid lines first: their texts sit above the plot area.
            Rectangle lineZone = Rectangle.FromLTRB(plot.Left, plot.Top - 24, plot.Right, plot.Bottom);
            if (lineZone.Contains(pt))
                foreach (CustomGridLine l in AxisX.CustomGridLines)
                    if (Math.Abs(AxisX.ValueToPixel(l.Value) - pt.X) <= Math.Max(3, l.Width) && (l.ShowLine || l.ShowText)) return Result(HitType.ChartElement, l);
            foreach (Pane pane in VisiblePanes())
            {
                Rectangle pr = PaneRect(pane);
                if (!pr.Contains(pt)) continue;
                foreach (Axis a in pane.Axes)
                    foreach (CustomGridLine l in a.CustomGridLines)
                        if (Math.Abs(a.ValueToPixel(l.Value) - pt.Y) <= Math.Max(3, l.Width) && l.ShowLine) return Result(HitType.ChartElement, l);
                int best = -1, bestPoint = -1; double bestDist = 5;
                for (int s = 0; s < Data.Series; s++)
                {
                    SeriesAttributes sa = Series[s];
                    if (!sa.Visible || sa.Pane != pane) continue;
                    Axis ax = sa.AxisX, ay = sa.AxisY;
                    int prev = int.MinValue, prevY = 0;
                    for (int p = 0; p < Data.Points; p++)
                    {
                        double xv = Data.X[s, p], yv = Data.Y[s, p];
                        if (!Shown(xv) || !Shown(yv)) { prev = int.MinValue; continue; }
                        int px = ax.ValueToPixel(xv), py = ay.ValueToPixel(yv);
                        double d = Math.Sqrt((px - pt.X) * (double)(px - pt.X) + (py - pt.Y) * (double)(py - pt.Y));
                        if (prev != int.MinValue && sa.Gallery != Gallery.Scatter) d = Math.Min(d, SegmentDistance(pt, prev, prevY, px, py));
                        if (d < bestDist) { bestDist = d; best = s; bestPoint = p; }
                        prev = px; prevY = py;
                    }
                }
                if (best >= 0) return Result(HitType.Series, Series[best], best, bestPoint);
                foreach (AxisSection sec in AxisX.Sections)
                {
                    if (!sec.Visible) continue;
                    int a = AxisX.ValueToPixel(sec.From), b = AxisX.ValueToPixel(sec.To);
                    if (pt.X >= Math.Min(a, b) && pt.X <= Math.Max(a, b)) return Result(HitType.DataElement, sec);
                }
                return Result(HitType.PlotArea, pane);
            }
            foreach (var band in axisBands)
                if (band.Key.Contains(pt)) return Result(HitType.Axis, band.Value);
            foreach (var t in titleRects)
                if (t.Key.Contains(pt)) return Result(HitType.Title, t.Value);
            return Result(HitType.Background);
        }

        static double SegmentDistance(Point p, int x1, int y1, int x2, int y2)
        {
            double dx = x2 - x1, dy = y2 - y1, len = dx * dx + dy * dy;
            double t = len == 0 ? 0 : Math.Max(0, Math.Min(1, ((p.X - x1) * dx + (p.Y - y1) * dy) / len));
            double ex = x1 + t * dx - p.X, ey = y1 + t * dy - p.Y;
            return Math.Sqrt(ex * ex + ey * ey);
        }

        static bool Shown(double v) => !double.IsNaN(v) && !double.IsInfinity(v) && Math.Abs(v) < Hidden;

        #endregion

        #region Mouse and toolbar

        protected override void OnMouseDown(MouseEventArgs e)
        {
            Arrange();
            if (toolbarRect.Contains(e.Location)) { ToolBarClick(e.Location); return; }
            MouseDown?.Invoke(this, Hit(e.Location, e.Button));
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            MouseUp?.Invoke(this, Hit(e.Location, e.Button));
            base.OnMouseUp(e);
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            MouseDoubleClick?.Invoke(this, Hit(e.Location, e.Button));
            base.OnMouseDoubleClick(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            HitTestEventArgs hit = Hit(e.Location, e.Button);
            MouseMove?.Invoke(this, hit);
            string text = null;
            if (hit.HitType == HitType.Other)
            {
                foreach (var b in toolbarButtons)
                    if (b.Key.Contains(e.Location)) text = Commands[b.Value]?.Text;
            }
            else if (GetTip != null)
            {
                var tip = new GetTipEventArgs(hit, "");
                GetTip(this, tip);
                text = tip.Text;
            }
            if (!ToolTips || string.IsNullOrEmpty(text)) text = null;
            if (text != tipText) { tipText = text; toolTip.SetToolTip(this, text); }
            base.OnMouseMove(e);
        }

        /// <summary>The arrow keys reach KeyDown, which moves the cursors.</summary>
        protected override bool IsInputKey(Keys keyData)
        {
            Keys key = keyData & Keys.KeyCode;
            return key == Keys.Left || key == Keys.Right || key == Keys.Up || key == Keys.Down || base.IsInputKey(keyData);
        }

        void ToolBarClick(Point pt)
        {
            foreach (var b in toolbarButtons)
            {
                if (!b.Key.Contains(pt)) continue;
                Command c = Commands[b.Value];
                if (c == null || !c.Enabled) return;
                if (c.SubCommands.Count > 0)
                {
                    var menu = new ContextMenuStrip();
                    for (int i = 0; i < c.SubCommands.Count; i++)
                    {
                        int index = i;
                        Command sub = Commands[c.SubCommands[i]];
                        var item = new ToolStripMenuItem(sub?.Text ?? c.SubCommands[i].ToString()) { Checked = sub != null && sub.Checked };
                        item.Click += (s, e) => { c.SubCommands.SelectedIndex = index; RaiseCommand(c.Id, false); };
                        menu.Items.Add(item);
                    }
                    menu.Show(this, new Point(b.Key.Left, b.Key.Bottom));
                    return;
                }
                RaiseCommand(c.Id, true);
                return;
            }
        }

        void RaiseCommand(int id, bool toggle)
        {
            var e = new CommandUIEventArgs(id);
            // A built-in command id only raises InternalCommand here; the stub performs none of
            // the built-in actions that ChartFX carries out for its own commands.
            if (Enum.IsDefined(typeof(CommandId), id)) { InternalCommand?.Invoke(this, e); return; }
            if (toggle) Commands[id].Checked = !Commands[id].Checked;
            UserCommand?.Invoke(this, e);
        }

        #endregion

        #region Painting

        protected override void Dispose(bool disposing)
        {
            if (disposing) { repaint.Dispose(); toolTip.Dispose(); }
            base.Dispose(disposing);
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            painted = version;
            try
            {
                Draw(pe);
            }
            catch (Exception e) when (e is InvalidOperationException || e is ArgumentException || e is IndexOutOfRangeException)
            {
                // The plots also change what a chart holds from data threads; a paint that met such a
                // change is done again at the next repaint tick.
                painted = -1;
            }
        }

        void Draw(PaintEventArgs pe)
        {
            Graphics g = pe.Graphics;
            Arrange();
            background?.Draw(g, ClientRectangle);
            g.SmoothingMode = Antialiasing ? SmoothingMode.AntiAlias : SmoothingMode.Default;
            if (ToolBar.Visible) DrawToolBar(g);
            foreach (var t in titleRects) DrawTitle(g, t.Key, t.Value);

            foreach (Pane pane in VisiblePanes())
            {
                Rectangle pr = PaneRect(pane);
                if (plotAreaBackground != null) plotAreaBackground.Draw(g, pr);
                else if (plotAreaColor.A > 0) using (var b = new SolidBrush(plotAreaColor)) g.FillRectangle(b, pr);
                g.SetClip(pr);
                foreach (AxisSection s in AxisX.Sections) FillSection(g, AxisX, s, pr);
                foreach (Axis a in pane.Axes) foreach (AxisSection s in a.Sections) FillSection(g, a, s, pr);
                DrawGrid(g, AxisX, pr);
                foreach (Axis a in pane.Axes) DrawGrid(g, a, pr);
                g.ResetClip();
            }

            var order = new List<int>();
            for (int s = 0; s < Data.Series; s++) if (!frontSeries.Contains(s)) order.Add(s);
            foreach (int s in frontSeries) if (s < Data.Series) order.Add(s);
            foreach (int s in order) DrawSeries(g, s);

            foreach (Pane pane in VisiblePanes())
            {
                Rectangle pr = PaneRect(pane);
                foreach (Axis a in pane.Axes)
                    foreach (CustomGridLine l in a.CustomGridLines) DrawCustomLine(g, a, l, pr);
            }
            foreach (CustomGridLine l in AxisX.CustomGridLines) DrawCustomLine(g, AxisX, l, plot);

            foreach (var band in axisBands) DrawAxis(g, band.Value, band.Key);

            foreach (object ext in Extensions)
                if (ext is Annotations a) a.Draw(g, this);

            if (border != null && border.Type != SimpleBorderType.None && border.Color.A > 0)
                using (var p = new Pen(border.Color)) g.DrawRectangle(p, 0, 0, Width - 1, Height - 1);
            base.OnPaint(pe);
        }

        /// <summary>Places the toolbar's buttons (a separator as id -1) in rows of ToolBar.Height
        /// across the width, a button that does not fit starting the next row; gives the bottom.</summary>
        int LayOutToolBar(Rectangle area)
        {
            toolbarButtons.Clear();
            int x = area.Left + 2, top = area.Top, size = Math.Max(16, ToolBar.Height - 4);
            for (int i = 0; i < ToolBar.Length; i++)
            {
                int id = ToolBar[i].CommandId;
                Command c = id == -1 ? null : Commands[id];
                if (id != -1 && c == null) continue;
                Image img = c != null && c.ImageIndex >= 0 && c.ImageIndex < Commands.Images.Count ? Commands.Images[c.ImageIndex] : null;
                int w = c == null ? 6 : img != null ? size : Math.Max(size, TextRenderer.MeasureText(c.Text, Font).Width + 6);
                if (c != null && c.SubCommands.Count > 0) w += 8;
                if (x + w > area.Right - 2 && x > area.Left + 2) { x = area.Left + 2; top += ToolBar.Height; }
                toolbarButtons.Add(new KeyValuePair<Rectangle, int>(new Rectangle(x, top + 2, w, size), id));
                x += w + 2;
            }
            return top + ToolBar.Height;
        }

        void DrawToolBar(Graphics g)
        {
            using (var b = new SolidBrush(SystemColors.Control)) g.FillRectangle(b, toolbarRect);
            int size = Math.Max(16, ToolBar.Height - 4);
            foreach (var button in toolbarButtons)
            {
                Rectangle r = button.Key;
                if (button.Value == -1) { g.DrawLine(SystemPens.ControlDark, r.Left + 3, r.Top + 1, r.Left + 3, r.Bottom - 1); continue; }
                Command c = Commands[button.Value];
                Image img = c.ImageIndex >= 0 && c.ImageIndex < Commands.Images.Count ? Commands.Images[c.ImageIndex] : null;
                if (c.Checked) g.FillRectangle(SystemBrushes.ControlLight, r);
                g.DrawRectangle(c.Checked ? SystemPens.ControlDarkDark : SystemPens.ControlDark, r);
                if (img != null) g.DrawImage(img, new Rectangle(r.Left + 2, r.Top + 2, size - 4, size - 4));
                else TextRenderer.DrawText(g, c.Text, Font, new Rectangle(r.Left, r.Top, r.Width - (c.SubCommands.Count > 0 ? 8 : 0), r.Height),
                    c.Enabled ? SystemColors.ControlText : SystemColors.GrayText, TextFormatFlags.VerticalCenter | TextFormatFlags.HorizontalCenter);
                if (c.SubCommands.Count > 0)
                    g.FillPolygon(SystemBrushes.ControlText, new[] { new Point(r.Right - 7, r.Top + size / 2 - 1), new Point(r.Right - 2, r.Top + size / 2 - 1), new Point(r.Right - 5, r.Top + size / 2 + 2) });
            }
        }

        void DrawTitle(Graphics g, Rectangle r, TitleDockable t)
        {
            using (var b = new SolidBrush(t.TextColor))
            using (var f = new StringFormat { Alignment = t.Alignment, LineAlignment = t.LineAlignment })
                g.DrawString(t.Text, t.Font ?? Font, b, r, f);
        }

        static void FillSection(Graphics g, Axis a, AxisSection s, Rectangle pr)
        {
            if (!s.Visible || s.BackColor.IsEmpty || s.BackColor.A == 0) return;
            int p1 = a.ValueToPixel(s.From), p2 = a.ValueToPixel(s.To);
            Rectangle r = a.Horizontal ? Rectangle.FromLTRB(Math.Min(p1, p2), pr.Top, Math.Max(p1, p2), pr.Bottom)
                                       : Rectangle.FromLTRB(pr.Left, Math.Min(p1, p2), pr.Right, Math.Max(p1, p2));
            using (var b = new SolidBrush(s.BackColor)) g.FillRectangle(b, r);
        }

        void DrawGrid(Graphics g, Axis a, Rectangle pr)
        {
            if (!a.Visible || !a.Grids.Major.Visible) return;
            using (Pen p = a.Grids.Major.MakePen(Color.FromArgb(90, Color.Gray)))
                foreach (var t in a.Ticks(a.Horizontal ? pr.Width : pr.Height))
                {
                    int px = a.ValueToPixel(t.Key);
                    if (a.Horizontal) g.DrawLine(p, px, pr.Top, px, pr.Bottom);
                    else g.DrawLine(p, pr.Left, px, pr.Right, px);
                }
        }

        void DrawSeries(Graphics g, int s)
        {
            SeriesAttributes sa = Series[s];
            if (!sa.Visible) return;
            Axis ax = sa.AxisX, ay = sa.AxisY;
            Rectangle pr = PaneRect(sa.Pane);
            g.SetClip(pr);
            bool lines = sa.Gallery != Gallery.Scatter, perPoint = Points.Any(s);
            Color seriesColor = sa.Color;
            var run = new List<Point>();
            Color runColor = seriesColor;
            void Flush()
            {
                if (run.Count > 1 && lines && runColor.A > 0)
                    using (Pen p = sa.Line.MakePen(runColor)) { p.Color = runColor; g.DrawLines(p, run.ToArray()); }
                run.Clear();
            }
            int n = Data.Points, step = Math.Max(1, sa.MarkerStep);
            var marks = new List<KeyValuePair<Point, PointAttributes>>();
            bool labels = sa.PointLabels.Visible || perPoint;
            for (int p = 0; p < n; p++)
            {
                double xv = Data.X[s, p], yv = Data.Y[s, p];
                if (!Shown(xv) || !Shown(yv)) { Flush(); continue; }
                var pt = new Point(ax.ValueToPixel(xv), ay.ValueToPixel(yv));
                PointAttributes pa = perPoint ? Points.Find(s, p) : null;
                Color c = pa == null || pa.Color.IsEmpty ? seriesColor : pa.Color;
                // The segment reaching a point takes that point's colour.
                if (c != runColor && run.Count > 0) { Point last = run[run.Count - 1]; Flush(); run.Add(last); }
                runColor = c;
                run.Add(pt);
                if (p % step == 0) marks.Add(new KeyValuePair<Point, PointAttributes>(pt, (PointAttributes)pa ?? sa));
                if (labels && (pa ?? (PointAttributes)sa).PointLabels.Visible) DrawPointLabel(g, s, p, yv, pt, pa ?? sa, ay);
            }
            Flush();
            foreach (var m in marks) DrawMarker(g, m.Key, m.Value, seriesColor);
            g.ResetClip();
        }

        static void DrawMarker(Graphics g, Point pt, PointAttributes a, Color seriesColor)
        {
            int size = a.MarkerSize;
            if (a.MarkerShape == MarkerShape.None || size <= 0) return;
            Color c = a.Color.IsEmpty ? seriesColor : a.Color;
            var r = new Rectangle(pt.X - size, pt.Y - size, size * 2, size * 2);
            using (var b = new SolidBrush(c))
            {
                switch (a.MarkerShape)
                {
                    case MarkerShape.Circle: if (c.A > 0) g.FillEllipse(b, r); break;
                    case MarkerShape.Rhombus: g.FillPolygon(b, new[] { new Point(pt.X, r.Top), new Point(r.Right, pt.Y), new Point(pt.X, r.Bottom), new Point(r.Left, pt.Y) }); break;
                    case MarkerShape.Cross: using (var p = new Pen(c)) { g.DrawLine(p, r.Left, r.Top, r.Right, r.Bottom); g.DrawLine(p, r.Left, r.Bottom, r.Right, r.Top); } break;
                    default: if (c.A > 0) g.FillRectangle(b, r); break;
                }
            }
            if (a.Border.Visible)
                using (Pen p = a.Border.MakePen(c))
                {
                    if (a.MarkerShape == MarkerShape.Circle) g.DrawEllipse(p, r); else g.DrawRectangle(p, r);
                }
        }

        void DrawPointLabel(Graphics g, int s, int p, double y, Point pt, PointAttributes a, Axis ay)
        {
            // A non-empty Format is drawn as literal text in this stub, unlike ChartFX, which
            // expands the placeholders in the format with the point's values.
            string text = !string.IsNullOrEmpty(a.PointLabels.Format) ? a.PointLabels.Format : y.ToString("G4");
            if (GetPointLabel != null)
            {
                var e = new PointLabelEventArgs(s, p, text, ay);
                GetPointLabel(this, e);
                text = e.Text;
            }
            if (string.IsNullOrEmpty(text)) return;
            Size size = TextRenderer.MeasureText(text, a.PointLabels.Font ?? Font);
            int x = pt.X + a.PointLabels.Offset.X + (a.PointLabels.Alignment == StringAlignment.Near ? 0 : a.PointLabels.Alignment == StringAlignment.Center ? -size.Width / 2 : -size.Width);
            TextRenderer.DrawText(g, text, a.PointLabels.Font ?? Font, new Point(x, pt.Y + a.PointLabels.Offset.Y - size.Height - 2), a.PointLabels.TextColor);
        }

        void DrawCustomLine(Graphics g, Axis a, CustomGridLine l, Rectangle pr)
        {
            int px = a.ValueToPixel(l.Value);
            if (a.Horizontal ? px < plot.Left || px > plot.Right : px < pr.Top || px > pr.Bottom) return;
            Color c = l.Color.IsEmpty ? Color.Red : l.Color;
            if (l.ShowLine)
                using (Pen p = l.MakePen(c))
                {
                    p.StartCap = l.StartCap; p.EndCap = l.EndCap;
                    if (a.Horizontal) g.DrawLine(p, px, pr.Top, px, pr.Bottom); else g.DrawLine(p, pr.Left, px, pr.Right, px);
                }
            if (!l.ShowText || string.IsNullOrEmpty(l.Text)) return;
            Font f = l.Font ?? Font;
            Size size = TextRenderer.MeasureText(l.Text, f);
            Color tc = l.TextColor.IsEmpty ? c : l.TextColor;
            Point at = a.Horizontal ? new Point(px - size.Width / 2, l.OutsideText ? pr.Top - size.Height : pr.Top)
                                    : new Point(l.OutsideText ? pr.Right + 2 : pr.Right - size.Width, px - size.Height / 2);
            TextRenderer.DrawText(g, l.Text, f, at, tc);
        }

        void DrawAxis(Graphics g, Axis a, Rectangle band)
        {
            if (a.Notify) GetAxisLabel?.Invoke(this, new AxisLabelEventArgs(a));
            bool right = !a.Horizontal && band.Left >= plot.Right;
            Color c = a.Line.Color.IsEmpty ? ForeColor : a.Line.Color;
            using (var p = new Pen(c))
            using (var b = new SolidBrush(c))
            {
                int edge = a.Horizontal ? band.Top : right ? band.Left : band.Right;
                if ((a.Style & AxisStyles.Line) != 0)
                {
                    if (a.Horizontal) g.DrawLine(p, band.Left, edge, band.Right, edge); else g.DrawLine(p, edge, band.Top, edge, band.Bottom);
                }
                foreach (var t in a.Ticks(a.Horizontal ? band.Width : band.Height))
                {
                    int px = a.ValueToPixel(t.Key);
                    if (a.Grids.Major.TickMark != TickMark.None)
                    {
                        if (a.Horizontal) g.DrawLine(p, px, edge, px, edge + 4); else g.DrawLine(p, edge, px, right ? edge + 4 : edge - 4, px);
                    }
                    if ((a.Style & AxisStyles.Labels) == 0 || string.IsNullOrEmpty(t.Value)) continue;
                    Size size = TextRenderer.MeasureText(t.Value, Font);
                    Point at = a.Horizontal ? new Point(px - size.Width / 2, edge + 5)
                                            : new Point(right ? edge + 6 : edge - 6 - size.Width, px - size.Height / 2);
                    TextRenderer.DrawText(g, t.Value, Font, at, c);
                }
                if (string.IsNullOrEmpty(a.Title.Text)) return;
                if (a.Horizontal)
                    using (var f = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Far })
                        g.DrawString(a.Title.Text, Font, b, band, f);
                else
                {
                    SizeF size = g.MeasureString(a.Title.Text, Font);
                    GraphicsState state = g.Save();
                    g.TranslateTransform(right ? band.Right - Font.Height : band.Left, band.Top + (band.Height + size.Width) / 2);
                    g.RotateTransform(-90);
                    g.DrawString(a.Title.Text, Font, b, 0, 0);
                    g.Restore(state);
                }
            }
        }

        #endregion
    }
}
