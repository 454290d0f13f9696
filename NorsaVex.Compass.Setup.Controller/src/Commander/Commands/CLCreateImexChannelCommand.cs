/*
 * Creates a named import/export channel under an import/export node and links it to a machine, as
 * an undoable command. Execute builds the channel from the XLChannel layout, then adds it to the
 * node and sets Machine inside a StartUpdate/EndUpdate bracket. Undo records the channel's index
 * before unlinking and removing it, and Redo reinserts the same instance at that index.
 */
using System;
using System.Collections.Generic;
using NorsaVex.Compass.Setup.DataModel;
using System.Windows.Forms;

namespace NorsaVex.Compass.Setup.Controller.Commander.Commands
{
    public class CLCreateImexChannelCommand : CLCommandBase
    {
        private int Index = -1;
        private CLImexNode ImexNode = null;
        private CLMachine Machine = null;
        private CLChannel Channel = null;
        private string ChannelName = null;

        public CLCreateImexChannelCommand(CLMachine machine, CLImexNode imexNode, string channelName)
            : base()
        {
            ImexNode = imexNode;
            Machine = machine;
            ChannelName = channelName;
        }

        public override int Execute()
        {
            try
            {
                // Returns -1 when either target is missing or no layout exists. Any exception is
                // logged, and Execute then still returns 0.
                if (Machine == null || ImexNode == null)
                    return -1;

                Cursor.Current = Cursors.WaitCursor;
                XLSetupBase imexChanSetupBase = Ctrl.LayoutFileProvider.GetLayoutByType(typeof(XLChannel));
                if (imexChanSetupBase == null)
                    return -1;
                // The new channel is marked loaded before it is named and attached.
                Channel = CLXmlSetup.CreateElement(imexChanSetupBase) as CLChannel;
                Channel.IsLoaded = true;

                Channel.NodeName = ChannelName;

                // Add runs before Machine is set, so the channel already has an owner when it is
                // linked.
                Ctrl.StartUpdate();
                ImexNode.Add(Channel);
                Channel.Machine = Machine;
                Ctrl.EndUpdate();
            }
            catch (Exception ex)
            {
                ErrorHandler.GetInstance().Error("CreateImexChannelCommand", ex);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
            return 0;
        }

        public override int Undo()
        {
            // Undo and Redo work through the import/export node that owns the channel and the machine link.
            Index = Channel.Index;
            Channel.Machine = null;
            ImexNode.Remove(Channel);

            return 0;
        }

        public override int Redo()
        {
            ImexNode.Insert(Index, Channel);
            Channel.Machine = Machine;

            return 0;
        }

        /// <summary>
        /// Null until Execute has created a channel.
        /// </summary>
        public CLChannel CreatedChannel
        {
            get { return Channel; }
        }
    }
}
