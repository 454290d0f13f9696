using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Diagnostics.Contracts;

using NorsaVex.CMM.Common;
using NorsaVex.CMM.Monitoring;
using NorsaVex.CMM.Values;

using NorsaVex.CMM.Input.CmmInputBlock;

using log4net;

namespace NorsaVex.CMM.Input
{
    public class DeviceStatusEventArgs
    {
        public readonly DeviceStatus OldFlags;
        public readonly DeviceStatus NewFlags;

        public DeviceStatusEventArgs(DeviceStatus oldFlags, DeviceStatus newFlags)
        {
            OldFlags = oldFlags;
            NewFlags = newFlags;
        }
    }

    [XmlRootAttribute("DeviceDescriptor", Namespace = "", IsNullable = false)]
    public class DeviceDescriptor : CmmBaseBlock
    {
        public DeviceDescriptor() : base()
        {
            // -1 marks the ID and SetupVersion as not configured; they are replaced when the XML
            // provides values.
            ID = -1;
            SetupVersion = -1;
        }

        [XmlElement]
        public string Alias { get; set; }

        [XmlAttribute]
        public int ID { get; set; }

        [XmlArray("SystemInputs")]
        [XmlArrayItem(typeof(OpcInputBlock), ElementName = "OPCInputBlock")]
        [XmlArrayItem(typeof(SampleInputBlock), ElementName = "SampleInputBlock")]
        [XmlArrayItem(typeof(ScalarInputBlock), ElementName = "ScalarInputBlock")]
        [XmlArrayItem(typeof(DiscreteInputBlock), ElementName = "DiscreteInputBlock")]
        [XmlArrayItem(typeof(GeneratorBlock), ElementName = "GeneratorBlock")]
        public InputBlockList InputBlocks { get; set; }

        [XmlElement]
        public int SetupVersion { get; set; }

        [XmlArrayItem("NodeKey", IsNullable = false)]
        [XmlArray] public List<string> MachineList { get; set; }

        // ------ SoE Parameters -------
        [XmlElement("NtpServers")]
        public int NtpServers { get; set; }

        // ------ Runtime Data -------

        #region Monitoring

        private KStatusMonitor TimeEvaluator;
        /// <summary>
        /// Created only in Activate when EnableSoE is set; until then the NTP and time updates
        /// would dereference null.
        /// </summary>
        private KStatusMonitor NtpEvaluator;

        private DeviceStatus deviceStatus = new DeviceStatus();

        #endregion Monitoring

        [XmlIgnore]
        public override string LoggerPrefix { get { return "xDD"; } }

        [XmlIgnore]
        public override int LoggerIndex { get { return ID; } }

        public override bool Configure(ILoggable owner)
        {
            if (false == base.Configure(owner))
            {
                return false;
            }

            return true;
        }

        public override bool Activate(KTimestamp activateTime)
        {
            if (false == base.Activate(activateTime))
            {
                return false;
            }

            // A local status used only to build the initial NTP event; the device's deviceStatus
            // field is not changed here.
            DeviceStatus oldStatus = new DeviceStatus();

            // Do not set up SoE machinery if not used
            if (CmmApplication.EnableSoE)
            {
                TimeEvaluator = new KStatusMonitor(CmmApplication.DeviceStatusDelay);
                NtpEvaluator = new KStatusMonitor(CmmApplication.DeviceStatusDelay);

                // Initial status
                if (0 == NtpServers)
                {   // No Servers configured
                    DeviceStatus oldFlags = new DeviceStatus(oldStatus);
                    oldStatus.Ntp = StatusFlags.Invalid | StatusFlags.Disabled;
                    OnDeviceStatusChanged(new DeviceStatusEventArgs(oldFlags, oldStatus));

                    Logger.WarnFormat("Device {0} has no NTP servers configured. Disabling SoE.", Alias);
                    SendAlarmToMachines(EErrorCode.OPCSetHighEULowEUFailure, EAlarmChange.Set);
                }
                else
                {
                    oldStatus.Ntp = oldStatus.Ntp.Insert(StatusFlags.Enabled);
                }
            }

            return true;
        }

        public event EventHandler<DeviceStatusEventArgs> DeviceStatusChanged;

        //
        //  Change events
        //
        public void OnDeviceStatusChanged(DeviceStatusEventArgs status)
        {
            if (null != DeviceStatusChanged)
            {
                DeviceStatusChanged(this, status);
            }
        }

        /// <summary>
        /// The (externally known) state of the device.
        /// </summary>
        public DeviceStatus DeviceStatus
        {
            get { return deviceStatus; }
        }

        /// <summary>
        /// Method to be called from opc state machines to process a completed state check
        /// </summary>
        /// <param name="newState">Next steady state</param>
        public void UpdateNtpStatus(bool newState)
        {
            DeviceStatus oldStatus = new DeviceStatus(deviceStatus);

            /// Only check eligibility if status evaluator returned a state change indication
            StatusFlags statusChange = NtpEvaluator.UpdateStatus(newState, ref deviceStatus.Ntp);
            if (statusChange.Contains(StatusFlags.Changing))
            {   // Status changed - send info (error if not eligible)
                Logger.InfoFormat("In {0} the NTP status {1}.", Alias, NtpEvaluator.GetLastMessage());
            }

            if (SendNtpTimeAlarmIfNecessary(statusChange, ref deviceStatus.NtpValid))
            {
                OnDeviceStatusChanged(new DeviceStatusEventArgs(oldStatus, deviceStatus));
            }
        }

        /// <summary>
        /// Method to be called from opc state machines to process added time checks
        /// </summary>
        /// <param name="deviceTime">The time supplied by devcie for last check</param>
        public void UpdateTimeStatus(KTimestamp deviceTime)
        {
            DeviceStatus oldStatus = new DeviceStatus(deviceStatus);

            // Log first time value received
            KTimestamp deviceTimeDifference = new KTimestamp();

            // The first received time is logged only while the time status is still Undefined and
            // no transition is under way.
            if (deviceStatus.Time.Contains(StatusFlags.Undefined)     // Initialized but not yet received data
                && !deviceStatus.Time.Contains(StatusFlags.Changing)) // Already logged outcome
            {
                KLogger.GetLogger(typeof(CmmApplication))
                    .InfoFormat("In {0} the device time {1}", Alias, KTimestamp.LogDifference(deviceTime, deviceTimeDifference));
            }

            // Only check eligibility if status evaluator returned a state change indication
            Boolean timeValid = (((deviceTimeDifference > deviceTime)
                ? deviceTimeDifference - deviceTime
                : deviceTime - deviceTimeDifference) <= CmmApplication.AcceptableDeviation);
            StatusFlags statusChange = TimeEvaluator.UpdateStatus(timeValid, ref deviceStatus.Time);

            if (statusChange.Contains(StatusFlags.Changing))
            {   // Status changed - send info
                Logger.InfoFormat("In {0} the Device Time {1}.", Alias, TimeEvaluator.GetLastMessage());
            }

            if (SendNtpTimeAlarmIfNecessary(statusChange, ref deviceStatus.TimeValid))
            {
                OnDeviceStatusChanged(new DeviceStatusEventArgs(oldStatus, deviceStatus));
            }
        }

        /// <summary>
        /// Method to be called by OpcPoller that receives updates of the setup number
        /// </summary>
        /// <param name="setupVersion">Version last read from Setups folder of device</param>
        public void UpdateSetupVersion(int setupVersion)
        {
            bool sendEvent = false;           // OpcPoller has new setup version for us
            bool sendAlarm = false;

            DeviceStatus oldStatus = new DeviceStatus(deviceStatus);

            // Evaluate status
            if ((DeviceStatus.Setup.Contains(StatusFlags.Undefined)     // Never seen it before
                || DeviceStatus.Setup.Contains(StatusFlags.Valid))     //  or okay up to now
                && (SetupVersion != setupVersion))              // But now it is bad
            {
                deviceStatus.Setup = deviceStatus.Setup.Replace(StatusFlags.Mask, StatusFlags.Invalid);

                // Emit an error message
                Logger.ErrorFormat("Device Setup Version is invalid! Expected: {0}, received: {1}",
                SetupVersion, setupVersion);
                sendEvent = sendAlarm = true;
            }
            else if ((DeviceStatus.Setup.Contains(StatusFlags.Invalid))     // We had an invalid setup but now it is okay
                && (SetupVersion == setupVersion))
            {
                deviceStatus.Setup = deviceStatus.Setup.Replace(StatusFlags.Mask, StatusFlags.Valid);

                // Emit an information message
                Logger.InfoFormat("Device Setup Version {0} is ok again.", setupVersion);
                // Recovery also clears the alarm, because the alarm below is sent as Clear
                // whenever Setup is no longer Invalid.
                sendEvent = sendAlarm = true;

            }
            else if ((DeviceStatus.Setup.Contains(StatusFlags.Undefined))     // Revalidated version
                && (SetupVersion == setupVersion))
            {
                deviceStatus.Setup = deviceStatus.Setup.Replace(StatusFlags.Mask, StatusFlags.Valid);

                // Emit an information message
                Logger.InfoFormat("Device Setup Version {0} is ok.", setupVersion);
                // A first match needs only the event: no alarm was set before, so there is nothing
                // to clear.
                sendEvent = true;
            }

            // Broadcast status change to machine monitors, and generate alarm if required
            if (sendEvent)
            {
                OnDeviceStatusChanged(new DeviceStatusEventArgs(oldStatus, deviceStatus));
            }

            if (sendAlarm)                 // Send Alarm, clear if Valid condition
            {
                Logger.InfoFormat("Setup Version status in device {0} changed to {1}. Sending alarm to all machines.",
                    Alias, deviceStatus.Setup.ToString());
                LastSetupVersionAlarmValue = SendAlarmToMachines( EErrorCode.InconsistentSetupinSMxxxx,
                    DeviceStatus.Setup.Contains(StatusFlags.Invalid)
                    ? EAlarmChange.Set : EAlarmChange.Clear);
            }
        }

        private KMeasurementValue LastSetupVersionAlarmValue = null;

        #region Send Data
        /// <summary>
        /// Low-level method to send an alarm value to all input blocks of the device.
        /// Sample input blocks are ignored
        /// </summary>
        /// <param name="alarmCode">The error code to be processed by the input blocks</param>
        protected void SendAlarmToInputBlocks(EErrorCode alarmCode)
        {
            foreach (BaseInputBlock ib in InputBlocks)    // Foreach Input Block
            {
                // Ignore Sample Input Blocks
                if (ib is SampleInputBlock) continue;

                KMeasurementValue alarmValue = new KMeasurementValue() { ErrorCode = alarmCode };
                ib.ProcessValue(alarmValue);
            }
        }

        /// <summary>
        /// Method to send a new alarm value to all connected machines
        /// </summary>
        /// <param name="alarmCode">the error code that has changed</param>
        /// <param name="alarmChange">whether the alarm is intended to be set or cleared</param>
        protected KMeasurementValue SendAlarmToMachines(EErrorCode alarmCode, EAlarmChange alarmChange)
        {
            return CmmApplication.Instance.SendSystemAlarm(alarmCode, alarmChange, ID, MachineList);
        }

        #endregion Send Data

        private string FlagsToString(string mess)
        {
            return string.Format("Device {0}: Device Time {1}, NTP status {2}. {3}",
                Alias, deviceStatus.TimeValid ? "good" : "bad", deviceStatus.NtpValid ? "good" : "bad", mess);
        }

        /// <summary>
        /// Returns true whenever the evaluator reports Valid or Invalid, so the caller raises an
        /// event for both; ActiveAlarm makes the machine alarm set or clear only once per outage.
        /// </summary>
        private bool SendNtpTimeAlarmIfNecessary(StatusFlags returnStatus, ref Boolean targetState)
        {
            ILog log = KLogger.GetLogger(typeof(CmmApplication));
            bool retVal = false;
            if (returnStatus.Contains(StatusFlags.Valid))
            {
                targetState = true;             // Reset OPC DP SoE status

                // The alarm is cleared only when both time and NTP are good again; one recovering
                // alone keeps it active.
                if (deviceStatus.TimeValid && deviceStatus.NtpValid && deviceStatus.ActiveAlarm)
                {
                    log.Info(FlagsToString("Deactivating alarms in machines."));
                    SendAlarmToMachines(EErrorCode.OPCSetHighEULowEUFailure, EAlarmChange.Clear);
                    deviceStatus.ActiveAlarm = false;
                }
                else
                {
                    log.Info(FlagsToString("No alarms sent to machines."));
                }

                // Report status change
                retVal = true;
            }
            else if (returnStatus.Contains(StatusFlags.Invalid)) // Other return status: escalate error to machine, Do deactivate OPC DP SoE status
            {
                targetState = false;

                // Trigger alarm and error condition once
                if ((!deviceStatus.TimeValid || !deviceStatus.NtpValid)
                    && !deviceStatus.ActiveAlarm)
                {
                    log.Info(FlagsToString("Sending alarms to machines."));
                    SendAlarmToMachines(EErrorCode.OPCSetHighEULowEUFailure, EAlarmChange.Set);
                    deviceStatus.ActiveAlarm = true;

                }
                else
                {
                    log.Info(FlagsToString("Alarms were already sent."));
                }

                // Report status change
                retVal = true;
            }

            return retVal;
        }
    }

    /// <summary>
    /// Container class for a list of device descriptors.
    /// </summary>
    public class DeviceDescriptorList : System.Collections.CollectionBase
    {
        public DeviceDescriptor this[int idx]
        {
            get
            {
                // Out-of-range or negative indexes over 0 give null for high indexes; a negative
                // index still reaches List and throws.
                if ((0 < List.Count) && (idx < List.Count))
                    return (DeviceDescriptor)List[idx];
                else
                    return null;
            }
        }

        public DeviceDescriptor GetDeviceByID(int id)
        {
            foreach (DeviceDescriptor dev in this)
            {
                if (dev.ID == id)
                    return dev;
            }
            return null;
        }

        public int Add(DeviceDescriptor item)
        {
            // Null items are refused with -1 instead of being stored.
            if (null == item)
                return -1;
            else
                return List.Add(item);
        }

        public bool Configure(ILoggable owner)
        {
            // An empty list configures as successful.
            if (0 == Count) return true;

            // Assume true
            bool bReturn = true;

            foreach (DeviceDescriptor item in this)
            {
                // &= keeps configuring every device even after one fails, so all failures are
                // logged.
                bReturn &= item.Configure(owner);
            }

            return bReturn;
        }

        public bool Activate(KTimestamp activateTime)
        {
            if (0 == Count) return true;

            // Assume true
            bool bReturn = true;

            foreach (DeviceDescriptor item in this)
            {
                bReturn &= item.Activate(activateTime);
            }

            return bReturn;
        }

        public void Deactivate(KTimestamp deactivateTime)
        {
            foreach (DeviceDescriptor item in this)
            {
                item.Deactivate(deactivateTime);
            }
        }
    }
}
