/*
 * Exposes an array of server-delivered machine state records as a flat list of scalar points for
 * plotting. Each record expands into six consecutive points, one per state row (Otherwise,
 * Stopped, Turning, RunUp, CoastDown, Running), so point index i maps to record i / 6 and row i %
 * 6. The constructor derives the X range from the first and last points, and the timestamp and
 * resolution properties are computed from that range. MachineStatePoint values are built on each
 * indexer access and report a row value of 1 to 6 when the state applies, or an invalid value
 * otherwise.
 */
using System;
using System.Collections;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.WebServiceDef.PlotServer;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using Mst = NorsaVex.Compass.WebServiceDef.PlotServer.Mst;
using MachineState = NorsaVex.Compass.WebServiceDef.PlotServer.MachineState;

namespace NorsaVex.Compass.PlotInternals
{
    /// <summary>
    /// Container object for server side delivered data
    /// </summary>
    public class MachineStateCollection : ScalarDataBaseclass, IScalarData, IEnumerable, IModel
    {
        readonly Mst[] mstData;
        readonly bool isLoaded;

        /// <summary>
        /// Returns a structured Container for Core service delivered machine state data
        /// </summary>
        /// <param name="key">NodeKey of target machine</param>
        /// <param name="start">Datetime of request of data, start of logical range</param>
        /// <param name="end">Datetime of request of data, end of logical range</param>
        /// <param name="machineData">Array of machine state datasets</param>
        public MachineStateCollection(NodeKey key, DateTime start, DateTime end, Mst[] machineData)
        {
            Key = key;
            StartTime = start;
            EndTime = end;
            // mstData must be set before MinX and MaxX, because Count and the indexer read it.
            mstData = machineData;
            // Both bounds fall back to 0 for a null or empty array; otherwise they are the Time of
            // the first and last records, since all six points of a record share its Time.
            MinX = Count > 0 ? this[0].X : 0;
            MaxX = Count > 0 ? this[Count - 1].X : 0;
            isLoaded = true;
        }

        public bool IsLoaded
        {
            get { return isLoaded; }
        }

        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }

        public int MaxPoints { get; set; }

        public IEnumerator GetEnumerator()
        {
            return new Enumerator(this);
        }

        public int Count
        {
            get
            {
                // Six points per record: three records give a Count of 18.
                return mstData != null ? 6 * mstData.Length : 0;
            }
        }

        public IScalarPoint this[int index]
        {
            get
            {
                // The first record has no predecessor, so it is passed as its own previous record.
                if (index < 6)
                    return new MachineStatePoint(mstData[index/6], mstData[index/6], index%6);

                // Example: index 13 gives record 2, row 1 (Stopped), and previous record (13 - 6)
                // / 6 = 1.
                return new MachineStatePoint(mstData[index / 6], mstData[(index - 6) / 6], index % 6);
            }
        }

        public string Name { get; set; }

        public double MinX { get; set; }
        public double MaxX { get; set; }

        public DateTime TimeStamp
        {
            // TimeStamp and LastTimeStamp both convert MaxX, the Time of the last record, from
            // Unix time.
            get { return UnixTime.ToDateTime(MaxX); }
        }
        public DateTime LastTimeStamp
        {
            get { return UnixTime.ToDateTime(MaxX); }
        }

        public double XResolution
        {
            get
            {
                // Average X span per point, counting six points per record: records at 0 and 100
                // give a Count of 12 and (100 - 0) / 12 ≈ 8.33; an empty collection yields 1.0.
                return Count == 0 ? 1.0 : (MaxX - MinX) / Count;
            }
        }

        public float Rpm {
            // Rpm always returns 0, and MaxRpm passes that value on.
            get{return 0f;}
        }

        public float MaxRpm
        {
            get { return Rpm; }
        }
        public int CPBOffset
        {
            get { return 0; }
        }

        public NodeKey Key { get; set; }

        [Serializable]
        struct MachineStatePoint : IScalarPoint
        {
            readonly Mst point, previous;
            private readonly int machinestate;
            internal MachineStatePoint(Mst point, Mst previous, int machinestate)
            {
                this.point = point;
                this.previous = previous;
                this.machinestate = machinestate;
            }

            public double X
            {
                get { return point.Time; }
            }

            public MeasurementValue YMin
            {
                get
                {
                    // Row 0 maps to 1 and row 5 maps to 6, so each state draws on its own
                    // horizontal level; a row whose flag is false yields
                    // MeasurementValue.InvalidValue.
                    switch (machinestate)
                    {
                        case 0:
                            return point.Value.Otherwise ? new MeasurementValue(1f) : MeasurementValue.InvalidValue;
                        case 1:
                            return point.Value.Stopped ? new MeasurementValue(2f) : MeasurementValue.InvalidValue;
                        case 2:
                            return point.Value.Turning ? new MeasurementValue(3f) : MeasurementValue.InvalidValue;
                        case 3:
                            return point.Value.RunUp ? new MeasurementValue(4f) : MeasurementValue.InvalidValue;
                        case 4:
                            return point.Value.CoastDown ? new MeasurementValue(5f) : MeasurementValue.InvalidValue;
                        case 5:
                            return point.Value.Running ? new MeasurementValue(6f) : MeasurementValue.InvalidValue;
                        default:
                            return new MeasurementValue((float)MeasurementValue.InvalidValue);
                    }
                }
            }

            public MeasurementValue YMax
            {
                get
                {
                    // YMin and YMax are equal, so each point is a single value and not a range.
                    return YMin;
                }
            }

            public MeasurementValue YLast
            {
                get 
                {
                    switch (machinestate)
                    {
                        case 0:
                            // YLast is also drawn when the record's Last state is this row's state.
                            return point.Value.Otherwise || point.Last == MachineState.XPOTHERW ? new MeasurementValue(1f) : MeasurementValue.InvalidValue;
                        case 1:
                            return point.Value.Stopped || point.Last == MachineState.XPSTOPPED ? new MeasurementValue(2f) : MeasurementValue.InvalidValue;
                        case 2:
                            return point.Value.Turning || point.Last == MachineState.XPTURNING ? new MeasurementValue(3f) : MeasurementValue.InvalidValue;
                        case 3:
                            return point.Value.RunUp || point.Last == MachineState.XPRUNUP ? new MeasurementValue(4f) : MeasurementValue.InvalidValue;
                        case 4:
                            return point.Value.CoastDown || point.Last == MachineState.XPCOASTDOWN ? new MeasurementValue(5f) : MeasurementValue.InvalidValue;
                        case 5:
                            return point.Value.Running || point.Last == MachineState.XPRUNNING ? new MeasurementValue(6f) : MeasurementValue.InvalidValue;
                        default:
                            return new MeasurementValue((float)MeasurementValue.InvalidValue);
                        
                    }
                }
            }
        }
    }
}
