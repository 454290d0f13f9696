using System;
using System.Linq;
using System.Threading;
using NorsaVex.Compass.Setup.Controller;
using NorsaVex.Compass.Setup.Controller.Commander.Commands;
using NorsaVex.Compass.Setup.DataModel;
using Xunit;

// An import/export channel deleted from its machine and undone.
public class CLDeleteImexChannelCommandTests
{
	static CLDeleteImexChannelCommandTests()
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
	public void UndoPutsTheChannelBackIntoItsNodeAndItsMachine()
	{
		Sta(() =>
		{
			CLNewPlantCommand plant = new CLNewPlantCommand("ImexDelPlant", "ImexDelPlantdb");
			Ctrl.Commander.ExecuteCommand(plant);
			CLCreateResourceGroupCommand group = new CLCreateResourceGroupCommand(plant.CreatedPlant, "Group 1");
			Ctrl.Commander.ExecuteCommand(group);
			Ctrl.Commander.ExecuteCommand(new CLCreateImexNodeCommand(group.CreatedResourceGroup, "Imex 1"));
			CLImexNode node = group.CreatedResourceGroup.ElementList.OfType<CLImexNode>().Single();
			CLCreateMachineCommand machine = new CLCreateMachineCommand(plant.CreatedPlant, "Fan");
			Ctrl.Commander.ExecuteCommand(machine);
			CLCreateImexChannelCommand create = new CLCreateImexChannelCommand(machine.CreatedMachine, node, "Import 1");
			Ctrl.Commander.ExecuteCommand(create);
			CLChannel channel = create.CreatedChannel;

			Assert.Equal(0, Ctrl.Commander.ExecuteCommand(new CLDeleteImexChannelCommand(machine.CreatedMachine, channel)));
			Assert.DoesNotContain(channel, node.ElementList.OfType<CLChannel>());
			Assert.DoesNotContain(channel, machine.CreatedMachine.ElementList.OfType<CLChannel>());

			Ctrl.Commander.Undo();
			Assert.Contains(channel, node.ElementList.OfType<CLChannel>());
			Assert.Same(node, channel.Owner);
			Assert.Same(machine.CreatedMachine, channel.Machine);
			Assert.Contains(channel, machine.CreatedMachine.ElementList.OfType<CLChannel>());

			Ctrl.Commander.Redo();
			Assert.DoesNotContain(channel, node.ElementList.OfType<CLChannel>());
			Assert.DoesNotContain(channel, machine.CreatedMachine.ElementList.OfType<CLChannel>());
		});
	}
}
