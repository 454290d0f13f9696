/*
 * Configures a ChartFX chart as a 3D surface plot. Init sets the surface gallery, 3D view, colors,
 * border and margin, starts with two series, and makes three chart commands and the rotation flag
 * follow Settings.RotatedView. SetCurves then colors and outlines one surface series per curve and
 * binds it to its Y axis. It also applies the grid setting and recomputes the view depth.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ChartFX.WinForms;

using NorsaVex.Compass.DataModel.Plot;

using ChartFX.WinForms.Adornments;

#endregion

namespace NorsaVex.Compass.Plot
{
	public class S3D : ChartDriver
	{
        public S3D(ChartFX.WinForms.Chart chart, PlotModel settings) : base(chart, settings)
        {
        }

        public override void 
            Init()
        {
            base.Init();
            chart.Highlight.Enabled = true;
            // A black background is replaced by the gray 77,77,77 for the plot area; any other
            // background color is used as it is.
            chart.PlotAreaColor = 
                GlobalSettings.XplorerBackGround == Color.Black
                    ? Color.FromArgb(77, 77, 77)
                    : GlobalSettings.XplorerBackGround;
            chart.Gallery = Gallery.Surface;

            chart.View3D.Enabled = true;
            chart.Antialiasing = true;
            chart.AllSeries.Volume = 50;            
            // Angle offsets apply only to a rotated view; for example, Angle3DX 45 and Angle3DY 75
            // give AngleX 30 and AngleY 20.
            if (Settings.RotatedView)
            {
                chart.View3D.AngleX = Settings.Angle3DX - 15;
                chart.View3D.AngleY = Settings.Angle3DY - 55;
            }
            chart.AxesStyle = AxesStyle.Exterior;

            chart.Border = new SimpleBorder(SimpleBorderType.Rectangle, Color.Transparent);
            chart.PlotAreaMargin.Right = 80;

            InitData(2);

            chart.View3D.Perspective = 0;
			chart.View3D.Cluster = true;
            chart.View3D.BoxThickness = 8;
            // Rotated views use a fixed depth of 400; otherwise the depth follows the chart
            // height, so a chart 300 pixels high gets depth 300.
            chart.View3D.Depth = Settings.RotatedView ? 400 : chart.Size.Height;
            // Each command is touched only if the chart has it: one is checked, and two are
            // enabled, exactly when the rotated view is on.
            if (chart.Commands[29521] != null)
            {
                chart.Commands[29521].Checked = Settings.RotatedView;
            }
            if (chart.Commands[29520] != null)
            {
                chart.Commands[29520].Enabled = Settings.RotatedView;
            }
            if (chart.Commands[29519] != null)
            {
                chart.Commands[29519].Enabled = Settings.RotatedView;
            }
            chart.View3D.Rotated = Settings.RotatedView;
        }

		public override void
            SetCurves(List<ICurve> curves)
        {
			foreach (ICurve curve in curves)
			{
                if (chart.Series.Count <= curve.Setup.curveindex)
                {
                    InitData(curve.Setup.curveindex + 1);
                }
                // Each series takes its fill and border color from the curve setup, with 1-pixel
                // border and line, and is forced visible as a surface.
                chart.Series[curve.Setup.curveindex].Color = curve.Setup.color;
                chart.Series[curve.Setup.curveindex].Visible = true;
                chart.Series[curve.Setup.curveindex].Border.Visible = true;
                chart.Series[curve.Setup.curveindex].Border.Color = curve.Setup.color;
                chart.Series[curve.Setup.curveindex].Border.Effect = BorderEffect.None;
                chart.Series[curve.Setup.curveindex].Border.Width = 1;
                chart.Series[curve.Setup.curveindex].Line.Width = 1;
                chart.Series[curve.Setup.curveindex].Gallery = Gallery.Surface;
				chart.Series[curve.Setup.curveindex].AxisY = chart.AxesY[curve.Setup.yaxis];
			}
            SetGrid(Settings.ShowGrid);
            // Depth is recomputed here as well, so an unrotated view picks up the chart's height
            // at the time the curves are set.
            chart.View3D.Depth = Settings.RotatedView ? 400 : chart.Size.Height;
        }
	}
}
