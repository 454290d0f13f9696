using NorsaVex.Compass.WebServiceDef.PlotServer;
using NorsaVex.Compass.DataCollector.DataCollector;
using log4net;

namespace NorsaVex.Compass
{
    /// <summary>
    /// queries scalar limits
    /// </summary>
    public class RequestScalarLimits : NorsaVex.Compass.ServerCommunication.Request
    {
        /// <summary>
        /// array of keys
        /// </summary>
        public readonly string[] Keys;

        /// <summary>
        /// Filled by DoRequest and null until then.
        /// </summary>
        private ScalarLimits[] limits;

        private NorsaVex.Compass.WebServiceDef.PlotServer.PlotServer request;

        /// <summary>
        /// creates new instance
        /// </summary>
        /// <param name="keys">array of keys</param>
        /// <param name="server">host server</param>
        public RequestScalarLimits(string[] keys, string server)
            : base(server)
        {
            // The array is kept by reference, so changing it before DoRequest runs changes what is
            // sent.
            Keys = keys;

            this.request = new NorsaVex.Compass.WebServiceDef.PlotServer.PlotServer();
            this.request.Url = ConnectorPlugin.Instance.GetServiceURL(request.Url, server);
        }

        /// <summary>
        /// calls the webservice
        /// </summary>
        protected override void DoRequest()
        {
            // All keys go to the server in one call.
            this.limits = this.request.GetScalarLimits(this.Keys);
        }

        /// <summary>
        /// return results of parent AsyncresponseHandler
        /// </summary>
        public ScalarLimits[] GetResults()
        {
            // Returns the server's array as it is, without copying.
            return this.limits;
        }
    }
}
