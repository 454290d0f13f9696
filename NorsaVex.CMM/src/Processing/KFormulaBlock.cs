/*
 * Processing blocks that turn input value registers into one scalar output register. KFormulaBlock
 * binds each KFormulaPort's scalar value to its alias and evaluates the formula with
 * FormulaParser. KCalculationBlock reduces one array value to a minimum, maximum, mean, RMS or its
 * speed. Both first check the inputs through the base Calculate and CheckInputsAllowed, then
 * always write a result, marking invalid input with -1e37 or an error code.
 */
namespace NorsaVex.CMM.Processing
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Xml.Serialization;
    using NorsaVex.CMM.Common;
    using NorsaVex.CMM.Monitoring;
    using NorsaVex.CMM.Values;
    using NorsaVex.Common.Formula;

    /// <summary>
    /// Calculated measurement: evaluates Formula over the scalar values of its inputs, each named
    /// by the Alias of its FormulaPort (VAR12, ...). A result outside RangeLow..RangeHigh (when
    /// that range is set) is flagged FormulaRangeOverflow, a formula that cannot be evaluated
    /// FormulaInvalid.
    /// </summary>
    public class KFormulaBlock : KBaseProcessingBlock
    {
        [XmlElement("Formula")]
        public string Formula;

        [XmlElement("RangeHigh")]
        public double RangeHigh;

        [XmlElement("RangeLow")]
        public double RangeLow;

        public KFormulaBlock()
        {
            AllowedInputTypes = new[] { typeof(KScalarValue) };
        }

        public override bool Configure(ILoggable owner)
        {
            if (!base.Configure(owner))
            {
                return false;
            }
            if ((Outputs.Count != 1) || string.IsNullOrEmpty(Formula))
            {
                return EndConfigure("output count is invalid or the formula is empty.");
            }
            return EndConfigure(true);
        }

        public override bool Calculate(EProcessingState State)
        {
            if (!base.Calculate(State) || !CheckInputsAllowed())
            {
                return false;
            }
            KScalarValue result = new KScalarValue();
            KMeasurementValue newest = Inputs.GetNewestValue();
            if (newest != null)
            {
                // The result starts from the newest input value, so it carries that value's fields
                // before the numeric value and codes are set.
                newest.CopyTo(result);
            }
            // A single invalid input skips evaluation: the result takes that input's ValueCode and
            // -1e37.
            KMeasurementValue invalid = Inputs.GetInvalidValue(MachineMonitor);
            if (invalid != null)
            {
                result.ValueCode = invalid.ValueCode;
                result.NumericValue = -1e37;
            }
            else
            {
                Dictionary<string, double> variables = new Dictionary<string, double>();
                foreach (KPort port in Inputs)
                {
                    // Only KFormulaPort inputs become variables. A repeated alias keeps the value
                    // of the last such port, and the dictionary's default comparer makes names
                    // case-sensitive.
                    KFormulaPort fp = port as KFormulaPort;
                    if (fp != null)
                    {
                        variables[fp.Alias] = ((KScalarValue)MachineMonitor.ValueRegisters[fp.ValueRegisterID].MeasurementValue).NumericValue;
                    }
                }
                result.ValueCode = EValueCode.Valid;
                result.NumericValue = Evaluate(Formula, variables);
                // A formula that fails yields NaN, and its result is still written, with ValueCode
                // Valid and the FormulaInvalid error code.
                if (double.IsNaN(result.NumericValue))
                {
                    result.ErrorCode = EErrorCode.FormulaInvalid;
                }
                else if ((RangeLow < RangeHigh) && ((result.NumericValue < RangeLow) || (result.NumericValue > RangeHigh)))
                {
                    result.ErrorCode = EErrorCode.FormulaRangeOverflow;
                }
            }
            Logger.DebugFormat("{0} = {1}", Formula, result.DumpString());
            MachineMonitor.ValueRegisters[Outputs[0].ValueRegisterID].MeasurementValue = result;
            return true;
        }

        /// <summary>The value of formula with the given variables; NaN when it cannot be evaluated.</summary>
        public double Evaluate(string formula, IDictionary<string, double> variables)
        {
            FormulaParser parser = new FormulaParser();
            // The invariant number format makes "1.5" parse the same on every machine culture.
            parser.NumberFormat = CultureInfo.InvariantCulture.NumberFormat;
            parser.FormulaUnknownVariable = name =>
            {
                double v;
                // Unknown names get null, leaving the outcome to the parser; if that throws, the
                // catch below turns it into NaN.
                return variables.TryGetValue(name, out v) ? (object)v : null;
            };
            try
            {
                return parser.EvaluateToNumeric(formula);
            }
            catch (Exception ex)
            {
                Logger.ErrorFormat("Formula '{0}' could not be evaluated: {1}", formula, ex.Message);
                return double.NaN;
            }
        }

        [XmlIgnore]
        public override string LoggerPrefix
        {
            get { return "FB"; }
        }
    }

    /// <summary>
    /// Calculated measurement from an array measurement (an air gap): Calculation names what is
    /// taken from it: "min", "max", "mean" or "rms" of its values, otherwise its speed.
    /// </summary>
    public class KCalculationBlock : KBaseProcessingBlock
    {
        [XmlElement("Calculation")]
        public string Calculation;

        public KCalculationBlock()
        {
            AllowedInputTypes = new[] { typeof(KArrayValue) };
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
            return EndConfigure(true);
        }

        public override bool Calculate(EProcessingState State)
        {
            if (!base.Calculate(State) || !CheckInputsAllowed())
            {
                return false;
            }
            // The input is read in place, not cloned, and only copied into the new result.
            KArrayValue input = (KArrayValue)MachineMonitor.ValueRegisters[Inputs[0].ValueRegisterID].MeasurementValue;
            KScalarValue result = new KScalarValue();
            input.CopyTo(result);
            result.ValueType = EValueType.none;
            double[] values = input.NumericValue ?? new double[0];
            if (input.ValueState != EValueState.Valid)
            {
                result.NumericValue = -1e37;
            }
            else if (values.Length == 0 && IsArrayCalculation())
            {
                result.ErrorCode = EErrorCode.LineCountMismatch;
            }
            else
            {
                result.NumericValue = Compute(values, input.Speed);
            }
            MachineMonitor.ValueRegisters[Outputs[0].ValueRegisterID].MeasurementValue = result;
            return true;
        }

        private bool IsArrayCalculation()
        {
            string c = (Calculation ?? string.Empty).ToLowerInvariant();
            return c == "min" || c == "max" || c == "mean" || c == "rms";
        }

        private double Compute(double[] values, double speed)
        {
            // Matching ignores case, and a null or unrecognised Calculation returns the input's
            // speed. For RMS, values 3 and 4 give sqrt((9 + 16) / 2), about 3.54.
            switch ((Calculation ?? string.Empty).ToLowerInvariant())
            {
                case "min":
                    return values.Min();
                case "max":
                    return values.Max();
                case "mean":
                    return values.Average();
                case "rms":
                    return Math.Sqrt(values.Average(v => v * v));
                default:
                    return speed;
            }
        }

        [XmlIgnore]
        public override string LoggerPrefix
        {
            get { return "CB"; }
        }
    }
}
