using NorsaVex.Compass.WebServiceDef.PlotServer;
using NorsaVex.Compass.DataCollector.DataCollector;
using log4net;

namespace NorsaVex.Compass
{
    /// <summary>
    /// queries last measurment
    /// </summary>
    public class GetLastMeasurementSet : NorsaVex.Compass.ServerCommunication.Request
    {
        /// <summary>
        /// channel key
        /// </summary>
        public readonly string[] Keys;

        /// <summary>
        /// Filled by DoRequest and null until then.
        /// </summary>
        private Point[] retVal;

        private NorsaVex.Compass.WebServiceDef.PlotServer.PlotServer request;

        /// <summary>
        /// creates new instance
        /// </summary>
        /// <param name="Keys">channel key</param>
        /// <param name="server">host server</param>
        public GetLastMeasurementSet(string[] Keys, string server)
            : base(server)
		{
			// The array is kept by reference, so changing it before DoRequest runs changes what is
			// sent.
			this.Keys = Keys;

            this.request = new NorsaVex.Compass.WebServiceDef.PlotServer.PlotServer();
            this.request.Url = ConnectorPlugin.Instance.GetServiceURL(request.Url, server);
		}

        /// <summary>
        /// calls the webservice
        /// </summary>
        protected override void DoRequest()
		{
            // All keys go to the server in one call.
            this.retVal = this.request.GetLastMeasurementSet(this.Keys);
		}
        /// <summary>
        /// return results of parent AsyncresponseHandler
        /// </summary>
        public Point[] GetResults()
		{
		// Returns the server's array as it is, without copying.
		return this.retVal;
		}
    }
}
