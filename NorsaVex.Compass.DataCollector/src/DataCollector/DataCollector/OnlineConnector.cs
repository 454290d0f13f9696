/*
 * Connects the data collector to a device server in online mode. It owns four poll servers (online
 * details, online limits, live traffic, direct measurement) and a plot data handler, and routes
 * their ServerUpdate results through Update to the cache handler registered for the result's type.
 * Callers add node keys to a poll server with Subscribe and UnSubscribe, and use the Invoke
 * overloads to push, reload or ping servers and to answer setup queries from the plugin's setup
 * model. Connect must run before any call that touches LiveTraffic or DirectMeasurement, because
 * those two are created only there. A result whose type has no registered cache handler is
 * dropped.
 */
namespace NorsaVex.Compass.DataCollector.DataCollector
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using NorsaVex.Compass.CommonDataModel;
    using NorsaVex.Compass.DataCollector.DataCollector.Servers;
    using NorsaVex.Compass.DataCollector.DataCollector.SetupHelpers;
    using NorsaVex.Compass.DataModel;
    using NorsaVex.Compass.WebServiceDef;
    using NorsaVex.Compass.WebServiceDef.LogViewService;
    using NorsaVex.CompassCore.DataCollectorFacade.Commands;
    using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
    using NorsaVex.CompassCore.DataCollectorFacade.Interfaces;
    using NodeState = NorsaVex.Compass.CommonDataModel.NodeState;
    using NodeType = NorsaVex.Compass.CommonDataModel.NodeType;

    /// <summary>
    /// Implementation of an online connector interface.
    /// </summary>
    public class OnlineConnector : IServerConnection
    {
        /// <summary>
        /// Backing field.
        /// </summary>
        private ConnectionState state;

        /// <summary>
        /// List of supported types.
        /// </summary>
        private Dictionary<Type, ICacheHandler> handlers = new Dictionary<Type, ICacheHandler>();

        /// <summary>
        /// List of implemented types.
        /// </summary>
        private List<Type> implementedTypes = new List<Type>();

        /// <summary>
        /// The online details server.
        /// </summary>
        internal OnlineDetails OnlineDetails = new OnlineDetails();

        /// <summary>
        /// The online limits server.
        /// </summary>
        internal OnlineLimits OnlineLimits = new OnlineLimits();

        /// <summary>
        /// Returned by GetDatabaseList; it is assigned only in CreatePollServers.
        /// </summary>
        private List<DbEntry> fullList;

        /// <summary>
        /// Set by Connect to a one-element list holding the open plant's database.
        /// </summary>
        private List<string> databaseList;

        /// <summary>
        /// Created in the constructor with the device name.
        /// </summary>
        private MiscHandler misc;

        /// <summary>
        /// Device name given at construction; it is the argument passed with every StateChanged
        /// event.
        /// </summary>
        private readonly string server;

        private readonly SetupServiceInterfaceClass setup;

        /// <summary>
        /// The live traffic server.
        /// </summary>
        internal LiveTrafficServer LiveTraffic;

        /// <summary>
        /// The direct measurement server.
        /// </summary>
        internal DirectMeasurementServer DirectMeasurement;

        /// <summary>
        /// Built for this device in the constructor; its ServerUpdate is hooked to Update in
        /// CreatePollServers, so online spectrum results reach the cache handlers.
        /// </summary>
        private PlotDataHandler plotDataHandler;

        /// <summary>
        /// Initializes a new instance of the OnlineConnector class.
        /// </summary>
        /// <param name="deviceName">Name of the device.</param>
        /// <param name="setup"> The connection interface to the setup server.</param>
        public OnlineConnector(string deviceName, SetupServiceInterfaceClass setup)
        {
            server = deviceName;

            this.setup = setup;

            State = ConnectionState.Initialized;

            plotDataHandler = new PlotDataHandler(server);

            misc = new MiscHandler(server);
        }

        /// <summary>
        /// State changed event handler.
        /// </summary>
        public event EventHandler<string> StateChanged;

        /// <summary>
        /// Gets the connection state.
        /// </summary>
        private ConnectionState State
        {
            get
            {
                return state;
            }

            set
            {
                // StateChanged is raised only on a real change, so setting Connected twice in a
                // row fires the event once.
                bool hasChanged = !(state == value);

                state = value;

                if (hasChanged && StateChanged != null)
                {
                    // Listeners get the device name rather than the new state, so they must call
                    // GetState to read it.
                    StateChanged(this, Server);
                }
            }
        }

        /// <summary>
        /// Gets or sets the Setup.
        /// </summary>
        public SetupServiceInterfaceClass Setup
        {
            get
            {
                return setup;
            }

            set
            {
            }
        }

        /// <summary>
        /// Server go online.
        /// </summary>
        public void Connect()
        {
            // Must come first: it creates LiveTraffic and DirectMeasurement and hooks every
            // server's ServerUpdate to Update before setup can call back into this object.
            CreatePollServers();

            // Setup cache pushes use the same Update dispatch as the poll servers, so both reach
            // the handlers registered for their type.
            Setup.RegisterCacheDelegate(Update);

            //Livetraffic update to online server
            Setup.RegisterLiveUpdateDelegate(RefreshOnline);

            // Only the plant's current database is listed, so the list always has exactly one
            // entry after Connect.
            DatabaseList = new List<string> { ConnectorPlugin.Instance.SetupChangedHandler.Plant.Key.Database };

            // Set last so IsOnline turns true only after the servers and delegates are in place.
            State = ConnectionState.Connected;
        }

        /// <summary>
        /// Server go offline.
        /// </summary>
        public void Disconnect()
        {
            // The state changes before cleanup, so StateChanged listeners see Disconnecting while
            // the servers are being stopped.
            State = ConnectionState.Disconnecting;

            StopPollServers();
        }

        /// <summary>
        /// Check whether an implementation exists.
        /// </summary>
        /// <param name="objectType">Queried type.</param>
        /// <returns>A value indicating whether an implementation exists.</returns>
        public bool CanHandle(Type objectType)
        {
            // Reads implementedTypes, which Register and UnRegister keep in step with the handlers
            // dictionary.
            return implementedTypes.Contains(objectType);
        }

        /// <summary>
        /// Registration mechanism.
        /// </summary>
        /// <param name="objectType">System type.</param>
        /// <param name="handler">The corresponding parser.</param>
        public void Register(Type objectType, ICacheHandler handler)
        {
            // A duplicate registration is ignored, so the first handler for a type stays until
            // UnRegister removes it.
            if (!handlers.ContainsKey(objectType))
            {
                handlers.Add(objectType, handler);
                implementedTypes.Add(objectType);
            }
        }

        /// <summary>
        /// Unregistration mechanism.
        /// </summary>
        /// <param name="objectType">System type.</param>
        public void UnRegister(Type objectType)
        {
            if (handlers.ContainsKey(objectType))
            {
                // Both collections change together, which keeps CanHandle and the dictionary
                // lookup in Update in agreement.
                handlers.Remove(objectType);
                implementedTypes.Remove(objectType);
            }
        }

        /// <summary>
        /// Adds a subscriber to the connection based on input type.
        /// </summary>
        /// <param name="request">kind of subscription.</param>
        /// <param name="key">Node Key of monitored node.</param>
        /// <returns>Returns TRUE if successful subscribed.</returns>
        public bool Subscribe(ConnectionRequestType request, NodeKey key)
        {
            // LastMeasurements and DirectMeasurement both feed the same DirectMeasurement server.
            switch (request)
            {
                case ConnectionRequestType.LiveTraffic:
                    LiveTraffic.Register(key);
                    break;
                case ConnectionRequestType.OnlineDetails:
                    OnlineDetails.Register(key);
                    break;
                case ConnectionRequestType.OnlineLimits:
                    OnlineLimits.Register(key);
                    break;
                case ConnectionRequestType.LastMeasurements:
                case ConnectionRequestType.DirectMeasurement:
                    DirectMeasurement.Register(key);
                    break;
                default:
                    break;
            }

            // Returns true for every request type, including those the switch ignores.
            return true;
        }

        /// <summary>
        /// Removes a subscriber from the connection based on input type.
        /// </summary>
        /// <param name="request">kind of subscription.</param>
        /// <param name="key">Node Key of monitored node.</param>
        public void UnSubscribe(ConnectionRequestType request, NodeKey key)
        {
            // Uses the same mapping as Subscribe, so a key added under one request type is removed
            // from the same server.
            switch (request)
            {
                case ConnectionRequestType.LiveTraffic:
                    LiveTraffic.Unregister(key);
                    break;
                case ConnectionRequestType.OnlineDetails:
                    OnlineDetails.Unregister(key);
                    break;
                case ConnectionRequestType.OnlineLimits:
                    OnlineLimits.Unregister(key);
                    break;
                case ConnectionRequestType.LastMeasurements:
                case ConnectionRequestType.DirectMeasurement:
                    DirectMeasurement.Unregister(key);
                    break;

                // Do nothing case!!!!
                case ConnectionRequestType.AmplitudePhaseConnector:
                case ConnectionRequestType.RecordMeasurementSpectrum:
                case ConnectionRequestType.SpectrumMetadata:
                case ConnectionRequestType.SpectrumMeasurement:
                default:
                    break;
            }
        }

        /// <summary>
        /// Invokes a server command.
        /// </summary>
        /// <param name="command">The command.</param>
        public void Invoke(ServerCommand command)
        {
            // Every branch reads positional arguments from command.ArgList cast to List<object>;
            // any other collection type makes the cast throw InvalidCastException.
            switch (command.Request)
            {
                case ConnectionRequestType.OnlineDetails:
                    switch (command.Command)
                    {
                        case ServerCommandType.Initialize:
                            OnlineDetails.Push();
                            break;
                        case ServerCommandType.Stop:
                            // Should do nothing!!!
                            break;
                        case ServerCommandType.Reload:
                            // The first argument is turned into a string that tells the server
                            // what to update.
                            OnlineDetails.Update(((List<object>)command.ArgList)[0].ToString());
                            break;
                        case ServerCommandType.Ping:
                            {
                                // The "as" cast gives null when the first argument is not a
                                // NodeKey.
                                var nodekey = ((List<object>)command.ArgList)[0] as NodeKey;
                                var provider = new SetupNodeDetailsSource(nodekey);

                                // ReSharper disable once UseObjectOrCollectionInitializer
                                var details = provider.Details;

                                // The cache is written only when the provider found details, so a
                                // miss leaves any earlier entry in place.
                                if (details != null)
                                {
                                    ConnectorPlugin.Instance.DataCacheWrapper.InsertSpecial(SpecialDataCacheClasses.SetupNodeDetails, nodekey, new object[] { details });
                                }

                                break;
                            }
                    }

                    break;

                case ConnectionRequestType.LiveTraffic:
                    switch (command.Command)
                    {
                        case ServerCommandType.Initialize:
                            LiveTraffic.Push();
                            break;
                        case ServerCommandType.Stop:
                            // Should do nothing!!!
                            break;
                        case ServerCommandType.Reload:
                            // Reload forces an update for the item named by the first argument,
                            // while Initialize and Ping only push current data.
                            LiveTraffic.ForceUpdate(((List<object>)command.ArgList)[0].ToString());
                            break;
                        case ServerCommandType.Ping:
                            LiveTraffic.Push();
                            break;
                    }

                    break;

                case ConnectionRequestType.AmplitudePhaseConnector:
                case ConnectionRequestType.ChannelState:
                    switch (command.Command)
                    {
                        // For these two request types Initialize, Stop and Reload do nothing; only
                        // Ping and SendToServer reach the setup model.
                        case ServerCommandType.Initialize:
                            break;
                        case ServerCommandType.Stop:
                            break;
                        case ServerCommandType.Reload:
                            break;
                        case ServerCommandType.Ping:
                        case ServerCommandType.SendToServer:
                            // Arguments are the node key at index 0 and a boxed NodeState at index
                            // 1; the unboxing cast throws if index 1 holds another type.
                            ConnectorPlugin.Instance.Setup.UpdateTrafficState(((List<object>)command.ArgList)[0] as NodeKey, (NodeState)((List<object>)command.ArgList)[1]);
                            break;
                    }

                    break;

                case ConnectionRequestType.DirectMeasurement:
                    // There is no Reload branch here, so a Reload command for direct measurement
                    // has no effect.
                    switch (command.Command)
                    {
                        case ServerCommandType.Initialize:
                            DirectMeasurement.Push();
                            break;
                        case ServerCommandType.Stop:
                            break;
                        case ServerCommandType.Ping:
                            DirectMeasurement.Push();
                            break;
                    }

                    break;

                case ConnectionRequestType.OnlineLimits:

                    // Only Initialize pushes limits; every other command is ignored.
                    if (command.Command == ServerCommandType.Initialize)
                    {
                        OnlineLimits.Push();
                    }
                    
                    break;
                case ConnectionRequestType.PingServer:
                    switch (command.Command)
                    {
                        case ServerCommandType.Ping:
                            // Arguments are the result type, the request and the payload. For
                            // example, typeof(Ancestor), "key", list reaches the Ancestor handler
                            // only if one is registered.
                            Update(
                                ((List<object>)command.ArgList)[0] as Type,
                                ((List<object>)command.ArgList)[1],
                                ((List<object>)command.ArgList)[2]);
                            break;

                        case ServerCommandType.PingNode:
                            // Pinging a node refreshes its live traffic and direct measurement
                            // subscriptions through the same path setup uses after a live update.
                            RefreshOnline(((List<object>)command.ArgList)[0] as NodeKey);
                            break;
                    }

                    break;
                case ConnectionRequestType.SetSetupState:
                case ConnectionRequestType.Ping:
                    {
                        // The Ping request returns instead of breaking, which has the same effect
                        // here because nothing follows the switch. A node state the setup model
                        // set (SetSetupState, Void) is handled as a ping of its keys.
                        if (command.Command != ServerCommandType.Ping && command.Command != ServerCommandType.Void)
                        {
                            return;
                        }

                        // A first argument that is not a sequence of node keys ends the call
                        // silently.
                        var nodeKeys = ((List<object>)command.ArgList)[0] as IEnumerable<NodeKey>;
                        if (nodeKeys == null)
                        {
                            return;
                        }

                        // Each key triggers a full push and refresh of all four servers, so three
                        // keys cause three rounds.
                        foreach (var x in nodeKeys)
                        {
                            HandleActiveState(x);
                        }

                        break;
                    }

                case ConnectionRequestType.Ancestor:
                    {
                        // Unlike the "as" casts elsewhere, this cast throws when the first
                        // argument is not a NodeKey.
                        var key = (NodeKey)((List<object>)command.ArgList)[0];
                        // The handler receives an Ancestor with an empty Keys array, keyed by the
                        // node key's string form.
                        var bad = new Ancestor { Keys = new string[0] };
                        var args = new List<object> { bad };

                        // Ping and Reload produce the same update; other commands are ignored.
                        switch (command.Command)
                        {
                            case ServerCommandType.Ping:
                                Update(typeof(Ancestor), key.ToString(), args);
                                break;
                            case ServerCommandType.Reload:
                                Update(typeof(Ancestor), key.ToString(), args);
                                break;
                        }

                        break;
                    }

                case ConnectionRequestType.PingLogView:
                {
                    // The search string is taken from index 1; index 0 is not read.
                    var searchString = ((List<object>)command.ArgList)[1] as string;
                    var plantNodes = ConnectorPlugin.Instance.Setup.FindNode(searchString);
                    // The found nodes travel as a single array inside the argument list, keyed by
                    // the search string.
                    Update(typeof(SearchNodes), searchString, new List<object> { plantNodes.ToArray() });
                    break;
                }
            }
        }

        public void Invoke(PlotDataCommand command)
        {
            // Only online spectrum requests are served; the result comes back through the
            // handler's ServerUpdate into Update, not from this call.
            if (command.Request == PlotRequestType.OnlineSpectrum)
            {
                plotDataHandler.GetOnlineSpectrum(command);
            }
        }

        /// <summary>
        /// Invokes a server query and returns specific type.
        /// </summary>
        /// <typeparam name="TReturn">Return type.</typeparam>
        /// <param name="query">query.</param>
        /// <returns>Returns requested type.</returns>
        public TReturn Invoke<TReturn>(ServerQuery query) where TReturn : class
        {
            // Because TReturn must be a class, default(TReturn) is null here and in every other
            // fallback.
            if (query == null)
            {
                return default(TReturn);
            }

            // Each answer is converted with "as TReturn", so asking for the wrong type yields null
            // rather than an exception.
            switch (query.QueryType)
            {
                case ConnectionQueryType.NodeSource:
                case ConnectionQueryType.FullTree:
                    // NodeSource and FullTree give the same answer: the children of the key at
                    // index 0.
                    if (query.QueryAction == ServerQueryAction.Get)
                    {
                        return ConnectorPlugin.Instance.Setup.GetChilds(((List<object>)query.ArgList)[0] as NodeKey) as TReturn;
                    }

                    return default(TReturn);

                case ConnectionQueryType.NodeSetupSource:
                    if (query.QueryAction == ServerQueryAction.Get)
                    {
                        return ConnectorPlugin.Instance.Setup.GetChildSetupNodes(((List<object>)query.ArgList)[0] as NodeKey) as TReturn;
                    }

                    return default(TReturn);

                case ConnectionQueryType.GetOnline:
                case ConnectionQueryType.NodeDetailSource:
                case ConnectionQueryType.ChannelDetails:
                    switch (query.QueryAction)
                    {
                        case ServerQueryAction.Get:
                            return ConnectorPlugin.Instance.Setup.GetDetails(((List<object>)query.ArgList)[0] as NodeKey) as TReturn;

                        // The success flag and the out value are packed into one container so both
                        // fit a single class-typed return.
                        case ServerQueryAction.TryGet:
                            {
                                SetupBaseDetails details;
                                var result = new TryGetContainer<SetupBaseDetails>
                                {
                                    Success = ConnectorPlugin.Instance.Setup.TryGetDetails(((List<object>)query.ArgList)[0] as NodeKey, out details),
                                    ReturnPart = details
                                };
                                return result as TReturn;
                            }
                    }

                    return default(TReturn);

                case ConnectionQueryType.GetParent:
                case ConnectionQueryType.ParentSource:
                    switch (query.QueryAction)
                    {
                        case ServerQueryAction.Get:
                            return ConnectorPlugin.Instance.Setup.GetParent(((List<object>)query.ArgList)[0] as NodeKey) as TReturn;

                        // Same pattern as the details TryGet: the flag and the out parent travel
                        // together in one container.
                        case ServerQueryAction.TryGet:
                            {
                                ICommonTreeElement parent;
                                var result = new TryGetContainer<ICommonTreeElement>
                                {
                                    Success = ConnectorPlugin.Instance.Setup.TryGetParent(((List<object>)query.ArgList)[0] as NodeKey, out parent),
                                    ReturnPart = parent
                                };
                                return result as TReturn;
                            }
                    }


                    return default(TReturn);
                case ConnectionQueryType.GetNodeType:
                case ConnectionQueryType.NodeType:
                    if (query.QueryAction == ServerQueryAction.Get)
                    {
                        // The node type is an enum, so it is wrapped in a container to satisfy the
                        // class constraint on TReturn.
                        var result = new EnumContainer<NodeType> { Enum = ConnectorPlugin.Instance.Setup.GetNodeType(((List<object>)query.ArgList)[0] as NodeKey) };
                        return result as TReturn;
                    }

                    return default(TReturn);
                case ConnectionQueryType.Tacho:
                    if (query.QueryAction == ServerQueryAction.Get)
                    {
                        return ConnectorPlugin.Instance.Setup.GetConnectedTacho(((List<object>)query.ArgList)[0] as NodeKey) as TReturn;
                    }

                    return default(TReturn);
                case ConnectionQueryType.Plot:
                    if (query.QueryAction == ServerQueryAction.Special)
                    {
                        // Arguments are the channel key, the plot key and a callback; the callback
                        // goes straight to the online node key admin.
                        var channel = ((List<object>)query.ArgList)[0] as NodeKey;

                        var plot = ((List<object>)query.ArgList)[1] as NodeKey;

                        Action<NodeKey> removeAction = ((List<object>)query.ArgList)[2] as Action<NodeKey>;

                        return new VerifyContainer
                        {
                            Success = ConnectorPlugin.Instance.OnlineNodeKeyAdmin.RemoveOnlinePlotFromSystem(channel, plot, removeAction)
                        } as TReturn;
                    }

                    return default(TReturn);
                case ConnectionQueryType.OnlineNodekey:
                    {
                        if (query.QueryAction == ServerQueryAction.Set)
                        {
                            // Only Set is served: the admin creates and returns a new online key
                            // derived from the key at index 0.
                            return ConnectorPlugin.Instance.OnlineNodeKeyAdmin.CreateNewNodeKey(((List<object>)query.ArgList)[0] as NodeKey) as TReturn;
                        }

                        return default(TReturn);
                    }

                case ConnectionQueryType.OnlineMeasurement:

                    // Read before the action is checked, so every OnlineMeasurement query needs at
                    // least one argument, whatever its action.
                    var nodekey = ((List<object>)query.ArgList)[0] as NodeKey;
                    switch (query.QueryAction)
                    {
                        case ServerQueryAction.Verify:
                            // Verify reports whether the key is an online measurement, and Find
                            // returns its parent; other actions return null.
                            return new VerifyContainer { Success = ConnectorPlugin.Instance.OnlineNodeKeyAdmin.IsOnlineMeasurement(nodekey) } as TReturn;

                        case ServerQueryAction.Find:
                            return ConnectorPlugin.Instance.OnlineNodeKeyAdmin.GetParentOfOnlineMeasurement(nodekey) as TReturn;
                    }

                    return default(TReturn);

                default:
                    return default(TReturn);
            }
        }

        /// <summary>
        /// Returns the server version.
        /// </summary>
        /// <returns>Version string.</returns>
        public List<string> Version()
        {
            // Always reports the single version string "0.0".
            return new List<string>() { "0.0" };
        }

        /// <summary>
        /// Gets the state.
        /// </summary>
        /// <returns>Returns the state of the connection.</returns>
        public ConnectionState GetState()
        {
            return State;
        }

        /// <summary>
        /// Gets a value indicating whether is safety system.
        /// </summary>
        public bool IsSafetySystem
        {
            get
            {
                // True only when the global setup server name matches this one fixed name exactly.
                return GlobalSettings.SetupServerName == "7126 plus System Connection";
            }
        }

        /// <summary>
        /// Gets a value indicating whether is online.
        /// </summary>
        public bool IsOnline
        {
            get
            {
                // Disconnecting and Initialized both count as offline; only Connected counts as
                // online.
                return GetState() == ConnectionState.Connected;
            }
        }

        /// <summary>
        /// Gets a value indicating whether is windows cvm.
        /// </summary>
        public bool IsWindowsCvm
        {
            get
            {
                // This connector never reports itself as a Windows CVM.
                return false;
            }
        }

        /// <summary>
        /// Gets the type
        /// </summary>
        public ConnectorType Type
        {
            // Always reports the Device connector type.
            get { return ConnectorType.Device; }
        }

        /// <summary>
        /// Event fired when db selection changed.
        /// </summary>
        public event EventHandler DatabaseSelectionChanged;

        /// <summary>
        /// Event fired when setup changed.
        /// </summary>
        public event EventHandler<NodeKey> DatabaseSetupChanged;

        /// <summary>
        /// Get the list of databases.
        /// </summary>
        /// <returns>List of db entries.</returns>
        public List<DbEntry> GetDatabaseList()
        {
            return fullList;
        }

        /// <summary>
        /// Gets a list of databases.
        /// </summary>
        public List<string> DatabaseList
        {
            get
            {
                return databaseList;
            }

            set
            {
                databaseList = value;
            }
        }

        public string Server
        {
            get
            {
                return server;
            }
            set
            {
            }
        }

        /// <summary>
        /// The given key is not read; any key causes the same full refresh.
        /// </summary>
        public void HandleActiveState(NodeKey key)
        {
            // While the plant is closing, nothing is pushed, so servers are not asked for data
            // during shutdown.
            if (ConnectorPlugin.Instance.SetupChangedHandler.PlantIsClosing)
            {
                return;
            }

            // Details and limits are pushed, while live traffic and direct measurement are
            // refreshed; all four run for each call.
            OnlineDetails.Push();
            OnlineLimits.Push();
            LiveTraffic.Refresh();
            DirectMeasurement.Refresh();
        }

        #region Local ServerFunctions

        /// <summary>
        /// Create and inialize the pollserver.
        /// </summary>
        private void CreatePollServers()
        {
            // A new instance is made on each Connect, while OnlineDetails and OnlineLimits come
            // from field initializers and are reused across connections.
            DirectMeasurement = new DirectMeasurementServer();
            LiveTraffic = new LiveTrafficServer();
            DirectMeasurement.ServerUpdate += Update;
            LiveTraffic.ServerUpdate += Update;
            OnlineDetails.ServerUpdate += Update;
            OnlineLimits.ServerUpdate += Update;
            plotDataHandler.ServerUpdate += Update;
            fullList = GetDatabaseList();
        }

        /// <summary>
        /// Update handler.
        /// </summary>
        /// <param name="type"> type of objects.</param>
        /// <param name="requests"> requests.</param>
        /// <param name="o"> found objects.</param>
        private void Update(Type type, object requests, object o)
        {
            // A null type fails CanHandle, because the list holds no null, so the lookup is never
            // reached and the data is dropped without an exception.
            if (CanHandle(type) && handlers.ContainsKey(type))
            {
                // The handler gets the type as well, so one handler registered under several types
                // can tell them apart.
                handlers[type].Convert(type, requests, o);
            }
        }

        /// <summary>
        /// Refreshes the online.
        /// </summary>
        /// <param name="key">The key.</param>
        private void RefreshOnline(NodeKey key)
        {
            // Both servers refresh subscriptions for the same key, so a setup live update reaches
            // both kinds of online data.
            LiveTraffic.RefreshSubscriptions(key);
            DirectMeasurement.RefreshSubscriptions(key);
        }

        /// <summary>
        /// Stop and dispose the poolserver.
        /// </summary>
        private void StopPollServers()
        {
            // The null checks let Disconnect run before Connect has ever created these two
            // servers.
            if (LiveTraffic != null)
            {
                LiveTraffic.Cleanup();
                LiveTraffic.ServerUpdate -= Update;
            }

            if (DirectMeasurement != null)
            {
                DirectMeasurement.Cleanup();
                DirectMeasurement.ServerUpdate -= Update;
            }

            // OnlineDetails and OnlineLimits always exist because their fields are initialized
            // with the object, so no null check is needed.
            OnlineDetails.Cleanup();
            OnlineLimits.Cleanup();

            // Unhooking Update here keeps a later Connect, which adds the handler again, from
            // delivering each result twice.
            OnlineDetails.ServerUpdate -= Update;
            OnlineLimits.ServerUpdate -= Update;
        }

        #endregion
    }
}
