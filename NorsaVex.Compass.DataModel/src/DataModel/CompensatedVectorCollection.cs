using System;
using System.Collections;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;

namespace NorsaVex.Compass.DataModel
{
    /// <summary>
    /// This represents a vector with time stamp
    /// </summary>
    public class CompensatedVectorCollection : ScalarDataBaseclass, IScalarData
    {
        /// <summary>
        ///  
        /// Default constructor.
        /// 
        /// </summary>
        ///
        /// <param name="data">the points</param>
        public CompensatedVectorCollection(
            System.Collections.Generic.List<IScalarPoint> data)
        {
            this.data = data;
            // Starting from the extreme dates lets the first point set both ends; with an empty
            // list start stays after end.
            measstarttime = UnixTime.FromDateTime(DateTime.MaxValue);
            measendtime = UnixTime.FromDateTime(DateTime.MinValue);
            measpoints = 0;
            foreach (IScalarPoint point in data)
            {
                // Scans every point, so the span is right even for unsorted lists.
                measendtime = (point.X > measendtime) ? point.X : measendtime;
                measstarttime = (point.X < measstarttime) ? point.X : measstarttime;
                measpoints++;
            }
        }

        public bool IsLoaded { get { return true; } }

        public new IEnumerator GetEnumerator()
        {
            return new ScalarDataBaseclass.Enumerator(this);
        }

        /// <summary>
        /// 
        /// number of data points in meas.
        /// 
        /// </summary>
        /// <returns>number of data points</returns>
        public int Count
        {
            get { return measpoints; }
        }

        public IScalarPoint GetFromIndex(int index)
        {
            if (index >= 0 && index < data.Count)
            {
                // An index out of range gives an invalid point at the first X instead of throwing;
                // an empty list still throws.
                return data[index];
            }
            else
                return new DefaultScalarPoint(
                    data[0].X,
                    MeasurementValue.InvalidValue, MeasurementValue.InvalidValue, MeasurementValue.InvalidValue);
        }

        /// <summary>
        /// 
        /// Uses the internal indexer to access points
        /// 
        /// </summary>
        /// <param name="index">index</param>
        public IScalarPoint this[int index]
        {
            get { return GetFromIndex(index); }
        }

        /// <summary>
        /// 
        /// Name of the collection
        /// 
        /// </summary>
        /// <returns>name of the collection</returns>
        public string Name
        {
            get {return "No Data ...";}
        }

        /// <summary>
        /// 
        /// Time of the earliest data point.
        /// 
        /// </summary>
        public double MinX
        {
            get { return measstarttime; }
            set { measstarttime = value; }
        }

        /// <summary>
        /// 
        /// Time of the latest data point.
        /// 
        /// </summary>
        public double MaxX
        {
            get { return measendtime; }
            set { measendtime = value; }
        }

        /// <summary>
        /// 
        /// Time stamp of the latest data point
        /// 
        /// </summary>
        /// <returns>TimeStamp in last point</returns>
        public DateTime TimeStamp
        {
            get
            {
                return UnixTime.ToDateTime(MaxX);
            }
        }

        public DateTime LastTimeStamp
        {
            get
            {
                return UnixTime.ToDateTime(MaxX);
            }
        }

        /// <summary>
        /// average distance among data points.
        /// </summary>
        public double XResolution
        {
            // Divides by the count, not by count - 1, the same as MinMaxComputer.Steps; an empty
            // collection gives 1.
            get { return Count != 0 ? ((MaxX - MinX) / Count) : 1; }
        }

        public float Rpm { get { return 0.0F; } }

        public float MaxRpm { get { return Rpm; } }

        public int CPBOffset { get { return 0; } }

        private double measstarttime;
        private double measendtime;
        private int measpoints;
        private System.Collections.Generic.List<IScalarPoint> data;
    }
}
