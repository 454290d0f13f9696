/*
 * Turns raw readings into measurement values for an input block and decides which of them are
 * kept. BaseInputBlock.ProcessValue stamps each value with the block's ID and value type and
 * rejects duplicates of the last stored value. It then corrects the timestamp and stores the value
 * only when priority, a changed error code or an elapsed logging interval calls for it. Stored
 * values become the new comparison baseline and are announced through NewMeasurementValue and then
 * EventMeasurementValue; rejected ones go to EventMeasurementValue alone. DiscreteInputBlock
 * builds scalar values from 16-bit packet data and suppresses repeats before handing them to
 * ProcessValue.
 */
using System;
using System.Xml.Serialization;
using NorsaVex.CMM.Common;
using NorsaVex.CMM.SamDataTypes;
using NorsaVex.CMM.SamWrapper;
using NorsaVex.CMM.Values;

namespace NorsaVex.CMM.Input.CmmInputBlock
{
  /// <summary>
  /// Serializable holder for a block ID read from the XML attribute ID, left at -1 when the
  /// attribute is missing.
  /// </summary>
  public class KInputBlockID
  {
    [XmlAttribute]
    public int ID = -1;
  }
  public class TInputBlockID
  {
    [XmlAttribute]
    public int ID = -1;
  }

  [XmlRootAttribute("BaseInputBlock", Namespace = "", IsNullable = false)]
  public class BaseInputBlock : CmmBaseBlock
  {
    /// <summary>
    /// Last value that was stored, not merely received; the duplicate, error-code and
    /// timestamp-sequence checks all compare against it, and it stays null until the first value is
    /// stored.
    /// </summary>
    private KMeasurementValue previousValue;
    /// <summary>
    /// Earliest timestamp at which the logging interval lets another value through; starting at
    /// MinValue, the first value checked always passes, and only IsLoggingIntervalElapsed moves it
    /// forward.
    /// </summary>
    private DateTime nextValueStoreTimestamp = DateTime.MinValue;
    /// <summary>
    /// Subtracted from each new deadline so a value arriving up to 20 ms early still counts as on
    /// time.
    /// </summary>
    private TimeSpan nextValueStoreTolerance = TimeSpan.FromMilliseconds(20);
    /// <summary>
    /// Forces the next non-duplicate value to be stored and marked priority; ProcessValue clears it
    /// once a value is stored, so it acts once.
    /// </summary>
    public bool PriorityFlag { get; set; }
    [XmlElement("Alias")]
    public string Alias { get; set; }
    [XmlAttribute("ID")]
    public int ID { get; set; }
    [XmlIgnore]
    public int DeviceID { get; set; }
    [XmlElement]
    public EValueType ValueType { get; set; }
    [XmlElement("Deadband")]
    public double Deadband { get; set; }
    /// <summary>
    /// Logging interval in milliseconds; zero or less turns interval throttling off so every value
    /// passes that check.
    /// </summary>
    [XmlElement("DeviceUpdateRate")]
    public int DeviceUpdateRate { get; set; }


    //=========================================================================
    public override bool Configure(ILoggable owner)
    {
      if (!base.Configure(owner))
      {
        return false;
      }
      // DeviceID is taken from the owner only when it is a DeviceDescriptor; otherwise
      // EndConfigure records the error, yet the method still returns true once the base
      // configuration succeeded.
      DeviceDescriptor ddo = owner as DeviceDescriptor;
      if (ddo != null)
      {
        DeviceID = ddo.ID;
      }
      else
      {
        EndConfigure("Could not find owning device.");
      }
      return true;
    }
    //-------------------------------------------------------------------------
    public override bool Activate(KTimestamp activateTime)
    {
      if (!base.Activate(activateTime))
      {
        return false;
      }
      // Reports the Active state left by the base activation rather than a fixed true.
      return Active;
    }
    //=========================================================================
    /// <summary>
    ///   Start a derived measurement request.</summary>
    /// <param name="trigger">
    ///   The trigger source the measurement request was triggered by.</param>
    public virtual bool StartRequest(TriggerSource trigger)
    {
      // The base block has no request mechanism and reports that no request was started; the
      // method is virtual so a derived block can supply one.
      return false;
    }
    //-------------------------------------------------------------------------
    public virtual void CancelRequest()
    {
    }
    //-------------------------------------------------------------------------
    // Create KMeasurementValue from input and review flags
    public virtual bool ProcessValue(KMeasurementValue measValue)
    {
      // A null value is rejected before any field, event or statistics update.
      if (measValue == null) return false;

      measValue.SystemInputBlockID = ID;
      measValue.ValueType = ValueType;
      // The OR keeps a priority already set on the value, so the block flag can add priority but
      // never remove it.
      measValue.Priority |= PriorityFlag;

      // Duplicates are still raised on EventMeasurementValue, so its listeners see every value
      // while NewMeasurementValue listeners see only stored ones.
      if (IsDuplicateMeasurement(measValue, previousValue))
      {
        // StatisticsCollector849:
        if (MeasurementStatisticsCollector.StatisticsActive)
        {
          MeasurementStatisticsCollector.Instance.IncreaseRejectedResult(Alias);
        }
        OnEventMeasurementValue(measValue);
        return false;
      }

      // Runs before the store decision so the logging-interval check sees the corrected timestamp;
      // for example a value stamped before activation is first moved to ActivateTime.
      CorrectTimestamp(measValue, previousValue);
      // The checks short-circuit in order: priority, then error-code change, then the logging
      // interval; because the interval check runs last, values stored for priority or a new error
      // code do not advance nextValueStoreTimestamp.
      bool storeValue = PriorityFlag || measValue.Priority;
      if (!storeValue) storeValue = IsDifferentErrorCode(measValue, previousValue);
      if (!storeValue) storeValue = IsLoggingIntervalElapsed(measValue);
      if (storeValue)
      {
        if (MeasurementStatisticsCollector.StatisticsActive)
        {
          MeasurementStatisticsCollector.Instance.IncreaseResult(Alias);
        }
        KMeasurementValue v = measValue;
        double num = 0;
        // Picks one number for the statistics text: the scalar value, or the first element of the
        // first channel or of the array, falling back to 0 when that is empty.
        if (v is KScalarValue) num = (v as KScalarValue).NumericValue;
        else if (v is KMultiArrayValue)
        {
          KMultiArrayValue vm = v as KMultiArrayValue;
          num = (vm.ChannelData.Count > 0 && vm.ChannelData[0].Length > 0) ? vm.ChannelData[0][0] : 0;
        }
        else if (v is KArrayValue) num = (v as KArrayValue).NumericValue.Length > 0 ? (v as KArrayValue).NumericValue[ 0] : 0;
        MeasurementStatisticsCollector.Instance.
                StoreMeasurementInformation(Alias,
                                            string.Format(" BI ProcessValue: V: {0} TS: {1} Trig: Primary ", num * 60,
                                                          v.Timestamp));
        Logger.InfoFormat("Adding Measurement: {1}", ID, measValue.DumpString());
        // Only stored values become the baseline, so later duplicate and error-code checks compare
        // against the last value kept, not the last one received.
        previousValue = measValue;
        PriorityFlag = false;
        OnNewMeasurementValue(measValue);
        return true;
      }
      // StatisticsCollector849:
      if (MeasurementStatisticsCollector.StatisticsActive)
      {
        MeasurementStatisticsCollector.Instance.IncreaseRejectedResult(Alias);
      }
      Logger.DebugFormat("Discarded Measurement: {1}", ID, measValue.DumpString());
      OnEventMeasurementValue(measValue);
      return false;
    }

    //-------------------------------------------------------------------------
    public bool IsDuplicateMeasurement(KMeasurementValue current, KMeasurementValue previous)
    {
      // With nothing stored yet, no value can be a duplicate.
      if (previous == null) return false;

      // No valid values can never be duplicate if error code is different!
      if (current.ValueState != EValueState.Valid &&
          previous.ValueState != EValueState.Valid &&
          current.ErrorCode == previous.ErrorCode) return true;

      // Otherwise the comparison result must be 0 or 3 and the timestamps must match exactly; a
      // value with equal content but a different timestamp is not a duplicate.
      int comp = current.CompareTo(previousValue);
      return ((comp == 0) || (comp == 3)) && (current.Timestamp == previous.Timestamp);
    }

    //-------------------------------------------------------------------------
    public bool CorrectTimestamp(KMeasurementValue current, KMeasurementValue previous)
    {
      // Timestamps earlier than activation are clamped to ActivateTime before CorrectSequence
      // adjusts the value against the previous one; the return value reports only the sequence
      // step, not the clamp.
      if (current.Timestamp < ActivateTime)
      {
        Logger.DebugFormat("Timestamp {0} before activation time. Set to {1}.", current.Timestamp, ActivateTime);
        current.Timestamp = ActivateTime;
      }
      KTimestamp oldTimestamp = current.Timestamp;
      bool changed = current.CorrectSequence(previous);
      if (changed) Logger.DebugFormat("Timestamp {0} changed to {1}.", oldTimestamp, current.Timestamp);
      return changed;
    }

    //-------------------------------------------------------------------------
    public bool IsDifferentErrorCode(KMeasurementValue current, KMeasurementValue previous)
    {
      if (current == null) return false;
      // The first value is stored for its error code only when it is not valid; after that any
      // change of error code, including a return to a valid one, forces storage.
      if (previous == null && current.ValueState != EValueState.Valid) return true;
      if (previous != null && current.ErrorCode != previous.ErrorCode) return true;
      return false;
    }

    //-------------------------------------------------------------------------
    public bool IsLoggingIntervalElapsed(KMeasurementValue mv)
    {
      if (mv.Priority) return true;
      if (DeviceUpdateRate <= 0) return true;
      // Example: with DeviceUpdateRate 1000 and a value at 10.000 s, the next deadline becomes
      // 10.000 + 1.000 - 0.020 = 10.980 s, so a value at 10.990 s is stored and one at 10.500 s is
      // not.
      if (mv.Timestamp >= nextValueStoreTimestamp)
      {
        nextValueStoreTimestamp = (DateTime)(mv.Timestamp + TimeSpan.FromMilliseconds(DeviceUpdateRate) - nextValueStoreTolerance);
        return true;
      }
      return false;
    }
    //=========================================================================
    public delegate void NewMeasurementValueEventHandler(KMeasurementValue measValue);
    public event NewMeasurementValueEventHandler NewMeasurementValue;
    //-------------------------------------------------------------------------
    /// <summary>
    ///   Trigger the <see cref="NewMeasurementValue"/> event.  </summary> 
    /// <param name="measVal">
    ///   A <see cref="KMeasurementValue"/> object containing the measurement
    ///   to be announced.</param>
    protected virtual void OnNewMeasurementValue(KMeasurementValue measVal)
    {
      // Without subscribers the value is only logged as unconsumed; EventMeasurementValue is
      // raised afterwards in both cases.
      if (NewMeasurementValue != null)
      {
        NewMeasurementValue(measVal);
      }
      else
      {
        Logger.WarnFormat("InputBlock.NewMeasurementValue without consumers in Block ID {0}", ID);
      }
      OnEventMeasurementValue(measVal);
    }
    //-------------------------------------------------------------------------
    public delegate void ValueEventHandler(KMeasurementValue measValue);
    public event ValueEventHandler EventMeasurementValue;
    //-------------------------------------------------------------------------
    /// <summary>
    ///   Trigger the <see cref="EventMeasurementValue"/> event.  </summary> 
    /// <param name="measVal">
    ///   A <see cref="KMeasurementValue"/> object containing the measurement
    ///   to be announced.</param>
    protected virtual void OnEventMeasurementValue(KMeasurementValue measVal)
    {
      if (EventMeasurementValue != null)
      {
        EventMeasurementValue(measVal);
      }
    }
    //=========================================================================
    [XmlIgnore]
    public override string LoggerPrefix
    {
      get { return "xIB"; }
    }

    [XmlIgnore]
    public override int LoggerIndex
    {
      get { return ID; }
    }
    //=========================================================================


  }

  //*************************************************************
  // Discrete Input Block changes were forwarded to Scalar Input Block.
  // Only PacketPosition is used, Logging behaviour is same as Scalar IB
  public class DiscreteInputBlock : BaseInputBlock
  {
    public DiscreteInputBlock()
    {
      PacketPosition = 0;
    }

    private float LastData { get; set; }
    private EErrorCode LastQuality { get; set; }

    [XmlElement]
    public int PacketPosition { get; set; }
    //------------------------------------------------------------------------------
    public override bool Configure(ILoggable owner)
    {
      if (!base.Configure(owner))
      {
        return false;
      }
      // LastData starts at -1, which no UInt16 reading can equal, so the first CreateValue call is
      // never suppressed as a repeat.
      LastData = -1;
      return EndConfigure();
    }

    public override bool Activate(KTimestamp activateTime)
    {
      if (!base.Activate(activateTime))
      {
        return false;
      }
      return Active;
    }

    //---------------------------------------------------------------------
    // this method is called by device pim when primay packet contains new alarm value
    public bool CreateValue(UInt16 data, DateTime timestamp)
    {
      // Shorthand that treats the reading as good quality.
      return CreateValue(data, EErrorCode.OPCGood, timestamp);
    }
    //---------------------------------------------------------------------
    // this method is called by device pim when primay packet contains new alarm value
    public bool CreateValue(UInt16 data, EErrorCode quality, DateTime timestamp)
    {
      // Repeats of the last accepted data and quality are dropped before ProcessValue; LastData
      // and LastQuality change only when ProcessValue stores the value, so a reading it rejected
      // can be offered again.
      if ((data == LastData) && (quality == LastQuality))
      {
        return false;
      }
      bool ret = true;
      // With SoE active the device timestamp is used, read as UTC; otherwise the time of arrival
      // is taken.
      KTimestamp meastime = (CmmApplication.SoEActive) ? KTimestamp.FromUtcDateTime(timestamp) : KTimestamp.UtcNow;
      Logger.InfoFormat("New AlarmData: BlockID: {0}, Data: {1}, Timestamp: {2}, Quality: {3}", ID, data, meastime, quality);

      if (ret)
      {
        KScalarValue value = new KScalarValue()
        {
          SystemInputBlockID = ID,
          ValueType = ValueType,
          Timestamp = meastime,
          NumericValue = data,
          ErrorCode = quality
        };
        if (ProcessValue(value))
        {
          LastData = data;
          LastQuality = quality;
        }
      }
      // True means the reading got past the repeat check, not that ProcessValue stored it.
      return ret;
    }
    [XmlIgnore]
    public override string LoggerPrefix
    {
      get
      {
        return "DIB";
      }
    }
  }
}
