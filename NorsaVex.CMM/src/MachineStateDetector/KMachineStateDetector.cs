/*
 * Works out a machine's operating state from a list of candidate machine states and publishes it
 * whenever it changes. Configure resolves the output register and configures every candidate.
 * Execute is then called repeatedly and picks the one candidate whose limits hold, or falls back
 * to "Otherwise". On a change it writes a state value to the output register, the machine monitor
 * and the statistics collector. The currentState field carries over between calls, so only changes
 * are published, and Deactivate resets it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;

using NorsaVex.CMM.Common;
using NorsaVex.CMM.Monitoring;
using NorsaVex.CMM.Processing;
using NorsaVex.CMM.Values;

using log4net;
using System.Xml.Serialization;

namespace NorsaVex.CMM.MachineStateDetector
{
    [XmlRootAttribute("MachineStateDetector", Namespace = "", IsNullable = false)]
    public class KMachineStateDetector : KBaseProcessingBlock
    {
        /// <summary>
        /// Value used only inside Execute to mean "no candidate matched yet"; Deactivate also
        /// stores it so the next detected state always counts as a change.
        /// </summary>
        private const int InvalidState = 7;   // Internal state to indicate invalid start condition
        private const String InvalidStateName = "Undefined";

        /// <summary>
        /// Chosen when no candidate matches, when more than one matches, or when the list is empty.
        /// </summary>
        private const int DefaultState = 5;   // Default - "Otherwise"
        private const String DefaultStateName = "Otherwise";

        /// <summary>
        /// Reported only when MachineStateList is null, i.e. no candidates are configured at all.
        /// </summary>
        private const int RunningStateID = 3;   // State to indicate a running machine
        private const String RunningStateName = "Running";

        [XmlArrayItem("MachineState", IsNullable = false)]
        public KMachineState[] MachineStateList;

        /// <summary>
        /// Stays null when there are no outputs; Execute then skips writing a register but still
        /// updates the monitor.
        /// </summary>
        private KValueRegister OutputRegister;

        /// <summary>
        /// Starts as DefaultState after Configure, so a first Execute that yields "Otherwise"
        /// publishes nothing.
        /// </summary>
        private int currentState;
        private String _CurrentStateName = InvalidStateName;
        public KTimestamp _LastDetectionTime = new KTimestamp();

        [XmlIgnore]
        public override String LoggerPrefix { get { return "MSD"; } }

        [XmlIgnore]
        public override int LoggerIndex { get { return -1; } }

        /// <summary>
        /// Constructor - can be serialized
        /// </summary>
        public KMachineStateDetector()
            : base()
        {
        }

        public int CurrentState
        {
            get { return currentState; }
        }

        public override bool Configure(ILoggable owner)
        {
            if (false == base.Configure(owner))
                return false;

            // Only the first output is used; its RegisterID indexes the monitor's value registers.
            if (Outputs.Count > 0)
            {
                OutputRegister = MachineMonitor.ValueRegisters[Outputs[0].RegisterID];
            }


            Configured = true;
            // Reset on every Configure so that the change check in Execute compares against
            // "Otherwise".
            currentState = DefaultState;
            if (MachineStateList != null)
            {
                // A non-empty candidate list needs at least one input; otherwise the block stays
                // unconfigured and Execute does nothing.
                if ((0 == MachineStateList.Length) || (0 < Inputs.Count))
                {
                    foreach (KMachineState mstate in MachineStateList)
                    {
                        // AND keeps Configured false if any single candidate fails, while the loop
                        // still configures the rest.
                        Configured &= mstate.Configure(this);

                    }
                }
                else
                {
                    Configured = false;
                }
            }

            Inputs.Configure(this);
            Outputs.Configure(this);

            return EndConfigure();
        }

        public override bool Activate(KTimestamp activateTime)
        {
            if (false == base.Activate(activateTime))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Live code
        /// </summary>
        public override void Execute()
        {
            Logger.Debug("Execute() called.");

            if (!Configured)
            {
                Logger.Debug("Configuration invalid. Execution not possible.");
                return;
            }

            // With no inputs this change check is skipped, so each call re-evaluates the
            // candidates.
            if (0 < Inputs.Count)
            {
                if (!Inputs.AnyInputChanged())
                {
                    Logger.Debug("No input value changed, returning.");
                    return;
                }
            }

            int newState = RunningStateID;            // Running by default
            String newStateName = RunningStateName;

            if (null != MachineStateList)
            {
                // Sentinel so the loop can tell whether an earlier candidate already matched.
                newState = InvalidState;            // Invalid state at start of test
                newStateName = InvalidStateName;

                for (long idx = 0; idx < MachineStateList.Length; idx++)
                {
                    if (null != MachineStateList[idx])
                    {
                        if (MachineStateList[idx].CheckWithinLimits())
                        {
                            // A second match makes the result ambiguous, e.g. candidates A and B
                            // both within limits give "Otherwise" rather than A.
                            if (InvalidState != newState)
                            {         // Detected a later match - this is an error!
                                newState = DefaultState;
                                newStateName = DefaultStateName;
                                break;
                            }
                            else
                            {
                                newStateName = MachineStateList[idx].MachineStateName;
                                newState = MachineStateList[idx].MachineState;
                            }
                        }
                    }
                }

                // Reached when nothing matched, including an empty list.
                if (InvalidState == newState)
                {
                    newState = DefaultState;                    // "Otherwise" State
                    newStateName = DefaultStateName;
                }
            }

            if (currentState == newState)
            {
                Logger.Debug("Current Machine State unchanged, returning.");
                return;
            }

            // Fallback time, kept only when no input or register value exists to copy a timestamp
            // from.
            _LastDetectionTime = KTimestamp.UtcNow;
            KMachineStateValue newStateValue = new KMachineStateValue(newState);

            // Check whether we can use one of our input values for the timestamp.
            KMeasurementValue src_value = Inputs.GetNewestValue() ?? GetNewestValue();
            if (null != src_value)
            {
                // Copy general attributes - value state, error code, timestamp, value id
                src_value.CopyTo(newStateValue);

                // CopyTo also copied the source's type and error code, so both are overwritten
                // here for a state value.
                newStateValue.ValueType = EValueType.ms;
                newStateValue.ErrorCode = EErrorCode.Valid;

                // The detection time is the source value's timestamp, not the wall clock.
                _LastDetectionTime = newStateValue.Timestamp;
                Logger.InfoFormat("MachineState changed. Old state {0} ({2}), new state {1} ({3}), TimeStamp {4}."
                    , currentState, newState, _CurrentStateName, newStateName, _LastDetectionTime);
            }

            if (null != OutputRegister)
            {
                OutputRegister.MeasurementValue = newStateValue;
            }

            MachineMonitor.CurrentState = newState;
            MachineMonitor.LastDetectionTime = _LastDetectionTime;

            if (MeasurementStatisticsCollector.StatisticsActive)
            {
                if (null != this.MachineStateList)
                {
                    // Add new machine state 
                    KMachineState mstate =
                        this.MachineStateList.Where(ms => ms.MachineState == newStateValue.MachineStateValue).FirstOrDefault();
                    if (null != mstate)
                    {
                        MeasurementStatisticsCollector.Instance.ChangeMachineState(MachineMonitor.Alias, mstate.MachineStateName);
                    }
                }
                else
                {
                    MeasurementStatisticsCollector.Instance.ChangeMachineState(MachineMonitor.Alias
                        , "Default Machine State");
                }
            }

            // Updated last, so a state is recorded as current only after it has been published.
            currentState = newState;
            _CurrentStateName = newStateName;

            Logger.Debug("Execute() finished.");
        }

        public override void Deactivate(KTimestamp deactivateTime)
        {
            // InvalidState differs from the Otherwise value set by Configure, so after
            // reactivation even an "Otherwise" result is published.
            currentState = InvalidState;
            _CurrentStateName = InvalidStateName;
        }


        //
        // This method is needed because the new value from the inputs or threshold updates is only available after the call 
        // to the AnyInputChanged method. This is a shortcoming of the monitoring- old/NewValue change logic. With a rule or 
        // parameter change, both new and old values may be null
        //
        private KMeasurementValue GetNewestValue()
        {
            // Returns the value with the latest timestamp across all registers of the monitor, or
            // null when there are none; registers holding a null value are skipped.
            KMeasurementValue src_value = null;
            KValueRegister mreg = null;
            for (int i = 0; i < MachineMonitor.ValueRegisters.Count; i++)
            {
                mreg = MachineMonitor.ValueRegisters[i];
                if (null == src_value)
                {
                    src_value = mreg.MeasurementValue;
                }
                else
                {
                    if (null != mreg.MeasurementValue && src_value.Timestamp < mreg.MeasurementValue.Timestamp)
                    {
                        src_value = mreg.MeasurementValue;
                    }
                }
            }
            return src_value;
        }

    }

}
