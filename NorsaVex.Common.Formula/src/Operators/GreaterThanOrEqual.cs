/*
 * Comparison node that is true when the left numeric operand is greater than or equal to the
 * right, so 3 >= 3 is true; written '>=' in postfix output.
 */
using NorsaVex.Common.Formula.Types;

namespace NorsaVex.Common.Formula.SyntaxTree.Nodes.Operators
{
    internal class GreaterThanOrEqual : BinaryNumericComparison
    {
        public GreaterThanOrEqual(FormulaParser parser, Position position, SyntaxTreeNode left, SyntaxTreeNode right)
            : base(parser, position, left, right)
        {

        }

        protected override FormulaBoolean Calculate(FormulaNumeric operandLeft, FormulaNumeric operandRight)
        {
            return operandLeft >= operandRight;
        }

        protected override string GetOperator()
        {
            return ">=";
        }
    }
}
