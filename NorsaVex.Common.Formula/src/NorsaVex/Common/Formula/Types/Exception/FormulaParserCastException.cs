namespace NorsaVex.Common.Formula.Types.Exception
{
    /// <summary>
    /// Thrown by FormulaType.Cast for an operand whose type the operator cannot take.
    /// </summary>
    public class FormulaParserCastException : System.Exception
    {
        private readonly FormulaType operand;

        public FormulaParserCastException(FormulaType operand)
            : base("Illegal operand type " + operand.GetTypeString())
        {
            this.operand = operand;
        }

        public FormulaType Operand { get { return operand; } }
    }
}
