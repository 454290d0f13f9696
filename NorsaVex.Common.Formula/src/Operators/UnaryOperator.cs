using NorsaVex.Common.Formula.Types;

namespace NorsaVex.Common.Formula.SyntaxTree.Nodes.Operators
{
    /// <summary>
    /// Unary operator base class.
    /// </summary>
    /// <typeparam name="I">The input operand type.</typeparam>
    /// <typeparam name="O">The output type.</typeparam>
    internal abstract class UnaryOperator<I, O> : Operator<I, O>
        where I : FormulaType
        where O : FormulaType
    {
        /// <summary>
        /// Single-operand form. The params overload below routes to it with operands[0].
        /// </summary>
        protected abstract O Calculate(I operand);

        protected SyntaxTreeNode Operand { get { return operands[0]; } }

        /// <summary>
        /// The operand is wrapped in a one-element array. A null operand is reported as missing by
        /// the base constructor.
        /// </summary>
        public UnaryOperator(FormulaParser parser, Position position, O outputValue, SyntaxTreeNode operand)
            : base(parser, position, outputValue, new SyntaxTreeNode[] { operand })
        {
        }

        protected override O Calculate(params I[] operands)
        {
            return this.Calculate(operands[0]);
        }

        /// <summary>
        /// Gets the operator string.
        /// </summary>
        /// <returns>The operator string.</returns>
        public override string ToString()
        {

            // Only the operator symbol is written, so it can be used in error messages such as the
            // missing-operand report.
            return GetOperator();
        }
    }
}
