/*
 * Serves the latest single measurement of each tree node. LastMeasurementProvider reads a Point
 * from DataCache under a Point-typed key for its node. While any handler listens to Changed, the
 * provider keeps the node registered with the shared LastMeasurementServer. That server reference
 * counts registered keys, builds a GetLastMeasurementSet for them and writes each returned Point
 * into the cache, where subscribed providers pick it up. Push asks only for keys with no cached
 * point yet, and ForceUpdate fetches a single key directly.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Diagnostics;
using log4net;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.ServerCommunication;
using NorsaVex.Compass.PlotServer;

namespace NorsaVex.Compass.DataModel
{
    public class LastMeasurementProvider : ProviderBase
    {
        public LastMeasurementProvider(ITreeElement treeElement)
        {
            nodeKey = ((TreeElement)treeElement).key.ToString();
            cacheKey = new CacheKey(typeof(Point), nodeKey);
         }

        /// <summary>
        /// Takes a plot key string directly, for callers without a tree element. The cache key is
        /// built the same way as in the other constructor.
        /// </summary>
        public LastMeasurementProvider(string key)
        {
            nodeKey = key;
            cacheKey = new CacheKey(typeof(Point), nodeKey);
        }

        public static void PushAll()
        {
            CompassData.GetCompassData().Tree.lastMeasurementServer.Push();
        }
        /// <summary>
        /// Returns MeasurementValue.InvalidValue until a point for this key is cached.
        /// </summary>
        public virtual MeasurementValue Value
        {
            get
            {
                Point point = DataCache.Get(cacheKey) as Point;
                if (point != null)
                    return new MeasurementValue(point.pVal);
                return MeasurementValue.InvalidValue;
            }
        }
        /// <summary>
        /// Falls back to the Unix epoch when no point is cached, the same fallback
        /// LastMeasTimeProvider uses.
        /// </summary>
        public DateTime TimeValue
        {
            get
            {
                Point point = DataCache.Get(cacheKey) as Point;
                if (point != null)
                    return UnixTime.ToDateTime(point.pTime);
                return UnixTime.ToDateTime(0);
            }
        }

        /// <summary>
        /// Each added handler raises the key's reference count on the server and each removed one
        /// lowers it, so the key stays polled while any handler is attached.
        /// </summary>
        protected override event System.EventHandler Changed
        {
            add
            {
                changed += value;
                CompassData.GetCompassData().Tree.lastMeasurementServer.RegisterUpdate(nodeKey);
            DataCache.Subscribe(cacheKey, new DelegateForCacheKey(this.Updated));
            }
            remove
            {
                changed -= value;
                CompassData.GetCompassData().Tree.lastMeasurementServer.UnregisterUpdate(nodeKey);
                DataCache.Unsubscribe(cacheKey, new DelegateForCacheKey(this.Updated));
            }
        }

        public override bool IsLoaded
        {
            get
            {
                return DataCache.Get(cacheKey) is Point;
            }
        }
    }
    
    public class LastMeasurementServer : Poller, IUpdateServer
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(LastMeasurementServer));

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
        /// Maps each registered key to its KeyContainer. Its sorted order fixes the order of the
        /// keys in each request.
        /// </summary>
        private SortedList keyList = new SortedList();

        public LastMeasurementServer(int firstDelay, int periodicDelay):base (firstDelay, periodicDelay)
        {
        }

        /// <summary>
        /// Requests one key whether or not it is registered or cached. The reply goes through
        /// HandleResult like any other.
        /// </summary>
        public void ForceUpdate(string queryKey)
        {
            GetLastMeasurementSet getMethod = new GetLastMeasurementSet(new string[] { queryKey });
            getMethod.FinishedEvent += new Request.DelegateForRequest(HandleResult);
            getMethod.RequestService = DataModelSubsystem.WebRequestService;
            getMethod.BeginAsync();
        }

		public void Push() //if no name specified - push all names
        {
            // Sends only keys without a cached Point, so Push fills gaps but does not refresh
            // values already present.
            ArrayList names = getNewQueryKeysOnly();
            if (names.Count > 0)
            {
                GetLastMeasurementSet getMethod = new GetLastMeasurementSet(names.ToArray(typeof(string)) as string[]);
                getMethod.FinishedEvent += new Request.DelegateForRequest(HandleResult);
                getMethod.RequestService = DataModelSubsystem.WebRequestService;
                getMethod.BeginAsync();
            }
        }

        public void RegisterUpdate(string key)
        {
            if (keyList.ContainsKey(key))
                (keyList[key] as KeyContainer).referenceCount++;
            else
                keyList[key] = new KeyContainer(key);
        }

		/// <summary>
		/// An unknown key is ignored. A key leaves the request set only when its count reaches 0.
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

        /// <summary>
        /// Sends every registered key, whether or not it is cached.
        /// </summary>
        protected override Request CreateRequest()
        {
            string[] queryKeys = getQueryKeys();
            if (queryKeys.Length > 0) //do not send empty requests
                 return new GetLastMeasurementSet(queryKeys) { RequestService = DataModelSubsystem.WebRequestService };
            else
                return null;
        }

		protected override void HandleResult(Request request)
        {
            GetLastMeasurementSet getMethod = request as GetLastMeasurementSet;
            Point[] points = null;
            // A failed request only logs, and earlier cached points stay in place.
            if (getMethod.FinishedResult != Request.FinishedResults.OK)
            {
                log.Warn("No last measurements recieved");
                return; //request failed
            }
            points = getMethod.GetResults();
            log.Info("Got " + points.Length + " measurements");
            int index = 0;
            foreach (Point point in points)
            {
                log.Debug("Key: " + getMethod.Keys[index] + " Value:" + point.pVal + " Time:" + point.pTime);
                // The cache key uses each point's runtime type, so it matches the providers'
                // typeof(Point) key when the server returns plain Point objects. Points pair with
                // keys by position.
                DataCache.Insert(new CacheKey(point.GetType(), getMethod.Keys[index]), point);
                index++;
            }
        }

        private string[] getQueryKeys()
        {
            string[] result = new string[keyList.Count];
            int index = 0;
            foreach (KeyContainer container in keyList.Values)
            {
                result[index] = container.key;
                index++;
            }
            return result;
        }

        /// <summary>
        /// Checks each registered key against the cache, in the list's sorted order. An empty
        /// result means Push sends nothing.
        /// </summary>
        private ArrayList getNewQueryKeysOnly()
        {
            ArrayList result = new ArrayList();
            foreach (KeyContainer keyContainer in keyList.Values)
                if (!DataCache.Contains(new CacheKey(typeof(Point), keyContainer.key)))
                    result.Add(keyContainer.key);
            return result;
        }
    }
}
