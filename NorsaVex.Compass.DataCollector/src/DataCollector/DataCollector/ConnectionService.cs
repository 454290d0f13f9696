#region

using System;
using System.Collections.Generic;
using System.Linq;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.Plugin;
using NorsaVex.CompassCore.DataCollectorFacade.Commands;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using NorsaVex.CompassCore.DataCollectorFacade.Interfaces;
using log4net;

#endregion

namespace NorsaVex.Compass.DataCollector.DataCollector
{
    /// <summary>
    ///     The IConnection Service with which the user can manage the connections to the servers from the viewer and the
    ///     architect
    /// </summary>
    public class ConnectionService : IConnectionService, IPluginService
    {
        /// <summary>
        ///     The logger
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(ConnectionService));

        /// <summary>
        ///     This dictionary holds all globally subscribed cache handlers
        ///     Each newly connected server will try subscribe these handlers on creation
        /// </summary>
        private readonly Dictionary<Type, ICacheHandler> globalHandlers =
            new Dictionary<Type, ICacheHandler>();

        #region Implementation of IConnectionService

        /// <summary>
        ///     This event is raised, when a Server Connection changed
        /// </summary>
        public event GlobalDelegates.ObjectDelegate ServerConnectionChanged;

        /// <summary>
        ///     This event is raised, when a Server connected to the setup db
        /// </summary>
        public event EventHandler<NodeKey> DatabaseSetupChanged;

        /// <summary>
        ///     Tries to create a new Server Connection and adds it to its managed list of connections, if there is already
        ///     a connection ot the requested servername present it returns this connection
        /// </summary>
        /// <param name="serverUrl">The Server</param>
        /// <param name="connector"></param>
        /// <returns>The Server ot the requested Server if the server is online</returns>
        public IServerConnection CreateConnection(string serverUrl, ConnectorType connector)
        {
            // Only one connector is kept per URL: if the plugin already holds one, no new
            // connector is built, the requested type is ignored and the existing instance is
            // returned below.
            if (ConnectorPlugin.Instance.Connector(serverUrl) == null)
                switch (connector)
                {
                    case ConnectorType.Standard:
                    case ConnectorType.System:
                        var standardConnector = new CompassConnector(serverUrl);

                        // State and setup events are wired only for the standard type; preference
                        // and setup connectors created here never raise
                        // ServerConnectionStateChanged or DatabaseSetupChanged through this
                        // service.
                        standardConnector.StateChanged += CompassOnStateChanged;
                        standardConnector.DatabaseSetupChanged += CompassOnDatabaseSetupChanged;

                        // Registration happens before the global handlers are attached and before
                        // any event fires, so listeners that call GetConnection or GetConnections
                        // during ServerConnectionChanged already see the new connector.
                        ConnectorPlugin.Instance.Register(serverUrl, standardConnector);

                        // Each new connector receives every handler attached so far, so a handler
                        // added earlier through Attach also serves servers created after it.
                        foreach (var type in globalHandlers.Keys)
                        {
                            var cacheHandler = globalHandlers[type];

                            standardConnector.Register(type, cacheHandler);
                        }

                        OnConnectionChanged(standardConnector);

                        // The new server is added to the list kept by the global sync server's
                        // preference connector. The cast requires that whatever is registered
                        // under that URL is a PreferenceConnector; any other connector type there
                        // throws InvalidCastException.
                        var connection =
                            (PreferenceConnector)GetConnection(GlobalSettings.GlobalSyncServer);

                        // When no sync server connection exists, the list update is skipped
                        // silently.
                        connection?.AddCvmToList(standardConnector.Server);

                        // Only standard connectors raise ConnectionListChanged with added set to
                        // true. Preference and setup connectors join the plugin list without this
                        // notification.
                        OnConnectionListChanged(standardConnector, true);

                        return standardConnector;

                    case ConnectorType.Preference:
                    case ConnectorType.GlobalSync:

                        var preferenceConnector = new PreferenceConnector(serverUrl);

                        ConnectorPlugin.Instance.Register(serverUrl, preferenceConnector);

                        foreach (var type in globalHandlers.Keys)
                        {
                            var cacheHandler = globalHandlers[type];

                            preferenceConnector.Register(type, cacheHandler);
                        }

                        return preferenceConnector;

                    case ConnectorType.Setup:
                    case ConnectorType.SetupService:

                        // The setup connector is built around the plugin's shared Setup object, so
                        // every setup connection uses that same instance.
                        var setupConnector = new OnlineConnector(serverUrl, ConnectorPlugin.Instance.Setup);
                        
                        ConnectorPlugin.Instance.Register(serverUrl, setupConnector);

                        foreach (var type in globalHandlers.Keys)

                        {
                            var cacheHandler = globalHandlers[type];
                            setupConnector.Register(type, cacheHandler);
                        }

                        return setupConnector;
                }

            // Reached when a connector already existed, or when the connector type matched no
            // case. In the second situation nothing was registered and the lookup returns null.
            return ConnectorPlugin.Instance.Connector(serverUrl);
        }


        /// <summary>
        /// Forwards a connector's setup change with this service as sender, so subscribers see one
        /// source whichever server raised it.
        /// </summary>
        private void CompassOnDatabaseSetupChanged(object sender, NodeKey nodeKey)
        {
            DatabaseSetupChanged?.Invoke(this, nodeKey);
        }

        /// <summary>
        ///     Returns a server Connection with the given Servername
        /// </summary>
        /// <param name="serverUrl"></param>
        /// <returns>A server connection or null</returns>
        public IServerConnection GetConnection(string serverUrl)
        {
            // The connector is looked up twice. An unknown URL gives null.
            if (ConnectorPlugin.Instance.Connector(serverUrl) != null)
                return ConnectorPlugin.Instance.Connector(serverUrl);

            return null;
        }

        /// <summary>
        ///     Returns a list of all Server Connections managed by this server
        /// </summary>
        /// <returns>The List of Managed Server Connections</returns>
        public List<IServerConnection> GetConnections()
        {
            // Takes a snapshot copy, so callers may add or remove connections while enumerating
            // the result.
            return ConnectorPlugin.Instance.ConnectionList.Keys.Select(connection => ConnectorPlugin.Instance.ConnectionList[connection]).ToList();
        }

        /// <summary>
        ///     This Event is triggered when a new Servers is added or removed
        /// </summary>
        public event EventHandler<ConnectionListChangedArgs> ConnectionListChanged;

        /// <summary>
        ///     Triggers the Serverconnection event handler
        /// </summary>
        public event EventHandler<ConnectionStateChangedArgs> ServerConnectionStateChanged;

        /// <summary>
        ///     Returns true if the requested Server is Online
        /// </summary>
        /// <param name="server">The requested Server</param>
        /// <returns>True if the Server is Online</returns>
        public bool IsServerOnline(string server)
        {
            // A null or empty name returns false before the dictionary lookup, which would throw
            // on a null key.
            if (string.IsNullOrEmpty(server))
                return false;

            return ConnectorPlugin.Instance.ConnectionList.ContainsKey(server) &&
                   ConnectorPlugin.Instance.ConnectionList[server].IsOnline;
        }

        /// <summary>
        ///     Returns true if the requested Server is a Windows CVM
        /// </summary>
        /// <param name="server">The requested Server</param>
        /// <returns>True if the Server is a Windows CVM</returns>
        public bool IsCVMWindowsServer(string server)
        {
            // There is no null check here, unlike IsServerOnline, so a null server name reaches
            // ContainsKey.
            return ConnectorPlugin.Instance.ConnectionList.ContainsKey(server) &&
                   ConnectorPlugin.Instance.ConnectionList[server].IsWindowsCvm;
        }

        /// <summary>
        ///     Connects the given Servers
        /// </summary>
        /// <param name="connection"></param>
        public void Connect(IServerConnection connection)
        {
            // The ServerConnectionChanged event fires after Connect returns, whatever state the
            // connection ends up in. If Connect throws, no event is raised.
            connection.Connect();
            OnConnectionChanged(connection);
        }

        /// <summary>
        ///     Disconnects the given Server
        /// </summary>
        /// <param name="connection"></param>
        public void Disconnect(IServerConnection connection)
        {
            connection.Disconnect();
            OnConnectionChanged(connection);
        }

        /// <summary>
        ///     Removes the given Server from the list of managed Servers and disconnects the Server
        /// </summary>
        /// <param name="connection">The Host to remove</param>
        public void RemoveConnection(IServerConnection connection)
        {
            // The connection is identified by its Server name. A connection that is not registered
            // under that name is left untouched and raises no events.
            if (ConnectorPlugin.Instance.ConnectionList.ContainsKey(connection.Server))
            {
                // It is disconnected before removal so it is no longer active once it leaves the
                // list. The change events fire after removal, so listeners no longer find it
                // through GetConnection.
                connection.Disconnect();
                ConnectorPlugin.Instance.ConnectionList.Remove(connection.Server);
                OnConnectionChanged(connection);

                var prefConnection =
                    (PreferenceConnector)GetConnection(GlobalSettings.GlobalSyncServer);

                // The matching entry is dropped from the global sync server's list, mirroring the
                // AddCvmToList call in CreateConnection. The same PreferenceConnector cast rule
                // applies.
                prefConnection?.RemoveCvm(connection.Server);

                OnConnectionListChanged(connection, false);
                // Only the state handler is detached; the DatabaseSetupChanged subscription stays
                // on the removed connector.
                connection.StateChanged -= CompassOnStateChanged;
            }
        }

        /// <summary>
        ///     Attaches a handler for all connected as well as new connected servers that implement the given soap type
        /// </summary>
        /// <param name="soapType">The soap type</param>
        /// <param name="cacheHandler">The handler itself</param>
        /// <returns>True if successful</returns>
        public bool Attach(Type soapType, ICacheHandler cacheHandler)
        {
            // The first handler stored for a type is kept for future servers. A later Attach for
            // the same type still registers the new handler on current servers but does not
            // replace the stored one, so new servers get the older handler.
            if (!globalHandlers.ContainsKey(soapType))
                globalHandlers.Add(soapType, cacheHandler);


            // This pushes the handler to every existing server, whatever its type and whether or
            // not it is online.
            foreach (var serverUrl in ConnectorPlugin.Instance.ConnectionList.Keys)
            {
                ConnectorPlugin.Instance.ConnectionList[serverUrl].Register(soapType, cacheHandler);
            }

            // Always returns true. A failure inside Register propagates as an exception instead.
            return true;
        }

        /// <summary>
        ///     Removes the given handler for all present and future servers that implement the given soaptype
        /// </summary>
        /// <param name="soapType">The soap type</param>
        public void Detach(Type soapType)
        {
            // A type that was never attached is ignored, and current servers are not told to
            // unregister it.
            if (globalHandlers.ContainsKey(soapType))
            {
                globalHandlers.Remove(soapType);

                foreach (var serverUrl in ConnectorPlugin.Instance.ConnectionList.Keys)
                    ConnectorPlugin.Instance.ConnectionList[serverUrl].UnRegister(soapType);
            }
        }

        /// <summary>
        ///     Retuns the global handler that is registered for the given soap type
        /// </summary>
        /// <param name="soapType"></param>
        /// <returns>The global handler</returns>
        public ICacheHandler GetHandler(Type soapType)
        {
            if (!globalHandlers.ContainsKey(soapType))
                return null;

            return globalHandlers[soapType];
        }

        /// <summary>
        ///     Sends a plot command to the corresponding server implementation
        /// </summary>
        /// <param name="server">The requested Server</param>
        /// <param name="command">The plot command to send</param>
        public void SendCommand(string server, PlotDataCommand command)
        {
            try
            {
                // This display name routes to the connection stored under SetupOnlineServer. The
                // indexer throws if that entry is missing, and the catch below logs the error.
                if (server.Equals("7126 plus System Connection"))
                {
                    ConnectorPlugin.Instance.ConnectionList[GlobalSettings.SetupOnlineServer].Invoke(command);
                    return;
                }


                // Only exact, case-sensitive name matches receive the command. An unknown server
                // is ignored without logging.
                foreach (var connectedServer in ConnectorPlugin.Instance.ConnectionList.Keys)
                {
                    if (server == connectedServer)
                        ConnectorPlugin.Instance.ConnectionList[connectedServer].Invoke(command);
                }
            }
            catch (Exception e)
            {
                Log.Error($"Send Plot Command failed: Server: {server}; Commmand: {command.Request}; Message: {e.Message}");
            }
        }

        /// <summary>
        ///     Sends the given Command to the request Server via the corresponding server implementation and returns the result
        /// </summary>
        /// <typeparam name="TReturn">The expected Return Type</typeparam>
        /// <param name="server">The requested Server</param>
        /// <param name="querry">The ServerQuery to Process</param>
        /// <returns>The expected result</returns>
        public TReturn SendQuery<TReturn>(string server, ServerQuery querry) where TReturn : class
        {
            try
            {
                // Queries are answered only by the setup online connection, only when it is
                // connected and only for the configured setup server name. Every other case
                // returns null.
                if (ConnectorPlugin.Instance.ConnectionList.ContainsKey(GlobalSettings.SetupOnlineServer))
                {
                    var serverconnection = ConnectorPlugin.Instance.ConnectionList[GlobalSettings.SetupOnlineServer];

                    if ((serverconnection != null) && (serverconnection.GetState() == ConnectionState.Connected) &&
                        (GlobalSettings.SetupServerName == server))
                    {
                        return ConnectorPlugin.Instance.ConnectionList[GlobalSettings.SetupOnlineServer].Invoke<TReturn>(querry);
                    }
                }

                return null;
            }
            catch (Exception e)
            {
                Log.Error($"Send Command failed: Server: {server}; Commmand: {querry.QueryType}; Message: {e.Message}");
                return null;
            }
        }

        /// <summary>
        ///     Subscribes to the given Servername
        /// </summary>
        /// <param name="request">The subscriptiontype</param>
        /// <param name="key">The key of the Object to subscribe</param>
        public bool Subscribe(ConnectionRequestType request, NodeKey key)
        {
            // Safety-system setups whose database list contains the key's database are handled by
            // the setup connection. All other keys fall back to the connector registered under
            // key.Server.
            var setupConnection = ConnectorPlugin.Instance.SetupConnection(key);
            if ((setupConnection != null) && setupConnection.IsSafetySystem &&
                setupConnection.DatabaseList.Contains(key.Database) && (GlobalSettings.SetupServerName == key.Server))
            {
                return setupConnection.Subscribe(request, key);
            }

            var connection = ConnectorPlugin.Instance.Connector(key.Server);
            // Returns false when no connector exists for the server.
            return connection != null && connection.Subscribe(request, key);
        }

        /// <summary>
        ///     Sends a (maintenance) command to the corresponding server implementation
        /// </summary>
        /// <param name="server">The requested Server</param>
        /// <param name="command">The maintenance command to send</param>
        public void SendCommand(string server, ServerCommand command)
        {

            try
            {
                if (server.Equals("7126 plus System Connection"))
                {
                    ConnectorPlugin.Instance.ConnectionList[GlobalSettings.SetupOnlineServer].Invoke(command);
                    return;
                }

                // A command for the setup server can be invoked twice. It goes once through the
                // setup online connection here and again in the loop below, if SetupOnlineServer
                // has the same name as the server.
                if (ConnectorPlugin.Instance.ConnectionList.ContainsKey(GlobalSettings.SetupOnlineServer))
                {
                    var serverconnection = ConnectorPlugin.Instance.ConnectionList[GlobalSettings.SetupOnlineServer];

                    if ((serverconnection != null) && (serverconnection.GetState() == ConnectionState.Connected) &&
                        (GlobalSettings.SetupServerName == server))
                    {
                        ConnectorPlugin.Instance.ConnectionList[GlobalSettings.SetupOnlineServer].Invoke(command);
                    }
                }

                // The keys are copied first so that a command which changes the connection list
                // does not break the enumeration.
                foreach (var connectedServer in ConnectorPlugin.Instance.ConnectionList.Keys.ToList())
                {
                    if (server == connectedServer) 
                        ConnectorPlugin.Instance.ConnectionList[connectedServer].Invoke(command);
                }
            }
            catch (Exception e)
            {
                Log.Error($"Send Command failed: Server: {server}; Commmand: {command.Request}; Message: {e.Message}");
            }
        }

        /// <summary>
        ///     Gets the Machinestates for the requested server
        /// </summary>
        /// <param name="server">The Server</param>
        /// <returns>The Machinestate group</returns>
        public IMachinestateNames MachinestateNames(string server)
        {
            // Only Compass connectors with custom machine state names are searched. Every other
            // server, including unknown ones, gets the shared StandardNames.
            foreach (var con in GetConnections()
                                    .Where(serverConnection => (serverConnection is CompassConnector) && !((CompassConnector)serverConnection).CompassStandardMachineStateNames)
                                    .OfType<CompassConnector>())
            {
                if (con.Server == server)
                {
                    return con.MachinestateNames;
                }
            }

            return CompassConnector.StandardNames;
        }

        /// <summary>
        ///     returns if the given node key es etup
        /// </summary>
        /// <param name="key">The request node</param>
        /// <returns>True if setup</returns>
        public bool IsSetup(NodeKey key)
        {
            var setupConnection = ConnectorPlugin.Instance.SetupConnection(key);
            return (setupConnection != null) && setupConnection.DatabaseList.Contains(key.Database) &&
                   (GlobalSettings.SetupServerName == key.Server);
        }

        /// <summary>
        ///     Returns true if any server connection is a safety system
        /// </summary>
        public bool IsSafetySystem => ConnectorPlugin.Instance.ConnectionList.Any(item => item.Value.IsSafetySystem);

        /// <summary>
        ///     Unsubscribes to the given Servername
        /// </summary>
        /// <param name="request">The subscriptiontype</param>
        /// <param name="key">The key of the Object to unsubscribe</param>
        public void UnSubscribe(ConnectionRequestType request, NodeKey key)
        {
            // As in Subscribe, matching safety-system setups are handled by the setup connection.
            // All other keys fall back to the connector registered under key.Server.
            var setupConnection = ConnectorPlugin.Instance.SetupConnection(key);
            if ((setupConnection != null) && setupConnection.IsSafetySystem &&
                setupConnection.DatabaseList.Contains(key.Database) && (GlobalSettings.SetupServerName == key.Server))
            {
                setupConnection.UnSubscribe(request, key);
                return;
            }

            var connection = ConnectorPlugin.Instance.Connector(key.Server);
            connection?.UnSubscribe(request, key);
        }

        #endregion

        #region event handling

        /// <summary>
        ///     EventHandlingMethod for State Changed event of a Server Connection
        /// </summary>
        /// <param name="sender">The sending Server Connection</param>
        /// <param name="serverName">The name of the server</param>
        private void CompassOnStateChanged(object sender, string serverName)
        {
            // The server name comes from the sender, not from the event argument. Senders that are
            // not connections are ignored.
            if (!(sender is IServerConnection connection)) return;

            // A connection starting to connect is announced, whoever connects it (this service or
            // the saved connections restored at start), so listeners follow its database selection.
            if (connection.GetState() == ConnectionState.Connecting)
                OnConnectionChanged(connection);

            ServerConnectionStateChanged?.Invoke(this,
                                                 new ConnectionStateChangedArgs(connection.Server, connection.GetState()));
        }

        /// <summary>
        ///     Invokes the ConnectionChanged event
        /// </summary>
        /// <param name="connection">The IConnection that Changed</param>
        private void OnConnectionChanged(IServerConnection connection)
        {
            // The connection itself is the payload. There is no sender argument, unlike the other
            // events.
            ServerConnectionChanged?.Invoke(connection);
        }

        /// <summary>
        ///     Invokes the ConnectionListChanged event
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="added"></param>
        private void OnConnectionListChanged(IServerConnection connection, bool added)
        {
            ConnectionListChanged?.Invoke(this, new ConnectionListChangedArgs(connection, added));
        }

        /// <summary>
        ///     Invokes the ServerConnectionStateChanged event
        /// </summary>
        /// <param name="serverName"></param>
        /// <param name="newState"></param>
        private void OnServerConnectionStateChanged(string serverName, ConnectionState newState)
        {
            ServerConnectionStateChanged?.Invoke(this, new ConnectionStateChangedArgs(serverName, newState));
        }

        #endregion

        #region IPlugin implementation

        /// <summary>
        ///     The name of the Plugin
        /// </summary>
        public string Name => typeof(IConnectionService).FullName;

        /// <summary>
        ///     The Description of this Service
        /// </summary>
        public string Description => Name;

        /// <summary>
        ///     The type of the Service - multiple instances of the same type might exist
        /// </summary>
        public string ServiceType => Name;

        #endregion
    }
}
