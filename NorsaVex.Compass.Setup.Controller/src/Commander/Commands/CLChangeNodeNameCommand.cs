/*
 * Renames an element as an undoable command. Execute records the current NodeName before writing
 * the new one, and Undo writes the recorded name back. Redo writes the new name again without
 * re-reading the old one.
 */
using NorsaVex.Compass.Setup.DataModel;

namespace NorsaVex.Compass.Setup.Controller.Commander.Commands
{
    public class CLChangeNodeNameCommand : CLCommandBase
    {
        private CLElementBase Element = null;
        private string NewName = null;
        private string OldName = null;

        public CLChangeNodeNameCommand(CLElementBase elem, string newName)
            : base()
        {
            Element = elem;
            NewName = newName;
        }

        public override int Execute()
        {
            OldName = Element.NodeName;
            Element.NodeName = NewName;

            return 0;
        }

        public override int Undo()
        {
            Element.NodeName = OldName;

            return 0;
        }

        public override int Redo()
        {
            Element.NodeName = NewName;

            return 0;
        }
    }
}
