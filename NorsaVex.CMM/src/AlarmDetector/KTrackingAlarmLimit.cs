using System;
using System.Xml.Serialization;

using NorsaVex.CMM.Common;
using NorsaVex.CMM.Values;

namespace NorsaVex.CMM.AlarmDetector
{
    /// <summary>
    /// Limit of a tracked vector (magnitude and phase): the limits apply to the distance of the
    /// measured vector from the reference vector (ReferenceMagnitude at ReferencePhase degrees).
    /// </summary>
    public class KTrackingAlarmLimit : KAlarmLimit
    {
        [XmlAttribute("Magnitude")]
        public double ReferenceMagnitude;

        [XmlAttribute("Phase")]
        public double ReferencePhase;

        /// <summary>Distance between the vector (magnitude, phase in degrees) and the reference.</summary>
        public double Distance(double magnitude, double phase)
        {
            double p = phase * Math.PI / 180.0;
            double r = ReferencePhase * Math.PI / 180.0;
            double dx = magnitude * Math.Cos(p) - ReferenceMagnitude * Math.Cos(r);
            double dy = magnitude * Math.Sin(p) - ReferenceMagnitude * Math.Sin(r);
            return Math.Sqrt(dx * dx + dy * dy);
        }

        public bool LimitCheck(double magnitude, double phase, ref KAlarmValue alarm)
        {
            return LimitCheck(Distance(magnitude, phase), ref alarm);
        }
    }
}
