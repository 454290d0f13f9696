/*
 * Drives periodic measurement requests for one input block on behalf of a sequencer. Configure
 * resolves the input block and its value register, subscribes to the block's measurement event and
 * builds two timers, and Activate then starts the periodic timer after a short or randomized
 * delay. Each tick starts a request unless one is still running, and a request that outlasts the
 * acquisition timeout is cancelled. A measurement clears the active flag, and for long periods a
 * one-shot stream timer cancels requests whose data stops. Request state is guarded by Monitor on
 * this instance, taken with a one-second timeout.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Xml.Serialization;
using NorsaVex.CMM.Common;
using NorsaVex.CMM.Input.CmmInputBlock;
using NorsaVex.CMM.Values;
using Timer = System.Timers.Timer;

namespace NorsaVex.CMM.Monitoring
{
    public class KSeqRequest : CmmBaseBlock
    {
        #region Properties

        [XmlIgnore]
        public override string LoggerPrefix
        {
            get { return "REQ"; }
        }

        [XmlIgnore]
        public override int LoggerIndex
        {
            // Log output is keyed by the input block this request drives.
            get { return InputBlockID; }
        }

        #region XML
        [XmlAttribute("InputBlockID")]
        public int InputBlockID;
        [XmlAttribute("TimerInterval")]
        public long TimerInterval = -1;
        #endregion

        private const int monitorTimeOut = 1000; // 1 second before giving up on Monitor.TryEnter
        /// <summary>
        /// Holds the input block's StartRequest result; cleared when a measurement arrives, a
        /// request is cancelled or the block is activated, and while set, timer ticks don't start
        /// new requests.
        /// </summary>
        private bool isRequestActive;

        private bool IsRequestActive
        {
            get { return isRequestActive; }
            set
            {
                isRequestActive = value;
            }
        }
        private DateTime requestStarted;
        #endregion

        #region Members
        private Timer RequestTimer;
        /// <summary>
        /// Counts timer ticks and is reset to 0 when a request starts or ends, so while a request
        /// is active it tells how many periods it has run.
        /// </summary>
        private int request_counter;

        // delay the start
        private double delayMinInterval = 10.0;
        private double delayMaxInterval = 600000.0; // 600 s = 10 min
        /// <summary>
        /// Fraction of TimerInterval used as the upper bound of the random start delay.
        /// </summary>
        private double delayIntervalFactor = 0.1;
        /// <summary>
        /// Shared by all instances: once CmmApplication.AdaptedMeasurementCount reaches this value,
        /// Activate spreads timer starts randomly instead of using delayMinInterval.
        /// </summary>
        public static long delayAdaptedMeasurementThreshold = 300;
        public static Random delayRandomValue = new Random();

        private int max_request_counter = 10;
        /// <summary>
        /// One-shot timer restarted by each measurement; when it runs out it calls CancelRequest.
        /// </summary>
        private Timer MeasDataStreamTimer;
        private const int SubscriptionTimeoutInMs = 10000; // max. 10 seconds for subscription

        // internal references
        private BaseInputBlock InputBlock;
        [XmlIgnore]
        public KSeqRequestList ParentList;
        [XmlIgnore]
        public KSequencer Sequencer;
        private KValueRegister PrimaryRegister;
        #endregion

        #region Event Handlers
        private void SubscriptionTimeoutHandler(System.Object source, System.Timers.ElapsedEventArgs e)
        {
            CancelRequest();
        }

        /// <summary>
        /// Starts an acquisition on the input block; isMoDRequest selects
        /// TriggerSource.MachineState instead of TriggerSource.Cmm. The lock is taken only if this
        /// thread doesn't hold it yet, and relMonitor records that, so the lock is released only by
        /// the call that took it, as when RequestTimer_Elapsed calls in while holding it.
        /// </summary>
        public void StartRequest(bool isMoDRequest)
        {
            bool relMonitor = false;

            if (!Monitor.IsEntered(this))
            {
                if (!Monitor.TryEnter(this, monitorTimeOut))
                {
                    Logger.Fatal("Monitor locked in StartRequest()");
                    return;
                }
                relMonitor = true;
            }
            try
            {
                Logger.DebugFormat("StartRequest(MoD={0}) called.", isMoDRequest);
                // A running request is never started twice: a MoD call only raises the block's
                // priority flag, any other call is logged and dropped.
                if (IsRequestActive)
                {
                    if (isMoDRequest)
                    {
                        InputBlock.PriorityFlag = true;
                        Logger.InfoFormat("Forcing StartRequest(MoD), request is active for {0:0.00} sec now. Promoted.",
                            (DateTime.UtcNow - requestStarted).TotalSeconds);
                    }
                    else
                        Logger.WarnFormat("Colliding StartRequest(), request is active for {0:0.00} sec now. Ignored.",
                            (DateTime.UtcNow - requestStarted).TotalSeconds);
                    return;
                }

                // The priority flag is in place before the block's StartRequest runs;
                // IsRequestActive stays false if the block refuses the start.
                InputBlock.PriorityFlag = isMoDRequest;
                IsRequestActive = InputBlock.StartRequest(isMoDRequest ? TriggerSource.MachineState : TriggerSource.Cmm);
                if (IsRequestActive == false)
                {
                    Logger.Warn("StartRequest(): Could not start request");
                }
                else
                {
                    requestStarted = DateTime.UtcNow;
                }
            }
            catch (Exception ex)
            {
                Logger.Fatal("StartRequest(): Exception ", ex);
            }
            finally
            {
                if (relMonitor)
                    Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Cancels the block's acquisition and, in finally, clears the active flag and tick counter
        /// even if the block's cancel throws; if the lock can't be taken in time, nothing changes.
        /// Monitor is reentrant, so calls from a thread already holding the lock succeed at once.
        /// </summary>
        private void CancelRequest()
        {
            if (!Monitor.TryEnter(this, monitorTimeOut))
            {
                Logger.Fatal("Monitor locked in CancelRequest()");
                return;
            }

            try
            {
                Logger.Debug("CancelRequest() called.");
                InputBlock.CancelRequest();
            }
            catch (Exception ex)
            {
                Logger.Fatal("Exception in CancelRequest()", ex);
            }
            finally
            {
                IsRequestActive = false;
                request_counter = 0;
                Monitor.Exit(this);
            }
        }


        /// <summary>
        /// Restarts the subscription timeout timer or cancels the request.
        /// </summary>
        /// <param name="timer">Timer to operate on.</param>
        private void UnscheduleMeasurementTask(Timer timer)
        {
            // no timeout handling if the measurement period is shorter than the subscription timeout
            if (TimerInterval < SubscriptionTimeoutInMs)
                return;

            // Enables a disabled timer, then Stop and Start restart its countdown from the full
            // SubscriptionTimeoutInMs.
            Action<Timer> ResetTimer = (t) => {
                if (!t.Enabled)
                {
                    t.Enabled = true;
                }
                t.Stop();
                t.Start();
            };

            // BP values always keep the timeout running; sample blocks keep it only for AC-coupled
            // channels, while a DC channel's measurement cancels the request at once; any other
            // block type leaves the timer as it is.
            if (InputBlock.ValueType == EValueType.BP)
            {
                ResetTimer(timer);
                return;
            }

            var sampleInputBlock = InputBlock as SampleInputBlock;
            if (sampleInputBlock != null)
            {
                // restart timeout only if AC-units
                if (sampleInputBlock.Channel.IsAcCoupled)
                    ResetTimer(timer);
                // if we have a measurement for DC-channels => cancel request
                else
                    CancelRequest();
            }
        }

        /// <summary>
        /// Runs on the input block's measurement event and ends the current request. While
        /// inactive, state is reset without locking; if the lock can't be taken, state is reset
        /// anyway and the stream timer is left untouched.
        /// </summary>
        private void InputBlock_EventMeasurementValue(KMeasurementValue measValue)
        {
            Logger.DebugFormat("InputBlock_EventMeasurementValue() called.");
            if (Active == false)
            {
                IsRequestActive = false;
                request_counter = 0;
                return;
            }
            if (!Monitor.TryEnter(this, monitorTimeOut))
            {
                Logger.Fatal("Monitor locked in InputBlock_EventMeasurementValue()");
                IsRequestActive = false;
                request_counter = 0;
                return;
            }

            // Handles the stream timeout before the request is marked finished; for DC channels
            // this cancels the block's request, re-entering the lock already held.
            this.UnscheduleMeasurementTask(this.MeasDataStreamTimer);

            Logger.InfoFormat("Measurement finished. Started {0:0.00} s ago, RequestActive={1}", (DateTime.UtcNow - requestStarted).TotalSeconds, IsRequestActive);
            IsRequestActive = false;
            request_counter = 0;
            Monitor.Exit(this);
        }
        #endregion

        #region Initialization
        /// <summary>
        /// Resolves the input block by InputBlockID and its register through the sequencer's
        /// machine monitor, and fails unless the owner is a KSequencer. An unmapped InputBlockID
        /// gives register ID 0, so regList is indexed at 0. A missing primary register only logs a
        /// warning and leaves PrimaryRegister null; any other exception marks the block
        /// unconfigured.
        /// </summary>
        public override bool Configure(ILoggable owner)
        {
            if(base.Configure(owner) == false)
                return false;
            if(owner is KSequencer)
                Sequencer = owner as KSequencer;
            else
            {
                Logger.Error("Configure(): No controlling Sequencer provided.");
                return (Configured = false);
            }
            KMachineMonitor machMonitor = Sequencer.MachineApplication.MachineMonitor;
            KIDTable idTable = machMonitor.RegisterTable;
            KValueRegisterList regList = machMonitor.ValueRegisters;
            InputBlockList inblocks = machMonitor.SystemInputs;
            try
            {
                BaseInputBlock ib = inblocks.InputBlockByID(InputBlockID);
                KValueRegister reg = regList[idTable.GetRegisterID(InputBlockID)];
                if(ib == null || reg == null)
                {
                    Logger.Error("Configure(): InputBlock or ValueRegister is invalid.");
                    return (Configured = false);
                }

                KValueRegister primaryRegister = null;
                try
                {
                    if ((ib as SampleInputBlock)?.PrimaryID != null)
                        primaryRegister = regList[idTable.GetRegisterID((ib as SampleInputBlock).PrimaryID.ID)];
                }
                catch(Exception ex1)
                {
                    primaryRegister = null;
                    Logger.Warn("Configure(): Primary Register does not exist.", ex1);
                }

                Configured = true;
                IsRequestActive = false;
                    
                this.PrimaryRegister = primaryRegister;

                InputBlock = ib;

                // link the event handler that's specific to a monitor request
                InputBlock.EventMeasurementValue -= InputBlock_EventMeasurementValue;
                InputBlock.EventMeasurementValue += InputBlock_EventMeasurementValue;

                // event timeout
                if (MeasDataStreamTimer == null)
                {
                    MeasDataStreamTimer = new Timer(SubscriptionTimeoutInMs);
                }
                // As with the measurement event, removing before adding keeps one handler across
                // repeated Configure calls.
                MeasDataStreamTimer.Elapsed -= SubscriptionTimeoutHandler;
                MeasDataStreamTimer.Elapsed += SubscriptionTimeoutHandler;
                // With AutoReset false it fires once per restart, and it stays disabled until
                // UnscheduleMeasurementTask restarts it.
                MeasDataStreamTimer.AutoReset = false;
                MeasDataStreamTimer.Enabled = false;

                // the periodic check, if the period is != -1
                if (TimerInterval > 0)
                {
                    RequestTimer = new Timer(10); // this will change when activated
                    RequestTimer.AutoReset = true;
                    RequestTimer.Elapsed += RequestTimer_Elapsed;
                }
                else
                    Logger.Warn("Configure(): TimerInterval value is 0. Measurement is taken only once per MachineState change.");
            }
            catch(Exception ex2)
            {
                Configured = false;
                Logger.Error("Exception in Configure()", ex2);
            }
            return EndConfigure();
        }
        #endregion

        #region Runtime handling
        /// <summary>
        /// Clears any leftover request and starts the periodic timer. The first tick comes after
        /// delayMinInterval (10 ms) unless adapted measurements reach the threshold; then the delay
        /// is random below TimerInterval * 0.1, capped at 600000 and floored at 10. Example:
        /// TimerInterval 60000 gives a bound of 6000, so the delay lies between 10 and 6000 ms.
        /// </summary>
        public override bool Activate(KTimestamp activateTime)
        {
            if(base.Activate(activateTime) == false)
                return false;
            Active = true;
            if (IsRequestActive)
            {
                Logger.Error("Activate(): Active request present!");
            }
            IsRequestActive = false;
            if (RequestTimer != null)
            {
                double delay = delayMinInterval;
                if (CmmApplication.AdaptedMeasurementCount >= delayAdaptedMeasurementThreshold)
                {
                    Logger.InfoFormat("High number of adapted measurements detected. Calculating random start delay.");
                    delay = TimerInterval * delayIntervalFactor;
                    if (delay > delayMaxInterval) delay = delayMaxInterval;
                    delay = delayRandomValue.NextDouble() * delay;
                    if (delay < delayMinInterval) delay = delayMinInterval;
                    Logger.InfoFormat("Delay for this measurement will be {0} ms", delay);
                }
                RequestTimer.Interval = delay;
                RequestTimer.Start();
            }
            return true;
        }

        /// <summary>
        /// Active is cleared before the timer stops, so a tick already in flight leaves without
        /// starting a request; CancelRequest runs even when no request is active.
        /// </summary>
        public override void Deactivate(KTimestamp deactivateTime)
        {
            base.Deactivate(deactivateTime);
            Active = false;
            if (RequestTimer != null)
            {
                RequestTimer.Stop();
            }
            CancelRequest();
        }
        #endregion

        /// <summary>
        /// Runs on a timer thread for each periodic tick. The counter is bumped before locking, and
        /// the first tick after Activate replaces the start delay with TimerInterval. If no request
        /// is active a new one starts, otherwise it keeps running until the check below cancels it.
        /// </summary>
        private void RequestTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            Logger.Info("RequestTimer_Elapsed() called.");
            
            request_counter++;

            if (RequestTimer != null && RequestTimer.Interval != TimerInterval)
            {
                Logger.Info(String.Format("RequestTimer.Interval: was {0} ms, is {1} ms now.", RequestTimer.Interval, TimerInterval));
                RequestTimer.Stop();
                RequestTimer.Interval = TimerInterval;
                RequestTimer.Start();
            }
            if (!Monitor.TryEnter(this, monitorTimeOut))
            {
                Logger.Fatal("Monitor locked in RequestTimer_Elapsed()");
                return;
            }
            if (Active == false)
            {
                request_counter = 0;
                Monitor.Exit(this);
                return;
            }
            try
            {
                if (IsRequestActive)
                {
                    Logger.InfoFormat("Previous request is active for {0:0.00} sec now.", (DateTime.UtcNow - requestStarted).TotalSeconds);

                    long AcquisitionTimeoutMs = 30000;
                    long TimerPeriodMs = TimerInterval;
                    
                    // safety measure: if the acquisition loop didn't recover itself in 30000 ms, cancel the request again
                    if( ((request_counter - 1) * TimerPeriodMs) > (TimerPeriodMs+ AcquisitionTimeoutMs) )
                    {
                        Logger.ErrorFormat("Previous request did not finish after {0:0.00} sec. Trying to cancel request.",
                            (DateTime.UtcNow - requestStarted).TotalSeconds);
                        request_counter = 0;
                        CancelRequest();
                        IsRequestActive = false;
                    }
                }
                else
				{
                    Logger.Debug("Starting next request.");
					request_counter = 0;
					this.StartRequest(false);
				}
            }
            catch (Exception ex)
            {
                Logger.Error("Exception in RequestTimer_Elapsed()", ex);
            }
            finally
            {
                // The lock is released before re-arming, and Start runs only while Active, so a
                // timer stopped by Deactivate stays stopped.
                Monitor.Exit(this);
                Logger.Debug("RequestTimer_Elapsed() ended.");
                if (RequestTimer != null && Active)
                {
                    RequestTimer.Start();
                }
            }
        }
    }
}
