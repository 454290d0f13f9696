/*
 * Arithmetic node giving the remainder of the left numeric operand divided by the right, written
 * '%'.
 */
using NorsaVex.Common.Formula.Types;

namespace NorsaVex.Common.Formula.SyntaxTree.Nodes.Operators
{
    internal class Modulo : BinaryArithmeticOperation
    {
        public Modulo(FormulaParser parser, Position position, SyntaxTreeNode left, SyntaxTreeNode right)
            : base(parser, position, left, right)
        {

        }

        protected override FormulaNumeric Calculate(FormulaNumeric operandLeft, FormulaNumeric operandRight)
        {
            // A zero right operand, as in 7 % 0, is reported as DivisionByZero first.
            CheckZero(operandRight);
            return operandLeft % operandRight;
        }

        protected override string GetOperator()
        {
            return "%";
        }
    }
}
