/*
 * Drives a chart as an XY plot whose data source alternates Y and X fields, with a performance
 * background painted from polygons in the settings. Init clears state, selects lines and adds the
 * annotation extensions. LoadSetup applies each Y axis, the horizontal axis, labels, curves and
 * grid, and then builds the background. The background polygons are converted to pixels using the
 * current axis limits, so CreateBitmapBackground only lines up when it runs after the axes are
 * set, which is why it is LoadSetup's last step.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using ChartFX.WinForms;
using ChartFX.WinForms.Annotation;
using ChartFX.WinForms.Adornments;
using ChartFX.WinForms.DataProviders;

using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.DataModel;
using System.Drawing.Drawing2D;
using System.Linq;

namespace NorsaVex.Compass.Plot
{
    public class XY : ChartDriver
    {
        #region Constructors

        public XY(ChartFX.WinForms.Chart chart, PlotModel settings)
            : base(chart, settings)
        {
        }

        #endregion	// Constructors

        #region Public Methods

        public override void Init()
        {
            Reset();

            chart.Gallery = Gallery.Lines;
            chart.View3D.Enabled = false;
            chart.Antialiasing = true;
            ((ChartFX.WinForms.PointAttributes)chart.AllSeries).Border.Effect = BorderEffect.None;
            chart.Highlight.Enabled = false;

            // The base driver's curve and plot annotation sets are attached here, once per Init.
            chart.Extensions.Add(CurveAnnotations);
            chart.Extensions.Add(PlotAnnotations);
            SetGrid(false);
        }

        /// <summary>
        /// fieldCount is consumed in pairs. For example, 4 produces field0 as Y, field1 as X,
        /// field2 as Y and field3 as X, and each field starts with the placeholder values 0 to 5.
        /// </summary>
        protected override void InitData(int fieldCount)
        {
            // The flag is OR'ed on, so the data source's other style flags are kept.
            chart.DataSourceSettings.Style |= DataSourceStyles.AddToUserDefinedMembers;
            chart.DataSourceSettings.Fields.Clear();
            chart.DataSourceSettings.Fields.Clear();
            int k = 0;
            for (int i = 0; i < fieldCount; i += 2)
            {
                chart.DataSourceSettings.Fields.Add(new FieldMap("field" + k++, FieldUsage.YUserDefined));
                chart.DataSourceSettings.Fields.Add(new FieldMap("field" + k++, FieldUsage.X));
            }

            Object[] data = new Object[fieldCount];
            for (int i = 0; i < fieldCount; i += 2)
            {
                data[i] = new int[] { 0, 1, 2, 3, 4, 5 };
                data[i + 1] = new int[] { 0, 1, 2, 3, 4, 5 };
            }
            ListProvider list = new ListProvider(data);
            chart.DataSourceSettings.DataSource = list;
        }

        public override void LoadSetup()
        {
            // Without a setup the chart is left untouched.
            if (Setup == null)
                return;
            // Each Y axis description is applied to the chart axis it names as preferred.
            foreach (IYaxis iYAxis in Setup.yaxes)
            {
                SetYaxes(iYAxis, iYAxis.PreferedChartYaxis);
            }

            // Setup must be an XYChartSetup, or the cast throws.
            IYaxis yAxis = ((XYChartSetup)Setup).HorisontalAxis;
            // A NaN limit falls back to 1, and a label step of 0 or NaN becomes 1.
            chart.AxisX.Max = Double.IsNaN(yAxis.Size.Max) ? 1 : yAxis.Size.Max;
            chart.AxisX.Min = Double.IsNaN(yAxis.Size.Min) ? 1 : yAxis.Size.Min;
            chart.AxisX.Position = AxisPosition.Near;
            chart.AxisX.LogBase = yAxis.Log ? 10 : 0;
            chart.AxisX.LabelValue = yAxis.LabelValue == 0 || double.IsNaN(yAxis.LabelValue) ? 1 : yAxis.LabelValue;
            chart.AxisX.Title.Text = yAxis.CaptionText;
            chart.AxisX.Labels.Clear();
            chart.AxisX.Visible = true;

            AddxLabels(yAxis);

            // Curves are styled after the axes, and the background comes last because its pixel
            // positions depend on the axis limits set above.
            SetCurves(Setup.Curves);
            SetGrid(Settings.ShowGrid);
            CreateBitmapBackground();
        }

        public void CreateBitmapBackground()
        {
            // The bitmap is drawn at chart size, since region pixels come from axis positions, and
            // is then cut to the plot area.
            Bitmap chartBitmap = GetBitmap(this.chart.Size);
            // Min and Max are taken below because the pixel for an axis minimum can lie right of,
            // or below, the pixel for its maximum.
            float x1 = chart.AxisX.ValueToPixel(chart.AxisX.Min);
            float x2 = chart.AxisX.ValueToPixel(chart.AxisX.Max);
            float y1 = chart.AxisY.ValueToPixel(chart.AxisY.Min);
            float y2 = chart.AxisY.ValueToPixel(chart.AxisY.Max);
            RectangleF plotArea = RectangleF.FromLTRB(Math.Min(x1, x2), Math.Min(y1, y2), Math.Max(x1, x2), Math.Max(y1, y2));
            // An empty plot area (equal axis limits, no room yet) keeps the chart-sized bitmap.
            plotArea.Intersect(new RectangleF(PointF.Empty, chartBitmap.Size));
            Bitmap background = chartBitmap;
            if (plotArea.Width >= 1 && plotArea.Height >= 1)
            {
                // The crop replaces the chart-sized bitmap, which is disposed only in that case.
                background = chartBitmap.Clone(plotArea, chartBitmap.PixelFormat);
                chartBitmap.Dispose();
            }
            ChartFX.WinForms.Adornments.ImageBackground adornment = new ChartFX.WinForms.Adornments.ImageBackground()
                                                                    {
                                                                        Image = background
                                                                    };
            adornment.Image = background;
            // Zoom stretches the cropped image over the plot area, with black behind it.
            adornment.Mode = ChartFX.WinForms.Adornments.ImageMode.Zoom;
            adornment.BackColor = Color.Black;
            chart.PlotAreaBackground = adornment;
            chart.PlotAreaColor = Color.Transparent;
        }

        /// <summary>
        /// Paints an opaque background colour, then fills every area of every map as a polygon
        /// using the area's own Transparency as alpha. Later areas paint over earlier ones, and
        /// Winding fill also covers self-overlapping parts.
        /// </summary>
        public Bitmap GetBitmap(Size size)
        {
            Bitmap parentBitmap = new Bitmap(size.Width, size.Height);
            Graphics g = Graphics.FromImage(parentBitmap);
            g.Clear(Color.FromArgb(255, GlobalSettings.XplorerBackGround));
            foreach (PerformanceBackgroundMap map in Settings.PerfBackground)
            {
                foreach (BackgroundArea backgroundArea in map.Background)
                {
                    Brush brush = new SolidBrush(Color.FromArgb(backgroundArea.Transparency, ColorObject.GetColor(backgroundArea.BackgroundColor)));
                    g.FillPolygon(brush, ConvertToPixelValues(backgroundArea.Points), System.Drawing.Drawing2D.FillMode.Winding);
                }
            }
            return parentBitmap;
        }

        /// <summary>
        /// Converts BaselinePoint data coordinates to pixels using the current axis mapping; any
        /// other element type throws in the cast.
        /// </summary>
        private PointF[] ConvertToPixelValues(System.Collections.ArrayList points)
        {
            List<PointF> listAux = new List<PointF>();
            foreach (BaselinePoint point in points)
            {
                listAux.Add(new PointF(chart.AxisX.ValueToPixel(point.X), chart.AxisY.ValueToPixel(point.Y)));
            }
            return points.Cast<BaselinePoint>().Select(point => new PointF(chart.AxisX.ValueToPixel(point.X), chart.AxisY.ValueToPixel(point.Y))).ToArray();
        }

        public override void SetCurves(List<ICurve> curves)
        {
            foreach (ICurve curveSource in curves)
            {
                // The check runs on each pass; with 3 curves and 3 or fewer series, InitData(6)
                // builds three Y/X field pairs.
                if (chart.Series.Count <= curves.Count)
                    InitData(curves.Count * 2);

                chart.Series[curveSource.Setup.curveindex].Line.Style = curveSource.Setup.linestyle;
                chart.Series[curveSource.Setup.curveindex].Line.Width = curveSource.Setup.lineWidth;
                chart.Series[curveSource.Setup.curveindex].Visible = true;
                chart.Series[curveSource.Setup.curveindex].Border.Effect = BorderEffect.Frame3d;
                chart.Series[curveSource.Setup.curveindex].Border.Color = curveSource.Setup.color;
                chart.Series[curveSource.Setup.curveindex].Color = curveSource.Setup.color;
                chart.Series[curveSource.Setup.curveindex].FillMode = ChartFX.WinForms.FillMode.Solid;
                chart.Series[curveSource.Setup.curveindex].AlternateColor = Color.Transparent;
                // Curve 0 takes the performance marker shape and size from the settings and
                // follows XYPlotMode. Other curves use rhombus markers at their own marker size
                // and are drawn as lines.
                chart.Series[curveSource.Setup.curveindex].MarkerShape = curveSource.Setup.curveindex == 0 ? (MarkerShape)Settings.PerfMarker.Marker : MarkerShape.Rhombus;
                chart.Series[curveSource.Setup.curveindex].MarkerSize = curveSource.Setup.curveindex == 0 ? Settings.PerfMarker.Size : curveSource.Setup.marker;
                chart.Series[curveSource.Setup.curveindex].Gallery = curveSource.Setup.curveindex == 0
                                                                        ? (Settings.XYPlotMode == PlotModel.XYPlotModes.Scatter ? Gallery.Scatter : Gallery.Lines)
                                                                        : Gallery.Lines;
                // Every series is bound to the main Y axis, unlike the per-curve axes in
                // LoadSetup's SetYaxes calls.
                chart.Series[curveSource.Setup.curveindex].AxisY = chart.AxisY;
            }
        }

        #endregion	// Public Methods

    }

}
