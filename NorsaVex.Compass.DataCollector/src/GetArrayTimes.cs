using NorsaVex.Compass;
using NorsaVex.Compass.DataCollector.DataCollector;
using NorsaVex.Compass.WebServiceDef.PlotServer;
using log4net;

namespace NorsaVex.Compass
{
    /// <summary>
    /// Fetches the time stamps of a channel between two tick values, for the given number of plot
    /// steps.
    /// </summary>
    public class GetArrayTimes : NorsaVex.Compass.ServerCommunication.Request
    {
        private string key;

        private double startTicks;

        private double endTicks;

        private int numberOfPlotSteps;

        private int max;

        private double[] timeStamps;

        private NorsaVex.Compass.WebServiceDef.PlotServer.PlotServer request;

        /// <summary>
        /// creates new instance
        /// </summary>
        /// <param name="key">channel key</param>
        /// <param name="startTicks">start time</param>
        /// <param name="endTicks">stop time</param>
        /// <param name="numberOfPlotSteps">number of plot steps</param>
        /// <param name="max"> normlay not used.</param>
        /// <param name="server">host server</param>
        public GetArrayTimes(string key, double startTicks, double endTicks,
            int numberOfPlotSteps, int max, string server)
            : base(server)
        {
            this.key = key;
            this.startTicks = startTicks;
            this.endTicks = endTicks;
            this.numberOfPlotSteps = numberOfPlotSteps;
            this.max = max;

            this.request = new NorsaVex.Compass.WebServiceDef.PlotServer.PlotServer();
            // Rewrites the proxy's default URL for the target server.
            this.request.Url = ConnectorPlugin.Instance.GetServiceURL(request.Url, server);
        }

        /// <summary>
        /// calls the webservice
        /// </summary>
        protected override void DoRequest()
        {
            // max is passed through unchanged. The result is kept for GetResults.
            this.timeStamps = this.request.GetArrayTimes(this.key, this.startTicks, this.endTicks, this.numberOfPlotSteps, this.max);
        }

        /// <summary>
        /// return results
        /// </summary>
        public double[] GetResults()
        {
            // Null until DoRequest has run.
            return this.timeStamps;
        }
    }
}
