namespace NorsaVex.Common.Formula
{
    /// <summary>
    /// Ends an evaluation whose errors were already reported through FormulaParser.ErrorOccured,
    /// or whose result does not have the type asked for.
    /// </summary>
    public class FormulaParserException : FormulaException
    {
        public FormulaParserException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// A failure while evaluating that no error report covers. It is not raised through
    /// ErrorOccured, so it carries the position and description itself.
    /// </summary>
    public class FormulaParserRuntimeException : FormulaParserException
    {
        private readonly Position position;
        private readonly string description;

        public FormulaParserRuntimeException(Position position, string description)
            : base(position + ": " + description)
        {
            this.position = position;
            this.description = description;
        }

        public Position Position { get { return position; } }

        public string Description { get { return description; } }
    }
}
