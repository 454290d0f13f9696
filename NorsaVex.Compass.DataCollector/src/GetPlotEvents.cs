using NorsaVex.Compass.WebServiceDef.PlotServer;
using NorsaVex.Compass.DataCollector.DataCollector;
using log4net;

namespace NorsaVex.Compass
{
    /// <summary>
    /// queries plot events
    /// </summary>
    public class GetPlotEvents : NorsaVex.Compass.ServerCommunication.Request
    {
        private string key;

        private double startTicks;

        private double endTicks;

        private int numberOfPlotSteps;

        private int max;

        /// <summary>
        /// Written by DoRequest together with retVal. It holds its default value until the request
        /// has run.
        /// </summary>
        private CPoint[] cPoints;

        private Profile[] profList;

        private Dut[] dutList;

        private Di[] diList;

        private Mst[] mstList;

        private SpectrumInfo specInfo;

        private RuCdInfo rucdInfo;

        private Point[] retVal;

        private SegData[] segData;

        private NorsaVex.Compass.WebServiceDef.PlotServer.PlotServer request;

        /// <summary>
        /// creates new instance
        /// </summary>
        /// <param name="key">channel key</param>
        /// <param name="startTicks">start time</param>
        /// <param name="endTicks">end time</param>
        /// <param name="numberOfPlotSteps">number of plot steps</param>
        /// <param name="max">normally not used.</param>
        /// <param name="server">host server</param>
        public GetPlotEvents(string key, double startTicks, double endTicks,
            int numberOfPlotSteps, int max, string server)
            : base(server)
        {
            this.key = key;
            this.startTicks = startTicks;
            this.endTicks = endTicks;
            this.numberOfPlotSteps = numberOfPlotSteps;
            this.max = max;

            this.request = new NorsaVex.Compass.WebServiceDef.PlotServer.PlotServer();
            // Rewrites the proxy's default URL for the target server, so this request talks to the
            // server named here.
            this.request.Url = ConnectorPlugin.Instance.GetServiceURL(request.Url, server);
        }

        /// <summary>
        /// calls the webservice
        /// </summary>
        protected override void DoRequest()
        {
            // The events call fills every out field in one round trip. numberOfPlotSteps and max
            // are passed as given.
            this.retVal = this.request.GetEvents(this.key, this.startTicks, this.endTicks, this.numberOfPlotSteps, this.max, out this.cPoints, out this.profList, out this.dutList, out this.diList, out this.mstList, out this.specInfo, out this.rucdInfo, out this.segData);
        }

        /// <summary>
        /// return results of parent AsyncresponseHandler
        /// </summary>
        /// <param name="cPoints">map plot points Array</param>
        /// <param name="profList">profile list</param>
        /// <param name="dutList">dtu list</param>
        /// <param name="diList">digtal in list</param>
        /// <param name="mstList">digtal in list</param>
        /// <param name="specInfo">spectrum info</param>
        /// <param name="rucdInfo">rulc info</param>
        /// <param name="segData">segmented data</param>
        /// <returns>Plot data points</returns>
        public Point[] GetResults(out CPoint[] cPoints, out Profile[] profList, out Dut[] dutList, out Di[] diList,
            out Mst[] mstList, out SpectrumInfo specInfo, out RuCdInfo rucdInfo, out SegData[] segData)
        {
            // Hands out the stored references without copying, so callers share the arrays. Before
            // DoRequest has run, every output has its default value.
            cPoints = this.cPoints;
            profList = this.profList;
            dutList = this.dutList;
            diList = this.diList;
            mstList = this.mstList;
            specInfo = this.specInfo;
            rucdInfo = this.rucdInfo;
            segData = this.segData;

            return this.retVal;
        }
    }
}
