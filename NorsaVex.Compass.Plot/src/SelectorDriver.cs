/*
 * Drives a chart as a plain line selector. LoadSetup runs the base setup, adds line and value
 * styles to the X axis and switches the grid off. SetCurves shows every curve as a thin line
 * without markers, and InitializeYScale fixes the Y range.
 */
namespace NorsaVex.Compass.Plot
{
	using System;
	using System.Collections.Generic;
	
	using ChartFX.WinForms;
	using ChartFX.WinForms.DataProviders;

	using NorsaVex.Compass.DataModel.Plot;
	using NorsaVex.Compass.DataModel;


	public class SelectorDriver : ChartDriver
	{
		public SelectorDriver(Chart chart, PlotModel settings)
			: base(chart, settings)
		{
		}

		public override void LoadSetup()
		{
			base.LoadSetup();
			chart.AxisX.Style |= AxisStyles.Line | AxisStyles.Values;
			SetGrid(false);
		}

        public override void SetCurves(List<ICurve> curves)
        {
            foreach (ICurve curveSource in curves)
            {
                // The check runs on each pass. With 3 curves and 3 or fewer series, InitData(6) is
                // called, which is twice the curve count.
                if (chart.Series.Count <= curves.Count)
                    InitData(curves.Count * 2);

                chart.Series[curveSource.Setup.curveindex].Line.Style = curveSource.Setup.linestyle;
                chart.Series[curveSource.Setup.curveindex].Line.Width = curveSource.Setup.lineWidth;
                // Every series is shown regardless of the curve's own visible setting.
                chart.Series[curveSource.Setup.curveindex].Visible = true;

                chart.Series[curveSource.Setup.curveindex].Border.Effect = BorderEffect.None;
                chart.Series[curveSource.Setup.curveindex].Border.Color = curveSource.Setup.color;
                chart.Series[curveSource.Setup.curveindex].Color = curveSource.Setup.color;
                chart.Series[curveSource.Setup.curveindex].FillMode = FillMode.Solid;
                // Markers are removed entirely, so each series shows only its line.
                chart.Series[curveSource.Setup.curveindex].MarkerShape = MarkerShape.None;
                chart.Series[curveSource.Setup.curveindex].MarkerSize = 0;
                chart.Series[curveSource.Setup.curveindex].Gallery = Gallery.Lines;
                chart.Series[curveSource.Setup.curveindex].AxisY = chart.AxisY;
            }
        }

        /// <summary>
        /// Writes the limits straight to AxisY, with no check on their order.
        /// </summary>
        public void InitializeYScale(double min, double max)
        {
            chart.AxisY.Min = min;
            chart.AxisY.Max = max;
        }
    }
}
