/*
 * Watches a single scalar input and starts measurements on the listed sample input blocks whenever
 * the value moves into a different amplitude step. The steps lie on a grid of DeltaAmplitude that
 * starts one step below LowerAmplitude. CalcEvent detects step changes, and a one-shot timer of
 * TriggerDeadTime milliseconds acts as a dead time. A change seen while the timer runs only sets
 * trigger_blocks; the timer's Elapsed handler then issues one catch-up request and restarts the
 * timer. That handler runs on a timer thread and shares trigger_blocks and the request loop with
 * Calculate.
 */
namespace NorsaVex.CMM.Processing
{
    using System.Collections.Generic;
    using NorsaVex.CMM.AlarmDetector;
    using NorsaVex.CMM.Common;
    using NorsaVex.CMM.Input;
    using NorsaVex.CMM.Input.Samples;
    using NorsaVex.CMM.Monitoring;
    using NorsaVex.CMM.Values;
    using System;
    using System.Xml.Serialization;
    using System.Timers;

    /// <summary>
    /// A Class that starts the requests of the triggered input blocks whenever -
    /// the amplitude of its input crosses into another amplitude step.
    /// </summary>
    [XmlInclude(typeof (KAmplitudeTriggerBlock))]
    public class KAmplitudeTriggerBlock : KBaseProcessingBlock
    {
        /// <summary>
        /// Filled from Blocks during Configure; Calculate and the timer handler match system input
        /// IDs against it.
        /// </summary>
        private List<int> bids = new List<int>();
        private EProcessingState last_State = new EProcessingState();
        public double LowerAmplitude;
        public double DeltaAmplitude;
        public double TriggerDeadTime;
        /// <summary>
        /// last_level is the step currently held and last_value the previous input; CalcEvent
        /// compares each new input against both.
        /// </summary>
        private double last_level = 0;
        private double last_value = 0;
        DateTime last_time = DateTime.Now;
        TimeSpan ts = new TimeSpan(0, 0, 0, 0, 0);
        private bool trigger_blocks;
        Timer RequestTimer = new Timer(100);

        public KAmplitudeTriggerBlock()
        {
            Blocks              = null;
            AllowedInputTypes = new[] { typeof(KScalarValue) }; // a kind of Dynamic Values
        }

        /// <summary>
        /// Configuration Block.
        /// </summary>
        /// <param name="owner"></param>
        /// <returns></returns>
        public override bool Configure(ILoggable owner)
        {
            if (!base.Configure(owner))
            {
                return Configured;
            }

            // This timer replaces the one from the field initializer and uses TriggerDeadTime as
            // its interval in milliseconds; with AutoReset false it fires once per Start.
            RequestTimer = new Timer(TriggerDeadTime);
            RequestTimer.AutoReset = false;

            RequestTimer.Elapsed += RequestTimer_Elapsed;
            RequestTimer.Enabled = false;

            // Exactly one input and no outputs: the block only starts requests and writes no
            // register.
            Configured &= Inputs.Count == 1 && Outputs.Count == 0;

            bids.Clear();
            for (int i = 0; i < Blocks.Length; i++)
            {
                bids.Add(Blocks[i].ID);
            }

            ts = new TimeSpan(0, 0, 0, 0, 100);

            // A zero step gives CalcEvent no grid to divide by, so configuration fails.
            if (0.0 == DeltaAmplitude)
            {
                Logger.ErrorFormat(": DeltaAmplitude has wrong value = {0}", DeltaAmplitude);
                Configured = false;
            }

            return EndConfigure();
        }

        /// <summary>
        /// Activation
        /// </summary>
        /// <param name="activateTime"></param>
        /// <returns></returns>
        public override bool Activate(KTimestamp activateTime)
        {
            if (!base.Activate(activateTime))
            {
                return false;
            }

            // Clear any catch-up request left over from a previous run.
            trigger_blocks = false;

            return true;
        }

        /// <summary>
        /// Deactivation
        /// </summary>
        /// <param name="deactivateTime"></param>
        public override void Deactivate(KTimestamp deactivateTime)
        {
            if (!Configured)
            {
                return;
            }

            base.Deactivate(deactivateTime);

            // A new run then starts with neither a pending dead time nor a catch-up request.
            RequestTimer.Stop();
            RequestTimer.Enabled = false;
            trigger_blocks = false;
        }

        /// <summary>
        /// Calculation method
        /// </summary>
        /// <param name="State"></param>
        /// <returns></returns>
        public override bool Calculate(EProcessingState State)
        {
            Logger.DebugFormat("Calculate({0}) is called.", State);

            if (!base.Calculate(State))
            {
                return false;
            }

            if (!CheckInputsAllowed())
            {
                return false;
            }

            try
            {
                last_State = State;

                double NewVal = ((KScalarValue)CloneNewestInput()).NumericValue;

                // A true result means a step change outside the dead time. Every system input
                // whose ID is in bids is then requested with TriggerSource.Amplitude.
                if (CalcEvent(NewVal))
                {
                    // Only blocks whose ID is listed are started, and only SampleInputBlock
                    // instances can be requested.
                    for (int i = 0; i < CmmApplication.Instance.SystemInputs.Count; i++)
                    {
                        if (bids.Contains(CmmApplication.Instance.SystemInputs[i].ID))
                        {
                            if (CmmApplication.Instance.SystemInputs[i] is Input.CmmInputBlock.SampleInputBlock)
                            {
                                ((Input.CmmInputBlock.SampleInputBlock)CmmApplication.Instance.SystemInputs[i]).StartRequest(TriggerSource.Amplitude);
                                Logger.InfoFormat("Request Block {0}, time: {1}:{2}", CmmApplication.Instance.SystemInputs[i].ID, DateTime.Now, DateTime.Now.Millisecond);
                            }
                            else
                            {
                                Logger.ErrorFormat("What is this? ID = {0}, type= {1}", CmmApplication.Instance.SystemInputs[i].ID, CmmApplication.Instance.SystemInputs[i]);
                            }
                        }
                    }
                }

                return true;
            }
            catch (Exception exc)
            {
                Logger.ErrorFormat("Exception in Calculate: {0}", exc.Message);
                return false;
            }
        }

        [XmlArray("TriggeredMeasurements")]
        [XmlArrayItem("InputBlock", typeof(RpmIDItem))]
        public RpmIDItem[] Blocks { get; set; }

        private bool CalcEvent(double data)
        {
            bool trigger_event = false;
            double new_level = last_level;
            // offset measures the input from the grid origin LowerAmplitude - DeltaAmplitude. Only
            // values with offset >= 0 can trigger, but last_level and last_value are updated for
            // every input.
            double offset = data - (LowerAmplitude - DeltaAmplitude);

            // With LowerAmplitude 10 and DeltaAmplitude 5 the origin is 5, so data 17 gives offset
            // 12, low_level 15 and high_level 20. On a grid point such as 15, both bounds are
            // equal.
            double low_level = Math.Floor((data - (LowerAmplitude - DeltaAmplitude) )/ DeltaAmplitude) * DeltaAmplitude + (LowerAmplitude - DeltaAmplitude);
            double high_level = Math.Ceiling((data - (LowerAmplitude - DeltaAmplitude)) / DeltaAmplitude) * DeltaAmplitude + (LowerAmplitude - DeltaAmplitude);

            // The held step moves only if the previous input lay outside [low_level, high_level].
            // For data 17, last_value 12 selects 15, last_value 22 selects 20, and last_value 18
            // keeps last_level.
            if (last_value < low_level)
            {
                new_level = low_level;
            }

            if (last_value > high_level)
            {
                new_level = high_level;
            }

            if (offset >= 0.0)
            {
                if (new_level != last_level)
                {
                    // Inside the dead time the change is only remembered; otherwise the dead time
                    // starts and the change is reported at once.
                    if (RequestTimer.Enabled)
                    {
                        trigger_blocks = true;
                    }
                    else
                    {
                        trigger_blocks = false;
                        RequestTimer.Start();
                        trigger_event = true;
                    }
                }

                Logger.InfoFormat("Data={0}, LastData={1}, low_level={2}, high_level={3}, last_level={4}, active_level={5}, result={6}", data, last_value, low_level, high_level, last_level, new_level, trigger_event);
            }

            last_level = new_level;
            last_value = data;

            return trigger_event;
        }

        private void RequestTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // At most one catch-up request is issued per dead time. Clearing the flag and
            // restarting the timer means a further change in the new dead time is handled the same
            // way. Without a pending change the timer simply ends, and the next change triggers
            // immediately.
            if (trigger_blocks)
            {
                for (int i = 0; i < CmmApplication.Instance.SystemInputs.Count; i++)
                {
                    if (bids.Contains(CmmApplication.Instance.SystemInputs[i].ID))
                    {
                        if (CmmApplication.Instance.SystemInputs[i] is Input.CmmInputBlock.SampleInputBlock)
                        {
                            ((Input.CmmInputBlock.SampleInputBlock)CmmApplication.Instance.SystemInputs[i]).StartRequest(TriggerSource.Amplitude);
                            Logger.InfoFormat("Request Block {0}, time: {1}:{2}", CmmApplication.Instance.SystemInputs[i].ID, DateTime.Now, DateTime.Now.Millisecond);
                        }
                        else
                        {
                            Logger.ErrorFormat("What is this? ID = {0}, type= {1}", CmmApplication.Instance.SystemInputs[i].ID, CmmApplication.Instance.SystemInputs[i]);
                        }
                    }
                }
                trigger_blocks = false;
                RequestTimer.Start();
            }
        }

        /// <summary>
        /// Specifies what should be logged with the 'Logger' messages.
        /// </summary>
        [XmlIgnore]
        public override string LoggerPrefix
        {
            get { return "ATR"; }
        }
    } // end class
} // end namespace
