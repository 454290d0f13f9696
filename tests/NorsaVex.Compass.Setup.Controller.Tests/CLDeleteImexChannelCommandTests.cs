/*
 * Checks that deleting an import/export channel takes it out of both its node and its machine. The
 * commander's Undo must put the channel back with its Owner and Machine links, and Redo must
 * remove it again. The setup matches the create test under its own plant name.
 */
using System.Linq;
using NorsaVex.Compass.Setup.Controller;
using NorsaVex.Compass.Setup.Controller.Commander.Commands;
using NorsaVex.Compass.Setup.DataModel;
using Xunit;

// An import/export channel deleted from its machine and undone.
public class CLDeleteImexChannelCommandTests
{
	private static CLController Ctrl
	{
		get { return CLController.Instance; }
	}

	[Fact]
	public void UndoPutsTheChannelBackIntoItsNodeAndItsMachine()
	{
		// Loads the controller plug-in first, as ControllerTests loads it.
		ControllerTests.Sta(() =>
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
			// The channel is created through the commander, so the delete that follows is the
			// newest command on the undo stack.
			Ctrl.Commander.ExecuteCommand(create);
			CLChannel channel = create.CreatedChannel;

			Assert.Equal(0, Ctrl.Commander.ExecuteCommand(new CLDeleteImexChannelCommand(machine.CreatedMachine, channel)));
			Assert.DoesNotContain(channel, node.ElementList.OfType<CLChannel>());
			Assert.DoesNotContain(channel, machine.CreatedMachine.ElementList.OfType<CLChannel>());

			// This undoes the newest command, the delete, not the channel's creation.
			Ctrl.Commander.Undo();
			Assert.Contains(channel, node.ElementList.OfType<CLChannel>());
			// Membership alone is not enough: the restored channel must point back at the same
			// node and machine objects.
			Assert.Same(node, channel.Owner);
			Assert.Same(machine.CreatedMachine, channel.Machine);
			Assert.Contains(channel, machine.CreatedMachine.ElementList.OfType<CLChannel>());

			// Redo repeats the delete, so both lists lose the channel again.
			Ctrl.Commander.Redo();
			Assert.DoesNotContain(channel, node.ElementList.OfType<CLChannel>());
			Assert.DoesNotContain(channel, machine.CreatedMachine.ElementList.OfType<CLChannel>());
		});
	}
}
