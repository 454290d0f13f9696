/*
 * Checks that CreateSMMMachines resolves a machine name shared by several channels of a module to
 * a single machine in the plant. An OPC server, rack and module are built through the commander,
 * and two physical channels are given the same machine name. The helper is then called directly,
 * not as a command.
 */
using System.Linq;
using NorsaVex.Compass.Setup.Controller;
using NorsaVex.Compass.Setup.Controller.Commander.Commands;
using NorsaVex.Compass.Setup.Controller.Helper;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.XmlTransmitter;
using Xunit;

// The machines that a module's channels name, found or created for them.
public class CLModuleHelperTests
{
	private static CLController Ctrl
	{
		get { return CLController.Instance; }
	}

	[Fact]
	public void ChannelsNamingOneMachineAllGetIt()
	{
		// Loads the controller plug-in first, as ControllerTests loads it.
		ControllerTests.Sta(() =>
		{
			CLNewPlantCommand plant = new CLNewPlantCommand("HelperPlant", "HelperPlantdb");
			Ctrl.Commander.ExecuteCommand(plant);
			CLCreateOPCServerCommand opc = new CLCreateOPCServerCommand(plant.CreatedPlant, "OPC 1", "127.0.0.1");
			Ctrl.Commander.ExecuteCommand(opc);
			Ctrl.Commander.ExecuteCommand(new CLCreateVC6000Command(opc.CreatedOPCServer, "Rack 1", "CI1", "127.0.0.1"));
			CLVC6000 vc = opc.CreatedOPCServer.ElementList.OfType<CLVC6000>().Single();
			Ctrl.Commander.ExecuteCommand(new CLCreateSMMCommand(vc, "SMM 1", 0, "SM-610-A01", "SM1"));
			CLSMM smm = vc.ElementList.OfType<CLSMM>().Single();
			// Virtual channels are left out. Taking two and asserting the count makes the test
			// fail plainly if the module offers fewer.
			CLChannel[] channels = smm.ElementList.OfType<CLChannel>().Where(c => !c.ChannelFlags(EChannelFlags.Virtual)).Take(2).ToArray();
			Assert.Equal(2, channels.Length);
			foreach (CLChannel channel in channels)
				channel.MachineName = "Compressor";

			CLModuleHelper.CreateSMMMachines(vc, smm, false);

			// The as-cast yields null if the name finds no node, or finds a node that is not a
			// machine.
			CLMachine machine = plant.CreatedPlant.FindNodeByName("Compressor") as CLMachine;
			Assert.NotNull(machine);
			Assert.Same(machine, channels[0].Machine);
			Assert.Same(machine, channels[1].Machine);
		});
	}
}
