using System;
using System.Collections;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.PlotServer;
using NorsaVex.Compass.ServerCommunication;

namespace NorsaVex.Compass.DataModel
{
	/// <summary>
	/// Container for storing scalar data.
	/// </summary>
	class ScalarDataCollection : ScalarDataBaseclass, IScalarData, IEnumerable, IModel
	{
		/// <summary>
		/// Each instance holds one node's trend for a time window: combined (min, max, last) points
		/// followed by single-value event points.
		/// </summary>
		NodeKey key;
		DateTime startTime, endTime;
		int numberOfPlotSteps, maxPoints;
		
		string name;
		protected Point[] eventPlotData;
		protected CPoint[] combinedPlotData;
		Profile[] profileData;
		Dut[] dutData;
		Di[] diData;
		Mst[] mstData;
		SpectrumInfo spectrumData;
		RuCdInfo rucdData;
		double measstarttime;
		double measendtime;

		bool isLoaded;
		GetPlotEvents currentRequest;

		/// <summary>
		/// Initializes a new instance of the <see cref="ScalarDataCollection"/> class.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="start">The start.</param>
		/// <param name="end">The end.</param>
		/// <param name="maxPoints">The max points.</param>
		public ScalarDataCollection(NodeKey key, DateTime start, DateTime end, int numberOfPlotSteps, int maxPoints)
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
		/// StartTime
		/// </summary>
		public DateTime StartTime
		{
			get
			{
				return this.startTime;
			}
			set
			{
				this.startTime = value;
				Refresh();
			}
		}

		/// <summary>
		/// EndTime
		/// </summary>
		public DateTime EndTime
		{
			get
			{
				return this.endTime;
			}
			set
			{
				this.endTime = value;
				Refresh();
			}
		}

		/// <summary>
		/// Maximal number of points
		/// </summary>
		public int MaxPoints
		{
			get
			{
				return this.maxPoints;
			}
			set
			{
				this.maxPoints = value;
				Refresh();
			}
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
			// Count is the total of both arrays, and either array may be null.
			get { return (eventPlotData == null ? 0 : eventPlotData.Length) + (combinedPlotData == null ? 0 : combinedPlotData.Length); }
		}

		/// <summary>
		/// Get item at index.
		/// </summary>
		public virtual IScalarPoint this[int index] 
		{ 
			get 
			{
				// Indices below the combined length address combined points; the rest are shifted
				// into the event array. With 5 combined points, index 7 is event point 2.
				int combinedLength = (combinedPlotData == null ? 0 : combinedPlotData.Length);
				if (index < combinedLength)
					return new CombinedScalarPoint(combinedPlotData[index]); 
				else
					return new EventScalarPoint(eventPlotData[index - combinedLength]); 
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
			GetPlotEvents r = new GetPlotEvents(key.ToString(), UnixTime.FromDateTime(startTime), UnixTime.FromDateTime(endTime), numberOfPlotSteps, maxPoints);
			r.FinishedEvent += new NorsaVex.Compass.ServerCommunication.Request.DelegateForRequest(recieveData);
			r.RequestService = DataModelSubsystem.WebRequestService;
			currentRequest = r;
			r.BeginAsync();
		}


        /// <summary>
        /// Revieves plot data.
        /// </summary>
        /// <param name="req">The req.</param>
		void recieveData(NorsaVex.Compass.ServerCommunication.Request req)
		{
			GetPlotEvents r = (GetPlotEvents)req;
			if (r != currentRequest)
				return;
            if (r.FinishedResult == Request.FinishedResults.Done)
            {
                // call method to parse xml and fill all previously emty structures
                this.eventPlotData = r.GetResults(out combinedPlotData, out profileData,
                    out dutData, out diData, out mstData, out spectrumData, out rucdData);

                isLoaded = true;
            }
			// These bounds are recomputed even when the request failed, so the previous data or 0
			// remains.
			this.MinX = Count > 0 ? this[0].X : 0;
			this.MaxX = Count > 0 ? this[Count - 1].X : 0;
			// Observers are notified on both success and failure.
			Notify();
		}

		#region Points -------------------------------
		/// <summary>
        /// Point struct holding data and default propertires.
        /// </summary>
        [Serializable]
        private struct CombinedScalarPoint : IScalarPoint
		{
            CPoint point;
			internal CombinedScalarPoint(CPoint point)
            {
				this.point = point;
            }
            /// <summary>
            /// X value
            /// </summary>
            public double X
            {
                get { return point.pTime; }
            }

            /// <summary>
			/// Min Y value
            /// </summary>
            public MeasurementValue YMin
            {
				get { return new MeasurementValue(point.pMin); }
            }

            /// <summary>
			/// Max Y value
            /// </summary>
            public MeasurementValue YMax
			{
				get { return new MeasurementValue(point.pMax); }
            }

            /// <summary>
			/// Last Y value
            /// </summary>
            public MeasurementValue YLast
            {
				get { return new MeasurementValue(point.pLast); }
            }
        }
		
		/// <summary>
		/// Point struct holding data and default propertires.
		/// </summary>
		[Serializable]
		private struct EventScalarPoint : IScalarPoint
		{
			Point point;

			internal EventScalarPoint(Point point)
			{
				this.point = point;
			}

			/// <summary>
			/// X value
			/// </summary>
			public double X
			{
				get { return point.pTime; }
			}

			/// <summary>
			/// Min Y value
			/// </summary>
			public MeasurementValue YMin
			{
				// An event point has a single value, so min, max and last are all the same.
				get {  return new MeasurementValue(point.pVal); }
			}

			/// <summary>
			/// Max Y value
			/// </summary>
			public MeasurementValue YMax
			{
				get { return new MeasurementValue(point.pVal); }
			}

			/// <summary>
			/// Last Y value
			/// </summary>
			public MeasurementValue YLast
			{
				get { return new MeasurementValue(point.pVal); }
			}
		}
		#endregion
	}
}
