/*
 * Drives a ChartFX chart as a flat XY plot drawn over an image background loaded from an embedded
 * resource. The constructor loads the default background, and Init turns off 3D, grid and
 * highlighting and builds two value fields. LoadSetup copies the horizontal axis settings of an
 * XYChartSetup onto the X axis. SetCurves grows the data fields when needed and styles each
 * curve's series; only the first series is drawn as a line or curve, and the rest as pies.
 * LoadPlotAreaBackground remembers the last resource name, so asking for the same one again does
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using ChartFX.WinForms;
using ChartFX.WinForms.Adornments;

using NorsaVex.Compass.DataModel.Plot;
using System.Reflection;
using System.IO;

namespace NorsaVex.Compass.Plot
{
    public class Vector : ChartDriver
    {
        protected static log4net.ILog Log = log4net.LogManager.GetLogger(typeof (Vector));

        public Vector(ChartFX.WinForms.Chart chart, PlotModel settings) : base(chart, settings)
        {
            // Starting from an empty name lets the first LoadPlotAreaBackground call pass its
            // same-name check.
            currentPlotAreaBackground = string.Empty;
            LoadPlotAreaBackground("NorsaVex.Compass.Plot.Images.vectorPlotBackgroundPhaseRef0.png");
        }

        private string currentPlotAreaBackground;

        public override void
            Init()
        {
            base.Init();
            chart.PlotAreaColor = Color.Transparent;
            chart.View3D.Enabled = false;
            chart.Antialiasing = true;
            chart.AllSeries.Border.Effect = BorderEffect.None;
            chart.Highlight.Enabled = false;
            SetGrid(false);
            InitData(2);
        }

        public void LoadPlotAreaBackground(string resourceName)
        {
            // A repeated resource name returns at once, so the image is not loaded again.
            if (currentPlotAreaBackground == resourceName)
                return;

            Log.Debug("LoadPlotAreaBackground('" + resourceName + "')");

            ImageBackground image = new ImageBackground();
            Stream resourceFileStream;
            resourceFileStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
            // If the resource is not found, the stream is null; the background is still applied
            // with only its back color, and the name is still recorded.
            if (resourceFileStream != null)
                image.Image = Image.FromStream(resourceFileStream);
            image.Mode = ImageMode.Normal;
            image.BackColor = GlobalSettings.XplorerBackGround;
            chart.PlotAreaBackground = image;

            currentPlotAreaBackground = resourceName;
        }

        public override void
            LoadSetup()
        {
            base.LoadSetup();

            // Setup must be an XYChartSetup; any other type throws InvalidCastException here.
            XYChartSetup plotsetup = (XYChartSetup) Setup;

            var axis = plotsetup.HorisontalAxis;
            if (axis != null)
            {
                // NaN limits fall back to 1, and a LabelValue of 0 or NaN falls back to 1.0.
                // LogBase 0 gives a linear axis when Log is off.
                chart.AxisX.Max = Double.IsNaN(axis.Size.Max) ? 1 : axis.Size.Max;
                chart.AxisX.Min = Double.IsNaN(axis.Size.Min) ? 1 : axis.Size.Min;
                chart.AxisX.Position = AxisPosition.Standard;
                chart.AxisX.LogBase = axis.Log ? 10 : 0;
                chart.AxisX.LabelValue = axis.LabelValue == 0.0 || Double.IsNaN(axis.LabelValue) ? 1.0 : axis.LabelValue;
                chart.AxisX.DataFormat.Decimals = axis.Format;
                chart.AxisX.LabelsFormat.Decimals = axis.Format;
                chart.AxisX.Title.Text = axis.CaptionText;
                chart.AxisX.Labels.Clear();

                SetGrid(false);

                // The X axis style is replaced outright, while the Y axis keeps its current style
                // flags and only gains minor ticks.
                chart.AxisX.Style = AxisStyles.Line | AxisStyles.Labels | AxisStyles.MinorTicks;
                chart.AxisY.Style = chart.AxisY.Style | AxisStyles.MinorTicks;
            }
        }

        protected override void InitData(int n)
        {
            // Adds the AddPointsOnly flag to the existing style, then rebuilds the field map as x
            // for the X value followed by val0 to val(n-1). For n = 2 the fields are x, val0 and
            // val1, and the list source holds two one-element int arrays.
            chart.DataSourceSettings.Style = chart.DataSourceSettings.Style | DataSourceStyles.AddPointsOnly;
            chart.DataSourceSettings.Fields.Clear();
            // Основной параметр.
            chart.DataSourceSettings.Fields.Add(new FieldMap("x", FieldUsage.XValue));
            for (int i = 0; i < n; i++)
                chart.DataSourceSettings.Fields.Add(new FieldMap("val" + i, FieldUsage.Value));

            object[] points = new object[n];
            for (int i = 0; i < n; i++)
                points[i] = new int[1];
            var ds = new ChartFX.WinForms.DataProviders.ListProvider(points);
            chart.DataSourceSettings.DataSource = ds;
        }

        public override void
            SetCurves(List<ICurve> curves)
        {
            foreach (ICurve curve in curves)
            {
                // Compares the series count with the number of curves and, when it is not larger,
                // asks for twice as many; with 3 curves and 2 series, InitData(6) is called. The
                // test runs again on each pass of the loop.
                if (chart.Series.Count <= curves.Count)
                {
                    InitData(curves.Count*2);
                }
                chart.Series[curve.Setup.curveindex].Line.Style = curve.Setup.linestyle;
                chart.Series[curve.Setup.curveindex].Line.Width = curve.Setup.lineWidth;
                chart.Series[curve.Setup.curveindex].Visible = true;
                chart.Series[curve.Setup.curveindex].Border.Effect = BorderEffect.Outline;
                chart.Series[curve.Setup.curveindex].Border.Color = curve.Setup.color;
                chart.Series[curve.Setup.curveindex].Color = curve.Setup.color;
                chart.Series[curve.Setup.curveindex].FillMode = FillMode.Solid;
                chart.Series[curve.Setup.curveindex].AlternateColor = Color.Transparent;
                chart.Series[curve.Setup.curveindex].MarkerShape = MarkerShape.Circle;
                chart.Series[curve.Setup.curveindex].MarkerSize = curve.Setup.marker;
                // Only curveindex 0 can be a line. In Normal XY mode it is a Curve for
                // SplineClassic or SplineSimple smoothing and Lines otherwise. In other modes, and
                // for every other index, the series is drawn as Pies.
                chart.Series[curve.Setup.curveindex].Gallery = curve.Setup.curveindex == 0
                                                                   ? Settings.XYPlotMode ==
                                                                     PlotModel.XYPlotModes.Normal
                                                                         ? Settings.Smooth ==
                                                                           PlotModel.SmoothType.SplineClassic ||
                                                                           Settings.Smooth ==
                                                                           PlotModel.SmoothType.SplineSimple
                                                                               ? Gallery.Curve
                                                                               : Gallery.Lines
                                                                         : Gallery.Pies
                                                                   : Gallery.Pies;
                // Every curve is bound to the primary Y axis; the curve's yaxis setting is not
                // read here.
                chart.Series[curve.Setup.curveindex].AxisY = chart.AxisY;
            }
        }
    }
}
