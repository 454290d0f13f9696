/*
 * Holds four thresholds per limit set, two high and two low, where ±1e37 marks a threshold as
 * unset. It classifies a single value or a jagged matrix against them as EAlarmLevel flags.
 * LimitCheck merges a scalar result into a KAlarmValue, and KAlarmLimits carries an XML-serialised
 * array of these limit sets.
 */
using System.Xml.Serialization;

using NorsaVex.CMM.Common;
using NorsaVex.CMM.Values;

namespace NorsaVex.CMM.AlarmDetector
{
    [XmlInclude(typeof(KAlarmLimit))]
    public class KAlarmLimit
    {
        public KAlarmLimit()
        {
        }

        /// <summary>
        /// Sentinel for an unset threshold: highs default to +INVALID and lows to -INVALID, so an
        /// unset limit is crossed only by values beyond 1e37 in magnitude.
        /// </summary>
        public const double INVALID = 1e37;

        [XmlAttribute("DH")]
        public double DangerHigh = INVALID;
        [XmlAttribute("AH")]
        public double AlertHigh = INVALID;
        [XmlAttribute("AL")]
        public double AlertLow = -INVALID;
        [XmlAttribute("DL")]
        public double DangerLow = -INVALID;

        [XmlIgnore]
        public bool DangerHighValid
        {
            get { return (DangerHigh != INVALID); }
        }
        [XmlIgnore]
        public bool AlertHighValid
        {
            get { return (AlertHigh != INVALID); }
        }
        [XmlIgnore]
        public bool AlertLowValid
        {
            get { return (AlertLow != -INVALID); }
        }
        [XmlIgnore]
        public bool DangerLowValid
        {
            get { return (DangerLow != -INVALID); }
        }


        /// <summary>
        /// Cached result of Active: while it is None, the first read stores Set or Cleared and
        /// later reads reuse it, so editing limits afterwards does not change Active.
        /// </summary>
        private EAlarmChange active;
        [XmlIgnore]
        public bool Active
        {
            get
            {
                if (active == EAlarmChange.None)
                {
                    active = DangerHighValid || AlertHighValid || AlertLowValid || DangerLowValid ?
                                EAlarmChange.Set : EAlarmChange.Cleared;
                }

                return (active == EAlarmChange.Set);
            }
        }

        /// <summary>
        /// Tests each threshold separately with strict comparisons, so a value equal to a limit
        /// raises nothing and one value can raise two levels. With AlertHigh 100 and DangerHigh
        /// 120, a value of 150 inserts both DangerHigh and AlertHigh. NaN fails every comparison
        /// and yields None.
        /// </summary>
        public EAlarmLevel CheckScalarLimits(double value)
        {
            EAlarmLevel retVal = EAlarmLevel.None;
            if (value > DangerHigh)
                retVal = retVal.Insert(EAlarmLevel.DangerHigh);
            if (value < DangerLow)
                retVal = retVal.Insert(EAlarmLevel.DangerLow);
            if (value > AlertHigh)
                retVal = retVal.Insert(EAlarmLevel.AlertHigh);
            if (value < AlertLow)
                retVal = retVal.Insert(EAlarmLevel.AlertLow);
            return retVal;
        }

        /// <summary>
        /// Adds the levels value exceeds to alarm (levels already in alarm stay) and tells
        /// whether value exceeds any limit.
        /// </summary>
        public bool LimitCheck(double value, ref KAlarmValue alarm)
        {
            // A null alarm returns false without checking the value.
            if (alarm == null)
                return false;
            EAlarmLevel level = CheckScalarLimits(value);
            alarm.AlarmLevel = alarm.AlarmLevel.Insert(level);
            return level != EAlarmLevel.None;
        }

        /// <summary>
        /// Applies the scalar rules to every element; an empty matrix yields None and a null matrix
        /// or row throws. The early exit is tested only after a whole row, once every bit of
        /// EAlarmLevel.All is present.
        /// </summary>
        public EAlarmLevel CheckArrayLimits(double[][] matrix)
        {
            EAlarmLevel retVal = EAlarmLevel.None;
            foreach (double[] row in matrix)
            {
                foreach (double value in row)
                {
                    if (value > DangerHigh)
                        retVal = retVal.Insert(EAlarmLevel.DangerHigh);
                    if (value < DangerLow)
                        retVal = retVal.Insert(EAlarmLevel.DangerLow);
                    if (value > AlertHigh)
                        retVal = retVal.Insert(EAlarmLevel.AlertHigh);
                    if (value < AlertLow)
                        retVal = retVal.Insert(EAlarmLevel.AlertLow);
                }
                if ((retVal & EAlarmLevel.All) == EAlarmLevel.All)
                    break;
            }
            return retVal;
        }
    }

    public class KAlarmLimits
    {
        [XmlElement("AlarmLimit")]
        public KAlarmLimit[] AlarmLimits;

        /// <summary>
        /// Returns null when no array was deserialised; otherwise normal array bounds apply.
        /// </summary>
        public KAlarmLimit this[int index]
        {
            get { return (AlarmLimits == null) ? null : AlarmLimits[index]; }
        }

        public int Count
        {
            get { return (AlarmLimits == null) ? 0 : AlarmLimits.Length; }
        }
    }
}
