/*
 * Root of every formula tree node, holding the parser used for error reporting and the node's
 * source position; subclasses supply a placeholder output value, evaluation and postfix text.
 */
using NorsaVex.Common.Formula.Types;

namespace NorsaVex.Common.Formula.SyntaxTree.Nodes
{
    internal abstract class SyntaxTreeNode
    {
        protected FormulaParser parser;
        protected Position position;
        internal abstract FormulaType OutputValue { get; }

        internal abstract FormulaType Evaluate();

        internal abstract string Postfix();

        public Position Position { get { return position; } }

        public SyntaxTreeNode(FormulaParser parser, Position position)
        {
            this.parser = parser;
            this.position = position;
        }

        /// <summary>
        /// A false result makes Operator stop checking operands without reporting an error.
        /// </summary>
        internal virtual bool HasOutputValue()
        {
            return true;
        }

        internal virtual void Reset()
        {
        }
    }
}
