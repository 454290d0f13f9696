using System;
using System.Linq;
using System.Threading;
using NorsaVex.Compass.Setup.Controller;
using NorsaVex.Compass.Setup.Controller.Commander.Commands;
using NorsaVex.Compass.Setup.Controller.Helper;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.XmlTransmitter;
using Xunit;

// The machines that a module's channels name, found or created for them.
public class CLModuleHelperTests
{
	static CLModuleHelperTests()
	{
		// The controller plug-in, loaded as ControllerTests loads it.
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(ControllerTests).TypeHandle);
	}

	private static CLController Ctrl
	{
		get { return CLController.Instance; }
	}

	private static void Sta(Action action)
	{
		Exception error = null;
		Thread thread = new Thread(() => { try { action(); } catch (Exception ex) { error = ex; } });
		thread.SetApartmentState(ApartmentState.STA);
		thread.Start();
		thread.Join();
		if (error != null)
			throw new Exception("STA", error);
	}

	[Fact]
	public void ChannelsNamingOneMachineAllGetIt()
	{
		Sta(() =>
		{
			CLNewPlantCommand plant = new CLNewPlantCommand("HelperPlant", "HelperPlantdb");
			Ctrl.Commander.ExecuteCommand(plant);
			CLCreateOPCServerCommand opc = new CLCreateOPCServerCommand(plant.CreatedPlant, "OPC 1", "127.0.0.1");
			Ctrl.Commander.ExecuteCommand(opc);
			Ctrl.Commander.ExecuteCommand(new CLCreateVC6000Command(opc.CreatedOPCServer, "Rack 1", "CI1", "127.0.0.1"));
			CLVC6000 vc = opc.CreatedOPCServer.ElementList.OfType<CLVC6000>().Single();
			Ctrl.Commander.ExecuteCommand(new CLCreateSMMCommand(vc, "SMM 1", 0, "SM-610-A01", "SM1"));
			CLSMM smm = vc.ElementList.OfType<CLSMM>().Single();
			CLChannel[] channels = smm.ElementList.OfType<CLChannel>().Where(c => !c.ChannelFlags(EChannelFlags.Virtual)).Take(2).ToArray();
			Assert.Equal(2, channels.Length);
			foreach (CLChannel channel in channels)
				channel.MachineName = "Compressor";

			CLModuleHelper.CreateSMMMachines(vc, smm, false);

			CLMachine machine = plant.CreatedPlant.FindNodeByName("Compressor") as CLMachine;
			Assert.NotNull(machine);
			Assert.Same(machine, channels[0].Machine);
			Assert.Same(machine, channels[1].Machine);
		});
	}
}
