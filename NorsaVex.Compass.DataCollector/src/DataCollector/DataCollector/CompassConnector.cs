/*
 * Drives one server connection through its states and routes the client's requests to the matching
 * worker objects. Connect checks that the server answers, then logs in, and starts the eight
 * pollers if the seat is granted. A timer then calls Check every WatchInterval to take the
 * connection Offline or bring it back Online. Subscribe, UnSubscribe and the Invoke overloads map
 * each request type to a poller, pusher or handler, mostly through ServerFor. Every worker reports
 * through the single Update method, which hands its result to the ICacheHandler registered for
 * that type.
 */
namespace NorsaVex.Compass.DataCollector.DataCollector
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using NorsaVex.Compass.CommonDataModel;
    using NorsaVex.Compass.CvmLicence;
    using NorsaVex.Compass.DataCollector.DataCollector.Requests;
    using NorsaVex.Compass.DataCollector.DataCollector.Servers;
    using NorsaVex.Compass.ServerCommunication;
    using NorsaVex.Compass.WebServiceDef.LogViewService;
    using LogViewServer = NorsaVex.Compass.DataCollector.DataCollector.Servers.LogViewServer;
    using NorsaVex.Compass.WebServiceDef.PlotServer;
    using NorsaVex.Compass.WebServiceDef.UserService;
    using NorsaVex.CompassCore.DataCollectorFacade.Commands;
    using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
    using NorsaVex.CompassCore.DataCollectorFacade.Interfaces;
    using log4net;
    using ConnectionState = NorsaVex.CompassCore.DataCollectorFacade.DataModel.ConnectionState;
    using NodeKey = NorsaVex.Compass.CommonDataModel.NodeKey;

    /// <summary>
    /// The connection to one backend (CVM) server. It logs in (the licence seat: a refused seat
    /// leaves it INSUFFICIENT_LICENSE and polls nothing), keeps the seat alive, runs the pollers
    /// and pushers for the tree, traffic lights, machine states, last values, limits, log view and
    /// plot data, and hands their results to the cache handlers registered per type.
    /// A watch checks the server every WatchInterval: a server that stops answering goes Offline
    /// (the pollers stop), and one that answers again is logged into and polled again.
    /// </summary>
    public class CompassConnector : IServerConnection
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(CompassConnector));

        /// <summary>Machine state names used for servers that define none of their own.</summary>
        public static readonly MachineState StandardNames = new MachineState(null);

        /// <summary>Milliseconds between two checks of the server.</summary>
        public static int WatchInterval = GlobalSettings.PollIntervalMSec6;

        /// <summary>Milliseconds between two polls of the traffic lights (and machine states).</summary>
        public static int TrafficInterval = GlobalSettings.PollIntervalMSec6;

        /// <summary>
        /// One handler per exact Type, guarded by locking the dictionary itself, because pollers
        /// call Update from their own threads.
        /// </summary>
        private readonly Dictionary<Type, ICacheHandler> handlers = new Dictionary<Type, ICacheHandler>();
        /// <summary>
        /// Guards state only; GetState and SetState are the only code that reads or writes state.
        /// </summary>
        private readonly object stateLock = new object();
        private ConnectionState state = ConnectionState.Initialized;
        private List<string> databaseList = new List<string>();
        /// <summary>
        /// Created once by the first Connect and disposed by Disconnect.
        /// </summary>
        private Timer watch;
        /// <summary>
        /// Set to 1 while Check runs, through Interlocked, so two timer ticks never check at the
        /// same time.
        /// </summary>
        private int checking;
        /// <summary>
        /// Stays null until the first StartPolling and is replaced on every later one.
        /// </summary>
        private MachineState machineStateNames;

        private readonly TreeElementServer treeElementServer;
        private readonly TrafficLightServer trafficLightServer;
        private readonly TrafficLightPusher trafficLightPusher;
        private readonly MachineStateServer machineStateServer;
        private readonly LastMeasurementServer lastMeasurementServer;
        private readonly LastDayServer lastDayServer;
        private readonly LastHourServer lastHourServer;
        private readonly LastSpectrumServer lastSpectrumServer;
        private readonly LastTimeServer lastTimeServer;
        private readonly LimitsPusher scalarLimitsPusher;
        private readonly LimitsPusher spectrumLimitsPusher;
        private readonly PhysicalsPusher physicalsPusher;
        private readonly LogViewServer logViewServer;
        private readonly KeepLicenseAliveServer keepAliveServer;
        private readonly PlotDataHandler plotDataHandler;
        private readonly MiscHandler miscHandler;
        private readonly MoDHandler modHandler;
        private readonly ClassicGuiHandler classicGuiHandler;
        private readonly List<Poller> pollers;

        /// <summary>
        /// Builds every worker for this one server and wires all of them to Update. Nothing is
        /// started here: polling begins only in StartPolling, once the licence seat is granted.
        /// </summary>
        public CompassConnector(string server)
        {
            Server = server;
            treeElementServer = new TreeElementServer(server);
            trafficLightServer = new TrafficLightServer(0, TrafficInterval, server) { TreeElementServer = treeElementServer };
            trafficLightPusher = new TrafficLightPusher(server);
            machineStateServer = new MachineStateServer(0, TrafficInterval, server);
            lastMeasurementServer = new LastMeasurementServer(0, GlobalSettings.PollIntervalMSec60, server);
            lastDayServer = new LastDayServer(0, GlobalSettings.PollIntervalMSec300, server);
            lastHourServer = new LastHourServer(0, GlobalSettings.PollIntervalMSec60, server);
            lastSpectrumServer = new LastSpectrumServer(0, GlobalSettings.PollIntervalMSec300, server);
            lastTimeServer = new LastTimeServer(server);
            scalarLimitsPusher = new LimitsPusher(server, false);
            spectrumLimitsPusher = new LimitsPusher(server, true);
            physicalsPusher = new PhysicalsPusher(server);
            logViewServer = new LogViewServer(0, TrafficInterval, server);
            keepAliveServer = new KeepLicenseAliveServer(GlobalSettings.PollIntervalMSec60, GlobalSettings.PollIntervalMSec60, server);
            plotDataHandler = new PlotDataHandler(server);
            miscHandler = new MiscHandler(server);
            modHandler = new MoDHandler(server);
            classicGuiHandler = new ClassicGuiHandler(server);

            // Only these eight are started and stopped with the connection. The tree server,
            // last-time server, pushers and handlers act only when a request reaches them.
            pollers = new List<Poller> { trafficLightServer, machineStateServer, lastMeasurementServer, lastDayServer, lastHourServer, lastSpectrumServer, logViewServer, keepAliveServer };
            // Every worker reports through the same Update, so each result reaches only the cache
            // handler registered for its type.
            foreach (var poller in pollers)
                poller.ServerUpdate += Update;
            foreach (var pusher in new ServerBase[] { trafficLightPusher, scalarLimitsPusher, spectrumLimitsPusher, physicalsPusher })
                pusher.ServerUpdate += Update;
            treeElementServer.ServerUpdate += Update;
            lastTimeServer.ServerUpdate += Update;
            plotDataHandler.ServerUpdate += Update;
            miscHandler.ServerUpdate += Update;
            modHandler.ServerUpdate += Update;
            classicGuiHandler.ServerUpdate += Update;
        }

        /// <summary>
        /// The event argument is the server name, not the new state; read it with GetState.
        /// </summary>
        public event EventHandler<string> StateChanged;

        public event EventHandler DatabaseSelectionChanged;

        public event EventHandler<NodeKey> DatabaseSetupChanged;

        public string Server { get; private set; }

        public ConnectorType Type
        {
            get { return ConnectorType.System; }
        }

        public bool IsOnline
        {
            get { return GetState() == ConnectionState.Online; }
        }

        public bool IsSafetySystem
        {
            get { return false; }
        }

        public bool IsWindowsCvm
        {
            get { return physicalsPusher.IsCVMWin; }
        }

        /// <summary>True while the server's own machine state names could not be read.</summary>
        public bool CompassStandardMachineStateNames
        {
            // Before the first StartPolling there are no names from the server, so this counts as
            // using the standard names.
            get { return machineStateNames == null || machineStateNames.CompassStandarNames; }
        }

        public IMachinestateNames MachinestateNames
        {
            // Falls back to the shared StandardNames while the field is still null.
            get { return machineStateNames ?? StandardNames; }
        }

        /// <summary>The selected databases; the traffic lights are polled for these.</summary>
        public List<string> DatabaseList
        {
            get
            {
                return databaseList;
            }

            // The list itself is stored and returned by the getter. The workers, though, get an
            // array copy and new DbEntry objects, so later edits to the list reach them only when
            // this property is set again.
            set
            {
                databaseList = value ?? new List<string>();
                trafficLightServer.SelectedDatabases = databaseList.ToArray();
                // Every entry is marked Selected, unlike the entries from GetDatabaseList.
                var entries = databaseList.Select(name => new DbEntry { Name = name, Selected = true }).ToList();
                treeElementServer.DatabaseList = entries;
                // The four pushers share this one entry list.
                trafficLightPusher.DatabaseList = scalarLimitsPusher.DatabaseList = spectrumLimitsPusher.DatabaseList = physicalsPusher.DatabaseList = entries;
                trafficLightServer.KeyRegistered = true;
                // The event is raised before the immediate poll, and that poll runs only while the
                // connection is Online.
                DatabaseSelectionChanged?.Invoke(this, EventArgs.Empty);
                if (IsOnline)
                    trafficLightServer.Poll();
            }
        }

        public ConnectionState GetState()
        {
            lock (stateLock)
                return state;
        }

        /// <summary>
        /// Compares and assigns under the lock, but logs and raises StateChanged outside it. A slow
        /// event handler therefore does not block other threads reading the state, and setting the
        /// same state again raises nothing.
        /// </summary>
        private void SetState(ConnectionState value)
        {
            bool changed;
            lock (stateLock)
            {
                changed = state != value;
                state = value;
            }

            if (changed)
            {
                Log.Info(Server + ": " + value);
                StateChanged?.Invoke(this, Server);
            }
        }

        /// <summary>
        /// Runs synchronously on the caller's thread: one AboutInfo request, then the login if the
        /// server answers.
        /// </summary>
        public void Connect()
        {
            SetState(ConnectionState.Connecting);
            if (ServerAnswers())
                GoOnline();
            else
                SetState(ConnectionState.Offline);

            // Repeated Connect calls create only one timer. Its first tick comes after
            // WatchInterval, then one follows every WatchInterval.
            if (watch == null)
                watch = new Timer(s => Check(), null, WatchInterval, WatchInterval);
        }

        /// <summary>
        /// The timer is disposed first so that no later tick brings the connection back online. The
        /// seat is released only if it was held, that is, while the connection was Online.
        /// </summary>
        public void Disconnect()
        {
            if (watch != null)
                watch.Dispose();
            watch = null;
            bool wasOnline = IsOnline;
            StopPollers();
            if (wasOnline)
            {
                var release = new ReleaseAll(LicenceManager.Instance.ClientID, Server) { RequestService = ConnectorPlugin.WebRequestService };
                release.BeginSync();
            }

            // Check acts only in Online and Offline, so Disconnected is left alone by any tick
            // still pending.
            SetState(ConnectionState.Disconnected);
        }

        public List<string> Version()
        {
            var request = new AboutInfo(Server) { RequestService = ConnectorPlugin.WebRequestService };
            request.BeginSync();
            if (request.FinishedResult != Request.FinishedResults.OK)
                return new List<string>();
            // The time result is discarded: the list holds the build id and then the licence, or
            // is empty when the request failed.
            request.GetResults(out var buildId, out var licence, out var time);
            return new List<string> { buildId, licence };
        }

        /// <summary>The server's databases (the plant nodes below the server node); none are selected.</summary>
        public List<DbEntry> GetDatabaseList()
        {
            // A null answer from the tree server is treated as no nodes. Only plant nodes count,
            // each turned into the database part of its node key.
            var nodes = treeElementServer.GetDatabaseList(new NodeKey(Server)) ?? new PlantTreeNode[0];
            return nodes.Where(node => node.kind == WebServiceDef.LogViewService.NodeType.Plant)
                        .Select(node => new DbEntry { Name = new NodeKey(node.nodeKey).Database, Selected = false })
                        .ToList();
        }

        /// <summary>
        /// Only an exact type match counts; a handler registered for a base type does not match a
        /// derived one.
        /// </summary>
        public bool CanHandle(Type objectType)
        {
            lock (handlers)
                return handlers.ContainsKey(objectType);
        }

        /// <summary>
        /// The first registration for a type wins and a later one is silently ignored, so call
        /// UnRegister before replacing a handler.
        /// </summary>
        public void Register(Type objectType, ICacheHandler handler)
        {
            lock (handlers)
            {
                if (!handlers.ContainsKey(objectType))
                    handlers.Add(objectType, handler);
            }
        }

        public void UnRegister(Type objectType)
        {
            lock (handlers)
                handlers.Remove(objectType);
        }

        /// <summary>
        /// Returns false only for a request type that none of the branches handles. Tree and
        /// TreeNode requests only prefetch the node, so UnSubscribe has nothing to undo for them.
        /// </summary>
        public bool Subscribe(ConnectionRequestType request, NodeKey key)
        {
            var server = ServerFor(request);
            if (server != null)
                server.Register(key);
            else if (request == ConnectionRequestType.LastSpectrum)
                lastSpectrumServer.RegisterUpdate(key.ToString());
            else if (request == ConnectionRequestType.ConnectedToNode)
                machineStateServer.RegisterUpdate(key.ToString());
            else if (request == ConnectionRequestType.TreeNode || request == ConnectionRequestType.Tree)
                treeElementServer.Prefetch(key);
            else
                return false;
            return true;
        }

        /// <summary>
        /// Request types without a matching branch, Tree among them, are ignored.
        /// </summary>
        public void UnSubscribe(ConnectionRequestType request, NodeKey key)
        {
            var server = ServerFor(request);
            if (server != null)
                server.Unregister(key);
            else if (request == ConnectionRequestType.LastSpectrum)
                lastSpectrumServer.UnregisterUpdate(key.ToString());
            else if (request == ConnectionRequestType.ConnectedToNode)
                machineStateServer.UnregisterUpdate(key.ToString());
        }

        public void Invoke(ServerCommand command)
        {
            // A null argument list acts as an empty one, and first is then null.
            var args = command.ArgList ?? new List<object>();
            var first = args.Count > 0 ? args[0] : null;
            switch (command.Request)
            {
                case ConnectionRequestType.CheckForUpdates:
                case ConnectionRequestType.TreeNode:
                case ConnectionRequestType.Tree:
                    // Single keys come before the contents of key sequences, so the arguments k1,
                    // a list holding k2 and k3, and k4 give k1, k4, k2, k3.
                    var keys = args.OfType<NodeKey>().Concat(args.OfType<IEnumerable<NodeKey>>().SelectMany(k => k)).ToList();
                    if (command.Command == ServerCommandType.Sync)
                        treeElementServer.SyncUpdate(keys, args.OfType<int>().DefaultIfEmpty(1).First());
                    else if (command.Command == ServerCommandType.Prefetch)
                        treeElementServer.Prefetch(keys, args.OfType<int>().DefaultIfEmpty(3).First());
                    else if (keys.Count > 0)
                        treeElementServer.Update(keys.Cast<object>().ToList());
                    else
                        treeElementServer.Prefetch(new NodeKey(Server));
                    return;
                case ConnectionRequestType.PlantTreeElement:
                    var databases = args.OfType<string[]>().FirstOrDefault();
                    // The databases come from the first non-empty string array, otherwise from the
                    // selected DatabaseList. The search text is the last string argument, or null
                    // if there is none.
                    miscHandler.FindNodes(databases != null && databases.Length > 0 ? databases : DatabaseList.ToArray(), args.OfType<string>().LastOrDefault());
                    return;
                case ConnectionRequestType.Ancestors:
                case ConnectionRequestType.Ancestor:
                    if (command.Command == ServerCommandType.Sync)
                        miscHandler.GetAncestors((NodeKey)first);
                    else
                        miscHandler.GetAncestorsAsync((NodeKey)first);
                    return;
                case ConnectionRequestType.MoDInformation:
                    // A first argument that is not a string becomes null, and a missing list
                    // becomes an empty one.
                    modHandler.RequestMeasurementOnDemand(first as string, args.OfType<List<string>>().FirstOrDefault() ?? new List<string>());
                    return;
                case ConnectionRequestType.MveTags:
                    classicGuiHandler.SyncUpdateMveData((NodeKey)first);
                    return;
                case ConnectionRequestType.LastMeasTime:
                    if (command.Command == ServerCommandType.SimpleRequestWithResponse)
                        lastTimeServer.Sync(args);
                    else
                        lastTimeServer.Push(args);
                    return;
                case ConnectionRequestType.RequestAndUpdateContinuous:
                case ConnectionRequestType.RequestAndUpdateNonContinuous:
                    // A filter is registered only when the first argument is a Filters; the start
                    // or push below runs either way.
                    if (first is Filters filters)
                    {
                        if (command.Command == ServerCommandType.GetNotes)
                            logViewServer.RegisterNoteFilter(filters);
                        else
                            logViewServer.RegisterFilter(filters);
                    }

                    // A continuous request keeps the log view poller running, while a
                    // non-continuous one pushes once.
                    if (command.Request == ConnectionRequestType.RequestAndUpdateContinuous)
                        logViewServer.Start();
                    else
                        logViewServer.Push();
                    return;
            }

            // Every request type the first switch did not handle falls through to the generic
            // poller or pusher.
            var server = ServerFor(command.Request);
            if (server == null)
            {
                Log.Debug(Server + ": no server for " + command.Request + "/" + command.Command);
                return;
            }

            switch (command.Command)
            {
                case ServerCommandType.Sync:
                case ServerCommandType.UpdateSync:
                case ServerCommandType.SimpleRequestWithResponse:
                    // These commands need a non-null first argument, because first.ToString()
                    // throws a NullReferenceException on null.
                    server.SyncUpdate(first.ToString());
                    break;
                case ServerCommandType.PushCurrent:
                case ServerCommandType.SimpleRequest:
                case ServerCommandType.Reload:
                case ServerCommandType.Pull:
                    server.ForceUpdate(first.ToString());
                    break;
                default:
                    // A string first argument limits the push to that database; anything else
                    // pushes everything.
                    if (first is string database)
                        server.Push(database);
                    else
                        server.Push();
                    break;
            }
        }

        public void Invoke(PlotDataCommand command)
        {
            // Spectrum and RusSpectrum requests both read plot events, and every type not listed
            // here goes to GetPlotData.
            switch (command.Request)
            {
                case PlotRequestType.OnlineSpectrum:
                    plotDataHandler.GetOnlineSpectrum(command);
                    break;
                case PlotRequestType.SpectrumTime:
                    plotDataHandler.GetTimeData(command);
                    break;
                case PlotRequestType.Spectrum:
                case PlotRequestType.RusSpectrum:
                    plotDataHandler.GetPlotEvents(command);
                    break;
                default:
                    plotDataHandler.GetPlotData(command);
                    break;
            }
        }

        public TReturn Invoke<TReturn>(ServerQuery query) where TReturn : class
        {
            return default(TReturn);
        }

        /// <summary>The poller or pusher answering one kind of subscription or command.</summary>
        private ServerBase ServerFor(ConnectionRequestType request)
        {
            switch (request)
            {
                case ConnectionRequestType.TrafficLight:
                case ConnectionRequestType.AlarmStatus:
                    return trafficLightPusher;
                case ConnectionRequestType.LastMeasurements:
                    return lastMeasurementServer;
                case ConnectionRequestType.LastDayHistory:
                    return lastDayServer;
                case ConnectionRequestType.LastHourHistory:
                    return lastHourServer;
                case ConnectionRequestType.LastSpectrum:
                    return lastSpectrumServer;
                case ConnectionRequestType.MeasPhysics:
                case ConnectionRequestType.NodeLabel:
                    return physicalsPusher;
                case ConnectionRequestType.ScalarLimits:
                case ConnectionRequestType.ScalarLimit:
                case ConnectionRequestType.Scallarlimit:
                case ConnectionRequestType.Limits:
                    return scalarLimitsPusher;
                case ConnectionRequestType.SpectrumLimits:
                case ConnectionRequestType.SpectrumLimit:
                case ConnectionRequestType.Spectrumlimit:
                    return spectrumLimitsPusher;
                default:
                    return null;
            }
        }

        /// <summary>Hands a poller's result to the cache handler registered for its type.</summary>
        private void Update(Type type, object requests, object o)
        {
            ICacheHandler handler;
            lock (handlers)
                handlers.TryGetValue(type, out handler);
            if (handler == null)
                return;
            try
            {
                handler.Convert(type, requests, o);
            }
            catch (Exception e)
            {
                Log.Error(Server + ": cache handler for " + type.Name + " failed", e);
            }
        }

        /// <summary>
        /// Any result other than OK counts as the server not answering.
        /// </summary>
        private bool ServerAnswers()
        {
            var request = new AboutInfo(Server) { RequestService = ConnectorPlugin.WebRequestService };
            request.BeginSync();
            return request.FinishedResult == Request.FinishedResults.OK;
        }

        /// <summary>
        /// Logs in (the licence seat). A seat the server refuses leaves the connection
        /// INSUFFICIENT_LICENSE, with no pollers; one it grants takes the connection online.
        /// </summary>
        private void GoOnline()
        {
            var login = new DoLogin(LicenceManager.Instance.ClientID, Server) { RequestService = ConnectorPlugin.WebRequestService };
            login.BeginSync();
            // A failed login request leaves the connection Offline, so the watch will try again at
            // its next tick.
            if (login.FinishedResult != Request.FinishedResults.OK)
            {
                SetState(ConnectionState.Offline);
                return;
            }

            login.GetResults(out var message);
            Log.Info(Server + ": login " + message);
            // A refused seat ends in INSUFFICIENT_LICENSE, which Check never acts on, so only a
            // new Connect tries again.
            if (message != UMDMessages.UMDOK)
            {
                Log.Error(Server + ": the server refused the licence seat (" + message + "); no server data is shown.");
                SetState(ConnectionState.INSUFFICIENT_LICENSE);
                return;
            }

            StartPolling();
        }

        /// <summary>Behind the licence seat: the connection is online, reads the machine state names and polls.</summary>
        private void StartPolling()
        {
            // The connection is Online before the pollers start, so IsOnline is already true while
            // they begin.
            SetState(ConnectionState.Online);
            machineStateNames = new MachineState(this);
            foreach (var poller in pollers)
                poller.Start();
        }

        /// <summary>
        /// Stops only the pollers; the state is left for the caller to set.
        /// </summary>
        private void StopPollers()
        {
            foreach (var poller in pollers)
                poller.Stop();
        }

        /// <summary>The watch: an online server that stops answering goes offline, an offline one that answers comes back.</summary>
        private void Check()
        {
            // Exchange returns the previous flag, so a tick that arrives while an earlier check is
            // still waiting on the server is skipped rather than run alongside it.
            if (Interlocked.Exchange(ref checking, 1) == 1)
                return;
            try
            {
                var current = GetState();
                // Connecting, Disconnected, Initialized and INSUFFICIENT_LICENSE are left
                // untouched by the watch.
                if (current != ConnectionState.Online && current != ConnectionState.Offline)
                    return;
                bool answers = ServerAnswers();
                if (current == ConnectionState.Online && !answers)
                {
                    StopPollers();
                    SetState(ConnectionState.Offline);
                }
                else if (current == ConnectionState.Offline && answers)
                {
                    // GoOnline may end Online, Offline or INSUFFICIENT_LICENSE; only a successful
                    // return prefetches the server's tree again.
                    GoOnline();
                    if (IsOnline)
                        treeElementServer.Prefetch(new NodeKey(Server));
                }
            }
            catch (Exception e)
            {
                // The exception is caught because one escaping a timer callback would go unhandled
                // on the thread pool and end the process.
                Log.Warn(Server + ": connection check failed", e);
            }
            finally
            {
                // Clearing the flag in finally lets the next tick check again even after a
                // failure.
                Interlocked.Exchange(ref checking, 0);
            }
        }
    }
}
