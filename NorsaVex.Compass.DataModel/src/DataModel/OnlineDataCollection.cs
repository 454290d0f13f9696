/*
 * Exposes a sorted time-to-value dictionary as scalar data, where each point's three measurement
 * values are the same stored value. The constructor scans the dictionary once to fix Count, MinX
 * and MaxX. The indexer reads the dictionary reference on each call, so later changes to the
 * dictionary show up in points but not in those three figures. Like the empty collection, it
 * reports itself loaded, with zero rpm and zero offset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;

namespace NorsaVex.Compass.DataModel
{
	public class OnlineDataCollection : ScalarDataBaseclass, IScalarData
	{
		private double measstarttime, measendtime;
		private int measpoints;
		private SortedDictionary<DateTime,float> data;
		
		public OnlineDataCollection(SortedDictionary<DateTime,float> data)
		{			
		  	this.data = data;
			// Starts at the latest and earliest DateTime so that the first key replaces both; an
			// empty dictionary leaves MinX above MaxX with Count 0.
			this.measstarttime = UnixTime.FromDateTime(DateTime.MaxValue);
			this.measendtime = UnixTime.FromDateTime(DateTime.MinValue);
			this.measpoints = 0;
			
			foreach(KeyValuePair<DateTime,float> pair in data)
			{
				if (UnixTime.FromDateTime(pair.Key) > measendtime)
					measendtime = UnixTime.FromDateTime(pair.Key);
				if (UnixTime.FromDateTime(pair.Key) < measstarttime)
					measstarttime = UnixTime.FromDateTime(pair.Key);
				
				measpoints ++;
			}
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

		public IScalarPoint GetFromIndex(int index)
		{
			// The keys are copied into a new array on each access, so reading all n points costs
			// on the order of n² steps.
			DateTime[] dates = new DateTime[data.Keys.Count];
			data.Keys.CopyTo(dates, 0);
			if (index >= 0 && index < data.Count) return new DefaultScalarPoint(UnixTime.FromDateTime(dates[index]),new MeasurementValue(data[dates[index]]),new MeasurementValue(data[dates[index]]),new MeasurementValue(data[dates[index]]));
			// An out-of-range index returns the first key's time with invalid values; with an
			// empty dictionary, dates[0] throws IndexOutOfRangeException.
			return new DefaultScalarPoint(UnixTime.FromDateTime(dates[0]), MeasurementValue.InvalidValue, MeasurementValue.InvalidValue, MeasurementValue.InvalidValue);
		}

		public IScalarPoint this[int index]
		{
			get { return GetFromIndex(index); }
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
                measstarttime = value;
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
                measendtime = value;
			}
		}

		#endregion

        public DateTime TimeStamp
        {
            get
            {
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
                if (Count == 0) return 1;
                // Example: 10 points spanning 90 seconds give 9.
                return (MaxX - MinX) / Count;
            }
        }

		public float Rpm
		{
			get{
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
			get{
				return 0;
			}
		}
	}
}
