using NorsaVex.Compass.WebServiceDef.PlotServer;
using NorsaVex.Compass.DataCollector.DataCollector;
using log4net;

namespace NorsaVex.Compass
{
    /// <summary>
    /// queries plot data for Db Mode
    /// </summary>
    public class GetPlotData : NorsaVex.Compass.ServerCommunication.Request
    {
        private string key;

        private double startTicks;

        private double endTicks;

        private NorsaVex.Compass.WebServiceDef.PlotServer.Resolution resolution;

        private int max;

        private NorsaVex.Compass.WebServiceDef.PlotServer.BufferAdjust adjustDirection;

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

        /// <summary>
        /// Proxy for the plot web service. The constructor points it at the given server.
        /// </summary>
        private NorsaVex.Compass.WebServiceDef.PlotServer.PlotServer request;
        protected static ILog log = LogManager.GetLogger(typeof(GetPlotData));

        /// <summary>
        /// creates new instance
        /// </summary>
        /// <param name="key">channel key</param>
        /// <param name="startTicks">start time</param>
        /// <param name="endTicks">end time</param>
        /// <param name="resolution">Dbresolurtion</param>
        /// <param name="max">maximun elemenat count, normlay not used.</param>
        /// <param name="adjustDirection">buffer adjut direction, normlay not used.</param>
        /// <param name="server">host server</param>
        public GetPlotData(string key, double startTicks, double endTicks,
            NorsaVex.Compass.WebServiceDef.PlotServer.Resolution resolution, int max, NorsaVex.Compass.WebServiceDef.PlotServer.BufferAdjust adjustDirection, string server) : base(server)
        {
            this.key = key;
            this.startTicks = startTicks;
            this.endTicks = endTicks;
            this.resolution = resolution;
            this.max = max;
            this.adjustDirection = adjustDirection;

            this.request = new NorsaVex.Compass.WebServiceDef.PlotServer.PlotServer();
            // The proxy's default URL is passed in and rewritten for the target server, so this
            // request talks to the server named here.
            this.request.Url = ConnectorPlugin.Instance.GetServiceURL(request.Url, server);
        }

        /// <summary>
        /// calls the webservice
        /// </summary>
        protected override void DoRequest()
        {
            // All out values are set in this one call. GetResults only hands out what was stored
            // here.
            this.retVal = this.request.GetPlotData(this.key, this.startTicks, this.endTicks, this.resolution, this.max, this.adjustDirection, out this.cPoints, out this.profList, out this.dutList, out this.diList, out this.mstList, out this.specInfo, out this.rucdInfo, out this.segData);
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
