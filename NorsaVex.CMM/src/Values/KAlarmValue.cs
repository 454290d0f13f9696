/*
 * Three measurement values that carry events rather than plain numbers: alarm levels, system
 * errors and machine states. Each follows the same pattern. Setters call CheckLocked before
 * changing state. CopyTo calls the base copy first and fills the derived fields only when the
 * target has the matching type. Clone builds a new instance of its own class and copies into it.
 * CompareTo returns -2 for a value of another type, then the base comparison, then its own field.
 */
namespace NorsaVex.CMM.Values
{
    using NorsaVex.CMM.Common;

    /// <summary>
    /// The alarm levels of a measurement and, when sent, whether a level was set or cleared.
    /// </summary>
    [KTimeSave]
    public class KAlarmValue : KMeasurementValue
    {
        /// <summary>
        /// Several levels can be held at once; the bool properties read and change single levels
        /// through Contains, Insert and Remove.
        /// </summary>
        public EAlarmLevel AlarmLevel = EAlarmLevel.None;

        /// <summary>
        /// DumpValue prints its text in front of the levels.
        /// </summary>
        public EAlarmChange AlarmChange = EAlarmChange.None;

        public bool None
        {
            get { return AlarmLevel == EAlarmLevel.None; }
            // Assigning true clears all levels; assigning false leaves them as they are, since
            // "not none" names no level.
            set
            {
                if (value)
                {
                    AlarmLevel = EAlarmLevel.None;
                }
            }
        }

        public bool DangerHigh
        {
            get { return AlarmLevel.Contains(EAlarmLevel.DangerHigh); }
            set { SetLevel(EAlarmLevel.DangerHigh, value); }
        }

        public bool AlertHigh
        {
            get { return AlarmLevel.Contains(EAlarmLevel.AlertHigh); }
            set { SetLevel(EAlarmLevel.AlertHigh, value); }
        }

        public bool AlertLow
        {
            get { return AlarmLevel.Contains(EAlarmLevel.AlertLow); }
            set { SetLevel(EAlarmLevel.AlertLow, value); }
        }

        public bool DangerLow
        {
            get { return AlarmLevel.Contains(EAlarmLevel.DangerLow); }
            set { SetLevel(EAlarmLevel.DangerLow, value); }
        }

        private void SetLevel(EAlarmLevel level, bool set)
        {
            // A locked value refuses the change before any level is touched.
            CheckLocked();
            AlarmLevel = set ? AlarmLevel.Insert(level) : AlarmLevel.Remove(level);
        }

        public override string DumpValue()
        {
            return string.Format("Alarm: {0}{1}", AlarmChange.GetText(), AlarmLevel);
        }

        /// <summary>Alarm values are equal when their levels are.</summary>
        public override int CompareTo(object obj)
        {
            if (!(obj is KAlarmValue))
            {
                // -2 marks a value of another type.
                return -2;
            }
            int iResult = base.CompareTo(obj);
            if (iResult != 0)
            {
                return iResult;
            }
            // AlarmChange is not compared, so a set alarm and a cleared alarm with the same levels
            // count as equal.
            return ((int)AlarmLevel).CompareTo((int)((KAlarmValue)obj).AlarmLevel);
        }

        public override void CopyTo(KMeasurementValue obj)
        {
            base.CopyTo(obj);
            var alarmValue = obj as KAlarmValue;
            if (alarmValue == null)
            {
                return;
            }
            // Both fields are enums, so the copy shares nothing with the source.
            alarmValue.AlarmLevel = AlarmLevel;
            alarmValue.AlarmChange = AlarmChange;
        }

        public override object Clone()
        {
            var targetObj = new KAlarmValue();
            CopyTo(targetObj);
            return targetObj;
        }
    }

    /// <summary>
    /// A system alarm: the error code and whether it was set or cleared.
    /// </summary>
    [KTimeSave]
    public class KErrorValue : KMeasurementValue
    {
        public override string DumpValue()
        {
            // ErrorCode and ErrorChange are inherited; this class adds no fields, so the base
            // CopyTo copies everything it holds.
            return string.Format("Error: {0}{1}", ErrorChange.GetText(), ErrorCode);
        }

        public override int CompareTo(object obj)
        {
            if (!(obj is KErrorValue))
            {
                return -2;
            }
            int iResult = base.CompareTo(obj);
            // After the base comparison, only ErrorChange is compared.
            return iResult != 0 ? iResult : ErrorChange.CompareTo(((KErrorValue)obj).ErrorChange);
        }

        public override object Clone()
        {
            var targetObj = new KErrorValue();
            CopyTo(targetObj);
            return targetObj;
        }
    }

    /// <summary>
    /// The machine state a machine state detector found.
    /// </summary>
    [KTimeSave]
    public class KMachineStateValue : KMeasurementValue
    {
        private int _MachineStateValue;

        public KMachineStateValue()
        {
        }

        public KMachineStateValue(int machineState)
        {
            // A value built from a state is marked valid at once; the parameterless constructor,
            // which Clone uses, leaves the code at its default.
            _MachineStateValue = machineState;
            ValueCode = EValueCode.Valid;
        }

        public int MachineStateValue
        {
            get { return _MachineStateValue; }
            set
            {
                // Locked values refuse a new state.
                CheckLocked();
                _MachineStateValue = value;
            }
        }

        public override string DumpValue()
        {
            return string.Format("MachineState: {0}", MachineStateValue);
        }

        public override int CompareTo(object obj)
        {
            if (!(obj is KMachineStateValue))
            {
                return -2;
            }
            int iResult = base.CompareTo(obj);
            // Among equal base values, the states are ordered numerically.
            return iResult != 0 ? iResult : MachineStateValue.CompareTo(((KMachineStateValue)obj).MachineStateValue);
        }

        public override void CopyTo(KMeasurementValue obj)
        {
            base.CopyTo(obj);
            var msValue = obj as KMachineStateValue;
            if (msValue != null)
            {
                // Assigning through the property applies the target's lock check.
                msValue.MachineStateValue = _MachineStateValue;
            }
        }

        public override object Clone()
        {
            var targetObj = new KMachineStateValue();
            CopyTo(targetObj);
            return targetObj;
        }
    }
}
