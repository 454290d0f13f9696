using System;

namespace NorsaVex.Common.Formula
{
    /// <summary>
    /// One error found while parsing or evaluating a formula.
    /// </summary>
    public class ParserError
    {
        public SeverityLevel Level { get; set; }

        public Position Position { get; set; }

        public string Message { get; set; }
    }

    /// <summary>
    /// Carries a ParserError to the handlers of FormulaParser.ErrorOccured.
    /// </summary>
    public class ParserErrorEventArgs : EventArgs
    {
        private readonly ParserError error;

        public ParserErrorEventArgs(ParserError error)
        {
            this.error = error;
        }

        public ParserError Error { get { return error; } }
    }
}
