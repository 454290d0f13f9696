using System;
using NorsaVex.CMM.SamDataTypes;

namespace NorsaVex.CMM.Input.Devices
{
    /// <summary>
    /// One discrete value (alarm state, NTP state, setup version) from a primary data packet; the
    /// discrete values follow the scalar records as 16-bit words.
    /// </summary>
    public class PacketDiscreteValue
    {
        public UInt16 Value;

        public PacketDiscreteValue(PrimarySmPacket src, int index)
        {
            Value = src.DiscreteValues[index];
        }

        public PacketDiscreteValue(PrimaryVimPacket src, int index)
        {
            Value = src.DiscreteValues[index];
        }
    }
}
