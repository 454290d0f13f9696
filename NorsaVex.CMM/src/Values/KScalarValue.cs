/*
 * A single number with an optional phase. Both setters check the lock. CompareTo treats invalid
 * values as never equal and compares the number, then the phase, with AboutEqualsF. CopyTo fills
 * another scalar value through the checked setters.
 */
namespace NorsaVex.CMM.Values
{
    using NorsaVex.CMM.Common;

    /// <summary>
    /// Represents a scalar measurement value with an optional phase.
    /// </summary>
    [KTimeSave]
    public class KScalarValue : KMeasurementValue
    {
        private double _NumericValue;
        private double _PhaseValue;

        public double NumericValue
        {
            get { return _NumericValue; }
            set
            {
                // A locked value refuses the change before the field is written.
                CheckLocked();
                _NumericValue = value;
            }
        }

        public double PhaseValue
        {
            get { return _PhaseValue; }
            set
            {
                CheckLocked();
                _PhaseValue = value;
            }
        }

        public override string DumpValue()
        {
            return string.Format("Value: {0} Phase: {1}", NumericValue, PhaseValue);
        }

        public override int CompareTo(object obj)
        {
            if (!(obj is KScalarValue))
            {
                return -2;
            }
            int iResult = base.CompareTo(obj);
            if (iResult != 0)
            {
                return iResult;
            }
            KScalarValue other = (KScalarValue)obj;
            // +2 means at least one side is not valid, so two invalid scalars never compare equal.
            if ((ValueState != EValueState.Valid) || (other.ValueState != EValueState.Valid))
            {
                return +2;
            }
            iResult = AboutEqualsF(NumericValue, other.NumericValue);
            // The phase decides only when the numbers are about equal.
            return iResult != 0 ? iResult : AboutEqualsF(PhaseValue, other.PhaseValue);
        }

        public override void CopyTo(KMeasurementValue obj)
        {
            base.CopyTo(obj);
            var scalarValue = obj as KScalarValue;
            if (scalarValue == null)
            {
                return;
            }
            // Reads the fields but writes through the target's properties, so a locked target
            // refuses the copy.
            scalarValue.NumericValue = _NumericValue;
            scalarValue.PhaseValue = _PhaseValue;
        }

        public override object Clone()
        {
            var targetObj = new KScalarValue();
            CopyTo(targetObj);
            return targetObj;
        }
    }
}
