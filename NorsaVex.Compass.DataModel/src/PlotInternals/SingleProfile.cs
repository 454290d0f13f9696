/*
 * Presents a profile's data array as a scalar series whose X is speed rather than time. Points are
 * spread evenly from lowerSpeed upward, and each access wraps the raw point in a ProfileDataPoint.
 * The series counts as loaded only while the profile has a data array.
 */
namespace NorsaVex.Compass.PlotInternals
{
    using System;
    using System.Collections;
    using NorsaVex.Compass.DataModel;
    using NorsaVex.Compass.WebServiceDef.PlotServer;
    using NorsaVex.CompassCore.DataCollectorFacade.DataModel;

    [Serializable]
    public class SingleProfile : ScalarDataBaseclass, IScalarData
    {
        private readonly Profile profile;
        private string name;

        public SingleProfile(Profile profile)
        {
            this.profile = profile;
        }

        /// <summary>
        /// A null data array means not loaded, and Count is then 0.
        /// </summary>
        public bool IsLoaded => this.profile.data != null;

        public IEnumerator GetEnumerator()
        {
            return new Enumerator(this);
        }

        public int Count => this.IsLoaded ? this.profile.data.Length : 0;

        /// <summary>
        /// Speed step is (upperSpeed - lowerSpeed) / length. With lowerSpeed 600, upperSpeed 1800
        /// and 120 points the step is 10, so index 5 gets 650 and the last index, 119, gets 1790,
        /// never the upper speed itself.
        /// </summary>
        public IScalarPoint this[int index]
        {
            get
            {
                // An empty data array yields null for any index instead of a point.
                if (this.profile.data.Length != 0)
                    return new ProfileDataPoint(
                        this.profile.data[index],
                        index * ((this.profile.upperSpeed - this.profile.lowerSpeed) / this.profile.data.Length) + this.profile.lowerSpeed);

                return null;
            }
        }

        public string Name
        {
            get
            {
                return this.name;
            }

            set
            {
                this.name = value;
            }
        }

        /// <summary>
        /// MinX and MaxX are the profile's speed limits, or 0 for an empty or unloaded profile.
        /// </summary>
        public double MinX => this.Count == 0 ? 0.0f : this.profile.lowerSpeed;

        public double MaxX => this.Count == 0 ? 0.0f : this.profile.upperSpeed;

        public DateTime TimeStamp => UnixTime.ToDateTime(this.profile.Time);

        public DateTime LastTimeStamp => UnixTime.ToDateTime(this.profile.Time);

        /// <summary>
        /// For the 600 to 1800 example with 120 points this gives 10, the same as the indexer's
        /// speed step.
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
    }

    /// <summary>
    /// Point that carries its speed as X alongside the profile point's min, max and last values.
    /// </summary>
    [Serializable]
    internal struct ProfileDataPoint : IScalarPoint
    {
        private readonly ProfilePoint point;
        private readonly float speed;

        internal ProfileDataPoint(ProfilePoint point, float speed)
        {
            this.point = point;
            this.speed = speed;
        }

        /// <summary>
        /// The float speed is widened to double for the IScalarPoint X.
        /// </summary>
        public double X => Convert.ToDouble(this.speed);

        public MeasurementValue YMin => new MeasurementValue(this.point.pMin);

        public MeasurementValue YMax => new MeasurementValue(this.point.pMax);

        public MeasurementValue YLast => new MeasurementValue(this.point.pLast);
    }
}
