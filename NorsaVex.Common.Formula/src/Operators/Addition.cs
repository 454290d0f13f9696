/*
 * Arithmetic binary node that returns the sum of its two numeric operands, written '+' in postfix
 * output; operand checks, casting and evaluation come from the shared operator base.
 */
using NorsaVex.Common.Formula.Types;

namespace NorsaVex.Common.Formula.SyntaxTree.Nodes.Operators
{
    internal class Addition : BinaryArithmeticOperation
    {
        public Addition(FormulaParser parser, Position position, SyntaxTreeNode left, SyntaxTreeNode right)
            : base(parser, position, left, right)
        {

        }

        protected override FormulaNumeric Calculate(FormulaNumeric operandLeft, FormulaNumeric operandRight)
        {
            return operandLeft + operandRight;
        }

        protected override string GetOperator()
        {
            return "+";
        }
    }
}
