/*
 * Base for two-operand numeric operators: the output starts as numeric zero and the Arithmetic
 * category governs operand casting.
 */
using NorsaVex.Common.Formula.Types;

namespace NorsaVex.Common.Formula.SyntaxTree.Nodes.Operators
{
    internal abstract class BinaryArithmeticOperation : BinaryOperator<FormulaNumeric, FormulaNumeric>
    {
        public BinaryArithmeticOperation(FormulaParser parser, Position position, SyntaxTreeNode left, SyntaxTreeNode right)
            : base(parser, position, new FormulaNumeric(0, parser.NumberFormat), left, right)
        {

        }

        protected override OperatorType Type { get { return OperatorType.Arithmetic; } }

        /// <summary>
        /// Reports DivisionByZero at this node's position when the operand's value is exactly 0;
        /// subclasses call it on the divisor before computing.
        /// </summary>
        protected void CheckZero(FormulaNumeric operand)
        {
            if (operand.Value == 0)
            {
                parser.HandleError(this.Position, ParserErrorFlags.DivisionByZero);
            }
        }
    }
}
