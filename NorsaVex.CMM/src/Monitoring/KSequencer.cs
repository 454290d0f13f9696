/*
 * Owns the requests of one machine application and forwards configure, activate, deactivate and
 * StartMoDRequest calls to them. Configure also adds up, in the application's RequestCounts table,
 * how many requests per timer interval come from sample input blocks, so MachineApplication and
 * its RequestCounts must be set before it runs.
 */
using System;
using System.Collections;
using System.Xml.Serialization;

using NorsaVex.CMM.Values;
using NorsaVex.CMM.Common;
using NorsaVex.CMM.Input;
using NorsaVex.CMM.Input.CmmInputBlock;
using NorsaVex.CMM.Processing;

namespace NorsaVex.CMM.Monitoring
{
    public class KSequencer : CmmBaseBlock
    {
        public KMachineApplication MachineApplication;

        [XmlIgnore]
        public KMachineStateApplication MachineStateApplication;

        [XmlArrayItem("Request")]
        public KSeqRequestList Requests;

        public override bool Configure(ILoggable owner)
        {
            if (!base.Configure(owner)) return false;

            // A sequencer without requests fails configuration outright, which makes its
            // application's Configure return false.
            if ((Requests == null) || (Requests.Count == 0))
            {
                Logger.Error("Configure(): No Requests configured.");
                return false;
            }

            bool result = true;
            Logger.DebugFormat("Configure(): Requests.Count={0}.", Requests.Count);

            result &= Requests.Configure(this);

            try
            {
                // Keys are boxed Int64 intervals and values Int64 counts; e.g. two sample requests
                // at interval 1000 and one at 500 add 2 and 1 to those keys, on top of counts
                // already in a shared table.
                Hashtable rc = MachineApplication.RequestCounts;
                foreach (KSeqRequest req in Requests)
                {
                    // Requests whose input block is not a SampleInputBlock, or is not found, are
                    // not counted.
                    if (MachineApplication.MachineMonitor.SystemInputs.InputBlockByID(req.InputBlockID) is SampleInputBlock)
                    {

                        Int64 interval = req.TimerInterval;
                        // The initial value 0L keeps the boxed type Int64, which the unboxing cast
                        // on the next line requires.
                        if (!rc.ContainsKey(interval))
                            rc.Add(interval, 0L);
                        rc[interval] = (Int64)rc[interval] + 1;
                    }
                }
            }
            catch (System.Exception e)
            {
                // A null application, table or input list ends counting with a logged exception
                // and a failed configuration.
                result = false;
                Logger.Error("Exception in Sequencer:Configure()", e);
            }

            return EndConfigure(result);
        }

        public override bool Activate(KTimestamp activateTime)
        {
            if (!base.Activate(activateTime))
                return false;

            return Requests.Activate(activateTime);
        }

        public override void Deactivate(KTimestamp deactivateTime)
        {
            // The base deactivation runs before the requests are stopped, the reverse of
            // Activate's order.
            base.Deactivate(deactivateTime);

            Requests.Deactivate(deactivateTime);
        }

        [XmlIgnore]
        public override string LoggerPrefix
        {
            get { return "SEQ"; }
        }

        [XmlIgnore]
        public override int LoggerIndex
        {
            get { return -1; }
        }

        /// <summary>
        /// Starts every request bound to the input block, passing true; does nothing while the
        /// sequencer is inactive.
        /// </summary>
        internal void StartMoDRequest(int inputBlockID)
        {
            if (!Active) return;

            for (int i = 0; i < Requests.Count; i++)
            {
                if (Requests[i].InputBlockID == inputBlockID)
                    Requests[i].StartRequest(true);
            }
        }
    }
}
