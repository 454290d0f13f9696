namespace NorsaVex.CMM.Values
{
    using System;
    using System.Collections.Generic;
    using NorsaVex.CMM.Common;

    /// <summary>
    /// Base of all measurement values: time, kind, code and routing of one value. The state
    /// (Valid, Invalid, ...) follows from the value code by its band; the error code is the same
    /// code under its EErrorCode name.
    /// </summary>
    [KTimeSave]
    public class KMeasurementValue : ICloneable, IComparable
    {
        /// <summary>Relative difference below which two float values count as equal.</summary>
        public const double RelativeAccuracy = 1e-6;

        private static readonly Dictionary<EValueCode, EErrorCode> errorCodes = new Dictionary<EValueCode, EErrorCode>();
        private static readonly Dictionary<EErrorCode, EValueCode> valueCodes = new Dictionary<EErrorCode, EValueCode>();

        private KTimestamp _Timestamp = new KTimestamp();
        private EValueCode _ValueCode = EValueCode.Undefined;

        static KMeasurementValue()
        {
            foreach (EValueCode vc in Enum.GetValues(typeof(EValueCode)))
            {
                EErrorCode ec;
                if (Enum.TryParse(vc.ToString(), out ec) && !valueCodes.ContainsKey(ec))
                {
                    errorCodes[vc] = ec;
                    valueCodes[ec] = vc;
                }
            }
        }

        public KMeasurementValue()
        {
        }

        public KTimestamp Timestamp
        {
            get { return _Timestamp; }
            set
            {
                CheckLocked();
                _Timestamp = value;
            }
        }

        public EValueType ValueType;

        public EValueCode ValueCode
        {
            get { return _ValueCode; }
            set
            {
                CheckLocked();
                _ValueCode = value;
            }
        }

        /// <summary>Undefined for code 0, Valid in the good band, Deactivated, else Invalid.</summary>
        public EValueState ValueState
        {
            get
            {
                if (_ValueCode == EValueCode.Undefined)
                {
                    return EValueState.Undefined;
                }
                if (_ValueCode == EValueCode.Deactivated)
                {
                    return EValueState.Deactivated;
                }
                return (_ValueCode < EValueCode.Deactivated) ? EValueState.Valid : EValueState.Invalid;
            }
        }

        /// <summary>The value code under its EErrorCode name; General for codes without one.</summary>
        public EErrorCode ErrorCode
        {
            get
            {
                EErrorCode ec;
                return errorCodes.TryGetValue(_ValueCode, out ec) ? ec : EErrorCode.General;
            }
            set
            {
                EValueCode vc;
                ValueCode = valueCodes.TryGetValue(value, out vc) ? vc : EValueCode.General;
            }
        }

        /// <summary>Set or clear of a system alarm carried by this value.</summary>
        public EAlarmChange ErrorChange;

        /// <summary>Node key of the target in the output system.</summary>
        public string OutputAddress;

        /// <summary>Marks a value that must be passed on even when it did not change.</summary>
        public bool Priority;

        /// <summary>ID of the system input block the value comes from.</summary>
        public int SystemInputBlockID;

        /// <summary>A locked value refuses all changes.</summary>
        public bool Locked;

        protected void CheckLocked()
        {
            if (Locked)
            {
                throw new Exception("MeasurementValue Object is locked");
            }
        }

        /// <summary>0 when a and b are about equal, otherwise -1 or +1 like CompareTo.</summary>
        public static int AboutEqualsF(double a, double b)
        {
            if (a == b)
            {
                return 0;
            }
            double diff = Math.Abs(a - b);
            double scale = Math.Max(Math.Abs(a), Math.Abs(b));
            if (diff <= scale * RelativeAccuracy)
            {
                return 0;
            }
            return a < b ? -1 : 1;
        }

        /// <summary>Takes over what a value keeps from the previous value of the same input.</summary>
        public virtual void SetPrevious(KMeasurementValue prv)
        {
        }

        /// <summary>
        /// Moves the timestamp one TimeResolution past previous's when it is not later, so the
        /// values of one input stay in order; true when it was moved.
        /// </summary>
        public bool CorrectSequence(KMeasurementValue previous)
        {
            if ((previous == null) || (Timestamp > previous.Timestamp))
            {
                return false;
            }
            Timestamp = previous.Timestamp + CmmApplication.TimeResolution;
            return true;
        }

        public virtual string DumpValue()
        {
            return string.Empty;
        }

        public string DumpString()
        {
            return string.Format("{0} [Type: {1}, Code: {2}, State: {3}, Input: {4}, Output: '{5}', Time: {6}] {7}",
                GetType().Name, ValueType, ValueCode, ValueState, SystemInputBlockID, OutputAddress, Timestamp, DumpValue());
        }

        /// <summary>
        /// Compares the kind and the code: 0 when both agree, -2 for another type, else the code
        /// order. Derived types compare their contents when this gives 0.
        /// </summary>
        public virtual int CompareTo(object obj)
        {
            KMeasurementValue other = obj as KMeasurementValue;
            if (other == null)
            {
                return -2;
            }
            if (ValueType != other.ValueType)
            {
                return ValueType.CompareTo(other.ValueType);
            }
            return ValueCode.CompareTo(other.ValueCode);
        }

        /// <summary>Copies all base members to obj (not the lock).</summary>
        public virtual void CopyTo(KMeasurementValue obj)
        {
            obj.Timestamp = (KTimestamp)Timestamp.Clone();
            obj.ValueType = ValueType;
            obj.ValueCode = ValueCode;
            obj.ErrorChange = ErrorChange;
            obj.OutputAddress = OutputAddress;
            obj.Priority = Priority;
            obj.SystemInputBlockID = SystemInputBlockID;
        }

        public virtual object Clone()
        {
            var targetObj = new KMeasurementValue();
            CopyTo(targetObj);
            return targetObj;
        }
    }
}
