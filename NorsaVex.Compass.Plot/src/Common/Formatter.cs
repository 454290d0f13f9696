/*
 * Turns measured values into display text for plot readouts; most results are a value column and a
 * unit column, each ending in a tab and a space. Values of CMM measurement types use fixed
 * patterns that show fewer decimals as the magnitude grows. Other values and very large ones go
 * through EngineeringUnit, which supplies the value string, a unit prefix and a scaling.
 * FormatTextBox returns these same pieces separately instead of one joined string.
 */
using System;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.WebServiceDef;
using LogViewService = NorsaVex.Compass.WebServiceDef.LogViewService;

namespace NorsaVex.Compass.Plot.Common
{
    internal class Formatter
    {
        /// <summary>
        /// A null meas or unit gives an empty string. Rough spectrum values use #####0 above 999.9,
        /// ##0.0 above 99.99, #0.00 above 9.999 and 0.000 otherwise, so 1500.7 gives 1501 and 5.5
        /// gives 5.500. From a magnitude of one million they switch to engineering form.
        /// </summary>
        public static string Format(double val, string unit, MeasurementType meas)
        {
            if (null == meas || null == unit) { return string.Empty; }

            if (meas.IsCmm)
            {
                if (meas.MeasNameEnum == LogViewService.MeasName.ROUGH_FREQUENCY_DOMAIN_SPECTRUM)
                {
                    if (Math.Abs(val) >= 1e6)
                    {
                        var eu = new EngineeringUnit(val, 4);
                        return eu.ValueString + "\t " + eu.Prefix + unit + "\t ";
                    }

                    return val.ToString(val > 999.9 || val < -999.9 ? "#####0"
                                        : val > 99.99 || val < -99.99 ? "##0.0"
                                        : val > 9.999 || val < -9.999 ? "#0.00" : "0.000")
                           + "\t " + unit + "\t ";
                }
                // Other CMM values are clamped for display: 12000 shows as > followed by 9999 in
                // the #,##0 pattern, using the current culture's group separator.
                if (val > 9999.0)
                {
                    return "> " + Format4DigitsBipolar(9999f) + "\t " + unit + "\t ";
                }
                if (val < -9999.0)
                {
                    return "< " + Format4DigitsBipolar(-9999f) + "\t " + unit + "\t ";
                }
                return Format4DigitsBipolar((float)val) + "\t " + unit + "\t ";
            }
            else
            {
                var eu = new EngineeringUnit(val, 4);
                return eu.ValueString + "\t " + eu.Prefix + unit + "\t ";
            }
        }

        /// <summary>
        /// meas is used without a null check, so callers must pass one. scaling stays 1 unless the
        /// EngineeringUnit path is taken, in which case it reports that unit's scaling.
        /// </summary>
        public static void FormatTextBox(double val, string unit, MeasurementType meas, out string valString, out string unitOut, out double scaling)
        {
            unitOut = unit;
            scaling = 1f;

            if (meas.IsCmm)
            {
                if (meas.MeasNameEnum == LogViewService.MeasName.ROUGH_FREQUENCY_DOMAIN_SPECTRUM)
                {
                    if (Math.Abs(val) >= 1e6)
                    {
                        var eu = new EngineeringUnit(val, 4);
                        valString = eu.ValueString;
                        unitOut = eu.Prefix + unit;
                        scaling = eu.Scaling;
                        return;
                    }

                    valString = val.ToString(val > 999.9 || val < -999.9 ? "#####0"
                                             : val > 99.99 || val < -99.99 ? "##0.0"
                                             : val > 9.999 || val < -9.999 ? "#0.00" : "0.000");

                    return;
                }

                valString = Format4DigitsBipolar10K(val);
                return;
            }

            var engU = new EngineeringUnit(val, 4);
            valString = engU.ValueString;
            unitOut = engU.Prefix + unit;
            scaling = engU.Scaling;
        }

        public static string Format4DigitsBipolar10K(double val)
        {
            if (val > 9999.0)
            {
                return "> " + Format4DigitsBipolar(9999);
            }
            if (val < -9999.0)
            {
                return "< " + Format4DigitsBipolar(-9999);
            }
            return Format4DigitsBipolar((float)val);
        }

        /// <summary>
        /// Math.Round uses banker's rounding, so 2.5 maps to 2 and 3.5 maps to 4. Values 3, 2 and 1
        /// select the active, delayed and passive texts; any other value gives empty columns.
        /// </summary>
        public static string FormatDI(double val, string unit, MeasurementPhysicalsEx units)
        {
            switch ((int)Math.Round(val))
            {
                case 3:
                    return units.DigitalInput.Active + "\t " + "\t ";
                case 2:
                    return units.DigitalInput.Delayed + "\t " + "\t ";
                case 1:
                    return units.DigitalInput.Passive + "\t " + "\t ";
            }
            return "" + "\t " + "\t ";
        }

        /// <summary>
        /// A rounded 1 or 0 maps to the active or passive text; any other value gives empty
        /// columns.
        /// </summary>
        public static string FormatLogic(double val, string unit, MeasurementPhysicalsEx units)
        {
            switch ((int)Math.Round(val))
            {
                case 1:
                    return units.DigitalInput.Active + "\t " + "\t ";
                case 0:
                    return units.DigitalInput.Passive + "\t " + "\t ";
            }
            return "" + "\t " + "\t ";
        }

        /// <summary>
        /// Below a magnitude of 10000 the value gets one decimal, so 12.34 gives 12.3.
        /// </summary>
        public static string FormatPhase(double val, string unit)
        {
            if (Math.Abs(val) >= 10000.0)
            {
                var eu = new EngineeringUnit(val, 4);
                return eu.ValueString + "\t " + eu.Prefix + unit + "\t ";
            }

            return (val.ToString("#0.0")) + "\t " + unit + "\t ";
        }

        /// <summary>
        /// Below a magnitude of one million the value is shown as a whole number, so 1499.6 gives
        /// 1500.
        /// </summary>
        public static string FormatRpm(double val, string unit)
        {
            if (Math.Abs(val) >= 1e6)
            {
                var eu = new EngineeringUnit(val, 4);
                return eu.ValueString + "\t " + eu.Prefix + unit + "\t ";
            }

            return (val.ToString("0")) + "\t " + unit + "\t ";
        }

        /// <summary>
        /// Keeps about four significant digits: 5.1234 gives 5.123, 42.1 gives 42.10, and 1234.4
        /// gives 1,234 with the culture's group separator.
        /// </summary>
        static string Format4DigitsBipolar(float val)
        {
            return val.ToString(val > 999.9 || val < -999.9 ? "#,##0"
                                : val > 99.99 || val < -99.99 ? "##0.0"
                                : val > 9.999 || val < -9.999 ? "#0.00" : "0.000");
        }

        /// <summary>
        /// Only a boxed float takes the numeric path; any other object, including a boxed double,
        /// is concatenated as it is. The result holds value, unit, channel name, measurement key
        /// and index, each followed by a tab.
        /// </summary>
        public static string FormatAirGap(string channelName, object val, string unit, string measKey, int index)
        {
            var varFloat = val as float?;
            if (varFloat != null)
            {
                var f = (float)varFloat;
                if (Math.Abs(f) >= 10000.0)
                {
                    var eu = new EngineeringUnit(f, 4);
                    return eu.ValueString + "\t " + eu.Prefix + unit + "\t" + channelName +
                               "\t" + measKey + "\t" + index + "\t";
                }
                return Format4DigitsBipolar(f) + "\t " + unit + "\t" + channelName + "\t" + measKey + "\t" + index + "\t";
            }

            return val + "\t " + unit + "\t" + channelName + "\t" + measKey + "\t" + index + "\t";
        }
    }
}
