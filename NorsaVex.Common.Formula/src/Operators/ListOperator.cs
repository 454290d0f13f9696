/*
 * Membership node that is true when the string operand equals an entry of the list given at
 * construction, written 'in'; its postfix form spells the test out as equality checks joined by
 * '||'.
 */
using NorsaVex.Common.Formula.Types;
using System;
using System.Text;

namespace NorsaVex.Common.Formula.SyntaxTree.Nodes.Operators
{
    internal class ListOperator : UnaryOperator<FormulaString, FormulaBoolean>
    {
        protected System.Collections.IList list;

        protected override OperatorType Type { get { return OperatorType.List; } }

        public ListOperator(FormulaParser parser, Position position, SyntaxTreeNode left, System.Collections.IList list)
            : base(parser, position, new FormulaBoolean(false, parser.NumberFormat), left)
        {
            this.list = list;
        }

        protected override FormulaBoolean Calculate(FormulaString operand)
        {
            string op = operand.Value;
            bool result = false;
            // Uses ordinal string equality and stops at the first match; an empty list yields
            // false, and a non-string entry throws InvalidCastException.
            foreach (string element in list)
            {
                if (result = op == element) 
                { 
                    break; 
                }
            }
            return new FormulaBoolean(result, parser.NumberFormat);
        }

        internal override string Postfix()
        {
            StringBuilder operations = new StringBuilder();
            bool first = true;
            foreach (string element in list)
            {
                operations.Append("\"" + element + "\"");
                operations.Append(" ");
                operations.Append(Operand.Postfix());
                operations.Append(" == ");
                // '||' is added from the second entry on, so list a, b, c with operand x gives "a"
                // x == "b" x == || "c" x == ||, and an empty list gives an empty string.
                if(!first)
                {
                    operations.Append("|| ");
                }
                first = false;
            }
            return operations.ToString().Trim();
        }

        protected override string GetOperator()
        {
            return "in";
        }
    }
}
