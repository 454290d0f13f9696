/*
 * Collects measurement values from input blocks through a FIFO into value registers and runs the
 * machine applications for the current machine state on a background thread. Configure hooks FIFO
 * alarm events and builds the registers from the ID table. Activate subscribes the FIFO to every
 * registered input block and starts an execute thread and a watchdog thread, and Deactivate stops
 * them and the applications again. Each Execute pass, under a lock on the monitor, drains the FIFO
 * into registers, waits until every primary register has a value, switches applications when
 * CurrentState differs from its value before the pass, and executes the current state's
 * applications. The list class hands the shared system inputs and outputs to each monitor before
 * configuring it.
 */
using System;
using System.Xml.Serialization;
using System.Collections;
using System.Threading;
using System.Diagnostics;
using System.Collections.Generic;

using NorsaVex.CMM.Common;
using NorsaVex.CMM.Values;
using NorsaVex.CMM.Input.CmmInputBlock;
using NorsaVex.CMM.Output;
using NorsaVex.CMM.MachineStateDetector;
using NorsaVex.CMM.Monitoring;
using CmmPerfmon;

namespace NorsaVex.CMM.Monitoring
{
    public class KMachineMonitor : CmmBaseBlock
    {
        private Thread ExecuteThread;
        /// <summary>
        /// Lets Deactivate wake the execute loop at once instead of waiting out the 100 ms poll.
        /// </summary>
        private AutoResetEvent ExecuteSignal;
        private Thread FifoReaderThread;
        private Thread FifoMonitoringThread;

        private readonly ICommonQueue<CommonQueue<KMeasurementValue>> fifoQueue = new CommonQueue<CommonQueue<KMeasurementValue>>();
        /// <summary>
        /// -1 means no state yet; Execute treats a negative previous state as a reason to activate
        /// applications.
        /// </summary>
        public int CurrentState = -1;
        public KTimestamp LastDetectionTime = new KTimestamp();

        [XmlAttribute]
        public int ID;

        [XmlElement]
        public string Alias;

        [XmlElement("FIFO")]
        public KFIFO InputFifo;

        [XmlElement]
        public KIDTable RegisterTable;

        [XmlIgnore]
        public KValueRegisterList ValueRegisters;

        [XmlArrayItem("MachineApplication")]
        public KMachineApplicationList MachineApplications;

        [XmlIgnore]
        public InputBlockList SystemInputs;

        [XmlIgnore]
        public KSystemOutputBlockList SystemOutputs;

        /// <summary>
        /// Set by Activate so the first full Execute pass activates and runs the current state's
        /// applications even if CurrentState did not change.
        /// </summary>
        private bool first_run;
        private const int fifo_read_time = 100;
        /// <summary>
        /// Time of the last FIFO drain, written by the execute thread in FillValueRegisters and
        /// read by the watchdog thread.
        /// </summary>
        private DateTime exe_th_time;
        private DateTime check_exe_th_time;
        /// <summary>
        /// Milliseconds Execute waits for the lock before skipping a pass.
        /// </summary>
        private const int monitor_timeout = 10000;

        public KMachineMonitor()
        {
            ValueRegisters = new KValueRegisterList();
            fifoQueue = new CommonQueue<CommonQueue<KMeasurementValue>>();
        }

        private void DoInputFifoOverflow(object Sender, int Count)
        {
            Logger.WarnFormat("Overflow event of FIFO has been raised.", Count);

            SendGeneralAlarm(EErrorCode.InputFIFOOverflow, EAlarmChange.Set);
        }

        private void DoInputFifoOverflowOff(object sender, EventArgs e)
        {
            Logger.Warn("OverflowOff event of FIFO has been raised.");

            SendGeneralAlarm(EErrorCode.InputFIFOOverflow, EAlarmChange.Clear);
        }

        private void DoInputFifoMaxCountReached(object sender, EventArgs e)
        {
            Logger.Warn("MaxCountReached event of FIFO has been raised.");

            SendGeneralAlarm(EErrorCode.InputFIFOMaxCountReached, EAlarmChange.Set);
        }

        private void DoInputFifoMaxCountReachedOff(object sender, EventArgs e)
        {
            Logger.Warn("MaxCountReachedOff event of FIFO has been raised.");

            SendGeneralAlarm(EErrorCode.InputFIFOMaxCountReached, EAlarmChange.Clear);
        }

        /// <summary>
        /// Each alarm is addressed to the plant node only and carries this monitor's ID.
        /// </summary>
        private void SendGeneralAlarm(EErrorCode errorCode, EAlarmChange errorChange)
        {
            List<String> NodeList = new List<String>();
            NodeList.Add(KBaseOutputBlock.PLANT_NODE_KEY);
            CmmApplication.Instance.SendSystemAlarm(errorCode, errorChange, ID, NodeList);
        }


        public override bool Configure(ILoggable owner)
        {
            // A second call returns true without subscribing the FIFO events again, so handlers
            // are not added twice.
            if (Configured)
            {
                Logger.Warn("Duplicate call to Configure(). Ignored.");
                return true;
            }
            if (!base.Configure(owner)) return false;

            bool result = true;

            try
            {
                // Handlers are attached only when the FIFO configured; a missing or failing FIFO
                // makes the result false, but the registers and applications are still configured.
                if ((InputFifo != null) && InputFifo.Configure(this))
                {
                    InputFifo.Overflow += new FIFOOverflowEventHandler(DoInputFifoOverflow);
                    InputFifo.OverflowOff += new EventHandler(DoInputFifoOverflowOff);
                    InputFifo.MaxCountReached += new EventHandler(DoInputFifoMaxCountReached);
                    InputFifo.MaxCountReachedOff += new EventHandler(DoInputFifoMaxCountReachedOff);


                }

                else
                    result = false;

                if ((RegisterTable != null) && RegisterTable.Configure())
                {
                    // The register list needs both the ID table and SystemInputs;
                    // KMachineMonitorList assigns SystemInputs before calling Configure.
                    ValueRegisters.IDTable = RegisterTable;
                    ValueRegisters.SystemInputs = SystemInputs;
                    result &= ValueRegisters.Configure(this);
                }
                else
                    result = false;

                if (MachineApplications != null)
                {
                    result &= MachineApplications.Configure(this);
                }
                else
                    result = false;

                if (result) 
                    Logger.Debug("Successfully configured.");
                else 
                    Logger.Error("Configure() failed.");
            }
            catch(Exception e)
            {
                // An exception from any part makes the whole Configure fail instead of propagating
                // to the caller.
                result = false;
                Logger.Error("Configure() failed. Message:" + e.Message);
            }

            Configured = result;
            return Configured;
        }

        public override bool Activate(KTimestamp activateTime)
        {
            if (!base.Activate(activateTime))
                return false;

            // Input blocks start pushing values into the FIFO before the execute thread starts.
            ConnectToInputBlocks();

            // Applications whose MachineStateIndex is 8 are activated together with the monitor;
            // Execute runs them on every pass and Deactivate stops them last.
            MachineApplications.Activate(activateTime, 8);

            first_run = true;

            ExecuteThread = new Thread(new ThreadStart(ExecuteLoop));
            ExecuteThread.Name = "MonExecThr";
            ExecuteSignal = new AutoResetEvent(false);
            FifoReaderThread = null;
            FifoMonitoringThread = new Thread(new ThreadStart(MonitorInputFifo));
            FifoMonitoringThread.Name = "MonFifoMon";

            // The event starts unsignaled, so each wait in ExecuteLoop lasts the full poll time
            // unless Deactivate sets it.
            ExecuteSignal.Reset();
            ExecuteThread.Start();
            FifoMonitoringThread.Start();

            return true;
        }

        public override void Deactivate(KTimestamp deactivateTime)
        {
            Logger.Info("MachineMonitor::Deactivate Start");
            if (Active)
            {
                // Clearing Active ends both thread loops; Set wakes the execute thread from its
                // wait, and the 150 ms sleep gives it time to finish its current pass.
                Active = false;
              ExecuteSignal.Set();
                Thread.Sleep(150);
                ExecuteThread = null;
            }

            try
            {
                if ((FifoReaderThread != null) && FifoReaderThread.IsAlive)
                {
                    if (!FifoReaderThread.Join(500))
                    {
                        Logger.Warn("Had to abort the FifoReaderThread");
                        FifoReaderThread.Abort();
                    }
                    FifoReaderThread = null;
                }
            }
            catch (Exception e)
            {
                Logger.Warn("Exception terminating FifoReaderThread", e);
            }

            try
            {
                if ((FifoMonitoringThread != null) && FifoMonitoringThread.IsAlive)
                {
                    // Waits up to 500 ms for the watchdog to see Active false; it sleeps 100 ms
                    // per loop, so it normally exits within that time.
                    if (!FifoMonitoringThread.Join(500))
                    {
                        Logger.Warn("Had to abort the FifoMonitoringThread");
                        FifoMonitoringThread.Abort();
                    }
                    FifoMonitoringThread = null;
                }
            }
            catch (Exception e)
            {
                Logger.Warn("Exception terminating FifoMonitoringThread", e);
            }

            // Removes the same handlers ConnectToInputBlocks added, found again through the
            // register table.
            DisconnectFromInputBlocks();

            // Stops the current state's applications, then those with index 8, both stamped with
            // the current UTC time rather than deactivateTime.
            MachineApplications.Deactivate((KTimestamp)DateTime.UtcNow, CurrentState);
            MachineApplications.Deactivate((KTimestamp)DateTime.UtcNow, 8);
            Logger.Info("MachineMonitor::Deactivate Done");
        }
        /// <summary>
        /// Watchdog loop: every 100 ms it compares now with the last drain time, and once 10
        /// seconds or more have passed it logs an error with the FIFO count and restarts the
        /// interval, so a stalled execute thread is reported about every 10 s.
        /// </summary>
        protected void MonitorInputFifo()
        {
            exe_th_time = DateTime.UtcNow;
            while (Active)
            {
                Thread.Sleep(fifo_read_time);

                check_exe_th_time = DateTime.UtcNow;
                TimeSpan time = check_exe_th_time - exe_th_time;
                TimeSpan ts = new TimeSpan(0, 0, 10);
                if (time >= ts)
                {
                    exe_th_time = DateTime.UtcNow;

                    Logger.ErrorFormat("MonitorInputFifo(): No FIFO reads in last {1:F2} seconds; " +
                                                               "FIFO.Count={0}", InputFifo.Count, time.TotalSeconds);

                }
            }
        }

        /// <summary>
        /// Runs Execute repeatedly until Active is false, pausing up to 100 ms between passes; an
        /// exception reaching this level clears Active, which also ends the watchdog loop.
        /// </summary>
        protected void ExecuteLoop()
        {
            Logger.Info("ExecuteLoop() started.");
            try
            {
                while (Active)
                {
                    Execute();

                    if (Active)
                    {
                        ExecuteSignal.WaitOne(fifo_read_time);
                        ExecuteSignal.Reset();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("Exception in ExecuteLoop(). Execute loop aborted.", e);
                Active = false;
            }

            Logger.Info("ExecuteLoop() terminated.");
        }

        protected virtual void Execute()
        {
            // If another thread holds the lock for 10 s the pass is skipped and logged; the try
            // starts only after the lock is taken, so Exit in the finally always releases a lock
            // this thread owns.
            if (!Monitor.TryEnter(this, monitor_timeout))
            {
                Logger.Fatal("Monitor locked in Execute()");
                return;
            }

            try
            {
                Logger.Debug("Execute() started.");
                FillValueRegisters();
                // No applications run until every primary register has received a value; once that
                // happens, PrimariesFilled returns true without checking again.
                if (!ValueRegisters.PrimariesFilled())
                {
                    Logger.Debug("Not all value registers filled, Execute() terminated.");
                    return;
                }

                // CurrentState is read before and after running the index-8 applications, and any
                // difference decides the transitions below.
                int oldMachineState = CurrentState;
                MachineApplications.Execute(8);
                if (oldMachineState != CurrentState)
                    /* Start/end only those in the old/new MachineState */
                {
                    Logger.Debug("Deactivating applications for previous MachineState.");
                    // The old state's applications are deactivated at LastDetectionTime, before
                    // the new state's are activated.
                    MachineApplications.Deactivate(LastDetectionTime, oldMachineState);
                    Logger.Debug("MachineApplications deactivated.");
                }

                // Worked cases: state 2→3 deactivates 2, then activates and runs 3; unchanged at 3
                // after the first pass only runs 3 below; on the first pass, or while the state
                // stays negative, this branch runs the current applications and the
                // unchanged-state branch runs them a second time.
                if ((oldMachineState != CurrentState) ||
                     (oldMachineState < 0) || first_run)
                {
                    first_run = false;
                    Logger.Debug("Activating applications for new MachineState.");
                    MachineApplications.Activate(LastDetectionTime, CurrentState);
                    MachineApplications.Execute(CurrentState);
                    Logger.Debug("MachineApplications activated.");
                }

                if (oldMachineState == CurrentState)
                    /* Execute those in the old/new MachineState that don't have to be 
                     * deactivated / activated */
                    MachineApplications.Execute(CurrentState);

                // Clears Changed on every register so the next pass only sees values written after
                // this one.
                ValueRegisters.SetUnchanged();
                Logger.Debug("Execute() finished.");
            }
            catch (Exception e)
            {
                Logger.Fatal("Execute() Exception: ", e);
            }

            finally /* No matter what happens, release the monitor for re-entry */
            {
                Monitor.Exit(this);
       
            }
        }

        /// <summary>
        /// Reads only as many values as the FIFO held at the start, so values arriving meanwhile
        /// wait for the next pass. Each value is cloned and stored in the register mapped to its
        /// input block ID, overwriting the previous one, so only the latest value per register
        /// survives a pass.
        /// </summary>
        private void FillValueRegisters()
        {

            // Refreshes the watchdog timestamp at the start of every drain, even when the FIFO is
            // empty.
            exe_th_time = DateTime.UtcNow;
            try
            {

                int count = InputFifo.Count;

                for (int i = 0; i < count; i++)
                {

                    KMeasurementValue mv;

                    mv = InputFifo.GetValue();

                    if (mv == null)
                    {

                        Logger.Warn("FillValueRegisters(): Null object in FIFO");
                        continue;
                    }
                    mv = (KMeasurementValue)mv.Clone();

                    int reg = RegisterTable.GetRegisterID(mv.SystemInputBlockID);

                    // A register ID of 0 is treated as unmapped and the value is dropped.
                    if (reg != 0)
                    {
                        // The list indexer creates a missing register instead of returning null.
                        KValueRegister vreg = ValueRegisters[reg];
                        if (vreg != null)
                            vreg.MeasurementValue = mv;
                        Logger.DebugFormat("Value from FIFO to Register[{0}]: {1}", reg, mv.DumpString());
                    }

                }
            }
            catch (Exception e)
            {
                // An exception ends the loop; Execute goes on with the registers filled so far.
                Logger.Warn("Exception in FillValueRegisters().", e);
            }
        }

        private void FillValueRegisters_fromQueue()
        {
            while (fifoQueue.Count > 0)
            {
                Logger.DebugFormat("FIFO-Queue: {0} timestamp FIFOs in the queue", fifoQueue.Count);

                CommonQueue<KMeasurementValue> fifo = null;
                if (fifoQueue.Count > 0)
                {
                    fifo = fifoQueue.Dequeue();
                }

                if (fifo != null)
                {
                    Logger.DebugFormat("Timestamp FIFO: {0} values", fifo.Count);

                    while (fifo.Count > 0)
                    {
                        KMeasurementValue mv;

                        mv = fifo.Dequeue();
                        if (mv == null)
                        {
                            continue;
                        }
                        mv = (KMeasurementValue)mv.Clone();

                        int reg = RegisterTable.GetRegisterID(mv.SystemInputBlockID);

                        if (reg != 0)
                        {
                            KValueRegister vreg = ValueRegisters[reg];
                            if (vreg != null)
                                vreg.MeasurementValue = mv;
                            Logger.DebugFormat("Value from FIFO to Register[{0}]: {1}", reg, mv.DumpString());
                        }
                    }
                    Logger.Debug("Timestamp FIFO emptied.");
                }
                Logger.Debug("FIFO queue emptied.");
            }
        }

        public void StartMoDRequest(int inputBlockID)
        {
            MachineApplications.StartMoDRequest(inputBlockID);
        }

        protected void ConnectToInputBlocks()
        {
            if ((RegisterTable == null) || (RegisterTable.IDItem == null))
                return;

            // Subscribes InputFifo.PutValue to each input block listed in the register table; IDs
            // not found in SystemInputs are skipped.
            foreach (KIDItem idItem in RegisterTable.IDItem)
            {
                int inId = idItem.BlockID;
               
                BaseInputBlock ibl = SystemInputs.InputBlockByID(inId);
                if (ibl != null)
                {
                    ibl.NewMeasurementValue += InputFifo.PutValue;
                }
            }
        }

        protected void DisconnectFromInputBlocks()
        {
            if ((RegisterTable == null) || (RegisterTable.IDItem == null))
                return;

            foreach (KIDItem idItem in RegisterTable.IDItem)
            {
                int inId = idItem.BlockID;

                BaseInputBlock ibl = SystemInputs.InputBlockByID(inId);
                if (ibl != null)
                {
                    ibl.NewMeasurementValue -= InputFifo.PutValue;
                }
            }
        }

        [XmlIgnore]
        public override int LoggerIndex
        {
            get { return ID; }
        }

        [XmlIgnore]
        public override string LoggerPrefix
        {
            get { return "MON"; }
        }
    }  // MachineMonitor

    public class KMachineMonitorList : CollectionBase
    {
        public InputBlockList SystemInputs;
        public KSystemOutputBlockList SystemOutputs;
        
        public virtual KMachineMonitor this[int index]
        {
            get 
            { 
                return (KMachineMonitor)(List[index]); 
            }
        }

        public virtual int Add(KMachineMonitor kmm)
        {
            return List.Add(kmm);
        }

        public bool Configure(ILoggable owner)
        {
            if (Count == 0) return true;

            bool result = true;

            // Inputs and outputs are assigned before each Configure because the monitor's register
            // list needs SystemInputs; every monitor is configured even after an earlier failure.
            foreach (KMachineMonitor kmm in this)
            {
                kmm.SystemInputs  = SystemInputs;
                kmm.SystemOutputs = SystemOutputs;

                result &= kmm.Configure(owner);
            }

            return result;
        }

        public bool Activate(KTimestamp activateTime)
        {
            if (Count == 0) return true;

            bool result = true;

            foreach (KMachineMonitor kmm in this)
            {
                result &= kmm.Activate(activateTime);
            }

            return result;
        }

        public void Deactivate(KTimestamp deactivateTime)
        {
            foreach (KMachineMonitor kmm in this)
            {
                kmm.Deactivate(deactivateTime);
            }
        }
    }   // MachineMonitorList
}
