/*
 * Copies a logic input from its single input register to its single output register, inverting it
 * when ActiveState is "Low". A scalar counts as on at 1.0 and a binary value at true; other types
 * pass unchanged. Undefined inputs are dropped without writing. TestCalculate and
 * PushToValueRegister write the newest input to the output without inversion.
 */
namespace NorsaVex.CMM.Processing
{
    using NorsaVex.CMM.Common;
    using NorsaVex.CMM.Monitoring;
    using NorsaVex.CMM.Values;
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// A Class that passes a logic input on and inverts it when the -
    /// active state is "Low".
    /// </summary>
    [XmlInclude(typeof (KLogicConverterBlock))]
    public class KLogicConverterBlock : KBaseProcessingBlock
    {
        public string ActiveState;
        /// <summary>
        /// Set to the current time whenever Calculate accepts a defined input.
        /// </summary>
        private DateTime _LastValueTime = DateTime.Now;

        public override bool Configure(ILoggable owner)
        {
            if (!base.Configure(owner))
            {
                return false;
            }

            if ((Inputs.Count != 1) || (Outputs.Count != 1))
            {
                Logger.Error("Configure failed(). Input count or output count is invalid.");
                Configured = false;
            }

            return EndConfigure();
        }

        /// <summary>
        /// Calculate-Method.
        /// </summary>
        /// <param name="State"> </param>
        /// <returns></returns>
        public override bool Calculate(EProcessingState State)
        {
            // Configured is checked before base.Calculate here, and the input register is read
            // before the base check runs.
            if (!Configured)
            {
                return false;
            }

            Logger.DebugFormat("Calculate({0}) is called.", State);
            KValueRegister vr = MachineMonitor.ValueRegisters[Inputs[0].ValueRegisterID];
            
            if (!base.Calculate(State))
            {
                return false;
            }

            // Cloned so that the inversion below does not change the value held in the input
            // register.
            var inputValue = vr.MeasurementValue.Clone() as KMeasurementValue;

            // An undefined input leaves the output register untouched and reports failure.
            if (inputValue.ValueState == EValueState.Undefined)
            {
                return false;
            }

            _LastValueTime = DateTime.Now;

            try
            {
                Logger.DebugFormat("Value from Register: {0}", inputValue.DumpString());

                // The comparison is exact and case-sensitive; any other ActiveState, including
                // null, passes the value through unchanged.
                if (ActiveState == "Low")
                {
                    if (inputValue is KScalarValue)
                    {
                        // Only exactly 1.0 becomes 0.0; every other number, such as 0.0 or 0.5,
                        // becomes 1.0.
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


                MachineMonitor.ValueRegisters[Outputs[0].ValueRegisterID].MeasurementValue = inputValue;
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
            // Undefined values are not written, as in Calculate.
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
            get { return "LCB"; }
        }
    } // end class
} // end namespace
