/*
 * Receives VIM primary packets from the sample processor and feeds them into fixed scalar and
 * alarm positions 0–63 on a worker loop. The native callback copies the packet, then enqueues it
 * and signals the worker from a separate task, so the callback returns without touching the queue.
 * ProcessQueueData waits on the signal. When 30 s pass with no data while active, it sets
 * OPCServerConnectionFailure on every block and restarts through Deactivate and Activate. For each
 * packet it first updates the owning VimDescriptor's NTP status (only when SoE is enabled) and its
 * setup version. It updates values only once the device reports SetupValid.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using NorsaVex.CMM.Common;
using NorsaVex.CMM.Common.Alarms;
using NorsaVex.CMM.Input.Devices;
using NorsaVex.CMM.Input.Packets;
using CmmPerfmon;

namespace NorsaVex.CMM.Input.FastPrimaries
{
    public class VimFastScalars : FastScalarsBase
    {
        /// <summary>
        /// Built without a capacity; the only limit is the count check inside the callback's task.
        /// </summary>
        readonly ICommonQueue<PrimaryVimPacket> PacketQueue = new CommonQueue<PrimaryVimPacket>();
        readonly ICmmPerformanceCounters cmmPerfmon = Util.GetICmmPerformanceCountersInstance();

        [XmlIgnore]
        public override string LoggerPrefix { get { return "VFS"; } }
        [XmlIgnore]
        public override int LoggerIndex { get { return -1; } }

        protected override void SampleProcessor_Callback(IntPtr measId, Samples.Status status, Samples.SamResult result)
        {
            try
            {
                if (!Active) //ignore this callback if deactivated
                    return;

                PrimaryVimPacket packet = new PrimaryVimPacket();
                Marshal.PtrToStructure(result.Data[0], packet);

                // The count check and the enqueue run on a task, after the callback has returned.
                System.Threading.Tasks.Task.Factory.StartNew(delegate
                {
                    if (PacketQueue.Count > MAX_Queue_Count)
                    {
                        Logger.WarnFormat("SampleProcessor_Callback[{0}:{1}]: Queue overflow!!! = {2}", IPAddress, SMMSlot, PacketQueue.Count);
                        return;
                    }

                    PacketQueue.Enqueue(packet);
                    ProcessPrimaryQueueSignal.Set();
                } );                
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
                // The owner is read each loop, and the packet handling below depends on it being a
                // VimDescriptor.
                VimDescriptor device = Owner as VimDescriptor;
                // Times out after 30000 ms without a signal; the stale handling runs only while
                // active.
                if (!ProcessPrimaryQueueSignal.WaitOne(30000) && Active)
                {
                    //just some debug output for analysis
                    Logger.ErrorFormat("Receiver hangs (no new data for 30 sec): VIM[IP:{0}]", IPAddress);

                    //update all scalars and alarms with generated alarmcode "OpcServerConnectionFailure"
                    for (int i = 0; i < ScalarList.Length; i++)
                    {
                        if (ScalarList[i] != null)
                            ScalarList[i].UpdateData(0, Values.EValueCode.OPCServerConnectionFailure, DateTime.UtcNow);
                    }
                    for (int i = 0; i < AlarmList.Length; i++)
                    {
                        if (AlarmList[i] != null)
                            AlarmList[i].UpdateData((ushort)AlarmCodes.OPCServerConnectionFailure, DateTime.UtcNow);
                    }

                    // try to restart FastScalarsThread, because we do not want to spam the SMM if something is wrong
                    Deactivate();
                    // Restarting the receiver is the recovery step after the timeout.
                    Activate();
                }

                while (PacketQueue.Count > 0)
                {
                    PrimaryVimPacket packet = PacketQueue.Dequeue();
                    if (packet != null)
                    {
                        if (CmmApplication.EnableSoE)
                        {
                            PrimaryPacketStatus NTPStatus = new PrimaryPacketStatus(packet, NTPStatusPosition);
                            // A nonzero status word at NTPStatusPosition is passed as true.
                            device.UpdateNtpStatus(NTPStatus.Value != 0);
                        }

                        PrimaryPacketStatus APStatus = new PrimaryPacketStatus(packet, SetupVersionPosition);
                        // The setup version is updated for every packet, before the SetupValid
                        // check.
                        device.UpdateSetupVersion(APStatus.Value);

                        long ScalarCount = 0;

                        // Until the device reports SetupValid, packets update only NTP status and
                        // setup version, and no scalars or alarms.
                        if (device.DeviceStatus.Contains(StatusFlags.SetupValid) == false)
							continue;
                        
	                    // Positions are fixed 0–63 for every packet; slots beyond ScalarList or
	                    // left null are skipped.
	                    for (int i = 0; i < 64; i++)
	                    {
	                        if (i < ScalarList.Length && ScalarList[i] != null)
	                        {
	                            PrimaryPacketScalar Payload = new PrimaryPacketScalar(packet, i);
	                            ScalarList[i].UpdateData(Payload.Value, Payload.Quality, Payload.Timestamp);
	                            ScalarCount++;
	                        }
	                    }
                        cmmPerfmon.IncrementBy(CmmMeasurementCounterTypes.cmmProcessedValues, ScalarCount);

                        // One packet timestamp serves all alarms, while scalars keep their own
                        // timestamps.
                        KTimestamp VIMTime = KTimestamp.FromVimWords(packet.PacketTimestamp);
                        for (int i = 0; i < 64; i++)
                        {
                            // When AlarmList has fewer than 64 entries, every packet logs one
                            // error per missing position.
                            if (i >= AlarmList.Length)
                            {
                                Logger.ErrorFormat("Alarm index {0} out of range ({1} to {2})", i, 0, AlarmList.Length - 1);
                            }
                            else if (AlarmList[i] != null)
                            {
                                PrimaryPacketStatus Payload = new PrimaryPacketStatus(packet, i);
                                AlarmList[i].UpdateData(Payload.Value, VIMTime);
                            }
                        }
                    }
                }
            }
        }
    }
}
