/*
 * Connects the host application to its servers as a singleton plugin. OnLoad looks up the host's
 * web request, menu, preference, user and setup services and subscribes to their events.
 * GetServiceObject creates the connection service the plugin offers, and Start opens the global
 * sync and setup connections and loads the saved server list. ReConnect brings the set of System
 * connections in line with a server list that comes from a dialog, a preference restore or a newly
 * added server. The nested PreferenceHandler stores which servers are connected and which
 * databases each uses, and rebuilds its in-memory server list whenever a System connection changes
 * state. ConnectionList is read by both classes, and the connection service must exist before
 * Start, OnUnLoad or any reconnect runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Interop;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataCollector.DataCollector.Dialog;
using NorsaVex.Compass.DataCollector.DataCollector.Dialog.ViewModels;
using NorsaVex.Compass.DataCollector.DataCollector.SetupHelpers;
using NorsaVex.Compass.Plugin;
using NorsaVex.Compass.Subsystem;
using NorsaVex.Compass.UserPreference;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using NorsaVex.Compass.Setup;
using Button = System.Windows.Forms.Button;
using IDataCacheWrapper = NorsaVex.CompassCore.DataCollectorFacade.Interfaces.IDataCacheWrapper;
using ToolStripMenuItem = System.Windows.Forms.ToolStripMenuItem;
using NorsaVex.CompassCore.DataCollectorFacade.Interfaces;
using System.Windows;

namespace NorsaVex.Compass.DataCollector.DataCollector
{
    using System.Collections;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Windows.Forms;

    /// <summary>
    /// Main DataCollector class defining the Connector plugin
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "This class is the plugin core class. There is not that much one can do to reduce coupling. Also this class is continuously under development, features are added and functions changed so the number of references will increase in the future!")]
    public class ConnectorPlugin : ISubsystem, ISubSystemServices, IPluginAdaptor, ISingleton
    {
        /// <summary>
        /// The single plugin object; the constructor is private, so every member of the plugin and
        /// of PreferenceHandler reaches shared state through this field.
        /// </summary>
        public static readonly ConnectorPlugin Instance = new ConnectorPlugin();
        /// <summary>
        /// Assigned in OnLoad only when the host offers the web request service; otherwise it stays
        /// null and an error is logged.
        /// </summary>
        public static IWebRequestService WebRequestService;
        /// <summary>
        /// Maps a server name to its connection. Register adds entries, Connector and IsConnected
        /// read them, and ReConnect and SaveMyPreferences walk them.
        /// </summary>
        internal readonly Dictionary<string, IServerConnection> ConnectionList = new Dictionary<string, IServerConnection>();
        /// <summary>
        /// Stays null until GetServiceObject is asked for the connection service; Start, OnUnLoad,
        /// SetupServerConnection and ReConnect all call it directly and depend on that call having
        /// happened first.
        /// </summary>
        private IConnectionService connectionService;
        private delegate void Starter(ICommonTreeElement[] list, GlobalEnum.SetupChangeType cType);
        private delegate void Starter1(NodeKey key);



        /// <summary>
        /// Filled by PrepareMenu and handed as a whole to the host's menu service in OnLoad.
        /// </summary>
        private readonly ArrayList menuItems = new ArrayList();

        private IPluginHost host;

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Complexity can be accepted!")]
        private ConnectorPlugin()
        {

        }

        #region ISubsystem Members

        /// <summary>
        /// Gets the instance object.
        /// </summary>
        public object InstanceObject
        {
            [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations", Justification = "If this is thrown something substantial is wrong in the main program!")]
            get
            {
                // Returns the static singleton rather than this, although both are the same
                // object.
                return Instance;
            }
        }



        public IDataCacheWrapper DataCacheWrapper
        {
            // Looks the service up on first use and caches it. Because of the as-cast, a missing
            // service or one of another type yields null, and then the lookup is repeated on the
            // next access. The four properties below follow the same pattern.
            get
            {
                if (dataCacheWrapper == null)
                {
                    dataCacheWrapper = PluginHost.GetPluginService(typeof(IDataCacheWrapper).FullName) as IDataCacheWrapper;                    
                }
                return dataCacheWrapper;
            }
        }

        public IAnalyzerLightService AnalyzerLightService
        {
            get
            {
                if (analyzerLightService == null)
                {
                    analyzerLightService = PluginHost.GetPluginService(typeof(IAnalyzerLightService).FullName) as IAnalyzerLightService;
                }
                return analyzerLightService;
            }
        }

        public IOnlineMeasurementSetup OnlineMeasurementSetupHandler
        {
            get
            {
                if (onlineMeasurementSetupHandler == null)
                {
                    onlineMeasurementSetupHandler = PluginHost.GetPluginService(typeof(IOnlineMeasurementSetup).FullName) as IOnlineMeasurementSetup;
                }
                return onlineMeasurementSetupHandler;
            }
        }

        public ISetupHandler SetupHandler
        {
            get
            {
                if (setupHandler == null)
                {
                    setupHandler = PluginHost.GetPluginService(typeof(ISetupHandler).FullName) as ISetupHandler;
                }
                return setupHandler;
            }
        }

        public ISetupChangedHandler SetupChangedHandler
        {
            get
            {
                if (setupChangedHandler == null)
                {
                    setupChangedHandler = PluginHost.GetPluginService(typeof(ISetupChangedHandler).FullName) as ISetupChangedHandler;
                }
                return setupChangedHandler;
            }
        }

        /// <summary>
        /// Has no lazy lookup: the value is whatever GetServiceObject created, or null before that.
        /// </summary>
        public IConnectionService ConnectionService
        {
            get
            {
                return connectionService;
            }
        }

        public string PluginName
        {
            [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations", Justification = "If this is thrown something substantial is wrong in the main program!")]
            get
            {
                // Adds a fixed prefix to the full type name, so PluginName differs from
                // PluginType, which returns the plain type name.
                return "AAA" + typeof(ConnectorPlugin).FullName;
            }
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Complexity can be accepted!")]
        public void OnLoad()
        {
            // Each host service is optional. A missing one is only logged, and its field or
            // property stays null for the later code that uses it.
            if (PluginHost.HasPluginService(typeof(IWebRequestService).FullName))
            {
                WebRequestService = PluginHost.GetPluginService(typeof(IWebRequestService).FullName) as IWebRequestService;
            }
            else
            {
                log.Error("No web request service was found!");
            }

            if (PluginHost.HasPluginService("NorsaVex.Compass.Plugin.IMenuService"))
            {
                // The menu is built only when a menu service exists, so menuItems stays empty
                // otherwise.
                this.PrepareMenu();

                var menuService = PluginHost.GetPluginService("NorsaVex.Compass.Plugin.IMenuService") as IMenuService;

                if (menuService != null)
                {
                    menuService.Add(this.menuItems);
                }
                else
                {
                    log.Error(string.Format("Failed to initialize Menu Service: {0}", this.PluginName));
                }
            }
            else
            {
                log.Error("No menu service was found!");
            }

            if (PluginHost.HasPluginService(typeof(IPreferenceService).FullName))
            {
                this.Preference = (IPreferenceService)PluginHost.GetPluginService(typeof(IPreferenceService).FullName);
                // Restoring preferences triggers a reconnect to the stored servers, see
                // PreferenceRestoreBeginEvent.
                this.Preference.RestoreBeginEvent += this.PreferenceRestoreBeginEvent;
                this.Preference.RestoreEndEvent += this.PreferenceRestoreEndEvent;
            }
            else
            {
                log.Error("No preference service was found!");
            }

            if (PluginHost.HasPluginService(typeof(IUserService).FullName))
            {
                this.UserService = (IUserService)PluginHost.GetPluginService(typeof(IUserService).FullName);
            }
            else
            {
                log.Error("No user service was found!");
            }


            if (PluginHost.HasPluginService(typeof(ISetupModelService).FullName))
            {
                setupService = (ISetupModelService)PluginHost.GetPluginService(typeof(ISetupModelService).FullName);
            }
            else
            {
                log.Error("No setup model service was found!");
            }

            if (PluginHost.HasPluginService(typeof(ISetupModelDbService).FullName))
            {
                setupDbService = (ISetupModelDbService)PluginHost.GetPluginService(typeof(ISetupModelDbService).FullName);
                // Three setup database events are handled here: a saved setup may add a database
                // to a connection, an open-plant request shows the connection dialog, and a
                // new-connection request runs AddConnection.
                setupDbService.SetupSaved += SetupDbServiceOnSetupSaved;
                setupDbService.RequestOpenPlant += SetupDbServiceOnRequestOpenPlant;
                setupDbService.RequestNewConnection += AddConnection;
            }
            else
            {
                log.Error("No setup model db service was found!");
            }

            // Created unconditionally, so OnlineNodeKeyAdmin is non-null after OnLoad even when
            // online mode is unavailable.
            this.OnlineNodeKeyAdmin = new OnlineNodeKeyAdministrator();

            // Setup is created only when both setup services were found; otherwise it stays null
            // and the setup server connection event is never wired.
            if (setupDbService != null && setupService != null)
            {
                this.Setup = new SetupServiceInterfaceClass(this.setupService, this.setupDbService);
                this.Setup.ServerConnection += this.SetupServerConnection;
            }
            else
            {
                log.Error("Online mode not available");
            }
        }



        /// <summary>
        /// SetupServerConnection starts or stopps the connection to the setup server (/setupserver).
        /// </summary>
        /// <param name="state"></param>
        public void SetupServerConnection(object state)
        {
            // state arrives as a boxed bool from the Setup event: true connects the setup server
            // connection and false disconnects it. A value that is not a bool makes the cast
            // throw.
            IServerConnection setupServerConnection = Connector(GlobalSettings.SetupOnlineServer);
            if (setupServerConnection != null)
            {
                if ((bool)state)
                {
                    connectionService.Connect(setupServerConnection);
                }
                else
                {
                    connectionService.Disconnect(setupServerConnection);
                }
            }
            else
            {
                log.Error("Setup server connection not available!");
            }
        }

        /// <summary>
        /// SetupConnection searches for the connect to corresponding the key.server & key.database from the setup.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public IServerConnection SetupConnection(NodeKey key)
        {
            // Matches only the plant currently loaded in the setup, comparing both database and
            // server. For any other key, or when no plant is loaded, the result is null.
            // SetupChangedHandler must be resolvable here, because it is dereferenced without a
            // check.
            if (SetupChangedHandler.Plant != null &&
                SetupChangedHandler.Plant.Key.Database == key.Database &&
                SetupChangedHandler.Plant.Key.Server == key.Server)
            {
                return Connector(GlobalSettings.SetupOnlineServer);
            }
            return null;
        }

        private void PreferenceRestoreEndEvent(object sender, EventArgs e)
        {
        }

        private void PreferenceRestoreBeginEvent(object sender, EventArgs e)
        {
            // With no stored servers an empty list is passed, and ReConnect then closes every
            // System connection.
            var servers = myPreference.PrefConnectionData ?? new List<CvmServer>();
            ReConnect(servers);
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "It is necessary in this case to close the Dialog! Exception handling is already done in the Menu.cs methods ( SetupClicked() and SaveAsSetup() )")]
        public void OnUnLoad()
        {
            // Disconnects each connection the connection service knows about; connections are not
            // removed from ConnectionList here.
            foreach (var connection in Instance.connectionService.GetConnections())
            {
                Instance.connectionService.Disconnect(connection);
            }
        }

        public string PluginType
        {
            [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations", Justification = "If this is thrown something substantial is wrong in the main program!")]
            get
            {
                return typeof(ConnectorPlugin).FullName;
            }
        }

        #endregion

        #region IPluginAdaptor Members

        /// <summary>
        /// Gets or sets the main program.
        /// </summary>
        public IPluginHost PluginHost
        {
            get
            {
                return host;
            }

            set
            {
                host = value;
            }
        }

        public SetupServiceInterfaceClass Setup { get; private set; }

        public OnlineNodeKeyAdministrator OnlineNodeKeyAdmin { get; private set; }

        #endregion

        /// <summary>
        /// Resolves a server name to its registered connection, or null when nothing is registered
        /// under that name.
        /// </summary>
        public IServerConnection Connector(string server)
        {
            var key = server;
            // The fixed display name of the system connection is mapped onto the setup server's
            // key, so both names resolve to the same connection.
            if (key == "7126 plus System Connection")
            {
                key = GlobalSettings.SetupOnlineServer;
            }
            return ConnectionList.ContainsKey(key) ? ConnectionList[key] : null;
        }

        public IUserService UserService { get; private set; }

        /// <summary>
        /// The first registration for a server name wins; later calls with the same name are
        /// ignored without error.
        /// </summary>
        public void Register(string server, IServerConnection compass)
        {
            if (!ConnectionList.ContainsKey(server))
            {
                ConnectionList.Add(server, compass);
            }
        }

        public string GetServiceURL(string url, string server)
        {
            var svcu = new ServiceUrl(server);

            return svcu.GetServiceUrl(url);
        }

        /// <summary>
        /// Order matters: the sync connection is created and connected, then the setup connection
        /// is created but left unconnected. PreferenceHandler comes last, because its constructor
        /// attaches to the preference service set in OnLoad and GetServerSettings opens the stored
        /// System connections.
        /// </summary>
        public void Start()
        {
            var syncServer = connectionService.CreateConnection(GlobalSettings.GlobalSyncServer, ConnectorType.GlobalSync);
            connectionService.Connect(syncServer);

            connectionService.CreateConnection(GlobalSettings.SetupOnlineServer, ConnectorType.SetupService);

            myPreference = new PreferenceHandler();
            myPreference.GetServerSettings();
        }

        public bool CanStop()
        {
            return true;
        }

        public void Stop()
        {
        }

        public IPluginService GetServiceObject(string serviceName)
        {
            // Only the connection service is offered; any other name, including null, yields null.
            // The connection service is created once and returned on every later request.
            if (serviceName != null && serviceName == typeof(IConnectionService).FullName)
            {
                if (connectionService == null)
                {
                    connectionService = new ConnectionService();
                }
                return connectionService;
            }
            return null;
        }

        public ArrayList SubSystemServices
        {
            get
            {
                // Advertises the one service name that GetServiceObject can satisfy.
                return new ArrayList { typeof(IConnectionService).FullName };
            }
        }



        private void PrepareMenu()
        {
            // The last argument is passed unchanged to the menu item constructor.
            this.toolsMenu = new ToolStripMenuItemEx(TextRepository.Instance.GetText("Menu.Tools.Text"), "toolsMainMenu", 30);
            this.menuItems.Add(this.toolsMenu);
        }

        private void SetupDbServiceOnRequestOpenPlant(object sender, EventArgs e)
        {      
            if (SetupChangedHandler.Plant != null)
            {
                Console.WriteLine("Setup Loaded");
            }

            // Uses the preference handler's in-memory server list, which OnConnectionStateChanged
            // keeps up to date; a null list becomes empty so the dialog still opens.
            var servers = (myPreference.PrefConnectionData != null) ? myPreference.PrefConnectionData : new List<CvmServer>();

            if (connectionService != null)
            {
                var dialog = new NewConnectDialog { ViewModel = new NewConnectDialogViewModel() };
                var parent = GlobalSettings.ThreadTransferChannel as Form;
                // The WPF dialog is owned by the WinForms main window via its handle, when that
                // window is available, so it is modal to it.
                var wih = new WindowInteropHelper(dialog);
                if (parent != null)
                {
                    wih.Owner = parent.Handle;
                }

                dialog.ViewModel.Initialize(servers);

                var result = dialog.ShowDialog();
                // ShowDialog returns a nullable bool; only an explicit true applies the chosen
                // servers and saves preferences, while cancel or close changes nothing.
                if (result != null && result.Value)
                {
                    ReConnect(dialog.ViewModel.Servers);
                    myPreference.SaveMyPreferences(GlobalEnum.PreferenceSettings.CurrentUser);
                }
            }
        }

        /// <summary>
        /// Add a connection.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Any exception may occur while loading database scheme.")]
        private void AddConnection(object sender, EventArgs e)
        {
            // servers is the live preference list and is only read. The new server is added to the
            // copy in prefConnectionData, so the live list is not touched before ReConnect runs.
            var servers = (myPreference.PrefConnectionData != null) ? myPreference.PrefConnectionData : new List<CvmServer>();
            var prefConnectionData = new List<CvmServer>();
            foreach (var cvmServer in servers)
            {
                prefConnectionData.Add(cvmServer);
            }

            var newConnectDialog = new NewConnection { StartPosition = FormStartPosition.CenterParent };
            if (newConnectDialog.ShowDialog() == DialogResult.OK)
            {
                // The name is lower-cased with invariant culture before the duplicate check and
                // before use, so "SRV01" is checked and stored as "srv01".
                var serverName = newConnectDialog.Server.ToLower(CultureInfo.InvariantCulture);
                if (servers.Any(item => item.Name == serverName))
                {
                    MessageBox.Show(string.Format(TextRepository.Instance.GetText("NewConnectionDialog.Error.DuplicatedCVM"), serverName), TextRepository.Instance.GetText("NewConnectionDialog.Error.Title"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                var checker = new ServerCheck(serverName);
                // Three outcomes: Connected builds the server entry with the server's full
                // database list and reconnects; NotSupported shows the checker's own error text;
                // any other state shows the generic invalid-server message.
                if (checker.State == ConnectionState.Connected)
                {
                    var cvmServer = new CvmServer();
                    cvmServer.Name = serverName;
                    cvmServer.DatabaseList = new List<DbEntry>();
                    var connector = new CompassConnector(cvmServer.Name);
                    cvmServer.DatabaseList = connector.GetDatabaseList();
                    prefConnectionData.Add(cvmServer);
                    ReConnect(prefConnectionData);
                    return;
                }
                if (checker.State == ConnectionState.NotSupported)
                {
                    MessageBox.Show(checker.ErrorText, TextRepository.Instance.GetText("NewConnectionDialog.Error.Title"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                MessageBox.Show(string.Format(TextRepository.Instance.GetText("NewConnectionDialog.Error.NoValidCVM"), serverName), TextRepository.Instance.GetText("NewConnectionDialog.Error.Title"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void ReConnect(IList<CvmServer> servers)
        {
            // Snapshot of the incoming list, so the later loops do not enumerate the caller's
            // collection again.
            var newList = servers.ToList();
            var removeList = new List<IServerConnection>();
            // close connections not in list
            foreach (var serverConnection in ConnectionList.Keys)
            {
                if (!IsInNewList(serverConnection, newList))
                {
                    var connection = connectionService.GetConnection(serverConnection);
                    // Only System connections are closed; the global sync and setup service
                    // connections survive even though they never appear in the user's server list.
                    if (connection.Type == ConnectorType.System)
                    {
                        myPreference.RemoveConnection(connection);
                        connectionService.Disconnect(connection);
                        removeList.Add(connection);
                    }
                }
            }
            // remove all closed connections from list
            foreach (var item in removeList)
                {
                    connectionService.RemoveConnection(item);
                }

            foreach (var server in newList)
            {
                IServerConnection connection;
                // A name already registered as a System connection is reused; otherwise a new
                // connection is created, hooked into the preference handler's state tracking,
                // connected, and its database selection copied into the preference list.
                if (!ConnectorPlugin.Instance.IsConnected(server.Name))
                {
                    connection = connectionService.CreateConnection(server.Name, ConnectorType.System);
                    myPreference.AddConnection(connection);
                    connectionService.Connect(connection);
                    myPreference.UpdatePrefConnection(server);
                }
                else
                {
                    connection = Connector(server.Name);
                }
                var selectedDatabases = new List<string>();
                if (server.DatabaseList != null)
                {
                    // Only selected databases reach the connection. For example, entries A
                    // (selected) and B (not selected) give DatabaseList = ["A"]; a null
                    // DatabaseList gives an empty list.
                    selectedDatabases = server.DatabaseList.Where(dbEntry => dbEntry.Selected).Select(dbEntry => dbEntry.Name).ToList();
                }
                connection.DatabaseList = selectedDatabases;
            }
            // Persists the resulting connection set once, after all changes, then clears the
            // global disconnected flag.
            myPreference.SaveMyPreferences(GlobalEnum.PreferenceSettings.CurrentUser);
            GlobalSettings.Disconnected = false;
        }

        private bool IsConnected(string cvm)
        {
            // A name registered under another connector type, such as the sync server, counts as
            // not connected.
            return ConnectionList.ContainsKey(cvm) && ConnectionList[cvm].Type == ConnectorType.System;
        }

        private bool IsInNewList(string cvm, IEnumerable<CvmServer> newList)
        {
            // Names are compared exactly and case-sensitively against ConnectionList keys.
            return newList.Any(cvmServer => cvmServer.Name == cvm);
        }


        /// <summary>
        /// When a setup is saved into a database this connection does not yet list, the database is
        /// appended and preferences are saved. Nothing happens for an unknown server or a database
        /// already listed.
        /// </summary>
        private void SetupDbServiceOnSetupSaved(NodeKey key)
        {
            var connection = this.ConnectionService.GetConnection(key.Server);
            if (connection == null)
            {
                return;
            }

            if (!connection.DatabaseList.Contains(key.Database))
            {
                // Builds a new list and reassigns the property instead of adding to the existing
                // list in place.
                var dbList = connection.DatabaseList.ToList();
                dbList.Add(key.Database);
                connection.DatabaseList = dbList;
                myPreference.SaveMyPreferences(GlobalEnum.PreferenceSettings.CurrentUser);
            }
        }

        public IPreferenceService Preference { get; private set; }

        #region Nested type: PreferenceHandler

        /// <summary>
        /// Connects this plugin to the host's preference system: it saves the connected servers and
        /// their database lists and restores and connects stored servers. PrefConnectionData is its
        /// in-memory view of each server and its databases, read by the dialogs and by ReConnect.
        /// </summary>
        private class PreferenceHandler : IGotPreferences
        {
            /// <summary>
            /// Preference key for the list of connected servers, stored in the local preference
            /// store.
            /// </summary>
            public const string CSelectedServers = "_SelectedServers";
            /// <summary>
            /// Prefix of the per-server database list key: for server "srv01" the key is
            /// "_DBList__srv01".
            /// </summary>
            private const string CDbList = "_DBList__";

            internal PreferenceHandler()
            {
                // Attaching is skipped when the preference service is missing; the handler then
                // still works in memory but is never called by that service.
                Attach(this);
            }

            #region IGotPreferenceAdvanced Members

            public bool AnyChangesInMyGlobalSettings
            {
                get
                {
                    return false;
                }
            }

            public bool AnyChangesInMyPersonalSettings
            {
                get
                {
                    // Always reports personal changes, while the global settings report none.
                    return true;
                }
            }

            public bool AutoSaveMyPreferences
            {
                get
                {
                    return true;
                }
            }

            [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Things could happen when billions of transistors are involved.")]
            public bool SaveMyPreferences(GlobalEnum.PreferenceSettings what)
            {
                var ret = true;
                try
                {
                    var connectionData = new ConnectionData();
                    var connections = ConnectorPlugin.Instance.ConnectionList;
                    // Every connection in ConnectionList is recorded with its name and type, not
                    // only System connections.
                    foreach (var connectionServer in connections.Values.Select(connection => new ConnectionServer { Name = connection.Server, Type = connection.Type }))
                    {
                        connectionData.ConnectionList.Add(connectionServer);
                    }
                    SaveConnectedServerSettingsToPreference(connectionData);
                    foreach (var connection in connections.Values)
                    {
                        if (connection.Type == ConnectorType.System)
                        {
                            var server = ConnectorPlugin.Instance.Connector(connection.Server);
                            // Only online System connections write their database lists, each
                            // stored as all-selected entries. Offline servers keep whatever list
                            // was saved before.
                            if (server.GetState() == ConnectionState.Online)
                            {
                                var selectedDatabases = server.DatabaseList.Select(database => new DbEntry { Name = database, Selected = true }).ToList();
                                var cvmServer = new CvmServer { DatabaseList = selectedDatabases, Name = connection.Server };
                                SaveToDatabaseListPreference(connection.Server, cvmServer);
                            }
                        }
                    }
                }
                catch
                {
                    // Any exception during saving is reported only through the false return value.
                    ret = false;
                }
                return ret;
            }

            public bool RestoreMyPreferences()
            {
                return true;
            }

            [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Any exception could happen.")]
            public void RemoveConnection(IServerConnection connection)
            {
                if (connection == null || connection.Type != ConnectorType.System)
                {
                    return;
                }
                // Overwrites the server's stored database list with an empty one, then stops
                // listening to its state changes. Null or non-System connections are ignored.
                var cvmServer = new CvmServer { Name = connection.Server, DatabaseList = new List<DbEntry>() };
                SaveToDatabaseListPreference(connection.Server, cvmServer);
                connection.StateChanged -= this.OnConnectionStateChanged;
            }

            [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Any exception could happen.")]
            public void AddConnection(IServerConnection connection)
            {
                if (connection == null || connection.Type != ConnectorType.System)
                {
                    return;
                }
                // State changes of this connection will rebuild its entry in PrefConnectionData.
                connection.StateChanged += this.OnConnectionStateChanged;
            }

            internal void GetServerSettings()
            {
                try
                {
                    object objectToLoad = new ConnectionData();   //connected servers
                    object prefDefaultObject = new ConnectionData();   //connected servers
                    // The server list is reset to empty first, so in Lite mode, or when loading
                    // fails, callers see an empty list rather than null.
                    PrefConnectionData = new List<CvmServer>();
                    if (GlobalSettings.Installation == GlobalSettings.ProductMode.Lite)
                    {
                        return;
                    }
                    // Leaves objectToLoad as an empty ConnectionData when no preference service
                    // exists, so the loop below finds nothing.
                    GetConnectedServerSettingsFromPreference(ref objectToLoad, ref prefDefaultObject);
                    var serverSettings = (ConnectionData)objectToLoad;
                    if (serverSettings.ConnectionList != null && serverSettings.ConnectionList.Count > 0)
                    {
                        foreach (var connection in serverSettings.ConnectionList)
                        {
                            if (connection.Type == ConnectorType.System)
                            {
                                if (!ConnectorPlugin.Instance.IsConnected(connection.Name))
                                {
                                    try
                                    {
                                        // Each stored System server is created and connected on
                                        // its own; a failure is logged as a warning and the
                                        // remaining servers are still tried. The handler is
                                        // subscribed before Connect so the first state change is
                                        // not missed.
                                        var server = ConnectorPlugin.Instance.connectionService.CreateConnection(connection.Name, ConnectorType.System);
                                        server.StateChanged += OnConnectionStateChanged;
                                        server.Connect();
                                    }
                                    catch (Exception ex)
                                    {
                                        ConnectorPlugin.log.Warn(string.Format("Could not establish connection to server {0}", connection.Name), ex);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ConnectorPlugin.log.Warn("GetServerSettings failed:", ex);
                }
            }

            private void OnConnectionStateChanged(object sender, string serverName)
            {
                object objectToLoad = new CvmServer();   //loaded DB's from Preference.xml
                object prefDefaultObject = new CvmServer();   //no Pref.xml found, use DB's from server
                // Only the first entry with this name is removed, before a fresh entry for the
                // server is added below.
                if (PrefConnectionData.Any(item => item.Name == serverName))
                {
                    var connection = PrefConnectionData.First(item => item.Name == serverName);
                    PrefConnectionData.Remove(connection);
                }
                var serverConnection = ConnectorPlugin.Instance.ConnectionService.GetConnection(serverName);
                // When the server is not online, a placeholder entry holding only the name is
                // stored, and no database lookup is made.
                if (serverConnection.GetState() != ConnectionState.Online)
                {
                    var info = objectToLoad as CvmServer;
                    info.Name = serverName;
                    PrefConnectionData.Add(info);
                    return;
                }
                GetDbFromPreference(serverName, ref objectToLoad, ref prefDefaultObject);
                var prefInfo = (CvmServer)objectToLoad;
                // A loaded object without a name means nothing was stored for this server, so it
                // starts with an empty database list.
                if (prefInfo.Name == null)
                {
                    prefInfo.Name = serverName;
                    prefInfo.DatabaseList = new List<DbEntry>();
                }
                var compassConnector = new CompassConnector(prefInfo.Name);
                var fullList = compassConnector.GetDatabaseList();
                // Stored entries are reconciled with the server. For example, stored [A, B] and
                // server [B, C] keep [B], and the connection's DatabaseList becomes ["B"]. The
                // loop below then appends C, so the preference entry becomes [B, C], while C is
                // not added to the connection's DatabaseList.
                prefInfo.DatabaseList = prefInfo.DatabaseList.Where(item => fullList.Any(entry => entry.Name == item.Name)).ToList();
                serverConnection.DatabaseList = prefInfo.DatabaseList.Select(item => item.Name).ToList();

                // add missing databases
                foreach (var entry in fullList)
                {
                    // Membership uses DbEntryEqualityComparer instead of reference equality.
                    if (!prefInfo.DatabaseList.Contains(entry, new DbEntryEqualityComparer()))
                    {
                        prefInfo.DatabaseList.Add(entry);
                    }
                }

                PrefConnectionData.Add(prefInfo);
            }

            public bool RestoreMyGlobalSettings()
            {
                return false;
            }

            public void UpdatePrefConnection(CvmServer cvmServer)
            {

                // Copies the Selected flag from cvmServer onto matching stored databases by name,
                // and leaves unmatched entries as they are. Duplicate names in
                // cvmServer.DatabaseList make SingleOrDefault throw.
                foreach (var item in PrefConnectionData)
                {
                    if (item.Name == cvmServer.Name)
                    {
                        if (item.DatabaseList != null)
                        {
                            foreach (var dbEntry in item.DatabaseList)
                            {
                                var entry = cvmServer.DatabaseList.SingleOrDefault((p) => p.Name == dbEntry.Name);
                                if(entry != null)
                                {
                                    dbEntry.Selected = entry.Selected;
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Null until GetServerSettings runs, and empty afterwards until connection state
            /// changes add entries.
            /// </summary>
            public List<CvmServer> PrefConnectionData { get; private set; }

            #endregion

            #region helper
            void Attach(IGotPreferences subscriber)
            {
                if (ConnectorPlugin.Instance.Preference != null)
                {
                    ConnectorPlugin.Instance.Preference.Attach(subscriber);
                }
            }

            [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Pipi Platschi")]
            void SaveToDatabaseListPreference(string server, object ObjectToSave)
            {
                var pm = ConnectorPlugin.Instance.Preference;
                if (pm != null)
                {
                    // Saves the object to the current user's preferences under the per-server key,
                    // also passing the server name. Does nothing without a preference service,
                    // like the three helpers below.
                    pm.SaveObjectToPreference(ObjectToSave, CDbList + server, GlobalEnum.PreferenceSettings.CurrentUser, server);
                }
            }

            [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Pipi Platschi.")]
            void SaveConnectedServerSettingsToPreference(object ObjectToSave)
            {
                var pm = ConnectorPlugin.Instance.Preference;
                if (pm != null)
                {
                    // Connected servers are kept in the local preference store under a single
                    // fixed key, not per server.
                    pm.SaveObjectToLocalPreference(ObjectToSave, CSelectedServers, GlobalEnum.PreferenceSettings.CurrentUser, string.Empty);
                }
            }

            [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Pipi Platschi.")]
            void GetDbFromPreference(string server, ref object ObjectToLoad, ref object defaultObject)
            {
                var pm = ConnectorPlugin.Instance.Preference;
                if (pm != null)
                {
                    // ObjectToLoad is replaced only if the preference service fills it; otherwise
                    // the caller keeps its own empty default.
                    pm.GetObjectFromPreference(ref ObjectToLoad, CDbList + server, ref defaultObject, GlobalEnum.PreferenceSettings.CurrentUser, server);
                }
            }

            [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Pipi Platschi.")]
            void GetConnectedServerSettingsFromPreference(ref object ObjectToLoad, ref object defaultObject)
            {
                var pm = ConnectorPlugin.Instance.Preference;
                if (pm != null)
                {
                    pm.GetObjectFromLocalPreference(ref ObjectToLoad, CSelectedServers, ref defaultObject, GlobalEnum.PreferenceSettings.CurrentUser, string.Empty);
                }
            }

            #endregion
        }

        #endregion



        /// <summary>
        /// Shared by both classes; PreferenceHandler logs its connection failures through this
        /// logger.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(ConnectorPlugin));
        private ISetupModelService setupService;
        private ISetupModelDbService setupDbService;
        /// <summary>
        /// Created in Start. Until then, preference restore, the open-plant dialog, adding a
        /// connection and ReConnect cannot run, because they all read it.
        /// </summary>
        private PreferenceHandler myPreference;
        private ToolStripMenuItemEx serverConnection;
        private ToolStripMenuItemEx toolsMenu;

        /// <summary>
        /// Lazily filled caches for the service properties near the top of the class.
        /// </summary>
        private IDataCacheWrapper dataCacheWrapper;
        private ISetupChangedHandler setupChangedHandler;
        private IOnlineMeasurementSetup onlineMeasurementSetupHandler;
        private ISetupHandler setupHandler;
        private IAnalyzerLightService analyzerLightService;
    }
}
