/*
 * Monitor blocks of the alarm detector, each reading one input value register and writing a value
 * output and optionally an alarm output. KPrimaryMonitorLimit entries deserialised from the setup
 * are turned into KPrimaryLimit checkers at Configure, reset at Activate and fed every valid
 * sample in Calculate. Each block forwards a value only when it differs enough from the last one
 * it forwarded, so lastSent is per-block state cleared at Activate. The alarm output is rebuilt on
 * every Calculate from a copy of the input. An invalid input produces a valid alarm value with
 * None set, not an alarm.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

using NorsaVex.CMM.Common;
using NorsaVex.CMM.Input.CmmInputBlock;
using NorsaVex.CMM.Monitoring;
using NorsaVex.CMM.Processing;
using NorsaVex.CMM.Values;

namespace NorsaVex.CMM.AlarmDetector
{
  /// <summary>
  /// Alarm types of the limits of a primary monitor, as the setup names them.
  /// </summary>
  public enum EPrimaryAlarmType
  {
    DangerHigh,
    AlertHigh,
    DangerLow,
    AlertLow,
    High,
    UpperPrimaryRelayNC,
    Warning,
    Danger
  }

  /// <summary>
  /// One limit of a primary monitor: type, limit, hysteresis and delay [ms].
  /// </summary>
  public class KPrimaryMonitorLimit
  {
    [XmlAttribute("Type")]
    public EPrimaryAlarmType Type;
    [XmlAttribute("Limit")]
    public float Limit;
    [XmlAttribute("Hyst")]
    public float Hysteresis;
    [XmlAttribute("Delay")]
    public int Delay;

    /// <summary>The alarm level the limit raises.</summary>
    [XmlIgnore]
    public EAlarmLevel Level
    {
      // Several setup types collapse onto one level: High and Warning count as AlertHigh, while
      // Danger, DangerHigh and UpperPrimaryRelayNC all fall through to DangerHigh.
      get
      {
        switch (Type)
        {
          case EPrimaryAlarmType.AlertHigh:
          case EPrimaryAlarmType.High:
          case EPrimaryAlarmType.Warning:
            return EAlarmLevel.AlertHigh;
          case EPrimaryAlarmType.DangerLow:
            return EAlarmLevel.DangerLow;
          case EPrimaryAlarmType.AlertLow:
            return EAlarmLevel.AlertLow;
          default:
            return EAlarmLevel.DangerHigh;
        }
      }
    }

    public KPrimaryLimit CreateLimit()
    {
      // Only the two low levels check downwards, so a Warning limit of 5.0 becomes a
      // High-direction limit at 5.0 with the same hysteresis and delay.
      bool low = (Level == EAlarmLevel.DangerLow) || (Level == EAlarmLevel.AlertLow);
      return new KPrimaryLimit { Direction = low ? TDirection.Low : TDirection.High, Limit = Limit, Hysteresis = Hysteresis, Delay = Delay };
    }
  }

  /// <summary>
  /// Monitor of a primary (device) measurement: passes the value on when it moved by at least
  /// DeadbandAbsolute, and raises each limit's alarm level once the value stayed beyond the limit
  /// for the limit's delay, clearing it when the value is back inside the hysteresis band.
  /// Outputs: value, alarm.
  /// </summary>
  public class KPrimaryMonitorBlock : KAlarmDetectorBlock
  {
    [XmlElement("DeadbandAbsolute")]
    public double DeadbandAbsolute;

    [XmlArray("AlarmLimits")]
    [XmlArrayItem("AlarmLimit")]
    public KPrimaryMonitorLimit[] AlarmLimits;

    /// <summary>
    /// Kept index-aligned with AlarmLimits, because Select preserves order; Calculate relies on
    /// this to look up the level of limit i.
    /// </summary>
    private KPrimaryLimit[] limits = new KPrimaryLimit[0];
    private KScalarValue lastSent;

    public KPrimaryMonitorBlock()
    {
      AllowedInputTypes = new Type[] { typeof(KScalarValue) };
    }

    public override bool Configure(ILoggable owner)
    {
      if (!base.Configure(owner))
      {
        return false;
      }
      // One input is required; the first output takes the value and an optional second output
      // takes the alarm.
      if (Inputs.Count != 1 || Outputs.Count < 1 || Outputs.Count > 2)
      {
        return EndConfigure("Input count or output count is invalid.");
      }
      // A missing AlarmLimits element yields no limits, so the alarm loop in Calculate never
      // indexes the null array.
      limits = (AlarmLimits ?? new KPrimaryMonitorLimit[0]).Select(l => l.CreateLimit()).ToArray();
      return EndConfigure(true);
    }

    public override bool Activate(KTimestamp activateTime)
    {
      // Clearing lastSent forces the first value after activation to be forwarded; resetting the
      // limits discards delay and hysteresis state from before.
      lastSent = null;
      foreach (KPrimaryLimit limit in limits)
      {
        limit.ResetLimit();
      }
      return base.Activate(activateTime);
    }

    public override bool Calculate(EProcessingState State)
    {
      if (!base.Calculate(State) || !CheckInputsAllowed())
      {
        return false;
      }
      KScalarValue value = (KScalarValue)MachineMonitor.ValueRegisters[Inputs[0].ValueRegisterID].MeasurementValue.Clone();
      // The deadband is measured against the last value forwarded, not the last one received, so
      // slow drift still gets through. With lastSent at 10.0 and DeadbandAbsolute 0.5, a value of
      // 10.3 is held back but 10.6 is sent. Priority values and changes of ValueCode are always
      // forwarded.
      if (lastSent == null || value.Priority || lastSent.ValueCode != value.ValueCode ||
          Math.Abs(value.NumericValue - lastSent.NumericValue) >= DeadbandAbsolute)
      {
        MachineMonitor.ValueRegisters[Outputs[0].ValueRegisterID].MeasurementValue = value;
        lastSent = value;
      }
      if (Outputs.Count < 2)
      {
        return true;
      }
      KAlarmValue alarm = new KAlarmValue();
      value.CopyTo(alarm);
      if (value.ValueState == EValueState.Valid)
      {
        for (int i = 0; i < limits.Length; i++)
        {
          // Each limit receives every valid sample so that its delay and hysteresis can work; a
          // non-zero GetValue means the limit is currently raised.
          limits[i].CheckLimit(value.NumericValue, value.Timestamp, value.ValueCode);
          if (limits[i].GetValue().NumericValue != 0.0)
          {
            alarm.AlarmLevel = alarm.AlarmLevel.Insert(AlarmLimits[i].Level);
          }
        }
      }
      else
      {
        // An invalid input does not feed the limits at all, and the alarm output is marked valid
        // with None set instead of taking on the input's code.
        alarm.ValueCode = EValueCode.Valid;
        alarm.None = true;
      }
      MachineMonitor.ValueRegisters[Outputs[1].ValueRegisterID].MeasurementValue = alarm;
      return true;
    }

    [XmlIgnore]
    public override string LoggerPrefix { get { return "PMO"; } }
  }

  /// <summary>
  /// Monitor of a discrete (on/off) value: passes the value on when it changed; with a second
  /// output, an active value (not 0) raises AlertHigh there.
  /// </summary>
  public class KDiscreteMonitorBlock : KAlarmDetectorBlock
  {
    public KDiscreteMonitorBlock()
    {
      AllowedInputTypes = new Type[] { typeof(KScalarValue), typeof(KBinaryValue) };
    }

    public override bool Configure(ILoggable owner)
    {
      if (!base.Configure(owner))
      {
        return false;
      }
      if (Inputs.Count != 1 || Outputs.Count < 1 || Outputs.Count > 2)
      {
        return EndConfigure("Input count or output count is invalid.");
      }
      return EndConfigure(true);
    }

    public override bool Calculate(EProcessingState State)
    {
      if (!base.Calculate(State) || !CheckInputsAllowed())
      {
        return false;
      }
      KMeasurementValue value = (KMeasurementValue)MachineMonitor.ValueRegisters[Inputs[0].ValueRegisterID].MeasurementValue.Clone();
      KValueRegister target = MachineMonitor.ValueRegisters[Outputs[0].ValueRegisterID];
      // CompareTo against what the output register holds now decides the change; the Activate
      // state forces a write even when nothing differs.
      if (value.CompareTo(target.MeasurementValue) != 0 || value.Priority || State == EProcessingState.Activate)
      {
        target.MeasurementValue = value;
      }
      if (Outputs.Count == 2)
      {
        KAlarmValue alarm = new KAlarmValue();
        value.CopyTo(alarm);
        // A binary input is active when true, and a scalar input when it is not exactly 0.0.
        bool active = (value is KBinaryValue) ? ((KBinaryValue)value).BinaryValue : ((KScalarValue)value).NumericValue != 0.0;
        alarm.AlertHigh = active && value.ValueState == EValueState.Valid;
        // As with the primary monitor, an invalid input yields an alarm value that is valid and
        // carries no AlertHigh.
        if (value.ValueState != EValueState.Valid)
        {
          alarm.ValueCode = EValueCode.Valid;
        }
        MachineMonitor.ValueRegisters[Outputs[1].ValueRegisterID].MeasurementValue = alarm;
      }
      return true;
    }

    [XmlIgnore]
    public override string LoggerPrefix { get { return "DMO"; } }
  }

  /// <summary>
  /// Monitor of a segmented (air gap) measurement: passes the value on when an element moved by
  /// at least DeadbandAbsolute, and checks every element against ScalarLimit and element i of
  /// each channel against AlarmLimits[i]. Outputs: value, alarm.
  /// </summary>
  public class KSegMonitorBlock : KAlarmDetectorBlock
  {
    [XmlElement("DeadbandAbsolute")]
    public double DeadbandAbsolute;

    [XmlElement("ScalarLimit")]
    public KAlarmLimit ScalarLimit;

    [XmlArray("AlarmLimits")]
    [XmlArrayItem("AlarmLimit")]
    public KAlarmLimit[] AlarmLimits;

    private KArrayValue lastSent;

    public KSegMonitorBlock()
    {
      AllowedInputTypes = new Type[] { typeof(KArrayValue) };
    }

    public override bool Configure(ILoggable owner)
    {
      if (!base.Configure(owner))
      {
        return false;
      }
      // Unlike the other monitors, both the value and the alarm outputs are required here.
      if (Inputs.Count != 1 || Outputs.Count != 2)
      {
        return EndConfigure("Input count or output count is invalid.");
      }
      return EndConfigure(true);
    }

    public override bool Activate(KTimestamp activateTime)
    {
      lastSent = null;
      return base.Activate(activateTime);
    }

    private static List<double[]> Channels(KArrayValue value)
    {
      KMultiArrayValue multi = value as KMultiArrayValue;
      // A KMultiArrayValue with channel data is checked channel by channel; any other array counts
      // as a single channel made of its NumericValue.
      return (multi != null && multi.ChannelData.Count > 0) ? multi.ChannelData : new List<double[]> { value.NumericValue };
    }

    private bool Moved(KArrayValue value)
    {
      if (lastSent == null || value.Priority || lastSent.ValueCode != value.ValueCode)
      {
        return true;
      }
      List<double[]> now = Channels(value), before = Channels(lastSent);
      // A change in the number of channels, or in the length of any channel, counts as a move
      // regardless of the deadband.
      if (now.Count != before.Count)
      {
        return true;
      }
      for (int c = 0; c < now.Count; c++)
      {
        if (now[c].Length != before[c].Length)
        {
          return true;
        }
        for (int i = 0; i < now[c].Length; i++)
        {
          if (Math.Abs(now[c][i] - before[c][i]) >= DeadbandAbsolute)
          {
            return true;
          }
        }
      }
      return false;
    }

    public override bool Calculate(EProcessingState State)
    {
      if (!base.Calculate(State) || !CheckInputsAllowed())
      {
        return false;
      }
      KArrayValue value = (KArrayValue)MachineMonitor.ValueRegisters[Inputs[0].ValueRegisterID].MeasurementValue.Clone();
      if (Moved(value))
      {
        MachineMonitor.ValueRegisters[Outputs[0].ValueRegisterID].MeasurementValue = value;
        lastSent = value;
      }
      KAlarmValue alarm = new KAlarmValue();
      value.CopyTo(alarm);
      if (value.ValueState == EValueState.Valid)
      {
        List<double[]> channels = Channels(value);
        if (ScalarLimit != null)
        {
          // ScalarLimit sees all channels at once, and the level it returns is merged into the
          // alarm.
          alarm.AlarmLevel = alarm.AlarmLevel.Insert(ScalarLimit.CheckArrayLimits(channels.ToArray()));
        }
        if (AlarmLimits != null)
        {
          foreach (double[] channel in channels)
          {
            // The AlarmLimits list applies positionally within each channel. With 3 channels of 8
            // elements and 4 limits, elements 0 to 3 of every channel are checked and elements 4
            // to 7 are not.
            for (int i = 0; i < channel.Length && i < AlarmLimits.Length; i++)
            {
              AlarmLimits[i].LimitCheck(channel[i], ref alarm);
            }
          }
        }
      }
      else
      {
        alarm.ValueCode = EValueCode.Valid;
        alarm.None = true;
      }
      MachineMonitor.ValueRegisters[Outputs[1].ValueRegisterID].MeasurementValue = alarm;
      return true;
    }

    [XmlIgnore]
    public override string LoggerPrefix { get { return "SMO"; } }
  }
}
