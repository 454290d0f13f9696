using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using NorsaVex.Compass;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataCollector.DataCollector;
using NorsaVex.Compass.DataCollector.DataCollector.Servers;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.Setup;
using NorsaVex.Compass.Setup.Controller;
using NorsaVex.Compass.Setup.Controller.Commander.Commands;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using NorsaVex.CompassCore.DataCollectorFacade.Interfaces;
using Xunit;
using OpcServer = NorsaVex.Stubs.OpcXmlDaServer.OpcXmlDaServer;

namespace Compass.Tests
{
    /// <summary>
    /// Online mode: a plant the setup editor opens (through the controller's commands) is served by
    /// the controller plug-in's setup model, and its System Connection reads the devices' OPC XML-DA
    /// server (the stand-in, on the code's fixed OPC port 8080).
    /// </summary>
    public partial class PluginHostTests
    {
        /// <summary>The setup server name of a safety system, whose setups the System Connection serves online.</summary>
        private const string SafetySystem = "7126 plus System Connection";

        [Fact]
        public void Plant_opened_by_the_editor_goes_online_with_traffic_and_live_values()
        {
            using (var opc = new OpcServer(8080))
            {
                opc.Start();
                CLSMM smm = OpenPlant("127.0.0.1");
                try
                {
                    // The controller plug-in's setup model is the one the setup and online plug-ins took at load.
                    Assert.Same(client.Window.Host.GetPluginService(typeof(ISetupModelService).FullName), NorsaVex.Compass.Setup.DataModel.SetupModel.Instance.SetupModelService);
                    Assert.Equal(new[] { "Online", "Online>OPC 1", "OPC 1>Rack 1", "Rack 1>SMM 1" }, new[] { smm.Plant, smm.Owner.Owner, smm.Owner, smm }
                        .Select(e => client.Window.Host.TreeService.NodeCollection.Get(((CLElementBase)e).GetNodeKey())).Select(n => n.Parent == null ? n.Text : n.Parent.Text + ">" + n.Text));
                    Assert.Equal(smm.Plant.GetNodeKey(), ConnectorPlugin.Instance.SetupChangedHandler.Plant.Key);
                    Assert.True(((IConnectionService)client.Window.Host.GetPluginService(typeof(IConnectionService).FullName)).IsServerOnline(GlobalSettings.SetupOnlineServer));

                    // A measurement's state in the setup model, left from before, which the light update replaces.
                    var measurement = smm.FindElementsByType(typeof(CLPrimaryMeasurement), false).Cast<CLElementBase>().First();
                    ISetupModelService setupModel = SetupModel.Instance.SetupModelService;
                    setupModel.UpdateTraficState(measurement.GetNodeKey(), NodeState.Danger);
                    Func<NodeState> measurementState = () => setupModel.GetChilds(((CLElementBase)measurement.Owner).GetNodeKey()).Single(e => e.Key.Equals(measurement.GetNodeKey())).ElementState;
                    Assert.Equal(NodeState.Danger, measurementState());

                    // The editor's read of the device sets the module online (the device holds its setup).
                    smm.ActiveState = true;
                    // Each 5 s the light timer hands the device's traffic tags to the online connection, which updates the lights on the
                    // timer's thread; a handler behind it counts the ticks gone through (an exception there ends the ticks, and the client).
                    var traffic = (LiveTrafficServer)typeof(OnlineConnector).GetField("LiveTraffic", BindingFlags.Instance | BindingFlags.NonPublic)
                        .GetValue(((IConnectionService)client.Window.Host.GetPluginService(typeof(IConnectionService).FullName)).GetConnection(GlobalSettings.SetupOnlineServer));
                    traffic.ServerUpdate += CountTick;
                    // The module's OK relay light comes from the device's traffic tags.
                    var okLight = new NorsaVex.CompassCore.DataCollectorFacade.DataModel.CacheKey(typeof(TrafficLightInfo), smm.NodeKey + ResourceItem.OKExtension);
                    Assert.True(ShellTests.PumpUntil(() => DataCache.Get(okLight) != null, ClientSeconds));
                    Assert.Equal(TrafficLightInfo.LightState.Off, ((TrafficLightInfo)DataCache.Get(okLight)).System);

                    // Two measurements' last values are the device's data tags, read as they change.
                    var values = smm.FindElementsByType(typeof(CLPrimaryMeasurement), false).Cast<CLElementBase>().Take(2)
                        .Select(m => new LastMeasurementProvider(m.NodeKey)).ToList();
                    values.ForEach(v => v.Register((s, e) => { }));
                    Assert.True(ShellTests.PumpUntil(() => values.All(v => v.IsLoaded), ClientSeconds));
                    Assert.All(values, v => Assert.True(v.Value != MeasurementValue.InvalidValue));
                    values.ForEach(v => v.Unregister());

                    // The lights roll up to the rack, and the module stays online through the next light updates.
                    var rackLight = new NorsaVex.CompassCore.DataCollectorFacade.DataModel.CacheKey(typeof(TrafficLightInfo), ((CLElementBase)smm.Owner).NodeKey);
                    Assert.True(ShellTests.PumpUntil(() => DataCache.Get(rackLight) != null, ClientSeconds));
                    int seen = ticks;
                    Assert.True(ShellTests.PumpUntil(() => ticks > seen + 1, ClientSeconds));
                    traffic.ServerUpdate -= CountTick;
                    Assert.Equal(NodeState.Ok, measurementState());

                    // Closing the plant takes it out of the tree.
                    NodeKey plantKey = smm.Plant.GetNodeKey();
                    ClosePlant();
                    Assert.True(ShellTests.PumpUntil(() => client.Window.Host.TreeService.NodeCollection.Get(plantKey) == null, ClientSeconds));
                }
                finally
                {
                    ClosePlant();
                }
            }
        }

        private int ticks;

        private void CountTick(Type type, object requests, object found)
        {
            if (Thread.CurrentThread.IsThreadPoolThread)
                ticks++;
        }

        [Fact]
        public void Wrong_OPC_server_name_shows_the_module_without_connection()
        {
            using (var opc = new OpcServer(8080))
            {
                opc.Start();
                // The setup names 127.0.0.2, where no OPC server answers (the device's is at 127.0.0.1).
                CLSMM smm = OpenPlant("127.0.0.2");
                try
                {
                    smm.ActiveState = true;
                    // The module's lights show the system alarm (blue), which the device's answer turns off.
                    var okLight = new NorsaVex.CompassCore.DataCollectorFacade.DataModel.CacheKey(typeof(TrafficLightInfo), smm.NodeKey + ResourceItem.OKExtension);
                    Assert.True(ShellTests.PumpUntil(() => DataCache.Get(okLight) != null, ClientSeconds));
                    Assert.NotEqual(TrafficLightInfo.LightState.Off, ((TrafficLightInfo)DataCache.Get(okLight)).System);
                }
                finally
                {
                    ClosePlant();
                }
            }
        }

        /// <summary>
        /// Opens a plant with an OPC server (at the address given), a rack and an SMM as the editor's
        /// commands do, with the server name of a safety system; returns the SMM.
        /// </summary>
        private CLSMM OpenPlant(string opcAddress)
        {
            serverName = GlobalSettings.ServerName;
            GlobalSettings.ServerName = SafetySystem;
            var commander = CLController.Instance.Commander;
            var plant = new CLNewPlantCommand("Online", "online");
            Assert.Equal(0, commander.ExecuteCommand(plant));
            var opc = new CLCreateOPCServerCommand(plant.CreatedPlant, "OPC 1", opcAddress);
            commander.ExecuteCommand(opc);
            var rack = new CLCreateVC6000Command(opc.CreatedOPCServer, "Rack 1", "CI1", "127.0.0.1");
            commander.ExecuteCommand(rack);
            CLVC6000 vc = opc.CreatedOPCServer.ElementList.OfType<CLVC6000>().Single();
            commander.ExecuteCommand(new CLCreateSMMCommand(vc, "SMM 1", 1, "SM-610-A01", "SM1"));
            return vc.ElementList.OfType<CLSMM>().Single();
        }

        private string serverName;

        /// <summary>Closes the plant through the setup model service and puts the server name back.</summary>
        private void ClosePlant()
        {
            ((ISetupModelDbService)client.Window.Host.GetPluginService(typeof(ISetupModelDbService).FullName)).CloseDB(NorsaVex.Compass.GlobalEnum.SetupCloseContext.CvmSwitching);
            GlobalSettings.ServerName = serverName;
        }
    }
}
