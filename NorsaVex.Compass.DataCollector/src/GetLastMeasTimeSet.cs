using NorsaVex.Compass.WebServiceDef.PlotServer;
using NorsaVex.Compass.DataCollector.DataCollector;
using log4net;

namespace NorsaVex.Compass
{
    /// <summary>
    /// queries last measurement time
    /// </summary>
    public class GetLastMeasTimeSet : ServerCommunication.Request
    {
        /// <summary>
        /// channel key
        /// </summary>
        public readonly KeyAndKind[] KeysEx;

        /// <summary>
        /// Filled by DoRequest and null until then.
        /// </summary>
        private double[] retVal;

        private NorsaVex.Compass.WebServiceDef.PlotServer.PlotServer request;

        /// <summary>
        /// creates new instance
        /// </summary>
        /// <param name="KeysEx">channel key</param>
        /// <param name="server">host server</param>
        public GetLastMeasTimeSet(KeyAndKind[] KeysEx, string server) : base(server)
        {
            // The array is kept by reference, so changing it before DoRequest runs changes what is
            // sent.
            this.KeysEx = KeysEx;

            this.request = new NorsaVex.Compass.WebServiceDef.PlotServer.PlotServer();
            this.request.Url = ConnectorPlugin.Instance.GetServiceURL(request.Url, server);
        }

        /// <summary>
        /// calls the webservice
        /// </summary>
        protected override void DoRequest()
        {
            // All keys and kinds go to the server in one call.
            this.retVal = this.request.GetLastTimeSet(this.KeysEx);
        }

        /// <summary>
        /// return results of parent AsyncresponseHandler
        /// </summary>
        public double[] GetResults()
        {
            // Returns the server's array as it is, without copying.
            return this.retVal;
        }
    }
}
