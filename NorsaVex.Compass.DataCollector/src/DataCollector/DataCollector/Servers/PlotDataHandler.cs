/*
 * Sends plot, spectrum and time-range queries to one server and forwards each result to listeners
 * through the ServerUpdate event. Every Get method builds a request, adds the start and end time
 * to the command's argument list, and records that list (and, for most requests, the requested
 * plot type) under the request object before starting it asynchronously. When a request finishes,
 * its callback looks up its own argument list and plot type, picks the matching part of the
 * result, and raises ServerUpdate with the data type, that list and the payload. Successful
 * callbacks then remove the request from both dictionaries.
 */
namespace NorsaVex.Compass.DataCollector.DataCollector.Servers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using NorsaVex.Compass.CommonDataModel;
    using NorsaVex.Compass.DataCollector.DataCollector.Requests;
    using NorsaVex.Compass.EnvironmentData;
    using NorsaVex.Compass.ServerCommunication;
    using NorsaVex.Compass.WebServiceDef.PlotServer;
    using NorsaVex.CompassCore.DataCollectorFacade.Commands;
    using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
    using log4net;
    using NorsaVex.Compass.WebServiceDef;

    public class PlotDataHandler
    {
        /// <summary>
        /// Raised through OnServerUpdate with three values: the data type, the argument list kept
        /// for the finished request, and the payload chosen from its results.
        /// </summary>
        public event GlobalDelegates.CacheObjectDelegate ServerUpdate;

        private static readonly ILog Log = LogManager.GetLogger(typeof(GetPlotEventsSet));

        /// <summary>
        /// Holds the argument list of the most recent command only. Spectrum reads the list that
        /// was kept with its own request, so a newer command does not change what it sees.
        /// </summary>
        private List<object> keys;
        /// <summary>
        /// Results read by HandleResult: either the GetPlotEventsSet results or a single union
        /// built by ConvertOnlineSpectrum. HandleResult overwrites it before iterating, so it only
        /// carries data between those two steps.
        /// </summary>
        private PlotAllUnion[] plotAllUnions;
        /// <summary>
        /// Last successful GetArrayTimes result; RecieveData keeps sending it when a later request
        /// does not succeed.
        /// </summary>
        private ArrayTicks dates;

        private readonly string server;
        /// <summary>
        /// Maps each in-flight request to the argument list it was started with, so a callback
        /// reports with its own list, whatever the keys field holds by then.
        /// </summary>
        private readonly Dictionary<Request, List<object>> requestDictionary = new Dictionary<Request, List<object>>();
        /// <summary>
        /// Maps each in-flight request to the plot type asked for; the callbacks use it to choose
        /// which part of the result to forward.
        /// </summary>
        private readonly Dictionary<Request, PlotRequestType> requestTypeDictionary = new Dictionary<Request, PlotRequestType>();

        public PlotDataHandler(string server)
        {
            this.server = server;
        }

        /// <summary>
        /// Queries several measurement node keys in one GetPlotEventsSet request; the result is
        /// handled by HandleResult.
        /// </summary>
        public void GetPlotEvents(PlotDataCommand plotCommand)
        {
            // Save keys in a class variable, so that we can access it when the callback is called.
            keys = plotCommand.ArgList;

            // Extract query keys (nodekeys for measurements) from all keys
            var queryKeys = (from entry in (List<object>)plotCommand.ArgList
                             where Regex.IsMatch(entry.ToString(), @".*[/].*[/][0-9]+")
                             select entry).Select(nodeKey => new Query() { key = nodeKey.ToString(), startTicks = UnixTime.FromDateTime(plotCommand.StartTime), endTicks = UnixTime.FromDateTime(plotCommand.EndTime), numberOfPlotSteps = plotCommand.Plotresolution, max = plotCommand.Maxevents }).ToList();
            // queryKeys keeps only entries whose text has a '/', then another '/' directly
            // followed by digits, e.g. "a/b/3" matches and "a/b" does not. The pattern is not
            // anchored, so a match anywhere in the text counts. Each kept entry shares the
            // command's time range, resolution and event limit.
            GetPlotEventsSet getPlotEventsSetRequest = new GetPlotEventsSet(queryKeys.ToArray(), server);
            getPlotEventsSetRequest.FinishedEvent += HandleResult;
            getPlotEventsSetRequest.RequestService = ConnectorPlugin.WebRequestService;

            // Prepare local cache, in order to access raw data from history plot
            keys.Insert(1, plotCommand.StartTime);
            keys.Insert(2, plotCommand.EndTime);

            // After the two inserts, StartTime is at index 1, EndTime at index 2, and every
            // original entry from index 1 onward has moved up by two; callbacks receive this
            // shifted list.
            requestDictionary.Add(getPlotEventsSetRequest, keys);
            requestTypeDictionary.Add(getPlotEventsSetRequest, plotCommand.Request);
            // Both dictionaries are filled before the request starts, so the callback can find its
            // entries.
            getPlotEventsSetRequest.BeginAsync();
        }

        /// <summary>
        /// Resolves the channel node key to its measurement, the SMM above it and the rack above
        /// that. It then asks that rack's host for a live spectrum. If any lookup yields null, the
        /// method returns without sending a request or raising an update.
        /// </summary>
        public void GetOnlineSpectrum(PlotDataCommand plotCommand)
        {
            // First find the RuId of this channel
            NodeKey channelNodeKey = (plotCommand.ArgList as List<object>)[0] as NodeKey;
            // Assigned before the lookups below, so the field changes even when an early return
            // means no request is sent.
            keys = plotCommand.ArgList;

            NodeKey measurementKey = ConnectorPlugin.Instance.OnlineNodeKeyAdmin.GetParentOfOnlineMeasurement(channelNodeKey);
            if (measurementKey == null) return;

            // measurement's parent should be an SMM
            ICommonTreeElement smm = ConnectorPlugin.Instance.Setup.GetParent(measurementKey);
            if (smm == null) return;

            // SMM's parent should be a rack
            ICommonTreeElement rack = ConnectorPlugin.Instance.Setup.GetParent(smm.Key);
            if (rack == null) return;

            // and channel is user defined Channel name
            SetupChannelDetails channel = (SetupChannelDetails)ConnectorPlugin.Instance.Setup.GetDetails(measurementKey);
            if (channel == null) return;
            string ruChannel = channel.ChannelName;

            SetupSMMDetails smmDetails = (SetupSMMDetails)ConnectorPlugin.Instance.Setup.GetDetails(smm.Key);
            if (smmDetails == null) return;
            int slot = smmDetails.SlotNumber;

            // The rack's IPLanA address is the host the spectrum request is sent to.
            string serverHost = ((SetupRackDetails)ConnectorPlugin.Instance.Setup.GetDetails(rack.Key)).IPLanA;
            // Argument layout read here: index 0 is the channel NodeKey, 2 the int span, 3 a
            // string passed as the instrument setup, and 4 the filter string.
            string instrumenSetup = (plotCommand.ArgList as List<object>)[3] as string;
            int span = (int)(plotCommand.ArgList as List<object>)[2];
            string filter = (plotCommand.ArgList as List<object>)[4] as string;

            // Now create actual request
            GetOnlineSpectrum req = new GetOnlineSpectrum(ruChannel, slot, serverHost, instrumenSetup, span, filter);
            req.FinishedEvent += HandleResult;
            req.RequestService = ConnectorPlugin.WebRequestService;

            // Prepare local cache, in order to access raw data from history plot
            keys.Insert(1, plotCommand.StartTime);
            keys.Insert(2, plotCommand.EndTime);

            // After the inserts, those entries sit at 4 (span), 5 (setup string) and 6 (filter);
            // Spectrum reads indexes 4, 5 and 7 from this list.
            requestDictionary.Add(req, keys);
            requestTypeDictionary.Add(req, plotCommand.Request);

            req.BeginAsync();
        }

        /// <summary>
        /// Queries one node key with GetPlotEvents; HandleSingleResult forwards only DiPlot and MST
        /// results.
        /// </summary>
        public void GetPlotEvent(PlotDataCommand plotCommand)
        {
            // Save keys in a class variable, so that we can access it when the callback is called.
            keys = plotCommand.ArgList;

            // keys[0] is cast to NodeKey, so the first argument must be a NodeKey or the cast
            // throws.
            GetPlotEvents getPlotEventsRequest = new GetPlotEvents(((NodeKey)keys[0]).ToString(), UnixTime.FromDateTime(plotCommand.StartTime), UnixTime.FromDateTime(plotCommand.EndTime), plotCommand.Plotresolution, plotCommand.Maxevents, server);
            getPlotEventsRequest.FinishedEvent += HandleSingleResult;
            getPlotEventsRequest.RequestService = ConnectorPlugin.WebRequestService;

            // Prepare local cache, in order to access raw data from history plot
            keys.Add(plotCommand.StartTime);
            keys.Add(plotCommand.EndTime);

            // Unlike the other methods, the times are appended here, so the original entries keep
            // their indexes and the times land at the end.
            requestDictionary.Add(getPlotEventsRequest, keys);
            requestTypeDictionary.Add(getPlotEventsRequest, plotCommand.Request);
            getPlotEventsRequest.BeginAsync();
        }

        /// <summary>
        /// Requests raw plot data for one key; RecievePlotData chooses which part of the result to
        /// forward.
        /// </summary>
        public void GetPlotData(PlotDataCommand plotCommand)
        {
            // Save keys in a class variable, so that we can access it when the callback is called.
            keys = plotCommand.ArgList;

            // Prepare local cache, in order to access raw data from spectrum plot
            keys.Insert(1, plotCommand.StartTime as object);
            keys.Insert(2, plotCommand.EndTime as object);

            // keys[0] is still the original first argument, because the inserts went to indexes 1
            // and 2. Resolution and buffer adjustment are fixed here, and Plotresolution is not
            // passed.
            GetPlotData getPlotDataRequest = new GetPlotData(keys[0].ToString(), UnixTime.FromDateTime(plotCommand.StartTime), UnixTime.FromDateTime(plotCommand.EndTime), Resolution.average, plotCommand.Maxevents, BufferAdjust.neg, server);
            
            getPlotDataRequest.FinishedEvent += RecievePlotData;
            getPlotDataRequest.RequestService = ConnectorPlugin.WebRequestService;

            requestDictionary.Add(getPlotDataRequest, keys);
            requestTypeDictionary.Add(getPlotDataRequest, plotCommand.Request);
            getPlotDataRequest.BeginAsync();
        }

        /// <summary>
        /// Requests the time stamps for one key, with the times appended at the end of the list.
        /// Only requestDictionary is filled, because RecieveData never reads the type dictionary.
        /// </summary>
        public void GetTimeData(PlotDataCommand plotCommand)
        {
            // Save keys in a class variable, so that we can access it when the callback is called.
            keys = plotCommand.ArgList;
            keys.Add(plotCommand.StartTime as object);
            keys.Add(plotCommand.EndTime as object);
            GetArrayTimes getArrayTimesRequest = new GetArrayTimes(keys[0].ToString(), UnixTime.FromDateTime(plotCommand.StartTime), UnixTime.FromDateTime(plotCommand.EndTime), plotCommand.Plotresolution, plotCommand.Maxevents, server);
            
            getArrayTimesRequest.FinishedEvent += RecieveData;
            getArrayTimesRequest.RequestService = ConnectorPlugin.WebRequestService;
            requestDictionary.Add(getArrayTimesRequest, keys);
            getArrayTimesRequest.BeginAsync();
        }

        /// <summary>
        /// Recieves data returned from getTimes
        /// it adds the relevant data into the dates variable and calls OnServerUpdate for the
        /// Cache to save it.
        /// </summary>
        private void RecieveData(Request req)
        {
            GetArrayTimes x = (GetArrayTimes)req;
            x.FinishedEvent -= RecieveData;
            if (x.FinishedResult == Request.FinishedResults.success)
            {
                dates = new ArrayTicks { Ticks = x.GetResults() };
            }
            // Raised on failure too; dates then still holds the previous successful result, or
            // null if there was none.
            OnServerUpdate(typeof(ArrayTicks), requestDictionary[req], dates);
            requestDictionary.Remove(req);
        }

        /// <summary>
        /// A single GetResults call fills every output array; the requested plot type decides which
        /// one is forwarded.
        /// </summary>
        private void RecievePlotData(Request req)
        {
            GetPlotData x = (GetPlotData)req;
            x.FinishedEvent -= RecievePlotData;
            PlotRequestType requestedType = requestTypeDictionary[req];

            if (x.FinishedResult == Request.FinishedResults.success)
            {
                CPoint[] cPoints;
                Profile[] profList;
                Dut[] dutList;
                Di[] dpoints;
                Mst[] mpoints;
                SpectrumInfo specInfo;
                RuCdInfo ruCdInfo;
                SegData[] SegValues;
                Point[] points = x.GetResults(out cPoints, out profList, out dutList, out dpoints, out mpoints, out specInfo, out ruCdInfo, out SegValues);

                switch (requestedType)
                {
                    case PlotRequestType.DcPlot:
                        OnServerUpdate(typeof(Dut), requestDictionary[req], dutList);
                        break;

                    case PlotRequestType.Orbit:
                        OnServerUpdate(typeof(Profile), requestDictionary[req], profList);
                        break;
                    case PlotRequestType.RuCdInfo:
                        OnServerUpdate(typeof(RuCdInfo), requestDictionary[req], ruCdInfo);
                        break;
                    case PlotRequestType.SegData:
                        OnServerUpdate(typeof(SegData), requestDictionary[req], SegValues);
                        break;
                    case PlotRequestType.Trend:
                        // A Trend payload is a two-element list, plain points first and then
                        // cPoints, reported under the MixedPoint type.
                        OnServerUpdate(typeof(MixedPoint), requestDictionary[req], new List<object> { points, cPoints });
                        break;
                    case PlotRequestType.DiPlot:
                        OnServerUpdate(typeof(Di), requestDictionary[req], dpoints);
                        break;
                    case PlotRequestType.MST:
                        OnServerUpdate(typeof(Mst), requestDictionary[req], mpoints);
                        break;

                    default: // Nothing to do for simple cases, spectrum can be handled here as well
                        break;
                }

                // Removal happens only inside the success branch.
                requestDictionary.Remove(req);
                requestTypeDictionary.Remove(req);
            }
        }

        /// <summary>
        /// Handle Plot info for a single sample server - points are not available
        /// </summary>
        private void HandleSingleResult(Request req)
        {
            // The plot type is read before unsubscribing, so a request missing from
            // requestTypeDictionary throws here.
            GetPlotEvents x = (GetPlotEvents)req;
            PlotRequestType requestedType = requestTypeDictionary[req];
            x.FinishedEvent -= HandleSingleResult;

            if (x.FinishedResult == Request.FinishedResults.success)
            {
                CPoint[] cPoints;
                Profile[] profList;
                Dut[] dutList;
                Di[] dpoints;
                Mst[] mpoints;
                SpectrumInfo specInfo;
                RuCdInfo ruCdInfo;
                SegData[] SegValues;
                Point[] points = x.GetResults(out cPoints, out profList, out dutList, out dpoints, out mpoints, out specInfo, out ruCdInfo, out SegValues);
                // Logs how many requests are still in flight when a single result arrives.
                Log.Debug(string.Format("GetSingle: no of req in dictionary {0}",requestDictionary.Keys.Count));
                switch (requestedType)
                {
                    case PlotRequestType.DiPlot:
                        OnServerUpdate(typeof(Di), requestDictionary[req], dpoints);
                        break;

                    case PlotRequestType.MST:
                        OnServerUpdate(typeof(Mst), requestDictionary[req], mpoints);
                        break;

                    default: break;
                }
                requestDictionary.Remove(req);
                requestTypeDictionary.Remove(req);
            }
        }

        /// <summary>
        /// Shared callback for GetPlotEventsSet and GetOnlineSpectrum. Both paths first put their
        /// results into plotAllUnions, and the loop then forwards the part that matches the
        /// requested plot type.
        /// </summary>
        private void HandleResult(Request req)
        {
            PlotRequestType requestedType = requestTypeDictionary[req];

            req.FinishedEvent -= HandleResult;

            // Any result other than success returns before the dictionary entries are removed.
            if (req.FinishedResult != Request.FinishedResults.success) return;
            
            if (req is GetPlotEventsSet)
            {
                plotAllUnions = ((GetPlotEventsSet)req).GetResults();
            }
            else if (req is GetOnlineSpectrum)
            {
                ConvertOnlineSpectrum(req);
            }

            // Raises one update per union, each with the same argument list; for an online
            // spectrum there is exactly one union, carrying only specInfo.
            foreach (PlotAllUnion request in plotAllUnions)
            {
                switch (requestedType)
                {
                    case PlotRequestType.DiPlot:
                        OnServerUpdate(typeof(Di), requestDictionary[req], request.Dpoints);
                        break;

                    case PlotRequestType.DcPlot:
                        OnServerUpdate(typeof(Dut), requestDictionary[req], request.dutList);
                        break;

                    case PlotRequestType.Trend:
                        OnServerUpdate(typeof(MixedPoint), requestDictionary[req], new List<object>() { request.points, request.cPoints });
                        break;

                    case PlotRequestType.MST:
                        OnServerUpdate(typeof(Mst), requestDictionary[req], request.Mpoints);
                        break;

                    case PlotRequestType.Orbit:
                        OnServerUpdate(typeof(Profile), requestDictionary[req], request.profList);
                        break;

                    case PlotRequestType.RuCdInfo:
                        OnServerUpdate(typeof(RuCdInfo), requestDictionary[req], request.RuCdInfo);
                        break;

                    case PlotRequestType.SpectrumPlot:
                        OnServerUpdate(typeof(SpectrumInfo), requestDictionary[req], request.specInfo);
                        break;

                    case PlotRequestType.SegData:
                        OnServerUpdate(typeof(SegData), requestDictionary[req], request.SegValues);
                        break;

                    default: // Nothing to do for simple cases, spectrum can be handled here as well
                        break;
                }
            }

            requestDictionary.Remove(req);
            requestTypeDictionary.Remove(req);
        }

        protected virtual void OnServerUpdate(Type type, object requests, object e)
        {
            if (ServerUpdate != null)
            {
                ServerUpdate(type, requests, e);
            }
        }

        /// <summary>
        /// The ok, filter and snaptime outputs are not used. The spectral data is turned into a
        /// single union whose specInfo comes from Spectrum, using this request's own argument list.
        /// </summary>
        private void ConvertOnlineSpectrum(Request req)
        {
            bool ok;
            string filter;
            DateTime snaptime;
            List<float[]> spectraldata; ((GetOnlineSpectrum)req).GetResults(out spectraldata, out ok, out filter, out snaptime);
            
            PlotAllUnion plotAllUnion = new PlotAllUnion { specInfo = Spectrum(spectraldata, requestDictionary[req]) };
            plotAllUnions = new[] { plotAllUnion };
        }

        /// <summary>
        /// Prepare a new spectrum  object containing all points
        /// </summary>
        private SpectrumInfo Spectrum(List<float[]> data, List<object> keys)
        {
            // With no spectral data, an empty SpectrumInfo is returned and none of its fields are
            // set.
            SpectrumInfo spec = new SpectrumInfo();
            if (data.Count > 0)
            {
                string spanStr = keys[5] as string;
                int span = (int)keys[4];
                string unitStr = keys[7] as string;

     var newval = new float[data[0].Length];
                float[] freqs = new float[newval.Length];
 
                
                // The setup string must parse as an int. Example: span 1000 and "400" give delta
                // 2.5, so four lines produce frequencies 2.5, 5, 7.5 and 10.
                int noLines = Convert.ToInt32(spanStr);
                float delta = (float)span / noLines;
                Spectrum s = new Spectrum();
                // Every value except the last is multiplied by the unit factor; e.g. "mm/s" gives
                // a factor of 1000.
                var f = (float)(GetScalingFactor(unitStr));
                s.Deltacolumn = 0;
                s.Noofcomponents = newval.Length;
                s.Rpm = 0f;
                s.Time = UnixTime.FromDateTime(DateTime.Now);
                spec.Speclist = new[] { s };
                spec.Tracking = 0;
                for (int i = 0; i < newval.Length; i++)
                {
                    // Frequencies start at delta rather than 0, because index i maps to (i + 1) *
                    // delta.
                    freqs[i] = (i + 1) * delta;
                    if (i < newval.Length - 1)
                    {
                        newval[i] = data[0][i] * f;
                    }
                    else
                    {
                        // The last component is always set to 0 instead of being taken from the
                        // data.
                        newval[i] = 0;
                    }
                }
                spec.Xaxiz = freqs;
                s.Value = newval;
            }
            return spec;
        }

        /// <summary>
        /// Returns the multiplier for a unit label. A null or unlisted unit returns 1, and
        /// "inch/s", "in/s", "inch" and "in" share one factor.
        /// </summary>
        private double GetScalingFactor(string unit)
        {
            if (unit !=null)
            switch (unit)
            {
                case "m/s²": return 1;
                case "g": return 0.1019367991845056;
                case "mm/s": return 1000;
                case "inch/s": return 39.37007874015748;
                case "in/s": return 39.37007874015748;
                case "mils": return 39370.078740157485;
                case "inch": return 39.37007874015748;
                case "in": return 39.37007874015748;
                case "µm": return 1000000;
                case "mm": return 1000;
            }
            return 1;
        }
    }
}
