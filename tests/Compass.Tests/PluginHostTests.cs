using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using NorsaVex.Compass;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataCollector.DataCollector.SetupHelpers;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.Plugin;
using NorsaVex.Compass.Setup;
using NorsaVex.Compass.Setup.Controller;
using NorsaVex.Compass.Setup.DataModel;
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

    /// <summary>The host loads the built plug-ins named in App.config (run under Xvfb, no backend).</summary>
    public class PluginHostTests
    {
        [Fact]
        public void Built_plugins_are_loaded_started_and_serve_through_the_host()
        {
            var window = new ApplicationWindow { LayoutFile = Path.GetTempFileName() + ".xml" };
            window.Show();
            Application.DoEvents();
            try
            {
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
            finally
            {
                window.Close();
            }
        }
    }
}
