namespace NorsaVex.Common.Formula.Types
{
    /// <summary>
    /// The parse-time value of a variable: its type is known only once it is resolved, so it
    /// passes every operand check.
    /// </summary>
    public class FormulaMixed : FormulaType
    {
        private readonly FormulaType value;

        public FormulaMixed(FormulaType value)
            : base((object)value != null ? value.numberFormat : null)
        {
            this.value = value;
        }

        public override string GetTypeString()
        {
            return "mixed";
        }

        protected override bool ValueEquals(FormulaType other)
        {
            return (value == ((FormulaMixed)other).value).Value;
        }

        public override string ToString()
        {
            return (object)value != null ? value.ToString() : string.Empty;
        }
    }
}
