/*
 * Splits a double into a mantissa plus an SI-style prefix and scaling factor, and formats the
 * mantissa with a fixed number of significant digits. The constructor clamps the digit count and
 * calls Init once. Init picks the largest power-of-thousand scaling that the magnitude exceeds,
 * with a small rounding margin, divides by it and rounds the result. ValueString formats the
 * rounded mantissa with the current culture's separators, using as many decimals as keep the digit
 * count. Prefix returns the localized text for the chosen prefix. Only the culture-dependent
 * formatting is redone on each read.
 */
using System.Globalization;

namespace NorsaVex.Compass
{
    /// <summary>
    /// Provides Engineering Unit Services
    /// </summary>
    public class EngineeringUnit
    {
        /// <summary>
        /// Ordered from largest to smallest, with None between Kilo and Milli.
        /// </summary>
        private enum Prefixes
                    {
             Exa, Pecta, Tera, Giga, Mega, Kilo, 
             None,
             Milli, Micro, Nano, Pico, Femto, Atto
         };
        /// <summary>
        /// One instance per object; ValueString overwrites its settings on every call.
        /// </summary>
        private System.Globalization.NumberFormatInfo nfi = new System.Globalization.NumberFormatInfo();
        private Prefixes prefix;
        private double engValue;
        private double scaling;
        /// <summary>
        /// The mantissa rounded to the display digits; ValueString formats this value, not
        /// engValue.
        /// </summary>
        private double rounded;
        /// <summary>Number of visible digits</summary>
        private int digits;

        /// <summary>
        /// Ctor vith value. Use Property Value for the value to display.
        /// </summary>
        /// <param name="val"></param>
        public EngineeringUnit(double val)
        {
            // The default is 4 digits with a rounder of 1, so the thresholds are the exact powers
            // of a thousand.
            digits = 4;
            Init(val, 1);
        }

        /// <summary>
        /// Ctor vith value and number of digits. Use Property Value for the value to display.
        /// </summary>
        /// <param name="val"></param>
        public EngineeringUnit(double val, int digits)
        {
            // Clamps the digit count to 3..8, for example 2 becomes 3 and 10 becomes 8.
            this.digits = digits < 3 ? 3 : digits > 8 ? 8 : digits;
            // The rounder is 1 - 10^-digits, which is 0.9999 for 4 digits. Then 999.95 exceeds 1e3
            // × 0.9999 = 999.9 and shows as 1.000 kilo, instead of staying unscaled and rounding
            // up to 1000.0.
            Init(val, 1 - System.Math.Pow(10, -this.digits));
        }

        /// <summary>
        /// Get the value.
        /// </summary>
        public double Value
        {
            get
            {
                return engValue;
            }
        }

        /// <summary>
        /// Get the scaling factor.
        /// </summary>
        public double Scaling
        {
            get
            {
                return scaling;
            }
        }

        /// <summary>
        /// Get the value as string.
        /// </summary>
        public string ValueString
        {
            get
            {
                nfi.NumberDecimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
                nfi.NumberGroupSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator;
                nfi.NumberGroupSizes = CultureInfo.CurrentCulture.NumberFormat.NumberGroupSizes;
                nfi.NumberNegativePattern = CultureInfo.CurrentCulture.NumberFormat.NumberNegativePattern;
                // Decimal places are digits-1 below 10, digits-2 below 100 and digits-3 otherwise.
                // For example, 4 digits and a rounded value of 47.3 give two decimals, 47.30.
                nfi.NumberDecimalDigits = System.Math.Abs(rounded) < 10 ? digits - 1 : System.Math.Abs(rounded) < 100 ? digits - 2 : digits - 3;
                // The "N" format also inserts the culture's group separators.
                return rounded.ToString("N", nfi);
            }
        }

        /// <summary>
        /// Returns the current prefix.
        /// </summary>
        public string Prefix
        {
            get
            {
                switch (prefix)
                {
                    case Prefixes.Exa:
                        return TextRepository.Instance.GetText("UnitPrefix.Exa.Text");
                    case Prefixes.Pecta:
                        return TextRepository.Instance.GetText("UnitPrefix.Pecta.Text");
                    case Prefixes.Tera:
                        return TextRepository.Instance.GetText("UnitPrefix.Tera.Text");
                    case Prefixes.Giga:
                        return TextRepository.Instance.GetText("UnitPrefix.Giga.Text");
                    case Prefixes.Mega:
                        return TextRepository.Instance.GetText("UnitPrefix.Mega.Text");
                    case Prefixes.Kilo:
                        return TextRepository.Instance.GetText("UnitPrefix.Kilo.Text");
                    case Prefixes.Milli:
                        return TextRepository.Instance.GetText("UnitPrefix.Milli.Text");
                    case Prefixes.Micro:
                        return TextRepository.Instance.GetText("UnitPrefix.Micro.Text");
                    case Prefixes.Nano:
                        return TextRepository.Instance.GetText("UnitPrefix.Nano.Text");
                    case Prefixes.Pico:
                        return TextRepository.Instance.GetText("UnitPrefix.Pico.Text");
                    case Prefixes.Femto:
                        return TextRepository.Instance.GetText("UnitPrefix.Femto.Text");
                    case Prefixes.Atto:
                        return TextRepository.Instance.GetText("UnitPrefix.Atto.Text");
                    // None, and any value outside the listed cases, shows no prefix.
                    default:
                        return "";
                }
            }
        }
        
        private void Init(double val, double rounder)
        {
            // Zero is handled on its own because it exceeds no threshold and would otherwise fall
            // through to Atto.
            if (val == 0)
            {
                prefix = Prefixes.None;
                scaling = 1.0;
            }
            else if (System.Math.Abs(val) > 1.0e18 * rounder)
            {
                // The comparisons are strict and run from the largest threshold down, so the first
                // one exceeded wins. Any magnitude not above 1e-15 × rounder ends in Atto.
                prefix = Prefixes.Exa;
                scaling = 1.0e18;
            }
            else if (System.Math.Abs(val) > 1.0e15 * rounder)
            {
                prefix = Prefixes.Pecta;
                scaling = 1.0e15;
            }
            else if (System.Math.Abs(val) > 1.0e12 * rounder)
            {
                prefix = Prefixes.Tera;
                scaling = 1.0e12;
            }
            else if (System.Math.Abs(val) > 1.0e9 * rounder)
            {
                prefix = Prefixes.Giga;
                scaling = 1.0e9;
            }
            else if (System.Math.Abs(val) > 1.0e6 * rounder)
            {
                prefix = Prefixes.Mega;
                scaling = 1.0e6;
            }
            else if (System.Math.Abs(val) > 1.0e3 * rounder)
            {
                prefix = Prefixes.Kilo;
                scaling = 1.0e3;
            }
            else if (System.Math.Abs(val) > 1.0e0 * rounder)
            {
                prefix = Prefixes.None;
                scaling = 1.0;
            }
            else if (System.Math.Abs(val) > 1.0e-3 * rounder)
            {
                prefix = Prefixes.Milli;
                scaling = 1.0e-3;
            }
            else if (System.Math.Abs(val) > 1.0e-6 * rounder)
            {
                prefix = Prefixes.Micro;
                scaling = 1.0e-6;
            }
            else if (System.Math.Abs(val) > 1.0e-9 * rounder)
            {
                prefix = Prefixes.Nano;
                scaling = 1.0e-9;
            }
            else if (System.Math.Abs(val) > 1.0e-12 * rounder)
            {
                prefix = Prefixes.Pico;
                scaling = 1.0e-12;
            }
            else if (System.Math.Abs(val) > 1.0e-15 * rounder)
            {
                prefix = Prefixes.Femto;
                scaling = 1.0e-15;
            }
            else
            {
                prefix = Prefixes.Atto;
                scaling = 1.0e-18;
            }
            // For example, 0.0042 with 4 digits exceeds 1e-3 × 0.9999, so it becomes Milli with a
            // mantissa of 4.2.
            engValue = val / scaling;
            // Uses the same decimal rule as ValueString but applies it to the unrounded mantissa.
            // For example, 4.2 with 4 digits is rounded to three decimals.
            rounded = System.Math.Round(engValue, System.Math.Abs(engValue) < 10 ? digits - 1 : System.Math.Abs(engValue) < 100 ? digits - 2 : digits - 3);
        }
    }
}
