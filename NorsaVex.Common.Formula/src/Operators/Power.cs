/*
 * Arithmetic node raising the left numeric operand to the right, written '^'; the value and any
 * special cases come from FormulaNumeric.Power, with no zero check here.
 */
using NorsaVex.Common.Formula.Types;

namespace NorsaVex.Common.Formula.SyntaxTree.Nodes.Operators
{
    internal class Power : BinaryArithmeticOperation
    {
        public Power(FormulaParser parser, Position position, SyntaxTreeNode left, SyntaxTreeNode right)
            : base(parser, position, left, right)
        {

        }

        protected override FormulaNumeric Calculate(FormulaNumeric operandLeft, FormulaNumeric operandRight)
        {
            return FormulaNumeric.Power(operandLeft, operandRight);
        }

        protected override string GetOperator()
        {
            return "^";
        }
    }
}
