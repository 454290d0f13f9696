using System.Collections.Generic;
using NorsaVex.Common.Formula.SyntaxTree.Nodes;
using NorsaVex.Common.Formula.SyntaxTree.Nodes.Operands;
using NorsaVex.Common.Formula.SyntaxTree.Nodes.Operators;

namespace NorsaVex.Common.Formula.SyntaxTree
{
    /// <summary>
    /// Creates syntax tree nodes for one parser. Every node gets this parser so it can report
    /// errors and read NumberFormat and BooleanShortcut. Variables are cached by name, so each name
    /// maps to one shared node.
    /// </summary>
    internal class SyntaxTreeNodeFactory
    {
        private FormulaParser parser;
        /// <summary>
        /// Keyed by exact name. It lives as long as the factory unless ClearVariables is called, so
        /// a name keeps the same node across formulas until then.
        /// </summary>
        private readonly IDictionary<string, Variable> variables = new Dictionary<string, Variable>();
        public SyntaxTreeNodeFactory(FormulaParser parser)
        {
            this.parser = parser;
        }
        #region Operators
        #region Binary Operators
        #region Boolean
        /// <summary>
        /// The boolean 'or' node.
        /// </summary>
        /// <param name="left">The left operand.</param>
        /// <param name="right">The right operand.</param>
        /// <param name="pos">The node's position.</param>
        /// <returns>The boolean 'or' node.</returns>
        internal SyntaxTreeNode GetOr(SyntaxTreeNode left, SyntaxTreeNode right, Position pos)
        {
            return new Or(parser, pos, left, right);
        }

        /// <summary>
        /// The boolean 'and' node.
        /// </summary>
        /// <param name="left">The left operand.</param>
        /// <param name="right">The right operand.</param>
        /// <param name="pos">The node's position.</param>
        /// <returns>The boolean 'and' node.</returns>
        internal SyntaxTreeNode GetAnd(SyntaxTreeNode left, SyntaxTreeNode right, Position pos)
        {
            return new And(parser, pos, left, right);
        }
        #endregion

        #region Comparison
        /// <summary>
        /// The equality comparison node.
        /// </summary>
        /// <param name="left">The left operand.</param>
        /// <param name="right">The right operand.</param>
        /// <param name="pos">The node's position.</param>
        /// <returns>The equality comparison node.</returns>
        internal SyntaxTreeNode GetIsEqual(SyntaxTreeNode left, SyntaxTreeNode right, Position pos)
        {
            return new IsEqual(parser, pos, left, right);
        }

        /// <summary>
        /// The inequality comparison node.
        /// </summary>
        /// <param name="left">The left operand.</param>
        /// <param name="right">The right operand.</param>
        /// <param name="pos">The node's position.</param>
        /// <returns>The inequality comparison node.</returns>
        internal SyntaxTreeNode GetIsNotEqual(SyntaxTreeNode left, SyntaxTreeNode right, Position pos)
        {
            return new IsNotEqual(parser, pos, left, right);
        }

        /// <summary>
        /// The 'lower than' comparison node.
        /// </summary>
        /// <param name="left">The left operand.</param>
        /// <param name="right">The right operand.</param>
        /// <param name="pos">The node's position.</param>
        /// <returns>The 'lower than' comparison node.</returns>
        internal SyntaxTreeNode GetLowerThan(SyntaxTreeNode left, SyntaxTreeNode right, Position pos)
        {
            return new LowerThan(parser, pos, left, right);
        }

        /// <summary>
        /// The 'greater than' comparison node.
        /// </summary>
        /// <param name="left">The left operand.</param>
        /// <param name="right">The right operand.</param>
        /// <param name="pos">The node's position.</param>
        /// <returns>The 'greater than' comparison node.</returns>
        internal SyntaxTreeNode GetGreaterThan(SyntaxTreeNode left, SyntaxTreeNode right, Position pos)
        {
            return new GreaterThan(parser, pos, left, right);
        }

        /// <summary>
        /// The 'lower or equal than' comparison node.
        /// </summary>
        /// <param name="left">The left operand.</param>
        /// <param name="right">The right operand.</param>
        /// <param name="pos">The node's position.</param>
        /// <returns>The 'lower or equal than' comparison node.</returns>
        internal SyntaxTreeNode GetLowerThanOrEqual(SyntaxTreeNode left, SyntaxTreeNode right, Position pos)
        {
            return new LowerThanOrEqual(parser, pos, left, right);
        }

        /// <summary>
        /// The 'greater or equal than' comparison node.
        /// </summary>
        /// <param name="left">The left operand.</param>
        /// <param name="right">The right operand.</param>
        /// <param name="pos">The node's position.</param>
        /// <returns>The 'greater or equal than' comparison node.</returns>
        internal SyntaxTreeNode GetGreaterThanOrEqual(SyntaxTreeNode left, SyntaxTreeNode right, Position pos)
        {
            return new GreaterThanOrEqual(parser, pos, left, right);
        }
        #endregion

        #region Arithmetic
        /// <summary>
        /// The addition node.
        /// </summary>
        /// <param name="left">The left operand.</param>
        /// <param name="right">The right operand.</param>
        /// <param name="pos">The node's position.</param>
        /// <returns>The addition node.</returns>
        internal SyntaxTreeNode GetAddition(SyntaxTreeNode left, SyntaxTreeNode right, Position pos)
        {
            return new Addition(parser, pos, left, right);
        }

        /// <summary>
        /// The subtraction node.
        /// </summary>
        /// <param name="left">The left operand.</param>
        /// <param name="right">The right operand.</param>
        /// <param name="pos">The node's position.</param>
        /// <returns>The subtraction node.</returns>
        internal SyntaxTreeNode GetSubtraction(SyntaxTreeNode left, SyntaxTreeNode right, Position pos)
        {
            return new Subtraction(parser, pos, left, right);
        }
        #endregion

        #region Geometry
        /// <summary>
        /// The multiplication node.
        /// </summary>
        /// <param name="left">The left operand.</param>
        /// <param name="right">The right operand.</param>
        /// <param name="pos">The node's position.</param>
        /// <returns>The multiplication node.</returns>
        internal SyntaxTreeNode GetMultiplication(SyntaxTreeNode left, SyntaxTreeNode right, Position pos)
        {
            return new Multiplication(parser, pos, left, right);
        }

        /// <summary>
        /// The division node.
        /// </summary>
        /// <param name="left">The left operand.</param>
        /// <param name="right">The right operand.</param>
        /// <param name="pos">The node's position.</param>
        /// <returns>The division node.</returns>
        internal SyntaxTreeNode GetDivision(SyntaxTreeNode left, SyntaxTreeNode right, Position pos)
        {
            return new Division(parser, pos, left, right);
        }

        /// <summary>
        /// The modulo node.
        /// </summary>
        /// <param name="left">The left operand.</param>
        /// <param name="right">The right operand.</param>
        /// <param name="pos">The node's position.</param>
        /// <returns>The modulo node.</returns>
        internal SyntaxTreeNode GetModulo(SyntaxTreeNode left, SyntaxTreeNode right, Position pos)
        {
            return new Modulo(parser, pos, left, right);
        }

        /// <summary>
        /// The power node.
        /// </summary>
        /// <param name="left">The left operand.</param>
        /// <param name="right">The right operand.</param>
        /// <param name="pos">The node's position.</param>
        /// <returns>The power node.</returns>
        internal SyntaxTreeNode GetPower(SyntaxTreeNode left, SyntaxTreeNode right, Position pos)
        {
            return new Power(parser, pos, left, right);
        }
        #endregion
        #endregion

        #region Unary Operators
        /// <summary>
        /// The parenthesis node.
        /// </summary>
        /// <param name="term">The operand.</param>
        /// <param name="pos">The node's position.</param>
        /// <returns>The parenthesis node.</returns>
        internal SyntaxTreeNode GetParenthesisTerm(SyntaxTreeNode term, Position pos)
        {
            return new ParenthesisTerm(parser, pos, term);
        }

        /// <summary>
        /// The arithmetical negative expression node.
        /// </summary>
        /// <param name="term">The operand.</param>
        /// <param name="pos">The node's position.</param>
        /// <returns>The negative expression node.</returns>
        internal SyntaxTreeNode GetMinus(SyntaxTreeNode term, Position pos)
        {
            return new Minus(parser, pos, term);
        }

        /// <summary>
        /// The arithmetical positive expression node.
        /// </summary>
        /// <param name="term">The operand.</param>
        /// <param name="pos">The node's position.</param>
        /// <returns>The positive expression node.</returns>
        internal SyntaxTreeNode GetPlus(SyntaxTreeNode term, Position pos)
        {
            return new Plus(parser, pos, term);
        }

        /// <summary>
        /// The boolean 'not' node.
        /// </summary>
        /// <param name="term">The operand.</param>
        /// <param name="pos">The node's position.</param>
        /// <returns>The boolean 'not' node.</returns>
        internal SyntaxTreeNode GetNot(SyntaxTreeNode term, Position pos)
        {
            return new Not(parser, pos, term);
        }
        #endregion

        /// <summary>
        /// Builds the list-membership ('in') node that tests one string operand against the given
        /// list. The list is held by reference, not copied.
        /// </summary>
        internal SyntaxTreeNode GetListOperator(SyntaxTreeNode term, System.Collections.IList list, Position pos)
        {
            return new ListOperator(parser, pos, term, list);
        }
        #endregion

        /// <summary>
        /// The variable node.
        /// </summary>
        /// <param name="name">The variable name.</param>
        /// <param name="pos">The node's position.</param>
        /// <returns>The variable node.</returns>
        internal SyntaxTreeNode GetVariable(string name, Position pos)
        {
            // Get variable from dictionary if is already edited to return the associated value
            Variable variable;
            // A name seen before returns the existing node. Its position stays that of the first
            // occurrence, and the pos passed here is ignored.
            if (variables.TryGetValue(name, out variable))
            {
                return variable;
            }
            variable = new Variable(parser, pos, name);
            // Registering the new node makes every later occurrence of the name reuse it, so a
            // value set on it applies throughout the formula.
            variables.Add(name, variable);
            return variable;
        }

        /// <summary>
        /// Empties the name cache. Variables requested afterwards are new nodes, and nodes already
        /// in a built tree are not touched.
        /// </summary>
        internal void ClearVariables()
        {
            variables.Clear();
        }

        /// <summary>
        /// The numeric literal node.
        /// </summary>
        /// <param name="value">The node's value.</param>
        /// <param name="pos">The node's position.</param>
        /// <returns>The numeric literal node.</returns>
        internal SyntaxTreeNode GetNumericLiteral(string value, Position pos)
        {
            return new NumericLiteral(parser, pos, value);
        }

        /// <summary>
        /// The string literal node.
        /// </summary>
        /// <param name="value">The node's value.</param>
        /// <param name="pos">The node's position.</param>
        /// <returns>The string literal node.</returns>
        internal SyntaxTreeNode GetStringLiteral(string value, Position pos)
        {
            return new StringLiteral(parser, pos, value);
        }

        /// <summary>
        /// The boolean literal node.
        /// </summary>
        /// <param name="value">The node's value.</param>
        /// <param name="pos">The node's position.</param>
        /// <returns>The boolean literal node.</returns>
        internal SyntaxTreeNode GetBooleanLiteral(bool value, Position pos)
        {
            return new BooleanLiteral(parser, pos, value);
        }
    }
}
