/*
 * Receives primary packets from the SMM sample processor, queues them, and unpacks them on a
 * worker loop into scalar and alarm blocks. The native callback copies each packet into a
 * PrimarySmPacket, enqueues it, and sets ProcessPrimaryQueueSignal; PacketQueue is shared between
 * that callback thread and the worker. ProcessQueueData waits on the signal. When 30 s pass with
 * no signal while active, it marks every block with SystemDataStale and restarts through
 * Deactivate and Activate. Each packet's Number selects a window of 9 scalar and 14 alarm
 * positions.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using NorsaVex.CMM.Common;
using NorsaVex.CMM.Input.Packets;
using CmmPerfmon;

namespace NorsaVex.CMM.Input.FastPrimaries
{
    public class SmmFastScalars : FastScalarsBase
    {
        /// <summary>
        /// The capacity is passed to the constructor, and the callback also checks the count before
        /// enqueueing.
        /// </summary>
        readonly ICommonQueue<PrimarySmPacket> PacketQueue = new CommonQueue<PrimarySmPacket>(MAX_Queue_Count);
        readonly ICmmPerformanceCounters cmmPerfmon = Util.GetICmmPerformanceCountersInstance();

        [XmlIgnore]
        public override string LoggerPrefix { get { return "SFS"; } }
        [XmlIgnore]
        public override int LoggerIndex { get { return -1; } }

        protected override void SampleProcessor_Callback(IntPtr measId, Samples.Status status, Samples.SamResult result)
        {
            try
            {
                if (!Active) // ignore this callback if deactivated
                    return;

                PrimarySmPacket packet = new PrimarySmPacket();
                // Copies the first native result buffer into the packet object, using the layout
                // of PrimarySmPacket.
                Marshal.PtrToStructure(result.Data[0], packet);

                // When the queue is over its limit, the new packet is dropped and queued packets
                // are kept.
                if (PacketQueue.Count > MAX_Queue_Count)
                {
                    Logger.WarnFormat("SampleProcessor_Callback Smm [{0}:{1}]: Queue overflow!!! = {2}", IPAddress, SMMSlot, PacketQueue.Count);
                    return;
                }

                PacketQueue.Enqueue(packet);
                ProcessPrimaryQueueSignal.Set();
            }
            catch (Exception ex)
            {
                Logger.Error("SampleProcessor_Callback: Exception: ", ex);
            }
        }

        protected override void ProcessQueueData()
        {
            while (QueueThreadIsActive)
            {
                // False after 30000 ms without a signal.
                bool signalOk = ProcessPrimaryQueueSignal.WaitOne(30000);
                // The stale handling runs only while active; a timeout while inactive just loops
                // again.
                if (!signalOk && Active)
                {
                    //just some debug output for analysis
                    Logger.ErrorFormat("Receiver hangs (no new data for 30 sec): SMM[IP:{0} - Slot:{1}]", IPAddress, SMMSlot);

                    //update scalars and alarms with generated bluealarmcode "SystemDataStale = 1033"
                    for (int i = 0; i < ScalarList.Length; i++)
                    {
                        if (ScalarList[i] != null)
                            ScalarList[i].UpdateData(0, (ushort)Input.DigitalAlarms.AlarmCodes.SystemDataStale, DateTime.UtcNow);
                    }
                    for (int i = 0; i < AlarmList.Length; i++)
                    {
                        if (AlarmList[i] != null)
                            AlarmList[i].UpdateData((ushort)Input.DigitalAlarms.AlarmCodes.SystemDataStale, DateTime.UtcNow);
                    }

                    // try to restart FastScalarsThread, because we do not want to spam the SMM if something is wrong
                    Deactivate();
                    // Restarting the receiver is the recovery step after stale data.
                    Activate();
                }


                if (PacketQueue.Count > 100)
                    Logger.WarnFormat("Packet Count in queue is high: {0}", PacketQueue.Count);

                // Drains every queued packet on each wake, because one signal may cover several
                // enqueues.
                while (PacketQueue.Count > 0)
                {
                    PrimarySmPacket packet = PacketQueue.Dequeue();
                    if (packet != null)
                    {
                        long ScalarCount = 0;

                        for (int i = 0; i < 9; i++)
                        {
                            // Example: Number 2 maps to scalar positions 18–26; positions past
                            // ScalarList are skipped.
                            int position = (packet.Number * 9) + i;
                            if (position < ScalarList.Length)
                            {
                                if (ScalarList[position] != null)
                                {
                                    PrimaryPacketScalar Payload = new PrimaryPacketScalar(packet, i);
                                    ScalarList[position].UpdateData(Payload.Value, Payload.Quality, Payload.Timestamp);
                                    ScalarCount++;
                                }
                            }
                        }
                        cmmPerfmon.IncrementBy(CmmMeasurementCounterTypes.cmmProcessedValues, ScalarCount);

                        // One packet timestamp serves all alarms, while each scalar carries its
                        // own timestamp.
                        KTimestamp SMMTime = KTimestamp.FromSmmWords(packet.PacketTimestamp);
                        for (int i = 0; i < 14; i++)
                        {
                            // Example: Number 2 maps to alarm positions 28–41; positions past
                            // AlarmList are logged and skipped.
                            int position = (packet.Number * 14) + i;
                            if (position >= AlarmList.Length)
                            {
                                Logger.ErrorFormat("Alarm index {0} out of range ({1} to {2})", position, 0, AlarmList.Length - 1);
                            }
                            else if (AlarmList[position] != null)
                            {
                                PrimaryPacketStatus Payload = new PrimaryPacketStatus(packet, i);
                                AlarmList[position].UpdateData(Payload.Value, SMMTime);
                            }
                        }
                    }
                }
            }
        }
    }
}
