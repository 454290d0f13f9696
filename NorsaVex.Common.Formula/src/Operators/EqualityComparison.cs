/*
 * Base for equality tests: operands stay general formula values of any kind, the output starts as
 * boolean false, and the Equality category governs operand casting.
 */
using NorsaVex.Common.Formula.Types;
using System;

namespace NorsaVex.Common.Formula.SyntaxTree.Nodes.Operators
{
    internal abstract class EqualityComparison : BinaryOperator<FormulaType, FormulaType>
    {
        public EqualityComparison(FormulaParser parser, Position position, SyntaxTreeNode left, SyntaxTreeNode right)
            : base(parser, position, new FormulaBoolean(false, parser.NumberFormat), left, right)
        { }

        protected override OperatorType Type { get { return OperatorType.Equality; } }
    }
}
