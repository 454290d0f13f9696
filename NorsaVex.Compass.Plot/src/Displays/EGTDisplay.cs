/*
 * Draws a set of scalar overlays twice: as ordinary curves against the shared x axis on the main
 * chart, and as a polar snapshot at one cursor position on the auxiliary chart. Refresh walks the
 * overlays in display order and adds one Curve to MainSetup in the same step as each point list it
 * adds to overlayPoints, so the two stay in the same order. It then loads the setup and the data
 * into the driver. UpdateAuxplot turns each overlay's value at the cursor into a point at that
 * overlay's angle, joins the points into a closed polygon, and adds limit circles and min-max
 * radial lines. Every radius is scaled by the first entry of commonAxis, which the constructor
 * empties, so that list must hold an axis before UpdateAuxplot draws any point.
 */
using System;
using System.Collections;
using System.Drawing;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.Plot.Axes;
using ChartFX.WinForms;
using System.Windows.Forms;
using Gfx=System.Drawing.Graphics;

namespace NorsaVex.Compass.Plot.Displays
{
	public class EGTDisplay:Display
	{
		/// <summary>
		/// Number of samples drawn along each min-max radial line in GetMinMaxRadialLine.
		/// </summary>
		private const int Plotpoints=200;
		/// <summary>
		/// Angle for each overlay, by display index. An empty array spreads the overlays evenly,
		/// and an index past its end gives NaN, so that overlay is drawn as a null point.
		/// </summary>
		private double[] angularPositions;
		private PlotModel.XYPlotModes plotMode;
		/// <summary>
		/// Next curve index on the auxiliary chart. UpdateAuxplot resets it to 0, and each aux
		/// Curve is added alongside its own x list and y list in xyPoints.
		/// </summary>
		private int auxPlotSerie;
		/// <summary>
		/// Data for the auxiliary chart: an x list followed by a y list for each aux curve, in
		/// curve order.
		/// </summary>
		private ArrayList xyPoints;
		/// <summary>
		/// Resets the axis collections and the main setup, then initialises both the main driver
		/// and the auxiliary driver that UpdateAuxplot later loads into.
		/// </summary>
		public EGTDisplay(ChartDriver chart, IScalarData source, IXaxis xAxis) : base(chart, source, xAxis)
		{
			commonAxis = new ArrayList();
			definedAxis = new SortedList();
			
			MainSetup=new ChartSetup(DisplayDriverType.Overlay);
			chart.Init();
			chart.AuxDriver.Init();
		}

		public double[] AngularPositions{set{angularPositions=value;}}
		public PlotModel.XYPlotModes PlotMode{set{plotMode=value;}}

		/// <summary>
		/// Rebuilds the main chart from scratch. For each overlay it adds a data curve, optional
		/// limit band curves and an optional snapshot curve, then sets the y axes, the x axis and
		/// the driver data.
		/// </summary>
		public override void Refresh()
		{
			for(int i=0;i<overlays.Count;i++)
			{
				IDictionaryEnumerator displayEnumerator=GetOverLayFromDisplayIndex(i);
				// Overlays that are missing from the display index map, or whose axis units are
				// not loaded, add no curves at all.
				if(displayEnumerator!=null&&((IScalarPlot) displayEnumerator.Value).Axis.Units.IsLoaded)
				{
					IYaxis xaxis=((IScalarPlot) displayEnumerator.Value).Axis;
					// A manual override pins the axis scale to the plot's own ScaleMin..ScaleMax,
					// and further down it stops the limits from widening that scale.
					if (((IScalarPlot) displayEnumerator.Value).ManualOverride)
					{
						xaxis.ManualOverride = true;
						xaxis.Size = new ScaleSize(((IScalarPlot) displayEnumerator.Value).ScaleMin, ((IScalarPlot) displayEnumerator.Value).ScaleMax);
					}

					if(((IScalarPlot) displayEnumerator.Value).Displayable)
					{
						xaxis.PreferedChartYaxis=GetAxisIndex(xaxis);
						DefineOverlayChartYaxis(xaxis);
					}
					// The data curve is added even for an overlay that is not displayable. It is
					// paired with an empty point list below, so curve indexes stay in step with
					// overlayPoints.
					Curve curve=new Curve(new PlotSerieSettingEx(xaxis.CurveColor,xaxis.PreferedChartYaxis){curveindex=plotserie++});
					MainSetup.Curves.Add(curve);

					if(((IScalarPlot) displayEnumerator.Value).Displayable)
					{
						overlayPoints.Add(GetCurvePoints(XFrom,XTo,((IScalarPlot) displayEnumerator.Value).Data));
					}
					else
						overlayPoints.Add(GetCurvePoints(XFrom,XTo,new EmptyCollection()));

					if(((IScalarPlot)displayEnumerator.Value).ShowLimits&&((IScalarPlot) displayEnumerator.Value).Limits!=null)
					{
						LimitPlot limitPoints=new LimitPlot(((IScalarPlot) displayEnumerator.Value).Limits,plotresolution);
						// Widens the shared axis to take in the limit range. For example, an axis
						// of 0..100 with limits spanning -10..120 becomes -10..120.
						if(commonAxis.Count>0&&!((IScalarPlot) displayEnumerator.Value).ManualOverride)
						{
							IYaxis axis=(IYaxis)commonAxis[xaxis.PreferedChartIndex];
							axis.Size=new ScaleSize(Math.Min(axis.Size.Min,limitPoints.Size.Min),Math.Max(axis.Size.Max,limitPoints.Size.Max));
						}

						// More than one limit set gives five band curves computed over the data's
						// x range. They are added from high to low (danger, alert, reference,
						// alert, danger) and all share the overlay's chart y axis.
						if(((IScalarPlot) displayEnumerator.Value).Limits.Count>1)
						{
							LimitComputer limitComputer=new LimitComputer(((IScalarPlot) displayEnumerator.Value).Limits,plotresolution,((IScalarPlot) displayEnumerator.Value).Data.MinX,((IScalarPlot) displayEnumerator.Value).Data.MaxX);
							overlayPoints.Add(GetCurvePoints(XFrom,XTo,limitComputer.DangerHighPoints()));
							curve=new Curve(new PlotSerieSettingEx(CompassColor.Danger,xaxis.PreferedChartYaxis){curveindex=plotserie++});
							MainSetup.Curves.Add(curve);

							overlayPoints.Add(GetCurvePoints(XFrom,XTo,limitComputer.AlertHighPoints()));
							curve=new Curve(new PlotSerieSettingEx(CompassColor.Alert,xaxis.PreferedChartYaxis){curveindex=plotserie++});
							MainSetup.Curves.Add(curve);

							overlayPoints.Add(GetCurvePoints(XFrom,XTo,limitComputer.ReferencePoints()));
							curve=new Curve(new PlotSerieSettingEx(CompassColor.Ok,xaxis.PreferedChartYaxis){curveindex=plotserie++});
							MainSetup.Curves.Add(curve);

							overlayPoints.Add(GetCurvePoints(XFrom,XTo,limitComputer.AlertLowPoints()));
							curve=new Curve(new PlotSerieSettingEx(CompassColor.Alert,xaxis.PreferedChartYaxis){curveindex=plotserie++});
							MainSetup.Curves.Add(curve);

							overlayPoints.Add(GetCurvePoints(XFrom,XTo,limitComputer.DangerLowPoints()));
							curve=new Curve(new PlotSerieSettingEx(CompassColor.Danger,xaxis.PreferedChartYaxis){curveindex=plotserie++});
							MainSetup.Curves.Add(curve);
						}
						else if(((IScalarPlot) displayEnumerator.Value).Limits.Count==1)
						{
							SetScalarLimits(((IScalarPlot) displayEnumerator.Value).Limits,xaxis,xaxis.PreferedChartYaxis);
						}
					}
					// The snapshot reference gets its own chart y axis from its settings and is
					// drawn in the OK colour.
					if(((IScalarPlot) displayEnumerator.Value).ShowSnapShot&&((IScalarPlot) displayEnumerator.Value).RefPlot!=null)
					{
						((IScalarPlot) displayEnumerator.Value).RefPlot.ReferenceSettings.PreferedChartYaxis=GetAxisIndex(((IScalarPlot) displayEnumerator.Value).RefPlot.ReferenceSettings);
						DefineOverlayChartYaxis(((IScalarPlot) displayEnumerator.Value).RefPlot.ReferenceSettings);
						overlayPoints.Add(GetCurvePoints(XFrom,XTo,((IScalarPlot) displayEnumerator.Value).RefPlot.ReferenceData));
						curve=new Curve(new PlotSerieSettingEx(CompassColor.Ok,((IScalarPlot) displayEnumerator.Value).RefPlot.ReferenceSettings.PreferedChartYaxis){curveindex=plotserie++});
						MainSetup.Curves.Add(curve);
					}
				}
			}
			// The setup is handed over and loaded before the point data is assigned to the driver.
			SetupYAxes(definedAxis);
			MainSetup.xaxis=XAxis;
			driver.Setup=MainSetup;
			driver.LoadSetup();
			driver.PlotdataArray=(ArrayList)chartFXData;
		}

		/// <summary>
		/// Rebuilds the polar auxiliary chart for cursor position index. Curve 0 is the polygon of
		/// every overlay's last value; after it come limit circles for each overlay with exactly
		/// one limit set, then one min-max radial line per loaded overlay. If no overlay adds a
		/// polygon point, nothing is loaded into the auxiliary driver.
		/// </summary>
		public override void UpdateAuxplot(double index)
		{
			xyPoints=new ArrayList();
			auxPlotSerie=0;
			AuxSetup = new XYChartSetup(DisplayDriverType.EGT);
			ArrayList xPoints=new ArrayList();
			ArrayList yPoints=new ArrayList();

			Curve curve=new Curve(new PlotSerieSettingEx(CompassColor.C1,0){curveindex=auxPlotSerie++});
			AuxSetup.Curves.Add(curve);
			for(int i=0;i<overlays.Count;i++)
			{
				IDictionaryEnumerator displayEnumerator=GetOverLayFromDisplayIndex(i);
				if(displayEnumerator!=null&&((IScalarPlot) displayEnumerator.Value).Axis.Units.IsLoaded&&((IScalarPlot) displayEnumerator.Value).Data.Count>0&&((IScalarPlot) displayEnumerator.Value).Displayable)
				{
					if(!(index<((IScalarPlot) displayEnumerator.Value).Data.MinX&&index>((IScalarPlot) displayEnumerator.Value).Data.MaxX))
					{
						IScalarPoint yvalue=GetYValue(((IScalarPlot) displayEnumerator.Value).Data,index);
						// The angle comes from the loop's display index i, so the i-th overlay
						// always sits at GetAngularPosition(i).
						double angularPosition=GetAngularPosition(i);
						// An invalid last value or a NaN angle adds a null point instead, so the
						// overlay still takes its place in the polygon lists.
						if(!(yvalue.YLast.Invalid||double.IsNaN(angularPosition)))
						{
							PolarPoint point=new PolarPoint(MagnitudeAdjusted(yvalue.YLast.Value),angularPosition);
							xPoints.Add(point.X);
							yPoints.Add(point.Y);
						}
						else
						{
							xPoints.Add(compass_null_value);
							yPoints.Add(compass_null_value);
						}
					}
				}
			}
			
			if(xPoints.Count>0&&yPoints.Count>0)
			{
				// Repeating the first point closes the polygon back to its start; with three
				// overlays, each list holds four points.
				xPoints.Add(xPoints[0]);
				yPoints.Add(yPoints[0]);

				xyPoints.Add(xPoints);
				xyPoints.Add(yPoints);

				for(int i=0;i<overlays.Count;i++)
				{
					IDictionaryEnumerator displayEnumerator=GetOverLayFromDisplayIndex(i);
					// Only a single limit set is drawn as circles. Each valid level, from HighHigh
					// down to LowLow, adds one circle curve whose radius is scaled like the data.
					if(displayEnumerator!=null&&((IScalarPlot) displayEnumerator.Value).Axis.Units.IsLoaded&&((IScalarPlot) displayEnumerator.Value).ShowLimits&&((IScalarPlot) displayEnumerator.Value).Limits!=null&&((IScalarPlot) displayEnumerator.Value).Limits.Count==1)
					{
						if(!((IScalarPlot) displayEnumerator.Value).Limits[0].HighHigh.Invalid)
						{
							curve=new Curve(new PlotSerieSettingEx(CompassColor.Danger,0){curveindex=auxPlotSerie++});
							AuxSetup.Curves.Add(curve);
							foreach(IList list in GetLimitCircle(MagnitudeAdjusted(((IScalarPlot) displayEnumerator.Value).Limits[0].HighHigh.Value)))
							{
								xyPoints.Add(list);
							}
						}
						if(!((IScalarPlot) displayEnumerator.Value).Limits[0].High.Invalid)
						{
							curve=new Curve(new PlotSerieSettingEx(CompassColor.Alert,0){curveindex=auxPlotSerie++});
							AuxSetup.Curves.Add(curve);
							foreach(IList list in GetLimitCircle(MagnitudeAdjusted(((IScalarPlot) displayEnumerator.Value).Limits[0].High.Value)))
							{
								xyPoints.Add(list);
							}
						}
						if(!((IScalarPlot) displayEnumerator.Value).Limits[0].RefValue.Invalid)
						{
							curve=new Curve(new PlotSerieSettingEx(CompassColor.Ok,0){curveindex=auxPlotSerie++});
							AuxSetup.Curves.Add(curve);
							foreach(IList list in GetLimitCircle(MagnitudeAdjusted(((IScalarPlot) displayEnumerator.Value).Limits[0].RefValue.Value)))
							{
								xyPoints.Add(list);
							}
						}
						if(!((IScalarPlot) displayEnumerator.Value).Limits[0].Low.Invalid)
						{
							curve=new Curve(new PlotSerieSettingEx(CompassColor.Alert,0){curveindex=auxPlotSerie++});
							AuxSetup.Curves.Add(curve);
							foreach(IList list in GetLimitCircle(MagnitudeAdjusted(((IScalarPlot) displayEnumerator.Value).Limits[0].Low.Value)))
							{
								xyPoints.Add(list);
							}
						}
						if(!((IScalarPlot) displayEnumerator.Value).Limits[0].LowLow.Invalid)
						{
							curve=new Curve(new PlotSerieSettingEx(CompassColor.Danger,0){curveindex=auxPlotSerie++});
							AuxSetup.Curves.Add(curve);
							foreach(IList list in GetLimitCircle(MagnitudeAdjusted(((IScalarPlot) displayEnumerator.Value).Limits[0].LowLow.Value)))
							{
								xyPoints.Add(list);
							}
						}
					}
				}

				// Every loaded overlay gets a radial-line curve even without usable data, fed from
				// an empty collection, so curve indexes keep matching the list pairs in xyPoints.
				for(int i=0;i<overlays.Count;i++)
				{
					IDictionaryEnumerator displayEnumerator=GetOverLayFromDisplayIndex(i);
					if(displayEnumerator!=null&&((IScalarPlot) displayEnumerator.Value).Axis.Units.IsLoaded)
					{
						curve=new Curve(new PlotSerieSettingEx(((IScalarPlot) displayEnumerator.Value).Axis.CurveColor,0){curveindex=auxPlotSerie++,lineWidth=2,marker=2});
						AuxSetup.Curves.Add(curve);
						if(((IScalarPlot) displayEnumerator.Value).Data.Count>0&&((IScalarPlot) displayEnumerator.Value).Displayable)
						{
							if(!(index<((IScalarPlot) displayEnumerator.Value).Data.MinX&&index>((IScalarPlot) displayEnumerator.Value).Data.MaxX))
							{
								foreach(IList list in GetMinMaxRadialLine(GetYValue(((IScalarPlot) displayEnumerator.Value).Data,index),GetAngularPosition(i)))
								{
									xyPoints.Add(list);
								}
								// Skips the empty-collection fallback once the real radial line
								// has been added.
								continue;
							}
						}
						foreach(IList list in GetMinMaxRadialLine(GetYValue(new EmptyCollection(),index),GetAngularPosition(i)))
						{
							xyPoints.Add(list);
						}
					}
				}
				SetupAuxiliaryAxes();
				driver.AuxDriver.PlotdataArray=xyPoints;
				driver.AuxDriver.ReformatXaxis();
			}
		}

		/// <summary>
		/// Builds the auxiliary chart's single axis as a YaxisEGT copy of the first common axis. It
		/// is used as the horizontal axis, and that axis's caption becomes a bottom title in slot
		/// 1. When commonAxis is empty, nothing is built and no aux setup is loaded.
		/// </summary>
		private void SetupAuxiliaryAxes()
		{
			if(commonAxis.Count>0)
			{
				IYaxis commonYaxis=commonAxis[0] as IYaxis;
				IYaxis auxYaxis=new YaxisEGT();
				auxYaxis.CopyFrom(commonYaxis);
				driver.AuxDriver.SetTitleSettings(1,new TitleSettings(new Font("Tahoma",8),Color.FromKnownColor(KnownColor.Black),DockArea.Bottom,StringAlignment.Near,StringAlignment.Center));
				if(commonYaxis!=null)
				{
					driver.AuxDriver.SetPlotTitle(1,commonYaxis.CaptionText);
				}
				((XYChartSetup)AuxSetup).HorisontalAxis=auxYaxis;
				AuxSetup.yaxes.Add(auxYaxis);
				driver.AuxDriver.Setup=AuxSetup;
				driver.AuxDriver.LoadSetup();
			}
		}

		/// <summary>
		/// Maps a value onto a radius from 0 to the common axis maximum, and clamps values below
		/// the axis minimum to 0. With an axis of 20..100, 60 gives 100*(60-20)/80 = 50, and 10
		/// gives 0.
		/// </summary>
		private double MagnitudeAdjusted(double magnitude)
		{
			ScaleSize axisSize=new ScaleSize(((IYaxis)commonAxis[0]).Size.Min,((IYaxis)commonAxis[0]).Size.Max);
			return Math.Max(axisSize.Max*(magnitude-axisSize.Min)/(axisSize.Max-axisSize.Min),0d);
		}
		/// <summary>
		/// Returns an x list and a y list for one overlay's spread at the cursor. With both min and
		/// max valid, it samples Plotpoints radii from min towards max along the angle; min 10 and
		/// max 30 give 10, 10.1, ... 29.9. With only one of them valid it gives a single point, and
		/// otherwise a null point.
		/// </summary>
		private IList GetMinMaxRadialLine(IScalarPoint point, double angle)
		{
			ArrayList returner=new ArrayList();
			ArrayList xPoints=new ArrayList();
			ArrayList yPoints=new ArrayList();
			if(!point.YMin.Invalid&&!point.YMax.Invalid&&!double.IsNaN(angle))
			{
				double max=MagnitudeAdjusted(point.YMax.Value);
				double min=MagnitudeAdjusted(point.YMin.Value);
				for(int t=0;t<Plotpoints;t++)
				{
					PolarPoint result=new PolarPoint((max-min)*t/(double)Plotpoints+min,angle);
					xPoints.Add(result.X);
					yPoints.Add(result.Y);
				}
			}
			else if(!point.YMax.Invalid&&!double.IsNaN(angle))
			{
				PolarPoint result1=new PolarPoint(MagnitudeAdjusted(point.YMax.Value),angle);
				xPoints.Add(result1.X);
				yPoints.Add(result1.Y);
			}
			else if(!point.YMin.Invalid&&!double.IsNaN(angle))
			{
				PolarPoint result1=new PolarPoint(MagnitudeAdjusted(point.YMin.Value),angle);
				xPoints.Add(result1.X);
				yPoints.Add(result1.Y);
			}
			else
			{
				xPoints.Add(compass_null_value);
				yPoints.Add(compass_null_value);
			}
			returner.Add(xPoints);
			returner.Add(yPoints);
			return returner;
		}

		/// <summary>
		/// Spreads the overlays evenly when no angles are set: with 4 visible overlays, index 1
		/// gives 90 and index 3 gives 270.
		/// </summary>
		private double GetAngularPosition(int index)
		{
			if(angularPositions.Length==0)
			{
				return index*360/VisibleOverlayCount;
			}
			else if(index<angularPositions.Length)
				return angularPositions[index];
			else
				return double.NaN;
		}
	}
}
