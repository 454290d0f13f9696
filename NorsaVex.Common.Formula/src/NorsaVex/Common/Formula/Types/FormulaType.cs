using System.Globalization;
using NorsaVex.Common.Formula.Types.Exception;

namespace NorsaVex.Common.Formula.Types
{
    /// <summary>
    /// Base of the values a formula works with: numbers, strings and booleans, and the mixed
    /// placeholder a variable shows before it is resolved. Each value keeps the parser's number
    /// format for its conversions.
    /// </summary>
    public abstract class FormulaType
    {
        protected internal NumberFormatInfo numberFormat;

        protected FormulaType(NumberFormatInfo numberFormat)
        {
            this.numberFormat = numberFormat;
        }

        /// <summary>
        /// The type name used in error messages.
        /// </summary>
        public abstract string GetTypeString();

        /// <summary>
        /// Value equality with another value of the same type.
        /// </summary>
        protected abstract bool ValueEquals(FormulaType other);

        /// <summary>
        /// Values of one type compare by value, values of different types are unequal, and a
        /// null compares by reference (so "value == null" tests for null).
        /// </summary>
        public static FormulaBoolean operator ==(FormulaType left, FormulaType right)
        {
            return new FormulaBoolean(AreEqual(left, right), NumberFormatOf(left, right));
        }

        public static FormulaBoolean operator !=(FormulaType left, FormulaType right)
        {
            return new FormulaBoolean(!AreEqual(left, right), NumberFormatOf(left, right));
        }

        private static bool AreEqual(FormulaType left, FormulaType right)
        {
            if ((object)left == null || (object)right == null)
            {
                return (object)left == (object)right;
            }
            return left.GetType() == right.GetType() && left.ValueEquals(right);
        }

        private static NumberFormatInfo NumberFormatOf(FormulaType left, FormulaType right)
        {
            return (object)left != null ? left.numberFormat : (object)right != null ? right.numberFormat : null;
        }

        /// <summary>
        /// Checks the operand values of one operator against its kind, and converts in place
        /// those that may be converted (a numeric text to a number, for instance). A mixed value
        /// (a variable not resolved yet) passes every check, and a null entry is skipped.
        /// Throws FormulaParserCastException for a type the operator cannot take, and
        /// FormulaParserConversionException for a text that does not convert.
        /// </summary>
        internal static void Cast(FormulaType[] operands, OperatorType type)
        {
            for (int i = 0; i < operands.Length; i++)
            {
                FormulaType operand = operands[i];
                if ((object)operand == null || operand is FormulaMixed)
                {
                    continue;
                }
                switch (type)
                {
                    case OperatorType.Arithmetic:
                    case OperatorType.NumericComparison:
                        operands[i] = ToNumeric(operand);
                        break;
                    case OperatorType.Boolean:
                        operands[i] = ToBoolean(operand);
                        break;
                    case OperatorType.List:
                        operands[i] = ToFormulaString(operand);
                        break;
                }
            }
            if (type == OperatorType.Equality && operands.Length == 2)
            {
                CastForEquality(operands);
            }
        }

        /// <summary>
        /// Brings two values of different types to one type: a text to the type of the other
        /// side when it converts, else the other side to text; a number beside a boolean to a
        /// boolean.
        /// </summary>
        private static void CastForEquality(FormulaType[] operands)
        {
            FormulaType left = operands[0];
            FormulaType right = operands[1];
            if ((object)left == null || (object)right == null || left is FormulaMixed || right is FormulaMixed
                || left.GetType() == right.GetType())
            {
                return;
            }
            for (int i = 0; i < 2; i++)
            {
                FormulaType own = operands[i];
                FormulaType other = operands[1 - i];
                if (own is FormulaString)
                {
                    try
                    {
                        operands[i] = other is FormulaNumeric ? (FormulaType)ToNumeric(own) : ToBoolean(own);
                    }
                    catch (FormulaParserConversionException)
                    {
                        operands[1 - i] = ToFormulaString(other);
                    }
                    return;
                }
            }
            if (left is FormulaNumeric)
            {
                operands[0] = ToBoolean(left);
            }
            else
            {
                operands[1] = ToBoolean(right);
            }
        }

        internal static FormulaNumeric ToNumeric(FormulaType operand)
        {
            if (operand is FormulaNumeric)
            {
                return (FormulaNumeric)operand;
            }
            if (operand is FormulaString)
            {
                double value;
                if (double.TryParse(((FormulaString)operand).Value, NumberStyles.Float, operand.numberFormat, out value))
                {
                    return new FormulaNumeric(value, operand.numberFormat);
                }
                throw new FormulaParserConversionException(operand, new FormulaNumeric(0, operand.numberFormat).GetTypeString());
            }
            throw new FormulaParserCastException(operand);
        }

        /// <summary>
        /// A number counts as true when it is not zero; a text must read true or false.
        /// </summary>
        internal static FormulaBoolean ToBoolean(FormulaType operand)
        {
            if (operand is FormulaBoolean)
            {
                return (FormulaBoolean)operand;
            }
            if (operand is FormulaNumeric)
            {
                return new FormulaBoolean(((FormulaNumeric)operand).Value != 0, operand.numberFormat);
            }
            if (operand is FormulaString)
            {
                bool value;
                if (bool.TryParse(((FormulaString)operand).Value, out value))
                {
                    return new FormulaBoolean(value, operand.numberFormat);
                }
                throw new FormulaParserConversionException(operand, new FormulaBoolean(false, operand.numberFormat).GetTypeString());
            }
            throw new FormulaParserCastException(operand);
        }

        internal static FormulaString ToFormulaString(FormulaType operand)
        {
            if (operand is FormulaString)
            {
                return (FormulaString)operand;
            }
            return new FormulaString(operand.ToString(), operand.numberFormat);
        }

        /// <summary>
        /// Maps a value given by the variable resolver: numbers and booleans directly, a text to a
        /// number or a boolean when it reads as one (in the given number format), else to a
        /// string. Any other type gives null.
        /// </summary>
        internal static FormulaType MapVariableType(object value, NumberFormatInfo numberFormat)
        {
            if (value is bool)
            {
                return new FormulaBoolean((bool)value, numberFormat);
            }
            if (value is double || value is float || value is decimal || value is int || value is long || value is short
                || value is byte || value is uint || value is ulong || value is ushort || value is sbyte)
            {
                return new FormulaNumeric(System.Convert.ToDouble(value, CultureInfo.InvariantCulture), numberFormat);
            }
            string text = value as string;
            if (text == null)
            {
                return null;
            }
            double number;
            if (double.TryParse(text, NumberStyles.Float, numberFormat, out number))
            {
                return new FormulaNumeric(number, numberFormat);
            }
            bool flag;
            if (bool.TryParse(text, out flag))
            {
                return new FormulaBoolean(flag, numberFormat);
            }
            return new FormulaString(text, numberFormat);
        }
    }
}
