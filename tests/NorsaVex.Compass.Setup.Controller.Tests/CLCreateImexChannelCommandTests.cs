/*
 * Checks that creating an import/export channel links it to both its node and its machine. It also
 * checks that the command's own Undo and Redo remove and restore both links. The plant, resource
 * group, node and machine are built through the commander first, inside an STA thread.
 */
using System.Linq;
using NorsaVex.Compass.Setup.Controller;
using NorsaVex.Compass.Setup.Controller.Commander.Commands;
using NorsaVex.Compass.Setup.DataModel;
using Xunit;

// An import/export channel created for a machine and undone.
public class CLCreateImexChannelCommandTests
{
	private static CLController Ctrl
	{
		get { return CLController.Instance; }
	}

	[Fact]
	public void UndoTakesTheChannelOffItsNodeAndItsMachine()
	{
		// Loads the controller plug-in first, as ControllerTests loads it.
		ControllerTests.Sta(() =>
		{
			CLNewPlantCommand plant = new CLNewPlantCommand("ImexPlant", "ImexPlantdb");
			Ctrl.Commander.ExecuteCommand(plant);
			CLCreateResourceGroupCommand group = new CLCreateResourceGroupCommand(plant.CreatedPlant, "Group 1");
			Ctrl.Commander.ExecuteCommand(group);
			Ctrl.Commander.ExecuteCommand(new CLCreateImexNodeCommand(group.CreatedResourceGroup, "Imex 1"));
			// Single throws unless the group holds exactly one node, so the new group must start
			// without any other node.
			CLImexNode node = group.CreatedResourceGroup.ElementList.OfType<CLImexNode>().Single();
			CLCreateMachineCommand machine = new CLCreateMachineCommand(plant.CreatedPlant, "Fan");
			Ctrl.Commander.ExecuteCommand(machine);

			CLCreateImexChannelCommand create = new CLCreateImexChannelCommand(machine.CreatedMachine, node, "Import 1");
			// Zero is the result the commander returns on success.
			Assert.Equal(0, Ctrl.Commander.ExecuteCommand(create));
			CLChannel channel = create.CreatedChannel;
			Assert.Contains(channel, node.ElementList.OfType<CLChannel>());
			Assert.Contains(channel, machine.CreatedMachine.ElementList.OfType<CLChannel>());

			// Undo and Redo are called on the command itself, not through the commander.
			create.Undo();
			Assert.DoesNotContain(channel, node.ElementList.OfType<CLChannel>());
			Assert.DoesNotContain(channel, machine.CreatedMachine.ElementList.OfType<CLChannel>());

			create.Redo();
			Assert.Contains(channel, node.ElementList.OfType<CLChannel>());
			// Redo must also restore the channel's Machine link, not only its place in the two
			// lists.
			Assert.Same(machine.CreatedMachine, channel.Machine);
			Assert.Contains(channel, machine.CreatedMachine.ElementList.OfType<CLChannel>());
		});
	}
}
