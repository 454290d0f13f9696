/*
 * Loads digital-state events for one node over a time window from the plot server and presents
 * them as scalar plot points. The constructor and the setters of StartTime, EndTime and MaxPoints
 * each call Refresh, which starts an asynchronous GetPlotEvents request. When the answer arrives,
 * recieveData stores the Di array, derives MinX and MaxX from the first and last points and calls
 * Notify. Only the answer to the most recent request is applied; currentRequest tracks which one
 * that is. Each Di is wrapped on demand in a DigitalPoint that turns the passive, delayed and
 * active states into the plot values 1, 2 and 3.
 */
using System;
using System.Collections;
using NorsaVex.Compass.ServerCommunication;
using NorsaVex.Compass.PlotServer;
using NorsaVex.Compass.CommonDataModel;

namespace NorsaVex.Compass.DataModel
{
    internal class DigitalCollection : ScalarDataBaseclass, IScalarData
    {
        private NodeKey key;

        private DateTime startTime, endTime;
        private Int32 numberOfPlotSteps;
        private Int32 maxPoints;
        private String name;

        private Point[] eventPlotData;
        private CPoint[] combinedPlotData;
        private Profile[] profileData;
        private Dut[] dutData;
        private Di[] diData;
        private Mst[] mstData;
        private SpectrumInfo spectrumData;
        private RuCdInfo rucdData;

        private double measstarttime, measendtime;
        private bool isLoaded;
        /// <summary>
        /// Latest request started by requestData. recieveData drops any answer that is not this
        /// one, so after several setter calls only the newest window is kept.
        /// </summary>
        private GetPlotEvents currentRequest;
       
        public DigitalCollection(NodeKey key,
            DateTime start, DateTime end, Int32 numberOfPlotSteps, Int32 maxPoints)
        {
            this.key = key;
            this.startTime = start;
            this.endTime = end;
            this.maxPoints = maxPoints;
            this.numberOfPlotSteps = numberOfPlotSteps;
            this.isLoaded = false;
            // The request starts here, so IsLoaded is false and Count is 0 until the first
            // successful answer arrives.
            Refresh();
        }

        public bool IsLoaded
        {
            get
            {
                return isLoaded;
            }
        }

        /// <summary>
        /// Each setter starts a new request. Setting StartTime and then EndTime issues two
        /// requests, and only the answer to the second is applied.
        /// </summary>
        public DateTime StartTime 
        {
            set 
            { 
                startTime = value;
                Refresh();
            }
            get 
            { 
                return startTime; 
            }
        }

        public DateTime EndTime 
        {
            set 
            { 
                endTime = value;
                Refresh();
            }
            get 
            {
                return endTime; 
            }
        }

        public Int32 MaxPoints 
        {
            set 
            {
                maxPoints =value;
                Refresh();
            }
            get 
            {
                return maxPoints; 
            }
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return new Enumerator(this);
        }

        public int Count
        {
            get
            {
                if (diData != null) return diData.Length;
                return 0;
            }
        }

        /// <summary>
        /// A new DigitalPoint is built on each call. An index outside diData throws, and so does
        /// any index before data has arrived, because diData is still null.
        /// </summary>
        public IScalarPoint this[int index]
        {
            get
            {
                return new DigitalPoint(diData[index]);
            }
        }
        public void Refresh()
        {
           requestData();
        }
        
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }
        /// <summary>
        /// Maps a Di onto plot values: passive is 1, delayed is 2, active is 3, and anything else
        /// is MeasurementValue.InvalidValue.
        /// </summary>
        [Serializable]
        struct DigitalPoint : IScalarPoint
        {
            Di point;
            internal DigitalPoint(Di point)
            {
                this.point = point;
            }

            public double X
            {
                get
                {
                    return point.Time;
                }
            }

            public MeasurementValue YMin
            {
                get
                {
                    // YMin takes the lowest state that is flagged and YMax takes the highest. A
                    // point with both Passive and Active set gives YMin 1 and YMax 3; a point with
                    // no flag set is invalid in both.
                    return new MeasurementValue(point.Value.Passive ? 1f :
                        (point.Value.Delayed ? 2f : 
                        (point.Value.Active ? 3f : (float)MeasurementValue.InvalidValue)));
                }
            }

            public MeasurementValue YMax
            {
                get
                {
                    return new MeasurementValue(point.Value.Active ? 3f :
                        (point.Value.Delayed ? 2f : 
                        (point.Value.Passive ? 1f : (float)MeasurementValue.InvalidValue)));
                }
            }
            public MeasurementValue YLast
            {
                get
                {
                    switch (point.Last)
                    {
                        case DiEnum.PASSIVEDIG: return new MeasurementValue(1f);
                        case DiEnum.DELAYEDDIG: return new MeasurementValue(2f);
                        case DiEnum.ACTIVEDIG: return new MeasurementValue(3f);
                        default: return new MeasurementValue((float)MeasurementValue.InvalidValue);
                    }
                }
            }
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

        public DateTime TimeStamp
        {
            get
            {
                return UnixTime.ToDateTime(this.MaxX);
            }
        }
        public double XResolution
        {
            get
            {
                // Average spacing per point. For example, MinX 100, MaxX 160 and 30 points give 2.
                // With no points it returns 1 instead of dividing by zero.
                if (Count != 0) return ((double)(MaxX - MinX) / Count);
                else return 1;
            }
        }

        public float Rpm
        {
            get
            {
                return 0;
            }
        }

        public Int32 CPBOffset
        {
            get
            {
                return 0;
            }
        }

        void requestData()
        {
            GetPlotEvents request = new GetPlotEvents(key.ToString(), UnixTime.FromDateTime(startTime),
                UnixTime.FromDateTime(endTime), numberOfPlotSteps, maxPoints);
            request.FinishedEvent += new Request.DelegateForRequest(recieveData);
            request.RequestService = DataModelSubsystem.WebRequestService;
            currentRequest = request;
            request.BeginAsync();
        }

        void recieveData(Request req)
        {
            GetPlotEvents cvt = (GetPlotEvents)req;
            // An answer to a superseded request returns here, before any field is touched.
            if (cvt != currentRequest)
                return;
            if (cvt.FinishedResult == Request.FinishedResults.Success)
            {
                eventPlotData = cvt.GetResults(out combinedPlotData, out profileData,
                out dutData, out diData, out mstData, out spectrumData, out rucdData);
                isLoaded = true;
            }
            // On failure the earlier diData stays, so these bounds come from the old data, or are
            // 0.0 if nothing was ever loaded.
            MinX = (Count > 0 ? this[0].X : 0.0);
            MaxX = (Count > 0 ? this[Count - 1].X : 0.0);
            // Notify is called whether or not the request succeeded.
            Notify();
        }

    }
}
