/*
 * Holds value registers keyed by register ID, each keeping the latest measurement value, whether
 * the last write changed it, and the kind of source it came from. Configure creates one register
 * per ID-table entry, marking those fed by sample or generator blocks Normal and the rest Primary;
 * the indexer creates further Normal registers on first access. PrimariesFilled reports whether
 * every Primary register has left the Void state and logs the empty inputs per device until it
 * first succeeds. SetUnchanged clears the change flags between execution passes.
 */
using System;
using System.Collections;
using System.Text;
using System.Xml.Serialization;
using NorsaVex.CMM.Values;
using NorsaVex.CMM.Common;
using NorsaVex.CMM.Input;
using NorsaVex.CMM.Input.CmmInputBlock;

namespace NorsaVex.CMM.Monitoring
{
    public enum ERegisterKind
    { 
        Primary,
        Normal,
        /// <summary>
        /// Register with speed value [RPM]
        /// </summary>
        Speed
    }

    public class KValueRegister
    {
        private KLogger Logger = KLogger.DefaultLogger;

        /// <summary>
        /// Starts as an empty value, so MeasurementValue never returns null.
        /// </summary>
        private KMeasurementValue _MeasurementValue = new KMeasurementValue();

        public KValueRegister()
        {
            Kind = ERegisterKind.Normal;
            Logger = KLogger.GetLogger(this, "ValueRegister");
        }

        public KValueRegister(ERegisterKind kind) : this()
        {
            this.Kind = kind;
        }

        public KValueRegister(ERegisterKind kind, int inputId) : this(kind)
        {
            this.InputId = inputId;
        }

        public KValueRegister(ERegisterKind kind, int inputId, int deviceId) : this(kind, inputId)
        {
            this.DeviceId = deviceId;
        }

        public ERegisterKind Kind { get; set; }

        public int InputId { get; set; }

        public int DeviceId { get; set; }

        public KMeasurementValue MeasurementValue
        {
            get 
            { 
                return _MeasurementValue; 
            }

            // Null is logged and replaced by a new empty value. Changed is recomputed on every
            // write by comparing with the previous value, so writing an equal value resets it to
            // false even if an earlier write in the same pass set it.
            set
            {
                KMeasurementValue old = MeasurementValue;

                if (value != null)
                    _MeasurementValue = value;
                else
                {
                    Logger.Error("ValueRegister received null as new value. Replaced by empty value.");              
                    _MeasurementValue = new KMeasurementValue();                
                }

                Changed = (_MeasurementValue.CompareTo(old) != 0);
            }
        }

        public bool Changed { get; set; }
    }

    public class KValueRegisterList : Hashtable, ILoggable
    {
        public KIDTable IDTable;
        public InputBlockList SystemInputs;

        protected bool Configured = false;
        /// <summary>
        /// Once set, PrimariesFilled returns true at once without checking the registers again.
        /// </summary>
        private bool allInputsFilled = false;

        protected virtual KValueRegister Add(int key)
        {
            return Add(key, ERegisterKind.Normal);
        }

        /// <summary>
        /// Hashtable.Add throws ArgumentException if the key already exists, so a register ID
        /// repeated in the ID table makes Configure throw.
        /// </summary>
        protected virtual KValueRegister Add(int key, ERegisterKind kind)
        {
            KValueRegister kvr = new KValueRegister(kind);
            Add(key, kvr);
            return kvr;
        }

        protected virtual KValueRegister Add(int key, ERegisterKind kind, int inputID, int deviceID)
        {
            KValueRegister kvr = new KValueRegister(kind, inputID, deviceID);
            Add(key, kvr);
            return kvr;
        }

        protected virtual KValueRegister Add(int key, ERegisterKind kind, int inputID)
        {
            KValueRegister kvr = new KValueRegister(kind, inputID);
            Add(key, kvr);
            return kvr;
        }

        public bool Configure(ILoggable owner)
        {
            if (Configured)
            {
                Logger.Warn("Duplicate call to Configure(). Ignored.");
                return true;
            }

            Owner = owner;
            Logger = KLogger.GetLogger(this);

            // Without the ID table or the input list, configuration fails and Configured stays
            // false, so a later call tries again.
            if ((IDTable == null) || (SystemInputs == null)) return false;

            bool result = true;

            if (IDTable.IDItem != null)
            {
                foreach (KIDItem item in IDTable.IDItem)
                {
                    int idInput = item.BlockID;
                    int idVreg = item.RegisterID;

                    ERegisterKind kind = ERegisterKind.Primary;
                    BaseInputBlock ibl = SystemInputs.InputBlockByID(idInput);
                    if (ibl != null)
                    {
                        // Registers fed by sample or generator blocks are Normal and not waited
                        // for by PrimariesFilled; every other input block found gives a Primary
                        // register.
                        if ((ibl is SampleInputBlock) || (ibl is GeneratorBlock))
                            kind = ERegisterKind.Normal;

                        Add(idVreg, kind, idInput, ibl.DeviceID);
                    }
                    else
                    {
                        // A missing input block creates no register and fails configuration, but
                        // the remaining entries are still processed.
                        Logger.ErrorFormat("SystemInputBlock {0} for ValueRegister {1} not found.", idInput, idVreg);
                        result = false;
                    }                    
                }
            }

            Configured = result;
            return result;
        }

        public virtual KValueRegister this[int ID]
        {
            get
            {
                KValueRegister vreg;

                if (ContainsKey(ID))
                {
                    vreg = (KValueRegister)base[ID];
                }
                else
                {
                    // Reading an unknown ID adds a Normal register with InputId and DeviceId 0, so
                    // the getter never returns null and a lookup can grow the table.
                    vreg = Add(ID);
                }

                return vreg;
            }
        }

        public void SetUnchanged()
        {
            // The indexer finds every existing key here, so no register is added while Keys is
            // enumerated.
            foreach (int id in Keys)
                this[id].Changed = false;
        }

        public bool PrimariesFilled()
        {
            if (allInputsFilled == true) return true;

            bool result = true;

            Hashtable devices = new Hashtable();

            foreach (int key in Keys)
            {
                KValueRegister reg = (KValueRegister)this[key];

                if ((reg.Kind == ERegisterKind.Primary) &&
                    (reg.MeasurementValue.ValueState == EValueState.Void))
                {
                    // Only registers with both IDs set are named in the log; any other Void
                    // primary still makes the result false without being listed.
                    if ((reg.InputId != 0) && (reg.DeviceId != 0))
                    {
                        if (!devices.ContainsKey(reg.DeviceId)) 
                            devices.Add(reg.DeviceId, new ArrayList());

                        ((ArrayList)devices[reg.DeviceId]).Add(reg.InputId);
                    }

                    result = false;
        }
            }

            if (result == true)
            {
                Logger.Info("All value registers are filled now.");
                allInputsFilled = true;
            }
            else
            {
                // One Info line per device, with inputs sorted: e.g. empty inputs 7 and 3 are
                // logged as " 3, 7," after the device alias; a device unknown to the descriptors
                // logs an empty line.
                foreach (int deviceID in devices.Keys)
                {
                    StringBuilder sb = new StringBuilder();

                    DeviceDescriptor d = CmmApplication.Instance.DeviceDescriptors.GetDeviceByID(deviceID);
                    if (d != null)
                    {
                        sb.AppendFormat("Empty value registers in '{0}': ", d.Alias);

                        ArrayList inputs = (ArrayList)devices[d.ID];
                        inputs.Sort();
                        for (int i = 0; i < inputs.Count; i++)
                        {
                            sb.AppendFormat(" {0},", inputs[i]);
                        }
                    }
                    Logger.Info(sb.ToString());
                }
            }

            return result;
        }

        #region Logging

        private KLogger _Logger = KLogger.DefaultLogger;

        [XmlIgnore]
        public KLogger Logger
        {
            get
            {
                return _Logger;
            }
            private set
            {
                _Logger = (value != null) ? value : KLogger.DefaultLogger;
            }
        }

        [XmlIgnore]
        public ILoggable Owner { get; private set; }

        [XmlIgnore]
        public virtual string LoggerPrefix
        {
            get { return "VRL"; }
        }

        [XmlIgnore]
        public virtual int LoggerIndex
        {
            get { return -1; }
        }

        #endregion
    }
}
