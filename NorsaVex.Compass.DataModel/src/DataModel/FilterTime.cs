/*
 * Holds an absolute time filter with an applicable flag, and converts it to a Unix time value for
 * queries, or to -1 when it is not applicable.
 */
using System;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;

namespace NorsaVex.Compass.DataModel
{
    [Serializable]
	public class FilterTime : IFilterTime, ICloneable
	{
        private DateTime myTime;
        private bool applicable;

        /// <summary>
        /// Both fields are value types, so the memberwise copy shares nothing with the original.
        /// </summary>
        public object Clone()
        {
            return (IFilterTime)(this.MemberwiseClone());
        }

        #region Properties that come from IFilterTime

        public DateTime Time
        {
            get
            {
                return myTime;
            }
            set
            {
                myTime = value;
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
        /// While not applicable, the stored time is ignored, so a default DateTime never reaches
        /// UnixTime.FromDateTime.
        /// </summary>
        internal double unixTimeSpec
        {
            get
            {
                //this has to match SQuery.MaxTime in opcsprov, i.e. closed time interval from unixTimeSpec to DateTime.MaxValue
                return Applicable
                  ? (double)UnixTime.FromDateTime(myTime) 
                  : -1d;
            }
        }

        #endregion

    }
}
