/*
 * Passes a scalar, machine state or binary input to its single output register only when it
 * differs enough from the value already stored there. CheckDeadband compares the newest input with
 * the output register's current value, so the band is measured from the last value passed on, not
 * from the previous input. Calculate also writes the value when the processing state differs from
 * the one seen on the previous call, and then marks the register changed. TestCalculate and
 * TestSave are separate helpers that skip part of this logic.
 */
namespace NorsaVex.CMM.Processing
{
    using NorsaVex.CMM.Common;
    using NorsaVex.CMM.Monitoring;
    using NorsaVex.CMM.Values;
    using System;
    using System.Xml.Serialization;
    using NorsaVex.CMM;

    /// <summary>
    /// A Class that passes its input on to the output register when the -
    /// value leaves the deadband around the last stored value.
    /// </summary>
    [XmlInclude(typeof (KLTSCBlock))]
    public class KLTSCBlock : KBaseProcessingBlock
    {
        /// <summary>
        /// Holds the state passed to the previous Calculate call; it starts at the enum's default
        /// value.
        /// </summary>
        private EProcessingState last_State = new EProcessingState();
        public double DeadbandAbsolute;

        public KLTSCBlock()
        {
            AllowedInputTypes = new[] { typeof(KScalarValue), typeof(KMachineStateValue), typeof(KBinaryValue) }; // a kind of Dynamic Values
        }

        /// <summary>
        /// Returns true when the new value must be stored. Priority values, the Activate state, an
        /// undefined stored value and any new value that is not valid all pass without a
        /// comparison.
        /// </summary>
        private bool CheckDeadband(KMeasurementValue nValue, KMeasurementValue oValue, EProcessingState State)
        {
            // if Value has priority, e.g. SystemStateChanged...
            if (nValue.Priority)
            {
                Logger.Debug("Value has Priority, saving value.");
                return true;
            }

            if ((State == EProcessingState.Activate) || (oValue.ValueState == EValueState.Undefined) || (nValue.ValueState != EValueState.Valid))
            {
                Logger.Debug("First Value, or first System Alarm, saving value.");
                return true;
            }

            // Stays false for input types that none of the branches below handles.
            bool bv = false;

            // The new value's type selects the comparison, and the stored value is read as the
            // same type. With DeadbandAbsolute 0.5 and a stored 10.0, an input of 10.4 is held
            // back while 10.5 passes because the test uses >=; a deadband of 0 lets every reading
            // through.
            if (nValue is KMachineStateValue)
            {
                int nMS = (nValue as KMachineStateValue).MachineStateValue;
                int oMS = (oValue as KMachineStateValue).MachineStateValue;
                bv = (Math.Abs(nMS - oMS) >= DeadbandAbsolute);
            }
            else if (nValue is KScalarValue)
            {
                double nV = (nValue as KScalarValue).NumericValue;
                double oV = (oValue as KScalarValue).NumericValue;
                bv = (Math.Abs(nV - oV) >= DeadbandAbsolute);
            }
            else if (nValue is KBinaryValue)
            {
                // Binary values ignore DeadbandAbsolute and pass on any change.
                bool nBV = (nValue as KBinaryValue).BinaryValue;
                bv = ((oValue as KBinaryValue).BinaryValue != nBV);
            }

            if (bv)
            {
                Logger.Debug("Deadband is exceeded, saving value.");
            }

            return bv;
        }

        /// <summary>
        /// Configuration Block
        /// </summary>
        /// <param name="owner"></param>
        /// <returns></returns>
        public override bool Configure(ILoggable owner)
        {
            if (!base.Configure(owner))
            {
                return Configured;
            }

            // One input and one output are required.
            Configured &= Inputs.Count == 1 && Outputs.Count == 1;

            return EndConfigure();
        }

        /// <summary>
        /// Activation
        /// </summary>
        /// <param name="activateTime"></param>
        /// <returns></returns>
        public override bool Activate(KTimestamp activateTime)
        {
            if (!base.Activate(activateTime))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Deactivation
        /// </summary>
        /// <param name="deactivateTime"></param>
        public override void Deactivate(KTimestamp deactivateTime)
        {
            if (!Configured)
            {
                return;
            }

            base.Deactivate(deactivateTime);
        }

        /// <summary>
        /// Calculation method
        /// </summary>
        /// <param name="State"></param>
        /// <returns></returns>
        public override bool Calculate(EProcessingState State)
        {
            Logger.DebugFormat("Calculate({0}) is called.", State);

            if (!base.Calculate(State))
            {
                return false;
            }

            if (!CheckInputsAllowed())
            {
                return false;
            }

            try
            {
                KValueRegister outputVR = MachineMonitor.ValueRegisters[Outputs[0].ValueRegisterID];

                KMeasurementValue newValue = CloneNewestInput();

                if (newValue != null)
                {
                    Logger.DebugFormat("Value from Register: {0}", newValue.DumpString());
                }

                // The comparison is against what the output register holds now, which is the last
                // value that passed.
                if (CheckDeadband(newValue, outputVR.MeasurementValue, State))
                {
                    if (newValue != null)
                    {
                        Logger.DebugFormat("Value to Register: {0}", newValue.DumpString());
                    }

                    outputVR.MeasurementValue = newValue;
                }
                else if (last_State != State) // state changed
                {
                    if (newValue != null)
                    {
                        Logger.DebugFormat("Value to Register: {0}", newValue.DumpString());
                    }

                    // A processing state change forces the value out even inside the deadband.
                    // Changed is set explicitly only in this branch.
                    outputVR.MeasurementValue = newValue;
                    outputVR.Changed          = true;
                }

                // Updated on every successful call, so only the first call after a state change
                // takes the branch above.
                last_State = State;

                return true;
            }
            catch (Exception exc)
            {
                Logger.ErrorFormat("Exception in Calculate: {0}", exc.Message);
                return false;
            }
        }

        /// <summary>
        /// Test-Method.
        /// </summary>
        /// <returns></returns>
        public bool TestCalculate()
        {
            try
            {
                KValueRegister outputVR = MachineMonitor.ValueRegisters[Outputs[0].ValueRegisterID];
                KMeasurementValue newValue = CloneNewestInput();

                // Writes the newest input without any deadband or state check; only a missing
                // input is refused.
                if (newValue == null)
                {
                    return false;
                }

                outputVR.MeasurementValue = newValue;
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Test-Method.
        /// </summary>
        /// <param name="nValue"></param>
        /// <param name="oValue"></param>
        /// <returns></returns>
        public bool TestSave(KMeasurementValue nValue, KMeasurementValue oValue)
        {
            // Scalar-only deadband test that ignores priority, validity and state; every other
            // type returns false.
            if (nValue is KScalarValue)
            {
                double nV = (nValue as KScalarValue).NumericValue;
                double oV = (oValue as KScalarValue).NumericValue;
                return (Math.Abs(nV - oV) >= DeadbandAbsolute);
            }

            return false;
        }

        /// <summary>
        /// Specifies what should be logged with the 'Logger' messages.
        /// </summary>
        [XmlIgnore]
        public override string LoggerPrefix
        {
            get { return "LTSC"; }
        }
    } // end class
} // end namespace
