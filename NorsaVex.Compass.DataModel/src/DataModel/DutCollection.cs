/*
 * Fetches Dut records for one node and exposes them as a list of scalar plot series. A
 * DutCollection either requests the records asynchronously with GetPlotData, starting in its
 * constructor, or wraps a Dut array it is handed; recieveData stores the result and calls Notify.
 * Each index of the list yields a new DualTime, which lays one record's X and Y samples on a
 * single time axis that starts at the record's trigger delay. DualTime.GetTriggerPoints turns the
 * record's time span and trigger delay into sample indices of periodic trigger positions, and
 * DutDataPoint carries one sample value with its time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NorsaVex.Compass.ServerCommunication;
using NorsaVex.Compass.PlotServer;
using NorsaVex.Compass.CommonDataModel;
using log4net;



namespace NorsaVex.Compass.DataModel
{
    public class DutCollection : ScalarDataBaseclass, IScalarDataList
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(DutCollection));

        private NodeKey key;

        private DateTime startTime, endTime;
        private Int32 maxPoints;
        private String name;
        private BufferAdjust adjustDirection;

        private Point[] eventPlotData;
        private CPoint[] combinedPlotData;
        private Profile[] profileData;
        private Dut[] dutData;
        private Di[] diData;
        private Mst[] mstData;
        private SpectrumInfo spectrumData;
        private RuCdInfo rucdData;

        /// <summary>
        /// Unix times of the window's start and end. They are fixed at construction and exposed as
        /// MinZ and MaxZ.
        /// </summary>
        private double minz, maxz;
        private bool isLoaded;


        /// <summary>
        /// Starts the server request right away. The collection stays unloaded and empty until
        /// recieveData runs.
        /// </summary>
        public DutCollection(NodeKey key,
            DateTime start, DateTime end, Int32 maxPoints, BufferAdjust adjustDirection)
        {
            this.key = key;
            this.startTime = start;
            this.endTime = end;
            this.minz = UnixTime.FromDateTime(start);
            this.maxz = UnixTime.FromDateTime(end);
            this.maxPoints = maxPoints;
            this.adjustDirection = adjustDirection;
            this.isLoaded = false;
            Refresh();
        }

        /// <summary>
        /// Wraps records already in hand: it is marked loaded at once, no request is made and
        /// Notify is not called. maxPoints and adjustDirection keep their default values here, so a
        /// later Refresh requests with those defaults.
        /// </summary>
        public DutCollection(NodeKey key,
            DateTime start, DateTime end, Dut[] dtdata)
        {
            this.key = key;
            this.isLoaded = true;
            dutData = dtdata;
            this.startTime = start;
            this.endTime = end;
            this.minz = UnixTime.FromDateTime(start);
            this.maxz = UnixTime.FromDateTime(end);
        }

        public bool IsLoaded
        {
            get
            {
                return isLoaded;
            }
        }
        /// <summary>
        /// IsTracking, ISTachoTrigger and TriggerDelay read only the first record. With no records
        /// they return false, false and -1.
        /// </summary>
        public bool IsTracking
        {
            get
            {
                if (Count <= 0 || dutData == null)
                {
                    return false;
                }
                return dutData[0].Tracking;
            }
        }
        public bool ISTachoTrigger
        {
            get
            {
                if (Count <= 0 || dutData == null)
                {
                    return false;
                }
                return dutData[0].triggerValue == analyzerTriggerEnum.XPTACHOTRIGGER;
            }
        }
        public float TriggerDelay
        {
            get
            {
                if (Count <= 0 || dutData == null)
                {
                    return -1; ;
                }
                return dutData[0].triggerDelay;
            }
        }

        public int Count
        {
            get
            {
                if (dutData != null) return dutData.Length;
                return 0;
            }
        }


        public double MinZ
        {
            get { return minz; }
        }
        public double MaxZ
        {
            get { return maxz; }
        }

        /// <summary>
        /// A new DualTime is built on every access and given this list's Name. Setting Name on the
        /// returned item therefore changes neither the list nor later items.
        /// </summary>
        public IScalarData this[int index]
        {
            get
            {
                DualTime dt = new DualTime(dutData[index]);
                dt.Name = this.name;
                return dt;
            }
        }
        public System.Collections.IEnumerator GetEnumerator()
        {
            return new Enumerator(this);
        }

        #region Enumerator4
        /// <summary>
        /// Walks any IScalarDataList through its Count and indexer. MoveNext steps first, so
        /// position -1 means before the first item, and Current is valid only after MoveNext has
        /// returned true.
        /// </summary>
        protected class Enumerator : System.Collections.IEnumerator
        {
            IScalarDataList collection;
            Int32 position = -1;

            internal Enumerator(IScalarDataList collection)
            {
                this.collection = collection;
            }

            public bool MoveNext()
            {
                //Avoid out-of-bounds accesses.
                position++;
                return (position < collection.Count);
            }

            public void Reset()
            {
                position = -1;
            }

            public Object Current
            {
                get
                {
                    return collection[position];
                }
            }
        }
        #endregion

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

        void requestData()
        {
            GetPlotData request = new GetPlotData(key.ToString(), UnixTime.FromDateTime(startTime),
                UnixTime.FromDateTime(endTime), Resolution.SOAPRESEVENT, maxPoints, this.adjustDirection);
            request.FinishedEvent += new Request.DelegateForRequest(recieveData);
            request.RequestService = DataModelSubsystem.WebRequestService;
            request.BeginAsync();
        }

        void recieveData(Request req)
        {
            GetPlotData cvt = (GetPlotData)req;
            // On failure the previous records and IsLoaded are left untouched.
            if (cvt.FinishedResult == Request.FinishedResults.Success)
            {
                eventPlotData = cvt.GetResults(out combinedPlotData, out profileData,
                    out dutData, out diData, out mstData, out spectrumData, out rucdData);

                // A zero timeSpan in the first record is logged, but the data is still accepted.
                // DualTime.XResolution then falls back to 1 for that record.
                if (dutData != null && dutData.Length != 0 &&
                    dutData[0].timeSpan == 0)
                {
                    log.Warn("Illegal (0) timespan for dut measurement detected: key: " + key.ToString());
                }
                isLoaded = true;
            }

            // Notify runs after both success and failure.
            Notify();
        }
    }

    /// <summary>
    /// Presents one record as a plottable series. Indices 0 to X.Length-1 are X samples, and the
    /// indices after them are Y samples, both placed on the same time grid.
    /// </summary>
    [Serializable]
    public class DualTime : ScalarDataBaseclass, IScalarData
    {
        Dut dualTime;
        String name;

        public DualTime(Dut dualTime)
        {
            this.dualTime = dualTime;

        }

        public bool IsLoaded
        {
            get
            {
                // A record counts as loaded when it has an X array. Count, and through it MaxX and
                // XResolution, treat an unloaded record as empty.
                return dualTime.X == null ? false : true;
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
                if (!IsLoaded) return 0;
                return dualTime.X.Length + dualTime.Y.Length;
            }
        }

        public IScalarPoint this[int index]
        {
            get
            {
                // Sample spacing is timeSpan / X.Length, offset by triggerDelay. Example: X.Length
                // 4, timeSpan 2 and triggerDelay 0.5 give spacing 0.5, so index 1 is X[1] at 1.0
                // and index 5 is Y[1], also at 1.0. With an empty X, null is returned.
                int tmp = dualTime.X.Length;
                if (dualTime.X.Length != 0)
                {
                    return new DutDataPoint(
                        index < dualTime.X.Length ? dualTime.X[index] : dualTime.Y[(index - dualTime.X.Length)],
                        index < dualTime.X.Length ? index * (dualTime.timeSpan / tmp) + dualTime.triggerDelay : (index - dualTime.X.Length) * (dualTime.timeSpan / tmp) + dualTime.triggerDelay);
                }
                return null;
            }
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

        #region native IScalarData

        public double MinX
        {
            get
            {
                return dualTime.triggerDelay;
            }
        }

        /// <summary>
        /// MaxX is the end of the record's span after the trigger delay; for example, timeSpan 2
        /// and triggerDelay 0.5 give 2.5. MinX is the delay itself. An empty record gives MaxX 0.
        /// </summary>
        public double MaxX
        {
            get
            {
                return Count == 0 ? 0.0F : dualTime.timeSpan + dualTime.triggerDelay;
            }
        }

        public DateTime TimeStamp
        {
            get
            {
                return UnixTime.ToDateTime(dualTime.Time);
            }
        }

        public double XResolution
        {
            get
            {
                // Spacing between X samples. It is 1 when the record is empty or timeSpan is zero.
                return Count == 0 ? 1.0F :
                    dualTime.timeSpan == 0.0F ? 1.0F : (dualTime.timeSpan / dualTime.X.Length);
            }
        }

        public float Rpm
        {
            get
            {
                return dualTime.Speed;
            }
        }

        public Int32 CPBOffset
        {
            get
            {
                return 0;
            }
        }
        #endregion

        /// <summary>
        /// Returns X-array indices of trigger positions, spaced dt = N / timeSpan samples apart and
        /// phased by the fractional part of triggerDelay. Only free-running, tracking records get
        /// any points. Example: N 100, timeSpan 4 and triggerDelay 0.2 give dt 25 and a first point
        /// at 25 × 0.8 = 20, then 45, 70 and 95. The next position, 120, is past the end and stops
        /// the loop.
        /// </summary>
        public ArrayList GetTriggerPoints()
        {
            ArrayList points = new ArrayList();
            int i = 0;
            double dt = 0.0f;
            double xi = 0.0f;
            int N = dualTime.X.Length;

            double timepoint = 0.0f;

            // Are we in the right mode?
            if ( (dualTime.triggerValue != analyzerTriggerEnum.FREERUN) ||
                 (!dualTime.Tracking)
               )
            {
                // do not return any trigger point
                return points;
            }

            // Valid trigger point found; now calculate

            dt = System.Convert.ToDouble(N) / System.Convert.ToDouble(dualTime.timeSpan);

            // With no delay, the first trigger sits on sample 0.
            if(dualTime.triggerDelay == 0.0)
            {
                timepoint = 0.0f;
            }
            else{
                if(dualTime.triggerDelay < 0.0)
                {
                    // IEEERemainder rounds to the nearest integer, so the remainder lies between
                    // -0.5 and 0.5. For example, a delay of 0.7 gives -0.3, which is shifted up by
                    // one, so the first point is dt*0.7.
                    double reminder = System.Math.IEEERemainder((double)-dualTime.triggerDelay, 1.0f);
                    if (reminder < 0.0) reminder += 1.0;
                    /* Caluculate the postion of the point in the x-data-array */ 
                    timepoint = dt * reminder;
                    timepoint = dt * reminder;
                }
                else
                {
                    // For a positive delay the phase is one minus the fractional part, where the
                    // negative case above uses the fractional part itself.
                    double reminder = System.Math.IEEERemainder((double)dualTime.triggerDelay, 1.0F);
                    if (reminder < 0.0) reminder += 1.0;
                    timepoint = dt * (1 - reminder);
                }
                
            }
            // erster x-Wert
            if (System.Math.Round(timepoint) < N)
            {
                // add first trigger point
                points.Add(Convert.ToInt32(timepoint));
            }
            else
            {
                // return signal empty
                return points;
            }
            // Save first trigger point (x-data) NOT the index
            double firstpoint = timepoint;


            // Go to the first following trigger (follow x-point)
            i = 1;
            // The bound i < N caps the result at N points, but the Round check usually ends the
            // loop earlier. Convert.ToInt32 and Math.Round both round halves to even, so the
            // checked index and the stored index agree.
            for (; i < N; i++)   // Iterate up to the last x-point; if x-point of trigger lays before the last x-point add it to the trigger points
            {
                // Caluculate the postion of the point in the x-data-array (the first point has index 0!). 
                timepoint = firstpoint + System.Convert.ToDouble(i) * dt;

                if (System.Math.Round(timepoint) < N)
                {
                    // add trigger point
                    points.Add(Convert.ToInt32(timepoint));
                }
                else
                {
                    // stop iteration
                    break;
                }
            }
            return points;
        }

    }

    /// <summary>
    /// One sample. YMin, YMax and YLast all return the same value, so the point has a single level
    /// rather than a min–max range.
    /// </summary>
    [Serializable]
    struct DutDataPoint : IScalarPoint
    {
        float dataValue, timeValue;

        internal DutDataPoint(float data, float time)
        {
            dataValue = data;
            timeValue = time;
        }
        public double X
        {
            get
            {
                return Convert.ToDouble(timeValue);
            }
        }

        public MeasurementValue YMin
        {
            get
            {
                return new MeasurementValue(dataValue);
            }
        }

        public MeasurementValue YMax
        {
            get
            {
                return new MeasurementValue(dataValue);
            }
        }

        public MeasurementValue YLast
        {
            get
            {
                return new MeasurementValue(dataValue);
            }
        }
    }


}
