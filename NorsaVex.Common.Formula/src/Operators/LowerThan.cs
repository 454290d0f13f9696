/*
 * Comparison node that is true when the left numeric operand is strictly less than the right,
 * using FormulaNumeric's '<' operator; written '<' in postfix output.
 */
using NorsaVex.Common.Formula.Types;

namespace NorsaVex.Common.Formula.SyntaxTree.Nodes.Operators
{
    internal class LowerThan : BinaryNumericComparison
    {
        public LowerThan(FormulaParser parser, Position position, SyntaxTreeNode left, SyntaxTreeNode right)
            : base(parser, position, left, right)
        {

        }

        protected override FormulaBoolean Calculate(FormulaNumeric operandLeft, FormulaNumeric operandRight)
        {
            return operandLeft < operandRight;
        }

        protected override string GetOperator()
        {
            return "<";
        }
    }
}
