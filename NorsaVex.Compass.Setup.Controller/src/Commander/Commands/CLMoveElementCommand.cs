using System;
using System.Xml;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.Controller.Commander.Commands
{
    /// <summary>
    /// Moves an element before or after a target, or into the target as a child, with undo back to
    /// its recorded owner and index.
    /// </summary>
    public class CLMoveElementCommand : CLCommandBase
    {
        private int ElementToMoveIndex = -1;
        private bool asSuccessor;
        private bool asChild;
        private CLElementBase ElementToMove = null;
        private CLElementBase ElementTarget = null;
        private IOwner ElementToMoveOwner = null;
        private CLMachine PreviousMachine = null;
        private bool machineReassigned = false;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="elemToMove">Element to be moved.</param>
        /// <param name="elemTarget">Target element. Target for the element to be moved.</param>
        /// <param name="asSuccessor">True if element to be moved shall be added as successor, false if as predecessor.</param>
        /// <param name="asChild">True if element to be moved shall be added as child, false if not.</param>
        public CLMoveElementCommand(CLElementBase elemToMove, CLElementBase elemTarget, bool asSuccessor, bool asChild)
            : base()
        {
            ElementToMove = elemToMove;
            ElementTarget = elemTarget;
            this.asSuccessor = asSuccessor;
            this.asChild = asChild;
        }

        public override int Execute()
        {
            // save element to be moved related information (may it has to be restored later if user undos the move
            ElementToMoveOwner = ElementToMove.Owner;
            ElementToMoveIndex = ElementToMove.Index;
            machineReassigned = false;

            // calculate new move position
            int newIndexToMove = -1;

            // As a child, the element goes into the target at the index it has now.
            IOwner OwnerToMoveIn = ElementTarget;
            if (!asChild)
            {
                OwnerToMoveIn = ElementTarget.Owner;
                newIndexToMove = ElementTarget.Index;

                // Within the same owner, removing the element shifts later indexes. For example,
                // moving index 1 to follow target 3 goes to 3 and not 4, and moving index 3 before
                // target 1 goes to 1.
                if (sameOwner(ElementToMove, ElementTarget))
                {
                    if (movingUp(ElementToMoveIndex, newIndexToMove))
                    {
                        if (asSuccessor)
                            newIndexToMove++;
                    }
                    else if (movingDown(ElementToMoveIndex, newIndexToMove))
                    {
                        if (!asSuccessor)
                            newIndexToMove--;
                    }
                }
                else
                {
                    // Under another owner the target's index stays put, so a successor goes one
                    // after it.
                    if (asSuccessor)
                        newIndexToMove++;
                }
            }
            else
            {
                newIndexToMove = ElementToMove.Index;
            }

            // if this is a CLChannel, cut command has unassigned the machine property already
            // but we have to reconnect to this now
            if (ElementToMove is CLChannel && OwnerToMoveIn is CLMachine)
            {
                PreviousMachine = (ElementToMove as CLChannel).Machine;
                machineReassigned = true;
                (ElementToMove as CLChannel).Machine = OwnerToMoveIn as CLMachine;
            }
            else
            {
                // save element to move to be able to restore its references if necessary
                XmlDocument xd = null;
                // Only modules are snapshotted, because the move may reload them and their
                // references then have to be rebuilt from the snapshot.
                if (ElementToMove is CLModule)
                {
                    xd = Ctrl.XmlHandler.CreateXmlDocument();
                    CLXmlElement xe = new CLXmlElement(xd.DocumentElement);
                    ElementToMove.SaveToXml(xe);
                }

                // call move command (memorize owner element to update it later, it may become loaded)
                OwnerToMoveIn.Move(ElementToMove, newIndexToMove);

                // if element was loaded in meantime, reestablish it's references without loading
                if (xd != null)
                {
                    CLElementBase SavedElem = CLDataModel.CreateElement(Ctrl.XmlHandler.GetFirstChild(xd)) as CLElementBase;
                    ElementToMove.CopyFrom(SavedElem);
                }
            }

            return 0;
        }

        #region help methods
        /// <summary>
        /// Both elements must have the same owner object, which excludes a move that only changes
        /// position among siblings of different owners.
        /// </summary>
        private bool sameOwner(CLElementBase elemToMove, CLElementBase elemTarget)
        {
            if (elemToMove.Owner == elemTarget.Owner)
                return true;
            else
                return false;
        }

        private bool movingUp(int elemToMoveIdx, int elemTargetIdx)
        {
            if (elemTargetIdx < elemToMoveIdx)
                return true;
            else
                return false;
        }

        private bool movingDown(int elemToMoveIdx, int elemTargetIdx)
        {
            if (elemTargetIdx > elemToMoveIdx)
                return true;
            else
                return false;
        }
        #endregion

        public override int Undo()
        {
            // The channel path only reassigns Machine and never moves the element, so Undo restores
            // the previous Machine reference there; otherwise it moves it back to its old owner and index.
            if (machineReassigned)
                (ElementToMove as CLChannel).Machine = PreviousMachine;
            else
                ElementToMoveOwner.Move(ElementToMove, ElementToMoveIndex);

            return 0;
        }

        public override int Redo()
        {
            // Redo runs Execute again, which captures owner and index afresh from the state that
            // Undo restored.
            Execute();

            return 0;
        }
    }
}
