/*
 * Boolean binary node computing the logical or of two operands, written '|'.
 */
using NorsaVex.Common.Formula.Types;

namespace NorsaVex.Common.Formula.SyntaxTree.Nodes.Operators
{
    internal class Or : BinaryBooleanOperator
    {
        public Or(FormulaParser parser, Position position, SyntaxTreeNode left, SyntaxTreeNode right)
            : base(parser, position, left, right)
        {

        }

        protected override FormulaBoolean Calculate(FormulaBoolean operandLeft, FormulaBoolean operandRight)
        {
            return operandLeft | operandRight;
        }

        protected override string GetOperator()
        {
            return "|";
        }

        /// <summary>
        /// When BooleanShortcut is off, a true left value is returned as the right operand's value
        /// and the right operand is not evaluated, so Calculate sees true | true; null means the
        /// operand is evaluated normally.
        /// </summary>
        protected override FormulaType OnOperandEvaluate(FormulaType previousValue)
        {
            var prevBoolean = (FormulaBoolean)previousValue;
            if (prevBoolean.Value)
            {
                return prevBoolean;
            }
            return null;
        }
    }
}
