/*
 * Holds a sequencer's requests in order, linking each to the list on Add, and passes Configure,
 * Activate and Deactivate on to every element.
 */
using System;
using System.Collections;
using System.Xml.Serialization;
using NorsaVex.CMM.Common;
using NorsaVex.CMM.Input.CmmInputBlock;

namespace NorsaVex.CMM.Monitoring
{
    public class KSeqRequestList : CollectionBase
    {
        public virtual KSeqRequest this[int index]
        {
            get{
                return (KSeqRequest)List[index];
            }
        }

        public int IndexOf(KSeqRequest sr)
        {
            return List.IndexOf(sr);
        }

        public virtual int Add(KSeqRequest sr)
        {
            sr.ParentList = this;
            return List.Add(sr);
        }

        public KSeqRequest FirstRequest
        {
            get {
                if (Count > 0)
                    return this[0];
                else
                    return null;
            }
        }
        /// <summary>
        /// On an empty list IndexOf gives -1, which equals Count - 1, so any request counts as
        /// last.
        /// </summary>
        public bool IsLastRequest(KSeqRequest req)
        {
            if (IndexOf(req) == Count - 1)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Cycles through the requests: null or the last one gives the first; a request not in the
        /// list gives index -1 + 1, also the first; an empty list gives null.
        /// </summary>
        public KSeqRequest GetNextRequest(KSeqRequest ActRequest)
        {
            if (ActRequest == null)
                return FirstRequest;
            int idx = IndexOf(ActRequest);
            if (idx < Count - 1)
                return this[idx + 1];
            else
                return FirstRequest;
        }

        #region Initialization
        public bool Configure(ILoggable owner)
        {
            if (Count == 0)
                return true;
            bool res = true;
            foreach (KSeqRequest sr in this)
            {
                // The &= operator doesn't short-circuit, so every request is configured even after
                // one fails, and the result is true only if all succeed.
                res &= sr.Configure(owner);
            }
            return res;
        }
        public bool Activate(KTimestamp activateTime)
        {
            if (Count == 0)
                return true;
            bool res = true;
            foreach (KSeqRequest sr in this)
            {
                res &= sr.Activate(activateTime);
            }
            return res;
        }
        public void Deactivate(KTimestamp deactivateTime)
        {
            foreach (KSeqRequest sr in this)
            {
                sr.Deactivate(deactivateTime);
            }
        }
        #endregion
    }
}
