/*
 * Hosts the data model as a plugin. Once the host is assigned through PluginHost, OnLoad looks up
 * each needed host service by its full interface name and stores it in a public static field that
 * other data model code reads. It also attaches one cache handler per received data type to the
 * connection service and subscribes to user, setup and connection events. GetServiceObject hands
 * out this subsystem's four own services, creating each on first request. Start starts the
 * CompassData singleton and registers preference serialization surrogates, but only if OnLoad
 * already found the preference service. The event handlers then pass logins, server connection
 * changes and setup edits on to CompassData, the tree, the server and database providers and the
 * setup online server.
 */
using System;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.Plugin;
using NorsaVex.Compass.Setup;
using NorsaVex.Compass.Subsystem;
using NorsaVex.Compass.WebServiceDef;
using NorsaVex.Compass.WebServiceDef.ClassicViewServer;
using NorsaVex.Compass.WebServiceDef.LogViewService;
using NorsaVex.Compass.WebServiceDef.PlotServer;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using NorsaVex.CompassCore.DataCollectorFacade.Interfaces;
using log4net;
using NorsaVex.Compass.DataCollector.DataCollector.SetupHelpers;
using NorsaVex.Compass.AppModel;
using NorsaVex.Compass.EnvironmentData;
using NodeState = NorsaVex.Compass.WebServiceDef.LogViewService.NodeState;

namespace NorsaVex.Compass.DataModel
{
    public class DataModelSubsystem : ISubsystem, ISubSystemServices, IPluginAdaptor
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(DataModelSubsystem));
        /// <summary>
        /// Has the same signature as ISetupChangedHandler.SetupChanged, so that call can be wrapped
        /// and marshalled through ThreadTransferChannel.Invoke.
        /// </summary>
        private delegate void starter(ICommonTreeElement[] list, GlobalEnum.SetupChangeType cType);

        /// <summary>
        /// Each is created on first request in GetServiceObject and then reused, so one subsystem
        /// instance hands out a single object per service.
        /// </summary>
        private PlantNodeService plantNodeService;
        private DataCacheWrapper dataCacheWrapper;
        private GridDataConverters.OnlineMeasurementSetup onlineMeasurementSetup;

        /// <summary>
        /// OnLoad fills these static service fields. Each stays null if the host does not offer
        /// that service, and the "as" casts also leave it null when the returned object has another
        /// type.
        /// </summary>
        public static IUserService UserManagerService;
        public static IPreferenceService UserPreferenceService;
        public static ISetupModelService SetupModelService;
        public static ISetupModelDbService SetupModelDbService;
        public static IWebRequestService WebRequestService;
        public static IWorkSheetService SheetService;
        public static ISelectedNodeService NodeService;
        public static ITreeViewService TreeService;
        public static IWorkSpaceService WSService;
        public static IStatusBarService StatusBarService;
        public static ISetupService SetupService;
        public static INodeService PlantNodeService;
        public static IAnalyzerLightService AnalyzerLightService;
        public static IAnalyzerLightRequestService AnalyzerLightRequestService;
        public static IAOLManagerService AOLManagerService;
        public static IConnectionService ConnectionService;
        /// <summary>
        /// Set through PluginHost. Without it, OnLoad only logs an error and fetches nothing.
        /// </summary>
        private IPluginHost host;

        /// <summary>
        /// CompassData is started before the surrogates are registered, and registration does
        /// nothing while the preference service is still null.
        /// </summary>
        public void Start()
        {
            CompassData.GetCompassData().Start();
            registerSerializationSurrogates();
        }

        /// <summary>
        /// Stopping is always allowed.
        /// </summary>
        public bool CanStop()
        {
            return true;
        }

        /// <summary>
        /// Stops the same CompassData singleton that Start started.
        /// </summary>
        public void Stop()
        {
            CompassData.GetCompassData().Stop();
        }

        /// <summary>
        /// Raised after a new user's login has refreshed the tree, preferences and machine state.
        /// It is also raised after every connection-state change of a Compass-type server.
        /// </summary>
        public static event GlobalDelegates.SimpleDelegate NewUserLoggedIn;

        /// <summary>
        /// Only GetServiceObject assigns this, so it stays null until ISetupChangedHandler has been
        /// requested. The SetupChanged, RequestChangePlantName and RequestClosingPlant handlers use
        /// it directly and rely on that request having happened first. Because it is static, all
        /// subsystem instances share it.
        /// </summary>
        public static ISetupChangedHandler SetupChange { get; private set; }

        /// <summary>
        /// Each get returns a new list holding the full type names of the four offered services.
        /// Each string has to equal a case label in GetServiceObject, or that service cannot be
        /// obtained.
        /// </summary>
        public System.Collections.ArrayList SubSystemServices
        {
            get
            {
                System.Collections.ArrayList temp = new System.Collections.ArrayList();
                Type tempType;

                //add services
                tempType = typeof(INodeService);
                temp.Add(tempType.FullName);
                tempType = typeof(IDataCacheWrapper);
                temp.Add(tempType.FullName);
                tempType = typeof (ISetupChangedHandler);
                temp.Add(tempType.FullName);
                tempType = typeof (IOnlineMeasurementSetup);
                temp.Add(tempType.FullName);

                //return array
                return temp;
            }
        }

        /// <summary>
        /// Maps a full interface name to the matching service and creates the service on first use.
        /// Any other name, including null, matches no case and yields null.
        /// </summary>
        public IPluginService GetServiceObject(string serviceName)
        {
            switch (serviceName)
            {
                case "NorsaVex.Compass.Plugin.INodeService":
                    if (plantNodeService == null)
                        plantNodeService = new PlantNodeService();
                    return plantNodeService;
                case "NorsaVex.CompassCore.DataCollectorFacade.Interfaces.IDataCacheWrapper":
                    if (dataCacheWrapper == null)
                        dataCacheWrapper = new DataCacheWrapper();
                    return dataCacheWrapper;

                case "NorsaVex.CompassCore.DataCollectorFacade.Interfaces.IOnlineMeasurementSetup":
                    if (onlineMeasurementSetup == null)
                        onlineMeasurementSetup = new GridDataConverters.OnlineMeasurementSetup();
                    return (onlineMeasurementSetup);
                // Unlike the other three, this instance is kept in the static SetupChange
                // property. Once any subsystem instance has created it, every instance returns
                // that same handler.
                case "NorsaVex.Compass.DataCollector.DataCollector.SetupHelpers.ISetupChangedHandler":
                    if (SetupChange == null)
                        SetupChange = new GridDataConverters.SetupChangedHandler();
                    // The cast holds because SetupChange is only ever assigned a
                    // SetupChangedHandler, and only here.
                    return (GridDataConverters.SetupChangedHandler) SetupChange;
            }
            return null;
        }

        public string PluginName
        {
            get { return "DataModelSubsystem"; }
        }

        public void OnLoad()
        {
            // Each service is fetched only after HasPluginService confirms it. A missing user,
            // preference or web request service is logged as an error. The others are skipped
            // silently, and their static field keeps whatever value it already had.
            if (host != null)
            {
                //initialize IUserService
                if (host.HasPluginService("NorsaVex.Compass.Plugin.IUserService"))
                {
                    UserManagerService = host.GetPluginService("NorsaVex.Compass.Plugin.IUserService") as IUserService;
                    // The login and CVM-switch handlers are attached right after the lookup, so
                    // they fire for every later login or switch.
                    UserManagerService.NewUserLoggedIn += UserManagerService_NewUserLoggedIn;
                    UserManagerService.BeforeCVMSwitching += UserManagerService_BeforeCVMSwitching;
                }
                else
                    log.Error("No user service was found!");

                //initialize IPreferenceService
                if (host.HasPluginService("NorsaVex.Compass.Plugin.IPreferenceService"))
                {
                    UserPreferenceService = host.GetPluginService("NorsaVex.Compass.Plugin.IPreferenceService") as IPreferenceService;
                }
                else
                    log.Error("No preference service was found!");

                //initialize IWebRequestService
                if (host.HasPluginService("NorsaVex.Compass.Plugin.IWebRequestService"))
                {
                    WebRequestService = host.GetPluginService("NorsaVex.Compass.Plugin.IWebRequestService") as IWebRequestService;
                }
                else
                    log.Error("No web request service was found!");

                //initialize ISelectedNodeService
                if (host.HasPluginService("NorsaVex.Compass.Plugin.ISelectedNodeService"))
                {
                    NodeService = host.GetPluginService("NorsaVex.Compass.Plugin.ISelectedNodeService") as ISelectedNodeService;
                }

                //initialize ITreeViewService
                if (host.HasPluginService("NorsaVex.Compass.Plugin.ITreeViewService"))
                {
                    TreeService = host.GetPluginService("NorsaVex.Compass.Plugin.ITreeViewService") as ITreeViewService;
                }

                //initialize IWorkspaceService
                if (host.HasPluginService("NorsaVex.Compass.Plugin.IWorkSpaceService"))
                {
                    WSService = host.GetPluginService("NorsaVex.Compass.Plugin.IWorkSpaceService") as IWorkSpaceService;
                }

                //initialize ISetupService
                if (host.HasPluginService("NorsaVex.Compass.Setup.ISetupService"))
                {
                    SetupService = host.GetPluginService("NorsaVex.Compass.Setup.ISetupService") as ISetupService;
                    SetupService.UpdateTree += ss_UpdateTree;
                }

                //initialize ISetupModelService
                if (host.HasPluginService("NorsaVex.Compass.Setup.ISetupModelService"))
                {
                    SetupModelService = host.GetPluginService("NorsaVex.Compass.Setup.ISetupModelService") as ISetupModelService;
                    if (SetupModelService != null)
                    {
                        // The three setup model handlers are attached only after the null check,
                        // so a wrongly typed service object gets no subscriptions.
                        SetupModelService.SetupChanged += SetupModelService_SetupChanged;
                        SetupModelService.SetupStateChanged += SetupModelService_SetupStateChanged;
                        SetupModelService.RequestChangePlantName += SetupModelService_RequestChangePlantName;
                    }
                }

                //initialize ISetupModelDbService
                if (host.HasPluginService("NorsaVex.Compass.Setup.ISetupModelDbService"))
                {
                    SetupModelDbService = host.GetPluginService("NorsaVex.Compass.Setup.ISetupModelDbService") as ISetupModelDbService;
                    SetupModelDbService.RequestClosingPlant += SetupModelDbService_RequestClosingPlant;
                }

                //initialize IWorkSheetService
                if (host.HasPluginService("NorsaVex.Compass.Plugin.IWorkSheetService"))
                {
                    SheetService = host.GetPluginService("NorsaVex.Compass.Plugin.IWorkSheetService") as IWorkSheetService;
                }

                //initialize IStatusBarService
                if (host.HasPluginService("NorsaVex.Compass.Plugin.IStatusBarService"))
                {
                    StatusBarService = host.GetPluginService("NorsaVex.Compass.Plugin.IStatusBarService") as IStatusBarService;
                }

                //initialize IPlantNodeService
                if (host.HasPluginService("NorsaVex.Compass.Plugin.INodeService"))
                {
                    PlantNodeService = host.GetPluginService("NorsaVex.Compass.Plugin.INodeService") as INodeService;
                }

                //initialize IAnalyzerLightService
                if (host.HasPluginService("NorsaVex.Compass.Plugin.IAnalyzerLightService"))
                {
                    AnalyzerLightService = host.GetPluginService("NorsaVex.Compass.Plugin.IAnalyzerLightService") as IAnalyzerLightService;
                }

                //initialize IAOLManagerService
                if (host.HasPluginService("NorsaVex.Compass.Plugin.IAOLManagerService"))
                {
                    AOLManagerService = host.GetPluginService("NorsaVex.Compass.Plugin.IAOLManagerService") as IAOLManagerService;
                }

                //initialize IAnalyzerLightRequestService
                if (host.HasPluginService("NorsaVex.Compass.Plugin.IAnalyzerLightRequestService"))
                {
                    AnalyzerLightRequestService = host.GetPluginService("NorsaVex.Compass.Plugin.IAnalyzerLightRequestService") as IAnalyzerLightRequestService;
                }

                //initialize IConnectionService
                if (host.HasPluginService("NorsaVex.CompassCore.DataCollectorFacade.Interfaces.IConnectionService"))
                {
                    ConnectionService = host.GetPluginService("NorsaVex.CompassCore.DataCollectorFacade.Interfaces.IConnectionService") as IConnectionService;
                }

                //register ConnectionService cache handlers
                if (ConnectionService != null)
                {
                    // Cache handlers are attached only when a connection service was found. Each
                    // Attach binds one received data type to a handler. plotCacheHandler serves
                    // nine types: ArrayTicks, Dut, RuCdInfo, Profile, SpectrumInfo, MixedPoint,
                    // Mst, Di and SegData.
                    ConnectionService.Attach(typeof(PlantTreeNode), elementHandler);
                    ConnectionService.Attach(typeof(CurMachineState), mStateHandler);
                    ConnectionService.Attach(typeof(NodeDetailsEx3), nodeDetailsHandler);
                    ConnectionService.Attach(typeof(NodeState), trafficLightHandler);
                    ConnectionService.Attach(typeof(PlantNode), trafficDeltaHandler);
                    ConnectionService.Attach(typeof(HourPoint), lastHourHandler);
                    ConnectionService.Attach(typeof(DayPoint), lastDayHandler);
                    ConnectionService.Attach(typeof(Point), lastMeasHandler);
                    ConnectionService.Attach(typeof(Spectrum), lastSpectrumHandler);
                    ConnectionService.Attach(typeof(SpectrumLimits), spectrumLimitHandler);
                    ConnectionService.Attach(typeof(ScalarLimits), scalarLimitHandler);
                    ConnectionService.Attach(typeof(ArrayTicks), plotCacheHandler);
                    ConnectionService.Attach(typeof(Dut), plotCacheHandler);
                    ConnectionService.Attach(typeof(RuCdInfo), plotCacheHandler);
                    ConnectionService.Attach(typeof(Profile), plotCacheHandler);
                    ConnectionService.Attach(typeof(SpectrumInfo), plotCacheHandler);
                    ConnectionService.Attach(typeof(MixedPoint), plotCacheHandler);
                    ConnectionService.Attach(typeof(Mst), plotCacheHandler);
                    ConnectionService.Attach(typeof(Di), plotCacheHandler);
                    ConnectionService.Attach(typeof(TimeStamps), timeStampHandler);
                    ConnectionService.Attach(typeof(AlarmItem), alarmHandler);
                    ConnectionService.Attach(typeof(NoteItem), noteHandler);
                    ConnectionService.Attach(typeof(VectorDrawing), classicHandler);
                    ConnectionService.Attach(typeof(Ancestor), ancestorHandler);
                    ConnectionService.Attach(typeof(OPCAlarmTag), onlineTrafficCacheHandler);
                    ConnectionService.Attach(typeof(OpcPoint), onlineDataCacheHandler);
                    ConnectionService.Attach(typeof(ICommonTreeElement), onlineElementCacheHandler);
                    //pseudo element handler
                    ConnectionService.Attach(typeof(ResourceNodeElement), onlinePseudoElementCacheHandler);                    
                    ConnectionService.Attach(typeof(WebServiceDef.UserService.MoDResponse), modErrorCacheHandler);
                    ConnectionService.Attach(typeof(SegData), plotCacheHandler);

                    // Subscribed after all Attach calls, so connection-change handling starts with
                    // every cache handler already registered.
                    ConnectionService.ServerConnectionChanged += ConnectionServiceServerConnectionChanged;
                }

                // Started whenever a host exists, even if none of the services above were found.
                SynchronizationServer.Instance.StartSyncronizationServer(host);
            }
            else
                log.Error("No plugin host was found!");
        }

        /// <summary>
        /// Handler instances are created together with the subsystem, one per field, and live as
        /// long as it does. OnLoad attaches each of them to one or more data types.
        /// </summary>
        private ICacheHandler elementHandler = new CacheHandlers.ElementCacheHandler();
        private ICacheHandler mStateHandler = new CacheHandlers.MachineStateCacheHandler();
        private ICacheHandler nodeDetailsHandler = new CacheHandlers.NodeDetailsCacheHandler();
        private ICacheHandler trafficLightHandler = new CacheHandlers.TrafficLightCacheHandler();
        private ICacheHandler trafficDeltaHandler = new CacheHandlers.TrafficDeltaCacheHandler();
        private ICacheHandler lastHourHandler = new CacheHandlers.LastHourCacheHandler();
        private ICacheHandler lastDayHandler = new CacheHandlers.LastDayCacheHandler();
        private ICacheHandler lastMeasHandler = new CacheHandlers.LastMeasurementCacheHandler();
        private ICacheHandler lastSpectrumHandler = new CacheHandlers.LastSpectrumCacheHandler();
        private ICacheHandler spectrumLimitHandler = new CacheHandlers.SpectrumLimitCacheHandler();
        private ICacheHandler scalarLimitHandler = new CacheHandlers.ScalarLimitCacheHandler();
        private ICacheHandler plotCacheHandler = new CacheHandlers.PlotCacheHandler();
        private ICacheHandler timeStampHandler = new CacheHandlers.TimestampCacheHandler();
        private ICacheHandler alarmHandler = new CacheHandlers.AlarmCacheHandler();
        private ICacheHandler noteHandler = new CacheHandlers.NoteCacheHandler();
        private ICacheHandler classicHandler = new CacheHandlers.ClassicCacheHandler();
        private ICacheHandler ancestorHandler = new CacheHandlers.AncestorHandler();
        private ICacheHandler onlineTrafficCacheHandler = new CacheHandlers.OnlineTrafficCacheHandler();
        private ICacheHandler onlineDataCacheHandler = new CacheHandlers.OPCPointCacheHandler();
        private ICacheHandler onlineElementCacheHandler = new CacheHandlers.OnlineElementCacheHandler();
        private ICacheHandler onlinePseudoElementCacheHandler = new CacheHandlers.OnlinePseudoElementCacheHandler();
        private ICacheHandler modErrorCacheHandler = new CacheHandlers.ModErrorCacheHandler();

        /// <summary>
        /// Static handler for ServerConnectionChanged. Servers of any type other than Compass are
        /// ignored entirely, and no event is raised for them.
        /// </summary>
        private static void ConnectionServiceServerConnectionChanged(object obj)
        {
            var server = (IServerConnection)obj;
            if (server.Type == ConnectorType.Compass)
            {
                // A new SelectedServerProvider is created for each notification, and the server is
                // added to it or removed from it depending on the state.
                var pr = new Compass.AppModel.SelectedServerProvider();
                // The state is read once and used both by the switch and by the Disconnected check
                // below.
                ConnectionState state = server.GetState();
                switch (state)
                {
                    case ConnectionState.Connected:
                    case ConnectionState.Connecting:
                    case ConnectionState.Synchronizing:
                    case ConnectionState.Reconnecting:
                        // Each connected, connecting, synchronizing or reconnecting notification
                        // subscribes once (a repeated notification replaces the subscription); Add
                        // keeps a server once.
                        server.DatabaseSelectionChanged -= ConnectionDatabaseSelectionChanged;
                        server.DatabaseSelectionChanged += ConnectionDatabaseSelectionChanged;
                        pr.Add(server);
                        break;
                }

                // States other than Disconnected and the four in the switch change nothing here,
                // but they still reach the NewUserLoggedIn raise below.
                if (state == ConnectionState.Disconnected)
                {
                    // when server connection is closed the event and server object are passed to the selected server provider
                    // so that the provider will remove the server object from its .selectedservers list
                    server.DatabaseSelectionChanged -= ConnectionDatabaseSelectionChanged;
                    pr.Remove(server);
                    // and its node leaves the plant tree, with its plants
                    TreeService.RemoveNode(new NodeKey(server.Server));
                }
                // when a user logs in/out trigger the event
                if (NewUserLoggedIn != null)
                    NewUserLoggedIn();
            }
        }

        /// <summary>
        /// Runs when a subscribed server's database selection changes. It stores the server name
        /// with its current database list in a SelectedDatabaseProvider for that server, then shows
        /// the server in the CompassData tree. The cast throws if the sender is not an
        /// IServerConnection, and a null sender skips all the work.
        /// </summary>
        private static void ConnectionDatabaseSelectionChanged(object sender, EventArgs e)
        {
            var server = (IServerConnection)sender;
            if (server != null)
            {
                // when a server connection gets opened or closed this will trigger the database selection changed event
                // which we can then send back to the selected server provider 
                // but only so it can update the selected database with a database of the server we are interested in
                var spr = new Compass.AppModel.SelectedDatabaseProvider(server.Server);
                spr.Update(new SelectedDatabases(server.Server, server.DatabaseList));
                CompassData.GetCompassData().Tree.ShowServer(server);
            }
        }

        /// <summary>
        /// Detaches the setup model handlers and the connection-change handler only when the setup
        /// model service was found. It then stops the OPC clients of the CompassData tree in every
        /// case.
        /// </summary>
        public void OnUnLoad()
        {
            if (SetupModelService != null)
            {
                SetupModelService.SetupChanged -= SetupModelService_SetupChanged;
                SetupModelService.SetupStateChanged -= SetupModelService_SetupStateChanged;
                SetupModelService.RequestChangePlantName -= SetupModelService_RequestChangePlantName;
                ConnectionService.ServerConnectionChanged -= ConnectionServiceServerConnectionChanged;
            }

            CompassData.GetCompassData().Tree.StopOpcClients();
        }

        public string PluginType
        {
            get { return typeof(DataModelSubsystem).FullName; }
        }

        public IPluginHost PluginHost
        {
            get { return host; }
            set { host = value; }
        }

        private void ss_UpdateTree(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// When a setup DB service was found, this closes the setup database with the CvmSwitching
        /// context before the switch.
        /// </summary>
        private void UserManagerService_BeforeCVMSwitching()
        {
            if (SetupModelDbService != null) SetupModelDbService.CloseDB(GlobalEnum.SetupCloseContext.CvmSwitching);
        }

        /// <summary>
        /// OPC clients are stopped before the tree is closed and refreshed for the new user.
        /// Preferences are restored and the machine state is initialised before NewUserLoggedIn
        /// subscribers run, and CompassData is refreshed last. The preference restore is skipped
        /// when no preference service was found.
        /// </summary>
        private void UserManagerService_NewUserLoggedIn()
        {
            //cancel OPC timers
            CompassData.GetCompassData().Tree.StopOpcClients();

            //refresh navigator
            CompassData.GetCompassData().Tree.Closing();
            CompassData.GetCompassData().Tree.Refresh();

            if (UserPreferenceService != null)
                UserPreferenceService.RestoreUserPreferences();

            //initialize machine state service
            MachineState.Instance.Init();

            //raise event
            if (NewUserLoggedIn != null)
                NewUserLoggedIn();

            CompassData.GetCompassData().Refresh();

        }

        /// <summary>
        /// Helper method to register serialization surrogates in UserPreferenceService
        /// </summary>
        private void registerSerializationSurrogates()
        {
            // The twelve types are registered only when OnLoad found the preference service.
            if (UserPreferenceService != null)
            {
                UserPreferenceService.RegisterSerializationSurrogate(typeof(NodeDetailsEx3));
                UserPreferenceService.RegisterSerializationSurrogate(typeof(Filters));
                UserPreferenceService.RegisterSerializationSurrogate(typeof(CPoint));
                UserPreferenceService.RegisterSerializationSurrogate(typeof(Point));
                UserPreferenceService.RegisterSerializationSurrogate(typeof(Profile));
                UserPreferenceService.RegisterSerializationSurrogate(typeof(ProfilePoint));
                UserPreferenceService.RegisterSerializationSurrogate(typeof(Spectrum));
                UserPreferenceService.RegisterSerializationSurrogate(typeof(VectorDrawing));
                UserPreferenceService.RegisterSerializationSurrogate(typeof(ArcVector));
                UserPreferenceService.RegisterSerializationSurrogate(typeof(LineVector));
                UserPreferenceService.RegisterSerializationSurrogate(typeof(TextVector));
                UserPreferenceService.RegisterSerializationSurrogate(typeof(LinePoint));
            }
        }

        private void SetupModelService_SetupChanged(ICommonTreeElement[] list, GlobalEnum.SetupChangeType cType)
        {
            // When called off the thread that owns ThreadTransferChannel, the change goes through
            // Invoke with the starter delegate, so SetupChange.SetupChanged runs on that thread.
            // Otherwise it is called directly.
            if (GlobalSettings.ThreadTransferChannel.InvokeRequired)
                GlobalSettings.ThreadTransferChannel.Invoke(new starter(SetupChange.SetupChanged), new object[] { list, cType });
            else
                SetupChange.SetupChanged(list, cType);
        }

        /// <summary>
        /// The command is sent only when a connection to the setup online server exists. The local
        /// active-state update below runs in either case, marshalled the same way as SetupChanged.
        /// </summary>
        private void SetupModelService_SetupStateChanged(NodeKey key)
        {
            // Compass will communicate the change of the node-state on the setup work data over the
            // online server. We (the client) have to inform the server about it.
            // Upon this the online server notifies other clients about the change.
            var connection = ConnectionService.GetConnection(GlobalSettings.SetupOnlineServer);
            // ArgList holds a single element: a one-element NodeKey array containing the changed
            // key.
            var command = new CompassCore.DataCollectorFacade.Commands.ServerCommand
            {
                Request = ConnectionRequestType.SetSetupState,
                Command = ServerCommandType.Void,
                ArgList = new System.Collections.Generic.List<object> { new[] { key } }
            };
            if (connection != null)
                connection.Invoke(command);

            // Update here, because updateChildNodes in CompassData is not getting the already changed state
            // because of asyncronous online service connection
            //need to refresh menus, icons etc. so call through CompassData
            if (GlobalSettings.ThreadTransferChannel.InvokeRequired)
                GlobalSettings.ThreadTransferChannel.Invoke(new GlobalDelegates.DelegateForNodeKey(CompassData.GetCompassData().Tree.HandleActiveState), new object[] { key });
            else
                CompassData.GetCompassData().Tree.HandleActiveState(key);
        }

        /// <summary>
        /// Everything here, including the rename in SetupChange, happens only when a connection to
        /// the setup online server exists. The steps run in order: the connection is disconnected,
        /// SetupChange changes the database name and returns the affected plant keys, those keys
        /// are sent in one SetSetupState command, and the connection is reconnected.
        /// </summary>
        private void SetupModelService_RequestChangePlantName(string oldName, string newName)
        {
            var connection = ConnectionService.GetConnection(GlobalSettings.SetupOnlineServer);
            if (connection != null)
            {
                connection.Disconnect();
                System.Collections.Generic.List<NodeKey> plantSet = SetupChange.ChangeDatabaseName(oldName, newName);
                var command = new CompassCore.DataCollectorFacade.Commands.ServerCommand
                {
                    Request = ConnectionRequestType.SetSetupState,
                    Command = ServerCommandType.Void,
                    ArgList = new System.Collections.Generic.List<object> { plantSet }
                };
                connection.Invoke(command);
                connection.Connect();
            }
        }

        private void SetupModelDbService_RequestClosingPlant(NodeKey key)
        {
            // The closing flag is set on the shared handler before the online-server connection is
            // dropped.
            SetupChange.PlantIsClosing = true;
            // Explicitly disconnect from the online-server here.
            // This is necessary to remove events atached from ConnectionService (IConnectionService) to the
            // atached events in the SetupModelSubsystem client
            // It also removes events that are still attached to the event manager in setup db service
            var connection = ConnectionService.GetConnection(GlobalSettings.SetupOnlineServer);
            if (connection != null)
                connection.Disconnect();
        }
    }
}
