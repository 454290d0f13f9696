/*
 * Brokers sample measurement requests between input blocks and a native sample processor reached
 * through SampleProcessorSingleton, as one shared instance. Configure initializes the processor,
 * CreateIcomEntry maps each IP address to an ICOM id, and Activate starts a load-monitor thread
 * and a queue-consumer thread. StartRequest either reactivates a measurement already recorded for
 * the block or marshals channel parameters and requests a new one, recording it in xRequests
 * (block to measurement id) and requests (measurement ids). The native callback CreateArrayValue
 * turns each result into a value and enqueues it, and the consumer thread hands it to the block's
 * ProcessValue. Request bookkeeping is guarded by lockObject and configuration by SamLockObject,
 * and calls must run Configure, then Activate, then StartRequest; Deactivate cancels everything,
 * deletes ICOM entries, exits the processor and joins the threads.
 */
namespace NorsaVex.CMM.Input.Samples
{
    using System;
    using System.Collections;
    using NorsaVex.CMM.Common;
    using NorsaVex.CMM.Input.CmmInputBlock;
    using NorsaVex.CMM.SamDataTypes;
    using NorsaVex.CMM.SamWrapper;
    using System.Collections.Concurrent;
    using NorsaVex.CMM.Values;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Runtime.InteropServices;
    using Path = System.IO.Path;
    using System.Threading;

    using CmmPerfmon;

    /// <summary>
    /// Process-wide singleton reached through Instance; implements ILoggable so its log lines carry
    /// the "SAM" prefix and a per-instance logger once Configure has run.
    /// </summary>
    public class KSampleManager : ILoggable
    {
        /// <summary>
        /// Backing field for Instance, created on its first read.
        /// </summary>
        private static KSampleManager _Instance;

        /// <summary>
        /// Static counter set used by ActivateMeasurementSAM to begin an operation interval keyed
        /// by the input block ID when a measurement is activated.
        /// </summary>
        private static readonly ICmmPerformanceCounters CmmPerfmon = global::CmmPerfmon.Util.GetICmmPerformanceCountersInstance();
        /// <summary>
        /// Instance counter set used by IncrementPerformanceCounters to count completed results and
        /// to end the interval that the static set began for the same block ID.
        /// </summary>
        private readonly ICmmPerformanceCounters cmmPerfmon = global::CmmPerfmon.Util.GetICmmPerformanceCountersInstance();
        /// <summary>
        /// Native measurement ids, stored as boxed long values, one per recorded measurement. It is
        /// kept in step with xRequests under its SyncRoot, and its Count is compared with max_count
        /// before any new request is made.
        /// </summary>
        static public ArrayList requests = new ArrayList();
        /// <summary>
        /// Maps each SampleInputBlock to the IntPtr measurement id returned by the native request.
        /// A key being present means the block has a requested, not yet cancelled measurement that
        /// ActivateMeasurementSAM can restart without a new request.
        /// </summary>
        public Hashtable xRequests = new Hashtable();
        /// <summary>
        /// Upper bound on tracked measurement ids; at 4096 entries MaxRequestsReached reports true
        /// and StartRequest answers TooBusy.
        /// </summary>
        private static readonly int max_count = 4096;

        /// <summary>
        /// Producer/consumer flag holding 0 or 1. It is set with Interlocked after every enqueue
        /// onto data_queue and reset by ProcessQueueData once the queue has been drained.
        /// </summary>
        private long DataAvailableForProcessing = 0;
        /// <summary>
        /// Static lock around request bookkeeping and the native request, activate and cancel
        /// calls. It is taken with Monitor.TryEnter and MonitorTimeOut, and because Monitor is
        /// reentrant, nested calls on the same thread (for example RemoveAllRequests into
        /// CancelMeasurementSAM) do not block.
        /// </summary>
        private static readonly object lockObject = new object();

        /// <summary>
        /// Private so that only Instance creates the object. The CreateArrayValue delegate is
        /// stored in a readonly field, which keeps it reachable for as long as the manager lives
        /// while native code holds it through the measurement parameters.
        /// </summary>
        private KSampleManager()
        {
            SamLockObject = new object();

            CallBackFunc = CreateArrayValue;

            // The core count comes from the native processor and sizes both the counter array and
            // the load array, so index i in each refers to the same core.
            int cpuAmount = SampleProcessorSingleton.SampleProcessor.GetCpuAmount();

            pc_counters = new PerformanceCounter[cpuAmount];
            cpu_load = new float[pc_counters.Length];
            for (int i = 0; i < pc_counters.Length; i++)
            {
                // Instance names "0", "1", … select the per-core entries of the Windows Processor
                // counter category.
                pc_counters[i] = new PerformanceCounter("Processor", "% Processor Time", String.Format("{0}", i));
                // The first NextValue of a rate counter returns 0 and sets the baseline, so every
                // smoothed load starts at 0 and only later samples carry real values.
                cpu_load[i] = pc_counters[i].NextValue();
            }
        }

        public static KSampleManager Instance
        {
            get
            {
                // Lazy creation on first access; the constructor queries the processor for the
                // core count and opens one performance counter per core.
                if (_Instance == null)
                {
                    _Instance = new KSampleManager();
                }
                return _Instance;
            }
        }

        /// <summary>
        /// IP address to ICOM id as returned by InitCI_Based_sp. CreateIcomEntry fills it,
        /// GetIcomEntry and CpuOverloaded read it, and Configure and RemoveAllICOMAddresses clear
        /// it.
        /// </summary>
        private Dictionary<string, int> IcomAddresses = new Dictionary<string, int>();
        /// <summary>
        /// Set only by a successful Configure; CreateIcomEntry, StartRequest and Activate refuse to
        /// work while it is false.
        /// </summary>
        private bool Configured = false;
        /// <summary>
        /// Gates StartRequest, CancelRequest and the native callback. It also ends the loops of
        /// both background threads as soon as it turns false.
        /// </summary>
        private bool Active = false;
        /// <summary>
        /// Raised by UpdateActiveMeasurements on every activation and lowered by each native
        /// callback, with the result clamped at 0. It drives only log severity and does not limit
        /// requests.
        /// </summary>
        private int ActiveMeasurementsCount = 0;

        /// <summary>
        /// IP address to UTC deadline for blocks flagged DutNeedsPampering. While an unexpired
        /// entry exists, other such requests for that IP get TooBusy; the callback, CancelRequest
        /// or a failed start removes it.
        /// </summary>
        private Hashtable busyDutAddresses = new Hashtable();
        /// <summary>
        /// Copied from CmmApplication.IsWindowsServer2008 in Configure; when false, none of the
        /// busyDutAddresses gating runs.
        /// </summary>
        private bool dutNeedsPampering = false;

        /// <summary>
        /// Hands values from the native callback thread, and from failed requests, to the consumer
        /// thread so that ProcessValue never runs on the callback thread.
        /// </summary>
        private readonly ICommonQueue<ArrayContainerHelper> data_queue = new CommonQueue<ArrayContainerHelper>();

        private readonly SamCallback CallBackFunc;
        /// <summary>
        /// The log and data-dump delegates are kept in fields so they stay reachable after being
        /// handed to the native processor.
        /// </summary>
        private SamLogCallback LogCallBack;
        private SamDataDumpCallback DataDumpCallBack;
        /// <summary>
        /// Per-core load percentages, exponentially smoothed by MeasureCPU and compared against
        /// max_cpu_load by CpuOverloaded.
        /// </summary>
        private readonly float[] cpu_load;
        private const float max_cpu_load = 90.0f;
        private Thread cpuCheckThread;
        private Thread queueThread;


        private readonly PerformanceCounter[] pc_counters;

        // Sam*-Methoden in SAM (C++) sind nicht threadsicher. Bitte immer hier im Lock arbeiten.
        private readonly object SamLockObject;

        /// <summary>
        /// Unit suffixes indexed by how many times FormatMemoryBytes divided by 1024.
        /// </summary>
        private String[] ByteUnits = new String[] { "B", "kB", "MB", "GB", "TB", "JB" };

        /// <summary>
        /// 1024³ + 512·1024² = 1,610,612,736 bytes.
        /// </summary>
        private const long MemoryLimit = (long)1024 * 1024 * 1024 + (long)1024 * 1024 * 512; // 1.5 GB
        /// <summary>
        /// 1,610,612,736 × 0.9 = 1,449,551,462.4, which the cast truncates to 1,449,551,462 bytes.
        /// </summary>
        private const long MemoryLimit90 = (long)(MemoryLimit * 0.9);  // 90 procent
        /// <summary>
        /// Integer math: 1,610,612,736 / 4 = 402,653,184, times 3 = 1,207,959,552 bytes.
        /// </summary>
        private const long MemoryLimit75 = MemoryLimit / 4 * 3;  // 75 procent

        /// <summary>
        /// Time of the last CpuOverloaded call, used to throttle its log output to one line per
        /// second of quiet.
        /// </summary>
        private DateTime lastCPUOut;

        /// <summary>
        /// Milliseconds every Monitor.TryEnter waits before the caller logs a lock error and gives
        /// up.
        /// </summary>
        private const int MonitorTimeOut = 5000;

        /// <summary>
        /// Divides by 1024 until the value is no more than 1024, then returns the matching suffix.
        /// Example: 1,610,612,736 → 1,572,864 → 1,536 → 1.5 after three divisions, so bytesOut is
        /// 1.5 and the unit is "GB".
        /// </summary>
        private string FormatMemoryBytes(long bytesIn, out double bytesOut)
        {
            int unitNum = 0;
            double returnBytes = (double)bytesIn;
            while (returnBytes > 1024)
            {
                returnBytes /= 1024;
                unitNum++;
            }
            bytesOut = returnBytes;
            return ByteUnits[unitNum];
        }

        /// <summary>
        /// Body of the cpuCheckThread, looping while Active. Every ~100 ms it updates each core's
        /// load as 0.1·sample + 0.9·previous (for example, previous 50 and sample 100 give 55). It
        /// warns whenever the process working set exceeds 75% or 90% of MemoryLimit, which repeats
        /// on each pass while memory stays high. An exception ends the thread after logging.
        /// </summary>
        private void MeasureCPU()
        {
            try
            {
                while (Active)
                {
                    for (int idx = 0; idx < pc_counters.Length; idx++)
                    {
                        // average over 1 second
                        cpu_load[idx] = pc_counters[idx].NextValue() * 0.1f + cpu_load[idx] * 0.9f;
                    }

                    // A fresh Process object is read on each pass, so the working set reflects the
                    // current moment.
                    long workingSet = Process.GetCurrentProcess().WorkingSet64;
                    if (workingSet > MemoryLimit75)
                    {
                        double memoryUsed = 0;
                        string unitUsed = FormatMemoryBytes(workingSet, out memoryUsed);
                        double memoryLimitInMB = 0;
                        // The limit itself is formatted the same way, so the message shows it as
                        // 1.5GB.
                        string unitMemoryLimit = FormatMemoryBytes(MemoryLimit, out memoryLimitInMB);

                        if (workingSet > MemoryLimit90)
                        {
                            Logger.WarnFormat("Memory Usage: {0:F2}{1} of {2}{3} (more than 90%)", memoryUsed, unitUsed, memoryLimitInMB, unitMemoryLimit);
                        }
                        else
                        {
                            Logger.WarnFormat("Memory Usage: {0:F2}{1} of {2}{3} (more than 75%)", memoryUsed, unitUsed, memoryLimitInMB, unitMemoryLimit);
                        }
                    }
                    Thread.Sleep(100);

                }
            }
            catch (Exception e)
            {
                Logger.Warn("MeasureCPU Terminated!", e);
            }
        }


        /// <summary>
        /// Returns true when any core's smoothed load exceeds 90%. Along the way it builds a log
        /// line listing each core's load and whether any registered ICOM's cores (from
        /// GetSRecCoreNum and GetSProcCoreNum) are on it, followed by the per-ICOM measurement
        /// counts. An exception is logged and the result computed so far is returned.
        /// </summary>
        public bool CpuOverloaded()
        {
            bool result = false;

            // Warning: Access to IcomAddresses collection to read data is not safe because other thread could be modifying ti while we
            //          are iterating. In that case perfmon class would throw exception
            try
            {
                // log thread's core usage
                bool[] coreUsage = new bool[cpu_load.Length];
                for (int i = 0; i < coreUsage.Length; i++)
                    coreUsage[i] = false;

                // Marks each core that the processor reports for any registered ICOM id; a core
                // number outside 0..cores-1 is only logged and not marked.
                foreach (var kvp in IcomAddresses)
                {
                    int srCore = SampleProcessorSingleton.SampleProcessor.GetSRecCoreNum(kvp.Value);
                    int spCore = SampleProcessorSingleton.SampleProcessor.GetSProcCoreNum(kvp.Value);

                    if ((srCore < coreUsage.Length) && (srCore >= 0))
                        coreUsage[srCore] = true;
                    else
                        Logger.InfoFormat("CpuOverloaded cpu out of range sr_cpu={0}", srCore);

                    if ((spCore < coreUsage.Length) && (spCore >= 0))
                        coreUsage[spCore] = true;
                    else
                        Logger.InfoFormat("CpuOverloaded cpu out of range sp_cpu={0}", spCore);
                }


                String stmp = "Usage of CPU:  ";
                for (int idx = 0; idx < cpu_load.Length; idx++)
                {
                    stmp += String.Format("CPU{0}  {1}  [{2}], ", idx, cpu_load[idx], coreUsage[idx]);
                    if (cpu_load[idx] > max_cpu_load)
                    {
                        result = true;
                    }
                }
                stmp += String.Format(", result={0}, ", result);
                // LogActiveMeasurements takes lockObject; when this runs from
                // RequestMeasurementSAM, that thread already holds it, and the reentrant Monitor
                // lets it proceed.
                stmp += LogActiveMeasurements();

                // Logs only when the previous call was more than a second ago. lastCPUOut is
                // updated on every call, so calls made less than a second apart stay silent; an
                // overload is logged as Error, otherwise Info.
                if ((DateTime.UtcNow - lastCPUOut).TotalSeconds > 1.0)
                {
                    if (result)
                        Logger.Error(stmp);
                    else
                        Logger.Info(stmp);
                }
                lastCPUOut = DateTime.UtcNow;
            }
            catch (Exception e)
            {
                Logger.Warn("CpuOverloaded exception: ", e);
            }

            return result;
        }

        /// <summary>
        /// Registers an IP address with the native processor under SamLockObject and records the
        /// ICOM id it returns. An address already present returns true without a native call, so
        /// repeated calls do nothing. Returns false if the manager is not configured, the lock
        /// times out, InitCI_Based_sp throws, or its status is not Ok.
        /// </summary>
        public bool CreateIcomEntry(string ipAddress, bool vim)
        {
            Logger.DebugFormat("CreateIcomEntry() for IP address {0}.", ipAddress);

            if (!Configured)
            {
                Logger.ErrorFormat("CreateIcomEntry(): SampleManager for {0} is not configured.", ipAddress);
                return false;
            }
            if (!Monitor.TryEnter(SamLockObject, MonitorTimeOut))
            {
                Logger.Fatal("CreateIcomEntry(): Lock error. Giving up.");
                return false;
            }
            try
            {
                if (IcomAddresses.ContainsKey(ipAddress))
                {
                    Logger.DebugFormat("CreateIcomEntry(): Entry exists, nothing done. List now has {0} entries", IcomAddresses.Count);
                    return true;
                }

                Status status;
                // -1 seeds the ref argument; only the value written by InitCI_Based_sp on an Ok
                // status is stored.
                int icomAddress = -1;
                try
                {
                    // SamPacketQueueEnabled must be set before the first registration, because it
                    // is passed here for each new ICOM entry.
                    status = SampleProcessorSingleton.SampleProcessor.InitCI_Based_sp(ref icomAddress, ipAddress, vim, SamPacketQueueEnabled);
                }
                catch (Exception ex)
                {
                    Logger.Error("Failed to register ICOM IP address " + ipAddress + ".", ex);
                    return false;
                }

                try
                {
                    // Callbacks are re-registered after every init attempt, before the status is
                    // checked, and are kept in fields so the delegates stay reachable while native
                    // code holds them.
                    LogCallBack = KApplicationHelper.LogCallback;
                    DataDumpCallBack = KApplicationHelper.DataDumpCallback;

                    SampleProcessorSingleton.SampleProcessor.SetLogCallBack(LogCallBack);
                    SampleProcessorSingleton.SampleProcessor.SetDataDumpCallback(DataDumpCallBack);
                }
                catch (Exception ex)
                {
                    Logger.Error("CreateIcomEntry(): Error configuring callback", ex);
                }


                if (status != Status.Ok)
                {
                    Logger.ErrorFormat("CreateIcomEntry(): failed to create ICOM entry for {0}. Returned status = {1}.", ipAddress, status);
                    return false;
                }

                // Add cannot hit a duplicate key, because ContainsKey was checked under the same
                // SamLockObject hold.
                IcomAddresses.Add(ipAddress, icomAddress);

                Logger.DebugFormat("CreateIcomEntry(): Successfully created ICOM entry for {0}, list now has {1} entries.", ipAddress, IcomAddresses.Count);
            }
            catch (Exception ex)
            {
                Logger.Error("Exception in CreateIcomEntry()", ex);
            }
            finally
            {
                // Releases the lock on every path, including the early returns inside the try.
                Monitor.Exit(SamLockObject);
            }

            return true;
        }

        /// <summary>
        /// Lookup without any lock; icomId is 0 when the address has no entry and the method
        /// returns false.
        /// </summary>
        public bool GetIcomEntry(string ipAddress, out int icomId)
        {
            icomId = 0;
            Logger.DebugFormat("GetIcomEntry() for IP address {0}.", ipAddress);
            if (IcomAddresses.ContainsKey(ipAddress))
            {
                icomId = IcomAddresses[ipAddress];
                Logger.DebugFormat("GetIcomEntry() found entry {0}.", icomId);
                return true;
            }
            Logger.DebugFormat("GetIcomEntry() found NO entry.");
            return false;
        }

        /// <summary>
        /// Reads requests.Count without locking its SyncRoot; true once 4096 or more ids are
        /// tracked.
        /// </summary>
        public static bool MaxRequestsReached()
        {
            if (requests.Count >= max_count)
            {
                return true;
            }
            return false;
        }


        public string DumpString(SampleInputBlock inputBlock)
        {
            return string.Format(" [InputBlockID={0} ; Alias={1} ; ValueType={2}]", inputBlock.ID, inputBlock.Alias, inputBlock.ValueType);
        }
        /// <summary>
        /// Method will not block Input Thread
        /// </summary>
        /// <param name="inputBlock"></param>
        /// <returns></returns>
        public RequestResult StartRequest(SampleInputBlock inputBlock)
        {
            // Runs a sequence of gates. Inactive gives Ignored; unconfigured or unknown IP gives
            // Failed; a busy dut address gives TooBusy. It then tries to reactivate a recorded
            // measurement (Success), answers TooBusy if the CPU is overloaded, checks the 4096
            // cap, and finally marshals the channels and requests a new measurement. Every
            // non-success exit after a dut mark releases that mark.
            Logger.DebugFormat("StartRequest() has been called.{0}", DumpString(inputBlock));
            if (!Active)
            {
                Logger.InfoFormat("StartRequest() called, but SampleManager is not active.{0}", DumpString(inputBlock));
                return RequestResult.Ignored;
            }
            // True only when this call inserted the busy entry, so ReleaseDutAddress never removes
            // an entry that another request owns.
            bool dutMarked = false;
            try
            {
                if (!Configured)
                {
                    Logger.WarnFormat("Failed to request sample, because SampleManager is not configured!{0}", DumpString(inputBlock));
                    return RequestResult.Failed;
                }
                if (!IcomAddresses.ContainsKey(inputBlock.IPAddress))
                {
                    Logger.WarnFormat("Failed to request sample, because ICOM Address {0} has not been found in list!{1}", inputBlock.IPAddress, DumpString(inputBlock));
                    return RequestResult.Failed;
                }

                // (exclusively) allow only one dut measurement at a time
                if (dutNeedsPampering && inputBlock.DutNeedsPampering)
                {
                    // Check and insert run under one lock on the table, so two requests for the
                    // same IP cannot both see it free.
                    lock (busyDutAddresses)
                    {
                        if (busyDutAddresses.ContainsKey(inputBlock.IPAddress))
                        {
                            DateTime timeout = (DateTime)busyDutAddresses[inputBlock.IPAddress];
                            // The stored value is a deadline. Once it has passed, the stale entry
                            // is removed and this request continues as if the address were free.
                            if (DateTime.UtcNow > timeout) // take remedial action if previous dut measurement died
                            {
                                Logger.InfoFormat("StartRequest(): Dut measurement had timed out.{0}", DumpString(inputBlock));
                                busyDutAddresses.Remove(inputBlock.IPAddress);
                            }
                            else
                            {
                                Logger.InfoFormat("StartRequest(): Dut measurement waiting.{0}", DumpString(inputBlock));
                                return RequestResult.TooBusy;
                            }
                        }
                        else
                        {
                            Logger.InfoFormat("StartRequest(): Dut measurement started.{0}", DumpString(inputBlock));
                            // Deadline of now + 50 s: a mark placed at time T blocks other
                            // pampered requests for this IP until T+50 s, unless the callback,
                            // CancelRequest or a failure removes it sooner.
                            busyDutAddresses.Add(inputBlock.IPAddress, DateTime.UtcNow + TimeSpan.FromSeconds(50));
                            dutMarked = true;
                        }
                    }
                }

                // Succeeds only for a block that already has an entry in xRequests whose id is
                // also in requests. A new block returns false and moves on to the overload check
                // and the new-request path.
                if (ActivateMeasurementSAM(inputBlock))
                {
                    UpdateActiveMeasurements();
                    return RequestResult.Success;
                }
                else
                {
                    // check if the cpu is overloaded
                    if (CpuOverloaded())
                    {
                        // An overloaded CPU turns the request away before any native allocation;
                        // with normal load the code falls through to create a new measurement.
                        ReleaseDutAddress(inputBlock, dutMarked);
                        return RequestResult.TooBusy;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Fatal("Exception in SampleManager.StartRequest():", ex);
                ReleaseDutAddress(inputBlock, dutMarked);
                return RequestResult.Failed;
            }

            //          create a new measurement
            try
            {
                // The cap is checked before any unmanaged memory is allocated, so a TooBusy answer
                // leaves nothing to clean up.
                if (MaxRequestsReached())
                {
                    Logger.Warn("SampleProcessor MaxRequestsReached!");
                    ReleaseDutAddress(inputBlock, dutMarked);
                    return RequestResult.TooBusy;
                }

                MeasParams measParams;
                // The parameters carry CallBackFunc, which ties the result of this request to
                // CreateArrayValue; a false return is only logged and the request still goes
                // ahead.
                if (!inputBlock.CreateMeasParams(CallBackFunc, out measParams))
                {
                    Logger.Warn("Creating the measurement Parameters failed.");
                }

                // One SignalChannel per configured channel, copied field by field; SensorAngle is
                // narrowed to float for the native struct.
                SignalChannel[] signalChannels = new SignalChannel[inputBlock.ChannelList.Length];
                for (int chIdx = 0; chIdx < inputBlock.ChannelList.Length; chIdx++)
                {
                    SignalChannel signalChannel = new SignalChannel
                    {
                        Smm = inputBlock.ChannelList[chIdx].SmmSlot,
                        ChanNum = inputBlock.ChannelList[chIdx].ChanNum,
                        SensorAngle = (float)inputBlock.ChannelList[chIdx].SensorAngle,
                        ChannelDimension = inputBlock.ChannelList[chIdx].ChannelDimension,
                        SensorType = inputBlock.ChannelList[chIdx].SensorType
                    };

                    signalChannels[chIdx] = signalChannel;
                }

                try
                {
                    // The packed buffer holds the channel structs back to back. For example, with
                    // SignalChannelSize 20 and 3 channels it is 60 bytes, and channel 2 starts at
                    // offset 40.
                    inputBlock.SignalChannelContainer = new byte[SampleProcessorSingleton.SampleProcessor.SignalChannelSize * signalChannels.Length];
                    for (int idx = 0; idx < measParams.Channels; idx++)
                    {
                        // Check .Net marshal code to compare if the struct is passed by value or reference (with [Out], [In] or none)
                        // C++ DLLs assume that .Net is passing object by *VALUE* , not reference. This will crash C++ code!
                        IntPtr pInput = Marshal.AllocHGlobal(SampleProcessorSingleton.SampleProcessor.SignalChannelSize);
                        Marshal.StructureToPtr(signalChannels[idx], pInput, true);
                        // Each struct is laid out in a temporary unmanaged block, copied into its
                        // slot in the byte array at idx × SignalChannelSize, and the block is
                        // freed straight away.
                        Marshal.Copy(pInput, inputBlock.SignalChannelContainer, idx * SampleProcessorSingleton.SampleProcessor.SignalChannelSize, SampleProcessorSingleton.SampleProcessor.SignalChannelSize);
                        Marshal.FreeHGlobal(pInput);
                    }
                    // The packed bytes go into a single unmanaged block whose pointer is kept on
                    // the input block and passed to the native side as measParams.Samples.
                    inputBlock.SignalChannelPointer = Marshal.AllocHGlobal(inputBlock.SignalChannelContainer.Length);
                    Marshal.Copy(inputBlock.SignalChannelContainer, 0, inputBlock.SignalChannelPointer, inputBlock.SignalChannelContainer.Length);
                    measParams.Samples = inputBlock.SignalChannelPointer;

                    Measurements measurementType = GetMeasurementType(inputBlock.ValueType);

                    Logger.DebugFormat("Measurement request parameters: [{0}].", MeasParamsToString(measParams));
                    try
                    {
                        // When the status is not Ok, the failure is delivered as a value: an empty
                        // NumericValue with an error code mapped from the status is queued, so the
                        // input block's ProcessValue still receives a result, the dut mark is
                        // released, and Failed is returned.
                        Status result = RequestMeasurementSAM(measurementType, ref measParams, inputBlock);
                        if (result != Status.Ok) // if new request fails
                        {
                            string s = SampleProcessor.GetErrorString();
                            Logger.ErrorFormat("RequestMeasurementSAM() failed. Status: {0}, Error: {1}.{2}", result, s, DumpString(inputBlock));
                            KMultiArrayValue returnValue = new KMultiArrayValue();

                            returnValue.ErrorCode = GetSampleProcessorErrorErrorCode(result);
                            returnValue.Timestamp = DateTime.UtcNow;
                            returnValue.NumericValue = new double[0];

                            data_queue.Enqueue(new ArrayContainerHelper(inputBlock, returnValue));
                            // The flag is raised after the enqueue, so the consumer thread never
                            // clears it while an item is waiting to be seen.
                            Interlocked.Exchange(ref DataAvailableForProcessing, (long)1);

                            ReleaseDutAddress(inputBlock, dutMarked);
                            return RequestResult.Failed;
                        }

                        UpdateActiveMeasurements();
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Error in SampleManager.Request 2. Exception=", ex);
                    }

                    Logger.Debug("Sample has been successfully requested." + DumpString(inputBlock));
                    return RequestResult.Success;
                }
                finally
                {
                    // CleanUp runs on every exit of this block, whether the request succeeded,
                    // failed, or threw.
                    inputBlock.CleanUp();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error in SampleManager.Request. Exception=", ex);
                ReleaseDutAddress(inputBlock, dutMarked);
                return RequestResult.Failed;
            }
        }

        /// <summary>
        /// No-op unless this request placed the mark; otherwise it removes the IP's entry under the
        /// table lock.
        /// </summary>
        private void ReleaseDutAddress(SampleInputBlock inputBlock, bool dutMarked)
        {
            if (!dutMarked)
                return;
            lock (busyDutAddresses)
            {
                busyDutAddresses.Remove(inputBlock.IPAddress);
            }
        }

        /// <summary>
        /// Counts one more active measurement and picks the log level from the new total: above 150
        /// Error, above 100 Warn, above 80 Info, otherwise Debug. For example, 120 logs a warning
        /// with the recommended figure of 100.
        /// </summary>
        private void UpdateActiveMeasurements()
        {
            ActiveMeasurementsCount++;

            string info = "Recommended amount of parallel measurements: 100. Current amount: {0}";

            if (ActiveMeasurementsCount > 150)
            {
                Logger.ErrorFormat(info, ActiveMeasurementsCount);
                return;
            }
            if (ActiveMeasurementsCount > 100)
            {
                Logger.WarnFormat(info, ActiveMeasurementsCount);
                return;
            }
            if (ActiveMeasurementsCount > 80)
            {
                Logger.InfoFormat(info, ActiveMeasurementsCount);
                return;
            }

            Logger.DebugFormat("Current amount of active measurements: {0}", ActiveMeasurementsCount);
        }

        /// <summary>
        /// Renders the parameters for the debug log. The Samples field is shown as Channels × Lines
        /// instead of the pointer value; for example, 2 channels and 400 lines show 800.
        /// </summary>
        private string MeasParamsToString(MeasParams mp)
        {
            return String.Format(
                "" +
                "Averages={0}; Channels={1}; Detector={2}; MeasurementDimension={3}; FilterLoEdge={4}; FilterUpEdge={5}; Lines={6}; " +
                "Overlap={7}; RetryCount={8}; Samples(ByteArrayLength)={9}; SpanLoEdge={10}; SpanUpEdge={11}; " +
                "Tracking={12}; Trigger.Smm ={13}; Trigger.ChanNum={14}; TriggerDelay={15}; TriggerMulti={16}; " +
                "TriggerDiv={17}; Triggered={18}; Window={19};",
                mp.Averages,
                mp.Channels,
                mp.Detector,
                mp.MeasurementDimension,
                mp.FilterLowerEdge,
                mp.FilterUpperEdge,
                mp.Lines,
                mp.Overlap,
                mp.RetryCount,
                mp.Channels * mp.Lines,
                mp.SpanLowerEdge,
                mp.SpanUpperEdge,
                mp.Tracking,
                mp.Trigger.Smm,
                mp.Trigger.ChanNum,
                mp.TriggerDelay,
                mp.TriggerMultiplier,
                mp.TriggerDivider,
                mp.Triggered,
                mp.Window);
        }

        /// <summary>
        /// Maps the block's value type to the native measurement kind, with several value types
        /// sharing one kind (cpb_6, cpb_23 and cpb_70 all give cpb). Any type not listed, svs among
        /// them, is logged and returned as (Measurements)(-1).
        /// </summary>
        private Measurements GetMeasurementType(EValueType vt)
        {
            switch (vt)
            {
                case EValueType.seg:
                case EValueType.cm:
                    return Measurements.sgmeas;
                case EValueType.as_abs:
                case EValueType.as_trk:
                    return Measurements.afreq;
                case EValueType.bcs:
                    return Measurements.bcs;
                case EValueType.sed:
                    return Measurements.sed;
                case EValueType.cpb_6:
                case EValueType.cpb_23:
                case EValueType.cpb_70:
                    return Measurements.cpb;
                case EValueType.tf_abs:
                case EValueType.tf_trk:
                case EValueType.dut_abs:
                case EValueType.dut_trk:
                    return Measurements.tcdm1;
                case EValueType.vec:
                    return Measurements.vibr;
                case EValueType.bp:
                    return Measurements.bptake;
                case EValueType.rpm:
                    return Measurements.tacho;
                case EValueType.dcgated:
                    return Measurements.dcGated;
                default:
                    Logger.Error("No EValueType for this type: " + vt.ToString());
                    return (Measurements)(-1);
            }
        }

        private SamDataTypes.Types.EDimensions GetDimension(int dim)
        {
            switch (dim)
            {
                case 0: //  Dim_unknown,
                    return SamDataTypes.Types.EDimensions.Dim_g_rms;
                case 2: // Dim_torsional,
                    return SamDataTypes.Types.EDimensions.Dim_Nm;
                case 1: // Dim_axial,
                    return SamDataTypes.Types.EDimensions.Dim_mm;
                default:
                    return SamDataTypes.Types.EDimensions.Dim_unknown;
            }
        }

        /// <summary>
        /// Looks up the Status enum field for the given status by name, reads its
        /// KSampleProcessorErrorAttribue, and parses its ErrorCodeIdentifier as an EErrorCode. A
        /// status without that attribute maps to EErrorCode.SampleProcessorError.
        /// </summary>
        private EErrorCode GetSampleProcessorErrorErrorCode(Status status)
        {
            string statusName = Enum.GetName(typeof(Status), status);

            // Read attribute from Status enum
            var attrib = Attribute.GetCustomAttribute(typeof(Status).GetField(statusName), typeof(KSampleProcessorErrorAttribue)) as KSampleProcessorErrorAttribue;

            if (attrib == null)
            {
                // No attribute of type "KSampleProcessorErrorAttribue" found
                return EErrorCode.SampleProcessorError;
            }

            EErrorCode returnValue;
            Enum.TryParse<EErrorCode>(attrib.ErrorCodeIdentifier, out returnValue);

            return returnValue;
        }

        /// <summary>
        /// Method will not block Input Thread
        /// </summary>
        /// <param name="inputBlock"></param>
        public void CancelRequest(SampleInputBlock inputBlock)
        {
            // Does nothing while inactive. Otherwise it clears a pampered block's busy mark for
            // its IP and cancels the native measurement; any exception is logged, and the caller
            // never sees it.
            Logger.Info(string.Format("CancelRequest has been called. [InputBlockID={0} ; Alias={1} ; ValueType={2}].", inputBlock.ID, inputBlock.Alias, inputBlock.ValueType));
            if (!Active)
            {
                Logger.Debug(string.Format("Failed to cancel requested sample, because SampleManager is not activated! [InputBlockID={0} ; Alias={1} ; ValueType={2}].", inputBlock.ID, inputBlock.Alias, inputBlock.ValueType));
                return;
            }

            // (exclusively) clear the active dut measurement
            if (dutNeedsPampering && inputBlock.DutNeedsPampering)
            {
                lock (busyDutAddresses)
                {
                    if (busyDutAddresses.ContainsKey(inputBlock.IPAddress))
                    {
                        Logger.InfoFormat("CancelRequest(): Dut measurement [IB:{0}, IP:{1}] removed.", inputBlock.ID, inputBlock.IPAddress);
                        busyDutAddresses.Remove(inputBlock.IPAddress);
                    }
                }
            }

            try
            {
                CancelMeasurementSAM(inputBlock);
                Logger.Debug("Remaining requests= " + xRequests.Count.ToString());

            }
            catch (System.Exception ex)
            {
                Logger.Error("Error in CancelRequest", ex);
            }
            finally
            {
                Logger.DebugFormat("Request cancelled! [InputBlockID={0} ; Alias={1} ; ValueType={2}].", inputBlock.ID, inputBlock.Alias, inputBlock.ValueType);
            }
        }

        /// <summary>
        /// Called only for Ok results. It always counts one total request, then counts the category
        /// and ends the duration interval keyed by the block ID that ActivateMeasurementSAM began.
        /// seg, cm, bcs, tf_abs, tf_trk and svs add only to the total; dut_trk, for example, lands
        /// in TRFs.
        /// </summary>
        void IncrementPerformanceCounters(SampleInputBlock inputBlock)
        {
            cmmPerfmon.IncrementBy(CmmMeasurementCounterTypes.TotalRequests, 1);

            switch (inputBlock.ValueType)
            {
                case EValueType.rpm:
                    {
                        cmmPerfmon.IncrementBy(CmmMeasurementCounterTypes.RPMs, 1);
                        cmmPerfmon.EndOperationInterval(inputBlock.ID, CmmDurationCounterTypes.RPMs, 1);
                    }
                    break;
                case EValueType.dcgated:
                    {
                        cmmPerfmon.IncrementBy(CmmMeasurementCounterTypes.Gaps, 1);
                        cmmPerfmon.EndOperationInterval(inputBlock.ID, CmmDurationCounterTypes.Gaps, 1);
                    }
                    break;
                case EValueType.dut_abs:
                case EValueType.dut_trk:
                    {
                        cmmPerfmon.IncrementBy(CmmMeasurementCounterTypes.TRFs, 1);
                        cmmPerfmon.EndOperationInterval(inputBlock.ID, CmmDurationCounterTypes.TRFs, 1);
                    }
                    break;
                case EValueType.bp:
                    {
                         cmmPerfmon.IncrementBy(CmmMeasurementCounterTypes.BPs, 1);
                         cmmPerfmon.EndOperationInterval(inputBlock.ID, CmmDurationCounterTypes.BPs, 1);
                    }
                    break;
                case EValueType.vec:
                    {
                         cmmPerfmon.IncrementBy(CmmMeasurementCounterTypes.Vectors, 1);
                         cmmPerfmon.EndOperationInterval(inputBlock.ID, CmmDurationCounterTypes.Vectors, 1);
                    }
                    break;
                case EValueType.as_abs:
                case EValueType.as_trk:
                case EValueType.sed:
                case EValueType.cpb_6:
                case EValueType.cpb_23:
                case EValueType.cpb_70:
                     {
                         cmmPerfmon.IncrementBy(CmmMeasurementCounterTypes.Spectrums, 1);
                         cmmPerfmon.EndOperationInterval(inputBlock.ID, CmmDurationCounterTypes.Spectrums, 1);
                     }
                     break;
                case EValueType.seg:
                case EValueType.cm:
                case EValueType.bcs:
                case EValueType.tf_abs:
                case EValueType.tf_trk:
                case EValueType.svs:
                    // other type, do nothing
                    break;
            }
        }

        /// <summary>
        /// Under lockObject, looks up the block's measurement id and confirms that id is still in
        /// requests, then asks the native processor to cancel it with the ICOM id of the block's
        /// IP. After that it drops the id from requests and the block from xRequests. An unknown
        /// block, missing id or missing ICOM entry returns early with the entries left as they
        /// were.
        /// </summary>
        public void CancelMeasurementSAM(SampleInputBlock aInputBlock)
        {
            if (Monitor.TryEnter(lockObject, MonitorTimeOut))
            {
                Logger.Info("CancelMeasurementSAM Monitor.TryEnter " + aInputBlock.DumpString() + ", Queue=" + requests.Count.ToString());
            }
            else
            {
                Logger.Error("CancelMeasurementSAM lock error " + aInputBlock.DumpString() + ", Queue=" + requests.Count.ToString());
                return;
            }

            try
            {
                if (!xRequests.ContainsKey(aInputBlock))
                {
                    Logger.Info("CancelMeasurementSAM: Bloc not exists. " + aInputBlock.DumpString());
                    return;
                }

                IntPtr measId = (IntPtr)xRequests[aInputBlock];

                lock (requests.SyncRoot)
                {
                    // requests holds boxed long values, and IndexOf compares with Equals, so the
                    // id must be converted to long; a boxed IntPtr would never match.
                    if (-1 == requests.IndexOf(measId.ToInt64()))
                    {
                        Logger.Error("!!! No measId in requests list found at CancelMeasurementSAM: " + measId.ToString() + " " + aInputBlock.DumpString());
                        return;
                    }
                }

                int icomId;
                if (GetIcomEntry(aInputBlock.IPAddress, out icomId))
                {
                    // The ICOM lookup must still succeed at this point, which is why Deactivate
                    // cancels requests before it deletes the ICOM entries.
                    SampleProcessorSingleton.SampleProcessor.CancelMeasurement(measId, icomId);
                }
                else
                {
                    Logger.ErrorFormat("CancelMeasurementSAM() found no ICOM entry for {0}", aInputBlock.IPAddress);
                    return;
                }

                lock (requests.SyncRoot)
                {
                    if (xRequests.Count != requests.Count)
                    {
                        Logger.ErrorFormat("Error in SP.Cancel. xRequests.Count={0}, requests.Count={1}, {2}", xRequests.Count, requests.Count, aInputBlock.DumpString());
                    }
                    // Remove drops the first element equal to the boxed long; a count mismatch
                    // with xRequests is only logged.
                    requests.Remove(measId.ToInt64());
                    Logger.Debug("Cancel Meas=" + measId.ToInt64().ToString() + ", Queue=" + requests.Count.ToString() + " " + aInputBlock.DumpString());
                }

                lock (xRequests.SyncRoot)
                {
                    xRequests.Remove(aInputBlock);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("CancelMeasurement Meas Error=" + ex.Message + " " + aInputBlock.DumpString());
            }
            finally
            {
                Monitor.Exit(lockObject);
            }

            Logger.Info("Cancel Meas done= " + aInputBlock.DumpString() + ", Queue=" + requests.Count.ToString());
        }

        /// <summary>
        /// Runs under lockObject and returns ForwardFailure on a lock timeout. A block already in
        /// xRequests is only reactivated, with no new native request. Otherwise the measurement id
        /// starts as the block ID and the native call may overwrite it; on Ok, both maps are
        /// updated and the measurement is activated. A native exception leaves the status at
        /// RequestedMeasTypeNotAvail.
        /// </summary>
        public Status RequestMeasurementSAM(Measurements measType, ref MeasParams measParams, SampleInputBlock aInputBlock)
        {
            Status returnValue = Status.RequestedMeasTypeNotAvail;

            if (!Monitor.TryEnter(lockObject, MonitorTimeOut))
            {
                Logger.ErrorFormat("RequestMeasurementSAM(): Lock error for InputBlock {0}", aInputBlock.DumpString());
                return Status.ForwardFailure;
            }

            try
            {
                if (xRequests.ContainsKey(aInputBlock))
                {
                    // already requested (obtained after being bumped and requesting new SmmCmd)
                    ActivateMeasurementSAM(aInputBlock);
                    return Status.Ok;
                }

                int icomId;
                if (!GetIcomEntry(aInputBlock.IPAddress, out icomId))
                {
                    Logger.ErrorFormat("RequestMeasurementSAM() found no ICOM entry for {0}", aInputBlock.IPAddress);
                    return Status.InvalidParameter;
                }

                // The block ID seeds the ref argument; the value left in measId after the call is
                // what gets stored in both maps.
                IntPtr measId = new IntPtr(aInputBlock.ID);
                try
                {
                    returnValue = SampleProcessorSingleton.SampleProcessor.RequestMeasurement(measType, ref measParams, ref measId, icomId);
                }

                catch (Exception ex)
                {
                    Logger.Error(string.Format("RequestMeasurementSAM() failed! [Error = {0}] [InputBlockID={1} ; Alias={2} ; ValueType={3}].", ex.Message, aInputBlock.ID, aInputBlock.Alias, aInputBlock.ValueType));
                }

                if (returnValue == Status.Ok)
                {
                    lock (xRequests.SyncRoot)
                    {
                        // xRequests is filled first and requests second, so their counts match
                        // again once both adds have completed.
                        xRequests.Add(aInputBlock, measId);
                    }
                    if (measId == IntPtr.Zero)
                    {
                        Logger.ErrorFormat("RequestMeasurementSAM(): Invalid meas id from RequestMeasurement! {0}", aInputBlock.DumpString());
                    }

                    lock (requests.SyncRoot)
                    {
                        requests.Add(measId.ToInt64());
                        if (xRequests.Count != requests.Count)
                        {
                            Logger.ErrorFormat("Error in SP.Request. xRequests.Count={0}, requests.Count={1}, {2}", xRequests.Count, requests.Count, aInputBlock.DumpString());
                        }
                    }

                    ActivateMeasurementSAM(aInputBlock);
                    Logger.DebugFormat("RequestMeasurementSAM() done Meas={0}, Count={1}, {2}", measId.ToInt64(), requests.Count, aInputBlock.DumpString());
                }
                else
                {
                    if (returnValue == Status.OutOfMemory)
                    {
                        if (CmmApplication.PerfCountersAreValid)
                        {
                            // The counter value is divided by 1024 twice to give MB; for example,
                            // 1,073,741,824 is logged as 1024.
                            float nowMemoryInUsePrivMB = CmmApplication.MemoryUsagePerfCounter.NextValue() / 1024.0f / 1024.0f;
                            Logger.WarnFormat("RequestMeasurementSAM(): Out of memory, in use={0}", nowMemoryInUsePrivMB);
                        }
                        else
                        {
                            Logger.Warn("RequestMeasurementSAM(): Machine is out of memory!");
                        }
                        // Called for its log line, which records per-core load and measurements
                        // per ICOM at the time memory ran out; its return value is not used.
                        CpuOverloaded();
                    }
                    Logger.Warn("RequestMeasurementSAM(): Result was not OK: " + returnValue.ToString() + " " + aInputBlock.DumpString());
                }
            }
            catch (Exception ex)
            {
                Logger.Error("RequestMeasurementSAM(): Meas Error=" + ex.Message + " " + aInputBlock.DumpString());
            }
            finally
            {
                Monitor.Exit(lockObject);
            }

            return returnValue;
        }

        /// <summary>
        /// Activates the measurement in SAM
        /// </summary>
        /// <param name="aInputBlock">The inputblock corresponding to the measurement to activate</param>
        /// <returns>True, if the inputblock corresponds to a known measurement, false otherwise</returns>
        public bool ActivateMeasurementSAM(SampleInputBlock aInputBlock)
        {
            // Returns false on a lock timeout, when the block has no entry in xRequests, or when
            // its id is missing from requests; an exception is logged and also gives false. Only
            // when the id is known does it begin the perfmon interval and call the native
            // ActivateMeasurement.
            if (Monitor.TryEnter(lockObject, MonitorTimeOut))
            {
                Logger.InfoFormat("ActivateMeasurementSAM() Monitor.TryEnter() succeeded, InputBlock {0}", aInputBlock.ID);
            }
            else
            {
                Logger.ErrorFormat("ActivateMeasurementSAM() lock error, InputBlock {0}. Giving up.", aInputBlock.ID);
                return false;
            }

            IntPtr lMeasId;
            try
            {
                //Second entry means that there had been a new SmmCmd to obtain, even the second time
                if (!xRequests.ContainsKey(aInputBlock)) //Only valid on line entry
                {
                    Logger.Info("ActivateMeasurementSAM() got new InputBlock " + aInputBlock.ID.ToString());
                    return false;
                }

                lMeasId = (IntPtr)xRequests[aInputBlock];
                lock (requests.SyncRoot)
                {
                    if (-1 == requests.IndexOf(lMeasId.ToInt64()))
                    {
                        Logger.Info("No measId in requests list found at ActivateMeasurementSAM: " + lMeasId.ToString());
                        return false;
                    }
                }

                // Begins the interval that IncrementPerformanceCounters ends when this
                // measurement's result comes back Ok.
                CmmPerfmon.BeginOperationInterval(aInputBlock.ID);

                Logger.Info("Calling ActivateMeasurement(ref IntPtr measId) for Id=" + lMeasId.ToInt64().ToString());
                SampleProcessorSingleton.SampleProcessor.ActivateMeasurement(lMeasId);
                Logger.Debug("ActivateMeasurement(ref IntPtr measId) returned for Id" + lMeasId.ToInt64().ToString());

                if (Logger.IsDebugEnabled)
                    Logger.Debug(LogActiveMeasurements());

                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("Exception in ActivateMeasurement(): " + ex.Message, ex);
            }
            finally
            {
                Monitor.Exit(lockObject);
            }

            Logger.Debug("ActivateMeasurementSAM() Measurement not started for InputBlock " + aInputBlock.ID.ToString());
            return false;
        }

        /// <summary>
        /// Under lockObject and xRequests.SyncRoot, repeatedly takes one entry and cancels it. If
        /// cancelling leaves the entry in place, it is dropped from both collections anyway. Each
        /// pass shrinks the table by at least one, so the loop always ends. Nested entries into the
        /// same locks by CancelMeasurementSAM succeed because Monitor is reentrant.
        /// </summary>
        public void RemoveAllRequests()
        {

            if (Monitor.TryEnter(lockObject, MonitorTimeOut))
            {
                Logger.Info("RemoveAllRequests() Monitor.TryEnter() succeeded");
            }
            else
            {
                Logger.Error("RemoveAllRequests() lock error. Giving up.");
                return;
            }

            try
            {
                lock (xRequests.SyncRoot)
                {
                    while (xRequests.Count > 0)
                    {
                        // A fresh enumerator is created on every pass, because the cancel in the
                        // previous pass changed the Hashtable and an older enumerator would throw.
                        IDictionaryEnumerator myEnumerator = xRequests.GetEnumerator();
                        if (myEnumerator.MoveNext())
                        {
                            SampleInputBlock inputBlock = (SampleInputBlock)myEnumerator.Key;
                            try
                            {
                                if (!xRequests.ContainsKey(inputBlock)) // safety check - should disappear with .Net 3.5
                                {
                                    Logger.InfoFormat("RemoveAllRequests: InputBlock {0} in xRequests has disappeared.", inputBlock.ID);
                                }
                                CancelMeasurementSAM(inputBlock);
                            }
                            catch (Exception ex)
                            {
                                Logger.Error(string.Format("Failed to cancel for InputBlock {0}.", inputBlock.ID), ex);
                            }
                            if (xRequests.ContainsKey(inputBlock))
                            {
                                Logger.ErrorFormat("RemoveAllRequests: InputBlock {0} could not be cancelled, entry dropped.", inputBlock.ID);
                                lock (requests.SyncRoot)
                                {
                                    // The id is removed from requests before the table entry is
                                    // deleted, because it is read from that entry.
                                    requests.Remove(((IntPtr)xRequests[inputBlock]).ToInt64());
                                }
                                xRequests.Remove(inputBlock);
                            }
                        }
                    }

                    if (xRequests.Count != 0)
                    {
                        Logger.Error("RemoveAllRequests: New requests were added! Now " + xRequests.Count.ToString());
                        xRequests.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Exception in RemoveAllRequests():" + ex.Message, ex);
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
        }

        /// <summary>
        /// A debug function to log measurement usage per ICOM
        /// </summary>
        /// <returns>A string containing measurements per ICOM</returns>
        public string LogActiveMeasurements()
        {
            // Counts entries in xRequests per IP address. For example, two blocks on address A and
            // one on B give "Measurements per CI: CI[A] - 2, CI[B] - 1, ", in Hashtable order.
            // With no entries only the prefix is returned; on a lock timeout, an empty string.
            String stmp = "";

            // Somtimes we are locking overall system if we are lock at beginning
            if (!Monitor.TryEnter(lockObject, MonitorTimeOut))
            {
                // Block locked, give a warning to log file. This routine is just info for logging not important
                // for operation
                Logger.Warn("LogActiveMeasurements() lock error. Giving up.");
                return stmp;
            }

            try
            {
                lock (xRequests.SyncRoot)
                {
                    IDictionaryEnumerator Enumerator = xRequests.GetEnumerator();
                    Hashtable tmpIcomUsage = new Hashtable();

                    while (Enumerator.MoveNext())
                    {
                        SampleInputBlock sib = (SampleInputBlock)Enumerator.Key;
                        if (!tmpIcomUsage.ContainsKey(sib.IPAddress))
                        {
                            tmpIcomUsage.Add(sib.IPAddress, 0);
                        }
                        int usage = (int)tmpIcomUsage[sib.IPAddress];
                        usage++;
                        tmpIcomUsage[sib.IPAddress] = usage;
                    }
                    IDictionaryEnumerator tmpIcomUsageEnumerator = tmpIcomUsage.GetEnumerator();

                    stmp = "Measurements per CI: ";
                    while (tmpIcomUsageEnumerator.MoveNext())
                    {
                        stmp += String.Format("CI[{0}] - {1}, ", tmpIcomUsageEnumerator.Key, tmpIcomUsageEnumerator.Value);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Warn("Exception in LogActiveMeasurements: ", ex);
            }
            finally
            {
                Monitor.Exit(lockObject);
            }

            return stmp;
        }

        /// <summary>
        /// Linear search of xRequests values for the id under its SyncRoot, so the cost grows with
        /// the number of measurements. Returns null when no block holds that id, for example after
        /// it was cancelled.
        /// </summary>
        private SampleInputBlock GetInputBlock(IntPtr measId)
        {
            lock (xRequests.SyncRoot)
            {
                SampleInputBlock inputBlock = null;
                try
                {
                    // Hashtable returns entries in a semi-random order
                    IDictionaryEnumerator myEnumerator = xRequests.GetEnumerator();
                    while (myEnumerator.MoveNext())
                    {
                        // Check if the Entry value (objMeasId) equals to measId whit is the Argument
                        if ((IntPtr)myEnumerator.Value == measId)
                        {
                            inputBlock = (SampleInputBlock)myEnumerator.Key;

                            // Found in List
                            return inputBlock;
                        }
                    }

                }
                catch (Exception ex)
                {
                    Logger.Error("GetInputBlock Meas Error=" + ex.Message, ex);
                }

                return inputBlock;
            }
        }


        /// <summary>
        /// Callback firering function for NEW samples, until called by SampleProcessor.dll,
        /// </summary>
        private void CreateArrayValue(IntPtr measId, Status samStatus, SamResult samResult)
        {
            // Runs on the native processor's callback thread once per finished measurement. It
            // frees an active slot, drops the result while inactive or when the id has no block,
            // and releases the dut mark. It then queues either an error value (empty data, error
            // code from the status) or the converted channel data for the consumer thread.
            ActiveMeasurementsCount--; // callback tells SP a spot is free
            if (ActiveMeasurementsCount < 0)
            {
                ActiveMeasurementsCount = 0;
                Logger.Debug("ActiveMeasurementsCount was smaller then 0 -> reseting to 0");
            }

            // The slot count is lowered before this check, so results that arrive after
            // deactivation still reduce it.
            if (!Active)
            {
                Logger.Debug("SampleProcessor Callback called, but SampleManager is not active.");
                return;
            }
            Logger.DebugFormat("SampleProcessor Callback called. Status = {0}.", samStatus);

            // expensive call -> only if Status is not Ok
            string errorMessage = "";
            // The error text is fetched only for failed statuses, because that call is costly.
            if (samStatus != Status.Ok)
                errorMessage = SampleProcessor.GetErrorString();

            SampleInputBlock inputBlock = null;
            try
            {
                inputBlock = GetInputBlock(measId);
                if (inputBlock == null)
                {
                    return;
                }

                // release the dut 
                if (dutNeedsPampering && inputBlock.DutNeedsPampering)
                {
                    lock (busyDutAddresses)
                    {
                        if (busyDutAddresses.ContainsKey(inputBlock.IPAddress))
                        {
                            Logger.DebugFormat("CreateArrayValue(): Dut measurement [IB:{0}, IP:{1}] finished.", inputBlock.ID, inputBlock.IPAddress);
                            busyDutAddresses.Remove(inputBlock.IPAddress);
                        }
                    }
                }

                // handle returned values
                KMultiArrayValue returnValue = new KMultiArrayValue();
                if (samStatus != Status.Ok) // no valid measurement, but create proper error value before delivery
                {
                    returnValue.ErrorCode = GetSampleProcessorErrorErrorCode(samStatus);
                    // A timestamp from the native result is used only when
                    // CmmApplication.SoEActive is set and a result object exists; otherwise the
                    // current time is used.
                    if (CmmApplication.SoEActive && samResult != null)
                    {
                        bool wasInvalid;
                        returnValue.Timestamp = KTimestamp.FromSamLong(samResult.TimeStamp, out wasInvalid);
                        returnValue.Timestamp.CorrectTimestamp();
                    }
                    else
                        returnValue.Timestamp = KTimestamp.UtcNow;
                    returnValue.NumericValue = new double[0];

                    // Logs an error only when the error code changes from the block's previous
                    // one, so a repeating failure is logged once until a different code or a valid
                    // result resets LastErrorCode.
                    if (inputBlock.LastErrorCode != returnValue.ErrorCode)
                    {
                        inputBlock.LastErrorCode = returnValue.ErrorCode;
                        Logger.ErrorFormat("CreateArrayValue(): Completion Status is not ok! [Status = {0} ErrorMessage = {1} ; Length:{2} ; Timestamp:{3} ; Channels:{4}] ; [InputBlockID={5} ; Alias={6} ; ValueType={7}; Timestamp={8}].", samStatus, errorMessage, samResult != null ? samResult.Length : 0, samResult != null ? samResult.TimeStamp : 0, samResult != null ? samResult.Channels : 0, inputBlock.ID, inputBlock.Alias, inputBlock.ValueType, returnValue.Timestamp);
                    }

                    data_queue.Enqueue(new ArrayContainerHelper(inputBlock, returnValue));
                    Interlocked.Exchange(ref DataAvailableForProcessing, (long)1);
                    return;
                }
                // Only Ok results reach the perfmon counters, so a failed measurement leaves its
                // duration interval open.
                IncrementPerformanceCounters(inputBlock);

                try
                {
                    Logger.DebugFormat("CreateArrayValue(): Result [Type:{0} ; Alias:{1} ; Length:{2} ; Timestamp:{3} ; Channels:{4}]", inputBlock.ValueType, inputBlock.Alias, samResult.Length, samResult.TimeStamp, samResult.Channels);

                    if (CmmApplication.SoEActive)
                    {
                        bool wasInvalid;
                        returnValue.Timestamp = KTimestamp.FromSamLong(samResult.TimeStamp, out wasInvalid);
                        returnValue.Timestamp.CorrectTimestamp();
                    }
                    else
                        returnValue.Timestamp = DateTime.UtcNow;
                    // NumericValue has room for one channel's samples; it is filled from channel 0
                    // after all channels are read.
                    returnValue.NumericValue = new double[samResult.Length];
                    returnValue.Dimension = inputBlock.ValueParameter.MeasurementDimension;
                    returnValue.ErrorCode = EErrorCode.Valid;
                    inputBlock.LastErrorCode = returnValue.ErrorCode;

                    Logger.DebugFormat("CreateArrayValue(): Result [Type:{0} ; Alias:{1} ; Pointer1:{2}]", inputBlock.ValueType, inputBlock.Alias, samResult.Data.ToInt64());

                    // Data holds the channels back to back, each Length floats, and the pointer
                    // advances by 4 × Length bytes per channel. For example, with Length 512 the
                    // second channel starts 2,048 bytes after Data.
                    IntPtr tmpPtr = samResult.Data;
                    IntPtr tmpDimPtr = samResult.Dimension;
                    int samResultLength = samResult.Length;
                    for (int idx = 0; idx < samResult.Channels; idx++) // SAM gives one channel only for internal use, but other channels may be certified
                    {
                        Logger.DebugFormat("CreateArrayValue(): Result [Type:{0} ; Alias:{1} ; Pointer{2}:{3}].", inputBlock.ValueType, inputBlock.Alias, idx, tmpPtr);

                        float[] data1 = new float[samResultLength];
                        Marshal.Copy(tmpPtr, data1, 0, samResultLength);

                        tmpPtr = tmpPtr + Marshal.SizeOf(typeof(float)) * samResultLength;

                        // The float samples are widened to double, one new array per channel,
                        // before being added to ChannelData.
                        double[] data = data1.Select(p => (double)p).ToArray();
                        returnValue.ChannelData.Add(data);

                        int[] tmpDim = new int[1];
                        Marshal.Copy(tmpDimPtr, tmpDim, 0, 1);
                        returnValue.ChannelDimensions.Add((SamDataTypes.Types.EDimensions)tmpDim[0]);
                    }
                    returnValue.ChannelData[0].CopyTo(returnValue.NumericValue, 0);
                }
                catch (Exception ex)
                {
                    Logger.Error("Exception in CreateArrayValue()", ex);
                    // Rethrown so the outer handler logs it again with the block's ID, alias and
                    // value type; nothing is queued for this result.
                    throw;
                }

                // seg values also carry the configured sensor angles and the pole angles from the
                // block's KSegValueParameter.
                if (inputBlock.ValueType == EValueType.seg)
                {
                    returnValue.SensorAngles = inputBlock.ChannelList.Select(x => x.SensorAngle).ToArray();
                    KSegValueParameter segValueParameters = inputBlock.ValueParameter as KSegValueParameter;
                    returnValue.PoleAngles = segValueParameters.PoleAngles();
                }

                // forward through value conversion to values (postprocessing)
                KArrayValue convertedReturnValue;
                // seg results are delivered as the multi-channel value itself; other types become
                // a single array for one channel and a dual array otherwise.
                if (inputBlock.ValueType == EValueType.seg)
                {
                    convertedReturnValue = returnValue;
                }
                else if (samResult.Channels == 1)
                    convertedReturnValue = returnValue.ToArrayValue();
                else
                    convertedReturnValue = returnValue.ToDualArrayValue();

                // The flag is raised after the enqueue so the consumer loop picks up the new item.
                data_queue.Enqueue(new ArrayContainerHelper(inputBlock, convertedReturnValue));
                Interlocked.Exchange(ref DataAvailableForProcessing, (long)1);
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("CreateArrayValue(): Conversion of SampleProcessor result failed. [InputBlockID={0} ; Alias={1} ; ValueType={2}].", inputBlock.ID, inputBlock.Alias, inputBlock.ValueType), ex);
            }
            finally
            {
                Logger.Debug("Monitor.Exit(xRequests) in CreateArrayValue()");
            }
        }

        /// <summary>
        /// Body of the queue thread, looping while Active. It polls the flag every millisecond,
        /// drains the whole queue when the flag is set, and then resets the flag. Each failing item
        /// is logged and skipped, so one bad value does not stop the values behind it.
        /// </summary>
        private void ProcessQueueData()
        {
            while (Active)
            {

                if (Interlocked.Read(ref DataAvailableForProcessing) < 1)
                {
                    Thread.Sleep(1);
                    continue;
                }
                while (data_queue.Count > 0)
                {
                    try
                    {
                        ArrayContainerHelper arrayContainerHelper = null;
                        if (data_queue.Count > 0)
                        {
                            arrayContainerHelper = data_queue.Dequeue();
                            if (arrayContainerHelper == null)
                            {
                                Logger.Fatal("Error in Queue. Null pointer.");
                            }
                        }

                        if (arrayContainerHelper != null)
                        {
                            ProcessArrayValue(arrayContainerHelper.SampleInputBlock, arrayContainerHelper.ArrayValue);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Fatal("Error in Queue thread: ", ex);
                    }

                    Logger.Debug("Process Queue Data" + data_queue.Count.ToString());
                }
                Interlocked.Exchange(ref DataAvailableForProcessing, (long)0);

            }
        }

        /// <summary>
        /// Runs the block's ProcessValue on the queue thread and logs any exception as Fatal
        /// without rethrowing it.
        /// </summary>
        private void ProcessArrayValue(SampleInputBlock inputBlock, KArrayValue arrayValue)
        {
            try
            {
                inputBlock.ProcessValue(arrayValue);
            }
            catch (Exception ex)
            {
                Logger.Fatal("Exception in ProcessArrayValue(): ", ex);
            }
        }
        #region ILoggable -----------------------------------------------------
        [System.Xml.Serialization.XmlIgnore]
        public KLogger Logger
        {
            // The setter replaces null with KLogger.DefaultLogger, so Logger is never null.
            get { return _Logger; }
            private set
            {
                _Logger = value ?? KLogger.DefaultLogger;
            }
        }
        private KLogger _Logger = KLogger.DefaultLogger;

        [System.Xml.Serialization.XmlIgnore]
        public ILoggable Owner { get; private set; }

        /// <summary>
        /// Fixed prefix and index that identify this manager's log lines.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public virtual string LoggerPrefix { get { return "SAM"; } }

        [System.Xml.Serialization.XmlIgnore]
        public virtual int LoggerIndex { get { return -1; } }

        /// <summary>
        /// Returns true at once if already configured. Otherwise it sets the owner and logger
        /// first, so later messages use this instance's logger. Under SamLockObject it clears
        /// request and ICOM maps, initializes the native processor once, and sets Configured only
        /// when that returns Ok. A lock timeout, a non-Ok status or an exception returns false.
        /// </summary>
        public bool Configure(ILoggable owner)
        {
            if (Configured)
            {
                Logger.Info("Duplicate call to Configure(). Successfully ignored.");
                return true;
            }

            Owner = owner;
            Logger = KLogger.GetLogger(this);
            Logger.Debug("Configure() called.");

            if (!Monitor.TryEnter(SamLockObject, MonitorTimeOut))
            {
                Logger.Fatal("Configure(): Lock error. Giving up.");
                return false;
            }
            try
            {
                lock (xRequests.SyncRoot)
                    xRequests.Clear();
                IcomAddresses.Clear();
                Status status = SampleProcessorSingleton.SampleProcessor.InitSampleProcessorOnce();
                if (status != Status.Ok)
                {
                    Logger.ErrorFormat("Configure() failed to initialize SampleProcessor. Status: {0}.", status);
                    return false;
                }


                // Decides once, at configuration, whether pampered dut requests are limited to one
                // per IP address.
                dutNeedsPampering = CmmApplication.IsWindowsServer2008;

                Configured = true;

                Logger.DebugFormat("Successfully configured");
                return true;
            }
            catch (Exception ex)
            {
                Configured = false;
                Logger.Fatal("Configure() failed.", ex);
                return false;
            }
            finally
            {
                Monitor.Exit(SamLockObject);
            }
        }

        /// <summary>
        /// Requires Configure first and ignores a second call while active. It starts the monitor
        /// and queue threads only when their fields are null, which is the state Deactivate leaves
        /// them in. It then clears leftover request entries and dut marks under SamLockObject.
        /// </summary>
        public bool Activate()
        {
            if (!Configured)
            {
                Logger.Error("Activate() called, but block is not configured.");
                return false;
            }

            if (Active)
            {
                Logger.Warn("Duplicate call to Activate(). Successfully ignored.");
                return true;
            }
            Logger.Debug("Activate() called.");

            // Must be set before the threads start, because both thread loops end at once when
            // Active is false.
            Active = true;


            // Locking the instance keeps two Activate calls from each creating a thread into the
            // same field.
            Monitor.Enter(this);
            try
            {
                if (null == cpuCheckThread)
                {
                    cpuCheckThread = new Thread(MeasureCPU) { Name = "ChkCPULoad" };
                    // Above-normal priority keeps load sampling running when the process is busy,
                    // which is exactly when CpuOverloaded needs current figures.
                    cpuCheckThread.Priority = System.Threading.ThreadPriority.AboveNormal;
                    cpuCheckThread.Start();
                }

                if (null == queueThread)
                {
                    queueThread = new Thread(ProcessQueueData) { Name = "QuSmplProc" };
                    // Values queued before this activation are discarded so the new consumer
                    // starts empty.
                    data_queue.Clear();
                    queueThread.Start();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Activate(): Exception while configuring performance counters: ", ex);
            }
            finally
            {
                Monitor.Exit(this);
            }

            if (!Monitor.TryEnter(SamLockObject, MonitorTimeOut))
            {
                Logger.Fatal("Activate(): Lock error. Giving up.");
                return false;
            }
            try
            {
                // this could be a reactivation; clear the queue.
                lock (xRequests.SyncRoot)
                    xRequests.Clear();

                if (dutNeedsPampering)
                {
                    // make sure we're not busy anymore
                    busyDutAddresses.Clear();
                }

                Active = true;
                Logger.DebugFormat("Activate() was successful.");
                return true;
            }
            catch (Exception ex)
            {
                Active = false;
                Logger.Fatal("Activate(): Exception while clearing SampleProcessor request list: ", ex);

                return false;
            }
            finally
            {
                Monitor.Exit(SamLockObject);
            }
        }

        /// <summary>
        /// Requires Active and SamLockObject. It clears Active so callbacks drop results and both
        /// thread loops stop, cancels every request, deletes all ICOM entries and exits the native
        /// processor. Afterwards it waits briefly for each thread (100 ms and 500 ms) and nulls the
        /// fields so the next Activate starts new threads; Join does not stop a thread that
        /// outlasts its wait.
        /// </summary>
        public void Deactivate()
        {
            Logger.Debug("Deactivate() called.");
            if (!Active)
            {
                Logger.Error("Deactivate(): Not active.");
                return;
            }

            if (!Monitor.TryEnter(SamLockObject, MonitorTimeOut))
            {
                Logger.Fatal("Deactivate(): Lock error. Giving up.");
                return;
            }
            Active = false; // to block the callbacks data until nothing more is requested

            try
            {
                // cancel all requests and delete CI entries
                RemoveAllRequests();
                Logger.Debug("Deactivate(): All Requests removed.");

                RemoveAllICOMAddresses();
                Logger.Debug("Deactivate(): All ICOMs removed.");

                Logger.Debug("Deactivate(): Before ExitSampleProcessor()");
                SampleProcessorSingleton.SampleProcessor.ExitSampleProcessor();
                Logger.Debug("Deactivate(): After ExitSampleProcessor()");


                if (dutNeedsPampering)
                {
                    // make sure we're not busy anymore
                    busyDutAddresses.Clear();
                }
            }
            catch (Exception ex)
            {
                Logger.Fatal("Deactivate(): Exception while clearing SampleProcessor", ex);
            }
            finally
            {
                Logger.Debug("Deactivate(): Exit Monitor.");
                Monitor.Exit(SamLockObject);
            }

            try
            {
                if (cpuCheckThread != null)
                    cpuCheckThread.Join(100);

                cpuCheckThread = null;

                // Pending values are dropped before waiting for the consumer thread.
                data_queue.Clear();
                if (queueThread != null)
                    queueThread.Join(500);

                queueThread = null;
            }
            catch (Exception ex)
            {
                Logger.Fatal("Deactivate(): Exception while collecting threads: ", ex);
            }
        }


        /// <summary>
        /// Read by CreateIcomEntry for each new ICOM entry; changing it does not affect entries
        /// already registered.
        /// </summary>
        public bool SamPacketQueueEnabled {get; set;}
        /// <summary>
        /// Asks the native processor to delete each ICOM id; a failed delete is logged and the rest
        /// are still attempted. The map is then cleared in all cases.
        /// </summary>
        private void RemoveAllICOMAddresses()
        {
            if (IcomAddresses.Count > 0)
            {
                foreach (var entry in IcomAddresses)
                {
                    try
                    {
                        SampleProcessorSingleton.SampleProcessor.DeleteCI_Based_sp(entry.Value);

                    }
                    catch (System.Exception ex)
                    {
                        Logger.Warn("Failed to delete ICOM. ICOM IP address = " + entry.Key + ".", ex);
                    }
                }
            }
            IcomAddresses.Clear();

        }
        #endregion ------------------------------------------------------------
    }
}
