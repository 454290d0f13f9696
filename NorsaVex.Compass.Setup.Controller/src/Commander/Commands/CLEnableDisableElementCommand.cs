/*
 * Sets an element's Active flag as an undoable command, recording the previous value so Undo can
 * restore it.
 */
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.Controller.Commander.Commands
{
    public class CLEnableDisableElementCommand : CLCommandBase
    {
        private bool oldState;
        private bool newState;
        private CLElementBase element = null;
        public CLEnableDisableElementCommand(CLElementBase element, bool state)
            : base()
        {
            this.element = element;
            this.newState = state;
        }

        public override int Execute()
        {
            this.oldState = element.Active;
            element.Active = this.newState;
            return 0;
        }

        public override int Undo()
        {
            element.Active = this.oldState;
            return 0;
        }

        public override int Redo()
        {
            // Redo goes through Execute, so the prior state is read again before newState is
            // applied. After Undo, that read gives back the same old value.
            return Execute();
        }
    }
}
