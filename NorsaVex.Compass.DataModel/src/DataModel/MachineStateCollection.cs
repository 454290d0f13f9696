/*
 * Fetches machine-state event records for one node and time window from the plot server and
 * exposes them as a flat list of scalar plot points. Construction and every change to StartTime,
 * EndTime or MaxPoints start an asynchronous GetPlotEvents request. recieveData accepts only the
 * response to the latest request, keeps its records, recomputes the x range and calls Notify. Each
 * record is expanded into six points, one per machine state, so record r and state k sit at index
 * r*6+k. MachineStatePoint turns a record, the record before it and a state number into either an
 * invalid value or the level k+1.
 */
using System;
using System.Collections;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.PlotServer;
using NorsaVex.Compass.ServerCommunication;

namespace NorsaVex.Compass.DataModel
{
	/// <summary>
	/// Maskin state events
	/// </summary>
	public class MachineStateCollection : ScalarDataBaseclass, IScalarData, IEnumerable, IModel
	{
		
		NodeKey key;
		DateTime startTime, endTime;
		int numberOfPlotSteps, maxPoints;
		
		string name;
		/// <summary>
		/// GetResults fills all these arrays through out parameters; this class reads only mstData.
		/// </summary>
		Point[] eventPlotData;
		CPoint[] combinedPlotData;
		Profile[] profileData ;
		Dut[] dutData ;
		Di[] diData ;
		Mst[] mstData ;
		SpectrumInfo spectrumData;
		RuCdInfo rucdData;
		double measstarttime;
		double measendtime;

		bool isLoaded;
		/// <summary>
		/// Latest request started by requestData; responses from earlier requests are checked
		/// against it and dropped, so only the newest window reaches mstData.
		/// </summary>
		GetPlotEvents currentRequest;

		/// <summary>
		/// Initializes a new instance of the <see cref="MachineStateCollection"/> class.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="start">The start.</param>
		/// <param name="end">The end.</param>
		/// <param name="maxPoints">The max points.</param>
		public MachineStateCollection(NodeKey key, DateTime start, DateTime end, int numberOfPlotSteps, int maxPoints)
		{
			this.key = key;
			this.startTime = start;
			this.endTime = end;
			this.maxPoints = maxPoints;
			this.numberOfPlotSteps = numberOfPlotSteps;
			isLoaded = false;

			// The request runs asynchronously, so right after construction IsLoaded is false and
			// Count is 0 until recieveData runs.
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
				// Each setter issues its own request; setting StartTime and then EndTime sends
				// two, and only the second response is kept because currentRequest is replaced.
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
			get 
			{
				// Six points per record, one for each machine state; 10 records give a Count of
				// 60.
				if (mstData != null)  return mstData.Length * 6;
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
				// index/6 picks the record and index%6 the state. The first six indices have no
				// earlier record, so the record serves as its own predecessor; later ones use the
				// record one step back, e.g. index 14 gives record 2, predecessor (14-6)/6 = 1 and
				// state 2.
				if (index < 6)
                    return new MachineStatePoint(mstData[index/6], mstData[index/6], index % 6);
				else
                    return new MachineStatePoint(mstData[index/6], mstData[(index-6)/6], index % 6);
				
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
			// Count is six times the record count, so 10 records spanning 600 on the x axis give a
			// resolution of 600/60 = 10.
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
			// Stored before the request starts so recieveData can tell it apart from earlier
			// requests still in flight.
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
			// A response from a superseded request is ignored entirely, leaving data, range and
			// listeners untouched.
			if (r != currentRequest)
				return;
            // On any other finish result the arrays keep what an earlier response left and
            // isLoaded is unchanged, but the range is still recomputed and listeners are still
            // notified.
            if (r.FinishedResult == Request.FinishedResults.Done)
            {
                // call method to parse xml and fill all previously emty structures
                this.eventPlotData = r.GetResults(out combinedPlotData, out profileData,
                    out dutData, out diData, out mstData, out spectrumData, out rucdData);

                isLoaded = true;
            }
			// this[0] and this[Count-1] map to the first and last records, so the range runs from
			// the first record's Time to the last one's, or 0 to 0 with no data.
			this.MinX = Count > 0 ? this[0].X : 0;
			this.MaxX = Count > 0 ? this[Count - 1].X : 0;
			Notify();
		}
        

        /// <summary>
        /// Point struct holding data and default propertires.
        /// </summary>
        [Serializable]
        private struct MachineStatePoint : IScalarPoint
        {
            /// <summary>
            /// The record this point describes and its predecessor in mstData; machinestate is the
            /// state number taken from index%6.
            /// </summary>
            Mst point;
            Mst previous;
            int machinestate;
            internal MachineStatePoint(Mst point, Mst previous, int machinestate)
            {
				this.point = point;
                this.previous = previous;
				this.machinestate = machinestate;
            }
            /// <summary>
            /// X value
            /// </summary>
            public double X
            {
                get { return point.Time; }
            }

            /// <summary>
            /// Min Y value
            /// </summary>
            public MeasurementValue YMin
            {
                get
                { 
                    // State k gives level k+1 when its flag is set in this record or in its
                    // predecessor, and an invalid value otherwise. States 0 to 5 map to Otherwise,
                    // Stopped, Turning, RunUp, CoastDown and Running. For example, state 3 with
                    // RunUp set only in the predecessor still yields 4, which keeps a state's
                    // level on the record right after it was last set.
                    switch (machinestate)
                    {
                        case 0:
                            if (point.Value.Otherwise == false && previous.Value.Otherwise == false)
                                return MeasurementValue.InvalidValue;
                            else
                                return new MeasurementValue(1);
                        case 1:
                            if (point.Value.Stopped == false && previous.Value.Stopped == false)
                                return MeasurementValue.InvalidValue;
                            else
                                return new MeasurementValue(2);
                        case 2:
                            if (point.Value.Turning == false && previous.Value.Turning == false)
                                return MeasurementValue.InvalidValue;
                            else
                                return new MeasurementValue(3);
                        case 3:
                            if (point.Value.RunUp == false && previous.Value.RunUp == false)
                                return MeasurementValue.InvalidValue;
                            else
                                return new MeasurementValue(4);
                        case 4:
                            if (point.Value.CoastDown == false && previous.Value.CoastDown == false)
                                return MeasurementValue.InvalidValue;
                            else
                                return new MeasurementValue(5);
                        case 5:
                            if (point.Value.Running == false && previous.Value.Running == false)
                                return MeasurementValue.InvalidValue;
                            else
                                return new MeasurementValue(6);
                        // Reached only for a state number outside 0 to 5.
                        default:
                            return new MeasurementValue((float)MeasurementValue.InvalidValue);

                    }
                }
            }

            /// <summary>
            /// Max Y value
            /// </summary>
            public MeasurementValue YMax
            {
                // Min and max are the same level, so each point plots as a single value.
                get { return YMin; }
            }

            /// <summary>
            /// Last Y value
            /// </summary>
            public MeasurementValue YLast
            {
                get
                {
                    // Uses the same levels as YMin, but validity comes from this record's own flag
                    // or from its Last field matching the state's MachineState constant, not from
                    // the predecessor.
                    switch (machinestate)
                    {
                        case 0:
                            if (point.Value.Otherwise == false && point.Last != MachineState.XPOTHERW)
                                return MeasurementValue.InvalidValue;
                            else
                                return new MeasurementValue(1);
                        case 1:
                            if (point.Value.Stopped == false && point.Last != MachineState.XPSTOP)
                                return MeasurementValue.InvalidValue;
                            else
                                return new MeasurementValue(2);
                        case 2:
                            if (point.Value.Turning == false && point.Last != MachineState.XPTURNING)
                                return MeasurementValue.InvalidValue;
                            else
                                return new MeasurementValue(3);
                        case 3:
                            if (point.Value.RunUp == false && point.Last != MachineState.XPRUNUP)
                                return MeasurementValue.InvalidValue;
                            else
                                return new MeasurementValue(4);
                        case 4:
                            if (point.Value.CoastDown == false && point.Last != MachineState.XPCOASTDOWN)
                                return MeasurementValue.InvalidValue;
                            else
                                return new MeasurementValue(5);
                        case 5:
                            if (point.Value.Running == false && point.Last != MachineState.XPRUNNING)
                                return MeasurementValue.InvalidValue;
                            else
                                return new MeasurementValue(6);
                        default:
                            return new MeasurementValue((float)MeasurementValue.InvalidValue);

                    }

                }
            }
        }

    }
}
