using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace NorsaVex.Compass
{
    /// <summary>
    /// The DockPanel's theme. DockPanelSuite 3.x needs a theme before a window shows, and its own
    /// DefaultTheme is internal (DockContent.Show refuses it), so this theme reuses the library's own
    /// default parts: its skin, palette, image and painting services and the factories of its
    /// default theme. Only the tab strip and the pane caption are drawn here: the library's defaults
    /// for them are zero high and draw nothing, which would leave the sheets without tabs. The
    /// library's auto-hide strip covers the whole panel (Windows cuts it to the edges with a region,
    /// Mono does not), so it is kept behind the docked windows.
    /// </summary>
    public class PlainDockTheme : ThemeBase
    {
        public PlainDockTheme()
        {
            var lib = (ThemeBase)Activator.CreateInstance(typeof(DockPanel).Assembly.GetType("WeifenLuo.WinFormsUI.Docking.DefaultTheme"), true);
            Skin = lib.Skin;
            ColorPalette = lib.ColorPalette;
            ImageService = lib.ImageService;
            PaintingService = lib.PaintingService;
            var e = lib.Extender;
            Extender.AutoHideStripFactory = new BackAutoHideStripFactory(e.AutoHideStripFactory);
            Extender.AutoHideWindowFactory = e.AutoHideWindowFactory;
            Extender.DockIndicatorFactory = e.DockIndicatorFactory;
            Extender.DockOutlineFactory = e.DockOutlineFactory;
            Extender.DockPaneCaptionFactory = new CaptionFactory();
            Extender.DockPaneSplitterControlFactory = e.DockPaneSplitterControlFactory;
            Extender.DockPaneStripFactory = new TabStripFactory();
            Extender.DockWindowFactory = e.DockWindowFactory;
            Extender.PaneIndicatorFactory = e.PaneIndicatorFactory;
            Extender.PanelIndicatorFactory = e.PanelIndicatorFactory;
            Extender.WindowSplitterControlFactory = e.WindowSplitterControlFactory;
        }

        private class BackAutoHideStripFactory : DockPanelExtender.IAutoHideStripFactory
        {
            private readonly DockPanelExtender.IAutoHideStripFactory library;

            public BackAutoHideStripFactory(DockPanelExtender.IAutoHideStripFactory library)
            {
                this.library = library;
            }

            public AutoHideStripBase CreateAutoHideStrip(DockPanel panel)
            {
                AutoHideStripBase strip = library.CreateAutoHideStrip(panel);
                panel.ControlAdded += delegate { strip.SendToBack(); };
                strip.ParentChanged += delegate { strip.SendToBack(); };
                return strip;
            }
        }

        private class TabStripFactory : DockPanelExtender.IDockPaneStripFactory
        {
            public DockPaneStripBase CreateDockPaneStrip(DockPane pane)
            {
                return new TabStrip(pane);
            }
        }

        private class CaptionFactory : DockPanelExtender.IDockPaneCaptionFactory
        {
            public DockPaneCaptionBase CreateDockPaneCaption(DockPane pane)
            {
                return new Caption(pane);
            }
        }

        /// <summary>One plain tab per content, left to right; a click selects it (DockPaneStripBase).</summary>
        private class TabStrip : DockPaneStripBase
        {
            public TabStrip(DockPane pane) : base(pane)
            {
            }

            protected override int MeasureHeight()
            {
                // A tool window pane shows its tabs only when it holds more than one window.
                if (Appearance == DockPane.AppearanceStyle.ToolWindow && Tabs.Count <= 1)
                    return 0;
                return Font.Height + 8;
            }

            protected override void EnsureTabVisible(IDockContent content)
            {
            }

            protected override int HitTest(Point point)
            {
                for (int i = 0; i < Tabs.Count; i++)
                {
                    if (GetTabBounds(Tabs[i]).Contains(point))
                        return i;
                }
                return -1;
            }

            public override GraphicsPath GetOutline(int index)
            {
                var path = new GraphicsPath();
                path.AddRectangle(RectangleToScreen(GetTabBounds(Tabs[index])));
                return path;
            }

            protected override Rectangle GetTabBounds(Tab tab)
            {
                int x = 0;
                foreach (Tab t in Tabs)
                {
                    int width = TextRenderer.MeasureText(t.Content.DockHandler.TabText ?? string.Empty, Font).Width + 16;
                    if (t == tab)
                        return new Rectangle(x, 0, width, Height);
                    x += width;
                }
                return Rectangle.Empty;
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                foreach (Tab tab in Tabs)
                {
                    Rectangle bounds = GetTabBounds(tab);
                    if (tab.Content == DockPane.ActiveContent)
                        e.Graphics.FillRectangle(SystemBrushes.Window, bounds);
                    e.Graphics.DrawRectangle(SystemPens.ControlDark, bounds.X, bounds.Y, bounds.Width - 1, bounds.Height - 1);
                    TextRenderer.DrawText(e.Graphics, tab.Content.DockHandler.TabText, Font, bounds, SystemColors.ControlText);
                }
            }

            protected override void OnRefreshChanges()
            {
                Invalidate();
            }
        }

        /// <summary>The title bar of a tool window pane.</summary>
        private class Caption : DockPaneCaptionBase
        {
            public Caption(DockPane pane) : base(pane)
            {
                SetStyle(ControlStyles.ResizeRedraw | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            }

            protected override int MeasureHeight()
            {
                return Font.Height + 6;
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                e.Graphics.FillRectangle(DockPane.IsActivated ? SystemBrushes.ActiveCaption : SystemBrushes.InactiveCaption, ClientRectangle);
                TextRenderer.DrawText(e.Graphics, DockPane.CaptionText, Font, ClientRectangle, SystemColors.ActiveCaptionText, TextFormatFlags.Left | TextFormatFlags.VerticalCenter);
            }

            protected override void OnRefreshChanges()
            {
                Invalidate();
            }
        }
    }
}
