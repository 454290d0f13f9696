/*
 * Presents two arrays of plot points, combined min/max/last points and single-value event points,
 * as one indexed IScalarData series. Combined points take the low indices and event points follow
 * them. Each access wraps the raw point in a small struct that maps its fields to X and the Y
 * values. MinX and MaxX are taken from the first and last indexed points at construction, and
 * XResolution and the time stamps are derived from them.
 */
namespace NorsaVex.Compass.PlotInternals
{
    using System;
    using System.Collections;
    using NorsaVex.Compass.CommonDataModel;
    using NorsaVex.Compass.DataModel;
    using NorsaVex.Compass.WebServiceDef.PlotServer;
    using NorsaVex.CompassCore.DataCollectorFacade.DataModel;

    internal class ScalarDataCollection : ScalarDataBaseclass, IScalarData
    {
        private readonly NodeKey key;
        /// <summary>
        /// Either array may be null; Count and the indexer treat a null array as empty.
        /// </summary>
        protected Point[] EventPlotData;
        protected CPoint[] CombinedPlotData;

        public ScalarDataCollection(
            NodeKey key, 
            DateTime start, 
            DateTime end, 
            Point[] points,
            CPoint[] cPoints)
        {
            this.key = key;
            this.EventPlotData = points;
            this.CombinedPlotData = cPoints;

            this.IsLoaded = true;
            // this[0] is the first combined point if there is any, and this[Count - 1] is the last
            // event point if there is any. An empty series gets 0 for both.
            this.MinX = this.Count > 0 ? this[0].X : 0;
            this.MaxX = this.Count > 0 ? this[this.Count - 1].X : 0;
        }

        public bool IsLoaded { get; private set; }

        public IEnumerator GetEnumerator()
        {
            return new Enumerator(this);
        }

        /// <summary>
        /// Example: 3 combined points and 2 event points give Count 5.
        /// </summary>
        public int Count => (this.EventPlotData == null ? 0 : this.EventPlotData.Length) +
                            (this.CombinedPlotData == null ? 0 : this.CombinedPlotData.Length);

        /// <summary>
        /// With 3 combined points, indices 0 to 2 read CombinedPlotData[0..2], and indices 3 and 4
        /// read EventPlotData[0] and [1].
        /// </summary>
        public virtual IScalarPoint this[int index]
        {
            get
            {
                var l = this.CombinedPlotData == null ? 0 : this.CombinedPlotData.Length;

                if (index < l)
                {
                    return new CombinedScalarPoint(this.CombinedPlotData[index]);
                }

                return new EventScalarPoint(this.EventPlotData[index - l]);
            }
        }

        public string Name { get; set; }

        public double MinX { get; set; }

        public double MaxX { get; set; }

        /// <summary>
        /// Both time stamps are computed from MaxX through UnixTime, so they are always equal.
        /// </summary>
        public DateTime TimeStamp => UnixTime.ToDateTime(this.MaxX);

        public DateTime LastTimeStamp => UnixTime.ToDateTime(this.MaxX);

        /// <summary>
        /// Average X spacing: MinX 100, MaxX 160 and 6 points give 10. An empty series returns 1.0.
        /// </summary>
        public double XResolution
        {
            get
            {
                if (this.Count != 0)
                {
                    return (this.MaxX - this.MinX) / this.Count;
                }

                return 1.0;
            }
        }

        /// <summary>
        /// This series has no speed data: Rpm is fixed at 0, MaxRpm follows it, and CPBOffset is 0.
        /// </summary>
        public float Rpm => 0.0f;

        public float MaxRpm => this.Rpm;

        public int CPBOffset => 0;

        /// <summary>
        /// Maps a combined point's pMin, pMax and pLast to YMin, YMax and YLast, with pTime as X.
        /// </summary>
        [Serializable]
        protected struct CombinedScalarPoint : IScalarPoint
        {
            private readonly CPoint point;

            internal CombinedScalarPoint(CPoint point)
            {
                this.point = point;
            }

            public double X => this.point.pTime;

            public MeasurementValue YMin
            {
                get
                {
                    return new MeasurementValue(this.point.pMin);
                }
            }

            public MeasurementValue YMax
            {
                get
                {
                    return new MeasurementValue(this.point.pMax);
                }
            }

            public MeasurementValue YLast
            {
                get
                {
                    return new MeasurementValue(this.point.pLast);
                }
            }
        }

        /// <summary>
        /// An event point has one value, so pVal is returned for YMin, YMax and YLast alike.
        /// </summary>
        [Serializable]
        protected struct EventScalarPoint : IScalarPoint
        {
            private readonly Point point;

            internal EventScalarPoint(Point point)
            {
                this.point = point;
            }

            public double X => this.point.pTime;

            public MeasurementValue YMin
            {
                get
                {
                    return new MeasurementValue(this.point.pVal);
                }
            }

            public MeasurementValue YMax
            {
                get
                {
                    return new MeasurementValue(this.point.pVal);
                }
            }

            public MeasurementValue YLast
            {
                get
                {
                    return new MeasurementValue(this.point.pVal);
                }
            }
        }
    }
}
