/*
 * Parses a formula text into a syntax tree by recursive descent, with one method per precedence
 * level, and evaluates the tree to a number, a boolean or a text. Each evaluation resets the error
 * state, tokenizes, parses, and checks for errors both before and after evaluating. The tree nodes
 * made by the factory call back into HandleError, HasErrorOccured and ResolveVariable, so errors
 * and variables go through the parser. The parsing methods share the token list and the current
 * index: each reads tokens[current] and advances only when it takes a token. Because this state
 * lives in instance fields, concurrent calls on one parser would interfere.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using NorsaVex.Common.Formula.SyntaxTree;
using NorsaVex.Common.Formula.SyntaxTree.Nodes;
using NorsaVex.Common.Formula.Types;
using NorsaVex.Common.Formula.Types.Exception;

namespace NorsaVex.Common.Formula
{
    /// <summary>
    /// Parses a formula into a syntax tree and evaluates it. Variables are resolved through
    /// FormulaUnknownVariable. Every error found is reported through ErrorOccured with its
    /// position; an evaluation that met errors then ends with a FormulaParserException.
    /// </summary>
    /// <remarks>
    /// Precedence, lowest first: | (||), &amp; (&amp;&amp;), == !=, &lt; &lt;= &gt; &gt;= and
    /// "x in ("a", "b")", + -, * / %, unary - + !, ^ (right to left), operands.
    /// </remarks>
    public class FormulaParser
    {
        /// <summary>
        /// Messages for each error flag, filled by string.Format in HandleError; every flag passed
        /// there needs an entry, and callers must pass enough arguments for its highest
        /// placeholder, e.g. TypeConversionFailed uses {2} and so needs three.
        /// </summary>
        private static readonly Dictionary<ParserErrorFlags, string> errorTexts = new Dictionary<ParserErrorFlags, string>
        {
            { ParserErrorFlags.ResolverEventNotSet, "The formula holds variables, but no variable resolver is set." },
            { ParserErrorFlags.UnknownVariable, "Unknown variable '{0}'." },
            { ParserErrorFlags.IllegalVariableType, "A value of type {0} cannot be used for variable '{1}'." },
            { ParserErrorFlags.TypeConversionFailed, "Type conversion failed: {2}." },
            { ParserErrorFlags.IllegalOperandType, "Illegal{1}operand of type {2} for operator '{0}'." },
            { ParserErrorFlags.MissingOperand, "Missing{0}operand for operator '{1}'." },
            { ParserErrorFlags.MissingOperator, "Missing operator before '{0}'." },
            { ParserErrorFlags.MissingOpeningParenthesis, "Missing opening parenthesis." },
            { ParserErrorFlags.MissingClosingParenthesis, "Missing closing parenthesis." },
            { ParserErrorFlags.EmptyParenthesisTerm, "Empty parenthesis term." },
            { ParserErrorFlags.QuoteMismatch, "Missing closing quote for {0}" },
            { ParserErrorFlags.InvalidToken, "Invalid token '{0}'." },
            { ParserErrorFlags.DivisionByZero, "Division by zero." },
            { ParserErrorFlags.UnspecifiedSyntaxError, "Syntax error at {0}." },
        };

        private readonly SyntaxTreeNodeFactory factory;
        /// <summary>
        /// Taken from the culture that is current when the parser is built; later culture changes
        /// do not affect it.
        /// </summary>
        private NumberFormatInfo numberFormat = CultureInfo.CurrentCulture.NumberFormat;
        /// <summary>
        /// Bit set of all flags reported since the evaluation began; firstError keeps only the
        /// first error, which is the one the thrown exception names.
        /// </summary>
        private ParserErrorFlags occurredErrors;
        private ParserError firstError;
        private List<Token> tokens;
        /// <summary>
        /// Index of the next token to read; every parse step reads tokens[current], and no step
        /// takes an End token, so the index never moves past it.
        /// </summary>
        private int current;

        public event EventHandler<ParserErrorEventArgs> ErrorOccured;

        public FormulaParser()
        {
            // The factory receives the parser so the nodes it makes can report errors and resolve
            // variables through it.
            factory = new SyntaxTreeNodeFactory(this);
        }

        /// <summary>
        /// Number format of the numbers in the formula and of numeric texts given for variables.
        /// </summary>
        public NumberFormatInfo NumberFormat
        {
            get { return numberFormat; }
            set { numberFormat = value; }
        }

        /// <summary>
        /// As the operator nodes read it: &amp; and | skip their right operand when the left one
        /// settles the result only while this is false.
        /// </summary>
        public bool BooleanShortcut { get; set; }

        /// <summary>
        /// Gives the value of a variable; null when the name is unknown.
        /// </summary>
        public VariableResolverDelegate FormulaUnknownVariable { get; set; }

        /// <summary>
        /// The value of the formula: a double, a bool or a string.
        /// </summary>
        public object Evaluate(string formula)
        {
            // Numeric and boolean results are unwrapped to double and bool; any other result is
            // returned as its ToString text.
            FormulaType result = EvaluateFormula(formula);
            if (result is FormulaNumeric)
            {
                return ((FormulaNumeric)result).Value;
            }
            if (result is FormulaBoolean)
            {
                return ((FormulaBoolean)result).Value;
            }
            return result.ToString();
        }

        public double EvaluateToNumeric(string formula)
        {
            FormulaType result = EvaluateFormula(formula);
            try
            {
                // A result that cannot be turned into a number surfaces as one
                // FormulaParserException naming the result, whichever conversion step failed.
                return FormulaType.ToNumeric(result).Value;
            }
            catch (FormulaParserCastException)
            {
                throw ResultTypeException(result, "numeric");
            }
            catch (FormulaParserConversionException)
            {
                throw ResultTypeException(result, "numeric");
            }
        }

        public bool EvaluateToBoolean(string formula)
        {
            FormulaType result = EvaluateFormula(formula);
            try
            {
                // As in EvaluateToNumeric, a failed conversion becomes an exception that names the
                // result.
                return FormulaType.ToBoolean(result).Value;
            }
            catch (FormulaParserConversionException)
            {
                throw ResultTypeException(result, "boolean");
            }
        }

        private static FormulaParserException ResultTypeException(FormulaType result, string type)
        {
            return new FormulaParserException("The formula result '" + result + "' is not " + type + ".");
        }

        private FormulaType EvaluateFormula(string formula)
        {
            // Resetting here keeps errors from an earlier formula from failing this one.
            occurredErrors = ParserErrorFlags.ValidFormula;
            firstError = null;
            // A null formula is parsed as the empty one.
            SyntaxTreeNode root = Parse(formula ?? string.Empty);
            // Errors recorded while tokenizing or parsing stop the evaluation here, so a faulty
            // tree is not evaluated.
            ThrowOnError();
            FormulaType result;
            try
            {
                result = root.Evaluate();
            }
            catch (Exception e)
            {
                // When a node reported an error before the exception, that error, e.g. division by
                // zero, is thrown instead; only otherwise is the exception's message wrapped with
                // the root's position.
                ThrowOnError();
                throw new FormulaParserRuntimeException(root.Position, e.Message);
            }
            // Nodes can report an error without throwing, so the result is returned only when no
            // error was recorded.
            ThrowOnError();
            return result;
        }

        private void ThrowOnError()
        {
            if (firstError != null)
            {
                // The exception text is the first error's position followed by ": " and its
                // message.
                throw new FormulaParserException(firstError.Position + ": " + firstError.Message);
            }
        }

        #region Error handling and variables (called by the nodes)

        internal void HandleError(Position position, ParserErrorFlags flag, params string[] args)
        {
            // Every error is added to the flags and sent to the event, but only the first one is
            // kept for the exception.
            occurredErrors |= flag;
            ParserError error = new ParserError
            {
                Level = SeverityLevel.Error,
                Position = position,
                Message = string.Format(errorTexts[flag], args)
            };
            if (firstError == null)
            {
                firstError = error;
            }
            EventHandler<ParserErrorEventArgs> handler = ErrorOccured;
            if (handler != null)
            {
                handler(this, new ParserErrorEventArgs(error));
            }
        }

        internal bool HasErrorOccured(ParserErrorFlags flag)
        {
            // True when any of the given flag bits was reported in this evaluation, so several
            // flags can be tested at once.
            return (occurredErrors & flag) != 0;
        }

        internal bool HasResolverCallback()
        {
            return FormulaUnknownVariable != null;
        }

        internal object ResolveVariable(string name)
        {
            // Callers must check HasResolverCallback first; with no delegate set, this call throws
            // NullReferenceException.
            return FormulaUnknownVariable(name);
        }

        #endregion

        #region Parsing

        /// <summary>
        /// Builds the tree. An operand that is missing is handed to its operator node as null,
        /// and the node reports it. Returns null after a token error.
        /// </summary>
        private SyntaxTreeNode Parse(string formula)
        {
            // Variables collected for an earlier formula are cleared before tokenizing.
            factory.ClearVariables();
            tokens = new FormulaTokenizer(this).Tokenize(formula);
            // A null token list ends parsing with no tree.
            if (tokens == null)
            {
                return null;
            }
            current = 0;
            SyntaxTreeNode root = ParseOr();
            // After the whole expression is parsed, any token other than End means something was
            // left over.
            Token token = tokens[current];
            if (token.Type == TokenType.ClosingParenthesis)
            {
                // E.g. "2)" leaves the closing parenthesis unread.
                HandleError(token.Position, ParserErrorFlags.MissingOpeningParenthesis);
            }
            else if (token.Type != TokenType.End && StartsOperand(token))
            {
                // E.g. "2 3" or "2 !x": an operand follows a complete expression with no operator
                // between them.
                HandleError(token.Position, ParserErrorFlags.MissingOperator, token.Text);
            }
            else if (token.Type != TokenType.End || root == null)
            {
                // This also covers a formula with no operand at all: root is null and the current
                // token is End, giving "Syntax error at end of formula."
                HandleError(token.Position, ParserErrorFlags.UnspecifiedSyntaxError,
                    token.Type == TokenType.End ? "end of formula" : "'" + token.Text + "'");
            }
            return root;
        }

        private SyntaxTreeNode ParseOr()
        {
            SyntaxTreeNode left = ParseAnd();
            Token token;
            // Left-associative: a | b | c builds Or(Or(a, b), c); | and || are the same operator.
            while ((token = NextOperator("|", "||")) != null)
            {
                left = factory.GetOr(left, ParseAnd(), token.Position);
            }
            return left;
        }

        private SyntaxTreeNode ParseAnd()
        {
            SyntaxTreeNode left = ParseEquality();
            Token token;
            // & and && both build an And node, which binds tighter than |.
            while ((token = NextOperator("&", "&&")) != null)
            {
                left = factory.GetAnd(left, ParseEquality(), token.Position);
            }
            return left;
        }

        private SyntaxTreeNode ParseEquality()
        {
            SyntaxTreeNode left = ParseComparison();
            Token token;
            // Chains build to the left: a == b != c compares (a == b) with c.
            while ((token = NextOperator("==", "!=")) != null)
            {
                SyntaxTreeNode right = ParseComparison();
                left = token.Text == "==" ? factory.GetIsEqual(left, right, token.Position) : factory.GetIsNotEqual(left, right, token.Position);
            }
            return left;
        }

        private SyntaxTreeNode ParseComparison()
        {
            SyntaxTreeNode left = ParseAdditive();
            while (true)
            {
                Token token = tokens[current];
                // The in keyword has its own token type, not Operator, so it is checked before
                // NextOperator; its right side is a list of texts, not an expression.
                if (token.Type == TokenType.In)
                {
                    current++;
                    left = factory.GetListOperator(left, ParseList(), token.Position);
                    continue;
                }
                // Comparisons also chain to the left: 1 < 2 < 3 compares the boolean result of 1 <
                // 2 with 3.
                if ((token = NextOperator("<", "<=", ">", ">=")) == null)
                {
                    return left;
                }
                SyntaxTreeNode right = ParseAdditive();
                switch (token.Text)
                {
                    case "<":
                        left = factory.GetLowerThan(left, right, token.Position);
                        break;
                    case "<=":
                        left = factory.GetLowerThanOrEqual(left, right, token.Position);
                        break;
                    case ">":
                        left = factory.GetGreaterThan(left, right, token.Position);
                        break;
                    default:
                        left = factory.GetGreaterThanOrEqual(left, right, token.Position);
                        break;
                }
            }
        }

        /// <summary>
        /// The list after in: texts in parentheses, separated by commas.
        /// </summary>
        private IList ParseList()
        {
            ArrayList list = new ArrayList();
            Token token = tokens[current];
            // Without an opening parenthesis, the error is reported and an empty list returned,
            // leaving the current token for the caller.
            if (token.Type != TokenType.OpeningParenthesis)
            {
                HandleError(token.Position, ParserErrorFlags.MissingOpeningParenthesis);
                return list;
            }
            current++;
            // Only string tokens are taken, and the loop ends at the first text not followed by a
            // comma, so ("a", 3) stops at 3 and reports a syntax error there.
            while (tokens[current].Type == TokenType.String)
            {
                // The surrounding quotes are trimmed, so "a" is stored as a.
                list.Add(tokens[current].Text.Trim('"'));
                current++;
                if (tokens[current].Type != TokenType.Comma)
                {
                    break;
                }
                current++;
            }
            token = tokens[current];
            // "()" gives an empty list, and a trailing comma, as in ("a",), ends on the closing
            // parenthesis without error.
            if (token.Type == TokenType.ClosingParenthesis)
            {
                current++;
            }
            else if (token.Type == TokenType.End)
            {
                HandleError(token.Position, ParserErrorFlags.MissingClosingParenthesis);
            }
            else
            {
                HandleError(token.Position, ParserErrorFlags.UnspecifiedSyntaxError, "'" + token.Text + "'");
            }
            return list;
        }

        private SyntaxTreeNode ParseAdditive()
        {
            SyntaxTreeNode left = ParseMultiplicative();
            Token token;
            // Left-associative: 5 - 2 - 1 builds (5 - 2) - 1 = 2.
            while ((token = NextOperator("+", "-")) != null)
            {
                SyntaxTreeNode right = ParseMultiplicative();
                left = token.Text == "+" ? factory.GetAddition(left, right, token.Position) : factory.GetSubtraction(left, right, token.Position);
            }
            return left;
        }

        private SyntaxTreeNode ParseMultiplicative()
        {
            SyntaxTreeNode left = ParseUnary();
            Token token;
            // Also left-associative, so 8 / 4 / 2 builds (8 / 4) / 2 = 1.
            while ((token = NextOperator("*", "/", "%")) != null)
            {
                SyntaxTreeNode right = ParseUnary();
                switch (token.Text)
                {
                    case "*":
                        left = factory.GetMultiplication(left, right, token.Position);
                        break;
                    case "/":
                        left = factory.GetDivision(left, right, token.Position);
                        break;
                    default:
                        left = factory.GetModulo(left, right, token.Position);
                        break;
                }
            }
            return left;
        }

        private SyntaxTreeNode ParseUnary()
        {
            // Signs and ! bind looser than ^: -2^2 parses as -(2^2) = -4; they also nest, as in
            // --2 or !!x.
            Token token = NextOperator("-", "+", "!");
            if (token == null)
            {
                return ParsePower();
            }
            // A missing operand, e.g. in a formula that ends in "-", reaches the factory as null.
            SyntaxTreeNode operand = ParseUnary();
            switch (token.Text)
            {
                case "-":
                    return factory.GetMinus(operand, token.Position);
                case "+":
                    return factory.GetPlus(operand, token.Position);
                default:
                    return factory.GetNot(operand, token.Position);
            }
        }

        /// <summary>
        /// The exponent may carry a sign and binds to the right: 2^-1, 2^3^2 = 2^9.
        /// </summary>
        private SyntaxTreeNode ParsePower()
        {
            SyntaxTreeNode left = ParseOperand();
            // Only one ^ is taken here; further ones are parsed by the ParseUnary call for the
            // exponent, which makes the operator bind to the right.
            Token token = NextOperator("^");
            if (token == null)
            {
                return left;
            }
            return factory.GetPower(left, ParseUnary(), token.Position);
        }

        /// <summary>
        /// Returns null, without taking the token, where no operand starts.
        /// </summary>
        private SyntaxTreeNode ParseOperand()
        {
            Token token = tokens[current];
            switch (token.Type)
            {
                case TokenType.Number:
                    current++;
                    return factory.GetNumericLiteral(token.Text, token.Position);
                case TokenType.String:
                    current++;
                    return factory.GetStringLiteral(token.Text, token.Position);
                case TokenType.Variable:
                    current++;
                    return factory.GetVariable(token.Text, token.Position);
                case TokenType.Boolean:
                    current++;
                    // Any boolean token other than a case-insensitive "true" becomes false.
                    return factory.GetBooleanLiteral(string.Equals(token.Text, "true", StringComparison.OrdinalIgnoreCase), token.Position);
                case TokenType.OpeningParenthesis:
                    current++;
                    // An empty pair "()" hands a null term to the factory instead of parsing one.
                    SyntaxTreeNode term = tokens[current].Type == TokenType.ClosingParenthesis ? null : ParseOr();
                    if (tokens[current].Type == TokenType.ClosingParenthesis)
                    {
                        current++;
                    }
                    else
                    {
                        // Reached when the closing parenthesis is missing, as in "(1 + 2"; the
                        // term is still returned so parsing continues.
                        HandleError(tokens[current].Position, ParserErrorFlags.MissingClosingParenthesis);
                    }
                    return factory.GetParenthesisTerm(term, token.Position);
                default:
                    // The token is left for the caller, which either reports it or lets the
                    // operator node report the missing operand.
                    return null;
            }
        }

        /// <summary>
        /// Takes the current token when it is one of the given operators.
        /// </summary>
        private Token NextOperator(params string[] operators)
        {
            Token token = tokens[current];
            // Only Operator tokens match, by exact text; a token that does not match is left
            // unread.
            if (token.Type == TokenType.Operator && Array.IndexOf(operators, token.Text) >= 0)
            {
                current++;
                return token;
            }
            return null;
        }

        private static bool StartsOperand(Token token)
        {
            // Of the operators, only ! can begin an operand here, because a leftover + or - would
            // already have been taken by ParseAdditive.
            return token.Type == TokenType.Number || token.Type == TokenType.String || token.Type == TokenType.Variable
                || token.Type == TokenType.Boolean || token.Type == TokenType.OpeningParenthesis
                || (token.Type == TokenType.Operator && token.Text == "!");
        }

        #endregion
    }
}
