using System.Globalization;

namespace NorsaVex.Common.Formula
{
    /// <summary>
    /// Asks for the value of a name in a formula; null when the name is unknown.
    /// </summary>
    public delegate string FormulaUnknownParameterHandler(string unknownParameter);

    /// <summary>
    /// Evaluates conditions (setup rules, validations) to true or false with a FormulaParser.
    /// Names in the formula are resolved through FormulaUnknownParameter.
    /// </summary>
    public class FormulaInterpreter
    {
        private readonly FormulaParser parser = new FormulaParser();

        public event FormulaUnknownParameterHandler FormulaUnknownParameter;

        public FormulaInterpreter()
        {
            parser.FormulaUnknownVariable = ResolveParameter;
        }

        public NumberFormatInfo CurrentNumberFormat
        {
            get { return parser.NumberFormat; }
            set { parser.NumberFormat = value; }
        }

        public bool ComputeExpression(string formula)
        {
            return ComputeExpression(formula, false);
        }

        /// <summary>
        /// booleanShortcut is handed to FormulaParser.BooleanShortcut: when true, every operand
        /// of &amp; and | is evaluated, so every name in the formula is asked for.
        /// Throws a FormulaException when the formula cannot be evaluated.
        /// </summary>
        public bool ComputeExpression(string formula, bool booleanShortcut)
        {
            parser.BooleanShortcut = booleanShortcut;
            return parser.EvaluateToBoolean(formula);
        }

        private object ResolveParameter(string name)
        {
            FormulaUnknownParameterHandler handler = FormulaUnknownParameter;
            return handler != null ? handler(name) : null;
        }
    }

    /// <summary>
    /// Base of the errors a formula evaluation throws.
    /// </summary>
    public class FormulaException : System.Exception
    {
        public FormulaException(string message)
            : base(message)
        {
        }
    }
}
