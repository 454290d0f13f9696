using NorsaVex.Compass.DataModel;

namespace NorsaVex.Compass.DataModel
{
    /// <summary>
    /// This class requests alarm traffic-light states for nodes and stores each one in the shared
    /// data cache.
    /// </summary>
    public class TrafficLightPusher
    {
        /// <summary>
        /// Initiera hämning av larminfo om aggregat
        /// </summary>
        /// <param name="queryKeys">lista med noder som ska köras request om</param>
        public void Push(string[] queryKeys)
        {
            
            //Support for no items.
            if (queryKeys.Length == 0)
                return;
            GetTraffic r1 = new GetTraffic(queryKeys, 0, 0);
            r1.RequestService = (NorsaVex.Compass.ServerCommunication.IActiveObjectBinding)DataModelSubsystem.WebRequestService;
            r1.FinishedEvent += new NorsaVex.Compass.ServerCommunication.Request.DelegateForRequest(HandleResult);
            r1.BeginAsync();
        }

        //kallas för societyservern.
        public void Push()
        {
            CompassData.GetCompassData().Tree.trafficLightServer.Push();
        }

        #region Private methods

        /// <summary>
        /// Stores the received traffic light states in the cache.
        /// </summary>
        /// <param name="request">The request.</param>
        protected void HandleResult(NorsaVex.Compass.ServerCommunication.Request request)
        {
            GetTraffic r = request as GetTraffic;

			LogViewServer.NodeState[] nodeStates = null;

            // A failed request is only logged, and the cache keeps its earlier states.
            if (r.FinishedResult != NorsaVex.Compass.ServerCommunication.Request.FinishedResults.Done)
            {
                log.Warn("No traffic recieved");
                return;
            }
            nodeStates = r.GetResults();
            log.Info("Got " + nodeStates.Length + " nodes");
            int ss=0;
            foreach (LogViewServer.NodeState nodeState in nodeStates)
            {
                // Each node's entry is replaced under its own key, so cache subscribers for that
                // key are told of the change.
                DataCache.Insert(new CacheKey(typeof(TrafficLightInfo), nodeState.nodeKey), new TrafficLightInfo(nodeState));
                ss++;
            }
        }
        #endregion

        /// <summary>
        /// class logger
        /// </summary>
        private readonly static log4net.ILog log = log4net.LogManager.GetLogger(typeof(TrafficLightPusher));
    }

}
