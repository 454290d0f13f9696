/*
 * Ties one machine state to a processing sequence list and an optional sequencer, and passes
 * configuration, activation, execution and deactivation down to them. Configure sets each child's
 * back-reference before configuring it and picks the request-count table for the state index.
 * Activate starts the list before the sequencer, and Deactivate stops them in reverse order.
 * StartMoDRequest calls reach the sequencer only while the application is active.
 */
using System.Xml.Serialization;
using NorsaVex.CMM.Common;
using System.Collections;
using NorsaVex.CMM.Processing;

namespace NorsaVex.CMM.Monitoring
{
    public class KMachineStateApplication : CmmBaseBlock
    {
        public KMachineMonitor MachineMonitor;

        public KSequencer Sequencer;

        [XmlArrayItem("ProcessingSequence")]
        public KProcessingSequenceList ProcessingSequenceList;

        [XmlAttribute("ID")]
        public int ID;

        [XmlAttribute("MachineState")]
        public int MachineStateIndex;

        [XmlElement("Alias")]
        public string Alias;

        [XmlAttribute("Always")]
        public bool Always;

        /// <summary>
        /// Used to hold the Request count for posible multiple installation
        /// </summary>
        [XmlIgnore]
        public Hashtable RequestCounts;

        public void MachineStateApplication()
        {
        }

        public override bool Configure(ILoggable owner)
        {
            if (!base.Configure(owner))
            {
                return false;
            }

            bool confValue = true;

            ProcessingSequenceList.MachineStateApplication = this;
            // Compound &= on bool evaluates its right side every time, so the sequencer is still
            // configured after the list fails, and the result is false if either one fails.
            confValue &= ProcessingSequenceList.Configure(this);

            if (Sequencer != null)
            {
                Sequencer.MachineStateApplication = this;
                // Reuse the table stored for this MachineStateIndex when one exists, so
                // applications with the same index share counts; otherwise a fresh, unshared table
                // is used.
                if (CmmApplication.AllRequestCounts.Count > MachineStateIndex)
                {
                    RequestCounts = (Hashtable)CmmApplication.AllRequestCounts[MachineStateIndex];	
                }
                else
                {
                    RequestCounts = new Hashtable();
                }

                confValue &= Sequencer.Configure(this);
            }

            return EndConfigure(confValue);
        }

        public override bool Activate(KTimestamp activateTime)
        {
            if (!base.Activate(activateTime))
            {
                return false;
            }   

            ProcessingSequenceList.Activate(activateTime);

            if (Sequencer != null)
            {
                Sequencer.Activate(activateTime);
            }

            return true;
        }

        /// <summary>
        /// Executes the processing chain.
        /// </summary>
        public virtual void Execute()
        {
            ProcessingSequenceList.Execute();
        }

        public override void Deactivate(KTimestamp deactivateTime)
        {
            // The sequencer stops before the list, the reverse of the order in Activate.
            if (Sequencer != null)
            {
                Sequencer.Deactivate(deactivateTime);
            }

            ProcessingSequenceList.Deactivate(deactivateTime);
            // Active is cleared here, and StartMoDRequest checks it before forwarding.
            Active = false;
        }

        /// <summary>
        /// Specifies what should be logged with the 'Logger' messages.
        /// </summary>
        [XmlIgnore]
        public override string LoggerPrefix
        {
            get { return "MSA"; }
        }

        [XmlIgnore]
        public override int LoggerIndex
        {
            get { return ID; }
        }

        internal void StartMoDRequest(int inputBlockID)
        {
            if (Active && (Sequencer != null))
            {
                Sequencer.StartMoDRequest(inputBlockID);
            }
        }
    }
}
