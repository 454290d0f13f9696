/*
 * Groups the fields that select one input channel: an Icom pointer plus Smm and ChanNum.
 */
using System;

namespace NorsaVex.CMM.Input.Samples
{
    public struct SignalChannel
    {
        public IntPtr Icom;
        public Int32 Smm;
        public Int32 ChanNum;
    };
}
