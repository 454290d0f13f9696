/*
 * Checks a scalar measurement against a limit chosen by a second scalar, a speed, so the alarm
 * threshold can vary across a speed range. Configure requires exactly two inputs and one output.
 * Calculate reads Inputs[0] as the measured value and Inputs[1] as the speed, picks a limit with
 * GetProfileLimit and writes the resulting KAlarmValue to Outputs[0]. When no limit fits the
 * speed, the alarm is written with None set and is not checked.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using NorsaVex.CMM.Common;
using NorsaVex.CMM.Values;
using NorsaVex.CMM.Monitoring;

namespace NorsaVex.CMM.AlarmDetector
{
  [XmlInclude(typeof(KProfileAlarmDetector))]
  public class KProfileAlarmDetector : KAlarmDetectorBlock
  { 
    /// <summary>
    /// Limits are spread evenly from LowRPM to HighRPM: the first applies at LowRPM and the last at
    /// HighRPM.
    /// </summary>
    public KAlarmLimits AlarmLimits;

    [XmlAttribute("LowerRange")]
    public int LowRPM;
    [XmlAttribute("UpperRange")]
    public int HighRPM;

    public KProfileAlarmDetector()
      : base()
    {
      AllowedInputTypes = new Type[] { typeof(KScalarValue) };
    }

    #region Configure

    /// <summary>
    /// This function configures the processing object and all contained processing units. 
    /// </summary>
    /// <returns></returns>
    public override bool Configure(ILoggable owner)
    {
      if (!base.Configure(owner))
      {
        return false;
      }
      if (this.Inputs.Count != 2 || Outputs.Count != 1)
      {
        Logger.Error("Configure failed(). Input count or output count is invalid.");
        this.Configured = false;
      }
      if (this.Configured)
      {
        Logger.Debug("Successfully configured.");
      }
      return this.Configured;
    }
    #endregion Configure

    /// <summary>
    /// Main processing method. 
    /// </summary>
    /// <param name="State"></param>
    /// <returns></returns>
    public override bool Calculate(Processing.EProcessingState State)
    {
      Logger.DebugFormat("Calculate({0}) is called.", State);
      if (!base.Calculate(State))
        return false;

      if (!CheckInputsAllowed())
        return false;

      try
      {
        KValueRegister target = MachineMonitor.ValueRegisters[this.Outputs[0].ValueRegisterID];
        KValueRegister i0 = MachineMonitor.ValueRegisters[this.Inputs[0].ValueRegisterID];
        KValueRegister i1 = MachineMonitor.ValueRegisters[this.Inputs[1].ValueRegisterID];

        // The alarm starts as a copy of the measured value; only the limit comes from the speed
        // input.
        KAlarmValue alarm = new KAlarmValue();
        KScalarValue sv0 = i0.MeasurementValue as KScalarValue;
        sv0.CopyTo(alarm);
        KScalarValue sv1 = i1.MeasurementValue as KScalarValue;
        KAlarmLimit limit = GetProfileLimit(sv1.NumericValue);
        if (limit == null)
        {
          alarm.None = true;
        }
        else
        {
          AlarmCheck(sv0.NumericValue, limit, ref alarm);
        }

        target.MeasurementValue = alarm;
        return true;
      }
      catch (Exception ex)
      {
        Logger.Error("Exception in Calculate: ", ex);
        return false;
      }
    }

    private KAlarmLimit GetProfileLimit(double speed)
    {
      // With no limits nothing is checked; with one limit it applies at every speed and the range
      // is ignored.
      if (this.AlarmLimits.Count == 0)
      { 
        return null;
      }
      if (this.AlarmLimits.Count == 1)
      { 
        return this.AlarmLimits[0];
      }

      // Example: LowRPM 1000, HighRPM 3000 and five limits give step 500; speed 2240 gives
      // 1240/500 = 2.48, which Convert.ToInt16 rounds to 2, so AlarmLimits[2] is used.
      int length = HighRPM - LowRPM;
      double step = length / (AlarmLimits.Count - 1.0);
      // Equal LowRPM and HighRPM give a zero step, so no limit is chosen instead of dividing by
      // it.
      if (step == 0)
      {
        return null;
      }

      // A speed so far out of range that the result exceeds Int16 makes Convert.ToInt16 throw, and
      // Calculate's catch turns that into false.
      int posSpeed = Convert.ToInt16((speed - LowRPM) / step);
      // Speeds more than half a step below LowRPM give a negative index, and those more than half
      // a step above HighRPM give one past the end; both yield no limit.
      if (posSpeed >= 0 && this.AlarmLimits.Count > posSpeed)
      {
        return this.AlarmLimits[posSpeed];
      }

      return null;
    }
    #region overriden
    [XmlIgnore]
    public override string LoggerPrefix { get { return "PAD"; } }
    #endregion overriden
  }
}
