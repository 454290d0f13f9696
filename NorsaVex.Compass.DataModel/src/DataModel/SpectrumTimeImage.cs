using System;
using System.Collections;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.ServerCommunication;

namespace NorsaVex.Compass.DataModel
{
	/// <summary>
	/// Times of stored spectra
	/// </summary>
	public class SpectrumTimeImage : ScalarDataBaseclass, IScalarData, IEnumerable, IModel
	{
		
		/// <summary>
		/// Each instance holds the times of the stored spectra of one node; each time is drawn as a
		/// marker point.
		/// </summary>
		NodeKey key;
		DateTime startTime, endTime;
		int numberOfPlotSteps, maxPoints;
		
		string name;
		double measstarttime;
		double measendtime;
		bool isLoaded;
		double[] dates;

		/// <summary>
		/// Initializes a new instance of the <see cref="SpectrumTimeImage"/> class.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="start">The start.</param>
		/// <param name="end">The end.</param>
		/// <param name="maxPoints">The max points.</param>
		public SpectrumTimeImage(NodeKey key, DateTime start, DateTime end, int numberOfPlotSteps, int maxPoints)
		{
			this.key = key;
			this.startTime = start;
			this.endTime = end;
			this.maxPoints = maxPoints;
			this.numberOfPlotSteps = numberOfPlotSteps;
			isLoaded = false;

			this.Refresh();
		}

		/// <summary>
		/// Determines whether this instance is loaded.
		/// </summary>
		/// <returns>
		/// 	<c>true</c> if this instance is loaded; otherwise, <c>false</c>.
		/// </returns>
		public bool IsLoaded
		{
			get { return isLoaded; }
		}

		/// <summary>
		/// Returns an enumerator over the points.
		/// </summary>
		/// <returns>The enumerator.</returns>
		public new IEnumerator GetEnumerator()
		{
			return new Enumerator(this);
		}

		/// <summary>
		/// Get item count.
		/// </summary>
		public int Count
		{
			get 
			{
				if (dates != null) return dates.Length;
				else return 0;
			}
		}

		/// <summary>
		/// Get item at index.
		/// </summary>
		public IScalarPoint this[int index] 
		{ 
			get 
			{
				// Only times after the start and up to and including the end get a bar from 0 to
				// 1; times outside that window give all-invalid values and are not drawn.
				if (dates[index] > UnixTime.FromDateTime(startTime) && dates[index] <= UnixTime.FromDateTime(endTime))
                    return new DefaultScalarPoint(dates[index], new MeasurementValue(0), new MeasurementValue(1), new MeasurementValue((float)MeasurementValue.InvalidValue));
				else

					return new DefaultScalarPoint(dates[index], new MeasurementValue((float)MeasurementValue.InvalidValue), 
						new MeasurementValue((float)MeasurementValue.InvalidValue), new MeasurementValue((float)MeasurementValue.InvalidValue));
				
			}
		}

		/// <summary>
		/// Requests data.
		/// </summary>
		public void Refresh()
		{
			requestData();
		}

		/// <summary>
		/// Name of the plot.
		/// </summary>
		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		/// <summary>
		/// Minimum x value
		/// </summary>
		public double MinX
		{
			get { return measstarttime; }
			set { this.measstarttime = value; }
		}

		/// <summary>
		/// Maximim x value
		/// </summary>
		public double MaxX
		{
			get { return measendtime; }
			set { this.measendtime = value; }
		}

		/// <summary>
		/// Time of last measurement.
		/// </summary>
		public DateTime TimeStamp
		{
			get { return UnixTime.ToDateTime(MaxX); }
		}

		/// <summary>
		/// Resolution of x axis.
		/// </summary>
		public double XResolution
		{
			get { if (this.Count != 0) return (this.MaxX - this.MinX) / this.Count; return 1.0; }
		}

		/// <summary>
		/// Revolutions per minute
		/// </summary>
		public float Rpm
		{
			get { return 0; }
		}

		/// <summary>
		/// helper method to get Cpb offset for specific plots
		/// </summary>
		public int CPBOffset	{ get { return 0; } }

		/// <summary>
		/// Requests the plot data
		/// </summary>
		void requestData()
		{
			// The request returns plain Unix times, with no measurement values.
			GetArrayTimes r = new GetArrayTimes(key.ToString(), UnixTime.FromDateTime(startTime), UnixTime.FromDateTime(endTime), numberOfPlotSteps, maxPoints);
			r.FinishedEvent += new NorsaVex.Compass.ServerCommunication.Request.DelegateForRequest(recieveData);
			r.RequestService = DataModelSubsystem.WebRequestService;
			r.BeginAsync();
		}


        /// <summary>
        /// Revieves plot data.
        /// </summary>
        /// <param name="req">The req.</param>
		void recieveData(NorsaVex.Compass.ServerCommunication.Request req)
		{
			GetArrayTimes r = (GetArrayTimes)req;
            if (r.FinishedResult == Request.FinishedResults.Done)
            {
				this.dates =  r.GetResults();
                isLoaded = true;
            }
			// The bounds come from the first and last entries, which assumes the server returns
			// the times in ascending order.
			this.MinX = Count > 0 ? this[0].X : 0;
			this.MaxX = Count > 0 ? this[Count - 1].X : 0;
			// Observers are notified even if the request failed.
			Notify();
		}
	}
}
