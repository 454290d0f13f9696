/*
 * Turns raw scalar readings into KScalarValue objects, and provides the list type used for input
 * blocks. CreateValue drops readings whose quality has bit 128 set. It also skips a reading that
 * equals the last accepted one in both value and quality, counting it as rejected when statistics
 * are active. An accepted reading gets the current UTC time, or its own value time when
 * CmmApplication.SoEActive is set; in that case the device time replaces a value time that lags
 * too far. The value then goes to ProcessValue. InputBlockList wraps CollectionBase with
 * null-tolerant access and runs Configure, Activate and Deactivate over all of its blocks.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Collections;
using NorsaVex.CMM.Values;
using NorsaVex.CMM.Common;
using NorsaVex.CMM.Input.Devices;

namespace NorsaVex.CMM.Input.CmmInputBlock
{
    [XmlRoot ("ScalarInputBlock", Namespace="", IsNullable=false)]
    public class ScalarInputBlock : BaseInputBlock
    {
        /// <summary>
        /// Both timestamps are reset to tick zero on each activation.
        /// </summary>
        protected KTimestamp LastValueTimestamp = new DateTime(0);
        protected KTimestamp NextValueTimestamp = new DateTime(0);

        /// <summary>
        /// Starts at 0 and is not reset by Activate. Because LastQuality starts as Deactivated, a
        /// first reading of 0 is rejected only when it also carries that quality.
        /// </summary>
        private float LastData {get;set;}
        protected EErrorCode LastQuality {get;set;}

        [XmlElement ("PacketPosition")]
        public int PacketPosition {get;set;}

        public ScalarInputBlock() : base()
        {
            LastQuality = EErrorCode.Deactivated;
        }

        public override bool Activate(KTimestamp activateTime)
        {
            if (!base.Activate(activateTime))
                return false;
            // Resetting to Deactivated lets the first reading after activation pass the duplicate
            // check, unless it carries that same quality.
            LastQuality = EErrorCode.Deactivated;
            LastValueTimestamp = new DateTime(0);
            NextValueTimestamp = new DateTime(0);
            return Active;
        }

        public virtual bool CreateValue(float data, ushort qual, DateTime valueTime, DateTime deviceTime)
        {
            // Any quality with bit 128 set, for example 0x80 or 0xC0, is discarded before being
            // mapped to an error code.
            if ((qual & 128) != 0)
                return false;//invalid value - do not create a value
            EErrorCode error = FastPrimaryBase.ErrorCodeFromHowMuch(qual);
            return CreateValue(data, error, valueTime, deviceTime);
        }

        public virtual bool CreateValue(float data, EErrorCode quality, DateTime valueTime, DateTime deviceTime)
        {
            // A reading counts as a duplicate only when the value compares about equal and the
            // quality is unchanged. A new quality with the same value still gets through.
            if (KMeasurementValue.AboutEqualsF(data, LastData) == 0 && (quality == LastQuality))
            {
                if (MeasurementStatisticsCollector.StatisticsActive)
                    MeasurementStatisticsCollector.Instance.IncreaseRejectedResult(Alias);
                return false;
            }
            KTimestamp scalarTime = KTimestamp.UtcNow;

            if (CmmApplication.SoEActive)
            {
                scalarTime = KTimestamp.FromUtcDateTime(valueTime);
                KTimestamp systemTime = KTimestamp.FromUtcDateTime(deviceTime);
                // The device time replaces the value time when the value time is older by more
                // than AcceptableDeviation, or is older at all while the quality changed. For
                // example, with a 5 s deviation, a lag of 10 s is replaced. A 2 s lag is kept when
                // the quality is unchanged and replaced when it changed.
                if (scalarTime < systemTime - CmmApplication.AcceptableDeviation || ((scalarTime < systemTime) && (quality != LastQuality)))
                {
                    Logger.InfoFormat("Replaced value timestamp by device timestamp in ScalarData: BlockId: {0}, Data: {1}, Val-TS: {2}, Dev-TS: {3}, Quality: {4} (Prio is {5})", ID, data, scalarTime, systemTime, quality, PriorityFlag.ToString());
                    scalarTime = systemTime;
                }
            }

            Logger.DebugFormat("New ScalarData: BlockId: {0}, Data: {1}, Val-TS: {2}, Quality: {3} (Prio is {4})", ID, data, scalarTime, quality, PriorityFlag.ToString());

            // State is updated only for accepted readings, so later duplicates are compared with
            // the last value that was actually processed.
            LastValueTimestamp = scalarTime;
            LastData = data;
            LastQuality = quality;

            KScalarValue scalarValue = new KScalarValue() {ValueType = ValueType, SystemInputBlockID = ID,
                    Timestamp = scalarTime, NumericValue = data, ErrorCode = quality, Priority = PriorityFlag};
            ProcessValue(scalarValue);

            return true;
        }
        #region Logger
        [XmlIgnore()]
        public override string LoggerPrefix { get { return "SIB"; }}
        #endregion Logger
    }

    public class InputBlockList : CollectionBase
    {
        public new BaseInputBlock this[int idx]
        {
            get
            {
                // An index at or beyond Count returns null instead of throwing.
                if((List.Count > 0) && idx < List.Count)
                    return (BaseInputBlock)List[idx];
                return null;
            }
        }

        public int Add(BaseInputBlock block)
        {
            // A null block is not stored, and -1 is returned in its place.
            if(block == null)
                return -1;
            return List.Add(block);
        }

        public BaseInputBlock InputBlockByID(int aID)
        {
            foreach(BaseInputBlock InputBlock in List)
            {
                // Returns the first block with a matching ID, or null when none matches.
                if (InputBlock.ID == aID)
                    return InputBlock;
            }
            return null;
        }

        public bool Configure(ILoggable owner)
        {
            // An empty list counts as successfully configured.
            if (Count == 0)
                return true;

            bool retVal = true;
            foreach (BaseInputBlock inputBlock in this)
            {
                // Because &= does not short-circuit, the remaining blocks are still configured
                // after a failure, and the result is false if any block failed.
                retVal &= inputBlock.Configure(owner);
            }

            return retVal;
        }

        public bool Activate(KTimestamp activateTime)
        {
            if (Count == 0)
                return true;

            bool retVal = true;
            foreach (BaseInputBlock inputBlock in this)
            {
                // Activates every block even after one fails, with the same combining rule as
                // Configure.
                retVal &= inputBlock.Activate(activateTime);
            }

            return retVal;
        }
        public void Deactivate(KTimestamp deactivateTime)
        {
            foreach (BaseInputBlock inputBlock in List)
            {
                inputBlock.Deactivate(deactivateTime);
            }
        }
    }
}
