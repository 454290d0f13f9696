/*
 * Equality node comparing two formula values of any type with the '==' operator defined on formula
 * values, returning the outcome as a general formula value; written '=='.
 */
using NorsaVex.Common.Formula.Types;

namespace NorsaVex.Common.Formula.SyntaxTree.Nodes.Operators
{
    internal class IsEqual : EqualityComparison
    {
        public IsEqual(FormulaParser parser, Position position, SyntaxTreeNode left, SyntaxTreeNode right)
            : base(parser, position, left, right)
        {

        }

        protected override FormulaType Calculate(FormulaType operandLeft, FormulaType operandRight)
        {
            return operandLeft == operandRight;
        }

        protected override string GetOperator()
        {
            return "==";
        }
    }
}
