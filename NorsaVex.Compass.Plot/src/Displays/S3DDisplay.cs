/*
 * Draws one curve per loaded overlay on a single S3D chart, plotting each sample's YMax. Refresh
 * walks the overlays in display order, registers the Y axis of each displayable one, and adds a
 * curve and a point list for every loaded overlay. It then configures the Y axes and hands the
 * setup and chartFXData to the driver.
 */
using System;
using System.Collections;
using ChartFX.WinForms;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.Plot.Axes;

namespace NorsaVex.Compass.Plot.Displays
{
	public class S3DDisplay : Display
	{
		public S3DDisplay(ChartDriver chart, IScalarData source, IXaxis xAxis)
			: base(chart, source, xAxis)
		{
			commonAxis		=	new ArrayList();
			definedAxis		=	new SortedList();
			MainSetup		=	new ChartSetup(DisplayDriverType.S3D);
			driver.Init();
		}

		public override void Refresh()
		{
			for(int i = 0; i<overlays.Count; i++)
			{
				IDictionaryEnumerator enumerator=GetOverLayFromDisplayIndex(i);

				if(enumerator!=null && (enumerator.Value as IScalarPlot).Axis.Units.IsLoaded)
				{
					IYaxis yAxis=(enumerator.Value as IScalarPlot).Axis;
					if((enumerator.Value as IScalarPlot).ManualOverride)
					{
						yAxis.ManualOverride = true;
						yAxis.Size = new ScaleSize((enumerator.Value as IScalarPlot).ScaleMin, (enumerator.Value as IScalarPlot).ScaleMax);
					}

					// Only displayable overlays get an axis index and a defined chart axis; the
					// others keep their current PreferedChartYaxis.
					if((enumerator.Value as IScalarPlot).Displayable)
					{
						yAxis.PreferedChartYaxis = GetAxisIndex(yAxis);
						DefineOverlayChartYaxis(yAxis);
					}

					// The curve is added even when its data is replaced by an empty collection,
					// which keeps curve indices aligned with the overlayPoints entries.
					PlotSerieSettingEx psc	=	new PlotSerieSettingEx(yAxis.CurveColor, yAxis.PreferedChartYaxis);
					psc.curveindex	=	plotserie++;
					MainSetup.Curves.Add(new Curve(psc));

					// Overlays whose axis is a YaxisMS are plotted as empty.
					if ((enumerator.Value as IScalarPlot).Displayable && (enumerator.Value as IScalarPlot).Axis.GetType() != typeof(YaxisMS))
					{
						overlayPoints.Add(GetCurvePoints(XFrom, XTo,(enumerator.Value as IScalarPlot).Data));
					}
					else
					{
						overlayPoints.Add(GetCurvePoints(XFrom, XTo, new EmptyCollection()));
					}
				}
			}
			
			SetupYAxes(definedAxis);

			this.MainSetup.xaxis		=	XAxis;

			driver.Setup			=	MainSetup;
			driver.LoadSetup();

			driver.PlotdataArray	=	(ArrayList)chartFXData;
			driver.ReloadXaxis(this.XAxis);
		}
		/// <summary>
		/// Reads xAxis.PlotPoints entries and uses YMax, not YLast; points with both YMin and YMax
		/// invalid become compass_null_value.
		/// </summary>
		protected override ArrayList GetCurvePoints(double fromIndex, double toIndex, IScalarData data)
		{
			IScalarData		selection		=	GetSelection(fromIndex, toIndex, data);
			ArrayList		points			=	new ArrayList();

			for(int index=0; index<xAxis.PlotPoints; index++)
			{
				if(selection[index].YMin.Invalid && selection[index].YMax.Invalid)
				{
					points.Add(compass_null_value);
					continue;
				}
				points.Add(Convert.ToDouble((float)selection[index].YMax));
			}

			return points;
		}
	}
}
