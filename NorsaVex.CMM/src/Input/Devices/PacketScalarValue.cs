/*
 * Decodes one 12-byte record from the MeasValues buffer of an SMM or VIM primary packet into a
 * float value, a 16-bit quality and a timestamp. The timestamp is then corrected, and the decoder
 * reports through InvalidTimestamp whether it could read it.
 */
using System;
using NorsaVex.CMM.Common;
using NorsaVex.CMM.SamDataTypes;

using NorsaVex.CMM.Values;

namespace NorsaVex.CMM.Input.Devices
{
    public class PacketScalarValue
    {
        public UInt16 Quality;
        public Single Value;
        public KTimestamp Timestamp;
        public bool InvalidTimestamp;

        public PacketScalarValue(PrimarySmPacket src, int index)
        {
            // Record n starts at byte n * 12. For index 2, the value comes from bytes 24–27, the
            // quality from bytes 28–29 and the timestamp from byte 30 onward.
            Value = BitConverter.ToSingle(src.MeasValues, index * 12 + 0);
            Quality = BitConverter.ToUInt16(src.MeasValues, index * 12 + 4);
            Timestamp = KTimestamp.FromSmmBytes(src.MeasValues, index * 12 + 6, out InvalidTimestamp);
            Timestamp.CorrectTimestamp();
        }

        public PacketScalarValue(PrimaryVimPacket src, int index)
        {
            Value = BitConverter.ToSingle(src.MeasValues, index * 12 + 0);
            Quality = BitConverter.ToUInt16(src.MeasValues, index * 12 + 4);
            Timestamp = KTimestamp.FromVimBytes(src.MeasValues, index * 12 + 6, out InvalidTimestamp);
            Timestamp.CorrectTimestamp();
        }
    }
}
