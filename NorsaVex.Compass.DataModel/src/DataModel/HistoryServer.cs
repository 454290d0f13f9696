/*
 * Two pollers keep the data cache filled with history curves for a set of registered keys: one
 * covers the last day, the other the last hour. Callers register and unregister keys with
 * reference counting. CreateRequest turns the current key set into one GetPlotEventsSet, with one
 * query per key and every query ending at the current time. HandleResult pairs each returned plot
 * with its query by position, wraps the plot's points as IScalarPoint values and inserts the list
 * into DataCache under a key typed HistoryOneDay or HistoryOneHour. Push sends the same request on
 * demand and routes the reply through HandleResult.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using log4net;
using NorsaVex.Compass.ServerCommunication;
using NorsaVex.Compass.PlotServer;

namespace NorsaVex.Compass.DataModel
{
    /// <summary>
    /// Fetches a 24-hour window for each registered key. The constructor delays are passed to the
    /// Poller base unchanged.
    /// </summary>
    public class LastDayServer : Poller
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(LastDayServer));
        /// <summary>
        /// Holds one registered key and the number of RegisterUpdate calls still outstanding for
        /// it, so a key shared by several users stays in the queries until the last of them
        /// unregisters.
        /// </summary>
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
        /// Adapts an aggregated CPoint to IScalarPoint. X is its time, and the Y values come from
        /// its min, max and last fields, each wrapped in a new MeasurementValue on every read.
        /// </summary>
        private struct CombinedScalarPoint : IScalarPoint
        {
            private CPoint point;

            internal CombinedScalarPoint(CPoint point)
            {
                this.point = point;
            }
            public double X { get { return point.pTime; } }
            public MeasurementValue YMin { get { return new MeasurementValue(point.pMin); } }
            public MeasurementValue YMax { get { return new MeasurementValue(point.pMax); } }
            public MeasurementValue YLast { get { return new MeasurementValue(point.pLast); } }
        }
        /// <summary>
        /// Adapts a single raw Point to IScalarPoint. Its one value is returned as min, max and
        /// last alike, so it plots as a range of zero height.
        /// </summary>
        private struct EventScalarPoint : IScalarPoint
        {
            private Point point;
            internal EventScalarPoint(Point point)
            {
                this.point = point;
            }

            public double X { get { return point.pTime; } }
            public MeasurementValue YMin { get { return new MeasurementValue(point.pVal); } }
            public MeasurementValue YMax { get { return new MeasurementValue(point.pVal); } }
            public MeasurementValue YLast { get { return new MeasurementValue(point.pVal); } }
        }
        /// <summary>
        /// Maps each registered key to its KeyContainer. Because this is a SortedList, keys come
        /// out in sorted order, which fixes the order of the queries and therefore the order the
        /// plots are matched in.
        /// </summary>
        private SortedList keyList = new SortedList();
        public LastDayServer(int firstDelay, int periodicDelay)
            : base(firstDelay, periodicDelay)
        {
        }

        /// <summary>
        /// Builds and sends a request outside the polling schedule. With no keys registered,
        /// CreateRequest returns null and nothing is sent.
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
        /// The first registration of a key creates a container with count 1, and each further
        /// registration adds 1. For example, two calls for the same key leave a count of 2, so
        /// after one UnregisterUpdate the key is still queried.
        /// </summary>
        public void RegisterUpdate(string key)
        {
            if (keyList.ContainsKey(key))
                (keyList[key] as KeyContainer).referenceCount++;
            else
                keyList[key] = new KeyContainer(key);
        }

        /// <summary>
        /// The non-generic SortedList indexer returns null for a key it does not hold, so
        /// unregistering an unknown key does nothing. The entry is removed only when its count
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
        /// <summary>
        /// Returns one GetPlotEventsSet with a query per registered key, or null when no key is
        /// registered.
        /// </summary>
        protected override Request CreateRequest()
        {
            var querys = new System.Collections.ArrayList();
            Query query;
            // All queries share this end time, so every key covers the same window.
            double stopTicks = UnixTime.FromDateTime(DateTime.Now);
            foreach (string Key in getQueryKeys())
            {
                query = new Query();
                query.key = Key;
                // The window starts 86400 seconds (one day) before now. For example, a stopTicks
                // of 1000000 gives a startTicks of 913600.
                query.startTicks = stopTicks - 86400;
                query.endTicks = stopTicks;
                // Every day query carries 120 plot steps and a max of 1500. The hour server sends
                // 60 and 70 instead.
                query.numberOfPlotSteps = 120;
                query.max = 1500;
                querys.Add(query);
            }
            if (querys.Count > 0)
            {
                // Copies the ArrayList into the typed array the request constructor takes, keeping
                // the query order.
                Query[] queryArray = new Query[querys.Count];
                for (int i = 0; i < queryArray.Length; i++)
                    queryArray[i] = querys[i] as Query;
                return new GetPlotEventsSet(queryArray) { RequestService = DataModelSubsystem.WebRequestService };
            }
            else
                return null;
        }


        /// <summary>
        /// On failure this only logs and returns, so entries cached from earlier replies stay as
        /// they were.
        /// </summary>
        protected override void HandleResult(Request request)
        {
            PlotAllUnion[] plots = null;
            GetPlotEventsSet getMethod = request as GetPlotEventsSet;
            if (getMethod.FinishedResult != Request.FinishedResults.OK)
            {
                log.Warn("No points recieved");
                return; //request failed
            }
            plots = getMethod.GetResults();
            log.Info("Got " + plots.Length + " plots");
            // index walks getMethod.queries in step with plots, which assumes the server answers
            // in query order.
            int index = 0;
            ArrayList drawObjects;
            foreach (PlotAllUnion plot in plots)
            {
                CacheKey key = new CacheKey(typeof(HistoryOneDay), getMethod.queries[index].key);
                // Each plot gets a fresh list. Combined points go in first, then raw points,
                // appended in arrival order rather than merged by time.
                drawObjects = new ArrayList();
                if (plot.cPoints != null)
                    foreach (CPoint cpoint in plot.cPoints)
                    {
                        drawObjects.Add(new CombinedScalarPoint(cpoint));
                    }
                if (plot.points != null)
                    foreach (Point point in plot.points)
                    {
                        drawObjects.Add(new EventScalarPoint(point));
                    }
                // The insert replaces the day history for that key. A plot with neither point
                // array still stores an empty list.
                DataCache.Insert(key, drawObjects);
                index++;
            }
        }

        /// <summary>
        /// Copies the keys out of keyList in sorted order. An empty list gives an empty array,
        /// which makes CreateRequest return null.
        /// </summary>
        private string[] getQueryKeys()
        {
            string[] keys = new string[keyList.Count];
            int index = 0;
            foreach (KeyContainer container in keyList.Values)
            {
                keys[index] = container.key;
                index++;
            }
            return keys;
        }
    }

    /// <summary>
    /// Uses the same scheme as LastDayServer, but over a one-hour window with 60 plot steps and a
    /// max of 70, and caches results under HistoryOneHour.
    /// </summary>
    public class LastHourServer : Poller
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(LastHourServer));

        private class KeyContainer
        {
            public string key;
            public int referenceCount = 1; //at first creation only one needs this key
            public KeyContainer(string key)
            {
                this.key = key;
            }
        }
        private struct CombinedScalarPoint : IScalarPoint
        {
            private CPoint point;

            internal CombinedScalarPoint(CPoint point)
            {
                this.point = point;
            }
            public double X { get { return point.pTime; } }
            public MeasurementValue YMin { get { return new MeasurementValue(point.pMin); } }
            public MeasurementValue YMax { get { return new MeasurementValue(point.pMax); } }
            public MeasurementValue YLast { get { return new MeasurementValue(point.pLast); } }
        }
        private struct EventScalarPoint : IScalarPoint
        {
            private Point point;
            internal EventScalarPoint(Point point)
            {
                this.point = point;
            }

            public double X { get { return point.pTime; } }
            public MeasurementValue YMin { get { return new MeasurementValue(point.pVal); } }
            public MeasurementValue YMax { get { return new MeasurementValue(point.pVal); } }
            public MeasurementValue YLast { get { return new MeasurementValue(point.pVal); } }
        }
        /// <summary>
        /// Keys and reference counts for the hour history. This list is separate from the day
        /// server's, so a key can be registered with one server and not the other.
        /// </summary>
        private SortedList keyList = new SortedList();
        public LastHourServer(int firstDelay, int periodicDelay)
            : base(firstDelay, periodicDelay)
        {
        }

        public void Push() //if no name specified - push all names
        {
            Request request = CreateRequest(); //create request for all names (keys + period)
            if (request != null)
            {
                request.FinishedEvent += new Request.DelegateForRequest(HandleResult);
                request.BeginAsync();
            }
        }

        public void RegisterUpdate(string key)
        {
            if (keyList.ContainsKey(key))
                (keyList[key] as KeyContainer).referenceCount++;
            else
                keyList[key] = new KeyContainer(key);
        }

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
            var querys = new System.Collections.ArrayList();
            Query query;
            double stopTicks = UnixTime.FromDateTime(DateTime.Now);
            foreach (string Key in getQueryKeys())
            {
                query = new Query();
                query.key = Key;
                // The window starts 3600 seconds (one hour) before now. For example, a stopTicks
                // of 1000000 gives 996400.
                query.startTicks = stopTicks - 3600;
                query.endTicks = stopTicks;
                query.numberOfPlotSteps = 60;
                query.max = 70;
                querys.Add(query);
            }
            if (querys.Count > 0)
            {
                Query[] queryArray = new Query[querys.Count];
                for (int i = 0; i < queryArray.Length; i++)
                    queryArray[i] = querys[i] as Query;
                return new GetPlotEventsSet(queryArray) { RequestService = DataModelSubsystem.WebRequestService };
            }
            else
                return null;
        }


        /// <summary>
        /// Matches LastDayServer.HandleResult. A failed request leaves the cached hour data
        /// untouched.
        /// </summary>
        protected override void HandleResult(Request request)
        {
            PlotAllUnion[] plots = null;
            GetPlotEventsSet getMethod = request as GetPlotEventsSet;
            if (getMethod.FinishedResult != Request.FinishedResults.OK)
            {
                log.Warn("No points recieved");
                return; //request failed
            }
            plots = getMethod.GetResults();
            log.Info("Got " + plots.Length + " plots");
            int index = 0;
            ArrayList drawObjects;
            foreach (PlotAllUnion plot in plots)
            {
                // The HistoryOneHour type keeps day and hour curves for the same key in separate
                // cache entries.
                CacheKey key = new CacheKey(typeof(HistoryOneHour), getMethod.queries[index].key);
                drawObjects = new ArrayList();
                if (plot.cPoints != null)
                    foreach (CPoint cpoint in plot.cPoints)
                        drawObjects.Add(new CombinedScalarPoint(cpoint));
                if (plot.points != null)
                    foreach (Point point in plot.points)
                        drawObjects.Add(new EventScalarPoint(point));
                // Replaces any earlier hour list for this key, even when the new list is empty.
                DataCache.Insert(key, drawObjects);
                index++;
            }
        }

        private string[] getQueryKeys()
        {
            string[] keys = new string[keyList.Count];
            int index = 0;
            foreach (KeyContainer container in keyList.Values)
            {
                keys[index] = container.key;
                index++;
            }
            return keys;
        }
    }
}
