/*
 * Polls the server for the current machine state of each database its connector lists, and
 * publishes each successful answer as a list of CurMachineState objects. CreateRequest builds a
 * GetMachineState request from keys of the form server/database. HandleResult keeps the latest
 * result and raises the update, and GetResults hands that kept list out. RegisterUpdate and
 * UnregisterUpdate keep a reference count per key in a hashtable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NorsaVex.Compass.DataCollector.DataCollector.Requests;
using NorsaVex.Compass.WebServiceDef.LogViewService;
using NorsaVex.Compass.WebServiceDef.UserService;
using log4net;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.ServerCommunication;

namespace NorsaVex.Compass.DataCollector.DataCollector.Servers
{
    public class MachineStateServer : Poller
    {

        /// <summary>
        /// Pairs a key with the number of registrations still holding it; a new container starts at
        /// one because it is created by the first registration.
        /// </summary>
        class KeyContainer
        {
            public string key;
            public int referenceCount = 1;

            public KeyContainer(string keyP)
            {
                key = keyP;
            }
        }
        static readonly ILog log = LogManager.GetLogger(typeof(MachineStateServer));
        List<CurMachineState> resultList;

        /// <summary>
        /// Maps each registered key string to its KeyContainer; an entry stays only while its count
        /// is above zero.
        /// </summary>
        readonly Hashtable keyList = new Hashtable();


        public MachineStateServer(int firstDelay, int periodicDelay, string server)
            : base(firstDelay, periodicDelay, server)
        {
            
        }

        public void RegisterUpdate(string key)
        {
            if (keyList.ContainsKey(key))
                (keyList[key] as KeyContainer).referenceCount++;
            else
                keyList[key] = new KeyContainer(key);
        }

        /// <summary>
        /// Unregistering a key that was never registered does nothing, since the Hashtable indexer
        /// yields null for a missing key. Example: two registrations of a key take its count to 2,
        /// and the second unregistration removes the entry.
        /// </summary>
        public void UnregisterUpdate(string key)
        {
            var res = keyList[key] as KeyContainer;
            if (res != null)
            {
                res.referenceCount--;
                if (res.referenceCount == 0)
                    keyList.Remove(key); // No more uses of this key 
            }
        }


        /// <summary>
        /// Builds one key per database of this server's connector, in the connector's order; with
        /// server "S1" and databases "A" and "B" the result is "S1/A" and "S1/B".
        /// </summary>
        string[] GetQueryKeys()
        {
            var keys = ConnectorPlugin.Instance.Connector(Server).DatabaseList;

            var res = new string[keys.Count];
            var count = 0;
            foreach (var d in keys)
            {
                res[count] = Server + "/" + d;
                count++;
            }

            return res;
        }


        protected override Request CreateRequest()
        {
            var keys = GetQueryKeys();
            // With no databases no request is built, and null is returned instead.
            return keys.Length == 0 ? null : new GetMachineState(keys, Server) {RequestService = ConnectorPlugin.WebRequestService};
        }


        protected override void HandleResult(Request request)
        {
            CurMachineState[] result;
            var request1 = (GetMachineState)request;
            // A failed poll only logs a warning, so resultList and listeners keep the previous
            // state.
            if (request1.FinishedResult == Request.FinishedResults.OK)
                result = request1.GetResults();
            else
            {
                log.Warn("MachineStates is not OK ");
                return;
            }

            log.Info("Got " + result.Length + " nodes");

            resultList = new List<CurMachineState>(result);
            // The update carries no request key; listeners get the whole list, typed as
            // CurMachineState.
            OnServerUpdate(ResultType(), null, resultList);
        }

        public override void Push()
        {
        }

        public override void Register(NodeKey key)
        {
        }


        public override void Unregister(NodeKey key)
        {
        }

        public override Type ResultType()
        {
            return typeof(CurMachineState);
        }


        /// <summary>
        /// Returns the list from the latest successful poll, or null before the first one.
        /// </summary>
        public object GetResults()
        {
            return resultList;
            
        }
    }
}
