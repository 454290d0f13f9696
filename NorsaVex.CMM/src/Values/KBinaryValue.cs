namespace NorsaVex.CMM.Values
{
    using System;
    using NorsaVex.CMM.Common;

    /// <summary>
    /// Represents a bool measurement value.
    /// </summary>
    [KTimeSave]
    public class KBinaryValue : KMeasurementValue
    {
        /// <summary>
        /// Current state; the setter refuses changes once the object is Locked.
        /// </summary>
        private bool _BinaryValue;

        /// <summary>
        /// Filled only through SetPrevious from another KBinaryValue; otherwise it keeps its last
        /// value, false by default.
        /// </summary>
        private bool _PreviousBinaryValue;

        public KBinaryValue()
        {
        }

        /// <summary>
        /// Constructor with bool value.
        /// </summary>
        /// <param name="newValue"></param>
        public KBinaryValue(bool newValue)
        {
            // Unlike the parameterless constructor, this one marks the value Valid at once.
            _BinaryValue = newValue;
            ValueCode    = EValueCode.Valid;
        }

        public bool BinaryValue
        {
            get { return _BinaryValue; }
            set
            {
                if (Locked)
                {
                    throw new Exception("MeasurementValue Object is locked");
                }

                _BinaryValue = value;
            }
        }

        public bool PreviousBinaryValue
        {
            get { return _PreviousBinaryValue; }
        }

        public override void SetPrevious(KMeasurementValue prv)
        {
            base.SetPrevious(prv);

            // A previous value of another type still updates the base class state but leaves
            // _PreviousBinaryValue untouched.
            var binV = prv as KBinaryValue;

            if (binV == null)
            {
                return;
            }

            _PreviousBinaryValue = binV._BinaryValue;
        }

        public override string DumpValue()
        {
            return string.Format("Value: {0} ", BinaryValue);
        }

        /// <summary>
        /// Compares two binary values.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override int CompareTo(object obj)
        {
            // -2 flags a type mismatch and +2 an invalid state, so callers can tell these apart
            // from the -1/0/+1 ordering of real values.
            if (!(obj is KBinaryValue))
            {
                return -2; // wrong type
            }

            // Compare in Base class.
            int iResult = base.CompareTo(obj);

            if (iResult != 0)
            {
                return iResult;
            }

            // Two values are only compared by content when both are Valid; any other state counts
            // as unequal.
            if ((ValueState       != EValueState.Valid) ||
                ((obj as KBinaryValue).ValueState != EValueState.Valid))
            {
                return +2; // state unequal
            }

            // For bool, false orders before true, so false vs true gives a negative result.
            iResult = _BinaryValue.CompareTo((obj as KBinaryValue)._BinaryValue);

            return iResult;
        }

        /// <summary>
        /// Copy all member values from this measurement value to the target object.
        /// </summary>
        /// <param name="obj"></param>
        public override void CopyTo(KMeasurementValue obj)
        {
            base.CopyTo(obj);

            var scalarValue = obj as KBinaryValue;

            if (scalarValue == null)
            {
                return;
            }

            // This goes through the BinaryValue setter, so copying into a Locked target throws.
            scalarValue.BinaryValue = _BinaryValue;
        }

        /// <summary>
        /// Clone
        /// </summary>
        /// <returns></returns>
        public override object Clone()
        {
            // The clone starts unlocked and receives every field through CopyTo.
            var targetObj = new KBinaryValue();
            CopyTo(targetObj);

            return targetObj;
        }
    } // end class
} // end namespace
