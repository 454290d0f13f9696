/*
 * Base for every operator node, holding the child operand nodes and a typed output value and
 * running one check-and-collect pass over the operands both at construction and at evaluation. At
 * construction the pass reads each child's placeholder OutputValue and casts the values to the
 * operator's category, so type errors are reported through the parser before anything is
 * evaluated. At evaluation the same pass calls each child's Evaluate, lets a subclass substitute
 * an operand's value based on the one before it, then passes the typed values to Calculate and
 * stores the result.
 */
using NorsaVex.Common.Formula.Types;
using NorsaVex.Common.Formula.Types.Exception;

namespace NorsaVex.Common.Formula.SyntaxTree.Nodes.Operators
{
    /// <summary>
    /// Operators base class.
    /// </summary>
    /// <typeparam name="I">The input operand type.</typeparam>
    /// <typeparam name="O">The output type.</typeparam>
    internal abstract class Operator<I, O> : SyntaxTreeNode
        where I : FormulaType
        where O : FormulaType
    {
        protected SyntaxTreeNode[] operands;

        /// <summary>
        /// Starts as the placeholder given by the subclass and is read by parent nodes' parse-time
        /// checks; Evaluate overwrites it with each computed result.
        /// </summary>
        protected O outputValue;

        protected abstract O Calculate(params I[] operands);

        protected abstract OperatorType Type { get; }

        protected abstract string GetOperator();

        internal override FormulaType OutputValue { get { return outputValue; } }

        public Operator(FormulaParser parser, Position position, O outputValue, params SyntaxTreeNode[] operands)
            : base(parser, position)
        {
            this.outputValue = outputValue;
            this.operands = operands;
            // Type and GetOperator are dispatched to subclass overrides here, before the subclass
            // constructor body runs, so those overrides must not depend on fields that body sets.
            CheckOperands(GetParseTimeType);
        }

        internal override void Reset()
        {
            foreach (var operand in operands)
            {
                operand.Reset();
            }
        }

        private FormulaType GetParseTimeType(SyntaxTreeNode node, FormulaType previousValue)
        {
            return node.OutputValue;
        }

        private FormulaType GetRunTimeType(SyntaxTreeNode node, FormulaType previousValue)
        {
            // Only for operands after the first, and only while the parser's BooleanShortcut flag
            // is off, does a non-null OnOperandEvaluate result replace evaluating this operand.
            if ((object)previousValue != null && !parser.BooleanShortcut)
            {
                FormulaType result = OnOperandEvaluate(previousValue);
                if ((object)result != null)
                {
                    return result;
                }
            }
            return node.Evaluate();
        }

        protected virtual FormulaType OnOperandEvaluate(FormulaType previousValue)
        {
            return null;
        }

        /// <summary>
        /// Stops at the first operand that is null or has no output value, leaving the remaining
        /// slots null and skipping the cast; an empty operand array also skips the cast.
        /// </summary>
        private FormulaType[] CheckOperands(GetOperandValue valueDelegate)
        {
            int currentCheckedOperand = 0;
            bool result = false;
            FormulaType[] operandValues = new FormulaType[operands.Length];
            foreach (var operand in operands)
            {
                result = CheckOperand(operand);
                if (result)
                {
                    FormulaType previousValue = currentCheckedOperand > 0 ? operandValues[currentCheckedOperand - 1] : null;
                    operandValues[currentCheckedOperand] = valueDelegate(operand, previousValue);
                    currentCheckedOperand++;
                }
                else
                    break;
            }
            if (result) 
            {
                try
                {
                    FormulaType.Cast(operandValues, Type);
                }
                catch (FormulaParserCastException exp)
                {
                    // The failing operand is located by reference in the array; if it is not
                    // found, the error points at this node instead.
                    int position = GetOperandPosition(operandValues, exp.Operand);
                    parser.HandleError(position >= 0 && position < operands.Length ? operands[position].Position : this.Position, ParserErrorFlags.IllegalOperandType,
                        GetOperator(),
                        GetOperandSide(position),
                        exp.Operand.GetTypeString()
                        );
                }
                catch (FormulaParserConversionException exp)
                {
                    int position = GetOperandPosition(operandValues, exp.Operand);
                    parser.HandleError(position >= 0 && position < operands.Length ? operands[position].Position : this.Position, ParserErrorFlags.TypeConversionFailed,
                        exp.Operand.ToString(),exp.TargetType, exp.Message);
                }
                catch
                {
                    throw;
                }
            }
            return operandValues;
        }

        /// <summary>
        /// Uses reference comparison; a null operand matches the first null slot, and -1 means not
        /// found.
        /// </summary>
        private static int GetOperandPosition(object[] operands, object operand)
        {
            int position = 0;
            foreach (object op in operands)
            {
                if (operand == op)
                {
                    return position;
                }
                position++;
            }
            return -1;
        }

        /// <summary>
        /// Padded so it fits between words of an error message: with two operands, index 0 gives '
        /// left ', 1 gives ' right ', and anything else gives a single space.
        /// </summary>
        private string GetOperandSide(int position)
        {
            if (operands.Length == 2)
            {
                if (position < 0)
                {
                    return " ";
                }
                return position == 0 ? " left " : " right ";
            }
            else
            {
                return " ";
            }
        }

        private bool CheckOperand(SyntaxTreeNode node)
        {
            string side;
            side = GetOperandSide(GetOperandPosition(operands, node));
            if (node == null)
            {
                parser.HandleError(position, ParserErrorFlags.MissingOperand, side, ToString());
                return false;
            }
            if (!node.HasOutputValue())
            {
                return false;
            }
            return true;
        }

        internal override FormulaType Evaluate()
        {
            try
            {
                FormulaType[] operandValues = CheckOperands(GetRunTimeType);
                I[] ops = new I[operandValues.Length];
                int i = 0;
                // Each value is cast to the input type; a value of another type throws
                // InvalidCastException, while null slots pass through as null.
                foreach (I op in operandValues)
                {
                    ops[i++] = op;
                }
                outputValue = Calculate(ops);
                return outputValue;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Shared signature of GetParseTimeType and GetRunTimeType, so CheckOperands applies the
        /// same checks at parse time and at evaluation.
        /// </summary>
        private delegate FormulaType GetOperandValue(SyntaxTreeNode node, FormulaType previousValue);
    }
}
