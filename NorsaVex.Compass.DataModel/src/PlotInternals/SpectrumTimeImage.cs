/*
 * Turns a list of time ticks into a marker series for a spectrum time image. Each tick is a point
 * that carries real Y values only when it falls inside the start and end times. MinX and MaxX span
 * all ticks whatever the time window is, and the series is marked loaded once constructed.
 */
namespace NorsaVex.Compass.PlotInternals
{
    using System;
    using System.Collections;
    using NorsaVex.Compass.CommonDataModel;
    using NorsaVex.Compass.DataModel;
    using NorsaVex.Compass.WebServiceDef;
    using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
    using NorsaVex.Compass.EnvironmentData;

    public class SpectrumTimeImage : ScalarDataBaseclass, IScalarData
    {
        private readonly bool isLoaded;
        private readonly double[] dates;

        /// <summary>
        /// Takes the array from dates.Ticks as it is, so later changes to that array show through.
        /// StartTime and EndTime are set before MinX and MaxX are computed, although X itself does
        /// not depend on them.
        /// </summary>
        public SpectrumTimeImage(
            NodeKey key,
            DateTime start,
            DateTime end,
            ArrayTicks dates)
        {
            this.dates = dates.Ticks;
            this.Key = key;
            this.StartTime = start;
            this.EndTime = end;
            // X of a point is the raw tick, so MinX is dates[0] and MaxX is the last tick; an
            // empty series gets 0 for both.
            this.MinX = this.Count > 0 ? this[0].X : 0;
            this.MaxX = this.Count > 0 ? this[this.Count - 1].X : 0;
            this.isLoaded = true;
        }

        public bool IsLoaded => this.isLoaded;

        public IEnumerator GetEnumerator()
        {
            return new Enumerator(this);
        }

        /// <summary>
        /// A null tick array counts as empty.
        /// </summary>
        public int Count => this.dates?.Length ?? 0;

        /// <summary>
        /// The window is read from StartTime and EndTime on every access, so changing those
        /// properties later changes which ticks count as inside.
        /// </summary>
        public IScalarPoint this[int index]
        {
            get
            {
                // The window excludes the start and includes the end. With start 1000 and end
                // 2000, in UnixTime.FromDateTime units, a tick at 1000 falls outside and a tick at
                // 2000 falls inside.
                if (!(this.dates[index] > UnixTime.FromDateTime(this.StartTime) &&
                    this.dates[index] <= UnixTime.FromDateTime(this.EndTime)))
                {
                    // Outside the window all three Y values are MeasurementValue.InvalidValue.
                    return new DefaultScalarPoint(
                        this.dates[index],
                        new MeasurementValue((float)MeasurementValue.InvalidValue),
                        new MeasurementValue((float)MeasurementValue.InvalidValue),
                        new MeasurementValue((float)MeasurementValue.InvalidValue));
                }

                // Inside the window YMin is 0, YMax is 1 and YLast is invalid.
                return new DefaultScalarPoint(
                    this.dates[index],
                    new MeasurementValue((float)0),
                    new MeasurementValue((float)1),
                    new MeasurementValue((float)MeasurementValue.InvalidValue));
            }
        }

        public string Name { get; set; }

        public double MinX { get; set; }

        public double MaxX { get; set; }

        /// <summary>
        /// Both time stamps come from the last tick via UnixTime.
        /// </summary>
        public DateTime TimeStamp => UnixTime.ToDateTime(this.MaxX);

        public DateTime LastTimeStamp => UnixTime.ToDateTime(this.MaxX);

        /// <summary>
        /// Average tick spacing, or 1.0 for an empty series.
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

        public float Rpm => 0.0f;

        public float MaxRpm => this.Rpm;

        public int CPBOffset => 0;

        /// <summary>
        /// Settable after construction; the indexer reads none of these until a point is accessed.
        /// </summary>
        public NodeKey Key { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }
    }
}
