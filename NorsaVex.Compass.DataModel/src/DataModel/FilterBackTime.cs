/*
 * Holds a look-back time filter as an amount and a unit, and converts it to a span in seconds for
 * queries. UnitInTicks gives the seconds per unit. unixTimeSpec multiplies that by the amount
 * while Applicable is set and returns -1 otherwise. The localized unit name comes from
 * TextRepository.
 */
using System;

namespace NorsaVex.Compass.DataModel
{
    [Serializable]
	public class FilterBackTime : IFilterBackTime, ICloneable
	{
        private int timeSpan;
        private FilterBackTimeSpanUnitEnum timeSpanUnit;
        private bool applicable;

        #region Constructors
        /// <summary>
        /// A new filter means one second and is not applicable, since applicable keeps its default
        /// of false.
        /// </summary>
        public FilterBackTime()
        {
            this.timeSpan = 1;
            this.TimeSpanUnit = FilterBackTimeSpanUnitEnum.seconds;
        }
        #endregion

        #region ICloneable Members

        /// <summary>
        /// All three fields are value types, so the memberwise copy is fully independent of the
        /// original.
        /// </summary>
        public object Clone()
        {
            return (IFilterBackTime)(this.MemberwiseClone());
        }

        #endregion

        #region Properties that come from IFilterBackTime

        public int TimeSpan
        {
            get
            {
                return timeSpan;
            }
            set
            {
                timeSpan = value;
            }
        }

        public FilterBackTimeSpanUnitEnum TimeSpanUnit
        {
            get
            {
                return timeSpanUnit;
            }
            set
            {
                timeSpanUnit = value;
            }
        }

        /// <summary>
        /// Returns the number of seconds in one unit, counting a month as 30 days (2592000) and a
        /// year as 365 days (31536000). A value outside these seven cases throws.
        /// </summary>
        private double UnitInTicks()
        {
            switch (timeSpanUnit)
            {
                case FilterBackTimeSpanUnitEnum.seconds:
                    {
                        return 1d;
                    }
                case FilterBackTimeSpanUnitEnum.minutes:
                    {
                        return 60d;
                    }
                case FilterBackTimeSpanUnitEnum.hours:
                    {
                        return 3600d;
                    }
                case FilterBackTimeSpanUnitEnum.days:
                    {
                        return 86400d;
                    }
                case FilterBackTimeSpanUnitEnum.weeks:
                    {
                        return 604800d;
                    }
                case FilterBackTimeSpanUnitEnum.months:
                    {
                        return 2592000d;
                    }
                case FilterBackTimeSpanUnitEnum.years:
                    {
                        return 31536000d;
                    }
            }
            throw new Exception("Unknown TimeSpanUnit value");
        }

        /// <summary>
        /// Translates an enum FilterBackTimeSpanUnitEnum into a string.
        /// </summary>
        /// <param name="eUnit"></param>
        /// <returns></returns>
        public static string TimeSpanUnitToText(FilterBackTimeSpanUnitEnum eUnit)
        {
            // The resource key is built from the enum name; for example, minutes gives
            // "TimeSpanUnit.minutes.Text".
            return TextRepository.Instance.GetText("TimeSpanUnit." + eUnit.ToString() + ".Text");
        }

        /// <summary>
        /// Returns a translation from the enum FilterBackTimeSpanUnitEnum into a string. (read only)
        /// </summary>
        public string TimeSpanUnitText
        {
            get
            {
                return TimeSpanUnitToText(this.timeSpanUnit);
            }
        }

        public bool Applicable
        {
            get
            {
                return applicable;
            }
            set
            {
                applicable = value;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Example: timeSpan 2 with minutes gives 2 * 60 = 120 while applicable. When not
        /// applicable, -1 is returned whatever the amount and UnitInTicks is never called, so an
        /// unknown unit only throws while the filter is applicable.
        /// </summary>
        internal double unixTimeSpec
        {
            get
            {
                //this has to match SQuery.MinTime in opcsprov, i.e. closed time interval from DateTime.MinValue to unixTimeSpec
                return Applicable 
                           ? timeSpan * UnitInTicks()
                           : -1d;
            }
        }

        #endregion

    }
}
