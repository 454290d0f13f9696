using System;
using System.Collections.Generic;
using NorsaVex.Compass.Setup.DataModel;
using System.Windows.Forms;

namespace NorsaVex.Compass.Setup.Controller.Commander.Commands
{
    /// <summary>
    /// Deletes an import/export channel from both the machine and its owning node.
    /// </summary>
    public class CLDeleteImexChannelCommand : CLCommandBase
    {
        private int Index = -1;
        private CLMachine Machine = null;
        private CLChannel ImexChannel = null;
        private IOwner ImexNode = null;

        public CLDeleteImexChannelCommand(CLMachine machine, CLChannel imexChannel)
            : base()
        {
            Machine = machine;
            ImexChannel = imexChannel;
        }

        public override int Execute()
        {
            // The index and the owning import/export node are captured before either Remove; Undo
            // reinserts the channel into the node and links it to the machine again.
            Index = ImexChannel.Index;
            ImexNode = ImexChannel.Owner;
            Ctrl.StartUpdate();
            Machine.Remove(ImexChannel);
            // This relies on Owner still pointing to the import/export node after the machine
            // removal.
            ImexChannel.Owner.Remove(ImexChannel);
            Ctrl.EndUpdate();
            return 0;
        }

        public override int Undo()
        {
            ImexNode.Insert(Index, ImexChannel);
            ImexChannel.Machine = Machine;

            return 0;
        }

        public override int Redo()
        {
            return Execute();
        }
    }
}
