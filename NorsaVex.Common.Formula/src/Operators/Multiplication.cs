/*
 * Arithmetic node multiplying its two numeric operands with FormulaNumeric's '*' operator, written
 * '*' in postfix output; checks and evaluation come from the shared operator base.
 */
using NorsaVex.Common.Formula.Types;

namespace NorsaVex.Common.Formula.SyntaxTree.Nodes.Operators
{
    internal class Multiplication : BinaryArithmeticOperation
    {
        public Multiplication(FormulaParser parser, Position position, SyntaxTreeNode left, SyntaxTreeNode right)
            : base(parser, position, left, right)
        {

        }

        protected override FormulaNumeric Calculate(FormulaNumeric operandLeft, FormulaNumeric operandRight)
        {
            return operandLeft * operandRight;
        }

        protected override string GetOperator()
        {
            return "*";
        }

    }
}
