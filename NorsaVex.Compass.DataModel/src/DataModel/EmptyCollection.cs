/*
 * Placeholder scalar data set, named "No Data ...", that spreads its point count evenly between a
 * start and an end time so a plot can show an empty time axis. The first point carries two zero
 * values and an invalid third; every later point is fully invalid. It reports itself loaded, with
 * zero rpm and zero offset. The parameterless constructor gives 800 points over the range 0 to 0.
 */
using System;
using System.Collections;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;

namespace NorsaVex.Compass.DataModel
{
	public class EmptyCollection : NorsaVex.Compass.DataModel.ScalarDataBaseclass, NorsaVex.Compass.DataModel.IScalarData
	{
		private double measstarttime, measendtime;
		private int measpoints;
		
		public EmptyCollection()
		{			
			this.measstarttime = 0;
			this.measendtime = 0;
			this.measpoints = 800;
		}

		public EmptyCollection(double start, double end, int points)
		{			
			this.measstarttime = start;
			this.measendtime = end;
			this.measpoints = points;
		}

		#region IScalarData Members

		public bool IsLoaded
		{
			get { return true; }
		}

		#endregion

		#region IEnumerable Members

		public IEnumerator GetEnumerator()
		{
			return new Enumerator(this);
		}

		#endregion

		#region IList Members

		public int Count
		{
			get { return measpoints; }
		}

		public IScalarPoint this[int index]
		{
			get
			{
				// Step between points. Example: start 0, end 100 and 4 points give a step of 25,
				// so index 2 lies at 50. With 0 points the double division yields infinity or NaN
				// rather than throwing, and index 0 still returns the start time.
				double val =((measendtime - measstarttime) / Convert.ToDouble(measpoints));
				if (index == 0) 
					return new DefaultScalarPoint(measstarttime, new MeasurementValue(0), 
						new MeasurementValue(0), new MeasurementValue((float) MeasurementValue.InvalidValue));
				return new DefaultScalarPoint(measstarttime + (index * val),
					new MeasurementValue((float) MeasurementValue.InvalidValue), new MeasurementValue((float) MeasurementValue.InvalidValue), new MeasurementValue((float) MeasurementValue.InvalidValue));
			}
		}

		public string Name
		{
			get { return "No Data ..."; }
		}

		public double MinX
		{
			get
			{
				return measstarttime;
			}
			set
			{
				this.measstarttime = value;
			}
		}

		public double MaxX
		{
			get
			{
				return measendtime;
			}
			set
			{
				this.measendtime = value;
			}
		}

		#endregion

		public DateTime TimeStamp
		{
			get
			{
				// Both timestamps are taken from MaxX, the end of the range.
				return UnixTime.ToDateTime(this.MaxX);
			}
		}

		public DateTime LastTimeStamp
		{
			get
			{
				return UnixTime.ToDateTime(MaxX);
			}
		}

		public double XResolution
		{
			get
			{
				// Zero points return 1 to avoid dividing by zero; otherwise this equals the
				// indexer's step.
				if (Count == 0) return 1;
				return (MaxX - MinX) / Count;
			}
		}

		public float Rpm
		{
			get
			{
				return 0.0F;
			}
		}

		public float MaxRpm
		{
			get
			{
				return Rpm;
			}
		}

		public int CPBOffset
		{
			get
			{
				return 0;
			}
		}
	}
}
