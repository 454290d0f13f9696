/*
 * Wraps one double as a formula value. Every operator returns a new instance with the left, or
 * only, operand's number format. The comparison operators return FormulaBoolean, so their results
 * can feed the boolean operators. Arithmetic follows IEEE double rules and never throws.
 */
using System;
using System.Globalization;

namespace NorsaVex.Common.Formula.Types
{
    /// <summary>
    /// A floating-point value with the arithmetic and comparison operators of the formula.
    /// </summary>
    public class FormulaNumeric : FormulaType
    {
        private readonly double value;

        public FormulaNumeric(double value, NumberFormatInfo numberFormat)
            : base(numberFormat)
        {
            this.value = value;
        }

        public double Value { get { return value; } }

        public override string GetTypeString()
        {
            return "numeric";
        }

        protected override bool ValueEquals(FormulaType other)
        {
            // Plain double equality: NaN never equals itself, and 0.1 + 0.2 does not equal 0.3.
            return value == ((FormulaNumeric)other).value;
        }

        public override string ToString()
        {
            // The number format supplies the decimal separator, so 2.5 prints as 2,5 with a format
            // whose separator is a comma.
            return value.ToString(numberFormat);
        }

        public static FormulaNumeric Power(FormulaNumeric left, FormulaNumeric right)
        {
            // Math.Pow gives NaN for a negative base with a fractional exponent, such as -8 raised
            // to 1/3.
            return new FormulaNumeric(Math.Pow(left.value, right.value), left.numberFormat);
        }

        public static FormulaNumeric operator +(FormulaNumeric left, FormulaNumeric right)
        {
            return new FormulaNumeric(left.value + right.value, left.numberFormat);
        }

        public static FormulaNumeric operator -(FormulaNumeric left, FormulaNumeric right)
        {
            return new FormulaNumeric(left.value - right.value, left.numberFormat);
        }

        public static FormulaNumeric operator *(FormulaNumeric left, FormulaNumeric right)
        {
            return new FormulaNumeric(left.value * right.value, left.numberFormat);
        }

        public static FormulaNumeric operator /(FormulaNumeric left, FormulaNumeric right)
        {
            // Division by zero does not throw: 1 / 0 gives positive infinity and 0 / 0 gives NaN.
            return new FormulaNumeric(left.value / right.value, left.numberFormat);
        }

        public static FormulaNumeric operator %(FormulaNumeric left, FormulaNumeric right)
        {
            // The remainder takes the sign of the dividend, so -7 % 3 is -1, and any x % 0 is NaN.
            return new FormulaNumeric(left.value % right.value, left.numberFormat);
        }

        public static FormulaNumeric operator -(FormulaNumeric operand)
        {
            return new FormulaNumeric(-operand.value, operand.numberFormat);
        }

        public static FormulaNumeric operator +(FormulaNumeric operand)
        {
            // Returns a new instance with the same value rather than the operand itself.
            return new FormulaNumeric(operand.value, operand.numberFormat);
        }

        public static FormulaBoolean operator <(FormulaNumeric left, FormulaNumeric right)
        {
            // Every comparison with NaN is false, so NaN < 1 and NaN >= 1 both give false.
            return new FormulaBoolean(left.value < right.value, left.numberFormat);
        }

        public static FormulaBoolean operator >(FormulaNumeric left, FormulaNumeric right)
        {
            return new FormulaBoolean(left.value > right.value, left.numberFormat);
        }

        public static FormulaBoolean operator <=(FormulaNumeric left, FormulaNumeric right)
        {
            return new FormulaBoolean(left.value <= right.value, left.numberFormat);
        }

        public static FormulaBoolean operator >=(FormulaNumeric left, FormulaNumeric right)
        {
            return new FormulaBoolean(left.value >= right.value, left.numberFormat);
        }
    }
}
