/*
 * Creates a named import/export node from the XLImexNode layout and adds it to a resource group,
 * as an undoable command. Execute marks the new node and all its descendants loaded before adding
 * it inside a StartUpdate/EndUpdate bracket. Undo records the node's index and removes it, and
 * Redo inserts the same instance back at that index.
 */
using System;
using System.Collections.Generic;
using NorsaVex.Compass.Setup.DataModel;
using System.Windows.Forms;

namespace NorsaVex.Compass.Setup.Controller.Commander.Commands
{
    public class CLCreateImexNodeCommand : CLCommandBase
    {
        private CLResourceGroup ResourceGroup = null;
        private CLImexNode _ImexNode = null;
        private string ImexNodeName = null;
        private int Index = -1;

        public CLCreateImexNodeCommand(CLResourceGroup resourceGroup, string imexNodeName)
            : base()
        {
            ResourceGroup = resourceGroup;
            ImexNodeName = imexNodeName;
        }

        public override int Execute()
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                XLSetupBase imexNodeSetupBase = Ctrl.LayoutFileProvider.GetLayoutByType(typeof(XLImexNode));
                // Returns -1 without creating a node when no layout is found. An exception thrown
                // later is logged, and 0 is returned.
                if (imexNodeSetupBase == null)
                    return -1;
                _ImexNode = CLXmlSetup.CreateElement(imexNodeSetupBase) as CLImexNode;

                Cursor.Current = Cursors.WaitCursor;
                _ImexNode.NodeName = ImexNodeName;

                SetElementsLoaded(_ImexNode);

                Ctrl.StartUpdate();
                ResourceGroup.Add(_ImexNode);
                Ctrl.EndUpdate();
            }
            catch (Exception ex)
            {
                ErrorHandler.GetInstance().Error("CreateImexNodeCommand", ex);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
            return 0;
        }

        /// <summary>
        /// Walks the tree depth first and marks each child's subtree before its parent, so the node
        /// passed in is marked last. Null entries in ElementList are skipped.
        /// </summary>
        private void SetElementsLoaded(CLElementBase parentElem)
        {
            foreach (CLElementBase child in parentElem.ElementList)
            {
                if (child != null)
                {
                    SetElementsLoaded(child);
                }
            }
            parentElem.IsLoaded = true;
        }

        public override int Undo()
        {
            Index = _ImexNode.Index;
            ResourceGroup.Remove(_ImexNode);

            return 0;
        }

        public override int Redo()
        {
            // Index is only set by Undo, so Redo relies on Undo having run first.
            ResourceGroup.Insert(Index, _ImexNode);

            return 0;
        }

        public CLImexNode CreatedImexNode
        {
            get { return _ImexNode; }
        }
    }
}
