/*
 * Sets up a ChartFX chart for an orbit plot on top of the Vector base driver. Init clears the base
 * state and reads XAngle from the settings. LoadSetup runs the base setup, then copies the
 * horizontal axis description from an XYChartSetup onto AxisX. SetCurves styles one series per
 * curve, addressed by the curve's curveindex. LoadBackgroundImage centres an embedded
 * rotation-direction image behind the plot area, and the remaining methods restyle single points
 * of a series.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using ChartFX.WinForms;
using ChartFX.WinForms.Adornments;

using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;

namespace NorsaVex.Compass.Plot
{
	public class Orbit : Vector
    {
		#region Constructors

			public Orbit(ChartFX.WinForms.Chart chart, PlotModel settings)
				: base(chart, settings)
			{
			}

		#endregion	// Constructors

		#region Public Properties
			/// <summary>
			/// Filled from Settings.XAngle by Init; a caller can overwrite it afterwards.
			/// </summary>
			public double XAngle { set; get; }
		#endregion

		#region Public Methods

		/// <summary>
		/// Call this again after the settings change so that XAngle picks up the new angle.
		/// </summary>
		public override void Init()
			{
			Reset();
			XAngle = Settings.XAngle;
		}

		public void LoadBackgroundImage()
		{
			var adornment = new ImageBackground();
			// CCW and CW each get their own embedded image; any other direction value gets the
			// unknown-direction image.
			var directionFileName = Settings.PlotRotationDirection == PlotModel.RotationDirection.CCW
									? "NorsaVex.Compass.Plot.Images.RotationCCW.png"
									: Settings.PlotRotationDirection == PlotModel.RotationDirection.CW
														? "NorsaVex.Compass.Plot.Images.RotationCW.png"
														: "NorsaVex.Compass.Plot.Images.RotationUnknown.png";

			var stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(directionFileName);
			// If no resource has that name, the stream is null and the adornment keeps no image,
			// but it still gets its mode and background colour.
			if (stream != null)
			{
				adornment.Image = Image.FromStream(stream);
			}
			adornment.Mode = ImageMode.Center;
			adornment.BackColor = GlobalSettings.XplorerBackGround;
			chart.PlotAreaBackground = adornment;
			// A transparent plot-area colour lets the adornment show through.
			chart.PlotAreaColor = Color.Transparent;

		}
		
		 public override void LoadSetup()
		 {
            base.LoadSetup();
            // Setup must be an XYChartSetup, or the cast throws. A null horizontal axis ends the
            // method after base.LoadSetup has already run.
            IYaxis yAxis = ((XYChartSetup)Setup).HorisontalAxis;
			if (yAxis == null)
				return;
			// A NaN limit falls back to 1, so an axis with both limits NaN ends up with Min = Max
			// = 1.
			chart.AxisX.Max = Double.IsNaN(yAxis.Size.Max) ? 1 : yAxis.Size.Max;
			chart.AxisX.Min = Double.IsNaN(yAxis.Size.Min) ? 1 : yAxis.Size.Min;
			chart.AxisX.Position = AxisPosition.Near;
			// A LogBase of 10 gives a log axis, and 0 gives a linear one.
			chart.AxisX.LogBase = yAxis.Log ? 10 : 0;
			// A label step of 0 or NaN becomes 1, while a value such as 0.5 is kept as it is.
			chart.AxisX.LabelValue = yAxis.LabelValue == 0 || double.IsNaN(yAxis.LabelValue) ? 1 : yAxis.LabelValue;
			chart.AxisX.DataFormat.Decimals = yAxis.Format;
			chart.AxisX.LabelsFormat.Decimals = yAxis.Format;
			chart.AxisX.Title.Text = yAxis.CaptionText;
			chart.AxisX.Style = AxisStyles.Standard;
			// Autoscale is turned off so the limits set above are the ones used, and ForceZero is
			// set on the same axis.
			chart.AxisX.AutoScale = false;
			chart.AxisX.ForceZero = true;

			chart.AxisX.Labels.Clear();
			chart.Antialiasing = true;
			chart.AxisX.Labels.Clear();
			var labels = yAxis.Labels;
			// Labels are copied by position, and each element is cast to string, so a non-string
			// element throws.
			for (var i = 0; i < labels.Count; i ++)
				chart.AxisX.Labels[i] = (string)labels[i];

			SetGrid(Settings.ShowGrid);
			// The Values flag is OR'ed onto whatever styles the axes already have, after SetGrid
			// has run.
			chart.AxisX.Style = chart.AxisX.Style | AxisStyles.Values;
			chart.AxisY.Style = chart.AxisY.Style | AxisStyles.Values;
		}

		public override void SetCurves(List<ICurve> curves)
		{
			// Series are added only when there are fewer series than curves. Each curveindex is
			// used as a series index, so it must be below the series count.
			if (chart.Series.Count < curves.Count)
				InitData(curves.Count);
			foreach (ICurve curveSource in curves)
			{
				chart.Series[curveSource.Setup.curveindex].Line.Style = curveSource.Setup.linestyle;
				chart.Series[curveSource.Setup.curveindex].Line.Width = curveSource.Setup.lineWidth;
				chart.Series[curveSource.Setup.curveindex].Visible = curveSource.Setup.visible;
				chart.Series[curveSource.Setup.curveindex].Border.Color = curveSource.Setup.color;
				chart.Series[curveSource.Setup.curveindex].Color = curveSource.Setup.color;
				chart.Series[curveSource.Setup.curveindex].MarkerSize = curveSource.Setup.marker;
                chart.Series[curveSource.Setup.curveindex].Border.Width = curveSource.Setup.Border;
				chart.Series[curveSource.Setup.curveindex].Border.Effect = BorderEffect.Frame3d;
				chart.Series[curveSource.Setup.curveindex].FillMode = FillMode.Solid;
				chart.Series[curveSource.Setup.curveindex].AlternateColor = Color.Transparent;
				chart.Series[curveSource.Setup.curveindex].MarkerShape = MarkerShape.Rhombus;
				
				// Every series is drawn as a Curve gallery with rhombus markers and is bound to
				// the main Y axis.
				chart.Series[curveSource.Setup.curveindex].Gallery = Gallery.Curve;
				chart.Series[curveSource.Setup.curveindex].AxisY = chart.AxisY;
			}
		}
		/// <summary>
		/// Walks the paired lists in step and draws the crosshair at the first index whose series
		/// is visible, as long as the chart holds X data. Lists of different lengths draw nothing.
		/// The elements must be boxed doubles, and index i also selects the series.
		/// </summary>
		public void UpdateCrosshairCursor(System.Collections.ArrayList yValues, System.Collections.ArrayList xValues)
		{
			if (xValues.Count != yValues.Count)
				return;
			for (int i = 0; i < yValues.Count; i++)
			{
				double x = (double)xValues[i];
				double y = (double)yValues[i];
				if (this.chart.Data.X.HasData && this.chart.Series[i].Visible)
				{
				    DrawCrosshairCursor(x, y);
				    break;
				}
			}
		}

		/// <summary>
		/// Hides the markers on the first plotPoints points of the given series and paints those
		/// points with the given colour.
		/// </summary>
		public void ClearAllTriggerPoints(int plotPoints, int series, System.Drawing.Color color)
		{
			for (int j = 0; j < plotPoints; j++)
			{
				PointAttributes point = chart.Points[series, j];
				point.MarkerSize = (short)0;
				point.Color = color;
				point.MarkerShape = MarkerShape.None;
			}
		}

		/// <summary>
		/// Like ClearAllTriggerPoints, but it gives each point back the series colour and turns off
		/// border drawing between segments.
		/// </summary>
		public void ResetPlot(int plotPoints, int series)
		{
			for (int j = 0; j < plotPoints; j++)
			{
				PointAttributes point = chart.Points[series, j];
				point.MarkerSize = (short)0;
				point.MarkerShape = MarkerShape.None;
				point.Border.BetweenSegments = false;
				point.Color = chart.Series[series].Color;
			}
		}

		/// <summary>
		/// Works on series 0 only. The first loop gives all plotPoints points the series colour
		/// again, and the second paints startPoint through endpoint inclusive; for example, 3 and 5
		/// recolour points 3, 4 and 5.
		/// </summary>
		public override void ColorPlotSection(int startPoint, int endpoint, int plotPoints, System.Drawing.Color color)
		{
			for (int j = 0; j < plotPoints; j++)
			{
				chart.Points[0, j].Color = chart.Series[0].Color;
				chart.Points[0, j].Border.BetweenSegments = true;
				chart.Points[0, j].Border.Color = chart.Series[0].Color;
			}

			for (int j = startPoint; j <= endpoint; j++)
			{
				chart.Points[0, j].Color = color;
				chart.Points[0, j].Border.BetweenSegments = true;
				chart.Points[0, j].Border.Color = color;
			}
		}
		#endregion	// Public Methods
	}
}
