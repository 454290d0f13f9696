/*
 * Turns a measurement value into display text chosen by measurement type: Cmm values get a
 * four-digit layout clamped to ±9999, Rpm values are rounded to whole numbers, and all others go
 * through EngineeringUnit. The second overload follows the same rules and appends a space and the
 * unit.
 */
using NorsaVex.Compass.DataModel;

namespace NorsaVex.Compass.Plot
{
    /// <summary>
    /// Formats measurement values for display, depending on the measurement type.
    /// </summary>
    public class MeasValueFormatter
    {
        public static string Format(MeasurementType mType, double val)
        {
            if (mType.IsCmm)
            {
                // Values beyond ±9999 show the limit after a comparison sign, e.g. 12000 gives ">
                // 9,999" with the current culture's group separator.
                if (val > 9999.0)
                {
                    return "> " + format4DigitsBipolar(9999.0);
                }
                if (val < -9999.0)
                {
                    return "< " + format4DigitsBipolar(-9999.0);
                }
                return format4DigitsBipolar(val);
            }
            if (mType.IsRpm)
            {
                return val.ToString("#####0");
            }
            return new EngineeringUnit(val, 4).ValueString;
        }

        public static string Format(MeasurementType mType, double val, string unit)
        {
            if (mType.IsCmm)
            {
                if (val > 9999.0)
                {
                    return "> " + format4DigitsBipolar(9999.0) + " " + unit;
                }
                if (val < -9999.0)
                {
                    return "< " + format4DigitsBipolar(-9999.0) + " " + unit;
                }
                return format4DigitsBipolar(val) + " " + unit;
            }
            if (mType.IsRpm)
            {
                return val.ToString("#####0") + " " + unit;
            }
            EngineeringUnit eu = new EngineeringUnit(val, 4);
            // The engineering prefix is joined straight onto the unit.
            return eu.ValueString + " " + eu.Prefix + unit;
        }

        private static string format4DigitsBipolar(double val)
        {
            string pattern;
            // Picks decimals by magnitude to keep about four digits: 1234.7 gives "1,235", 123.456
            // gives "123.5", 12.344 gives "12.34" and 5 gives "5.000"; an exact boundary such as
            // 999.9 falls into the next band down.
            if (val > 999.9 || val < -999.9)
            {
                pattern = "#,##0";
            }
            else if (val > 99.99 || val < -99.99)
            {
                pattern = "##0.0";
            }
            else if (val > 9.999 || val < -9.999)
            {
                pattern = "#0.00";
            }
            else
            {
                pattern = "0.000";
            }
            return val.ToString(pattern);
        }
    }
}
