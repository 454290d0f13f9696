namespace NorsaVex.CMM.Processing
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using NorsaVex.CMM.Common;
    using NorsaVex.CMM.Monitoring;
    using NorsaVex.CMM.Values;

    /// <summary>
    /// A connection of a processing block to a value register of its machine monitor.
    /// </summary>
    public class KPort
    {
        [XmlAttribute]
        public int RegisterID;

        /// <summary>The register the port reads or writes.</summary>
        [XmlIgnore]
        public int ValueRegisterID
        {
            get { return RegisterID; }
        }
    }

    /// <summary>
    /// An input of a formula: the register and the variable name the formula uses for it.
    /// </summary>
    public class KFormulaPort : KPort
    {
        [XmlAttribute]
        public string Alias;
    }

    /// <summary>
    /// The input or output ports of a processing block, with the register checks the blocks use.
    /// </summary>
    public class KPortList : List<KPort>
    {
        private KMachineMonitor monitor;

        public bool Configure(ILoggable owner)
        {
            monitor = CmmBaseBlock.GetMachineMonitor(owner);
            return monitor != null;
        }

        private IEnumerable<KValueRegister> Registers(KMachineMonitor machineMonitor)
        {
            if (machineMonitor == null)
            {
                yield break;
            }
            foreach (KPort port in this)
            {
                yield return machineMonitor.ValueRegisters[port.ValueRegisterID];
            }
        }

        /// <summary>True when a register of the ports got a new value in this pass.</summary>
        public bool AnyInputChanged()
        {
            foreach (KValueRegister vreg in Registers(monitor))
            {
                if (vreg.Changed)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>True when a register of the ports holds no value yet.</summary>
        public bool AnyInputUndefined(KMachineMonitor machineMonitor)
        {
            foreach (KValueRegister vreg in Registers(machineMonitor))
            {
                if (vreg.MeasurementValue.ValueState == EValueState.Undefined)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>The first value that is not valid, or null when all are.</summary>
        public KMeasurementValue GetInvalidValue(KMachineMonitor machineMonitor)
        {
            foreach (KValueRegister vreg in Registers(machineMonitor))
            {
                if (vreg.MeasurementValue.ValueState != EValueState.Valid)
                {
                    return vreg.MeasurementValue;
                }
            }
            return null;
        }

        /// <summary>The defined value with the latest timestamp, or null when there is none.</summary>
        public KMeasurementValue GetNewestValue()
        {
            KMeasurementValue newest = null;
            foreach (KValueRegister vreg in Registers(monitor))
            {
                KMeasurementValue mv = vreg.MeasurementValue;
                if (mv.ValueState == EValueState.Undefined)
                {
                    continue;
                }
                if ((newest == null) || (newest.Timestamp < mv.Timestamp))
                {
                    newest = mv;
                }
            }
            return newest;
        }
    }

    /// <summary>
    /// Base of all blocks of a processing sequence: reads its input registers and writes its
    /// output registers in the value register list of its machine monitor.
    /// </summary>
    public class KBaseProcessingBlock : CmmBaseBlock
    {
        [XmlElement("Alias")]
        public string Alias;

        [XmlArray("Inputs")]
        [XmlArrayItem("Port", typeof(KPort))]
        [XmlArrayItem("FormulaPort", typeof(KFormulaPort))]
        public KPortList Inputs = new KPortList();

        [XmlArray("Outputs")]
        [XmlArrayItem("Port", typeof(KPort))]
        public KPortList Outputs = new KPortList();

        /// <summary>Value types the block accepts; null accepts all.</summary>
        [XmlIgnore]
        public Type[] AllowedInputTypes;

        /// <summary>State passed to the next Calculate: Activate right after activation.</summary>
        private EProcessingState nextState = EProcessingState.None;

        public override bool Configure(ILoggable owner)
        {
            if (!base.Configure(owner))
            {
                return false;
            }
            if (MachineMonitor == null)
            {
                return EndConfigure("no machine monitor found.");
            }
            Inputs.Configure(this);
            Outputs.Configure(this);
            return Configured;
        }

        public override bool Activate(KTimestamp activateTime)
        {
            if (!base.Activate(activateTime))
            {
                return false;
            }
            nextState = EProcessingState.Activate;
            return true;
        }

        /// <summary>
        /// Calculates when an input changed, on the first pass after activation, and on every
        /// pass of a block without inputs.
        /// </summary>
        public virtual void Execute()
        {
            if (!Configured)
            {
                return;
            }
            if ((nextState == EProcessingState.Activate) || (Inputs.Count == 0) || Inputs.AnyInputChanged())
            {
                EProcessingState state = (nextState == EProcessingState.Activate) ? EProcessingState.Activate : EProcessingState.Execute;
                nextState = EProcessingState.Execute;
                Calculate(state);
            }
        }

        /// <summary>
        /// Base check of every calculation: configured and all inputs hold a value.
        /// </summary>
        public virtual bool Calculate(EProcessingState State)
        {
            if (!Configured)
            {
                return false;
            }
            if (Inputs.AnyInputUndefined(MachineMonitor))
            {
                Logger.Debug("InputValue is undefined.");
                return false;
            }
            return true;
        }

        /// <summary>True when every input value is of one of the AllowedInputTypes.</summary>
        public bool CheckInputsAllowed()
        {
            if (AllowedInputTypes == null)
            {
                return true;
            }
            foreach (KPort port in Inputs)
            {
                KMeasurementValue mv = MachineMonitor.ValueRegisters[port.ValueRegisterID].MeasurementValue;
                bool allowed = false;
                foreach (Type type in AllowedInputTypes)
                {
                    allowed |= type.IsInstanceOfType(mv);
                }
                if (!allowed)
                {
                    Logger.ErrorFormat("Input value of type {0} in register {1} is not allowed.", mv.GetType().Name, port.ValueRegisterID);
                    return false;
                }
            }
            return true;
        }

        /// <summary>A copy of the newest input value, or null.</summary>
        public KMeasurementValue CloneNewestInput()
        {
            KMeasurementValue newest = Inputs.GetNewestValue();
            return (newest == null) ? null : (KMeasurementValue)newest.Clone();
        }

        [XmlIgnore]
        public override string LoggerPrefix
        {
            get { return "PB"; }
        }
    }
}
