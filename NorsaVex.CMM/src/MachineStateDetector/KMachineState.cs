/*
 * Describes one machine state loaded from XML: a positive numeric ID, an alias, and a mixed array
 * of logical, physical and machine-state limit inputs. Configure wires every limit to the base
 * block's MachineMonitor and fails if the monitor is missing or any limit fails. CheckWithinLimits
 * reports a match only when the block is configured and every limit passes, and treats a missing
 * limit array as no constraint.
 */
using System.Xml.Serialization;
using NorsaVex.CMM.Common;
using NorsaVex.CMM.Input;
using NorsaVex.CMM.MachineStateDetector;
using NorsaVex.CMM.Values;

namespace NorsaVex.CMM.MachineStateDetector
{
    [XmlRoot("MachineState", Namespace = "", IsNullable = false)]
    public class KMachineState : CmmBaseBlock
    {
        private int machineState = 0;

        [XmlAttribute("ID")]
        public int MachineState
        {
            get
            {
                return machineState;
            }

            set
            {
                // Writes of zero or negative IDs are silently dropped and the field keeps its
                // previous value; e.g. deserializing ID="0" leaves MachineState at its default 0.
                if (value > 0) // zero is reserved
                    machineState = value;
            }
        }

        [XmlElement("Alias")]
        public string MachineStateName;

        /// <summary>
        /// The element name picks the concrete subclass during deserialization, so limits of the
        /// three kinds can be interleaved in one array in document order.
        /// </summary>
        [XmlElement("LogicalLimit", typeof(KLogicalLimit))]
        [XmlElement("PhysicalLimit", typeof(KPhysicalLimit))]
        [XmlElement("MachineStateLimit", typeof(KMachineStateLimit))]
        public KMachineStateInput[] InputLimits;

        public override bool Configure(ILoggable owner)
        {
            if (!base.Configure(owner)) return false;
                        
            if (MachineMonitor == null) 
                Configured = false;
            
            if (InputLimits != null)
            {
                // &= keeps the loop going after a failure, so every limit is still configured, but
                // one false leaves Configured false.
                for (int i = 0; i < InputLimits.Length; i++)
                   Configured &= InputLimits[i].Configure(MachineMonitor);
            }

            return Configured;
        }

        public bool CheckWithinLimits() 
        {
            if (!Configured) return false;

            if (InputLimits != null)
            {
                // Limits are checked in array order and the check stops at the first one outside
                // its range.
                for (long i = 0; i < InputLimits.Length; i++)
                    if (!InputLimits[i].CheckWithinLimits()) return false;
            }

            return true;
        }
    }
}
