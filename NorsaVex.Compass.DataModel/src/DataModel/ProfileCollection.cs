using System;
using System.Collections;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.PlotServer;
using NorsaVex.Compass.ServerCommunication;


namespace NorsaVex.Compass.DataModel
{
	/// <summary>
	/// Container for profile data class.
	/// </summary>
	public class ProfileCollection : ScalarDataBaseclass, IScalarDataList, IEnumerable, IModel
	{
		/// <summary>
		/// Each instance holds one list of speed profiles for a node and time window; every profile
		/// is exposed as a SingleProfile.
		/// </summary>
		NodeKey key;
		DateTime startTime, endTime;
        int    maxPoints;
        BufferAdjust adjustDirection;

		string name;
		Point[] eventPlotData;
		CPoint[] combinedPlotData;
		Profile[] profileData ;
		Dut[] dutData ;
		Di[] diData ;
		Mst[] mstData ;
		SpectrumInfo spectrumData;
		RuCdInfo rucdData;
		double minz;
		double maxz; 
		bool isLoaded;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProfileCollection"/> class.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="start">The start.</param>
        /// <param name="end">The end.</param>
        /// <param name="maxPoints">The max points.</param>
        /// <param name="adjustDirection">The adjust direction.</param>
		public ProfileCollection(NodeKey key, DateTime start, DateTime end, int maxPoints, BufferAdjust adjustDirection)
		{
			this.key = key;
			this.startTime = start;
			this.endTime = end;
			this.maxPoints = maxPoints;

			// The Z range is fixed from the requested window at construction and is not updated
			// from the received data.
			minz = UnixTime.FromDateTime(start);
			maxz = UnixTime.FromDateTime(end);

            this.adjustDirection = adjustDirection;
			isLoaded = false;

			// The request is asynchronous, so Count is 0 until recieveData has run.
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
		/// Gets the is tracking.
		/// </summary>
		/// <value>The is tracking.</value>
		public bool IsTracking
		{
			get { return false;}
		}

		/// <summary>
		/// Gets the min Z.
		/// </summary>
		/// <value>The min Z.</value>
		public double MinZ 
		{ 
			get { return minz; } 
		}
	
		/// <summary>
		/// Gets the max Z.
		/// </summary>
		/// <value>The max Z.</value>
		public double MaxZ 
		{ 
			get { return maxz; } 
		}

		/// <summary>
		/// Gets the count.
		/// </summary>
		/// <value>The count.</value>
		public int Count 
		{ 
			get { if (profileData != null) return profileData.Length; else return 0; } 
		}

        /// <summary>
        /// Item at index.
        /// </summary>
        /// <value></value>
		public IScalarData this[int index] 
		{ 
			// A new wrapper is built on each access and takes the collection's current Name.
			get { return new SingleProfile(profileData[index])
				  {
					  Name = this.name
				  };
				} 
        }

		/// <summary>
		/// Returns and IEnumerator of IScalarData item vith the case of a profil of IScalarPoint items.
		/// </summary>
		/// <returns></returns>
		public new IEnumerator GetEnumerator() { return new Enumerator(this); }

		/// <summary>
		/// Refreshes data from server.
		/// </summary>
		public void Refresh()
		{
			this.requestData();		
		}

		/// <summary>
		/// Name of Profile
		/// </summary>
		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		#region private methods
		/// <summary>
		/// Requests the profile data data
		/// </summary>
		void requestData()
		{
			// Profiles are always requested at event resolution; the adjust direction is passed on
			// to the server unchanged.
			GetPlotData r = new GetPlotData(key.ToString(), UnixTime.FromDateTime(startTime), UnixTime.FromDateTime(endTime), 
				Resolution.SOAPRESEVENT, maxPoints, adjustDirection);
			r.FinishedEvent += new NorsaVex.Compass.ServerCommunication.Request.DelegateForRequest(recieveData);
			r.RequestService = DataModelSubsystem.WebRequestService;
			r.BeginAsync();
		}

		/// <summary>
		/// Recieves profile data
		/// </summary>
		/// <param name="req">The req.</param>
        void recieveData(NorsaVex.Compass.ServerCommunication.Request req)
		{
			// The cast relies on this handler only ever being attached to a GetPlotData request in
			// requestData.
			GetPlotData r = (GetPlotData)req;
			if(r.FinishedResult == Request.FinishedResults.Done)
			{
				
				// call method to parse xml and fill all previously emty structures
				this.eventPlotData = r.GetResults(out combinedPlotData, out profileData, 
					out dutData, out diData, out mstData, out spectrumData, out rucdData);
				isLoaded = true;
				
				if(profileData != null)
				{

					// The last value of every non-empty profile is set to invalid, so the final
					// point of a profile carries no last value.
					foreach(Profile profile in profileData)
						if (profile.data != null && profile.data.Length > 0)
							profile.data[profile.data.Length-1].pLast = (float)MeasurementValue.InvalidValue;
				}
			}
			// Observers are notified even if the request failed, and must check IsLoaded
			// themselves.
			Notify();
		}
		#endregion

		#region IEnumerator subclass
		/// <summary>
		/// Enumerator for ProfileCollections
		/// </summary>
		protected class Enumerator : IEnumerator
		{
			private IScalarDataList collection;
			/// <summary>
			/// The position starts before the first item, so MoveNext must be called before Current
			/// is read.
			/// </summary>
			int position = -1;

			internal Enumerator(IScalarDataList collection)
			{
				this.collection = collection;
			}

			/// <summary>
			/// Moves the next.
			/// </summary>
			/// <returns></returns>
			public bool MoveNext()
			{
				position++;
				return (position < collection.Count);
			}

			/// <summary>
			/// Resets this instance.
			/// </summary>
			public void Reset()
			{ 
				position = -1; 
			}

			/// <summary>
			/// Gets the current IScalarData item.
			/// </summary>
			public object Current
			{
				get { return collection[position]; }
			}
		}
		#endregion
	}
	
	/// <summary>
	/// Implements a single profile of speed dependent measurebetween min und max speed
	/// </summary>
	[Serializable]
	public class SingleProfile : ScalarDataBaseclass, IScalarData, IEnumerable, IModel
	{
		/// <summary>
		/// profile data class
		/// </summary>
		private Profile profile;
		private string name;

        /// <summary>
        /// Initializes a new instance of the <see cref="SingleProfile"/> class.
        /// </summary>
        /// <param name="profile">The profile.</param>
        public SingleProfile(Profile profile)
		{
			this.profile = profile;
		}
	
		/// <summary>
		/// Determines whether this instance is loaded.
		/// </summary>
		/// <returns>
		/// 	<c>true</c> if this instance is loaded; otherwise, <c>false</c>.
		/// </returns>
		public bool IsLoaded
		{ 
			// A profile counts as loaded once its data array exists, even if that array is empty.
			get { return this.profile.data != null; }
		}

		/// <summary>
		/// Returns an enumerator over the points.
		/// </summary>
		/// <returns>The enumerator.</returns>
		public new IEnumerator GetEnumerator()
		{
			return new ScalarDataBaseclass.Enumerator(this);
		}

		/// <summary>
		/// Number of data points.
		/// </summary>
		public int Count 
		{
			get { if(!IsLoaded) return 0; else return this.profile.data.Length; }
		}

		/// <summary>
		/// Item at index
		/// </summary>
		public IScalarPoint this[int index]
		{
			get 
			{ 
				// Point i is placed at lowerSpeed + i·(upperSpeed − lowerSpeed)/Length; with
				// speeds 600 to 1600 and 10 points, point 3 is at 900. The last point stays one
				// step below upperSpeed.
				if(this.profile.data.Length!=0)
                    return new ProfileDataPoint(profile.data[index], (index * ((profile.upperSpeed - profile.lowerSpeed) / (profile.data.Length)))+ profile.lowerSpeed );
				else
					return null; 
			}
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
		/// Lowest x value.
		/// </summary>
		public double MinX
		{
			// An empty profile reports 0 for both speed limits, so the range collapses.
			get { return Count == 0 ? 0 : profile.lowerSpeed; }
		}

		/// <summary>
		/// Largest x value.
		/// </summary>
		public double MaxX
		{
			get { return Count == 0 ? 0 : profile.upperSpeed; }
		}

		/// <summary>
		/// Time of last measurement.
		/// </summary>
		public DateTime TimeStamp
		{
			get { return UnixTime.ToDateTime(profile.Time); }
		}

		/// <summary>
		/// Resolution of x axis.
		/// </summary>
		public double XResolution
		{
			// The speed span divided by the point count equals the spacing used by the indexer;
			// 1000 rpm over 10 points gives 100.
			get { if (this.Count != 0) return (this.MaxX - this.MinX) / this.Count; return 1.0; }
		}

		/// <summary>
		/// Revolutions per minute.
		/// </summary>
		public float Rpm
		{ 
			get { return 0; }
		}

		/// <summary>
		/// helper method to get Cpb offset for specific plots
		/// </summary>
		public int CPBOffset	{ get { return 0; } }

	}

	
	/// <summary>
	/// Point struct holding data and default propertires.
	/// </summary>
	[Serializable]
	struct ProfileDataPoint : IScalarPoint
	{
		ProfilePoint point;
		float speed;

		internal ProfileDataPoint(ProfilePoint point, float speed)
		{
			this.point = point;
			this.speed = speed;
		}

		/// <summary>
		/// Gets the X.
		/// </summary>
		/// <value>The X.</value>
		public double X
		{
			get { return Convert.ToDouble(speed); }
		}

		/// <summary>
		/// Gets the Y min.
		/// </summary>
		/// <value>The Y min.</value>
		public MeasurementValue YMin
		{
			get {  return new MeasurementValue(point.pMin); }
		}

		/// <summary>
		/// Gets the Y max.
		/// </summary>
		/// <value>The Y max.</value>
		public MeasurementValue YMax
		{
			get { return new MeasurementValue(point.pMax); }
		}

		/// <summary>
		/// Gets the Y last.
		/// </summary>
		/// <value>The Y last.</value>
		public MeasurementValue YLast
		{
			get { return new MeasurementValue(point.pLast); }
		}
	}
}
