/*
 * Copies an element to the clipboard. The element is serialized with SaveToXml into the root
 * element of a fresh XML document, which is handed to the clipboard handler together with the
 * element's runtime type. The model itself is not changed.
 */
using System.Xml;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.Controller.Commander.Commands
{
    public class CLCopyCommand : CLCommandBase
    {
        private IMember CopyElement = null;

        public CLCopyCommand(IMember copyElem)
            : base()
        {
            CopyElement = copyElem;
        }

        public override int Execute()
        {
            XmlDocument xd = Ctrl.XmlHandler.CreateXmlDocument();
            CLXmlElement xe = new CLXmlElement(xd.DocumentElement);
            CopyElement.SaveToXml(xe);

            Ctrl.ClipboardHandler.PutElementIntoClipboard(xd, CopyElement.GetType());

            return 0;
        }

        #region CanRedo/CanUndo/InvalidateUndos

        /// <summary>
        /// Neither undo nor redo is offered, since Execute leaves the model untouched.
        /// </summary>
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

        #endregion
    }
}
