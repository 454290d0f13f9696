using NorsaVex.Compass.WebServiceDef.PlotServer;
using NorsaVex.Compass.DataCollector.DataCollector;
using log4net;


namespace NorsaVex.Compass
{
    /// <summary>
    /// queries last identel measurements
    /// </summary>
    public class GetLastEventsSet : NorsaVex.Compass.ServerCommunication.Request
    {
        /// <summary>
        /// channel key
        /// </summary>
        public readonly KeyAndKind[] KeysEx;

        /// <summary>
        /// Filled by DoRequest and null until then.
        /// </summary>
        private PlotAllUnion[] retVal;

        private NorsaVex.Compass.WebServiceDef.PlotServer.PlotServer request;

        /// <summary>
        /// creates new instance
        /// </summary>
        /// <param name="KeysArr">channel key</param>
        /// <param name="server">host server</param>
        public GetLastEventsSet (KeyAndKind[] KeysArr, string server) : base(server)
		{
			// The array is kept by reference, so changing it before DoRequest runs changes what is
			// sent.
			KeysEx = KeysArr;

            this.request = new NorsaVex.Compass.WebServiceDef.PlotServer.PlotServer();
            this.request.Url = ConnectorPlugin.Instance.GetServiceURL(request.Url, server);
		}

        /// <summary>
        /// calls the webservice
        /// </summary>
        protected override void DoRequest()
        {
            // All keys and kinds go to the server in one call.
            this.retVal = this.request.GetLastTimeEventsSet(this.KeysEx);
        }

        /// <summary>
        /// return results of parent AsyncresponseHandler
        /// </summary>
        public PlotAllUnion[] GetResults()
        {
            // Returns the server's array as it is, without copying.
            return this.retVal;
        }
    }
}
