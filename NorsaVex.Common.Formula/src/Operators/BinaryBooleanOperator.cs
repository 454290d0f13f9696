/*
 * Base for two-operand boolean operators: both inputs and the result are booleans, the output
 * starts as false, and operands are cast under the Boolean category.
 */
using NorsaVex.Common.Formula.Types;

namespace NorsaVex.Common.Formula.SyntaxTree.Nodes.Operators
{
    internal abstract class BinaryBooleanOperator : BinaryOperator<FormulaBoolean, FormulaBoolean>
    {
        public BinaryBooleanOperator(FormulaParser parser, Position position, SyntaxTreeNode left, SyntaxTreeNode right)
            : base(parser, position, new FormulaBoolean(false, parser.NumberFormat), left, right)
        {

        }

        protected override OperatorType Type { get { return OperatorType.Boolean; } }
    }
}
