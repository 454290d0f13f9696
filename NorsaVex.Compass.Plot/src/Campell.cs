/*
 * Configures a ChartFX chart as a line plot with small circular markers. Init resets the shared
 * series attributes, runs the base setup, then sets the line gallery and volume. SetCurves styles
 * one series per curve, found by its curveindex, and binds it to the Y axis chosen by yaxis. On
 * resize, the marker sizes kept in _markers are scaled to the chart height.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ChartFX.WinForms;

using NorsaVex.Compass.DataModel.Plot;
using System.Collections.Generic;

namespace NorsaVex.Compass.Plot
{
    public class Campell : ChartDriver
    {
        public Campell(ChartFX.WinForms.Chart chart, PlotModel settings) : base(chart, settings)
        {
        }

        public override void
            Init()
        {
            CleanAll();

            base.Init();

            chart.Gallery = Gallery.Lines;
            chart.Antialiasing = false;
            chart.Highlight.Enabled = false;
            chart.AllSeries.MarkerShape = MarkerShape.Circle;
            chart.AllSeries.Volume = 100;
        }

        public override void
            SetCurves(List<ICurve> curves)
        {
            foreach (ICurve curve in curves)
            {
                // When a curve's index is past the existing series, InitData is asked for
                // curveindex + 1 series first; for example, curveindex 3 with 2 series calls
                // InitData(4).
                if (chart.Series.Count <= curve.Setup.curveindex)
                {
                    InitData(curve.Setup.curveindex + 1);
                }
                chart.Series[curve.Setup.curveindex].Border.Effect = BorderEffect.None;
                chart.Series[curve.Setup.curveindex].Border.Color = Color.Transparent;
                chart.Series[curve.Setup.curveindex].Color = curve.Setup.color;
                chart.Series[curve.Setup.curveindex].FillMode = FillMode.Gradient;
                chart.Series[curve.Setup.curveindex].AlternateColor = Color.Transparent;
                chart.Series[curve.Setup.curveindex].MarkerShape = MarkerShape.Circle;
                chart.Series[curve.Setup.curveindex].MarkerSize = 2;
                chart.Series[curve.Setup.curveindex].MarkerStep = 1;
                chart.Series[curve.Setup.curveindex].Gallery = Gallery.Lines;
				chart.Series[curve.Setup.curveindex].AxisY = chart.AxesY[curve.Setup.yaxis];
            }
        }

        protected override void chart_SizeChanged(object sender, EventArgs e)
        {
            // Each value in _markers is divided by k = 1200 / client height and rounded by
            // Convert.ToInt16. At height 600, k is 2 and a marker of 10 becomes 5; at height 2400
            // it becomes 20. Sizes go to the points of series 0 only, by point index.
            double k = 1200.0 / chart.ClientSize.Height;         
            for (int i = 0; i < _markers.Count; i++)            
            {
                chart.Points[0, i].MarkerSize = Convert.ToInt16((int)_markers[i] / k);
            }

        }
        /// <summary>
        /// Clears the point-label format, hides point labels and sets every series to
        /// CompassColor.C1.
        /// </summary>
        internal void CleanAll()
        {
            GlobalAttributes attr = chart.AllSeries;
            attr.PointLabels.Format = "";
            attr.PointLabels.Visible = false;
            attr.Color = CompassColor.C1;
        }
    }
}
