using System.Globalization;

namespace NorsaVex.Compass.Setup
{
    /// <summary>
    /// Number texts of the setup: "neutral" is the culture-invariant form kept in setup files, the
    /// database and the CMM configuration; "local" is the form the user sees (current culture).
    /// </summary>
    public static class CLNumberFormatter
    {
        public static NumberFormatInfo NeutralNumberFormat
        {
            get { return NumberFormatInfo.InvariantInfo; }
        }

        public static NumberFormatInfo UINumberFormat
        {
            get { return CultureInfo.CurrentCulture.NumberFormat; }
        }

        public static bool IsNeutralDouble(string text)
        {
            double value;
            return double.TryParse(text, NumberStyles.Float, NeutralNumberFormat, out value);
        }

        public static bool IsNeutralInteger(string text)
        {
            int value;
            return int.TryParse(text, NumberStyles.Integer, NeutralNumberFormat, out value);
        }

        public static double ToNeutralDouble(string text)
        {
            return double.Parse(text, NumberStyles.Float, NeutralNumberFormat);
        }

        public static string ToNeutralString(double value)
        {
            return value.ToString(NeutralNumberFormat);
        }

        public static string ToLocalString(double value)
        {
            return value.ToString(UINumberFormat);
        }

        /// <summary>
        /// A number in the form the CMM configuration reads.
        /// </summary>
        public static string ToCMMString(double value)
        {
            return value.ToString(NeutralNumberFormat);
        }

        /// <summary>
        /// Neutral text to local text; text that is no number comes back unchanged.
        /// </summary>
        public static string NeutralToLocal(string text)
        {
            double value;
            if (double.TryParse(text, NumberStyles.Float, NeutralNumberFormat, out value))
                return value.ToString(UINumberFormat);
            return text;
        }

        /// <summary>
        /// Local text to neutral text; text that is no number comes back unchanged.
        /// </summary>
        public static string LocalToNeutral(string text)
        {
            double value;
            if (double.TryParse(text, NumberStyles.Float, UINumberFormat, out value))
                return ToNeutralString(value);
            return text;
        }

        /// <summary>
        /// A double read from OPC (its text in the current culture) as neutral text.
        /// </summary>
        public static string OpcToNeutral(string text)
        {
            return LocalToNeutral(text);
        }

        /// <summary>
        /// Neutral text as the double written to OPC; throws when the text is no number.
        /// </summary>
        public static double ToOPCDouble(string text)
        {
            return ToNeutralDouble(text);
        }
    }
}
