/*
 * Simple containers and constants for plot setup: event arguments carrying an update mode, pane
 * ranges tied to a y axis, series and constant-line appearance, title layout, cursor name keys and
 * a minimum RPM. The classes only hold public fields, and their constructors set values or
 * defaults.
 */
using System.Drawing.Drawing2D;
using System.Collections;
using System.Drawing;

namespace NorsaVex.Compass.Plot
{
    /// <summary>
    /// Classes used as event parameters.
    /// </summary>
    public class DisplayUpdateArgs
    {
        /// <summary>
        /// Update mode passed with a display update event.
        /// </summary>
        public PlotDataUpdateMode mode;

        public DisplayUpdateArgs(PlotDataUpdateMode mode)
        {
            this.mode = mode;
        }
    }

    /// <summary>
    /// Container for the start and end offset of each y axis and the yaxis itself.
    /// </summary>
    public class PaneSetting
    {
        /// <summary>
        /// Start and end offsets of the pane, as passed to the constructor.
        /// </summary>
        public int start;
        public int end;
        public IYaxis yaxis;
        public IList labels;
        public int paneIndex;

        public PaneSetting(int index, int endindex, IYaxis yaxis)
        {
            start = index;
            end = endindex;
            this.yaxis = yaxis;
            // Labels and paneIndex are read from the y axis once, at construction; a null yaxis
            // throws here.
            this.labels = yaxis.Labels;
            paneIndex = yaxis.DisplayNumber;
        }
    }

    /// <summary>
    /// Contains all possible settings of a plot serie
    /// </summary>
    public class PlotSerieSettingEx
    {
        public Color color;
        public int yaxis;
        /// <summary>
        /// Series are visible unless set otherwise; Border and markerShape keep their type defaults
        /// in every constructor.
        /// </summary>
        public bool visible = true;
        public int curveindex;
        public short lineWidth;
        public short Border;
        public ChartFX.WinForms.Gallery gallery;
        public DashStyle linestyle;
        public short marker;
        public ChartFX.WinForms.MarkerShape markerShape;

        /// <summary>
        /// Default series: line gallery, width 1, solid line, marker 0.
        /// </summary>
        public PlotSerieSettingEx(Color color, int yaxis)
        {
            this.color = color;
            this.yaxis = yaxis;
            this.gallery = ChartFX.WinForms.Gallery.Lines;
            this.lineWidth = 1;
            this.linestyle = DashStyle.Solid;
            this.marker = 0;
        }

        /// <summary>
        /// Same defaults, but with the given chart gallery.
        /// </summary>
        public PlotSerieSettingEx(Color color, int yaxis, ChartFX.WinForms.Gallery gallery)
        {
            this.color = color;
            this.yaxis = yaxis;
            this.gallery = gallery;
            this.lineWidth = 1;
            this.linestyle = DashStyle.Solid;
            this.marker = 0;
        }

        /// <summary>
        /// Same defaults as a line series, but with the given marker value.
        /// </summary>
        public PlotSerieSettingEx(Color color, int yaxis, short marker)
        {
            this.color = color;
            this.yaxis = yaxis;
            this.gallery = ChartFX.WinForms.Gallery.Lines;
            this.lineWidth = 1;
            this.linestyle = DashStyle.Solid;
            this.marker = marker;
        }
    }

    public class ConstantYLineSetting
    {
        public Color Color;
        public short LineWidth;
        public double Value;
        public int AxisIndex;
        public int PaneIndex;
        /// <summary>
        /// Marks whether the constant line is drawn vertically instead of horizontally.
        /// </summary>
        public bool Vertical;

        public ConstantYLineSetting(int axis, int pane, bool vertical, Color color, double value)
        {
            Color = color;
            Value = value;
            // Width is always set to 1 here; callers change the field for thicker lines.
            LineWidth = 1;
            AxisIndex = axis;
            PaneIndex = pane;
            Vertical = vertical;
        }
    }

    /// <summary>
    /// Container for a title info
    /// </summary>
    public class TitleSettings
    {
        public Font Font;
        public Color Color;
        public ChartFX.WinForms.DockArea DockArea;
        /// <summary>
        /// Separate alignments for the title block and for its text, both passed in unchanged.
        /// </summary>
        public StringAlignment Titlealignment;
        public StringAlignment Stringalignment;

        public TitleSettings(Font font, Color color, ChartFX.WinForms.DockArea dockArea, StringAlignment titleAlignment, StringAlignment stringAlignment)
        {
            Color = color;
            Font = font;
            DockArea = dockArea;
            Titlealignment = titleAlignment;
            Stringalignment = stringAlignment;
        }
    }

    /// <summary>
    /// Names of all provided cursors
    /// </summary>
    public class CursorNames
    {
        /// <summary>
        /// String keys that identify each cursor type.
        /// </summary>
        public static readonly string SingleCursorName = "single";

        public static readonly string HarmocursorName = "harmo";

        public static readonly string LimitcursorName = "limit";

        public static readonly string SidebandcursorName = "sideband";

        public static readonly string DeltadiffcursorName = "deltadiff";

        public static readonly string Cursor3DWaterName = "cursor3DWater";

        public static readonly string TrendcursorName = "trendcursor";

        public static readonly string CutcursorName = "zcut";
    }

    /// <summary>
    /// Various constants
    /// </summary>
    public class PlotConstants
    {
        /// <summary>
        /// Minimum valid RPM
        /// </summary>
        public static readonly float MinDisplayableRPM = 1;
    }
}
