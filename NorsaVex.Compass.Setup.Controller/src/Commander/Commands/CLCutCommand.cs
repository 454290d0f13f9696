/*
 * Cuts an element. It is serialized to XML and put on the clipboard under its runtime type, then
 * removed from its owner. When the element is a CLAdaptedMeasurement and its CLMachineState owner
 * is left with no children, that machine state is also removed from its channel. The command
 * offers no undo or redo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.Controller.Commander.Commands
{
    public class CLCutCommand : CLCommandBase
    {
        private IMember CutElement = null;
        private IOwner CutElementOwner = null;
        private int Index = -1;
        private int MachineStateReferenceIndex = -1;
        private CLMachineState MachineStateReference = null;
        private CLChannel Channel = null;

        public CLCutCommand(IMember cutElem)
            : base()
        {
            CutElement = cutElem;
        }

        public override int Execute()
        {
            XmlDocument xd = Ctrl.XmlHandler.CreateXmlDocument();
            CLXmlElement xe = new CLXmlElement(xd.DocumentElement);
            CutElement.SaveToXml(xe);
            Ctrl.ClipboardHandler.PutElementIntoClipboard(xd, CutElement.GetType());

            // Owner and Index are read before Remove, while the element is still attached.
            CutElementOwner = CutElement.Owner;
            Index = CutElement.Index;

            CutElementOwner.Remove(CutElement);

            if (CutElement is CLAdaptedMeasurement)
            {
                MachineStateReference = CutElementOwner as CLMachineState;
                // Count <= 0 means the removed measurement was the state's last child. For
                // example, a state holding one measurement drops to zero and is itself removed.
                if (MachineStateReference.ElementList.Count <= 0)
                {
                    Channel = MachineStateReference.Owner as CLChannel;
                    MachineStateReferenceIndex = MachineStateReference.Index;
                    Channel.Remove(MachineStateReference);
                }
            }

            return 0;
        }

        #region CanRedo/CanUndo/InvalidateUndos

        public override bool CanRedo
        {
            get
            {
                return false;
            }
        }
        
        public override bool CanUndo
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Besides refusing undo and redo, the cut reports InvalidateUndos as true.
        /// </summary>
        public override bool InvalidateUndos
        {
            get
            {
                return true;
            }
        }

        #endregion
    }
}
