/*
 * Base for unary sign operators on numbers: the output starts as numeric zero and operands are
 * cast under the Arithmetic category.
 */
using NorsaVex.Common.Formula.Types;

namespace NorsaVex.Common.Formula.SyntaxTree.Nodes.Operators
{
    internal abstract class UnaryArithmeticOperators : UnaryOperator<FormulaNumeric, FormulaNumeric>
    {
        public UnaryArithmeticOperators(FormulaParser parser, Position position, SyntaxTreeNode operand)
            : base(parser, position, new FormulaNumeric(0, parser.NumberFormat), operand)
        {

        }

        protected override OperatorType Type { get { return OperatorType.Arithmetic; } }

        /// <summary>
        /// Written as a binary step with 0 on the left, so -x becomes 0 x -.
        /// </summary>
        internal override string Postfix()
        {
            return "0 " + Operand.Postfix() + " " + GetOperator();
        }
    }
}
