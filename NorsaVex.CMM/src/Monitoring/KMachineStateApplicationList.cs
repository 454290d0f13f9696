/*
 * Collection of machine state applications that configures each one with the list's MachineMonitor
 * and broadcasts StartMoDRequest calls to all of them.
 */
using System.Collections;
using NorsaVex.CMM.Common;

namespace NorsaVex.CMM.Monitoring
{
    public class KMachineStateApplicationList : CollectionBase
    {
        public KMachineMonitor MachineMonitor;

        public bool AlwaysActivated;

        public virtual KMachineStateApplication this[int index]
        {
            get { return (KMachineStateApplication)List[index]; }
        }

        public virtual int Add(KMachineStateApplication kma)
        {
            return List.Add(kma); 
        }

        public virtual KMachineStateApplication ApplicationByID(int ID)
        {
            // Linear search that returns the first application with a matching ID, or null when
            // none matches.
            for (int i = 0; i < Count; i++)
            {
                if (this[i].ID == ID)
                {
                    return this[i];
                }
            }

            return null;
        }

        public virtual bool Configure(ILoggable owner)
        {
            bool confValue = true;

            foreach(KMachineStateApplication kma in this)
            {
                kma.MachineMonitor = MachineMonitor;
                // Every entry is configured even after one fails; the result is true only if all
                // succeed.
                confValue &= kma.Configure(owner);
            }

            return confValue;
        }

        internal void StartMoDRequest(int inputBlockID)
        {
             // Each application decides for itself whether to forward, based on its Active flag
             // and its sequencer.
             foreach (var item in this)
	        {
                ((KMachineStateApplication)item).StartMoDRequest(inputBlockID);
	        }
        }
    }
}
