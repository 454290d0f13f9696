/*
 * Converts the newest raw value of a measurement into its unit with a factor and offset per
 * channel, and writes the result to the single output register. Configure requires one input and
 * one output and guarantees at least one scaling, which ScalingOf relies on. Calculate then picks
 * the channel layout by the type of the value.
 */
namespace NorsaVex.CMM.Processing
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Serialization;
    using NorsaVex.CMM.Common;
    using NorsaVex.CMM.SamDataTypes.Types;
    using NorsaVex.CMM.Values;

    /// <summary>
    /// Factor and offset of one channel: scaled = raw * Factor + Offset.
    /// </summary>
    public class KScaling
    {
        /// <summary>
        /// Defaults to 1, so a scaling with no attributes passes values unchanged; e.g. Factor 0.5
        /// and Offset 2 map raw 10 to 7.
        /// </summary>
        [XmlAttribute]
        public double Factor = 1.0;

        [XmlAttribute]
        public double Offset;

        public double Apply(double raw)
        {
            return raw * Factor + Offset;
        }
    }

    /// <summary>
    /// First block of a measurement's sequence as the setup editor writes it: converts the raw
    /// value into the measurement's unit with the Scaling of its channel (one Scaling per channel
    /// of a multi-channel value, else the first) and marks arrays with the Dimension.
    /// </summary>
    public class KScalingBlock : KBaseProcessingBlock
    {
        [XmlElement]
        public EDimensions Dimension;

        [XmlElement("Scaling")]
        public KScaling[] Scalings;

        public KScalingBlock()
        {
            // Calculate refuses inputs of any other type through CheckInputsAllowed.
            AllowedInputTypes = new[] { typeof(KScalarValue), typeof(KArrayValue) };
        }

        public override bool Configure(ILoggable owner)
        {
            if (!base.Configure(owner))
            {
                return false;
            }
            if ((Inputs.Count != 1) || (Outputs.Count != 1))
            {
                return EndConfigure("input count or output count is invalid.");
            }
            // A setup without Scaling elements gets one identity scaling, so ScalingOf never
            // indexes an empty array.
            if ((Scalings == null) || (Scalings.Length == 0))
            {
                Scalings = new[] { new KScaling() };
            }
            return EndConfigure(true);
        }

        private KScaling ScalingOf(int channel)
        {
            // A channel beyond the last scaling falls back to the last one: with two scalings,
            // channel 3 uses Scalings[1]; with one scaling, every channel uses it.
            return Scalings[Math.Min(channel, Scalings.Length - 1)];
        }

        public override bool Calculate(EProcessingState State)
        {
            if (!base.Calculate(State) || !CheckInputsAllowed())
            {
                return false;
            }
            KMeasurementValue value = CloneNewestInput();
            // Values that are not valid are written to the output unscaled.
            if (value.ValueState == EValueState.Valid)
            {
                KScalarValue scalar = value as KScalarValue;
                KArrayValue array = value as KArrayValue;
                KMultiArrayValue multi = value as KMultiArrayValue;
                // The multi-channel check comes before the plain array branch because
                // KMultiArrayValue derives from KArrayValue; otherwise only its NumericValue would
                // be scaled.
                if (scalar != null)
                {
                    scalar.NumericValue = ScalingOf(0).Apply(scalar.NumericValue);
                }
                else if (multi != null)
                {
                    // Channel c is scaled with ScalingOf(c), and NumericValue is rebuilt from the
                    // scaled first channel so it keeps matching it; with no channels it becomes
                    // empty.
                    multi.ChannelData = multi.ChannelData.Select((data, c) => data.Select(ScalingOf(c).Apply).ToArray()).ToList();
                    multi.NumericValue = multi.ChannelData.Count > 0 ? (double[])multi.ChannelData[0].Clone() : new double[0];
                }
                else
                {
                    array.NumericValue = array.NumericValue.Select(ScalingOf(0).Apply).ToArray();
                    KDualArrayValue dual = array as KDualArrayValue;
                    if (dual != null)
                    {
                        // The second array of a dual value uses the second scaling, or the first
                        // when only one is configured.
                        dual.PhaseValue = dual.PhaseValue.Select(ScalingOf(1).Apply).ToArray();
                    }
                }
                // A multi-channel value counts as an array here too; Undefined keeps the dimension
                // the input carried.
                if ((array != null) && (Dimension != EDimensions.Undefined))
                {
                    array.Dimension = Dimension;
                }
            }
            // Written in every case that passes the checks, valid or not.
            MachineMonitor.ValueRegisters[Outputs[0].ValueRegisterID].MeasurementValue = value;
            return true;
        }

        [XmlIgnore]
        public override string LoggerPrefix
        {
            get { return "SB"; }
        }
    }
}
