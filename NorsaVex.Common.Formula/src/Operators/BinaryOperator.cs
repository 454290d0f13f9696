using NorsaVex.Common.Formula.Types;

namespace NorsaVex.Common.Formula.SyntaxTree.Nodes.Operators
{
    /// <summary>
    /// Binary operator base class.
    /// </summary>
    /// <typeparam name="I">The input operand type.</typeparam>
    /// <typeparam name="O">The output type.</typeparam>
    internal abstract class BinaryOperator<I, O> : Operator<I, O>
        where I : FormulaType
        where O : FormulaType
    {
        /// <summary>
        /// Two-operand form. The params overload below routes to it, with operands[0] as left and
        /// operands[1] as right.
        /// </summary>
        protected abstract O Calculate(I operandLeft, I operandRight);

        protected SyntaxTreeNode Left { get { return operands[0]; } }
        protected SyntaxTreeNode Right { get { return operands[1]; } }

        public BinaryOperator(FormulaParser parser, Position position, O outputValue, SyntaxTreeNode left, SyntaxTreeNode right)
            : base(parser, position, outputValue, new SyntaxTreeNode[] { left, right })
        {

        }

        protected override O Calculate(params I[] operands)
        {
            return this.Calculate(operands[0], operands[1]);
        }

        /// <summary>
        /// Left, then right, then the operator, separated by spaces. "(1 + 2) * 3" writes as "1 2 +
        /// 3 *".
        /// </summary>
        internal override string Postfix()
        {
            return Left.Postfix() + " " + Right.Postfix() + " " + GetOperator();
        }

        /// <summary>
        /// Gets the string to write the operator.
        /// </summary>
        /// <returns>The string to write the operator.</returns>
        public override string ToString()
        {
            return GetOperator();
        }
    }
}
