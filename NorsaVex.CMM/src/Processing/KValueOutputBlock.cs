namespace NorsaVex.CMM.Processing
{
    using System;
    using System.Reflection;
    using System.Xml.Serialization;
    using NorsaVex.CMM.Common;
    using NorsaVex.CMM.Output;
    using NorsaVex.CMM.Values;

    /// <summary>
    /// Where an output block sends its values: the system output block and the node key there.
    /// </summary>
    public class KOutputItem
    {
        [XmlElement]
        public int SystemOutputBlockID;

        [XmlElement]
        public string OutputAddress;
    }

    /// <summary>
    /// Last block of a sequence: sends each new value of its input register, addressed to the
    /// measurement's node key and marked with its value type, to a system output block. A valid
    /// alarm is sent as its changes: one alarm value for each level that was set (+) or cleared
    /// (-) since the last alarm.
    /// </summary>
    public class KValueOutputBlock : KBaseProcessingBlock
    {
        private static readonly EAlarmLevel[] Levels = { EAlarmLevel.DangerHigh, EAlarmLevel.AlertHigh, EAlarmLevel.AlertLow, EAlarmLevel.DangerLow };

        [XmlElement("OutputItem")]
        public KOutputItem OutputItem;

        /// <summary>The value type as the setup writes it (e.g. "RMS", "cpb 6%", "ms").</summary>
        [XmlElement("ValueType")]
        public string ValueTypeText;

        [XmlIgnore]
        public EValueType ValueType;

        protected KBaseOutputBlock OutputBlock;

        private EAlarmLevel lastLevel = EAlarmLevel.None;

        public override bool Configure(ILoggable owner)
        {
            if (!base.Configure(owner))
            {
                return false;
            }
            if ((Inputs.Count != 1) || (OutputItem == null))
            {
                return EndConfigure("input count is invalid or OutputItem is missing.");
            }
            OutputBlock = (MachineMonitor.SystemOutputs == null) ? null : MachineMonitor.SystemOutputs.OutputBlockByID(OutputItem.SystemOutputBlockID);
            if (OutputBlock == null)
            {
                return EndConfigure(string.Format("SystemOutputBlock {0} not found.", OutputItem.SystemOutputBlockID));
            }
            ValueType = ParseValueType(ValueTypeText);
            return EndConfigure(true);
        }

        public override bool Activate(KTimestamp activateTime)
        {
            lastLevel = EAlarmLevel.None;
            return base.Activate(activateTime);
        }

        /// <summary>The EValueType whose XML name is text; none when there is no such type.</summary>
        public static EValueType ParseValueType(string text)
        {
            foreach (FieldInfo field in typeof(EValueType).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                var attr = Attribute.GetCustomAttribute(field, typeof(XmlEnumAttribute)) as XmlEnumAttribute;
                if ((attr != null) && (attr.Name == text))
                {
                    return (EValueType)field.GetValue(null);
                }
            }
            return EValueType.none;
        }

        public override bool Calculate(EProcessingState State)
        {
            if (!base.Calculate(State))
            {
                return false;
            }
            KMeasurementValue value = MachineMonitor.ValueRegisters[Inputs[0].ValueRegisterID].MeasurementValue;
            KAlarmValue alarm = value as KAlarmValue;
            if ((alarm == null) || (alarm.ValueState != EValueState.Valid))
            {
                Send((KMeasurementValue)value.Clone());
                return true;
            }
            EAlarmLevel newLevel = alarm.AlarmLevel & EAlarmLevel.All;
            foreach (EAlarmLevel level in Levels)
            {
                bool wasSet = lastLevel.Contains(level);
                bool isSet = newLevel.Contains(level);
                if (wasSet != isSet)
                {
                    KAlarmValue change = (KAlarmValue)alarm.Clone();
                    change.AlarmLevel = level;
                    change.AlarmChange = isSet ? EAlarmChange.Set : EAlarmChange.Clear;
                    Send(change);
                }
            }
            lastLevel = newLevel;
            return true;
        }

        /// <summary>Addresses value and puts it into the output block's FIFO.</summary>
        protected void Send(KMeasurementValue value)
        {
            value.OutputAddress = OutputItem.OutputAddress;
            if (ValueType != EValueType.none)
            {
                value.ValueType = ValueType;
            }
            Logger.DebugFormat("Value to output {0}: {1}", OutputBlock.ID, value.DumpString());
            OutputBlock.FIFO.PutValue(value);
        }

        [XmlIgnore]
        public override string LoggerPrefix
        {
            get { return "VOB"; }
        }
    }

    /// <summary>
    /// Output block of an alarm register: sends the alarm's changes like a value output block.
    /// </summary>
    public class KAlarmOutputBlock : KValueOutputBlock
    {
        [XmlIgnore]
        public override string LoggerPrefix
        {
            get { return "AOB"; }
        }
    }
}
