/*
 * Formats time-overlay x labels as vertical date/time text. GetXLabels first calls quatifyDate,
 * which picks a time granularity from the mean spacing of the points and sets the first label
 * index. formatDate then rounds each point's time to that granularity. Because of this order, dtc
 * and dtc_seconds are only valid after GetXLabels has run quatifyDate on the same data.
 */
using System;
using System.Collections;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.DataModel;
using DUTime = NorsaVex.CompassCore.DataCollectorFacade.DataModel.UnixTime;

namespace NorsaVex.Compass.Plot.Axes
{
	public class XaxisTimeOverlay : XaxisDateTime
	{
		private enum deltaTimeClass 
		{ 
			dtc_full, 
			dtc_10sec, 
			dtc_1min, 
			dtc_10min, 
			dtc_30min, 
			dtc_1hour, 
			dtc_1day
		}
		/// <summary>
		/// Seconds for each deltaTimeClass entry, in the same order as the enum. The 0 entry stops
		/// the search in quatifyDate.
		/// </summary>
		private double[] deltaTimeSec = new double[]{0, 10, 60, 600, 1800, 3600, 60*60*24};
		private int dtc = 0;
		private double dtc_seconds = 0;
		private int firstDataIndex = 0;
		public XaxisTimeOverlay(int plotPoints) : base(plotPoints)
		{
		}

		public override short LabelAngle
		{
			get
			{
				return -90;
			}
		}
		private void quatifyDate(IScalarData data)
		{
			double t0= data[0].X;
			// Mean time per point over the plot. For example, 100 points spanning 6000 s give 60.
			double deltaTBar = (data[PlotPoints-1].X-t0)/PlotPoints;
			dtc = 6;
			// Counts down from one day to the largest step that does not exceed the mean spacing.
			// With 60 s the loop stops at index 2, a 60 s step. A negative spacing would pass the
			// 0 entry.
			while (deltaTBar<deltaTimeSec[dtc])
			{
				dtc--;
			}
			dtc_seconds = deltaTimeSec[dtc];
			// first value to show
			for(int i=0, n=plotpoints/LabelsOnAxis; i<n;i++)
			{
				if (data[i].YLast.Invalid == false)
				{
					firstDataIndex = i;
					break;
				}
			}
			if (firstDataIndex > 0)
			{
				FirstLabelX = firstDataIndex;
			}
		}

		private string formatDate(double unixTime)
		{
			switch (dtc)
			{
				case 0:		//Full show date and time
				case 1:		//Show time in seconds
					return DUTime.Format2LineString(unixTime);					
				case 2:		//Show time in minutes
					return DUTime.Format2LineString(unixTime);
				case 3:		//Show time in 10 minutes
				case 4:		//Show time in 30 minutes
					// Flooring to a multiple of dtc_seconds snaps labels to whole 10 or 30 minute
					// marks. For example, 10:17:42 on a 600 s step shows as 10:10:00.
					return DUTime.Format2LineString(Math.Floor(unixTime/dtc_seconds)*dtc_seconds);
				case 5:		//Show time in one hours
					return DUTime.Format2LineString(Math.Floor(unixTime/dtc_seconds)*dtc_seconds);
				case 6:		//Show data in one day
					return DUTime.Format2String(unixTime, "yyyy-MM-dd");
				default:
					return DUTime.Format2LineString(unixTime);
			}
		}

		public override IList GetXLabels(IScalarData data)
		{
			this.quatifyDate(data);
			ArrayList ar = new ArrayList();
			for (int iPos = 0; iPos < PlotPoints; iPos++)
			{
				ar.Add(this.formatDate(data[iPos].X));
			}
			return ar;
		}

		public override int LabelsOnAxis
		{
			get { return 4; }
		}

		public override double LabelStep
		{
			get { return PlotPoints / LabelsOnAxis; }
		}
	}
}
