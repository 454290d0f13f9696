/*
 * Draws a profile plot on a ChartFX chart and numbers the points of one pole series. Init calls
 * Reset, takes XAngle from the settings, hides the grid, builds placeholder data and strips the
 * axes through ClearAll. LoadSetup empties the chart before the base setup and strips the axes
 * again. When the series at PoleCurveSerie exists, it also subscribes Chart_GetPointLabel and
 * shows that series' labels. SetCurves styles series from each curve setup, PlotdataArray loads
 * alternating x and y arrays, and Chart_GetPointLabel uses PoleCount to place and thin the labels.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using ChartFX.WinForms;
using ChartFX.WinForms.DataProviders;
using log4net;
using NorsaVex.Compass.DataModel.Plot;

namespace NorsaVex.Compass.Plot
{
    public class Profile : Orbit
    {
        #region Статические поля

        /// <summary>
        /// Threshold and divisor for Chart_GetPointLabel: below this many poles, every point is
        /// numbered.
        /// </summary>
        private static int MaxShowLabels = 20;

        private static ILog log = LogManager.GetLogger(typeof(Profile));

        #endregion
        #region Публичные свойства

        // Последовательность графика в которую добавляются подписи точек
        public int PoleCurveSerie { get; set; }

        /// <summary>
        /// Number of pole points; Chart_GetPointLabel uses it to split labels left and right and to
        /// thin them.
        /// </summary>
        public int PoleCount { get; set; }

        #endregion

        public Profile(Chart chart, PlotModel settings)
            : base(chart, settings)
        {
        }
        public override void Init()
        {
            this.Reset();
            this.XAngle = this.Settings.XAngle;
          
            this.LoadBackgroundImage();
            this.chart.PlotAreaColor = Color.Transparent;
            this.chart.View3D.Enabled = false;
            this.chart.Antialiasing = false;

            this.chart.Highlight.Enabled = false;
            
            this.SetGrid(false);

            this.InitData(2);

            this.chart.AllSeries.Border.Effect = BorderEffect.None;

            // Runs after PlotAreaColor has been set to Transparent, so ClearAll makes the axis
            // lines transparent.
            this.ClearAll();
        }

        /// <summary>
        /// Strips both axes to a double line with ticks and an arrow, drops labels, titles and axis
        /// titles, and colors both axis lines like the plot area.
        /// </summary>
        private void ClearAll()
        {
            this.chart.AxisY.Style = AxisStyles.DoubleLine | AxisStyles.Tick | AxisStyles.Arrow;
            this.chart.AxisX.Style = AxisStyles.DoubleLine | AxisStyles.Tick | AxisStyles.Arrow;
            this.chart.AxisY.Labels.Clear();
            this.chart.AxisX.Labels.Clear();
            this.chart.Titles.Clear();
            this.chart.AxisY.Title.Text = String.Empty;
            this.chart.AxisX.Title.Text = String.Empty;
            this.chart.AxisY.Line.Color = this.chart.PlotAreaColor;
            this.chart.AxisX.Line.Color = this.chart.PlotAreaColor;
        }

        public override void LoadSetup()
        {
            // Series and data from a previous setup are dropped before base.LoadSetup runs.
            this.chart.Series.Clear();
            this.chart.DataSource = null;

            base.LoadSetup();
            this.ClearAll();
            // Guards the series indexer: with a PoleCurveSerie of 1, the chart needs at least two
            // series before labels are wired.
            if (this.chart.Series.Count > this.PoleCurveSerie)
            {
                this.chart.GetPointLabel += new PointLabelEventHandler(this.Chart_GetPointLabel);
                this.chart.AxisY.Notify = true;

                this.chart.Series[this.PoleCurveSerie].PointLabels.Visible = true;
                this.chart.Series[this.PoleCurveSerie].PointLabels.TextColor = Color.White;
            }
        }

        /// <summary>
        /// Builds placeholder data from dataset / 2 pairs of a Value field and an XValue field,
        /// over arrays holding 0 to 5; Init's call with 2 gives the fields val0 and x0. An odd
        /// dataset runs rawdata[i + 1] past the end of the array.
        /// </summary>
        protected override void InitData(int dataset)
        {
            this.chart.DataSourceSettings.Style |= DataSourceStyles.ItemLabels;
            this.chart.DataSourceSettings.Fields.Clear();
            this.chart.DataSourceSettings.Fields.Clear();
            this.chart.DataSourceSettings.Style |= DataSourceStyles.ItemLabels;

            for (int i = 0; i < dataset; i += 2)
            {
                this.chart.DataSourceSettings.Fields.Add(new FieldMap("val" + i,
                                                                      FieldUsage.Value));
                this.chart.DataSourceSettings.Fields.Add(new FieldMap("x" + i,
                                                                      FieldUsage.XValue));
            }

            var rawdata = new object[dataset];
            for (int i = 0; i < dataset; i += 2)
            {
                rawdata[i] = new int[] { 0, 1, 2, 3, 4, 5 };
                rawdata[i + 1] = new int[] { 0, 1, 2, 3, 4, 5 };
            }

            var dataprovider = new ListProvider((IList)rawdata);

            this.chart.DataSourceSettings.DataSource = dataprovider;
        }

        /// <summary>
        /// Styles the series picked by each curve's curveindex, first rebuilding placeholder data
        /// whenever the chart has no more series than there are curves.
        /// </summary>
        public override void SetCurves(List<ICurve> curves)
        {
            foreach (var curve in curves)
            {
                if (this.chart.Series.Count <= curves.Count)
                    this.InitData(curves.Count * 2);
                this.chart.Series[curve.Setup.curveindex].Line.Style = curve.Setup.linestyle;
                this.chart.Series[curve.Setup.curveindex].Line.Width = curve.Setup.lineWidth;
                // Unlike the other drivers here, visibility follows the curve setup.
                this.chart.Series[curve.Setup.curveindex].Visible = curve.Setup.visible;
                this.chart.Series[curve.Setup.curveindex].Border.Effect = BorderEffect.None;
                this.chart.Series[curve.Setup.curveindex].Border.Color = curve.Setup.color;
                this.chart.Series[curve.Setup.curveindex].Color = curve.Setup.color;
                this.chart.Series[curve.Setup.curveindex].FillMode = FillMode.Solid;
                this.chart.Series[curve.Setup.curveindex].AlternateColor = Color.Transparent;
                this.chart.Series[curve.Setup.curveindex].MarkerShape = curve.Setup.markerShape;
                this.chart.Series[curve.Setup.curveindex].MarkerSize = curve.Setup.marker;
                this.chart.Series[curve.Setup.curveindex].Gallery = curve.Setup.gallery;

                this.chart.Series[curve.Setup.curveindex].AxisY = this.chart.AxisY;
                this.chart.Series[curve.Setup.curveindex].AxisX = this.chart.AxisX;
            }
        }

        /// <summary>
        /// Reads value as alternating x and y entries behind a leading Symbol label field, as
        /// Field1 (XValue), Field2 (Value) and so on. Fewer than two entries still assign a data
        /// source, with no fields and an empty list, so the previous data is replaced. An odd count
        /// runs value[i + 1] past the end.
        /// </summary>
        public override ArrayList PlotdataArray
        {
            set
            {
                var list = new ArrayList();
                var dataprovider = new ListProvider((IList)list);
                this.chart.DataSourceSettings.Style |= DataSourceStyles.ItemLabels;
                this.chart.DataSourceSettings.Fields.Clear();

                int fieldIndex = 1;
                if (value.Count > 1)
                {
                    this.chart.DataSourceSettings.Fields.Add(new FieldMap("Symbol",
                                                                          FieldUsage.Label));
                    for (int i = 0; i < value.Count; i += 2)
                    {
                        this.chart.DataSourceSettings.Fields.Add(new FieldMap("Field" + (fieldIndex++),
                                                                              FieldUsage.XValue));
                        this.chart.DataSourceSettings.Fields.Add(new FieldMap("Field" + (fieldIndex++),
                                                                              FieldUsage.Value));

                        // Entries other than List<double> are cast to ArrayList and copied into a
                        // double[].
                        double[] xWave = value[i] is List<double>
                                             ? ((List<double>)value[i]).ToArray()
                                             : (double[])((ArrayList)value[i]).ToArray(typeof(double));
                        double[] yWave = value[i + 1] is List<double>
                                             ? ((List<double>)value[i + 1]).ToArray()
                                             : (double[])((ArrayList)value[i + 1]).ToArray(typeof(double));
                        list.Add(xWave);
                        list.Add(yWave);
                    }
                }

                this.chart.DataSource = dataprovider;
            }
        }

        /// <summary>
        /// Numbers the pole series' points from 1. With a PoleCount of 12, every point is labelled;
        /// points 0 to 5 shift by (-5, 0) and points 6 to 11 by (5, 0). With a PoleCount of 45, the
        /// step is 45 / 20 = 2, so points 0, 2 and 4 read 1, 3 and 5 and the rest are blank. A
        /// PoleCount of 20 gives step 1 and labels every point.
        /// </summary>
        protected virtual void Chart_GetPointLabel(object sender, PointLabelEventArgs e)
        {
            
            // выходн за пределы массива!
            try
            {
                // Подпись выполняем только для обартной окружности, чтобы точки не приближались к центру диаграммы
                if (e.Series == this.PoleCurveSerie)
                {                   
                    var ptr = this.chart.Points[e.Series, e.Point];
                    // A missing point returns without setting e.Text.
                    if (ptr == null)
                        return;

                    ptr.PointLabels.Offset = ((e.Point < PoleCount / 2) ? new Point(-5, 0) : new Point(5, 0));                    

                    ptr.PointLabels.Angle = 0;

                    if (this.PoleCount < MaxShowLabels) e.Text = (e.Point + 1).ToString();
                    else
                    {
                        int step = this.PoleCount / MaxShowLabels;
                        e.Text = (e.Point % step == 0) ? (e.Point + 1).ToString() : string.Empty;
                    }
                }
            }
            catch (Exception E)
            {
                // Any exception is logged with its message instead of leaving the event handler,
                // and e.Text keeps whatever it held.
                log.Error(string.Format("External Exception in Clipboard. Message: {0}", E.Message));
            }
        }
    }
}
