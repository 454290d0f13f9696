/*
 * Holds a single segment's data and display options as an orbit-derived plot.
 */
using System.Collections.Generic;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.Extensions;
using NorsaVex.Compass.PlotInternals;

namespace NorsaVex.Compass.Plot
{
	public class SegDataPlot : OrbitPlot, ISegPlot
	{
		public bool ShowProfileLimits { get; set; }
		public bool IsPoleNumberClockwise { get; set; }
		public SingleSegData SingleSeg { get; set; }
		public ILimits ArrayLimits {get; set;}
		public List<SensorInfo> VisibleSensors { get; set; }

		private bool xChManualOverride;
		private double xChScaleMax = 1;
		private double xChScaleMin = 1;

		public int MinPoleIndex { get; set; }
		public int MaxPoleIndex { get; set; }
		public int MaxSensIndex { get; set; }
		public int MinSensorIndex { get; set; }

		/// <summary>
		/// The base receives null in place of its data, so the segment data lives only in
		/// SingleSeg; the two Y axes go to the base unchanged.
		/// </summary>
		public SegDataPlot(SingleSegData data, IYaxis axisX, IYaxis yaxisXChannel)
			: base(null, axisX, yaxisXChannel)
		{
			SingleSeg = data;
			IsPoleNumberClockwise = false;
		}
	}

}
