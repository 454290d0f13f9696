/*
 * Commands that add and remove machine groups under a parent element. Creating a group builds a
 * CLMachineGroup directly, with no layout file. Deleting a group first deletes each of its
 * machines through separate CLDeleteMachineCommand runs, then detaches the group. Both commands
 * record the group's Index so Undo and Redo can restore its position.
 */
using NorsaVex.Compass.Setup.DataModel;

namespace NorsaVex.Compass.Setup.Controller.Commander.Commands
{
    public class CLCreateMachineGroupCommand : CLCommandBase
    {
        CLElementBase ParentElement;
        CLMachineGroup MachineGroup; // the worker
        string MachineGroupName;

        int Index = -1; // backup

        public CLCreateMachineGroupCommand(CLElementBase parentElement, string mgName)
        {
            ParentElement = parentElement;
            MachineGroupName = mgName;
        }

        public override int Execute()
        {
            MachineGroup = new CLMachineGroup();
            MachineGroup.NodeName = MachineGroupName;
            // Marked loaded before Add, so the parent receives a group that is already flagged as
            // loaded.
            MachineGroup.IsLoaded = true;
            ParentElement.Add(MachineGroup);

            return 0;
        }

        public CLMachineGroup CreatedMachineGroup
        {
            get
            {
                return MachineGroup;
            }
        }


        public override int Undo()
        {
            // Position is read before Remove so Redo puts the group back where it was.
            Index = MachineGroup.Index;
            ParentElement.Remove(MachineGroup);
            return 0;
        }

        public override int Redo()
        {
            ParentElement.Insert(Index, MachineGroup);
            return 0;
        }
    }

    public class CLDeleteMachineGroupCommand : CLCommandBase
    {
        CLElementBase ParentElement;
        CLMachineGroup MachineGroup; // the worker
        int Index = -1; // backup

        public CLDeleteMachineGroupCommand(CLElementBase parentElement, CLMachineGroup mg)
        {
            ParentElement = parentElement;
            MachineGroup = mg;
        }

        public override int Execute()
        {
            Index = MachineGroup.Index;

            // Delete all machines
            foreach (CLMachine mach in MachineGroup.ElementList)
            {
                // Null entries are skipped; the delete command for each machine also deletes that
                // machine's channels.
                if (mach != null)
                {
                    Ctrl.Commander.ExecuteCommand(new CLDeleteMachineCommand(MachineGroup, mach));
                }
            }

            ParentElement.Remove(MachineGroup);
            return 0;
        }

        public override int Undo()
        {
            // Only the group is reinserted; the machine deletions ran as separate commands.
            ParentElement.Insert(Index, MachineGroup);

            return 0;
        }

        public override int Redo()
        {
            return Execute();
        }
    }
}
