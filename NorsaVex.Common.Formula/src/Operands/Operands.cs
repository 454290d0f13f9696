/*
 * Defines the leaf and grouping nodes of the formula syntax tree, along with error flags, severity
 * levels, operator categories and the variable resolver delegate. Literal nodes build a fixed
 * value in their constructor from the parser's number format and return it from Evaluate. A
 * parenthesis node passes every call to its inner term. A variable node asks the parser's resolver
 * callback for its value on the first Evaluate and caches it until Reset. Every node can write
 * itself back as postfix text, and failures go to the parser's HandleError with a ParserErrorFlags
 * value instead of throwing.
 */
namespace NorsaVex.Common.Formula.SyntaxTree.Nodes.Operands
{
    using System;

    using NorsaVex.Common.Formula;
    using NorsaVex.Common.Formula.SyntaxTree;
    using NorsaVex.Common.Formula.Types;

    /// <summary>
    /// Subclasses set value in their constructors, so OutputValue is available before Evaluate has
    /// run.
    /// </summary>
    internal abstract class Literal : SyntaxTreeNode
    {
        protected FormulaType value;

        public Literal(FormulaParser parser, Position position)
            : base(parser, position)
        {
        }

        #region "Properties..."

        /// <summary>
        /// Returns the result as evaluated by the node and its descendants
        /// </summary>
        internal override FormulaType OutputValue
        {
            get { return this.value; }
        }

        #endregion
    }

    internal class NumericLiteral : Literal
    {
        /// <summary>
        /// Keeps the text exactly as typed so that Postfix can reproduce it, for example "1.50"
        /// instead of a reformatted double.
        /// </summary>
        private string raw;

        public NumericLiteral(FormulaParser parser, Position position, string raw)
            : base(parser, position)
        {
            this.raw = raw;
            // The parse follows the parser's NumberFormat, so under a format with a comma
            // separator "1,5" gives 1.5. A malformed number makes Double.Parse throw here, and the
            // constructor does not catch it.
            this.value = new FormulaNumeric(Double.Parse(raw, parser.NumberFormat), parser.NumberFormat);
        }

        #region "Methods..."

        internal override FormulaType Evaluate()
        {
            return this.value;
        }

        internal override string Postfix()
        {
            return this.raw;
        }

        #endregion
    }

    internal class StringLiteral : Literal
    {
        public StringLiteral(FormulaParser parser, Position position, string value)
            : base(parser, position)
        {
            // Trim removes every leading and trailing double quote, not just one pair: the input
            // ""ab" becomes ab. Postfix then adds back exactly one pair.
            value = value.Trim(new char[] { '"' });
            this.value = new FormulaString(value, parser.NumberFormat);
        }

        #region "Methods..."

        internal override FormulaType Evaluate()
        {
            return this.value;
        }

        internal override string Postfix()
        {
            return ("\"" + ((FormulaString)this.value).Value + "\"");
        }

        #endregion
    }

    internal class BooleanLiteral : Literal
    {
        public BooleanLiteral(FormulaParser parser, Position position, bool value)
            : base(parser, position)
        {
            this.value = new FormulaBoolean(value, this.parser.NumberFormat);
        }

        #region "Methods..."

        internal override FormulaType Evaluate()
        {
            return this.value;
        }

        internal override string Postfix()
        {
            // Boolean.ToString gives "True" or "False", and this is upper-cased to TRUE or FALSE
            // for the postfix output.
            return ((FormulaBoolean)this.value).Value.ToString(this.parser.NumberFormat).ToUpper();
        }

        #endregion
    }

    internal class ParenthesisTerm : SyntaxTreeNode
    {
        private SyntaxTreeNode term;

        public ParenthesisTerm(FormulaParser parser, Position position, SyntaxTreeNode term)
            : base(parser, position)
        {
            // A null term is reported as EmptyParenthesisTerm, but the node is still built, and
            // OutputValue then yields null.
            if (term == null)
            {
                parser.HandleError(position, ParserErrorFlags.EmptyParenthesisTerm);
            }
            this.term = term;
        }

        #region "Properties..."

        internal override FormulaType OutputValue
        {
            get
            {
                if (this.term != null)
                {
                    return this.term.OutputValue;
                }
                else
                {
                    return null;
                }
            }
        }

        #endregion

        #region "Methods..."

        internal override void Reset()
        {
            this.term.Reset();
        }

        internal override FormulaType Evaluate()
        {
            return this.term.Evaluate();
        }

        internal override string Postfix()
        {
            // Postfix order already encodes grouping, so no parentheses are emitted around the
            // inner term.
            return this.term.Postfix();
        }

        #endregion
    }

    internal class Variable : SyntaxTreeNode
    {
        private string name;
        private FormulaType value;
        private bool isInitialized = false;
        /// <summary>
        /// Remembers that the source name was wrapped in single quotes, so that Postfix writes the
        /// quotes back around the stripped name.
        /// </summary>
        private bool isQuoted = false;

        public Variable(FormulaParser parser, Position position, string name)
            : base(parser, position)
        {
            if (name.StartsWith("'"))
            {
                this.isQuoted = true;
                // The quotes are removed so the resolver receives the bare name. For example,
                // 'unit cost' is looked up as unit cost.
                name = name.Trim(new char[] { '\'' });
            }
            this.name = name;
            // The placeholder 0.0 makes HasOutputValue true before the first Evaluate. A failed
            // resolution later replaces it with null.
            this.value = new FormulaNumeric(0.0, parser.NumberFormat);
        }

        #region "Properties..."

        internal override FormulaType OutputValue
        {
            // Each read wraps the current cached value in a new FormulaMixed. Evaluate is not
            // triggered, so the result can still be the placeholder.
            get { return new FormulaMixed(this.value); }
        }

        #endregion

        #region "Methods..."

        internal override FormulaType Evaluate()
        {
            // Only the first Evaluate after construction or Reset calls the resolver. Later calls
            // return the cached result, including a null from a failed lookup.
            if (!this.isInitialized)
            {
                this.value = this.ResolveVariable();
                this.isInitialized = true;
            }
            return this.value;
        }

        internal override void Reset()
        {
            // Only the flag is cleared. The old value stays visible to OutputValue until the next
            // Evaluate resolves the variable again.
            this.isInitialized = false;
        }

        internal FormulaType ResolveVariable()
        {
            if (!this.parser.HasResolverCallback())
            {
                var flag = ParserErrorFlags.ResolverEventNotSet;
                // The missing-resolver error is raised once per parser, not once per variable node
                // that hits it.
                if (!this.parser.HasErrorOccured(flag))
                {
                    this.parser.HandleError(this.Position, flag);
                }
                return null;
            }

            object value = null;
            // An exception thrown by the callback is treated the same as a null result and is
            // reported as UnknownVariable with the name.
            try
            {
                value = this.parser.ResolveVariable(this.name);
            }
            catch (Exception)
            {
                value = null;
            }

            if (value == null)
            {
                this.parser.HandleError(this.Position, ParserErrorFlags.UnknownVariable, new string[] { this.name });
                return null;
            }

            // MapVariableType converts the CLR object into a formula type. A null result means the
            // type is unsupported, which is reported with its runtime type name and the variable
            // name; null is still returned.
            var mappedValue = FormulaType.MapVariableType(value, this.parser.NumberFormat);
            if (mappedValue == null)
            {
                this.parser.HandleError(this.Position, ParserErrorFlags.IllegalVariableType, new string[]
					{
						value.GetType().ToString(),
						this.name
					});
            }
            return mappedValue;
        }

        internal override bool HasOutputValue()
        {
            return this.value != null;
        }

        internal override string Postfix()
        {
            if (!this.isQuoted)
            {
                return this.name;
            }
            else
            {
                return ("'" + this.name + "'");
            }

        }

        #endregion
    }
}

namespace NorsaVex.Common.Formula
{
    /// <summary>
    /// Identifies possible errors that might occur during parsing or evaluation.
    /// </summary>
    public enum ParserErrorFlags
    {
        /// <summary>
        /// No errors occured, formula is valid.
        /// </summary>
        ValidFormula = 0,
        /// <summary>
        /// The expression contains variables that should be resolved but the parser has no resolver callback set.
        /// </summary>
        ResolverEventNotSet = 1,
        /// <summary>
        /// The expression contains a variable name which could not be resolved.
        /// </summary>
        UnknownVariable = 2,
        /// <summary>
        /// The variable resolver callback returned a value that could not be mapped to any internal data type.
        /// </summary>
        IllegalVariableType = 4,
        /// <summary>
        /// A numeric conversion (i.e. textual number to an actual floating-point value) failed, possibly because the input string contains letters.
        /// </summary>
        TypeConversionFailed = 16,

        /// <summary>
        /// Every value listed here is zero or a distinct power of two, so they can be combined with
        /// bitwise OR.
        /// </summary>
        IllegalOperandType = 32,

        MissingOperand = 64,

        MissingOperator = 128,

        MissingOpeningParenthesis = 256,

        MissingClosingParenthesis = 512,

        EmptyParenthesisTerm = 1024,

        QuoteMismatch = 2048,

        InvalidToken = 4096,

        DivisionByZero = 8192, 

        UnspecifiedSyntaxError = 16384,
    }

    /// <summary>
    /// Indicates how critical a validation message or error is.
    /// </summary>
    public enum SeverityLevel { Error, Warning }
}

namespace NorsaVex.Common.Formula.Types
{
    internal enum OperatorType
    {
        Arithmetic,
        NumericComparison,
        Equality,
        Boolean,
        List
    }
}

namespace NorsaVex.Common.Formula
{
    /// <summary>
    /// A callback method that is called whenever a variable is parsed which is not part of the known mathematical methods.
    /// </summary>
    public delegate object VariableResolverDelegate(string variable);
}
