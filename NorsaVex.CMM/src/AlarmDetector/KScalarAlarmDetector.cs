/*
 * Checks one scalar input against a single limit and writes the alarm to the first output,
 * suppressing tiny changes so the indicator does not jitter. A new value is checked only when it
 * differs from the last checked value by more than 0.2% of the new value. An invalid input clears
 * the alarm and resets the filter. When a second output is configured, it receives the input value
 * on every successful call, with Priority raised when the alarm state changed.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using NorsaVex.CMM.Common;
using NorsaVex.CMM.Values;
using NorsaVex.CMM.Monitoring;

namespace NorsaVex.CMM.AlarmDetector
{
  [XmlInclude(typeof(KScalarAlarmDetector))]
  public class KScalarAlarmDetector : KAlarmDetectorBlock
  {
    // Filtering small changes, that cause indicator jitter
    private const double NoiseThreshold = 0.002;

    /// <summary>
    /// Sentinel far from any reading, so the first valid value after startup or after an invalid
    /// input always passes the noise filter.
    /// </summary>
    private double PreviousValue = -1e37;

    public KAlarmLimit AlarmLimit;

    public KScalarAlarmDetector()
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
      // && binds tighter than ||, so this rejects any input count but 1 and any output count but 1
      // or 2.
      if (Inputs.Count != 1 || Outputs.Count != 1 && Outputs.Count != 2)
      {
        Logger.Error("Configure failed(). Input count or output count is invalid.");
        Configured = false;
      }
      if (Configured)
      {
        Logger.Debug("Successfully configured.");
      }
      return Configured;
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
      if (!Configured)
      {
        return false;
      }

      if (Inputs.AnyInputUndefined(MachineMonitor))
      {
        Logger.Debug("InputValue in ScalarAlarmDetector is undefined, returning.");
        return false;
      }

      if (!CheckInputsAllowed())
        return false;

      KValueRegister source = MachineMonitor.ValueRegisters[Inputs[0].ValueRegisterID];
      KValueRegister target = MachineMonitor.ValueRegisters[Outputs[0].ValueRegisterID];
      // Null when there is no second output or its register entry is null; the converted value is
      // then not published.
      KValueRegister convMeasVal = GetOutputRegister();

      try
      {
        // The Priority flag set below goes on sourceSV, which only reaches the optional second
        // output.
        KScalarValue sourceSV = source.MeasurementValue.Clone() as KScalarValue;
        KAlarmValue alarm = new KAlarmValue();
        sourceSV.CopyTo(alarm);

        if (sourceSV.ValueState != EValueState.Valid)
        {
            Logger.Debug("InputValue in ScalarAlarmDetector is invalid, clearing alarms.");
            alarm.ValueCode = EValueCode.Valid;
            alarm.None = true;
            target.MeasurementValue = alarm;
            // Resetting PreviousValue makes the first valid value after this one be checked no
            // matter how close it is.
            PreviousValue = -1e37;
        } 
        else
        {
          // The new value is the denominator: previous 100 and new 100.15 give about 0.0015 and
          // are ignored, while new 100.3 gives about 0.003 and is checked.
          double percentDelta = (sourceSV.NumericValue - PreviousValue)  / sourceSV.NumericValue;
          if (Math.Abs(percentDelta) > NoiseThreshold)
          {
            Logger.DebugFormat("Value above threshold: old: {0}, new: {1}, delta {2}", PreviousValue, sourceSV.NumericValue, percentDelta);

            AlarmCheck(sourceSV.NumericValue, AlarmLimit, ref alarm); 
            PreviousValue = sourceSV.NumericValue;

            // Priority is raised only when the new alarm differs from the one already in the
            // output register.
            if (alarm.CompareTo(target.MeasurementValue) != 0)
            {
              Logger.InfoFormat("Alarm status has changed: {0}", alarm.DumpString());
              sourceSV.Priority = true;
            }

            target.MeasurementValue = alarm;
          }
          else
          {
            // Filtered values leave the output alarm untouched and do not advance PreviousValue,
            // so slow drift builds up until it passes the threshold.
            Logger.DebugFormat("Value too close, ignored: old: {0}, new: {1}, delta {2}", PreviousValue, sourceSV.NumericValue, percentDelta);
          }
        }

        // Runs on invalid and filtered calls alike, so the second output always follows the input.
        if (convMeasVal != null)
        {
          convMeasVal.MeasurementValue = sourceSV;
        }

        return true;
      }
      catch (Exception ex)
      {
        Logger.Error("Exception in Calculate: ", ex);
        return false;
      }
    }

    /// <summary>
    /// The second output is optional; null tells Calculate to skip publishing the converted value.
    /// </summary>
    private KValueRegister GetOutputRegister()
    {
      if (Outputs.Count < 2)
      {
        return null;
      }
      if (MachineMonitor.ValueRegisters[Outputs[1].ValueRegisterID] == null)
      { 
        return null;
      }
      return MachineMonitor.ValueRegisters[Outputs[1].ValueRegisterID];
    }

    #region overriden
    [XmlIgnore]
    public override string LoggerPrefix { get { return "SAD"; } }
    #endregion overriden
  }
}
