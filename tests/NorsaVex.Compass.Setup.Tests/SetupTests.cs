/*
 * Integration tests for the setup client. SetupFixture is shared by every test in SetupTests
 * through xUnit's class fixture. It starts a CompassServerHost and a local InternalAspServer on a
 * free loopback port, points GlobalSettings and the SetupModel singleton at them, and fills the
 * model's host services with Moq mocks. Tests write setup data through SetupServer SOAP proxies
 * (Remote for the server, LocalService for this PC's service), drive providers and commit classes,
 * and read results back through the same proxies. GlobalSettings and SetupModel.Instance are
 * process-wide, so tests that change them put the old values back in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Configuration;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using CompassServer;
using Moq;
using NorsaVex.Compass;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.Plugin;
using NorsaVex.Compass.Setup;
using NorsaVex.Compass.Setup.CompassSimulator;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.CompassCore.DataCollectorFacade.Interfaces;
using Xunit;

namespace NorsaVex.Compass.Setup.Tests
{
    /// <summary>The backend stand-in, the setup service of this PC (as SetupMainPlugin hosts it) and the host services the setup model asks for.</summary>
    public sealed class SetupFixture : IDisposable
    {
        public readonly CompassServerHost Server;
        public readonly InternalAspServer Local;
        /// <summary>
        /// A fresh temporary directory per fixture, named with a new GUID, holds both the server's
        /// and the local service's data so runs never share files; Dispose deletes it.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "setup011-" + Guid.NewGuid().ToString("N"));

        public SetupFixture()
        {
            // In Mono's test host the first SOAP client installs System.Web's configuration system, which does not read
            // this App.config (a program's own config stays read): the client configuration system is put back.
            FieldInfo system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static);
            // The configuration system is captured only while this App.config's backend key is
            // still readable, before any SOAP client exists; if reflection finds no field, nothing
            // is saved or restored.
            object client = ConfigurationManager.AppSettings[GlobalSettings.BackendSubdirKey] != null && system != null ? system.GetValue(null) : null;
            // A throwaway proxy forces that first-client replacement to happen here, between
            // capturing the field and writing it back.
            new SetupServer();
            if (client != null) system.SetValue(null, client);
            Server = new CompassServerHost(0, Path.Combine(dir, "server"));
            Server.Start();
            // The host is started before its ServerName is copied into GlobalSettings, so the
            // published name is the running host's.
            GlobalSettings.ServerName = Server.ServerName;
            // Binding to port 0 lets the OS pick a free loopback port; it is read and the listener
            // released so InternalAspServer can bind that port itself.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string port = ((IPEndPoint)probe.LocalEndpoint).Port.ToString();
            probe.Stop();
            Local = new InternalAspServer(Path.Combine(dir, "local"), port, SetupMainPlugin.VirtualSetupService);
            // Start returns the port string in use; the plugin-load test later checks that this
            // stored value changes when the plugin hosts its own service.
            GlobalSettings.SetupServicePortString = Local.Start();
            // The model's file handler is pointed at the same data directory the local service
            // uses.
            SetupModel.Instance.FileHandler.StorageDirectory = Local.DataDirectory;
            // IsSafetySystem is mocked false, and NodeService returns an empty definition array
            // for any key, so model code asking for machine states gets no entries rather than
            // null.
            SetupModel.Instance.ConnectionService = Mock.Of<IConnectionService>(c => c.IsSafetySystem == false);
            SetupModel.Instance.WindowService = Mock.Of<IWindowService>();
            SetupModel.Instance.StatusBarService = Mock.Of<IStatusBarService>();
            SetupModel.Instance.NodeService = Mock.Of<INodeService>(n => n.GetMachineStateDefinitions(It.IsAny<string>()) == new MachineStateDefinition[0]);
            SetupModel.Instance.CompassSetupServiceInstance = new CompassSetupService();
        }

        /// <summary>
        /// Node keys are the server name, a slash, then the rest, e.g. Key("PlantL/7") gives
        /// "&lt;ServerName&gt;/PlantL/7".
        /// </summary>
        public string Key(string rest) => Server.ServerName + "/" + rest;

        /// <summary>
        /// A SOAP 1.2 proxy whose default URL is rewritten by GlobalSettings.GetSetupServiceUrl to
        /// reach the fixture's server.
        /// </summary>
        public SetupServer Remote()
        {
            var s = new SetupServer { SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12 };
            s.Url = GlobalSettings.GetSetupServiceUrl(Server.ServerName, s.Url);
            return s;
        }

        /// <summary>
        /// Same as Remote, but LocalSettings rewrites the URL to reach this PC's setup service.
        /// </summary>
        public SetupServer LocalService()
        {
            var s = new SetupServer { SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12 };
            s.Url = LocalSettings.GetSetupServiceUrl(s.Url);
            return s;
        }

        /// <summary>Runs action on this thread and closes each message box it shows; returns their texts.</summary>
        public static List<string> ClosingMessageBoxes(Action action)
        {
            var texts = new List<string>();
            // A WinForms Timer ticks on the creating thread only while it pumps messages, which a
            // modal box's own loop does, so ticks run while action is blocked in ShowDialog.
            var timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                // The open forms are copied with ToList first because closing a form changes
                // Application.OpenForms during the loop.
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                {
                    // Non-modal forms such as CommitProgress are left open; the tests inspect and
                    // close those themselves.
                    if (!f.Modal) continue;
                    // The message text is read from a non-public msgbox_text field when the form
                    // has one; other forms fall back to their caption.
                    var field = f.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                    texts.Add(field != null ? (string)field.GetValue(f) : f.Text);
                    f.Close();
                }
            };
            timer.Start();
            try { action(); }
            finally { timer.Stop(); timer.Dispose(); }
            return texts;
        }

        public void Dispose()
        {
            // The local service and server are shut down before their directory is deleted; an
            // IOException on delete is swallowed so leftover files never fail the run.
            Local.Stop();
            Server.Dispose();
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }
    }

    /// <summary>
    /// xUnit runs the tests of one class one at a time, which these need because all of them share
    /// SetupModel.Instance and GlobalSettings.
    /// </summary>
    public class SetupTests : IClassFixture<SetupFixture>
    {
        private readonly SetupFixture f;

        public SetupTests(SetupFixture fixture)
        {
            f = fixture;
        }

        /// <summary>
        /// DisplayIndex mirrors id, and the name goes into ChannelSetting.MachineName, the field
        /// the tests read back.
        /// </summary>
        private static ChannelSetupDataEx Channel(int id, string name) =>
            new ChannelSetupDataEx { ChannelId = id, DisplayIndex = id, ChannelSetting = new BaseChannelSetup { MachineName = name } };

        [Fact]
        public void ChannelProviderLoadsFromServerAndSavesLocally()
        {
            string key = f.Key("PlantL/7");
            f.Remote().SaveChannel(new WServerHeader(key).W, key, Channel(7, "bearing 1"));

            // The provider loads the channel just saved on the server; Update then writes it
            // locally, where RequestChannel reads it back synchronously.
            var provider = new ChannelProvider(new NodeKey(key));
            provider.DoSRequest(true);
            Assert.True(provider.IsLoaded);
            provider.Update();

            var local = new RequestChannel(f.Server.ServerName, key, false);
            local.BeginSync();
            local.GetResults(out ChannelSetupDataEx saved);
            Assert.Equal(7, saved.ChannelId);
            Assert.Equal("bearing 1", saved.ChannelSetting.MachineName);
        }

        /// <summary>
        /// Builds a plant node keyed db/1 under the server name with one channel node per pair
        /// below it, e.g. Plant("PlantR", (5, "A")) gives keys ending "PlantR/1" and "PlantR/5".
        /// </summary>
        private ServerSetupNode[] Plant(string db, params (int id, string name)[] channels)
        {
            string plant = f.Key(db + "/1");
            var nodes = new List<ServerSetupNode> { new PlantServerSetupNode { NodeKey = plant, ParentKey = f.Server.ServerName, NodeId = 1, NodeName = db, NodeType = SetupNodeType.Plant, StringGuid = Guid.Empty.ToString() } };
            foreach (var c in channels)
                nodes.Add(new ChannelServerSetupNode { NodeKey = f.Key(db + "/" + c.id), ParentKey = plant, NodeId = c.id, NodeName = c.name, NodeType = SetupNodeType.Channel });
            return nodes.ToArray();
        }

        [Fact]
        public void PlantCommitFindsAddedChangedAndRemovedNodes()
        {
            string plantKey = f.Key("PlantR");
            var org = new WServerHeader(plantKey).W;
            org.Database = "OriginalStorage";
            // The original tree is stored through the local service; the provider then holds the
            // edited tree to compare against it.
            f.LocalService().SavePlantTree(org, plantKey, Plant("PlantR", (5, "A"), (6, "B")));
            var tree = new PlantTreeProvider(new NodeKey(plantKey));
            tree.Update(Plant("PlantR", (5, "A renamed"), (7, "C")));

            // Nodes are matched by key: 5 keeps its key with a new name (Modified), 7 exists only
            // in the edit (New), 6 only in the original (Deleted), and the unchanged plant node is
            // not reported.
            var commit = new CommitPlantList(f.Server.ServerName, new WServerHeader(plantKey).W, plantKey, tree);

            var changed = commit.ChangedElements.ToDictionary(n => n.NodeName, n => n.Status);
            Assert.Equal(new Dictionary<string, SetupStatus> { ["A renamed"] = SetupStatus.Modified, ["C"] = SetupStatus.New, ["B"] = SetupStatus.Deleted }, changed);
        }

        [Fact]
        public void PlantCommitStopsWhenTheServerRefusesTheSaveLicence()
        {
            string plantKey = f.Key("PlantC");
            new PlantTreeProvider(new NodeKey(plantKey)).Update(Plant("PlantC", (5, "A")));
            new ChannelProvider(new NodeKey(f.Key("PlantC/5"))).Update(Channel(5, "A"));

            bool committed = true;
            // Commit may raise message boxes; they are closed so the call returns on this thread.
            SetupFixture.ClosingMessageBoxes(() => committed = SetupModel.Instance.Command.Commit(new NodeKey(plantKey)));

            Assert.False(committed);
            // The progress window stays open after a refused commit and lists the licence message
            // among its items.
            var progress = Application.OpenForms.OfType<CommitProgress>().Last();
            Assert.Contains(SetupTextRepository.Instance.GetText("Setup.InvalidLicense.Text"), progress.Message.Items.Cast<ListViewItem>().Select(i => i.Text));
            progress.Close();
            f.Remote().LoadPlantTree(new WServerHeader(plantKey).W, plantKey, out ServerSetupNode[] onServer);
            // The refused commit leaves no plant tree on the server.
            Assert.True(onServer == null || onServer.Length == 0);
        }

        /// <summary>The commit from behind the licence check: it carries on with the open header a granted StartSave hands back.</summary>
        private sealed class BehindLicenceCheck : DatabaseCommitWrapper
        {
            public BehindLicenceCheck(NodeKey key) : base(key)
            {
                // Protected members set by the base constructor are overwritten: the feedback gets
                // an open header, commitPlant is rebuilt with it, and the end step gets the same
                // header, so the plant commit and the closing step share one header.
                OpenDatabase = new StartSaveFeedback { OpenHeader = new WServerHeader(key.ToString()).W };
                commitPlant = new CommitPlantList(key.Server, OpenDatabase.OpenHeader, key.ToString(), plant);
                end.Header = OpenDatabase.OpenHeader;
            }
        }

        [Fact]
        public void PlantCommitBehindTheLicenceCheckLeavesTheServerHoldingTheNewSetup()
        {
            string plantKey = f.Key("PlantS");
            // A default machine node under the plant node (key PlantS/1), so the server tree ends
            // up with three nodes.
            var machine = new MachineServerSetupNode { NodeKey = f.Key("PlantS/9"), ParentKey = f.Key("PlantS/1"), NodeId = 9, NodeName = "Fan", NodeType = SetupNodeType.Machine, DefaultMachine = true };
            new PlantTreeProvider(new NodeKey(plantKey)).Update(Plant("PlantS", (5, "A")).Append(machine).ToArray());
            new ChannelProvider(new NodeKey(f.Key("PlantS/5"))).Update(Channel(5, "bearing 5"));

            var commit = new BehindLicenceCheck(new NodeKey(plantKey));
            // State still reads NoLicense, because only the feedback was replaced, yet CommitAll
            // goes ahead with the header set in the constructor.
            Assert.Equal(CommitState.NoLicense, commit.State);
            Assert.True(commit.CommitAll());

            Application.OpenForms.OfType<CommitProgress>().Last().Close();
            var header = new WServerHeader(plantKey).W;
            f.Remote().LoadPlantTree(header, plantKey, out ServerSetupNode[] onServer);
            // Names are sorted so the check does not depend on the order the server returns nodes.
            Assert.Equal(new[] { "A", "Fan", "PlantS" }, onServer.Select(n => n.NodeName).OrderBy(n => n));
            f.Remote().LoadChannel(header, f.Key("PlantS/5"), out ChannelSetupDataEx channel);
            Assert.Equal("bearing 5", channel.ChannelSetting.MachineName);
        }

        [Fact]
        public void CommitStopsOnAnIncompatibleSetupInterface()
        {
            // The host reports interface version 32 for this test; finally puts back 33 so later
            // tests sharing the fixture see the version they expect.
            f.Server.About.SetupInterfaceVersion = 32;
            try
            {
                bool committed = true;
                var shown = SetupFixture.ClosingMessageBoxes(() => committed = SetupModel.Instance.Command.Commit(new NodeKey(f.Key("PlantV"))));
                Assert.False(committed);
                Assert.Contains(SetupTextRepository.Instance.GetText("Setup.IncompatibleInterface.text"), shown);
            }
            finally
            {
                f.Server.About.SetupInterfaceVersion = 33;
            }
        }

        [Fact]
        public void PluginLoadHostsTheLocalSetupServiceAndShowsTheSetupServerNode()
        {
            var model = SetupModel.Instance;
            // The four values OnLoad changes are saved in one tuple and assigned back in finally.
            var saved = (model.NodeService, model.Tree, GlobalSettings.SetupServicePortString, model.FileHandler.StorageDirectory);
            var tree = new Mock<ITreeViewService>();
            var services = new Dictionary<string, IPluginService>
            {
                [typeof(ITreeViewService).FullName] = tree.Object,
                [typeof(IConnectionService).FullName] = model.ConnectionService,
                [typeof(IWindowService).FullName] = model.WindowService,
                [typeof(IStatusBarService).FullName] = model.StatusBarService,
            };
            // HasPluginService is false by default; the later setup, which Moq checks first,
            // answers true for the four service names, and GetPluginService hands those services
            // out or null.
            var host = Mock.Of<IPluginHost>(h => h.HasPluginService(It.IsAny<string>()) == false);
            Mock.Get(host).Setup(h => h.HasPluginService(It.IsIn<string>(services.Keys))).Returns(true);
            Mock.Get(host).Setup(h => h.GetPluginService(It.IsAny<string>())).Returns((string name) => services.TryGetValue(name, out var service) ? service : null);
            // NodeService is cleared so OnLoad runs without one; finally restores the mock.
            model.NodeService = null;
            try
            {
                var plugin = new SetupMainPlugin { PluginHost = host };
                plugin.OnLoad();

                var server = new NodeKey(GlobalSettings.SetupApplicationId, GlobalSettings.SetupServerName);
                // The setup server node must be inserted at the root (null parent) at position 0.
                tree.Verify(t => t.InsertNode(null, server, 0));
                // A changed port string shows OnLoad started a new local service rather than
                // reusing the fixture's.
                Assert.NotEqual(saved.SetupServicePortString, GlobalSettings.SetupServicePortString);
                // LocalService now reaches the plugin's service, and every feedback from the
                // database list call must carry ErrorCode 0.
                Assert.Empty(f.LocalService().GetDatabaseListFromServer(out ServerSetupNode[] plants).Where(fb => fb.ErrorCode != 0));
            }
            finally
            {
                (model.NodeService, model.Tree, GlobalSettings.SetupServicePortString, model.FileHandler.StorageDirectory) = saved;
            }
        }
    }
}
