using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using ChartFX.WinForms;
using CompassServer;
using NorsaVex.Compass;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataCollector.DataCollector.SetupHelpers;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.Plugin;
using NorsaVex.Compass.Setup;
using NorsaVex.Compass.Setup.Controller;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Plot.Xplorer;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using NorsaVex.CompassCore.DataCollectorFacade.Interfaces;
using Xunit;
using Xunit.Abstractions;

// The windows of the tests share the one WinForms thread of Mono: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("Compass.Tests.PluginHostTestsFirst", "Compass.Tests")]

namespace Compass.Tests
{
    /// <summary>
    /// The plug-ins read App.config while they load. Under Mono the first SOAP client made in the
    /// test AppDomain swaps its settings for machine.config (mono/mono#20196), so the plug-in test
    /// runs before the others, whose windows log in.
    /// </summary>
    public class PluginHostTestsFirst : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections)
        {
            return collections.OrderBy(c => c.DisplayName.EndsWith(nameof(PluginHostTests)) ? 0 : 1);
        }
    }

    /// <summary>
    /// The client started with the built plug-ins named in App.config against the backend stand-in,
    /// which holds one machine (Pump) with the DC measurements 1/8/1, 1/8/3 and 2/8/1, the spectrum 1/8/2, the 1/3 octave (CPB) spectrum 1/8/4, the 1X magnitude 3/8/1 and phase 3/8/2, the dual time waveforms (orbits) 3/8/3 and 3/8/4 (1024 samples at a 200 Hz span: 2 s), the relay output 4/8/1, digital input 4/8/2 and machine state 100/0/0 and their imported values (run under Xvfb).
    /// </summary>
    public sealed class ClientWithBackend : IDisposable
    {
        private readonly string dataDir = Path.Combine(Path.GetTempPath(), "client-tests-" + Guid.NewGuid().ToString("N"));

        public ClientWithBackend()
        {
            string plant = Path.Combine(dataDir, "Xplorer", "config", "cmm", "Plant1");
            Directory.CreateDirectory(plant);
            File.WriteAllText(Path.Combine(plant, "Cmm1.cmm"),
                "<CMM><DeviceDescriptors><SMDescriptor ID='10'><SystemInputs><SampleInputBlock ID='33'><ValueType>dut-abs</ValueType><DutAbsValueParameter><TimeSpan>200</TimeSpan><NumberOfTimesamples>1024</NumberOfTimesamples></DutAbsValueParameter></SampleInputBlock>" +
                "<SampleInputBlock ID='34'><ValueType>dut-abs</ValueType><DutAbsValueParameter><TimeSpan>200</TimeSpan><NumberOfTimesamples>1024</NumberOfTimesamples></DutAbsValueParameter></SampleInputBlock></SystemInputs></SMDescriptor></DeviceDescriptors>" +
                "<MachineMonitors><MachineMonitor ID='100'><Alias>Pump</Alias><RegisterTable><IDItem BlockID='33' RegisterID='33'/><IDItem BlockID='34' RegisterID='34'/></RegisterTable><ValueOutputBlock><OutputAddress>1/8/1</OutputAddress>" +
                "<ValueType>DC</ValueType></ValueOutputBlock><ValueOutputBlock><OutputAddress>1/8/2</OutputAddress><ValueType>AS</ValueType></ValueOutputBlock><ValueOutputBlock><OutputAddress>1/8/3</OutputAddress><ValueType>DC</ValueType></ValueOutputBlock><ValueOutputBlock><OutputAddress>2/8/1</OutputAddress><ValueType>DC</ValueType></ValueOutputBlock><ValueOutputBlock><OutputAddress>1/8/4</OutputAddress><ValueType>OCT-3</ValueType></ValueOutputBlock>" +
                "<ValueOutputBlock><OutputAddress>3/8/1</OutputAddress><ValueType>X1MA</ValueType></ValueOutputBlock><ValueOutputBlock><OutputAddress>3/8/2</OutputAddress><ValueType>X1PH</ValueType></ValueOutputBlock>" +
                "<ValueOutputBlock><Inputs><Port RegisterID='33'/></Inputs><OutputAddress>3/8/3</OutputAddress><ValueType>dut-abs</ValueType></ValueOutputBlock><ValueOutputBlock><Inputs><Port RegisterID='34'/></Inputs><OutputAddress>3/8/4</OutputAddress><ValueType>dut-abs</ValueType></ValueOutputBlock><ValueOutputBlock><OutputAddress>4/8/1</OutputAddress><ValueType>RO</ValueType></ValueOutputBlock><ValueOutputBlock><OutputAddress>4/8/2</OutputAddress><ValueType>DI</ValueType></ValueOutputBlock><ValueOutputBlock><OutputAddress>100/0/0</OutputAddress><ValueType>ms</ValueType></ValueOutputBlock></MachineMonitor></MachineMonitors><CompassOutput><RequesterID>7</RequesterID></CompassOutput></CMM>");
            // Mono: the first SOAP client installs System.Web's config system, which then reads the
            // test host's config instead of App.config; put the client config system back.
            var configSystem = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic);
            object clientConfig = configSystem?.GetValue(null);
            new NorsaVex.Compass.WebServiceDef.AboutServer.AboutServer().Dispose();
            configSystem?.SetValue(null, clientConfig);
            CompassServerHost.Log = _ => { };
            Server = new CompassServerHost(0, dataDir);
            Server.Start();
            // What the CMM imported in the last hours: the values 1..6 of 1/8/1, spectra of 1/8/2 with a peak at line 1 at 1500..2500 rpm (line 3: 0.1, 0.3, 0.2), 10..30 of 1/8/3 and 2/8/1, 1/3 octave bands of 1/8/4 peaking at 3.
            DateTime now = DateTime.UtcNow;
            Server.Received.Add("Plant1", Enumerable.Range(1, 6).Select(h => XElement.Parse(
                    $"<scalar nodeKey='1/8/1' kind='CMK-DC' ts='{now.AddHours(h - 7):s}' val='{h}'/>"))
                .Concat(Enumerable.Range(1, 3).Select(h => XElement.Parse($"<scalar nodeKey='1/8/3' kind='CMK-DC' ts='{now.AddHours(h - 4):s}' val='{10 * h}'/>")))
                .Concat(Enumerable.Range(1, 3).Select(h => XElement.Parse($"<scalar nodeKey='2/8/1' kind='CMK-DC' ts='{now.AddHours(h - 4):s}' val='{10 * h}'/>")))
                .Concat(Enumerable.Range(1, 3).Select(h => XElement.Parse(
                    $"<array nodeKey='1/8/2' kind='CMK-AS' ts='{now.AddHours(h - 4):s}' speed='{1000 + 500 * h}' values='0.1 2 0.1 {new[] { "0.1", "0.3", "0.2" }[h - 1]}'/>")))
                .Concat(Enumerable.Range(1, 2).Select(h => XElement.Parse($"<array nodeKey='1/8/4' kind='CMK-OCT-3' ts='{now.AddHours(h - 3):s}' speed='1500' values='0.5 1 3 1 0.5'/>")))
                // The 1X vector of channel 3 over the last days (magnitude 1..10, phase 10..100 degrees) and its orbit (X and Y waveforms of 7 and 5 peak).
                .Concat(Enumerable.Range(1, 10).SelectMany(d => new[] { XElement.Parse($"<scalar nodeKey='3/8/1' kind='CMK-X1-MA' ts='{now.AddDays(d - 11):s}' val='{d}'/>"),
                    XElement.Parse($"<scalar nodeKey='3/8/2' kind='CMK-X1-PH' ts='{now.AddDays(d - 11):s}' val='{10 * d}'/>") }))
                .Concat(new[] { new XElement("array", new XAttribute("nodeKey", "3/8/3"), new XAttribute("kind", "CMK-DUT"), new XAttribute("ts", now.AddHours(-1).ToString("s")), new XAttribute("speed", 1500),
                    new XAttribute("values", Waveform(i => 7 * Math.Sin(Math.PI * i / 64))), new XAttribute("values2", Waveform(i => 5 * Math.Cos(Math.PI * i / 64)))),
                    new XElement("array", new XAttribute("nodeKey", "3/8/4"), new XAttribute("kind", "CMK-DUT"), new XAttribute("ts", now.AddHours(-1).ToString("s")), new XAttribute("speed", 1500),
                    new XAttribute("values", Waveform(i => 3 * Math.Sin(Math.PI * i / 64))), new XAttribute("values2", Waveform(i => 2 * Math.Cos(Math.PI * i / 64)))) })
                // The relay output and the digital input of channel 4 switching on and off over the last hours (0 1 0 1).
                .Concat(Enumerable.Range(1, 4).SelectMany(h => new[] { "4/8/1' kind='CMK-RO", "4/8/2' kind='CMK-DI" }.Select(k => XElement.Parse($"<scalar nodeKey='{k}' ts='{now.AddHours(h - 5):s}' val='{1 - h % 2}'/>"))))
                // The pump's detected machine states (its machine-state measurement 100/0/0): stopped, run-up, running.
                .Concat(new[] { 0, 2, 3 }.Select((state, h) => XElement.Parse($"<scalar nodeKey='100/0/0' kind='CMK-MS' ts='{now.AddHours(h - 3):s}' val='{state}'/>"))).ToList());
            // The limit bands of channels 1 and 3 and the probes' angles, as a setup commit saves them with the backend, which answers the limits and physicals from them.
            Server.Saved.Save("Plant1", "Channel", Server.ServerName + "/Plant1/1",
                XElement.Parse("<Channel><ChannelSetting><SensorAngle>45</SensorAngle></ChannelSetting><ScalarLimit><LowLow>0.5</LowLow><Low>0.8</Low><Ref>3</Ref><High>4.5</High><HighHigh>5.5</HighHigh></ScalarLimit></Channel>"));
            Server.Saved.Save("Plant1", "Channel", Server.ServerName + "/Plant1/2", XElement.Parse("<Channel><ChannelSetting><SensorAngle>135</SensorAngle></ChannelSetting></Channel>"));
            Server.Saved.Save("Plant1", "Channel", Server.ServerName + "/Plant1/3", XElement.Parse("<Channel><ScalarLimit><LowLow>1</LowLow><Low>2</Low><Ref>4</Ref><High>6</High><HighHigh>8</HighHigh></ScalarLimit></Channel>"));
            GlobalSettings.ServerName = Server.ServerName;
            Window = new ApplicationWindow { LayoutFile = Path.GetTempFileName() + ".xml" };
            Window.Show();
            Application.DoEvents();
        }

        public CompassServerHost Server { get; }

        /// <summary>A waveform of 1024 samples as the CMM sends it (space-separated).</summary>
        private static string Waveform(Func<int, double> sample) =>
            string.Join(" ", Enumerable.Range(0, 1024).Select(i => ((float)sample(i)).ToString("R", System.Globalization.CultureInfo.InvariantCulture)));

        public ApplicationWindow Window { get; }

        public void Dispose()
        {
            Window.Close();
            Server.Dispose();
            Directory.Delete(dataDir, true);
        }
    }

    public partial class PluginHostTests : IClassFixture<ClientWithBackend>, IDisposable
    {
        /// <summary>How long the client may take to log in, fill its tree or load a plot.</summary>
        private const int ClientSeconds = 30;

        private readonly ClientWithBackend client;

        public PluginHostTests(ClientWithBackend client)
        {
            this.client = client;
        }

        /// <summary>Closes the plot windows that the test opened, so that no later test's connection change reaches them.</summary>
        public void Dispose() =>
            ((IWorkSheetService)client.Window.Host.GetPluginService(typeof(IWorkSheetService).FullName)).RemoveAllSheets();

        [Fact]
        public void Built_plugins_are_loaded_started_and_serve_through_the_host()
        {
            var window = client.Window;
            IPluginHost host = window.Host;
            Assert.Equal(new[] { "ConnectorPlugin", "DataModelSubsystem", "SetupMainPlugin", "CLControllerPlugin", "CLReportToolPlugin", "PlotPlugin" },
                window.Host.Plugins.Select(p => p.GetType().Name));

            // 006: OnLoad added its Tools menu, Start created the setup connection of the service it publishes.
            Assert.NotNull(((IMenuService)host.GetPluginService(typeof(IMenuService).FullName)).Get("toolsMainMenu"));
            var connections = (IConnectionService)host.GetPluginService(typeof(IConnectionService).FullName);
            Assert.NotNull(connections.GetConnection(GlobalSettings.SetupOnlineServer));

            // 007: its four services are published, OnLoad took the shell's and 006's services, Start made the tree model.
            var dataModel = window.Host.Plugins.OfType<DataModelSubsystem>().Single();
            foreach (var type in new[] { typeof(INodeService), typeof(IDataCacheWrapper), typeof(ISetupChangedHandler), typeof(IOnlineMeasurementSetup) })
            {
                Assert.IsAssignableFrom(type, host.GetPluginService(type.FullName));
                Assert.Same(dataModel.GetServiceObject(type.FullName), host.GetPluginService(type.FullName));
            }
            Assert.Same(window.Host.TreeService, DataModelSubsystem.TreeService);
            Assert.Same(connections, DataModelSubsystem.ConnectionService);
            Assert.NotNull(CompassData.GetCompassData().Tree);

            // 011: OnLoad took 007's node service, and so left the setup server node to it; its setup service is published.
            var setupKey = new NodeKey(GlobalSettings.SetupApplicationId, GlobalSettings.SetupServerName);
            Assert.Same(host.GetPluginService(typeof(INodeService).FullName), SetupModel.Instance.NodeService);
            Assert.Null(window.Host.TreeService.NodeCollection.Get(setupKey));
            Assert.NotNull(host.GetPluginService(typeof(ISetupService).FullName));

            // 002: OnLoad took the shell's services, Start created the controller.
            Assert.Same(host.GetPluginService(typeof(IUserService).FullName), CLControllerPlugin.Instance.UserService);
            Assert.Same(window.Host.TreeService, CLController.Instance.TreeViewService);

            // 005 (Start, after OnLoad found the tree services) and 010 (OnLoad) hooked their sub-menus into the tree's context menu.
            var contextMenu = (TreeNodeContextMenuService)host.GetPluginService(typeof(ITreeNodeContextMenuService).FullName);
            Assert.NotNull(contextMenu.ContextMenu.Items["printMenu"]);
            Assert.NotNull(contextMenu.ContextMenu.Items["plotMenu"]);
            // Opening the menu on a node (the setup server node, as the tree shows it) lets both fill their menus for it.
            window.Host.TreeService.InsertNode(null, setupKey, 16);
            var setupNode = window.Host.TreeService.NodeCollection.Get(setupKey);
            window.Host.TreeService.SelectedNode = setupNode;
            contextMenu.ContextMenu.Show(window.Host.TreeService.TreeView, System.Drawing.Point.Empty);
            Assert.Same(setupNode, contextMenu.GetContextObject());
            contextMenu.ContextMenu.Close();
        }

        [Fact]
        public void Trend_opens_from_the_plant_tree()
        {
            PlotXplorer sheet = OpenFromTree("/Plant1/1/8/1");
            Assert.IsType<ScalarXplorer>(sheet);
            Assert.Equal("Pump", client.Window.Host.TreeService.NodeCollection.Get(new NodeKey(client.Server.ServerName + "/Plant1/100")).Text);
            // Its toolbar holds the trend's commands (lin/log, limit cursor, ...).
            Assert.NotNull(Charts(sheet).First().Commands[(int)PlotModel.plotCommands.toggleLimitCursorCommand]);
            // The main plot draws the imported values 1..6 of the time range the selector chose.
            Assert.True(ShellTests.PumpUntil(() => Drawn(MainPlot(sheet)).Contains(6), ClientSeconds));
            Assert.Equal(1, Drawn(MainPlot(sheet)).Min());
        }

        [Fact]
        public void Trend_draws_limits_and_exports_csv()
        {
            PlotXplorer sheet = OpenFromTree("/Plant1/1/8/1");
            Chart chart = null;
            Assert.True(ShellTests.PumpUntil(() => Drawn(chart = MainPlot(sheet)).Contains(6), ClientSeconds));

            // A trend shows its channel's alarm limits as lines at the band; the toolbar turns the limit cursor on.
            Assert.Equal(new[] { 5.5, 4.5, 3, 0.8, 0.5 }, LimitLines(sheet));
            Press(chart, PlotModel.plotCommands.toggleLimitCursorCommand);
            Assert.True(sheet.Settings.LimitCursor);

            // The selector's context menu exports the shown trend: the values 1..6 of the last hours.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");
            ContextMenuStrip plotMenu = Controls(sheet).Select(c => c.ContextMenuStrip).First(m => m != null && m.Items.ContainsKey("scalarDataExportMenu"));
            // It is offered with the mouse on the selector.
            Chart selector = Charts(sheet).Single(c => c.Name == "Selector");
            selector.Refresh();
            var onSelector = new System.Drawing.Point(selector.AxisX.ValueToPixel((selector.AxisX.Min + selector.AxisX.Max) / 2), selector.AxisY.ValueToPixel((selector.AxisY.Min + selector.AxisY.Max) / 2));
            MouseTo(selector, onSelector);
            plotMenu.Show(sheet, System.Drawing.Point.Empty);
            plotMenu.Close();
            Assert.True(plotMenu.Items["scalarDataExportMenu"].Available);
            using (AnswerDialog(dialog => Controls(dialog).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path))
                plotMenu.Items["scalarDataExportMenu"].PerformClick();
            string[] lines = File.ReadAllLines(path);
            File.Delete(path);
            string sep = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator;
            Assert.StartsWith("\"Machine\"" + sep + "Pump", lines[0]);
            Assert.Equal(new[] { "1", "2", "3", "4", "5", "6" }, lines.Skip(6).Where(l => l.Trim().Length > 0).Select(l => l.Split(new[] { sep }, StringSplitOptions.None)[3]).Where(v => v != "-").Distinct());
        }

        [Fact]
        public void Trend_snapshot_is_saved_and_loaded_from_the_measurement_list()
        {
            PlotXplorer sheet = OpenFromTree("/Plant1/1/8/1");
            Chart chart = null;
            Assert.True(ShellTests.PumpUntil(() => Drawn(chart = MainPlot(sheet)).Contains(6), ClientSeconds));
            int values = Curves(chart).First();

            // A right click on the measurement in the list, then Snapshot > Save (named) and Snapshot > Load (picked).
            var list = Controls(sheet).OfType<NorsaVex.Compass.Plot.DisplayedMeasurements>().Single();
            RightClickFirst(list);
            string name = SaveAndLoadSnapshot(list);
            // The saved snapshot is loaded and kept with the measurement (saving it serialized the measurement, which needs the shell's ISelectedNodeService).
            Assert.True(sheet.Settings.ShowMeasurements[0].ShowSnapShot);
            Assert.Equal(name, sheet.Settings.ShowMeasurements[0].SnapShotFileName);
            // The snapshot, a profile over the selector's values, has its own curve; over the scalar axis it draws the values 1..5
            // (6 lies half a slot of its profile past the axis' end), each beside the value's x in the live curve.
            Press(chart, PlotModel.plotCommands.vsScalar);
            Assert.Equal(2, Curves(chart).Count());
            int snapshot = Curves(chart).Last();
            Assert.NotEqual(values, snapshot);
            foreach (int v in Enumerable.Range(1, 5))
                Assert.InRange(At(chart, snapshot, v) - At(chart, values, v), -0.05, 0.05);
            Press(chart, PlotModel.plotCommands.vsTime);
            Assert.True(At(chart, values, 1) > 0.5);
        }

        [Fact]
        public void Go_to_of_the_measurement_list_selects_the_measurement_in_the_plant_tree()
        {
            PlotXplorer sheet = OpenFromTree("/Plant1/1/8/1");
            var tree = (ITreeViewService)client.Window.Host.GetPluginService(typeof(ITreeViewService).FullName);
            tree.SelectedNode = tree.NodeCollection.Get(new NodeKey(client.Server.ServerName + "/Plant1"));
            var list = Controls(sheet).OfType<NorsaVex.Compass.Plot.DisplayedMeasurements>().Single();
            Assert.True(ShellTests.PumpUntil(() => list.ListViewDisplayedMeasurements.Items.Count > 0, ClientSeconds));
            RightClickFirst(list);
            ListMenu(list, "TagBrowser.GoTo.Text").PerformClick();
            Assert.True(ShellTests.PumpUntil(() => tree.SelectedNode?.Key.ToString() == client.Server.ServerName + "/Plant1/1/8/1", ClientSeconds));
        }

        [Fact]
        public void Find_gives_the_plant_tree_node_of_the_backend_as_the_client_names_it()
        {
            // The client names the backend by another name than the stand-in's own (localhost for 127.0.0.1); its tree's keys begin with that name.
            string server = "localhost:" + client.Server.Port;
            var connections = (IConnectionService)client.Window.Host.GetPluginService(typeof(IConnectionService).FullName);
            try
            {
                GenericTreeElement node = TreeNode(server, "/Plant1/100");
                var finder = new TreeNodeFinder();
                finder.Search("Pump");
                Assert.Contains(node.Key.ToString(), finder.Result.Select(n => n.CacheKeyObj.NodeKey));
            }
            finally
            {
                connections.RemoveConnection(connections.GetConnection(server));
            }
        }

        [Fact]
        public void Trend_keeps_drawing_its_values_while_another_connection_is_added_and_removed()
        {
            PlotXplorer sheet = OpenFromTree("/Plant1/1/8/1");
            Assert.True(ShellTests.PumpUntil(() => Drawn(MainPlot(sheet)).Contains(6), ClientSeconds));
            // Each open window takes the state changes of the other connection (connecting, online, disconnected) and reloads.
            string server = "localhost:" + client.Server.Port;
            var connections = (IConnectionService)client.Window.Host.GetPluginService(typeof(IConnectionService).FullName);
            TreeNode(server, "/Plant1/100");
            connections.RemoveConnection(connections.GetConnection(server));
            Assert.True(ShellTests.PumpUntil(() => Drawn(MainPlot(sheet)).Contains(6) && Drawn(MainPlot(sheet)).Min() == 1, ClientSeconds));
        }

        /// <summary>A connection removed from the list leaves the plant tree with its plants; added again, it shows them anew.</summary>
        [Fact]
        public void A_removed_connection_leaves_the_plant_tree_and_shows_its_plants_when_added_again()
        {
            string server = "localhost:" + client.Server.Port;
            var connections = (IConnectionService)client.Window.Host.GetPluginService(typeof(IConnectionService).FullName);
            TreeNodeCollection top = client.Window.Host.TreeService.TreeView.Nodes;
            for (int round = 0; round < 2; round++)
            {
                TreeNode node = TreeNode(server, "/Plant1/100");
                while (node.Parent != null) node = node.Parent;
                Assert.Contains(node, top.Cast<TreeNode>());
                connections.RemoveConnection(connections.GetConnection(server));
                Assert.DoesNotContain(server, top.Cast<GenericTreeElement>().Select(n => n.Key.ToString()));
                Assert.Null(client.Window.Host.TreeService.NodeCollection.Get(new NodeKey(server + "/Plant1/100")));
            }
        }

        /// <summary>A right click on the first measurement of the window's measurement list, which selects it for the list's menu.</summary>
        private static void RightClickFirst(NorsaVex.Compass.Plot.DisplayedMeasurements list)
        {
            System.Drawing.Rectangle item = list.ListViewDisplayedMeasurements.Items[0].Bounds;
            typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list.ListViewDisplayedMeasurements,
                new object[] { new MouseEventArgs(MouseButtons.Right, 1, item.Left + item.Width / 2, item.Top + item.Height / 2, 0) });
        }

        /// <summary>The item of the measurement list's menu with the given text, as the menu offers it when it opens.</summary>
        private static ToolStripItem ListMenu(Control list, string text)
        {
            list.ContextMenuStrip.Show(list, System.Drawing.Point.Empty);
            list.ContextMenuStrip.Close();
            return list.ContextMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == TextRepository.Instance.GetText(text));
        }

        /// <summary>The item of the measurement list's Snapshot sub-menu with the given text, as the menu offers it when it opens.</summary>
        private static ToolStripItem SnapshotMenu(Control list, string text) =>
            ((ToolStripMenuItem)ListMenu(list, "General.Snapshot.Text")).DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == TextRepository.Instance.GetText(text));

        /// <summary>Snapshot > Save (named) and Snapshot > Load (picked) from the measurement list's menu; the snapshot's name.</summary>
        private static string SaveAndLoadSnapshot(Control list)
        {
            string name = "snapshot-" + Guid.NewGuid().ToString("N");
            using (AnswerDialog(dialog => Controls(dialog).OfType<TextBox>().Single().Text = name))
                SnapshotMenu(list, "Snapshot.Save.Text").PerformClick();
            using (AnswerDialog(dialog => Controls(dialog).OfType<ListView>().Single().Items.Cast<ListViewItem>().Single(i => i.Text == name).Selected = true))
                SnapshotMenu(list, "Snapshot.Load.Text").PerformClick();
            return name;
        }

        [Fact]
        public void Spectrum_window_shows_the_spectra_as_waterfall_from_its_toolbar()
        {
            PlotXplorer sheet = OpenFromTree("/Plant1/1/8/2");
            Chart chart = MainPlot(sheet);
            Assert.True(ShellTests.PumpUntil(() => Drawn(MainPlot(sheet)).Contains(2), ClientSeconds));
            // The display drop-down: pick waterfall.
            PickDisplay(chart, 1);
            Assert.Equal(PlotModel.PlotModes.WATERFALL, sheet.Settings.PlotMode);
            // The chart becomes the waterfall's 60 rows over the selector's time window; the row of the imported spectra draws them (0.1 with the peak 2).
            Assert.True(ShellTests.PumpUntil(() => chart.Data.Series == 60 && Drawn(chart).Contains(2), ClientSeconds));
            Assert.Equal(0.1, Drawn(chart).Min(), 6);
            // 3D vs speed, then Campbell: a point for each line (0..3 Hz) of each spectrum at its speed (1500..2500 rpm).
            Press(chart, PlotModel.plotCommands.threeDVsSpeed);
            PickDisplay(chart, 2);
            var points = new[] { 1500.0, 2000, 2500 }.SelectMany(rpm => new[] { 0.0, 1, 2, 3 }.Select(hz => System.Tuple.Create(rpm, hz)));
            Assert.True(ShellTests.PumpUntil(() => sheet.Settings.PlotMode == PlotModel.PlotModes.Campbell && chart.Data.Series == 1 &&
                Enumerable.Range(0, chart.Data.Points).Select(p => System.Tuple.Create(chart.Data.X[0, p], chart.Data.Y[0, p])).OrderBy(t => t).SequenceEqual(points), ClientSeconds));
        }

        [Fact]
        public void Scalar_vs_scalar_opens_from_the_DC_measurements_plot_menu()
        {
            PlotXplorer sheet = OpenFromTree("/Plant1/1/8/3", "Scalar vs scalar Xplorer");
            Assert.IsType<XYScalarXplorer>(sheet);
            Assert.Equal(PlotModel.PlotModes.ScalarVsScalar, sheet.Settings.PlotMode);
            // The main plot draws the imported values of the measurement (10..30); its toolbar holds no limit cursor,
            // and drawing goes on past it to the bottom title.
            Chart chart = MainPlot(sheet);
            Assert.Null(chart.Commands[(int)PlotModel.plotCommands.toggleLimitCursorCommand]);
            Assert.True(ShellTests.PumpUntil(() => Drawn(MainPlot(sheet)).Contains(30) && chart.Titles.Count > 1, ClientSeconds));
            Assert.Equal(new HashSet<double> { 10, 20, 30 }, new HashSet<double>(Drawn(MainPlot(sheet))));
            Assert.Equal(DockArea.Bottom, ((TitleDockable)chart.Titles[1]).Dock);
        }

        /// <summary>
        /// In the spectrum window the single cursor clicked onto the peak's bar, and the harmonic,
        /// sideband and delta cursors switched on from the toolbar, read their values; the log
        /// button turns the y axis logarithmic.
        /// </summary>
        [Fact]
        public void Spectrum_window_cursors_read_the_peak_and_log_scale_switches()
        {
            PlotXplorer sheet = OpenFromTree("/Plant1/1/8/2");
            Assert.True(ShellTests.PumpUntil(() => Drawn(MainPlot(sheet)).Contains(2), ClientSeconds));
            Chart chart = MainPlot(sheet);
            Click(chart, Bar(chart, 2));
            Assert.True(ShellTests.PumpUntil(() => ReadOut(sheet, "readOut").ElementAtOrDefault(1)?.StartsWith("2.000") == true, ClientSeconds));
            Press(chart, PlotModel.plotCommands.toggleHarmoCursorCommand);
            Assert.True(ShellTests.PumpUntil(() => ReadOut(sheet, "harmoReadout").Any(l => l.StartsWith("2.000")), ClientSeconds));
            Press(chart, PlotModel.plotCommands.toggleSidebandCursorCommand);
            Assert.True(ShellTests.PumpUntil(() => ReadOut(sheet, "sidebandReadout").Any(l => l.StartsWith("2.000")), ClientSeconds));
            // The delta cursors' two pins stand beside the peak, on 0.1.
            Press(chart, PlotModel.plotCommands.toggleDeltadiffCursorCommand);
            Assert.True(ShellTests.PumpUntil(() => ReadOut(sheet, "deltadiffReadout").Count(l => l.StartsWith("\t0.100\t m/s²")) == 2, ClientSeconds));
            Press(chart, PlotModel.plotCommands.vsLog);
            Assert.True(ShellTests.PumpUntil(() => MainPlot(sheet).AxisY.LogBase == 10 && MainPlot(sheet).AxisY.Min > 0, ClientSeconds));
            // Back to linear, the cursors off again, for the windows opened after.
            Press(chart, PlotModel.plotCommands.vsLin);
            Assert.True(ShellTests.PumpUntil(() => MainPlot(sheet).AxisY.LogBase == 0, ClientSeconds));
            foreach (var cursor in new[] { PlotModel.plotCommands.toggleHarmoCursorCommand, PlotModel.plotCommands.toggleSidebandCursorCommand, PlotModel.plotCommands.toggleDeltadiffCursorCommand })
                Press(chart, cursor);
        }

        /// <summary>The plant tree's node of the backend's node (its key below the server), once the client, logged in, has the backend connected under the server name given.</summary>
        private GenericTreeElement TreeNode(string server, string relativeKey)
        {
            IPluginHost host = client.Window.Host;
            Assert.True(ShellTests.PumpUntil(() => ((IUserService)host.GetPluginService(typeof(IUserService).FullName)).AlreadyLoggedIn, ClientSeconds));
            var connections = (IConnectionService)host.GetPluginService(typeof(IConnectionService).FullName);
            if (connections.GetConnection(server) == null)
            {
                IServerConnection connection = connections.CreateConnection(server, ConnectorType.System);
                connections.Connect(connection);
                // The stand-in refuses the licence seat; the tests go on from behind it, as a granted seat does.
                typeof(NorsaVex.Compass.DataCollector.DataCollector.CompassConnector).GetMethod("StartPolling", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(connection, null);
                connection.DatabaseList = new List<string> { "Plant1" };
            }
            GenericTreeElement node = null;
            Assert.True(ShellTests.PumpUntil(() => (node = client.Window.Host.TreeService.NodeCollection.Get(new NodeKey(server + relativeKey))) != null, ClientSeconds));
            return node;
        }

        /// <summary>
        /// Once the user is logged in (which restores the user's saved connections), the backend is connected with its
        /// database selected, as Tools > New connection does, from behind the licence seat that the stand-in refuses; the plant tree then shows the measurement, and the entry of
        /// its plot menu with the given text (else the first) opens as a sheet.
        /// </summary>
        private PlotXplorer OpenFromTree(string relativeKey, string menuText = null)
        {
            IPluginHost host = client.Window.Host;
            GenericTreeElement node = TreeNode(client.Server.ServerName, relativeKey);
            var contextMenu = (TreeNodeContextMenuService)host.GetPluginService(typeof(ITreeNodeContextMenuService).FullName);
            client.Window.Host.TreeService.SelectedNode = node;
            // The menu offers the plots once the measurement's details have come.
            ToolStripItem[] plots = null;
            Assert.True(ShellTests.PumpUntil(() =>
            {
                contextMenu.ContextMenu.Show(client.Window.Host.TreeService.TreeView, System.Drawing.Point.Empty);
                plots = ((ToolStripMenuItem)contextMenu.ContextMenu.Items["plotMenu"]).DropDownItems.Cast<ToolStripItem>().ToArray();
                contextMenu.ContextMenu.Close();
                return menuText == null ? plots.Length > 0 : plots.Any(p => p.Text == menuText);
            }, ClientSeconds));
            (menuText == null ? plots.First() : plots.Single(p => p.Text == menuText)).PerformClick();
            var sheet = (PlotXplorer)((IWorkSheetService)host.GetPluginService(typeof(IWorkSheetService).FullName)).GetSelectedSheetChild();
            Assert.Equal(node.Key, sheet.Settings.ShowMeasurements[0].Measurement.PlotKey);
            return sheet;
        }

        /// <summary>Closes a plot window, so that the windows opened after start alone.</summary>
        private void CloseSheet(PlotXplorer sheet) =>
            ((IWorkSheetService)client.Window.Host.GetPluginService(typeof(IWorkSheetService).FullName)).RemoveSheet(sheet);

        /// <summary>The window's main plot (beside its selector and side plots), once it is built.</summary>
        private static Chart MainPlot(Control sheet) => Charts(sheet).FirstOrDefault(c => c.Name == "chart");

        /// <summary>The values a chart draws (hidden points left out).</summary>
        private static List<double> Drawn(Chart chart) => chart == null ? new List<double>() :
            Enumerable.Range(0, chart.Data.Series).SelectMany(s => Enumerable.Range(0, chart.Data.Points).Select(p => chart.Data[s, p])).Where(v => v != Chart.Hidden).ToList();

        private static IEnumerable<Chart> Charts(Control parent) => Controls(parent).OfType<Chart>();

        private static IEnumerable<Control> Controls(Control parent) =>
            parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Controls(c)));

        /// <summary>Answers the next modal dialog when it opens: fills it in and presses its accept button.</summary>
        private static Timer AnswerDialog(Action<Form> fill)
        {
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.Visible);
                if (dialog == null)
                    return;
                timer.Stop();
                fill(dialog);
                ((Button)dialog.AcceptButton).PerformClick();
            };
            timer.Start();
            return timer;
        }

        /// <summary>A left click on the plot at the given x value, as the mouse gives it.</summary>
        private static void Click(Chart chart, double x)
        {
            chart.Refresh();
            ClickAt(chart, chart.AxisX.ValueToPixel(x), chart.AxisY.ValueToPixel((chart.AxisY.Min + chart.AxisY.Max) / 2));
        }

        /// <summary>A left click on the control (a chart) at a pixel, as the mouse gives it.</summary>
        private static void ClickAt(Control control, int x, int y)
        {
            var e = new MouseEventArgs(MouseButtons.Left, 1, x, y, 0);
            foreach (string handler in new[] { "OnMouseDown", "OnMouseUp" })
                typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { e });
            Application.DoEvents();
        }

        /// <summary>The x of the first point the chart's first series draws the value at.</summary>
        private static double FirstX(Chart chart, double value) =>
            chart.Data.X[0, Enumerable.Range(0, chart.Data.Points).First(p => chart.Data.Y[0, p] == value)];

        /// <summary>The mouse moved onto the chart at a point (the cursor there, and the chart's mouse-move).</summary>
        private static void MouseTo(Chart chart, System.Drawing.Point at)
        {
            Cursor.Position = chart.PointToScreen(at);
            typeof(Control).GetMethod("OnMouseMove", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(chart, new object[] { new MouseEventArgs(MouseButtons.None, 0, at.X, at.Y, 0) });
        }

        /// <summary>The x of the middle of the bar drawn at the given value.</summary>
        private static double Bar(Chart chart, double value)
        {
            List<int> bar = Enumerable.Range(0, chart.Data.Points).Where(p => chart.Data.Y[0, p] == value).ToList();
            return chart.Data.X[0, bar[bar.Count / 2]];
        }

        /// <summary>A click on the chart's toolbar button of a command.</summary>
        private static void Press(Chart chart, PlotModel.plotCommands command)
        {
            chart.Refresh();
            var buttons = (List<KeyValuePair<System.Drawing.Rectangle, int>>)typeof(Chart).GetField("toolbarButtons", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(chart);
            System.Drawing.Rectangle r = buttons.Single(b => b.Value == (int)command).Key;
            var e = new MouseEventArgs(MouseButtons.Left, 1, r.Left + r.Width / 2, r.Top + r.Height / 2, 0);
            typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(chart, new object[] { e });
            Application.DoEvents();
        }

        /// <summary>Picks an entry of the toolbar's display drop-down (single, waterfall, Campbell), or of another drop-down, as its menu item does.</summary>
        private static void PickDisplay(Chart chart, int index, PlotModel.plotCommands dropDown = PlotModel.plotCommands.cmdContainer)
        {
            chart.Commands[(int)dropDown].SubCommands.SelectedIndex = index;
            typeof(Chart).GetMethod("RaiseCommand", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(chart, new object[] { (int)dropDown, false });
        }

        /// <summary>The lines a cursor readout shows: its label, then its list.</summary>
        private static List<string> ReadOut(Control sheet, string name)
        {
            var readout = (NorsaVex.Compass.Plot.CursorReadOut)sheet.Controls.Find(name, true).First();
            var lines = new List<string> { (string)typeof(NorsaVex.Compass.Plot.CursorReadOut).GetField("cursorlabel", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(readout) ?? "" };
            lines.AddRange(readout.Controls.OfType<ListBox>().Single().Items.Cast<object>().Select(i => i.ToString()));
            return lines;
        }
    }
}
