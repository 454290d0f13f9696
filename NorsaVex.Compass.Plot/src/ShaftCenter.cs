/*
 * Extends the orbit driver into a shaft-centre plot. Init runs Orbit's Init, sets the same
 * rotation-direction background as LoadBackgroundImage, chooses the offsets and reads XAngle
 * again. SetCurves grows the series until each curveindex exists, draws curve 0 as the measured
 * trace and any other curve as a line. SetClearanceCircle converts axis limits to pixels and
 * replaces all chart extensions with one circle annotation, and SetCrosshairCursorShaftCentreline
 * draws the crosshair from the last values of two points.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

using ChartFX.WinForms;
using ChartFX.WinForms.Adornments;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;
using ChartFX.WinForms.Annotation;

namespace NorsaVex.Compass.Plot
{
	public class ShaftCenter : Orbit
	{
		public ShaftCenter(ChartFX.WinForms.Chart chart, PlotModel settings)
			: base(chart, settings)
		{
		}

		public override void Init()
		{
			base.Init();

			var adornment = new ImageBackground();
			// CCW and CW pick their own image; any other direction gets the unknown-direction
			// image.
			var directionFileName = Settings.PlotRotationDirection == PlotModel.RotationDirection.CCW
									? "NorsaVex.Compass.Plot.Images.RotationCCW.png"
									: Settings.PlotRotationDirection == PlotModel.RotationDirection.CW
														? "NorsaVex.Compass.Plot.Images.RotationCW.png"
														: "NorsaVex.Compass.Plot.Images.RotationUnknown.png";

			System.IO.Stream stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(directionFileName);
			if (stream != null)
			{
				adornment.Image = Image.FromStream(stream);
			}
			adornment.Mode = ImageMode.Center;
			adornment.BackColor = GlobalSettings.XplorerBackGround;
			chart.PlotAreaBackground = adornment;
			chart.PlotAreaColor = Color.Transparent;
            // The offsets are zero unless UseOffset is set; they are only stored here.
            if (Settings.UseOffset)
            {
                HorizontalOffset = Settings.HorizontalOffset;
                VerticalOffset   = Settings.VerticalOffset;
            }
            else
            {
                HorizontalOffset = 0;
                VerticalOffset   = 0;
            }

			// base.Init has already set XAngle from the same setting.
			XAngle = Settings.XAngle;
		}

		public double VerticalOffset { set; get; }
		public double HorizontalOffset { set; get; }

		public override void SetCurves(List<ICurve> curves)
		{
			foreach (ICurve curveSource in curves)
			{
				// Grows the series to cover this curve; for example, curveindex 4 with 2 series
				// gives InitData(5).
				if (chart.Series.Count <= curveSource.Setup.curveindex)
					InitData(curveSource.Setup.curveindex + 1);

				chart.Series[curveSource.Setup.curveindex].Color = curveSource.Setup.color;
				chart.Series[curveSource.Setup.curveindex].Visible = true;
				chart.Series[curveSource.Setup.curveindex].Border.Color = curveSource.Setup.color;
				chart.Series[curveSource.Setup.curveindex].Border.Width = 1;
				chart.Series[curveSource.Setup.curveindex].Line.Width = curveSource.Setup.lineWidth;
				// Only curve 0 follows XYPlotMode (scatter or lines) and carries size-1 rhombus
				// markers; every other curve is a marker-less line.
				chart.Series[curveSource.Setup.curveindex].Gallery = curveSource.Setup.curveindex == 0
																	? (Settings.XYPlotMode == PlotModel.XYPlotModes.Scatter ? Gallery.Scatter : Gallery.Lines)
																	: Gallery.Lines;
				chart.Series[curveSource.Setup.curveindex].MarkerShape = curveSource.Setup.curveindex == 0 ? MarkerShape.Rhombus : MarkerShape.None;
				chart.Series[curveSource.Setup.curveindex].MarkerSize = curveSource.Setup.curveindex == 0 ? (short)1 : (short)0;
				// Without panes, each series is bound to the Y axis at the curve's yaxis index in
				// AxesY.
				if (!HasPanes())
				{
					chart.Series[curveSource.Setup.curveindex].AxisY = chart.AxesY[curveSource.Setup.yaxis];
				}
			}
			chart.AxisX.Style = chart.AxisX.Style | AxisStyles.Values;
			chart.AxisY.Style = chart.AxisY.Style | AxisStyles.Values;
		}
		public void SetClearanceCircle(double xmax, double ymax, double xmin, double ymin)
		{
			// The chart is refreshed before the limits are turned into pixels, and again at the
			// end so the new annotation is drawn.
			this.chart.Refresh();
			// A floating circle keeps the span of the passed limits and is anchored at the origin.
			if(Settings.ClearanceCircleType == PlotModel.ClearanceType.Floating)
			{
				// For example, xmax 10 with xmin 4 becomes xmax 6 with xmin 0.
				xmax = xmax - xmin;
				ymax = ymax - ymin;
				xmin = 0;
				ymin = 0;
			}
			// The X limits go through AxisX into the yprojecto values, and the Y limits go through
			// AxisY into the xprojecto values.
			int yprojectomax = this.chart.AxisX.ValueToPixel(xmax);
			int xprojectomax = this.chart.AxisY.ValueToPixel(ymax);
			int yprojectomin = this.chart.AxisX.ValueToPixel(xmin);
			int xprojectomin = this.chart.AxisY.ValueToPixel(ymin);

			// Every extension on the chart is removed, so afterwards only this circle's
			// Annotations object is attached.
			if (chart.Extensions.Count > 0)
				chart.Extensions.Clear();

			Annotations ann_ally = new Annotations();
			AnnotationCircle myAnnCircle = new AnnotationCircle();
			myAnnCircle.Border.Color = System.Drawing.Color.White;
			// Each size is twice the pixel distance between the two limits; for example,
			// yprojectomax 300 and yprojectomin 200 give a width of 200.
			myAnnCircle.Height = (xprojectomax - xprojectomin) * 2;
			myAnnCircle.Width = (yprojectomax - yprojectomin) * 2;
			// The circle is anchored at (xmin, ymin) in data coordinates, which is the origin for
			// a floating circle.
			myAnnCircle.Attach(xmin, ymin);
			myAnnCircle.PlotAreaOnly = true;
			ann_ally.List.Add(myAnnCircle);
			ann_ally.Chart = chart;
			chart.Extensions.Add(ann_ally);
			this.chart.Refresh();
		}

        public void SetCrosshairCursorShaftCentreline(List<IScalarPoint> points)
        {
            // At least two points are required: points[0] gives xVal and points[1] gives yVal. The
            // call below passes yVal first and xVal second.
            float xVal = (float)points[0].YLast;
            float yVal = (float)points[1].YLast;
            if (this.chart.Data.X.HasData && this.chart.Data.Y.HasData)
            {
                DrawCrosshairCursor(yVal, xVal);
            }
        }
	}
}
