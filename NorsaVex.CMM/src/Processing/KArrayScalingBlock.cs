/*
 * Reads an array value from its single input register, multiplies every element by ScalingFactor
 * and writes the scaled copy to its single output register. For arrays of type dut_trk or dut_abs
 * the PhaseValue array is scaled as well. When the configured Dimension and the input's dimension
 * are both defined and differ, the copy is written unscaled and marked with the DimensionMismatch
 * value code.
 */
using System;
using System.Xml.Serialization;
using NorsaVex.CMM.AlarmDetector;
using NorsaVex.CMM.Common;
using NorsaVex.CMM.Monitoring;
using NorsaVex.CMM.Values;
using NorsaVex.CMM.SamDataTypes.Types;

namespace NorsaVex.CMM.Processing
{
    /// <summary>
    /// A Class that multiplies every element of an array value with a -
    /// scaling factor.
    /// </summary>
    [XmlInclude(typeof (KArrayScalingBlock))]
    public class KArrayScalingBlock : KBaseProcessingBlock
    {
        [XmlElement("Factor")]
        public double ScalingFactor = 1;

        [XmlElement]
        public EDimensions Dimension;

        public KAlarmLimits AlarmLimits;

        public KArrayScalingBlock()
        {
            AllowedInputTypes  = new[] { typeof(KArrayValue), typeof(KDualArrayValue) }; // a kind of Dynamic Values
        }

        /// <summary>
        /// Configuration Block.
        /// </summary>
        /// <param name="owner"></param>
        /// <returns></returns>
        public override bool Configure(ILoggable owner)
        {
            if (!base.Configure(owner))
            {
                return false;
            }

            // The count check clears Configured instead of returning, so EndConfigure still runs.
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
                // Registers are looked up by ID in the machine monitor directly, not through
                // CloneNewestInput.
                KValueRegister inputVR  = MachineMonitor.ValueRegisters[Inputs[0].ValueRegisterID];
                KValueRegister outputVR = MachineMonitor.ValueRegisters[Outputs[0].ValueRegisterID];

                var arMV  = inputVR.MeasurementValue as KArrayValue;
                // Work on a clone so the value in the input register is left unchanged.
                var arMVr = arMV.Clone() as KArrayValue;

                // Undefined on either side skips the check, so an input without a dimension is
                // scaled.
                if (((arMV.Dimension != EDimensions.Undefined) && (Dimension != EDimensions.Undefined)) && 
                     (arMV.Dimension != Dimension))
                {
                    Logger.Error(string.Format("Array dimensions mismatch. Defined dimension in config: {0}. Arrayvalue dimension: {1}.", Dimension, arMV.Dimension));
                    arMVr.ValueCode = EValueCode.DimensionMismatch;
                }
                else
                {
                    // These two value types are read as KDualArrayValue, and both arrays are
                    // scaled by the same factor; a factor of 2 turns 1.5 and -3 into 3 and -6.
                    if ((arMV.ValueType == EValueType.dut_trk) || (arMV.ValueType == EValueType.dut_abs))
                    {
                        for (int i = 0; i < arMV.NumericValue.Length; i++)
                        {
                            ((KDualArrayValue)arMVr).PhaseValue[i] = ((KDualArrayValue)arMV).PhaseValue[i] * ScalingFactor;
                            arMVr.NumericValue[i] = arMV.NumericValue[i] * ScalingFactor;
                        }
                    }
                    else
                    {
                        for (int i = 0; i < arMV.NumericValue.Length; i++)
                        {
                            arMVr.NumericValue[i] = arMV.NumericValue[i] * ScalingFactor;
                        }
                    }
                }

                // The output is written in both branches, so a mismatched value still reaches
                // downstream blocks, marked by its value code.
                outputVR.MeasurementValue = arMVr;

                return true;
            }
            catch (Exception exc)
            {
                Logger.ErrorFormat("Exception in Calculate: {0}", exc.Message);
                return false;
            }
        }

        /// <summary>
        /// Specifies what should be logged with the 'Logger' messages.
        /// </summary>
        [XmlIgnore]
        public override string LoggerPrefix
        {
            get { return "ASM"; }
        }
    } // end class
} // end namespace
