/*
 * Undoable command that adds one member to an owner: Execute and Redo call Add and Undo calls
 * Remove. Each returns 0, so CLCommander puts the command on its undo list.
 */
using System.Collections.Generic;

using NorsaVex.Compass.Setup.DataModel;

namespace NorsaVex.Compass.Setup.Controller.Commander.DesCommands
{
    //inherits from BASECOMMAND
    public class CLCreateCommand : CLCommandBase
    {
        #region Attributes

        /// <summary>
        /// Both references are kept for the command's lifetime, so Undo and Redo act on the same
        /// owner and member as Execute.
        /// </summary>
        private IOwner ParentElement;
        private IMember AddElement;
        #endregion
        #region Constructor
        public CLCreateCommand(IOwner parentElem, IMember addElem)
        {
            ParentElement = parentElem;
            AddElement = addElem;
        }
        #endregion
        #region Override Methods
        public override int Execute()
        {
            ParentElement.Add(AddElement);
            return 0;
        }
        public override int Undo()
        {
            ParentElement.Remove(AddElement);
            return 0;
        }
        public override int Redo()
        {
            ParentElement.Add(AddElement);
            return 0;
        }
        #endregion
    }
}
