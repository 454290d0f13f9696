/*
 * Subscribes to one device's primary-data measurements through the sample processor and feeds each
 * packet into the scalar and discrete input blocks mapped to its channels. Configure maps input
 * blocks into fixed arrays by PacketPosition; Activate starts a queue thread and registers
 * EnqueueSampleProcessorData as callback. The callback only copies packets into a queue and sets
 * processPrimary; the queue thread drains the queue and calls CreateValue on mapped blocks. The
 * SMM and VIM classes differ in packet type, channel layout, overflow handling and VIM status
 * checks. After 30 silent seconds while active, blocks get communication failures and the
 * subscription is renewed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using System.Threading;
using NorsaVex.CMM.Common;
using NorsaVex.CMM.Input.CmmInputBlock;
using NorsaVex.CMM.Values;
using NorsaVex.CMM.SamDataTypes;
using NorsaVex.CMM.SamWrapper;
using NorsaVex.CMM.Input.Devices;
using NorsaVex.CMM.Input.Samples;

namespace NorsaVex.CMM.Input.Devices
{
  /// <summary>
  /// Derived classes supply the callback body and the queue-thread loop; this class owns
  /// configuration, subscription and shutdown.
  /// </summary>
  public abstract class FastPrimaryBase : CmmBaseBlock
  {
    /// <summary>
    /// Queue length above which the SMM variant clears its queue and the VIM variant drops arriving
    /// packets.
    /// </summary>
    protected static readonly int MAX_Queue_Count = 20000;
    /// <summary>
    /// These sizes fix the length of ScalarList and AlarmList and so bound the PacketPosition
    /// values Configure accepts.
    /// </summary>
    protected static readonly int MAX_ScalarData = 90;
    protected static readonly int MAX_AlarmData = 200;

    /// <summary>
    /// Held in a field, which keeps the delegate passed in MeasParams reachable while this object
    /// lives.
    /// </summary>
    protected SamCallback CallBackFunc;
    protected KSampleManager SampleManager;
    /// <summary>
    /// Identifier computed in Activate, passed to RequestMeasurement and later to
    /// CancelMeasurement.
    /// </summary>
    protected IntPtr SamMeasId;
    protected Thread QueueThread;
    protected int SMMSlot;
    protected bool QueueThreadIsActive;
    /// <summary>
    /// Handshake between threads: the callback sets it to 1 after enqueuing, the queue thread
    /// resets it to 0 after draining, and Close sets it to 1 so the loop skips its sleep and sees
    /// the stop request; every access goes through Interlocked.
    /// </summary>
    protected long processPrimary;
    /// <summary>
    /// Refreshed by the queue thread on each pass that gets past the idle wait; 30 seconds of
    /// idling since the last refresh triggers the receiver-hang handling.
    /// </summary>
    protected DateTime TimeOfLastPrimaryContact;

    /// <summary>
    /// Indexed by PacketPosition; null entries are channels without an input block and are skipped.
    /// </summary>
    protected readonly CmmInputBlock.DiscreteInputBlock[] AlarmList = new CmmInputBlock.DiscreteInputBlock[MAX_AlarmData];
    protected readonly CmmInputBlock.ScalarInputBlock[] ScalarList = new CmmInputBlock.ScalarInputBlock[MAX_ScalarData];

    // Properties --------------------------------------------------------------
    public List<CmmInputBlock.BaseInputBlock> InputBlocks { get; set; }

    //--------------------------------------------------------------------------
    protected string IPAddress = "";

    // following properties are used in vim
    public int NTPStatusPosition = -1;
    public int SetupVersion = -1;
    public int SetupVersionPosition = -1;        // Value Position in Primary Packet, -1 if not applicable
    protected bool SetupVersionIsCorrect = true; // true if device is configured for intended VIM (false e.g. if it happens to listen on wrong multicast address)

    [XmlIgnore]
    public override string LoggerPrefix { get { return "FSx"; } }

    //**************
    // constructor 
    protected FastPrimaryBase()
    {
      InputBlocks = new List<CmmInputBlock.BaseInputBlock>();
    }
    //*************
    // configure
    public override bool Configure(ILoggable owner)
    {
      // The overload without address and slot cannot configure this block; only the four-argument
      // Configure can.
      Logger.Fatal("This method must not be called...");
      return false;
    }

    /// <summary>
    /// Validation failures clear Configured and return false; on success the result is the
    /// Configured state left by the base configuration.
    /// </summary>
    public bool Configure(ILoggable owner, string iPAddress, int smmSlot, bool isVim)
    {
      if (!base.Configure(owner))
      {
        return false;
      }
      // The slot is one-based; Activate turns it into a zero-based channel as SMMSlot - 1.
      if (smmSlot < 1)
      {
        Logger.ErrorFormat("FastPrimaryBase::Configure() Error: SMM Slot No. invalid: {0}", smmSlot);
        Configured = false;
        return false;
      }
      if (string.IsNullOrEmpty(iPAddress))
      {
        Logger.Error("FastPrimaryBase::Configure() Error: IP Address is empty.");
        Configured = false;
        return Configured;
      }

      IPAddress = iPAddress;
      SMMSlot = smmSlot;

      // set callback from sample processor, Primary SM and VIM the same
      CallBackFunc = EnqueueSampleProcessorData;

      // The ICOM entry created here is looked up again by address in Activate and Deactivate.
      SampleManager = KSampleManager.Instance;
      SampleManager.CreateIcomEntry(IPAddress, isVim);

      // associate scalar input blocks to scalar list
      for (int i = 0; i < InputBlocks.Count; i++)
      {
        // Blocks are placed by PacketPosition; a position outside the array throws
        // ArgumentException instead of returning false, and a later block with the same position
        // replaces an earlier one.
        if (InputBlocks[i] is CmmInputBlock.ScalarInputBlock)
        {
          CmmInputBlock.ScalarInputBlock blk = (CmmInputBlock.ScalarInputBlock)InputBlocks[i];
          int pos = blk.PacketPosition;
          if ((pos < 0) || (pos >= ScalarList.Length))
          {
            throw new ArgumentException(string.Format("PacketPosition {1} in InputBlock {0} out of range", blk.ID, pos));
          }
          ScalarList[pos] = blk;
        }
        else if (InputBlocks[i] is CmmInputBlock.DiscreteInputBlock)
        {
          CmmInputBlock.DiscreteInputBlock blk = (CmmInputBlock.DiscreteInputBlock)InputBlocks[i];
          int pos = blk.PacketPosition;
          if ((pos < 0) || (pos >= AlarmList.Length))
          {
            throw new ArgumentException(string.Format("PacketPosition {1} in InputBlock {0} out of range", blk.ID, pos));
          }
          AlarmList[pos] = blk;
        }
      }
      return Configured;
    }

    public override bool Activate(KTimestamp activateTime)
    {
      // After base activation, Active is forced back to false so the parameterless Activate does
      // not return early and really subscribes; the result is true even if that subscription
      // fails.
      if (!base.Activate(activateTime))
      {
        return false;
      }
      // this device is connected to, so is not available
      Active = false;
      // activate
      Activate();
      return true;
    }

    public void Activate()
    {
      // Guards against subscribing twice; the hang handling calls Deactivate first so this check
      // lets the resubscription through.
      if (Active)
      {
        return;
      }
      Logger.InfoFormat("FastPrimaryBase::Activate(): Activating Input[{0}]", IPAddress);

      // Zero-based SMM channel, e.g. slot 1 becomes channel 0.
      int chanNo = SMMSlot - 1;
      int icomId;

      // start the queue processing thread
      if (QueueThread == null)
      {
        // Only one queue thread is ever created per object; a resubscription after a hang reuses
        // it, which matters because the hang handling runs on that very thread.
        QueueThread = new Thread(ProcessQueueData) { Name = "QuFastScal" };
        QueueThread.Priority = ThreadPriority.Highest;
        QueueThreadIsActive = true;
        QueueThread.Start();
      }

      // now set up the callback
      SamMeasId = IntPtr.Zero;
      MeasParams measParams = new MeasParams();
      // define channels
      SignalChannel[] aSignalChannel = new SignalChannel[1];
      // A single SignalChannel with ChanNum 0 on the computed SMM channel is requested.
      aSignalChannel[0].ChanNum = 0;
      aSignalChannel[0].Smm = chanNo;
      // copy to marshallable structure
      measParams.Callback = CallBackFunc;
      measParams.RetryCount = 10;
      measParams.Averages = 1;
      measParams.Lines = 100;
      measParams.SpanUpperEdge = 10;
      measParams.Channels = 1;
      measParams.MeasurementDimension = SamDimensions.Samples;
      // marshall channels into byte vector, which is then marshalled into pointer...
      byte[] copyArray = new byte[SampleProcessorSingleton.SampleProcessor.SignalChannelSize * aSignalChannel.Length];
      // Each SignalChannel is marshalled through a temporary unmanaged buffer into copyArray at
      // offset i * SignalChannelSize, and the byte array is then copied into one unmanaged block
      // referenced by measParams.Samples.
      for (int i = 0; i < measParams.Channels; i++)
      {
        IntPtr dest = Marshal.AllocHGlobal((int)SampleProcessorSingleton.SampleProcessor.SignalChannelSize);
        Marshal.StructureToPtr(aSignalChannel[i], dest, true);
        Marshal.Copy(dest, copyArray, (int)((uint)i * SampleProcessorSingleton.SampleProcessor.SignalChannelSize), (int)SampleProcessorSingleton.SampleProcessor.SignalChannelSize);
        // free unmanaged memory
        Marshal.FreeHGlobal(dest);
      }
      IntPtr samples = (IntPtr)0;
      // The finally block frees that block after the request, also when no ICOM entry is found and
      // the method returns early with Active still false.
      try
      {
        // create unmanaged memory
        samples = Marshal.AllocHGlobal(copyArray.Length);
        Marshal.Copy(copyArray, 0, samples, copyArray.Length);
        measParams.Samples = samples;

        // get the icom entry for the IP address
        if (!SampleManager.GetIcomEntry(IPAddress, out icomId))
        {
          Logger.ErrorFormat("RequestMeasurement() found no ICOM entry for {0}", IPAddress);
          return;
        }

        //  now request the measurement
        Measurements measType = Measurements.Primaries;

        
        // this allows many subscriptions from same SM channel!
        SamMeasId = new IntPtr(Int32.MaxValue - (int)(4 * icomId + chanNo));
        // The ID set just above is Int32.MaxValue - (4 * icomId + chanNo); e.g. icomId 2 and slot
        // 3 (channel 2) give Int32.MaxValue - 10, distinct for each ICOM and channel pair while
        // the channel stays below 4. The returned Status is only logged and Active becomes true
        // whatever it is.
        Status ret = SampleProcessorSingleton.SampleProcessor.RequestMeasurement(measType, ref measParams, ref SamMeasId, icomId);
        Logger.InfoFormat("Subscribe to device[{0} - {1}] = {2}", IPAddress, SMMSlot, ret);

        var statisticsActive = MeasurementStatisticsCollector.StatisticsActive;

        Active = true;

      }
      finally
      {
        // free unmanaged memory
        Marshal.FreeHGlobal(samples);
      }
    }

    public void Deactivate()
    {
      if (!Active)
      {
        return;
      }
      Logger.InfoFormat("FastPrimaryBase::Deactivate(): Deactivating Input[{0}]", IPAddress);
      // Active is cleared before cancelling so the callback starts discarding packets at once; a
      // missing ICOM entry or an exception still leaves the block inactive.
      Active = false;
      try
      {
        int icomId;
        if (!SampleManager.GetIcomEntry(IPAddress, out icomId))
        {
          return;
        }
        SampleProcessorSingleton.SampleProcessor.CancelMeasurement(SamMeasId, icomId);
      }
      catch (Exception ex)
      {
        Logger.Warn("CmmFastPrimaryBase::Deactivate() exception: ", ex);
      }
    }

    //*****************************************************
    public void Close()
    {
      if (QueueThread != null)
      {
        QueueThreadIsActive = false;
        // Setting processPrimary lets the loop skip its 1 ms sleep and reach the
        // QueueThreadIsActive check; a thread still running after one second is aborted.
        Interlocked.Exchange(ref processPrimary, 1);
        if (!QueueThread.Join(1000))
        {
          Logger.Warn("QueueThread didn't stop after 1 sec");
          QueueThread.Abort();
        }
      }
    }

    //**********************************
    public static EErrorCode ErrorCodeFromHowMuch(UInt16 qual)
    {
      // Checked in this order: exactly 0x01 is good, then bit 15 gives sensor failure, then bit 7
      // uncertain, anything else bad; e.g. 0x8080 yields sensor failure because bit 15 is tested
      // first, and 0x0081 yields uncertain.
      if (qual == 0x01) return EErrorCode.OPCGood;
      if ((qual & 0x8000) != 0) return EErrorCode.OPCSensorFailure;
      if ((qual & 0x0080) != 0) return EErrorCode.OPCUncertain;
      return EErrorCode.OPCBad;
    }
    //**********
    abstract protected void EnqueueSampleProcessorData(IntPtr measId, Status status, SamResult result);

    //**********
    abstract protected void ProcessQueueData();

  }

  //***************
  // An SMMDriver queues a measurement request with the IFrame Driver. It specifies a masurement callback-Function, which
  // is called in a high frequency for every incoming primary data. (32 Hz* Anzahl SMMs)
  // The Callback routine ->EnqueueSampleProcessorData<- does not process the incoming data instantaneously. Instead, it enqueues these 
  // data into this queue.
  // A seperate blocking thread -> ProcessQueueData <- dequeues this data and assigns the solely values to the input blocks.
  //***************
  public class SmmFastPrimaries : FastPrimaryBase
  {
    /// <summary>
    /// Filled on the callback thread and drained on the queue thread.
    /// </summary>
    private readonly ICommonQueue<PrimarySmPacket> PacketQueue = new CommonQueue<PrimarySmPacket>();

    //---------------------------------------------------------------
    public SmmFastPrimaries()
    {
    }
    //*********************************************
    [XmlIgnore]
    public override string LoggerPrefix
    {
      get
      {
        return "SFS";
      }
    }

    [XmlIgnore]
    public override int LoggerIndex
    {
      get { return -1; }
    }

    //***********************************************
    protected override void EnqueueSampleProcessorData(IntPtr measId, Status status, SamResult result)
    {
      try
      {
        // Packets arriving while inactive are dropped, so nothing is queued between Deactivate and
        // the next subscription.
        if (!Active) return;
        PrimarySmPacket primaryPacket = new PrimarySmPacket();
        // Copies the unmanaged packet into a new managed object, so the queued packet no longer
        // refers to result.Data.
        Marshal.PtrToStructure(result.Data, primaryPacket);
        PacketQueue.Enqueue(primaryPacket);
        Interlocked.Exchange(ref processPrimary, 1);
      }
      catch (Exception ex)
      {
        // Exceptions are logged and swallowed so none escapes from the callback.
        Logger.Error("EnqueueSampleProcessorData: Exception: ", ex);
      }
    }
    private readonly CmmPerfmon.ICmmPerformanceCounters cmmPerfmon = CmmPerfmon.Util.GetICmmPerformanceCountersInstance();

    //**********************
    // This method runs in its own thread
    // Dequeues FastPrimaryData, that have been enqueued by EnqueueSampleProcessorData, and passes the
    // values of each packet to the input blocks.
    protected override void ProcessQueueData()
    {
      // Starts the 30-second silence timer when the thread starts.
      TimeOfLastPrimaryContact = DateTime.UtcNow;
      while (QueueThreadIsActive)
      {
        long processPrim = Interlocked.Read(ref processPrimary);
        // When idle, the loop sleeps 1 ms and starts over until 30 seconds have passed since the
        // last contact; after that it falls through so the hang check below can run.
        if (processPrim < 1)
        {
          Thread.Sleep(1);
          if ((DateTime.UtcNow - TimeOfLastPrimaryContact).TotalSeconds < 30.0) continue;
        }
        // Hang handling: every mapped block gets a zero value with OPCCommFailure and current
        // timestamps, then the subscription is cancelled and requested again from this thread.
        if ((processPrim <= 0) && Active)
        {
          Logger.ErrorFormat("Receiver hangs (no new data for 30 sec): SMM[IP:{0} - Slot:{1}]", IPAddress, SMMSlot);
          for (int i = 0; i < ScalarList.Length; i++)
          {
            if (ScalarList[i] != null)
            {
              ScalarList[i].CreateValue(0, EErrorCode.OPCCommFailure, DateTime.UtcNow, DateTime.UtcNow);
            }
          }
          for (int i = 0; i < AlarmList.Length; i++)
          {
            if (AlarmList[i] != null)
            {
              AlarmList[i].CreateValue(0, EErrorCode.OPCCommFailure, DateTime.UtcNow);
            }
          }
          Deactivate();
          Activate();
        }

        int numberOfEnqueuedPkts = PacketQueue.Count;
        // Above 100 queued packets a warning is logged; above MAX_Queue_Count the whole backlog is
        // discarded, not just the excess.
        if (numberOfEnqueuedPkts > 100)
        {
          if (numberOfEnqueuedPkts > MAX_Queue_Count)
          {
            Logger.WarnFormat("EnqueueSampleProcessorData Smm [{0}:{1}]: Queue overflow!!! Clearing Queue = {2}", IPAddress, SMMSlot, numberOfEnqueuedPkts);
            PacketQueue.Clear();
          }
          else
          {
            Logger.WarnFormat("Packet Count in queue is high: {0}", numberOfEnqueuedPkts);
          }
        }


        // Refreshed on every pass that reaches this point, so after a hang recovery the next hang
        // report comes no sooner than 30 seconds later.
        TimeOfLastPrimaryContact = DateTime.UtcNow;
        //--- Transfer Data to Input Block-----
        while (PacketQueue.Count != 0)
        {
          PrimarySmPacket primaryPacket = PacketQueue.Dequeue();

          if (primaryPacket != null)
          {
            long processed = 0;
            // Convert time stamp from SMM words
            bool qual;
            // The packet timestamp, converted from SMM words and corrected, is passed to each
            // scalar block next to that value's own timestamp and is the only timestamp the
            // discrete blocks get.
            KTimestamp ts = KTimestamp.FromSmmWords(primaryPacket.PacketTimestamp, out qual);
            ts.CorrectTimestamp();
            // Each packet carries 9 scalar values and its Number selects which blocks they go to,
            // e.g. Number 3 feeds ScalarList[27] to [35]; channels past the end of ScalarList are
            // skipped without a log entry.
            for (int i = 0; i < 9; i++)
            {
              var channelNo = primaryPacket.Number * 9 + i;
              if ((channelNo < ScalarList.Length) && (ScalarList[channelNo] != null))
              {
                PacketScalarValue pv = new PacketScalarValue(primaryPacket, i);
                if (pv.InvalidTimestamp && (i == 0))
                {
                  Logger.Warn("Invalid Timestamp from device " + IPAddress);
                }
                ScalarList[channelNo].CreateValue(pv.Value, pv.Quality, (DateTime)pv.Timestamp, (DateTime)ts);
                ++processed;
              }
            }
            // Counts only values delivered to a mapped block.
            cmmPerfmon.IncrementBy(CmmPerfmon.CmmMeasurementCounterTypes.ScalarPrimaryData, processed);

            // Discrete values come 14 per packet, e.g. Number 2 feeds AlarmList[28] to [41];
            // unlike scalars, an index past AlarmList is logged. They go through the overload that
            // treats the reading as good quality.
            for (int i = 0; i < 14; i++)
            {
              var channelNo = primaryPacket.Number * 14 + i;
              if (channelNo >= AlarmList.Length)
              {
                Logger.ErrorFormat("Alarm index {0} out of range ({1} to {2})", channelNo, 0, (AlarmList.Length - 1));
                continue;
              }
              if (AlarmList[channelNo] != null)
              {
                PacketDiscreteValue pv = new PacketDiscreteValue(primaryPacket, i);
                AlarmList[channelNo].CreateValue(pv.Value, (DateTime)ts);
              }
            }
          }
        }
        //--------------------------------
        Interlocked.Exchange(ref processPrimary, 0);
      }
    }
  }

  //***************
  // An VimDriver queues a measurement request with the IFrame Driver. It specifies a masurement callback-Function, which
  // is called in a high frequency for every incoming primary data. (32 Hz* Anzahl VIMs)
  // The Callback routine ->EnqueueSampleProcessorData<- does not process the incoming data instantaneously. Instead, it enqueues these 
  // data into a dynamic queue.
  // A seperate blocking thread -> ProcessQueueData <- dequeues this data and assigns the solely values to the input blocks.
  //***************
  public class VimFastPrimaries : FastPrimaryBase
  {
    private readonly ICommonQueue<PrimaryVimPacket> PacketQueue = new CommonQueue<PrimaryVimPacket>();
    private readonly CmmPerfmon.ICmmPerformanceCounters cmmPerfmon = CmmPerfmon.Util.GetICmmPerformanceCountersInstance();

    /// <summary>
    /// Limits device time, NTP and setup version updates to one every 2 seconds; MinValue lets the
    /// first qualifying packet through.
    /// </summary>
    private DateTime TimeOfNextVersionCheck = DateTime.MinValue;

    //---------------------------------------------------------------
    public VimFastPrimaries()
    {
    }

    //*********************************************
    [XmlIgnore]
    public override string LoggerPrefix
    {
      get
      {
        return "VFS";
      }
    }

    [XmlIgnore]
    public override int LoggerIndex
    {
      get { return -1; }
    }

    //***********************************************
    protected override void EnqueueSampleProcessorData(IntPtr measId, Status status, SamResult result)
    {
      try
      {
        if (!Active) return;
        PrimaryVimPacket primaryPacket = new PrimaryVimPacket();
        Marshal.PtrToStructure(result.Data, primaryPacket);
        // Unlike the SMM variant, an overflow drops the newly arrived packet and keeps the
        // backlog, logging a warning for each dropped packet.
        if (PacketQueue.Count > MAX_Queue_Count)
        {
          Logger.WarnFormat("EnqueueSampleProcessorData[{0}:{1}]: Queue overflow!!! = {2}", IPAddress, SMMSlot, PacketQueue.Count);
          return;
        }
        PacketQueue.Enqueue(primaryPacket);
        Interlocked.Exchange(ref processPrimary, 1);
      }
      catch (Exception ex)
      {
        Logger.Error("EnqueueSampleProcessorData: Exception: ", ex);
      }
    }

    //************************************************
    // This method runs in its own thread
    // Dequeues FastPrimaryData, that have been enqueued by EnqueueSampleProcessorData, updates the device
    // status and passes the values of each packet to the input blocks.
    protected override void ProcessQueueData()
    {
      TimeOfLastPrimaryContact = DateTime.UtcNow;

      while (QueueThreadIsActive)
      {
        long processPrim = Interlocked.Read(ref processPrimary);
        if (processPrim < 1)
        {
          Thread.Sleep(1);
          if ((DateTime.UtcNow - TimeOfLastPrimaryContact).TotalSeconds < 30.0) continue;
        }
        if ((processPrim <= 0) && Active)
        {
          Logger.ErrorFormat("Receiver hangs (no new data for 30 sec): VIM[IP:{0}]", IPAddress);
          for (int i = 0; i < ScalarList.Length; i++)
          {
            if (ScalarList[i] != null)
            {
              ScalarList[i].CreateValue(0, EErrorCode.OPCCommFailure, DateTime.UtcNow, DateTime.UtcNow);
            }
          }
          for (int i = 0; i < AlarmList.Length; i++)
          {
            if (AlarmList[i] != null)
            {
              AlarmList[i].CreateValue(0, EErrorCode.OPCCommFailure, DateTime.UtcNow);
            }
          }
          Deactivate();
          Activate();
        }

        // The owning VimDescriptor supplies the device status and receives the time, NTP and setup
        // version updates.
        VimDescriptor vim = Owner as VimDescriptor;

        while (PacketQueue.Count != 0)
        {
          PrimaryVimPacket primaryPacket = PacketQueue.Dequeue();

          if (primaryPacket != null)
          {
            // Convert time stamp from VIM words
            bool rtc;
            KTimestamp ts = KTimestamp.FromVimWords(primaryPacket.PacketTimestamp, out rtc);
            ts.CorrectTimestamp();

            // Runs only for packets whose rtc output is false and at most every 2 seconds. Device
            // time and NTP status (nonzero at NTPStatusPosition means true) are handled only with
            // SoE enabled, while the setup version from SetupVersionPosition is always forwarded.
            if (!rtc && DateTime.UtcNow >= TimeOfNextVersionCheck)
            {
              TimeOfNextVersionCheck = DateTime.UtcNow + TimeSpan.FromSeconds(2.0);
              if (CmmApplication.EnableSoE)
              {
                vim.MonitorDeviceTime(ts);
                PacketDiscreteValue ntp = new PacketDiscreteValue(primaryPacket, NTPStatusPosition);
                vim.UpdateNtpStatus(ntp.Value !=0);
              }
              PacketDiscreteValue pv = new PacketDiscreteValue(primaryPacket, SetupVersionPosition);
              vim.UpdateSetupVersion(pv.Value);
            }

            long processed = 0;

            // Values reach the input blocks only while the device's setup status contains Valid;
            // otherwise the packet is dequeued and its values are discarded.
            if (vim.DeviceStatus.Setup.Contains(StatusFlags.Valid))
            {
              // VIM channels map directly: value i of the packet goes to block i for i from 0 to
              // 63, which fits both ScalarList (90) and AlarmList (200), so the range error below
              // cannot fire with these sizes.
              for (int i = 0; i < 64; i++)
              {
                var channelNo = i;
                if ((channelNo < ScalarList.Length) && (ScalarList[channelNo] != null))
                {
                  PacketScalarValue pv = new PacketScalarValue(primaryPacket, i);
                  if (pv.InvalidTimestamp && (i == 0))
                  {
                    Logger.Warn("Invalid Timestamp from device " + IPAddress);
                  }
                  ScalarList[channelNo].CreateValue(pv.Value, pv.Quality, (DateTime)pv.Timestamp, (DateTime)ts);
                  ++processed;
                }
              }
              cmmPerfmon.IncrementBy(CmmPerfmon.CmmMeasurementCounterTypes.ScalarPrimaryData, processed);

              for (int i = 0; i < 64; i++)
              {
                var channelNo = i;
                if (channelNo >= AlarmList.Length)
                {
                  Logger.ErrorFormat("Alarm index {0} out of range ({1} to {2})", channelNo, 0, (AlarmList.Length - 1));
                  continue;
                }
                if (AlarmList[channelNo] != null)
                {
                  PacketDiscreteValue pv = new PacketDiscreteValue(primaryPacket, i);
                  AlarmList[channelNo].CreateValue(pv.Value, (DateTime)ts);
                }
              }
            }
          }
        }
        // Refreshed after draining, whereas the SMM variant refreshes it before draining.
        TimeOfLastPrimaryContact = DateTime.UtcNow;
        //--------------------------------
        Interlocked.Exchange(ref processPrimary, 0);
      }
    }
  }
}
