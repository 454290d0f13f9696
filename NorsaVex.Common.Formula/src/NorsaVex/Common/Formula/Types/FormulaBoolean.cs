/*
 * Wraps one bool as a formula value that never changes after construction. Equality compares the
 * wrapped values, and &, | and ! each build a new FormulaBoolean carrying the number format of the
 * left, or only, operand.
 */
using System.Globalization;

namespace NorsaVex.Common.Formula.Types
{
    /// <summary>
    /// A boolean value with the logical operators of the formula.
    /// </summary>
    public class FormulaBoolean : FormulaType
    {
        private readonly bool value;

        public FormulaBoolean(bool value, NumberFormatInfo numberFormat)
            : base(numberFormat)
        {
            this.value = value;
        }

        public bool Value { get { return value; } }

        public override string GetTypeString()
        {
            return "boolean";
        }

        /// <summary>
        /// The cast assumes other is a FormulaBoolean; any other type would throw
        /// InvalidCastException.
        /// </summary>
        protected override bool ValueEquals(FormulaType other)
        {
            return value == ((FormulaBoolean)other).value;
        }

        public override string ToString()
        {
            // Boolean.ToString ignores the format provider, so this always gives True or False.
            return value.ToString(numberFormat);
        }

        /// <summary>
        /// Lets a comparison result stand as a condition, as in "if (value == null)".
        /// </summary>
        public static implicit operator bool(FormulaBoolean operand)
        {
            return operand.value;
        }

        /// <summary>
        /// Both operands are already evaluated values, so &amp; does not short-circuit; it only
        /// combines them.
        /// </summary>
        public static FormulaBoolean operator &(FormulaBoolean left, FormulaBoolean right)
        {
            return new FormulaBoolean(left.value & right.value, left.numberFormat);
        }

        public static FormulaBoolean operator |(FormulaBoolean left, FormulaBoolean right)
        {
            return new FormulaBoolean(left.value | right.value, left.numberFormat);
        }

        public static FormulaBoolean operator !(FormulaBoolean operand)
        {
            return new FormulaBoolean(!operand.value, operand.numberFormat);
        }
    }
}
