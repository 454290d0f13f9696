/*
 * Checks one scalar input against a tracking limit and publishes the result as a new alarm value
 * on the single output. Configure requires exactly one input and one output. Calculate runs only
 * after base.Calculate and CheckInputsAllowed pass. It then copies the input's value fields into a
 * fresh KAlarmValue, lets the limit check both magnitude and phase, and writes the alarm to the
 * output register. Any exception is logged and returns false, leaving the output register
 * untouched.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using NorsaVex.CMM.Common;
using NorsaVex.CMM.Values;
using NorsaVex.CMM.Monitoring;

namespace NorsaVex.CMM.AlarmDetector
{
  [XmlInclude(typeof(KTrackingAlarmDetector))]
  public class KTrackingAlarmDetector : KAlarmDetectorBlock
  {
    /// <summary>
    /// A null limit makes the LimitCheck call throw into the catch in Calculate, which then returns
    /// false.
    /// </summary>
    public KTrackingAlarmLimit AlarmLimit;

    public KTrackingAlarmDetector()
      : base()
    {
      this.AllowedInputTypes = new Type[] { typeof(KScalarValue) };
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
      if (this.Inputs.Count != 1 || Outputs.Count != 1)
      {
        Logger.Error("Configure failed(). Input count or output count is invalid.");
        // Configured is cleared here but execution continues, so the success message is skipped
        // and false is returned.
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
        KValueRegister source = MachineMonitor.ValueRegisters[this.Inputs[0].ValueRegisterID];
        KValueRegister target = MachineMonitor.ValueRegisters[this.Outputs[0].ValueRegisterID];
        // A non-scalar value gives null here, and CopyTo then throws into the catch.
        KScalarValue sourceSV = source.MeasurementValue as KScalarValue;
        // A fresh alarm is built on each call, so no flags carry over from the previous cycle.
        KAlarmValue alarm = new KAlarmValue();

        sourceSV.CopyTo(alarm);
        // Phase is passed along with the magnitude, so the limit is checked against both.
        AlarmLimit.LimitCheck(sourceSV.NumericValue, sourceSV.PhaseValue, ref alarm);
        target.MeasurementValue = alarm;
        return true;
      }
      catch (Exception ex)
      {
        Logger.Error("Exception in Calculate: ", ex);
        return false;
      }
    }
    #region overriden
    [XmlIgnore]
    public override string LoggerPrefix { get { return "TAD"; } }
    #endregion overriden
  }
}
