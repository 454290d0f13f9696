/*
 * Base for ordering comparisons that take two numeric operands and yield a boolean; the output
 * starts as false and operands are cast under the NumericComparison category.
 */
using NorsaVex.Common.Formula.Types;
using System;

namespace NorsaVex.Common.Formula.SyntaxTree.Nodes.Operators
{
    internal abstract class BinaryNumericComparison : BinaryOperator<FormulaNumeric, FormulaBoolean>
    {
        public BinaryNumericComparison(FormulaParser parser, Position position, SyntaxTreeNode left, SyntaxTreeNode right)
            :base(parser, position, new FormulaBoolean(false, parser.NumberFormat), left, right)
        { }

        protected override OperatorType Type { get { return OperatorType.NumericComparison; } }
    }
}
