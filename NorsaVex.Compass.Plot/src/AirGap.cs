/*
 * Sets up a ChartFX chart as an XY plot over a stretched background image embedded in the
 * assembly, and feeds it pairs of x and y arrays. Init applies the fixed look. LoadSetup copies
 * the horizontal axis settings from the XY setup, then resets axis styles and labels through
 * ClearAll. SetCurves styles one series per curve and rebuilds placeholder data through InitData
 * when needed, and assigning PlotdataArray replaces that placeholder with real data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using ChartFX.WinForms;
using ChartFX.WinForms.Adornments;
using ChartFX.WinForms.DataProviders;
using NorsaVex.Compass.DataModel.Plot;

namespace NorsaVex.Compass.Plot
{
    public class AirGap : ChartDriver
    {
        #region Fields

        /// <summary>
        /// Keeps the list last passed to SetDataPointLabelsTest.
        /// </summary>
        private List<string> symbols;

        #endregion Fields

        #region Constructor        

        public AirGap(Chart chart, PlotModel settings)
            : base(chart, settings)
        {            
        }

        #endregion Constructor


        #region Public Overrides and Events

        public override void Init()
        {
            base.Init();
            var imageBackground = new ImageBackground();
            // The stream is null when no resource has this name; the background then shows only
            // its BackColor.
            Stream myStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(
                "NorsaVex.Compass.Plot.Images.egtPlotBackground.png");
            if (myStream != null)
                imageBackground.Image = Image.FromStream(myStream);
            imageBackground.Mode = ImageMode.Stretch;
            imageBackground.BackColor = GlobalSettings.XplorerBackGround;
            this.chart.PlotAreaBackground = imageBackground;
            this.chart.PlotAreaColor = Color.Transparent;
            this.chart.View3D.Enabled = false;
            this.chart.Antialiasing = false;
            this.chart.AllSeries.Border.Effect = BorderEffect.None;
            this.chart.Highlight.Enabled = false;
            this.chart.Extensions.Add(this.CurveAnnotations);
            this.chart.Extensions.Add(this.PlotAnnotations);
            this.SetGrid(false);
        }

        public override void LoadSetup()
        {
            base.LoadSetup();
            // The cast throws InvalidCastException if Setup is not an XYChartSetup.
            IYaxis xAxis = ((XYChartSetup)this.Setup).HorisontalAxis;

            // A NaN bound falls back to 1; for example, Size.Max = NaN with Size.Min = 0 gives an
            // axis from 0 to 1.
            this.chart.AxisX.Max = double.IsNaN(xAxis.Size.Max) ? 1 : xAxis.Size.Max;
            this.chart.AxisX.Min = double.IsNaN(xAxis.Size.Min) ? 1 : xAxis.Size.Min;
            this.chart.AxisX.Position = AxisPosition.Near;
            // Log axes use base 10; otherwise LogBase stays 0, which ChartFX treats as a linear
            // scale.
            this.chart.AxisX.LogBase = xAxis.Log ? 10 : 0;
            // A label step of 0 or NaN falls back to 1, while a step of 2.5 is used as given.
            this.chart.AxisX.LabelValue = xAxis.LabelValue == 0 || double.IsNaN(xAxis.LabelValue) ? 1 : xAxis.LabelValue;
            this.chart.AxisX.DataFormat.Decimals = xAxis.Format;
            this.chart.AxisX.LabelsFormat.Decimals = xAxis.Format;
            this.chart.AxisX.Title.Text = xAxis.CaptionText;
            this.chart.AxisX.Labels.Clear();            
            
            AddxLabels(xAxis);
            this.SetGrid(this.Settings.ShowGrid);

            this.chart.AxisY.Notify = true;

            // ClearAll runs after AddxLabels, so its axis styles and its clearing of both label
            // lists are what LoadSetup leaves in place.
            this.ClearAll();
        }

        /// <summary>
        /// Builds placeholder data from dataset / 2 pairs of a Value field and an XValue field,
        /// over arrays holding 0 to 5. Dataset 4 gives the fields val0, x0, val2 and x2; an odd
        /// dataset runs rawdata[i + 1] past the end of the array, so counts must be even.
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
        /// Styles the series picked by each curve's curveindex. The count check runs once per
        /// curve, so 3 curves on a chart with 2 series trigger InitData(6) before the first series
        /// is styled.
        /// </summary>
        public override void SetCurves(List<ICurve> curves)
        {
            foreach (var curve in curves)
            {
                if (this.chart.Series.Count <= curves.Count)
                    this.InitData(curves.Count * 2);
                this.chart.Series[curve.Setup.curveindex].Line.Style = curve.Setup.linestyle;
                this.chart.Series[curve.Setup.curveindex].Line.Width = curve.Setup.lineWidth;
                this.chart.Series[curve.Setup.curveindex].Visible = true;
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
        /// Reads value as alternating x and y entries, each a List&lt;double&gt; or an ArrayList of
        /// doubles, behind a leading Symbol label field. Four entries give Symbol, Field1 (XValue)
        /// to Field4 (Value) and two array pairs. An odd count runs value[i + 1] past the end, and
        /// fewer than two entries leave the chart unchanged.
        /// </summary>
        public override ArrayList PlotdataArray
        {
            set
            {
                if (value.Count <= 1)
                    return;

                var list = new ArrayList();
                var dataprovider = new ListProvider((IList)list);
                this.chart.DataSourceSettings.Style |= DataSourceStyles.ItemLabels;
                this.chart.DataSourceSettings.Fields.Clear();

                int fieldIndex = 1;
                this.chart.DataSourceSettings.Fields.Add(new FieldMap("Symbol",
                                                                      FieldUsage.Label));
                for (int i = 0; i < value.Count; i += 2)
                {
                    this.chart.DataSourceSettings.Fields.Add(new FieldMap("Field" + (fieldIndex++),
                                                                          FieldUsage.XValue));
                    this.chart.DataSourceSettings.Fields.Add(new FieldMap("Field" + (fieldIndex++),
                                                                          FieldUsage.Value));

                    // Entries other than List<double> are cast to ArrayList and copied into a
                    // double[], so any other type throws InvalidCastException.
                    double[] xWave = value[i] is List<double>
                                         ? ((List<double>)value[i]).ToArray()
                                         : (double[])((ArrayList)value[i]).ToArray(typeof(double));
                    double[] yWave = value[i + 1] is List<double>
                                         ? ((List<double>)value[i + 1]).ToArray()
                                         : (double[])((ArrayList)value[i + 1]).ToArray(typeof(double));
                    list.Add(xWave);
                    list.Add(yWave);
                }

                // The provider is assigned only after the loop has filled list with every pair.
                this.chart.DataSource = dataprovider;
            }
        }

        #endregion

        #region Unused methods

        /// <summary>
        /// Shows labels on the first series only, styles the labels on every series, then shifts
        /// each series 0 label according to its point's x value. It reads the data source back, so
        /// PlotdataArray must have been assigned first.
        /// </summary>
        public void SetDataPointLabelsTest(List<string> pointInfoList, int invisibleIdx)
        {
            this.symbols = pointInfoList;
            var i = 0;

            foreach (SeriesAttributes @serie in this.chart.Series)
            {
                @serie.PointLabels.Visible = i==0;
                // ярлыки точек
                @serie.PointLabels.Font = new Font("Times New Roman", 8);
                @serie.PointLabels.TextColor = Color.LightBlue;
                @serie.PointLabels.Alignment = StringAlignment.Center;
                i++;
            }

              
            var dataArray = (ArrayList)((ListProvider)this.chart.DataSource).List;

            // The first two entries are the first curve's x and y arrays.
            var xWave = (double[])dataArray[0];
            var yWave = (double[])dataArray[1];

            i = 0;

            foreach (var xValue in xWave)
            {
                // An x of 2 moves its label by (10, 0); an x of 0 or -0.3 moves it by (-10, 0).
                this.chart.Points[0, i].PointLabels.Offset = xValue > 0 ? new Point(10, 0) : new Point(-10, 0);
                i++;
            }
        }

        /// <summary>
        /// Gives both axes a double line with ticks and an arrow, and drops their labels.
        /// </summary>
        private void ClearAll()
        {
            this.chart.AxisY.Style = AxisStyles.DoubleLine | AxisStyles.Tick | AxisStyles.Arrow;
            this.chart.AxisX.Style = AxisStyles.DoubleLine | AxisStyles.Tick | AxisStyles.Arrow;
            this.chart.AxisY.Labels.Clear();
            this.chart.AxisX.Labels.Clear();
        }

        /// <summary>
        /// Labels series 0 on the y axis as P plus the point index, so point 3 reads P3. Other
        /// series get empty text, and any series above 2 returns before a point is read.
        /// </summary>
        private void Chart_GetPointLabel(object sender, PointLabelEventArgs e)
        {
            if (e.Series > 2)
            {
                e.Text = "";
                return;
            }

            this.chart.Points[e.Series, e.Point].PointLabels.Angle = 0;

            if (e.Axis == this.chart.AxisY)
            {
                e.Text = e.Series == 0 ? "P" + e.Point : String.Empty;
            }
            else
            {
                e.Text = "";
            }
        }
      
        #endregion
    }
}
