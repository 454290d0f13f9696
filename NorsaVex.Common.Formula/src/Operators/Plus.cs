/*
 * Unary arithmetic node returning its numeric operand through FormulaNumeric's unary '+', written
 * '+'; its postfix output from the base is 0, the operand, then '+'.
 */
using NorsaVex.Common.Formula.Types;

namespace NorsaVex.Common.Formula.SyntaxTree.Nodes.Operators
{
    internal class Plus : UnaryArithmeticOperators
    {
        public Plus(FormulaParser parser, Position position, SyntaxTreeNode operand)
            : base(parser, position, operand)
        {

        }

        protected override FormulaNumeric Calculate(FormulaNumeric operand)
        {
            return +operand;
        }

        protected override string GetOperator()
        {
            return "+";
        }
    }
}
