/*
 * Turns an array measurement from one input value register into one alarm value in one output
 * register, checking each array line against its own entry in AlarmLimits. Calculate finds both
 * registers in MachineMonitor.ValueRegisters by the IDs of Inputs[0] and Outputs[0], so it depends
 * on Configure having accepted exactly one input and one output. When the input is undefined or
 * invalid, the output still gets an alarm value copied from the source, marked Valid with None
 * set, so alarms are cleared rather than left stale. Otherwise the limits are applied line by
 * line.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using NorsaVex.CMM.Common;
using NorsaVex.CMM.Values;
using NorsaVex.CMM.Monitoring;

namespace NorsaVex.CMM.AlarmDetector
{
  [XmlInclude(typeof(KArrayAlarmDetector))]
  public class KArrayAlarmDetector : KAlarmDetectorBlock
  {
    /// <summary>
    /// Index i of AlarmLimits is checked against NumericValue[i], so its count must equal the array
    /// length.
    /// </summary>
    public KAlarmLimits AlarmLimits;

    public KArrayAlarmDetector()
      : base()
    {
      this.AllowedInputTypes = new Type[] { typeof(KArrayValue), typeof(KDualArrayValue) };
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
      if (!this.Configured)
      {
        return false;
      }

      // Undefined or invalid inputs take this branch and yield a cleared alarm, since limit checks
      // on such input would carry wrong value codes.
      if (!this.ChechValid())
      {
        try
        {
          KValueRegister source = MachineMonitor.ValueRegisters[this.Inputs[0].ValueRegisterID];
          KValueRegister target = MachineMonitor.ValueRegisters[this.Outputs[0].ValueRegisterID];
          KArrayValue AVSource = source.MeasurementValue as KArrayValue;

          // On this path a source that is not a KArrayValue counts as failure, unlike the valid
          // path below.
          if (AVSource == null)
            return false;

          KAlarmValue lineAlarmValue = new KAlarmValue();
          AVSource.CopyTo(lineAlarmValue);
          lineAlarmValue.ValueCode = EValueCode.Valid;
          lineAlarmValue.None = true;

          target.MeasurementValue = lineAlarmValue;
          return true;
        }
        catch (Exception ex)
        {
          Logger.Error("Exception in Calculate: ", ex);
          return false;
        }
      }

      if (!CheckInputsAllowed())
        return false;

      try
      {
        KValueRegister source = MachineMonitor.ValueRegisters[this.Inputs[0].ValueRegisterID];
        KValueRegister target = MachineMonitor.ValueRegisters[this.Outputs[0].ValueRegisterID];
        KArrayValue AVSource = source.MeasurementValue as KArrayValue;

        // A source that is not a KArrayValue leaves the output register unchanged but still
        // reports success.
        if (AVSource == null)
          return true;

        KAlarmValue lineAlarmValue = new KAlarmValue();
        AVSource.CopyTo(lineAlarmValue);

        // With three limits and a four-line array, no line is checked and the whole alarm carries
        // LineCountMismatch.
        if (AVSource.NumericValue.Length != this.AlarmLimits.Count)
        {
          Logger.Error(string.Format("Array line count mismatch. Defined limit count in config: {0}. Arrayvalue line count: {1}.", this.AlarmLimits.Count, AVSource.NumericValue.Length));
          lineAlarmValue.ValueCode = EValueCode.LineCountMismatch;
        }
        else 
        {
          for (int i = 0; i < this.AlarmLimits.Count; i++)
          {
            // Every limit updates the same alarm by reference, so the results of all lines build
            // up in one KAlarmValue.
            AlarmLimits[i].LimitCheck(AVSource.NumericValue[i], ref lineAlarmValue);
          }
        }

        target.MeasurementValue = lineAlarmValue;
        return true;
      }
      catch (Exception ex)
      {
        Logger.Error("Exception in Calculate: ", ex);
        return false;
      }
    }

    /// <summary>
    /// Checks validity of all inputs. Otherwise the returned alarms have incorrect valuecodes
    /// </summary>
    /// <returns></returns>
    private bool ChechValid()
    {
      // Returns false at the first undefined input or the first invalid input value, logging only
      // at debug level.
      if (this.Inputs.AnyInputUndefined(MachineMonitor))
      {
        Logger.Debug("InputValue in ProcessingBlock is undefined.");
        return false;
      }
      if (this.Inputs.GetInvalidValue(MachineMonitor) != null)
      {
        Logger.Debug("InputValue in ProcessingBlock is invalid.");
        return false;
      }

      return true;
    }

    #region overriden
    [XmlIgnore]
    public override string LoggerPrefix { get { return "AAD"; } }
    #endregion overriden
  }
}
