/*
 * Defines a marker attribute for classes offered as TimeSave actions, and KTimestamp, a wrapper
 * around a DateTime meant to hold UTC. KTimestamp builds values from system times, from a
 * fixed-layout text time and from 48-bit counts that devices send as three 16-bit words after
 * DeviceEpoch. Unusable input is reported through invalidTimestamp and replaced with the current
 * time. It also provides comparison and arithmetic operators, implicit conversions to and from
 * DateTime, and a logger that is static and so shared by all instances.
 */
using System;
using System.Xml.Serialization;

namespace NorsaVex.CMM.Common
{
    /// <summary>
    /// Used by XmlLauncher to identify classes which can be listed in the 
    /// actions for TimeSave data.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class KTimeSaveAttribute:Attribute
    {
    }

	public class KTimestamp : ICloneable, IComparable, ILoggable
	{
        /// <summary>
        /// Zero point for all device counts; counts are added to it as TimeSpan ticks.
        /// </summary>
        private static readonly DateTime DeviceEpoch = new DateTime(1950, 1, 1, 0, 0, 0, 0, DateTimeKind.Utc);
        // The largest count of 1 ms units that still fits after the epoch.
        private static readonly ulong MaxDeviceMilliseconds = (ulong)((DateTime.MaxValue - DeviceEpoch).Ticks / 10000L);
        /// <summary>
        /// Static, so every instance and every static factory logs through the same logger.
        /// </summary>
        private static KLogger _Logger = KLogger.GetLogger(typeof(KTimestamp), "Timestamp");

        private DateTime _Value; // in UTC!

        public KTimestamp()
        {
            _Value = DateTime.UtcNow;
        }

        /// <summary>
        /// Stores the value as given, without converting to UTC or range correction; the implicit
        /// DateTime conversion uses this constructor too.
        /// </summary>
        public KTimestamp(DateTime newValue)
        {
            _Value = newValue;
        }

        public DateTime Value
        {
            get { return _Value; }
        }

        /// <summary>
        /// Keeps the DateTime kind unchanged and only moves values outside the accepted window to
        /// now via CorrectTimestamp.
        /// </summary>
        public static KTimestamp FromUtcDateTime(DateTime ts)
        {
            var ret = new KTimestamp(ts);
            ret.CorrectTimestamp();
            return ret;
        }

        /// <summary>
        /// ToUniversalTime treats Unspecified values as local time, so only Utc input passes
        /// unchanged.
        /// </summary>
        public static KTimestamp FromOpcDateTime(DateTime ts)
        {
            var utcTs = ts.ToUniversalTime(); // ensure Utc, doesn't hurt if it is
            var ret = new KTimestamp(utcTs);
            ret.CorrectTimestamp();
            return ret;
        }

        /// <summary>
        /// Reads fixed positions: year, month and day as two digits at 0, 2 and 4, one separator at
        /// 6, hour, minute and second at 7, 9 and 11, then the integer after the first dot as
        /// milliseconds, so a fraction written 5 means 5 ms. The year is 2000 plus the two digits.
        /// A missing dot, short string, non-digits or out-of-range field is logged and replaced by
        /// the current UTC time.
        /// </summary>
        protected static KTimestamp FromSMMString(string time)
        {
            DateTime dt = DateTime.Now;

            try
            {
                string[] fields = time.Split(new char[] {'.'}, StringSplitOptions.RemoveEmptyEntries);
                string ms = fields[1];
                string ss = time.Substring(11, 2);
                string mm = time.Substring(9, 2);
                string hh = time.Substring(7, 2);
                string dd = time.Substring(4, 2);
                string MM = time.Substring(2, 2);
                string yy = time.Substring(0, 2);

                int iMs = Convert.ToInt32(ms);
                int iss = Convert.ToInt32(ss);
                int imm = Convert.ToInt32(mm);
                int ihh = Convert.ToInt32(hh);
                int idd = Convert.ToInt32(dd);
                int iMM = Convert.ToInt32(MM);
                int iyy = Convert.ToInt32(yy);

                dt = new DateTime(2000 + iyy, iMM, idd, ihh, imm, iss, iMs);

            }
            catch (Exception ex)
            {
                Logger.ErrorFormat("Error in SMM time string: {0}. Exception: {1}", time, ex.Message);
                dt = DateTime.UtcNow;
            }

            return new KTimestamp(dt);
        }


        /// <summary>
        /// Needs six bytes from offset; a shorter array sets invalidTimestamp and returns now. The
        /// DateTime results convert to KTimestamp implicitly and skip CorrectTimestamp.
        /// </summary>
        public static KTimestamp FromSmmBytes(byte[] array, int offset, out bool invalidTimestamp)
        {
            invalidTimestamp = false;
            if (array.Length < offset + 6)
            {
                Logger.Warn("FromSmmBytes(): Array too short to handle");
                invalidTimestamp = true;
                return DateTime.UtcNow;
            }

            ulong ticks = TicksFromBytes(array, offset);
            // The bound is 20 years of 365 days counted in milliseconds; a larger count is zeroed,
            // which yields DeviceEpoch itself.
            if (ticks > 20ul * 365 * 24 * 60 * 60 * 1000)
            {
                ticks = 0ul; // value too big, will be marked as invalidTimestamp later
            }

            // Each count unit becomes 100,000 ticks of 100 ns, that is 10 ms, so a count of 3
            // gives DeviceEpoch plus 30 ms.
            ticks *= 10ul * 10000ul; // Limit to ms resolution to limit messaging load.
            return DeviceEpoch.Add(new TimeSpan((long)ticks));
        }

        public static KTimestamp FromSmmWords(ushort[] array, out bool invalidTimestamp)
        {
            return FromSmmWords(array, 0, out invalidTimestamp);
        }

        public static KTimestamp FromSmmWords(ushort[] array, int offset, out bool invalidTimestamp)
        {
            invalidTimestamp = false;
            ulong maximumTicksVal = 470208240000ul;
            if (array.Length < offset + 3)
            {
                Logger.Warn("FromSmmWords(): Array too short to handle");
                invalidTimestamp = true;
                return DateTime.UtcNow;
            }

            // Only the highest word is checked, so a zero there rejects every count below 2^32.
            if (array[offset + 2] == 0 || array[offset + 2] == 0x6666) // two known failures, sending pattern: 0x6666
            {
                Logger.Warn("FromSmmWords(): Uninitialized time value from device");
                invalidTimestamp = true;
                return DateTime.UtcNow;
            }

            ulong ticks = TicksFromWords(array, offset);
            // Counts above the cap are clamped to it, and invalidTimestamp stays false.
            if (ticks > maximumTicksVal)
            {
                ticks = maximumTicksVal; // value too big, will be marked as invalidTimestamp later
            }

            // Scaled as in FromSmmBytes, 10 ms per count.
            ticks *= 10ul * 10000ul; // Limit to ms resolution to limit messaging load.
            return DeviceEpoch.Add(new TimeSpan((long)ticks));
        }

        /// <summary>
        /// Unlike the Smm forms, a count beyond MaxDeviceMilliseconds is flagged and replaced by
        /// now rather than capped, which also keeps the TimeSpan and Add within range.
        /// </summary>
        public static KTimestamp FromVimBytes(byte[] array, int offset, out bool invalidTimestamp)
        {
            invalidTimestamp = false;
            if (array.Length < offset + 6)
            {
                Logger.Warn("FromVimBytes(): Array too short to handle");
                invalidTimestamp = true;
                return DateTime.UtcNow;
            }

            ulong ticks = TicksFromBytes(array, offset);
            if (ticks > MaxDeviceMilliseconds)
            {
                Logger.Warn("FromVimBytes(): Time value out of range");
                invalidTimestamp = true;
                return DateTime.UtcNow;
            }
			
			// For these devices a count unit is 1 ms (10,000 ticks).
			ticks *= 10000ul; // Limit to ms resolution to limit messaging load.
            return DeviceEpoch.Add(new TimeSpan((long)ticks));
        }

        public static KTimestamp FromVimWords(ushort[] array, out bool invalidTimestamp)
        {
            return FromVimWords(array, 0, out invalidTimestamp);
        }

        /// <summary>
        /// Word form of FromVimBytes with the same length and range rules; the offset-free overload
        /// reads from index 0.
        /// </summary>
        public static KTimestamp FromVimWords(ushort[] array, int offset, out bool invalidTimestamp)
        {
            invalidTimestamp = false;
            if (array.Length < offset + 3)
            {
                Logger.Warn("FromVimWords(): Array too short to handle");
                invalidTimestamp = true;
                return DateTime.UtcNow;
            }

            ulong ticks = TicksFromWords(array, offset);
            if (ticks > MaxDeviceMilliseconds)
            {
                Logger.Warn("FromVimWords(): Time value out of range");
                invalidTimestamp = true;
                return DateTime.UtcNow;
            }

            ticks *= 10000ul; // Limit to ms resolution to limit messaging load.
            return DeviceEpoch.Add(new TimeSpan((long)ticks));
        }

        /// <summary>
        /// Uses ts directly as 100 ns TimeSpan ticks after DeviceEpoch, with no range check, and
        /// never sets invalidTimestamp.
        /// </summary>
        public static KTimestamp FromSamLong(ulong ts, out bool invalidTimestamp)
        {
            invalidTimestamp = false;
            return DeviceEpoch.Add(new TimeSpan((long)ts));
        }

        /// <summary>
        /// Joins three 16-bit words, lowest first, into a 48-bit count: words 1, 2, 3 give 1 +
        /// 2*65,536 + 3*4,294,967,296 = 12,885,032,961. BitConverter reads each word in the
        /// platform's byte order.
        /// </summary>
        private static ulong TicksFromBytes(byte[] array, int offset)
        {
            return BitConverter.ToUInt16(array, offset + 0) +
                   ((ulong)BitConverter.ToUInt16(array, offset + 2) << 16) +
                   ((ulong)BitConverter.ToUInt16(array, offset + 4) << 32);
        }

        /// <summary>
        /// Same combination for values already split into words.
        /// </summary>
        private static ulong TicksFromWords(ushort[] array, int offset)
        {
            return array[offset + 0] +
                   ((ulong)array[offset + 1] << 16) +
                   ((ulong)array[offset + 2] << 32);
        }

        /// <summary>
        /// Replaces the value with the current UTC time when it lies more than
        /// CmmApplication.AcceptablePast before now or more than AcceptableFuture after it, and
        /// returns whether it did. The log shows the old value because it is written before the
        /// assignment.
        /// </summary>
        public bool CorrectTimestamp()
        {
            if (_Value < DateTime.UtcNow - CmmApplication.AcceptablePast)
            {
                KTimestamp now = new KTimestamp();
                Logger.DebugFormat("Timestamp {0} is too far in the past. Corrected to {1}.", this, now);
                _Value = now._Value;
                return true;
            }
            if (_Value > DateTime.UtcNow + CmmApplication.AcceptableFuture)
            {
                KTimestamp now = new KTimestamp();
                Logger.DebugFormat("Timestamp {0} is too far in the future. Corrected to {1}.", this, now);
                _Value = now._Value;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds a sentence such as "A lags B by more than 3 hours"; a null argument yields an
        /// empty string.
        /// </summary>
        public static string LogDifference(KTimestamp first, KTimestamp second)
        {
            if (first == null || second == null)
                return string.Empty;

            TimeSpan delta = TimeSpan.Zero;
            string whatLeadsLag = string.Empty;
            string bigDeltaString = string.Empty;

            if (first < second)
            {
                delta = second - first;
                whatLeadsLag = "lags";
            }
            else if (first > second)
            {
                delta = first - second;
                whatLeadsLag = "leads";
            }

            // Picks the largest unit whose threshold is exceeded and prints that component of
            // delta: 3 h 10 min exceeds 2 hours but not 2 days, so it reads "by more than 3
            // hours". A delta of one second or less, including equal values, reads "differs from
            // ... by a fraction of a second".
            if (delta > TimeSpan.FromDays(2))
                bigDeltaString = "by more than " + delta.Days + " days";
            else if (delta > TimeSpan.FromHours(2))
                bigDeltaString = "by more than " + delta.Hours + " hours";
            else if (delta > TimeSpan.FromMinutes(2))
                bigDeltaString = "by more than " + delta.Minutes + " minutes";
            else if (delta > TimeSpan.FromSeconds(2))
                bigDeltaString = "by more than " + delta.Seconds + " seconds";
            else if (delta > TimeSpan.FromSeconds(1))
                bigDeltaString = "by more than a second";
            else
            {
                whatLeadsLag = "differs from";
                bigDeltaString = "by a fraction of a second";
            }

            // Argument order puts the verb between the two timestamps: first, verb, second,
            // phrase.
            return string.Format("{0} {2} {1} {3}", first, second, whatLeadsLag, bigDeltaString);
        }


        // Static property
        public static KTimestamp UtcNow
        {
            get { return new KTimestamp(); }
        }

        public override string ToString()
        {
            // K appends Z for Utc values, an offset for Local ones and nothing for Unspecified.
            return _Value.ToString("yyyy-MM-ddTHH:mm:ss.fffK");
        }

        public string ToString(string format)
        {
            return _Value.ToString(format);
        }

        // conversions
        public static implicit operator DateTime(KTimestamp timestamp)
        {
            // A null KTimestamp throws NullReferenceException here.
            return timestamp._Value;
        }

        public static implicit operator KTimestamp(DateTime timeStamp)
        {
            return new KTimestamp(timeStamp);
        }

        // operator overloads

        public static KTimestamp operator +(KTimestamp one, TimeSpan two)
        {
            // Arithmetic returns a new instance and leaves the operand unchanged; a null operand
            // throws ArgumentNullException.
            if (one == null)
                throw new ArgumentNullException();
            return new KTimestamp(one._Value + two);
        }

        public static KTimestamp operator -(KTimestamp one, TimeSpan two)
        {
            if (one == null)
                throw new ArgumentNullException();
            return new KTimestamp(one._Value - two);
        }

        public static TimeSpan operator -(KTimestamp one, KTimestamp two)
        {
            if (one == null || two == null)
                throw new ArgumentNullException();
            return one._Value - two._Value;
        }

        public static bool operator >(KTimestamp one, KTimestamp two)
        {
            if (one == null || two == null)
                throw new ArgumentNullException();

            return one._Value > two._Value;
        }

        public static bool operator >(KTimestamp one, DateTime two)
        {
            // The DateTime overloads wrap the right side and reuse the KTimestamp comparison, so a
            // null left side still throws.
            return one > new KTimestamp(two);
        }

        public static bool operator >=(KTimestamp one, KTimestamp two)
        {
            if (one == null || two == null)
                throw new ArgumentNullException();

            return one._Value >= two._Value;
        }

        public static bool operator >=(KTimestamp one, DateTime two)
        {
            return one >= new KTimestamp(two);
        }

        public static bool operator <(KTimestamp one, KTimestamp two)
        {
            if (one == null || two == null)
                throw new ArgumentNullException();

            return one._Value < two._Value;
        }

        public static bool operator <(KTimestamp one, DateTime two)
        {
            return one < new KTimestamp(two);
        }

        public static bool operator <=(KTimestamp one, KTimestamp two)
        {
            if (one == null || two == null)
                throw new ArgumentNullException();

            return one._Value <= two._Value;
        }

        public static bool operator <=(KTimestamp one, DateTime two)
        {
            return one <= new KTimestamp(two);
        }

        // Interface implementations

        #region IComparable Members

        public int CompareTo(object obj)
        {
            // Any argument that is not a KTimestamp, including null, returns -2 rather than
            // throwing.
            if (obj is KTimestamp)
                return _Value.CompareTo(((KTimestamp)obj)._Value);
            else
                return (-2);
        }

        #endregion

        public void CopyTo(KTimestamp obj)
        {
            // Copying into null is ignored.
            if (obj == null) return;
            obj._Value = _Value;
        }

        #region ICloneable Members

        public object Clone()
        {
            // The constructor's current time is overwritten by CopyTo, so the clone holds this
            // instance's value.
            KTimestamp ret = new KTimestamp();
            this.CopyTo(ret);
            return ret;
        }

        #endregion

        #region ILoggable Members
        public static KLogger Logger
        {
            get { return _Logger; }
            // A null assignment falls back to KLogger.DefaultLogger.
            private set { _Logger = value ?? KLogger.DefaultLogger; }
        }

        KLogger ILoggable.Logger
        {
            get { return _Logger; }
        }

        [XmlIgnore]
        public ILoggable Owner { get; private set; }

        /// <summary>
        /// Replaces the shared static logger, so configuring one instance changes logging for all
        /// instances and for the static factories.
        /// </summary>
        public bool Configure(ILoggable owner)
        {
            Owner = owner;
            Logger = KLogger.GetLogger(this);
            return true;
        }

        [XmlIgnore]
        public virtual string LoggerPrefix
        {
            // Fixed prefix, and index -1 below, unless a subclass overrides them.
            get { return "TS"; }
        }

        [XmlIgnore]
        public virtual int LoggerIndex
        {
            get { return -1; }
        }

        #endregion
    }
}
