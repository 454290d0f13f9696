namespace NorsaVex.Common.Formula.Types.Exception
{
    /// <summary>
    /// Thrown by FormulaType.Cast when a text operand does not convert to the type the operator
    /// needs.
    /// </summary>
    public class FormulaParserConversionException : System.Exception
    {
        private readonly FormulaType operand;
        private readonly string targetType;

        public FormulaParserConversionException(FormulaType operand, string targetType)
            : base("'" + operand + "' is not a " + targetType + " value")
        {
            this.operand = operand;
            this.targetType = targetType;
        }

        public FormulaType Operand { get { return operand; } }

        public string TargetType { get { return targetType; } }
    }
}
