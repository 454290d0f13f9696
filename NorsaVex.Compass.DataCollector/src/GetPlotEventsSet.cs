using NorsaVex.Compass.WebServiceDef.PlotServer;
using NorsaVex.Compass.DataCollector.DataCollector;
using log4net;

namespace NorsaVex.Compass
{
    /// <summary>
    /// Sends a whole array of event queries to the plot server in a single call.
    /// </summary>
    public class GetPlotEventsSet : NorsaVex.Compass.ServerCommunication.Request
    {
        /// <summary>
        /// array of queries
        /// </summary>
        public readonly Query[] queries;

        private PlotAllUnion[] retVal;

        private NorsaVex.Compass.WebServiceDef.PlotServer.PlotServer request;
        protected static ILog log = LogManager.GetLogger(typeof(GetPlotEventsSet));
        private static readonly ILog Log = LogManager.GetLogger(typeof(GetPlotEventsSet));

        /// <summary>
        /// creates new instance
        /// </summary>
        /// <param name="queries">array of queries</param>
        /// <param name="server">host server</param>
        public GetPlotEventsSet(Query[] queries, string server) : base(server)
        {
            // The array is kept by reference, so changing it before DoRequest runs changes what is
            // sent.
            this.queries = queries;

            this.request = new NorsaVex.Compass.WebServiceDef.PlotServer.PlotServer();
            this.request.Url = ConnectorPlugin.Instance.GetServiceURL(request.Url, server);
        }

        /// <summary>
        /// calls the webservice
        /// </summary>
        protected override void DoRequest()
        {
            // One result array comes back for the whole set of queries.
            this.retVal = this.request.GetEventsSet(this.queries);
        }

        /// <summary>
        /// return results of parent AsyncresponseHandler
        /// </summary>
        public PlotAllUnion[] GetResults()
        {
            // Null until DoRequest has run.
            return this.retVal;
        }
    }
}
