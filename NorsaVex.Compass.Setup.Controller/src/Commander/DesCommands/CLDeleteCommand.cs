/*
 * Undoable command that removes a set of members from one owner. Undo adds them back in array
 * order, and Redo repeats Execute.
 */
using System.Collections.Generic;
using NorsaVex.Compass.Setup.DataModel;

namespace NorsaVex.Compass.Setup.Controller.Commander.DesCommands
{
    //inherits from BASECOMMAND
    public class CLDeleteCommand : CLCommandBase
    {
        #region Attributes

        private IOwner ParentElement;
        private IMember[] RemoveElements;
        #endregion
        #region Constructor
        public CLDeleteCommand(IOwner parentElem, IMember[] remElems)
        {
            ParentElement = parentElem;
            RemoveElements = remElems;
        }
        #endregion
        #region Override Methods
        public override int Execute()
        {
            // A null or empty array returns -1, which CLCommander's ExecuteCommand treats as
            // failure: the command is not pushed, the redo list is kept and no event is raised.
            if (RemoveElements == null || RemoveElements.Length == 0)
                return -1;
            foreach (IMember remElem in RemoveElements)
                ParentElement.Remove(remElem);
            return 0;
        }
        public override int Undo()
        {
            // The same guard applies here, so Undo on an empty command also returns -1 without
            // touching the owner.
            if (RemoveElements == null || RemoveElements.Length == 0)
                return -1;
            foreach (IMember remElem in RemoveElements)
                ParentElement.Add(remElem);
            return 0;
        }
        public override int Redo()
        {
            return Execute();
        }

        #endregion
    }
}
