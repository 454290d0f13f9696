/*
 * Turns a logic input into two outputs: the relay signal in the first output register and an alarm
 * value in the second. The signal is inverted when NormalPosition is Energized XOR Invert. The
 * alarm is raised from the signal after that inversion, as Alert or Danger depending on
 * AlertDanger. Undefined inputs produce no output.
 */
using System;
using System.Xml.Serialization;
using NorsaVex.CMM.Common;
using NorsaVex.CMM.Monitoring;
using NorsaVex.CMM.Values;

namespace NorsaVex.CMM.Processing
{
    /// <summary>
    /// A Class that converts a logic input into a relay signal and an -
    /// alert or danger alarm value.
    /// </summary>
    [XmlInclude(typeof(KRelayConverterBlock))]
    public class KRelayConverterBlock : KBaseProcessingBlock
    {
        /// <summary>
        /// Chooses which flag Calculate sets on an active signal: DangerHigh or AlertHigh.
        /// </summary>
        public enum TAlertDanger { Alert, Danger }

        /// <summary>
        /// Energized inverts the signal unless Invert is set. XmlEnum lets the XML write the second
        /// member with a hyphen, as De-energized.
        /// </summary>
        public enum TNormalPosition
        {
            /// <summary>
            /// Energized
            /// </summary>
            Energized,
            /// <summary>
            /// De-energized
            /// </summary>
            [XmlEnum("De-energized")]
            Deenergized
        }

        [XmlElement]
        public TAlertDanger AlertDanger;

        [XmlElement]
        public TNormalPosition NormalPosition;

        [XmlElement]
        public bool Invert;

        public override bool Configure(ILoggable owner)
        {
            if (!base.Configure(owner))
            {
                return false;
            }
            // Exactly one input and two outputs are required: the relay signal and the alarm.
            if ((Inputs.Count != 1) || (Outputs.Count != 2))
            {
                Logger.Error("Configure failed(). Input count or output count is invalid.");
                Configured = false;
            }

            return EndConfigure();
        }

        /// <summary>
        /// Calculate-Method.
        /// </summary>
        /// <returns></returns>
        public override bool Calculate(EProcessingState State)
        {
            if (!Configured)
            {
                return false;
            }
            Logger.DebugFormat("Calculate({0}) is called.", State);

            if (!base.Calculate(State))
            {
                return false;
            }            

            // Cloned so that the inversion does not change the value in the input register.
            var inputValue = MachineMonitor.ValueRegisters[Inputs[0].ValueRegisterID].MeasurementValue.Clone() as KMeasurementValue;

            if (inputValue.ValueState == EValueState.Undefined)
            {
                return false;
            }

            try
            {
                Logger.DebugFormat("Value from Register: {0}", inputValue.DumpString());

                // Energized without Invert, or De-energized with Invert, inverts the value; the
                // other two combinations pass it unchanged.
                if ((NormalPosition == TNormalPosition.Energized) ^ Invert)
                {
                    if (inputValue is KScalarValue)
                    {
                        // Only exactly 1.0 becomes 0.0; any other number becomes 1.0.
                        if ((inputValue as KScalarValue).NumericValue == 1.0)
                        {
                            (inputValue as KScalarValue).NumericValue = 0.0;
                        }
                        else
                        {
                            (inputValue as KScalarValue).NumericValue = 1.0;
                        }
                    }
                    else if (inputValue is KBinaryValue)
                    {
                        if ((inputValue as KBinaryValue).BinaryValue)
                        {
                            (inputValue as KBinaryValue).BinaryValue = false;
                        }
                        else
                        {
                            (inputValue as KBinaryValue).BinaryValue = true;
                        }
                    }
                }

                Logger.DebugFormat("Value to Register: {0}", inputValue.DumpString());
                MachineMonitor.ValueRegisters[Outputs[0].ValueRegisterID].MeasurementValue = inputValue;

                // CopyTo fills the alarm value from the signal, and a flag is set only when the
                // signal after inversion is on. For example, Energized without Invert and an input
                // of 0.0 give a signal of 1.0, which raises the alert or danger flag.
                var alarmValue = new KAlarmValue();
                inputValue.CopyTo(alarmValue);
                if (((inputValue is KScalarValue) && ((inputValue as KScalarValue).NumericValue == 1.0)) || ((inputValue is KBinaryValue) && (inputValue as KBinaryValue).BinaryValue))
                {
                    if (AlertDanger == TAlertDanger.Danger)
                    {
                        alarmValue.DangerHigh = true;
                    }
                    else 
                    {
                        alarmValue.AlertHigh = true;
                    }
                }

                Logger.DebugFormat("Alarm to Register: {0}", alarmValue.DumpString());
                // Both registers are written for every defined input, even when no alarm flag is
                // set.
                MachineMonitor.ValueRegisters[Outputs[1].ValueRegisterID].MeasurementValue = alarmValue;

                return true;
            }
            catch (Exception exc)
            {
                Logger.ErrorFormat("Exception in Calculate: {0}", exc.Message);
                return false;
            }
        }

        /// <summary>
        /// Test-Method!
        /// </summary>
        public void TestCalculate()
        {
            KMeasurementValue result = CloneNewestInput();

            if (result == null)
            {
                return;
            }

            PushToValueRegister(result);
        }

        /// <summary>
        /// Pushes a measurement value onto an value register.
        /// </summary>
        /// <param name="mv"></param>
        public void PushToValueRegister(KMeasurementValue mv) // TEST-Method!!
        {
            // Writes only to the relay output, with no inversion and no alarm value.
            if (mv.ValueState == EValueState.Undefined)
            {
                return;
            }

            KValueRegister tvr = MachineMonitor.ValueRegisters[Outputs[0].ValueRegisterID];

            if (tvr != null)
            {
                tvr.MeasurementValue = mv;
            }
        }

        /// <summary>
        /// Specifies what should be logged with the 'Logger' messages.
        /// </summary>
        [XmlIgnore]
        public override string LoggerPrefix
        {
            get { return "RC"; }
        }
    } // end class
} // end namespace
