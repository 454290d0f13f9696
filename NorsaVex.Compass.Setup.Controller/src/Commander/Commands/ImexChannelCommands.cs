/*
 * Two undoable commands that each change one property of a channel: SetImexChannelType sets
 * ChannelType and SetImexChannelIndex sets Index. Each records the old value in Execute, and Undo
 * writes it back. Redo writes the new value again without reading the old one.
 */
using System;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.Controller.Commander.Commands
{
    public class SetImexChannelType : CLCommandBase
    {
        CLChannel channel;
        EChannelType newtyp, oldtyp;

        public SetImexChannelType(CLChannel chn, EChannelType typ)
        {
            channel = chn;
            newtyp = typ;
        }

        public override int Execute()
        {
            oldtyp = channel.ChannelType;
            channel.ChannelType = newtyp;
            return 0;
        }

        public override int Undo()
        {
            channel.ChannelType = oldtyp;
            return 0;
        }

        public override int Redo()
        {
            channel.ChannelType = newtyp;
            return 0;
        }
    }

    public class SetImexChannelIndex : CLCommandBase
    {
        int oldidx;
        int newidx;
        CLChannel channel;

        public SetImexChannelIndex(CLChannel chn, int idx)
        {
            channel = chn;
            newidx = idx;
        }

        public override int Execute()
        {
            // Example: for a channel at Index 3 set to 5, Execute records 3 here, Undo restores 3
            // and Redo sets 5 again.
            oldidx = channel.Index;
            channel.Index = newidx;
            return 0;
        }

        public override int Undo()
        {
            channel.Index = oldidx;
            return 0;
        }

        public override int Redo()
        {
            channel.Index = newidx;
            return 0;
        }
    }

}
