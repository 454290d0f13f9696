/*
 * Removes an import/export node from a resource group as an undoable command. Execute records the
 * node's index first, Undo inserts the node back at that index, and Redo runs Execute again.
 */
using System;
using System.Collections.Generic;
using NorsaVex.Compass.Setup.DataModel;
using System.Windows.Forms;

namespace NorsaVex.Compass.Setup.Controller.Commander.Commands
{
    public class CLDeleteImexNodeCommand : CLCommandBase
    {
        private int Index = -1;
        private CLResourceGroup ResourceGroup = null;
        private CLImexNode ImexNode = null;

        public CLDeleteImexNodeCommand(CLResourceGroup resourceGroup, CLImexNode imexNode)
            : base()
        {
            ResourceGroup = resourceGroup;
            ImexNode = imexNode;
        }

        public override int Execute()
        {
            // Index must be read before Remove, while the node still holds its position.
            Index = ImexNode.Index;
            ResourceGroup.Remove(ImexNode);

            return 0;
        }

        public override int Undo()
        {
            ResourceGroup.Insert(Index, ImexNode);

            return 0;
        }

        public override int Redo()
        {
            return Execute();
        }
    }
}
