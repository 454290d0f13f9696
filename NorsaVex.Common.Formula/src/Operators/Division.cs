/*
 * Arithmetic node dividing the left numeric operand by the right, written '/'.
 */
using NorsaVex.Common.Formula.Types;

namespace NorsaVex.Common.Formula.SyntaxTree.Nodes.Operators
{
    internal class Division : BinaryArithmeticOperation
    {
        public Division(FormulaParser parser, Position position, SyntaxTreeNode left, SyntaxTreeNode right)
            : base(parser, position, left, right)
        {

        }

        protected override FormulaNumeric Calculate(FormulaNumeric operandLeft, FormulaNumeric operandRight)
        {
            // A zero divisor, as in 5 / 0, is reported through the parser as DivisionByZero before
            // the division runs.
            CheckZero(operandRight);
            return operandLeft / operandRight;
        }

        protected override string GetOperator()
        {
            return "/";
        }
    }
}
