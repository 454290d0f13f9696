/*
 * Shows the six interleaved machine-state series as six curves on the selector chart, each one
 * resampled through MachineStateDisplayHelper over the selector's x range.
 */
using System;
using System.Collections;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.Plot.PlotCursor;
using ChartFX.WinForms;

namespace NorsaVex.Compass.Plot.Displays
{
	public class MachineStateSelectorDisplay:SelectorDisplay
	{
		private MachineStateDisplayHelper msHelper;
		public MachineStateSelectorDisplay(UIDeltaCursor uidelta,ChartDriver driver,IScalarData rawsovs,DateTime reqTime,IXaxis xAxis):base(uidelta,driver,rawsovs,reqTime,xAxis,false)
		{
			this.uidelta=uidelta;
			selectorDriver=driver;
			RequestTime=reqTime;
			// RequestTime is set first because the helper takes its value at construction.
			msHelper=new MachineStateDisplayHelper(XAxis,RequestTime);
			selectorDriver.Init();
		}
		/// <summary>
		/// Leaves the chart untouched when the source is missing or empty. Otherwise it adds one
		/// curve per state, then loads the setup, the data and the y scale from the source's min
		/// and max.
		/// </summary>
		public override void Refresh()
		{
			if(source==null||source.Count==0)
			{
				return;
			}
			MinMaxComputer minmax=new MinMaxComputer(source);
			int curveCount=0;
			for(int i=0;i<6;i++)
			{
				PlotSerieSettingEx settings=new PlotSerieSettingEx(CompassColor.C1,0) {curveindex=curveCount++};
				SelectorSetup.Curves.Add(new Curve(settings));
			}
			selectorDriver.Setup= SelectorSetup;
			selectorDriver.LoadSetup();
			selectorDriver.PlotdataArray=(ArrayList)chartFXData;
			((SelectorDriver)selectorDriver).InitializeYScale((float)minmax.MinValue,(float)minmax.MaxValue);

		}
		internal override IList chartFXData
		{
			get
			{
				ArrayList returner=new ArrayList();
				// The first entry is the x labels, followed by one point list for each state
				// offset from 0 to 5.
				returner.Add(XAxis.GetXLabels(source));
				for(int ms=0;ms<6;ms++)
				{
					returner.Add(GetCurvePoints(msHelper.GetSelection(GetXvalue(0),GetXvalue(plotresolution-1),CILsource,ms)));
				}
				return returner;
			}
		}

		/// <summary>
		/// Returns the largest X in from..to at which any state has a valid min or max, or 0 when
		/// none does.
		/// </summary>
		public override double GetNewestData(double from, double to)
		{
			double returner=0;
			for(int i=0;i<6;i++)
			{
				IScalarData selection=msHelper.GetSelection(from,to,CILsource,i);
				for(int t=0;t<selection.Count;t++)
				{
					if(returner<selection[t].X)
					{
						if(!selection[t].YMax.Invalid||!selection[t].YMin.Invalid)
						{
							returner=selection[t].X;
						}
					}
				}
			}
			return returner;
		}
	}
}
