/*
 * Wraps one string as a formula value. ToString returns it unchanged, and equality is ordinal.
 */
using System.Globalization;

namespace NorsaVex.Common.Formula.Types
{
    /// <summary>
    /// A text value; two texts are equal when they match ordinally.
    /// </summary>
    public class FormulaString : FormulaType
    {
        private readonly string value;

        public FormulaString(string value, NumberFormatInfo numberFormat)
            : base(numberFormat)
        {
            this.value = value;
        }

        public string Value { get { return value; } }

        public override string GetTypeString()
        {
            return "string";
        }

        protected override bool ValueEquals(FormulaType other)
        {
            // Compares char by char and case-sensitively, so "abc" and "ABC" differ. The cast
            // assumes other is a FormulaString.
            return string.Equals(value, ((FormulaString)other).value, System.StringComparison.Ordinal);
        }

        public override string ToString()
        {
            return value;
        }
    }
}
