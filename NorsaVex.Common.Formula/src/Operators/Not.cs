/*
 * Unary boolean node inverting its operand, written '!'.
 */
using NorsaVex.Common.Formula.Types;

namespace NorsaVex.Common.Formula.SyntaxTree.Nodes.Operators
{
    internal class Not : UnaryOperator<FormulaBoolean, FormulaBoolean>
    {
        public Not(FormulaParser parser, Position position, SyntaxTreeNode operand)
            : base(parser, position, new FormulaBoolean(false, parser.NumberFormat), operand)
        {

        }

        protected override OperatorType Type { get { return OperatorType.Boolean; } }

        protected override FormulaBoolean Calculate(FormulaBoolean operand)
        {
            return !operand;
        }

        internal override string Postfix()
        {
            // The postfix form has no unary not, so the operand is evaluated now and the negation
            // is rebuilt as a binary step: true gives FALSE x &, which is false, and false gives
            // TRUE x |, which is true; the text reflects the operand's value at the time of the
            // call.
            bool operand = ((FormulaBoolean)Operand.Evaluate()).Value;
            string newOperand = operand ? "FALSE" : "TRUE";
            string operation = operand ? "&" : "|";
            return newOperand + " " + Operand.Postfix() + " " + operation; 
        }

        protected override string GetOperator()
        {
            return "!";
        }
    }
}
