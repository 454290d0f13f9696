/*
 * Polls the server for the most recent spectrum of each registered key and caches it under a
 * Spectrum-typed cache key. As in the other pollers, keys are reference counted in a sorted list.
 * CreateRequest builds one KeyAndKind per key, choosing the DUT kind where the tree element says
 * so, and sends them all as one GetLastEventsSet. HandleResult matches each returned plot to its
 * query by position and stores only the last entry of its spectrum list. Push sends the same
 * request outside the polling schedule.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using log4net;
using NorsaVex.Compass.ServerCommunication;
using NorsaVex.Compass.PlotServer;

namespace NorsaVex.Compass.DataModel
{
    public class LastSpectrumServer : Poller
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(LastSpectrumServer));
        private class KeyContainer
        {
            public string key;
            public int referenceCount = 1; //at first creation only one needs this key
            public KeyContainer(string key)
            {
                this.key = key;
            }
        }
        /// <summary>
        /// Maps each key to its KeyContainer. The sorted order fixes the order of the queries and
        /// so the position each returned plot is matched by.
        /// </summary>
        private SortedList keyList = new SortedList();
        public LastSpectrumServer(int firstDelay, int periodicDelay)
            : base(firstDelay, periodicDelay)
        {
        }

        /// <summary>
        /// Does nothing when no key is registered, because CreateRequest then returns null.
        /// </summary>
        public void Push() //if no name specified - push all names
        {
            Request request = CreateRequest(); //create request for all names (keys + period)
            if (request != null)
            {
                request.FinishedEvent += new Request.DelegateForRequest(HandleResult);
                request.BeginAsync();
            }
        }

        /// <summary>
        /// A repeated key only raises its count, so it is still sent once per request.
        /// </summary>
        public void RegisterUpdate(string key)
        {
            if (keyList.ContainsKey(key))
                (keyList[key] as KeyContainer).referenceCount++;
            else
                keyList[key] = new KeyContainer(key);
        }

        /// <summary>
        /// An unknown key finds no container and is ignored. A key is dropped only when its count
        /// reaches 0.
        /// </summary>
        public void UnregisterUpdate(string key)
        {
            KeyContainer container = keyList[key] as KeyContainer;
            if (container != null)
            {
                container.referenceCount--;
                if (container.referenceCount == 0)
                    keyList.Remove(key);
            }
        }
        protected override Request CreateRequest()
        {
            var queryList = new System.Collections.ArrayList();
            double stopTicks = UnixTime.FromDateTime(DateTime.Now);
            foreach (string Key in getQueryKeys()) {
                // The kind defaults to SOAPARRAY. It switches to SOAPDUT only for a loaded element
                // with a valid id whose type is DUT, so a key whose element is not loaded yet is
                // queried as an array.
                eventkind kind = eventkind.SOAPARRAY;
                // A new provider is built for every key on every request.
                ViewObkectTreeElementProvider provider = new ViewObkectTreeElementProvider(Key);
                if (provider.IsLoaded && provider.element.IdValid && provider.element.Id.Measurement.Type.IsDut)
                    kind = eventkind.SOAPDUT;
                KeyAndKind query = new KeyAndKind();
                query.kind = kind;
                query.key = Key;
                queryList.Add(query);
            }
            if (queryList.Count > 0)
            {
                KeyAndKind[] queryArray = new KeyAndKind[queryList.Count];
                for (int i = 0; i < queryArray.Length; i++)
                    queryArray[i] = queryList[i] as KeyAndKind;

                return new GetLastEventsSet(queryArray) { RequestService = DataModelSubsystem.WebRequestService };
            }
            return null;
        }


        /// <summary>
        /// A failed request only logs, and previously cached spectra stay in place.
        /// </summary>
        protected override void HandleResult(Request request)
        {
            PlotAllUnion[] plots = null;
            GetLastEventsSet getMethod = request as GetLastEventsSet;
            if (getMethod.FinishedResult != Request.FinishedResults.OK)
            {
                log.Warn("No spectra recieved");
                return; //request failed
            }
            plots = getMethod.GetResults();
            log.Info("Got " + plots.Length + " spectra");
            int index = 0;
            foreach (PlotAllUnion plot in plots)
            {
                // Plots with no spectrum info or an empty list leave the cache alone, but index
                // still advances so later plots stay paired with their keys. For example, a list
                // of 3 spectra stores element 2.
                if (plot.specInfo != null)
                    if (plot.specInfo.Speclist.Length > 0)
                        DataCache.Insert(new CacheKey(typeof(Spectrum), getMethod.KeysEx[index].key),
                            plot.specInfo.Speclist[plot.specInfo.Speclist.Length - 1]); //last spectrum
                index++;
            }
        }

        private string[] getQueryKeys()
        {
            string[] keys = new string[keyList.Count];
            int index = 0;
            foreach (KeyContainer container in keyList.Values) {
                keys[index] = container.key;
                index++;
            }
            return keys;
        }
    }
}
