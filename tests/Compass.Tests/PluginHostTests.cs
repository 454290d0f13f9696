using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using NorsaVex.Compass;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.Plugin;
using NorsaVex.Compass.Setup;
using NorsaVex.Compass.Setup.Controller;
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
                Assert.Equal(new[] { "ConnectorPlugin", "SetupMainPlugin", "CLControllerPlugin", "CLReportToolPlugin" },
                    window.Host.Plugins.Select(p => p.GetType().Name).Where(n => n != "DataModelSubsystem"));

                // 006: OnLoad added its Tools menu, Start created the setup connection of the service it publishes.
                Assert.NotNull(((IMenuService)host.GetPluginService(typeof(IMenuService).FullName)).Get("toolsMainMenu"));
                var connections = (IConnectionService)host.GetPluginService(typeof(IConnectionService).FullName);
                Assert.NotNull(connections.GetConnection(GlobalSettings.SetupOnlineServer));

                // 011: OnLoad put the setup server node into the plant tree; its setup service is published.
                var setupNode = window.Host.TreeService.NodeCollection.Get(new NodeKey(GlobalSettings.SetupApplicationId, GlobalSettings.SetupServerName));
                Assert.NotNull(setupNode);
                Assert.NotNull(host.GetPluginService(typeof(ISetupService).FullName));

                // 002: OnLoad took the shell's services, Start created the controller.
                Assert.Same(host.GetPluginService(typeof(IUserService).FullName), CLControllerPlugin.Instance.UserService);
                Assert.Same(window.Host.TreeService, CLController.Instance.TreeViewService);

                // 005: Start (after OnLoad found the tree services) hooked its reports into the tree's print menu.
                var contextMenu = (TreeNodeContextMenuService)host.GetPluginService(typeof(ITreeNodeContextMenuService).FullName);
                Assert.NotNull(contextMenu.ContextMenu.Items["printMenu"]);
                // Opening the menu on the setup node lets 005 fill the print menu for that node.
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
