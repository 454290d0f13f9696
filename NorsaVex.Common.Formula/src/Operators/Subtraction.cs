/*
 * Arithmetic node subtracting the right numeric operand from the left, written '-', so 5 - 2 gives
 * 3; checks and evaluation come from the shared operator base.
 */
using NorsaVex.Common.Formula.Types;

namespace NorsaVex.Common.Formula.SyntaxTree.Nodes.Operators
{
    internal class Subtraction : BinaryArithmeticOperation
    {
        public Subtraction(FormulaParser parser, Position position, SyntaxTreeNode left, SyntaxTreeNode right)

            : base(parser, position, left, right)
        {

        }

        protected override FormulaNumeric Calculate(FormulaNumeric operandLeft, FormulaNumeric operandRight)
        {
            return operandLeft - operandRight;
        }

        protected override string GetOperator()
        {
            return "-";
        }
    }
}
