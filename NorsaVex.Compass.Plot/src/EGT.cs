/*
 * Sets up a ChartFX chart as an XY plot over a stretched background image embedded in the
 * assembly, and loads it with pairs of x and y arrays. Init applies the fixed look and hides the
 * grid. LoadSetup copies the horizontal axis settings from the XY setup and then sets the axis
 * styles. SetCurves gives each curve's series circle markers and a gallery chosen by the plot
 * mode, and assigning PlotdataArray replaces the placeholder data with real data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using ChartFX.WinForms;
using ChartFX.WinForms.Adornments;
using ChartFX.WinForms.DataProviders;
using NorsaVex.Compass.DataModel.Plot;

namespace NorsaVex.Compass.Plot
{
    public class EGT : ChartDriver
    {
        #region Constructors

        public EGT(Chart chart, PlotModel settings)
            : base(chart, settings)
        {            
        }

        #endregion Constructors

        #region Public Methods
        
        public override void Init()
        {            
            base.Init();
            
            ImageBackground imageBackground = new ImageBackground();
            var myStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(
                    "NorsaVex.Compass.Plot.Images.egtPlotBackground.png");
            // A missing resource gives a null stream; the background then shows only its
            // BackColor.
            if (myStream != null)
                imageBackground.Image = Image.FromStream(myStream);
            imageBackground.Mode = ImageMode.Stretch;
            imageBackground.BackColor = GlobalSettings.XplorerBackGround;
            this.chart.PlotAreaBackground = imageBackground;
            // Transparent, so the image background shows through.
            this.chart.PlotAreaColor = Color.Transparent;
            this.chart.View3D.Enabled = false;
            this.chart.Antialiasing = false;
            this.chart.AllSeries.Border.Effect = BorderEffect.None;
            this.chart.Highlight.Enabled = false;
            this.chart.Extensions.Add(CurveAnnotations);
            this.chart.Extensions.Add(this.PlotAnnotations);
            // Hidden here; LoadSetup later applies Settings.ShowGrid.
            this.SetGrid(false);
        }

        public override void LoadSetup()
        {
            base.LoadSetup();
            // Throws InvalidCastException if Setup is not an XYChartSetup.
            IYaxis xAxis = ((XYChartSetup)this.Setup).HorisontalAxis;

            // A NaN bound falls back to 1, so Size.Max = NaN with Size.Min = 0 gives an axis from
            // 0 to 1.
            this.chart.AxisX.Max = double.IsNaN(xAxis.Size.Max) ? 1 : xAxis.Size.Max;
            this.chart.AxisX.Min = double.IsNaN(xAxis.Size.Min) ? 1 : xAxis.Size.Min;
            this.chart.AxisX.Position = AxisPosition.Near;
            // Base 10 for log axes; otherwise 0, which ChartFX treats as a linear scale.
            this.chart.AxisX.LogBase = xAxis.Log ? 10 : 0;
            // A step of 0 or NaN becomes 1, while 2.5 stays 2.5.
            this.chart.AxisX.LabelValue = xAxis.LabelValue == 0 || double.IsNaN(xAxis.LabelValue) ? 1 : xAxis.LabelValue;
            this.chart.AxisX.DataFormat.Decimals = xAxis.Format;
            this.chart.AxisX.LabelsFormat.Decimals = xAxis.Format;
            this.chart.AxisX.Title.Text = xAxis.CaptionText;
            // Cleared so that AddxLabels starts from an empty label list.
            this.chart.AxisX.Labels.Clear();

            AddxLabels(xAxis);
            this.SetGrid(this.Settings.ShowGrid);
            // The y style keeps whatever base.LoadSetup left and gains a double line, while the x
            // style is replaced outright with arrow and ticks.
            this.chart.AxisY.Style |= AxisStyles.DoubleLine;
            this.chart.AxisX.Style = AxisStyles.Arrow | AxisStyles.Tick;
        }

        /// <summary>
        /// Builds placeholder data from dataset / 2 pairs of a Value field and an XValue field,
        /// over arrays holding 0 to 5. Dataset 2 gives the fields val0 and x0 and two arrays; an
        /// odd dataset runs rawdata[i + 1] past the end of the array, so counts must be even.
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
        /// curve, so 2 curves on a chart with 2 series call InitData(4) before the first series is
        /// styled.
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
                // Markers are circles whatever the curve's setup says.
                this.chart.Series[curve.Setup.curveindex].MarkerShape = MarkerShape.Circle;
                this.chart.Series[curve.Setup.curveindex].MarkerSize = curve.Setup.marker;
                // The Scatter mode maps to Gallery.Scatter and any other mode to Gallery.Lines,
                // as in the XY driver; the polygon, limit rings and radial lines need lines.
                this.chart.Series[curve.Setup.curveindex].Gallery = this.Settings.XYPlotMode
                                                                    == PlotModel.XYPlotModes.Scatter
                                                                        ? Gallery.Scatter
                                                                        : Gallery.Lines;
                this.chart.Series[curve.Setup.curveindex].AxisY = this.chart.AxisY;
                this.chart.Series[curve.Setup.curveindex].AxisX = this.chart.AxisX;
            }
        }

        /// <summary>
        /// Reads value as alternating x and y entries, each a List&lt;double&gt; or an ArrayList of
        /// doubles. The first loop adds one field per entry, with Field1 as XValue, Field2 as Value
        /// and so on, and no label field; the second loop copies the pairs. Six entries give Field1
        /// to Field6 and three array pairs. An odd count runs value[i + 1] past the end, and fewer
        /// than two entries leave the chart unchanged.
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
                for (int i = 0; i < value.Count; i += 2)
                {
                    this.chart.DataSourceSettings.Fields.Add(new FieldMap("Field" + (fieldIndex++),
                                                                          FieldUsage.XValue));
                    this.chart.DataSourceSettings.Fields.Add(new FieldMap("Field" + (fieldIndex++),
                                                                          FieldUsage.Value));
                }

                for (int i = 0; i < value.Count; i += 2)
                {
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

                // Assigned only after list holds every pair.
                this.chart.DataSource = dataprovider;
            }
        }

        #endregion
    }
}
