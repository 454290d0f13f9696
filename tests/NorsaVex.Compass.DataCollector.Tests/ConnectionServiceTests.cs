/*
 * Drives the connector plug-in's connection service against local servers. The static constructor
 * hosts the plug-in once, with the Setup class as its plug-in host and setup model, because the
 * plug-in is a single process-wide instance. Tests create connections through the service, attach
 * Recorder handlers to collect what the connections deliver, and poll with WaitFor until the
 * expected data or state appears. Connections to the local backend are refused a licence seat, so
 * BehindSeat calls the connector's private StartPolling to go on as if the seat had been granted.
 * A last test checks that a data cache subscriber that throws does not stop the others.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using CompassServer;
using NorsaVex.Compass;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataCollector.DataCollector;
using NorsaVex.Compass.DataCollector.DataCollector.SetupHelpers;
using NorsaVex.Compass.Plugin;
using NorsaVex.Compass.Setup;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using NorsaVex.CompassCore.DataCollectorFacade.Interfaces;
using NorsaVex.CompassCore.DataCollectorFacade.Commands;
using Xunit;
using Log = NorsaVex.Compass.WebServiceDef.LogViewService;
using OpcServer = NorsaVex.Stubs.OpcXmlDaServer.OpcXmlDaServer;

// One class: ConnectorPlugin is a process-wide singleton, so these run one after another.
public class ConnectionServiceTests
{
    /// <summary>
    /// Used as the prefix of every setup node key here, including the key of the Setup model's
    /// plant.
    /// </summary>
    const string SystemConnection = "7126 plus System Connection";
    /// <summary>
    /// Static so that the static constructor can install it as the plug-in host before any test
    /// runs.
    /// </summary>
    static readonly Setup Model = new Setup();

    static ConnectionServiceTests()
    {
        // Mono: the first SOAP client installs System.Web's config system, which then reads the
        // test host's config instead of this assembly's; put the client config system back.
        var configSystem = typeof(System.Configuration.ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic);
        object clientConfig = configSystem?.GetValue(null);
        // The client is created only to make the config system be replaced at this point, between
        // saving the field and restoring it.
        new NorsaVex.Compass.WebServiceDef.AboutServer.AboutServer().Dispose();
        configSystem?.SetValue(null, clientConfig);
        // The host is set before OnLoad, so the plug-in finds the setup model services through
        // Model while loading.
        ConnectorPlugin.Instance.PluginHost = Model;
        ConnectorPlugin.Instance.OnLoad();
        // A shorter watch interval lets the offline and reconnect checks below complete within
        // WaitFor's limit.
        CompassConnector.WatchInterval = 300;
    }

    /// <summary>
    /// The service is fetched from the plug-in by its interface's full name on every use.
    /// </summary>
    static IConnectionService Service => (IConnectionService)ConnectorPlugin.Instance.GetServiceObject(typeof(IConnectionService).FullName);

    /// <summary>The stand-in refuses the licence seat; the test goes on from behind it, as a granted seat does.</summary>
    static void BehindSeat(IServerConnection connection) =>
        typeof(CompassConnector).GetMethod("StartPolling", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(connection, null);

    /// <summary>
    /// Polls up to 200 times with 50 ms sleeps, about ten seconds, then returns one final
    /// evaluation, so a condition that becomes true on the last sleep still passes.
    /// </summary>
    static bool WaitFor(Func<bool> condition)
    {
        for (int i = 0; i < 200 && !condition(); i++) Thread.Sleep(50);
        return condition();
    }

    [Fact]
    public void OpcSubscriptionDeliversChangingValues()
    {
        // Disposing the OPC server at the end of the using block releases port 8080 for later
        // runs.
        using (var opc = new OpcServer(8080))
        {
            opc.Start();
            var points = new Recorder();
            // The recorder is attached before subscribing so that no early point is lost.
            Service.Attach(typeof(OpcPoint), points);
            var connection = Service.CreateConnection(GlobalSettings.SetupOnlineServer, ConnectorType.SetupService);
            Service.Connect(connection);
            // Model answers any key as an online measurement on the OPC tag, so this key resolves
            // to the device's data tag.
            var key = new NodeKey(GlobalSettings.SetupApplicationId, SystemConnection + "/Plant/12/8/1");
            Assert.True(Service.Subscribe(ConnectionRequestType.DirectMeasurement, key));

            // The device's data tag is a sine of time: two polls give two different values.
            Assert.True(WaitFor(() => points.Values(key.ToString()).Select(p => ((OpcPoint)p).pVal).Distinct().Count() >= 2));
            // However many polls have run, the server holds a single subscription for the item.
            Assert.Equal(1, opc.SubscriptionCount);
            Service.Disconnect(connection);
            // Dropping the subscription after Disconnect is not immediate, so the test waits for
            // the count to reach zero.
            Assert.True(WaitFor(() => opc.SubscriptionCount == 0));
        }
    }

    [Fact]
    public void ConnectionPollsTreeAndTrafficIntoCacheHandlers()
    {
        // The server lists one database per folder under Xplorer/config/cmm, so this folder
        // becomes database Plant1, holding machine monitor 100 with alias Pump.
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()), plant = Path.Combine(dir, "Xplorer", "config", "cmm", "Plant1");
        Directory.CreateDirectory(plant);
        File.WriteAllText(Path.Combine(plant, "Cmm1.cmm"), "<CMM><SetupVersion>3</SetupVersion><MachineMonitors><MachineMonitor ID='100'><Alias>Pump</Alias>" +
            "<MachineApplications><MachineApplication ID='101' MachineState='3'/></MachineApplications></MachineMonitor></MachineMonitors></CMM>");
        using (var server = new CompassServerHost(0, dir))
        {
            server.Start();
            Recorder tree = new Recorder(), traffic = new Recorder();
            Service.Attach(typeof(Log.PlantTreeNode), tree);
            Service.Attach(typeof(Log.PlantNode), traffic);
            var connection = Service.CreateConnection(server.ServerName, ConnectorType.System);
            Service.Connect(connection);
            // The seat is refused on Connect, so polling is started directly before the database
            // list is read.
            BehindSeat(connection);
            Assert.Equal(new[] { "Plant1" }, connection.GetDatabaseList().Select(db => db.Name));

            // Plant1 is selected before the push, so the traffic polls report it.
            connection.DatabaseList = new List<string> { "Plant1" };
            Service.SendCommand(server.ServerName, new ServerCommand { Request = ConnectionRequestType.TreeNode, Command = ServerCommandType.Push, ArgList = new List<object> { new NodeKey(server.ServerName + "/Plant1") } });
            // The tree handler receives sequences of plant tree nodes, and the null check skips
            // empty entries.
            Assert.True(WaitFor(() => tree.All().OfType<IEnumerable<Log.PlantTreeNode>>().SelectMany(n => n).Any(n => n?.nodeName == "Pump")));
            // Every traffic poll reports each selected database's plant state, enabled when the server answered for it.
            Assert.True(WaitFor(() => traffic.All().OfType<ArrayList>().SelectMany(a => a.OfType<Log.PlantTreeNode>())
                .Any(n => n.nodeKey == server.ServerName + "/Plant1/1" && !n.plantNode.disabled)));
            // The connection is removed while the server is still up, before the using block
            // disposes it.
            Service.RemoveConnection(connection);
        }
        Directory.Delete(dir, true);
    }

    /// <summary>The seat is refused; from behind it, a server that stops answering goes offline and, back, is logged into again.</summary>
    [Fact]
    public void ServerThatStopsAnsweringGoesOfflineAndComesBack()
    {
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        // Not in a using block, because the server is disposed partway through to simulate a
        // server that stops answering.
        var server = new CompassServerHost(0, dir);
        server.Start();
        var states = new List<ConnectionState>();
        // The list is locked both when state changes are added and when they are read at the end.
        EventHandler<ConnectionStateChangedArgs> track = (s, e) => { lock (states) states.Add(e.State); };
        Service.ServerConnectionStateChanged += track;
        var connection = Service.CreateConnection(server.ServerName, ConnectorType.System);
        Service.Connect(connection);
        // Right after Connect, the refused seat shows as INSUFFICIENT_LICENSE.
        Assert.Equal(ConnectionState.INSUFFICIENT_LICENSE, connection.GetState());
        BehindSeat(connection);
        Assert.True(Service.IsServerOnline(server.ServerName));

        // Disposing the host stops it answering, and the connection's watch has to notice this and
        // go offline.
        server.Dispose();
        Assert.True(WaitFor(() => !Service.IsServerOnline(server.ServerName)));
        Assert.Equal(ConnectionState.Offline, connection.GetState());

        // Same port and data folder, so the existing connection reaches the new host without being
        // created again.
        using (var again = new CompassServerHost(server.Port, dir))
        {
            again.Start();
            // On reconnecting, the connection logs in again and meets the refused seat once more.
            Assert.True(WaitFor(() => connection.GetState() == ConnectionState.INSUFFICIENT_LICENSE));
            Service.RemoveConnection(connection);
        }
        // The handler is removed before the checks, because the service is shared with the other
        // tests.
        Service.ServerConnectionStateChanged -= track;
        Directory.Delete(dir, true);
        // Connecting states are filtered out, because how many occur depends on timing. Expected:
        // refused seat, online after StartPolling, offline after Dispose, refused again on
        // reconnect, then Disconnected from RemoveConnection.
        lock (states)
            Assert.Equal(new[] { ConnectionState.INSUFFICIENT_LICENSE, ConnectionState.Online, ConnectionState.Offline, ConnectionState.INSUFFICIENT_LICENSE, ConnectionState.Disconnected },
                         states.Where(s => s != ConnectionState.Connecting).ToArray());
    }

    /// <summary>
    /// Every subscriber of an item hears of its insert, also when one before it fails (as a plot window closed while its
    /// answer came in does), so that another window of the same measurement still gets its data.
    /// </summary>
    [Fact]
    public void SubscriberThatFailsDoesNotKeepTheOthersFromHearingOfTheItem()
    {
        // A Guid makes the key unique, so this test's entries never meet those of other tests in
        // the static cache.
        var key = new CacheKey(typeof(ConnectionServiceTests), Guid.NewGuid().ToString());
        var told = new List<CacheKey>();
        DelegateForCacheKey failing = k => throw new InvalidOperationException("window closed");
        DelegateForCacheKey listening = told.Add;
        // The failing handler is subscribed first, so it is called before the listening one.
        DataCache.Subscribe(key, failing);
        DataCache.Subscribe(key, listening);
        DataCache.Insert(key, "data");
        // Both handlers are removed so that the static cache keeps no reference to this test.
        DataCache.Unsubscribe(key, failing);
        DataCache.Unsubscribe(key, listening);
        Assert.Equal(new[] { key }, told);
    }

    /// <summary>A cache handler keeping what the connections hand it.</summary>
    class Recorder : ICacheHandler
    {
        /// <summary>
        /// Each entry holds the data type, the request and the delivered data. The list is locked
        /// on every access.
        /// </summary>
        readonly List<Tuple<Type, object, object>> seen = new List<Tuple<Type, object, object>>();

        public void Convert(Type type, object request, object data) { lock (seen) seen.Add(Tuple.Create(type, request, data)); }

        /// <summary>
        /// Passes every request through unchanged.
        /// </summary>
        public object Validate(object request) => request;

        public List<object> All() { lock (seen) return seen.Select(s => s.Item3).ToList(); }

        /// <summary>
        /// Requests are matched by their ToString text, the way the tests build keys with
        /// NodeKey.ToString().
        /// </summary>
        public List<object> Values(string request) { lock (seen) return seen.Where(s => s.Item2?.ToString() == request).Select(s => s.Item3).ToList(); }
    }

    /// <summary>
    /// The host and the setup model of the client, holding one plant of the system connection with
    /// one online measurement read from OPC tag SM1/AI_1/Value on the device at 127.0.0.1.
    /// </summary>
    class Setup : IPluginHost, ISetupModelService, ISetupModelDbService, ISetupChangedHandler
    {
        /// <summary>
        /// The plant's key is the system connection's Plant node under the setup application id.
        /// </summary>
        readonly SetupData plant = new SetupData(new Element(new NodeKey(GlobalSettings.SetupApplicationId, SystemConnection + "/Plant")));

        public bool HasPluginService(string serviceType) => GetPluginService(serviceType) != null;
        /// <summary>
        /// This one object serves all three setup services; any other service type gets null, which
        /// also makes HasPluginService false.
        /// </summary>
        public IPluginService GetPluginService(string serviceType) =>
            serviceType == typeof(ISetupModelService).FullName || serviceType == typeof(ISetupModelDbService).FullName || serviceType == typeof(ISetupChangedHandler).FullName ? this : null;
        public string Name => "Setup";
        public string Description => Name;
        public string ServiceType => Name;

        /// <summary>
        /// Every key exists and is the same online measurement, whatever the key.
        /// </summary>
        public bool ElementExists(NodeKey key) => true;
        public SetupBaseDetails GetDetails(NodeKey key) => new SetupMeasurementDetails { OPCTag = "127.0.0.1/SM1/AI_1/Value", IsOnline = true };
        public NodeType GetType(NodeKey key) => NodeType.Measurement;
        public SetupData Plant => plant;
        public bool PlantIsClosing { get; set; }

        /// <summary>
        /// Adding or removing a handler on these events does nothing, so no event is ever raised.
        /// </summary>
        event SetupChangedDelegate ISetupModelService.SetupChanged { add { } remove { } }
        public event GlobalDelegates.DelegateForNodeKey SetupStateChanged { add { } remove { } }
        public event PlantNameChangeDelegate RequestChangePlantName { add { } remove { } }
        public event EventHandler RequestOpenPlant { add { } remove { } }
        public event EventHandler RequestNewConnection { add { } remove { } }
        public event GlobalDelegates.DelegateForNodeKey SetupSaved { add { } remove { } }
        public event GlobalDelegates.DelegateForNodeKey RequestClosingPlant { add { } remove { } }
        public event GlobalDelegates.DelegateSetupToViewMode RequestClosePlant { add { } remove { } }
        public event EventHandler Changed { add { } remove { } }
        public ICommonTreeElement[] GetChilds(NodeKey key) => new ICommonTreeElement[0];
        /// <summary>
        /// Any call to these members throws, which fails the test that reaches it.
        /// </summary>
        public ICommonTreeElement GetParent(NodeKey key) => throw new NotSupportedException();
        public string GetConnectedTacho(NodeKey key) => throw new NotSupportedException();
        public ICommonTreeElement[] SearchNodesByName(string searchString) => throw new NotSupportedException();
        public void CheckDevice(NodeKey key) => throw new NotSupportedException();
        public void UpdateTraficState(NodeKey key, NodeState state) => throw new NotSupportedException();
        public void UpdateMachineState(NodeKey key, MachineStateDefinition definition) => throw new NotSupportedException();
        public DynamicSetupLimits ConvertDynamicLimits(NodeKey key, object[] genericViewParameters) => throw new NotSupportedException();
        public void CloseDB(NorsaVex.Compass.GlobalEnum.SetupCloseContext context) => throw new NotSupportedException();
        public void SaveArrayLimit(NodeKey key) => throw new NotSupportedException();
        public void OnSetupVersionChanged(NodeKey smmkey, int version) => throw new NotSupportedException();
        public void OnMachineStateChanged(NodeKey smmkey, int machineState, DateTime time) => throw new NotSupportedException();
        public void OnMachineStateNameChanged(NodeKey smmkey) => throw new NotSupportedException();
        public Hashtable AllStuff => throw new NotSupportedException();
        public Hashtable Racks => throw new NotSupportedException();
        public Hashtable OpcServers => throw new NotSupportedException();
        public Hashtable Modules => throw new NotSupportedException();
        public Hashtable PrimaryMeasurements => throw new NotSupportedException();
        public Hashtable Machines => throw new NotSupportedException();
        public void SetupChanged(ICommonTreeElement[] list, NorsaVex.Compass.GlobalEnum.SetupChangeType cType) => throw new NotSupportedException();
        public void UpdateNode(ICommonTreeElement ele) => throw new NotSupportedException();
        public void Refresh(NodeKey key) => throw new NotSupportedException();
        public void UpdateFrame(NodeKey key) => throw new NotSupportedException();
        public bool IsClean(string key) => throw new NotSupportedException();
        public bool IsPseudo(string key) => throw new NotSupportedException();
        public NodeKey GetSmmKeyFromPseudo(string key) => throw new NotSupportedException();
        public List<NodeKey> ChangeDatabaseName(string olddb, string newdb) => throw new NotSupportedException();
    }

    class Element : ICommonTreeElement
    {
        /// <summary>
        /// A plant element named after its key's database, with no children.
        /// </summary>
        public Element(NodeKey key) { Key = key; }
        public NodeKey Key { get; }
        public NodeType ElementType => NodeType.Plant;
        public string DisplayName => Key.Database;
        public string ElementName => Key.Database;
        public NodeState ElementState => default(NodeState);
        public NodeKey[] Children => new NodeKey[0];
    }
}
