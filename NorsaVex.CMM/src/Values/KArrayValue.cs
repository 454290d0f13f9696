/*
 * Array measurement values: KArrayValue holds one array with its dimension and speed, and
 * KDualArrayValue adds a second array of the same kind. CompareTo orders by type, base fields,
 * validity, length and then element by element through AboutEqualsF. CopyTo copies the arrays, so
 * source and copy can be changed independently. Each Clone creates an instance of its own class,
 * so the chain of derived CopyTo calls fills every level.
 */
namespace NorsaVex.CMM.Values
{
    using System.Linq;
    using NorsaVex.CMM.Common;
    using NorsaVex.CMM.SamDataTypes.Types;

    /// <summary>
    /// Represents an array measurement value (spectrum, time signal, ...).
    /// </summary>
    [KTimeSave]
    public class KArrayValue : KMeasurementValue
    {
        /// <summary>
        /// Starts empty rather than null, which the Length reads in CompareTo rely on.
        /// </summary>
        public double[] NumericValue = new double[0];

        public EDimensions Dimension;

        /// <summary>Machine speed at the time of the measurement.</summary>
        public float Speed;

        public override string DumpValue()
        {
            // A null array is printed as 0 lines instead of throwing.
            return string.Format("Lines: {0} Dimension: {1} Speed: {2}", NumericValue == null ? 0 : NumericValue.Length, Dimension, Speed);
        }

        public override int CompareTo(object obj)
        {
            // A dual value passes this test, so comparing a plain array against a dual one looks
            // at NumericValue only.
            if (!(obj is KArrayValue))
            {
                return -2;
            }
            int iResult = base.CompareTo(obj);
            if (iResult != 0)
            {
                return iResult;
            }
            KArrayValue other = (KArrayValue)obj;
            // If either side is not valid, the values never count as equal, whatever their arrays
            // hold.
            if ((ValueState != EValueState.Valid) || (other.ValueState != EValueState.Valid))
            {
                return +2;
            }
            // Arrays of different lengths are ordered by length before any element is read, e.g.
            // 512 lines before 1024.
            if (NumericValue.Length != other.NumericValue.Length)
            {
                return NumericValue.Length.CompareTo(other.NumericValue.Length);
            }
            for (int i = 0; i < NumericValue.Length; i++)
            {
                // The first element pair that AboutEqualsF does not find equal decides the order.
                iResult = AboutEqualsF(NumericValue[i], other.NumericValue[i]);
                if (iResult != 0)
                {
                    return iResult;
                }
            }
            return 0;
        }

        public override void CopyTo(KMeasurementValue obj)
        {
            base.CopyTo(obj);
            var arrayValue = obj as KArrayValue;
            if (arrayValue == null)
            {
                return;
            }
            // Cloning the array keeps source and copy from sharing one buffer; null stays null.
            arrayValue.NumericValue = NumericValue == null ? null : (double[])NumericValue.Clone();
            arrayValue.Dimension = Dimension;
            arrayValue.Speed = Speed;
        }

        public override object Clone()
        {
            var targetObj = new KArrayValue();
            CopyTo(targetObj);
            return targetObj;
        }
    }

    /// <summary>
    /// An array value with a second array of the same length (phases, or the second channel).
    /// </summary>
    [KTimeSave]
    public class KDualArrayValue : KArrayValue
    {
        public double[] PhaseValue = new double[0];

        public override int CompareTo(object obj)
        {
            // A plain array value fails this test, so a dual value compared against it returns -2.
            if (!(obj is KDualArrayValue))
            {
                return -2;
            }
            // The phase arrays are only compared once the base comparison, including NumericValue,
            // has found the values equal.
            int iResult = base.CompareTo(obj);
            if (iResult != 0)
            {
                return iResult;
            }
            double[] other = ((KDualArrayValue)obj).PhaseValue;
            if (PhaseValue.Length != other.Length)
            {
                return PhaseValue.Length.CompareTo(other.Length);
            }
            for (int i = 0; i < PhaseValue.Length; i++)
            {
                iResult = AboutEqualsF(PhaseValue[i], other[i]);
                if (iResult != 0)
                {
                    return iResult;
                }
            }
            return 0;
        }

        public override void CopyTo(KMeasurementValue obj)
        {
            base.CopyTo(obj);
            var dualValue = obj as KDualArrayValue;
            if (dualValue != null)
            {
                // Phases are copied only into a dual target; a plain array target keeps just the
                // first array.
                dualValue.PhaseValue = PhaseValue == null ? null : (double[])PhaseValue.Clone();
            }
        }

        public override object Clone()
        {
            var targetObj = new KDualArrayValue();
            CopyTo(targetObj);
            return targetObj;
        }
    }
}
