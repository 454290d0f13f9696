/*
 * Groups processing sequences and an optional sequencer into an application bound to one
 * machine-state index, plus a list that drives all applications of a given state. Configure links
 * the children back to the application and picks the request-count table for its state before
 * configuring them. Activate, Execute and Deactivate are forwarded to the processing sequence list
 * and the sequencer. The list methods filter by MachineStateIndex and by the Active flag, so a
 * state's applications are activated once and only executed or deactivated while active;
 * StartMoDRequest fans out through the list to each application's sequencer.
 */
using System.Xml.Serialization;
using System.Collections;

using NorsaVex.CMM.Values;
using NorsaVex.CMM.Common;
using NorsaVex.CMM.Processing;

namespace NorsaVex.CMM.Monitoring
{
    public class KMachineApplication : CmmBaseBlock
    {
        /// <summary>
        /// Optional; when null the application only runs its processing sequences and ignores
        /// StartMoDRequest calls.
        /// </summary>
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
        /// Per-timer-interval counts added to by the sequencer's Configure; only assigned when a
        /// Sequencer exists.
        /// </summary>
        [XmlIgnore]
        public Hashtable RequestCounts;

        public void MachineApplication()
        {
        }

        public override bool Configure(ILoggable owner)
        {
            if (!base.Configure(owner)) return false;

            bool result = true;

            ProcessingSequenceList.MachineApplication = this;
            // &= lets the sequencer still be configured when the sequences fail; the result is
            // false if either fails.
            result &= ProcessingSequenceList.Configure(this);
            
            if (Sequencer!=null)
            {
                // Sequencer.Configure reads MachineApplication.RequestCounts and
                // MachineApplication.MachineMonitor, so the back reference and RequestCounts must
                // both be set before the call below.
                Sequencer.MachineApplication = this;
                // When CmmApplication.AllRequestCounts has a table at this state index, that
                // Hashtable object is reused, so the sequencers of all applications in the same
                // state add into one table; otherwise a private empty table is used. E.g. with 3
                // tables and MachineStateIndex 5, a new Hashtable is created.
                if (CmmApplication.AllRequestCounts.Count > MachineStateIndex)
                    RequestCounts = (Hashtable)CmmApplication.AllRequestCounts[MachineStateIndex];
                else
                    RequestCounts = new Hashtable();
                result &= Sequencer.Configure(this);
            }

            return EndConfigure(result);
        }

        public override bool Activate(KTimestamp activateTime)
        {
            if (!base.Activate(activateTime)) return false;

            ProcessingSequenceList.Activate(activateTime);

            if (Sequencer != null)
                Sequencer.Activate(activateTime);

            return true;
        }

        public virtual void Execute ()
        {
            ProcessingSequenceList.Execute();
        }

        /// <summary>
        /// The sequencer is stopped before the sequences, the reverse of Activate's order;
        /// base.Deactivate is not called and Active is cleared here.
        /// </summary>
        public override void Deactivate(KTimestamp deactivateTime)
        {
            if (Sequencer != null) Sequencer.Deactivate(deactivateTime);
            ProcessingSequenceList.Deactivate(deactivateTime);
            Active = false;
        }

        [XmlIgnore]
        public override string LoggerPrefix
        {
            get { return "MA"; }
        }

        [XmlIgnore]
        public override int LoggerIndex
        {
            get { return ID; }
        }

        internal void StartMoDRequest(int inputBlockID)
        {
            // Requests are dropped while the application is inactive or has no sequencer.
            if (!Active || Sequencer == null) return;

            Sequencer.StartMoDRequest(inputBlockID);
        }
    }   // MachineApplication

    public class KMachineApplicationList : CollectionBase
    {
        public KMachineMonitor MachineMonitor;

        public virtual KMachineApplication this[int index]
        {
            get
            {
                return (KMachineApplication)(List[index]);
            }
        }

        public virtual int Add(KMachineApplication kma)
        {
            return List.Add(kma);
        }

        /// <summary>
        /// Linear search returning the first match in list order, or null when no application has
        /// the ID.
        /// </summary>
        public virtual KMachineApplication ApplicationByID(int ID)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].ID == ID) return this[i];
            }

            return null;
        }

        /// <summary>
        /// Every application is configured even after an earlier failure; the result is false if
        /// any failed.
        /// </summary>
        public virtual bool Configure(ILoggable owner)
        {
            bool result = true;

            foreach (KMachineApplication kma in this)
            {
                result &= kma.Configure(owner);
            }

            return result;
        }

        /// <summary>
        /// Only applications of the given state that are not yet active are activated, so repeating
        /// the call for the same state does not restart them; the result is true when nothing
        /// needed activating.
        /// </summary>
        public bool Activate(KTimestamp activateTime, int machineState)
        {
            bool result = true;

            foreach (KMachineApplication kma in this)
            {
                /* Activate if that is the one for the current machine state and
                 * it's not already active. */
                if ((machineState == kma.MachineStateIndex) && !kma.Active)
                    result &= kma.Activate(activateTime);
            }

            return result;
        }

        public void Execute(int machineState)
        {
            foreach (KMachineApplication kma in this)
            {
                if ((machineState == kma.MachineStateIndex) && kma.Active)
                    kma.Execute();
            }
        }

        public void Deactivate(KTimestamp deactivateTime, int machineState)
        {
            foreach (KMachineApplication kma in this)
            {
                if ((machineState == kma.MachineStateIndex) && kma.Active)
                    kma.Deactivate(deactivateTime);
            }
        }

        internal void StartMoDRequest(int inputBlockID)
        {
                // Forwarded to every application; each one filters by its own Active flag and
                // sequencer.
                foreach (KMachineApplication a in this)
                    a.StartMoDRequest(inputBlockID);
        }
    }   // MachineApplicationList
}
