using System;
using System.Text;
using System.Runtime.Serialization;
using System.Drawing;
using System.Windows.Forms;

namespace NorsaVex.Compass.DataModel.Plot
{
    /// <summary>
    /// Serialization-class for the Performance-Map.
    /// </summary>
    /// <remarks>
    /// The attribut Serializable has been used to enable serialization with binaryFormatter.
    /// It means that all properties only should implement basic types.
    /// </remarks>
    [Serializable] 
    public class PerformanceMap : ISerializable
    {
        /// <summary>
        /// 0 when no preference service is set. Written by GetObjectData, but the deserializing
        /// constructor does not read it.
        /// </summary>
        private int preferenceVersion
        {
            get
            {
                if (DataModelSubsystem.UserPreferenceService == null)
                    return 0;
                return DataModelSubsystem.UserPreferenceService.CurrentPreferenceVersion;
            }
        }

        private BaselineDataList baselineDataList;
        private bool hideValues;
        private bool passive;
        private string name;
        private string server;

        /// <summary>
        /// Initializes a new instance of the <see cref="PerformanceMap"/> class.
        /// </summary>
        /// <param name="name">The name of the Performance Map.</param>
        public PerformanceMap(string name)
        {
            baselineDataList = new BaselineDataList();
            hideValues = false;
            passive = false;
            this.name = name;
        }

        #region ISerializable Members

        /// <summary>
        /// Initializes a new instance of the <see cref="PerformanceMap"/> class.
        /// Used for serializing.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        protected PerformanceMap(SerializationInfo info, StreamingContext context)
        {
            // Required entry: GetValue throws when it is missing, unlike the optional entries
            // below.
            baselineDataList = (BaselineDataList)info.GetValue("baselineDataList", typeof(BaselineDataList));
            // Both fall back together: if either entry is missing, hideValues becomes false and
            // name becomes empty.
            try
            {
                hideValues = info.GetBoolean("hideValues");
                name = info.GetString("name");
            }
            catch
            {
                hideValues = false;
                name = "";
            }
            try
            {
                passive = info.GetBoolean("passive");
            }
            catch
            {
                passive = false;
            }
            // When absent, server stays null rather than empty.
            try
            {
                server = info.GetString("server");
            }
            catch { }
        }

        /// <summary>
        /// Gets the object data.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("preferenceVersion", preferenceVersion);
            info.AddValue("baselineDataList", baselineDataList);
            info.AddValue("hideValues", hideValues);
            info.AddValue("passive", passive);
            info.AddValue("name", name);
            info.AddValue("server", server);
        }

        #endregion

        /// <summary>
        /// Adds the specified curve.
        /// </summary>
        /// <param name="curve">The curve.</param>
        public void Add(IBaselineData curve)
        {
            // Appends without sorting; GetExpected walks curves in list order, so they need
            // ascending ParameterValue.
            baselineDataList.Add(curve);
        }

        /// <summary>
        /// Gets or sets a value indicating whether [hide values].
        /// </summary>
        /// <value><c>true</c> if [hide values]; otherwise, <c>false</c>.</value>
        public bool HideValues
        {
            get { return hideValues; }
            set
            {
                hideValues = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="PerformanceMap"/> is passive.
        /// </summary>
        /// <value><c>true</c> if passive; otherwise, <c>false</c>.</value>
        public bool Passive
        {
            get { return passive; }
            set { passive = value; }
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Gets the baselines curves.
        /// </summary>
        /// <value>The baselines curves.</value>
        public IBaselineDataList BaselineCurves
        {
            get { return baselineDataList; }
        }

        /// <summary>
        /// Gets the expected.
        /// </summary>
        /// <param name="parameterValue">The parameter value.</param>
        /// <param name="color">The color.</param>
        /// <returns></returns>
        public IBaselineData GetExpected(double parameterValue, Color color)
        {
            // Returned with no points when no bracketing pair of curves with equal point counts is
            // found.
            BaselineData data = new BaselineData(parameterValue, color);

            IBaselineData b1 = null;
            IBaselineData b2 = null;
            // find to curves on each side of the value.
            foreach (IBaselineData baseLine in baselineDataList)
            {
                // b1 ends as the last curve below the value and b2 as the first at or above it. A
                // value outside the range leaves one of them null.
                if (baseLine.ParameterValue < parameterValue)
                    b1 = baseLine;
                else
                {
                    b2 = baseLine;
                    break;
                }
            }

            if (b1 != null && b2 != null && b1.Count == b2.Count)
            {
                // calculate the scale of the new point.
                for (int i = 0; i < b1.Count; i++)
                {
                    // b1 < value <= b2, so the divisor is never zero. E.g. curves at 10 and 20
                    // with value 14 give s = 0.4; X values 100 and 200 give 140.
                    double s = (parameterValue - b1.ParameterValue) / (b2.ParameterValue - b1.ParameterValue);
                    // Points are paired by index, so both curves need matching point order.
                    double xp = b1[i].X * (1 - s) + b2[i].X * s;
                    double yp = b1[i].Y * (1 - s) + b2[i].Y * s;

                    data.Add(new BaselinePoint(xp, yp));
                }
            }
            return data;
        }

        /// <summary>
        /// Gets the max points from the PerformanceMap.
        /// </summary>
        /// <value>The max point from the map with X and Y the maximum X and Y withing the map.</value>
        public IBaselinePoint Max
        {
            get
            {
                // An empty map returns double.MinValue for both axes; Min returns double.MaxValue.
                double x = double.MinValue;
                double y = double.MinValue;

                // Every list item must be an IBaselineData, or the cast throws.
                foreach (object o in baselineDataList)
                    foreach (IBaselinePoint p in (IBaselineData)o)
                    {
                        x = Math.Max(x, p.X);
                        y = Math.Max(y, p.Y);
                    }
                return new BaselinePoint(x, y);
            }
        }

        /// <summary>
        /// Gets the min point from the PerformanceMap.
        /// </summary>
        /// <value>The min point from the map with X and Y the minimum X and Y withing the map.</value>
        public IBaselinePoint Min
        {
            get
            {
                double x = double.MaxValue;
                double y = double.MaxValue;

                foreach (object o in baselineDataList)
                    foreach (IBaselinePoint p in (IBaselineData)o)
                    {
                        x = Math.Min(x, p.X);
                        y = Math.Min(y, p.Y);
                    }
                return new BaselinePoint(x, y);
            }
        }

        /// <summary>
        /// Gets or sets the server.
        /// </summary>
        /// <value>The server.</value>
        public string Server
        {
            get { return server; }
            set { server = value; }
        }
    }
}
