/*
 * Connects an SMM to an OPC server and the fast primary path, and raises alarms from the SMM's own
 * status tags. Configure must run before Activate, because it creates the system group and both
 * timers and sorts the input blocks. Blocks with the same update rate share one data group, and
 * scalar and discrete blocks also go to the fast primary handler. Data-group updates become
 * KScalarValues for the OpcInputBlocks with matching tags. System-group updates reset a
 * three-minute heartbeat and drive the logbook, disconnect, NTP, device-time and setup-version
 * handling.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Timers;
using System.Xml;
using System.Xml.Serialization;
using NorsaVex.CMM.Common;
using NorsaVex.CMM.Input.CmmInputBlock;
using NorsaVex.CMM.Values;
using NorsaVex.Compass.OpcXmlClientLib;
using NorsaVex.Compass.OpcXmlClientLib.XMLService;
using NorsaVex.CMM.SamDataTypes;
using Timer = System.Timers.Timer;
using System.Runtime.InteropServices;

namespace NorsaVex.CMM.Input.Devices
{
    [XmlRoot("SMDescriptor", Namespace = "", IsNullable = false)]
    public class SmDescriptor : DeviceDescriptor
    {
        /// <summary>
        /// This is a public field rather than a property. Configure rejects an empty value, so the
        /// default "" must be overridden in the XML.
        /// </summary>
        [XmlElement] public string IPAddress = ""; // SMM IP
        /// <summary>
        /// Starts at -1 from the constructor and is passed unchanged to the fast primary handler's
        /// Configure.
        /// </summary>
        [XmlElement] public int SmmSlot { get; set; } // SMM Slot
        /// <summary>
        /// A logbook count at or above this value raises the logbook alarm. The constructor sets
        /// the default to 18000.
        /// </summary>
        [XmlElement] public int MaxLogbookEntries { get; set; }
        [XmlElement("OPCServerURL")]
        public string OpcServerUrl { get; set; }
        /// <summary>
        /// Prefix for the setup-version, logbook and date/time tag paths. Configure requires it.
        /// </summary>
        [XmlElement]
        public string SM_EquipmentID { get; set; }
        /// <summary>
        /// Prefix for the three NTP tally-code tags. Configure requires it even when SoE or NTP is
        /// off.
        /// </summary>
        [XmlElement]
        public string CI_EquipmentID { get; set; }

        /// <summary>
        /// A one-shot timer that every system-group update restarts. It only fires after three
        /// minutes with no update, and then the disconnect alarm is raised.
        /// </summary>
        private Timer HeartbeatTimer = null;

        /// <summary>
        /// Full tag paths built in ConfigureOpcSystemGroup. Incoming item names are compared
        /// against them exactly.
        /// </summary>
        private string SetupVersionTag = null;
        private string SetupLogbookTag = null;
        private string DeviceDateTag = null;
        private string DeviceTimeTag = null;
        /// <summary>
        /// Last good raw date and time values. They are kept separately because the two tags arrive
        /// as separate items.
        /// </summary>
        private int DeviceDate = 0;
        private int DeviceTime = 0;
        protected IOpcDirectAccess OpcSystemGroup = null;
        protected Timer ReconnectTimer = null;
        /// <summary>
        /// Makes activating and deactivating the data groups a no-op when they are already in that
        /// state. It also suppresses connection-lost values while the groups are off.
        /// </summary>
        protected bool OpcDataGroupsActive = false;
        /// <summary>
        /// Holds one OpcDirectAccess per distinct DeviceUpdateRate among the OPC input blocks.
        /// </summary>
        protected ArrayList OpcDataGroups = new ArrayList();
        private FastPrimaryBase FastPrimaryHandler = new SmmFastPrimaries();
        /// <summary>
        /// Parallel to NtpStates by index. A state of -1 means the tag has not yet delivered a good
        /// value.
        /// </summary>
        protected List<string> NtpStatus = new List<string>();
        protected List<int> NtpStates = new List<int>();

        /// <summary>
        /// Makes the logbook alarm edge-triggered: Set is sent once on reaching the limit and Clear
        /// once on dropping below it.
        /// </summary>
        private bool LogbookAlarmSent=false;
        private KMeasurementValue LastLogbookAlarmValue;

        /// <summary>
        /// Same edge-triggering for the connection-lost alarm driven by the heartbeat.
        /// </summary>
        private bool SmDisconnectedAlarmSent = false;
        private KMeasurementValue LastSmDisconnectedAlarmValue;

        public SmDescriptor()
        {
            SmmSlot = -1;
            MaxLogbookEntries = 18000;
        }

        /// <summary>
        /// Returns false only when the factory gives no group. The tag strings are set first, so
        /// later name comparisons work even in that case.
        /// </summary>
        protected bool ConfigureOpcSystemGroup()
        {
            // Set System Tags
            SetupVersionTag = SM_EquipmentID + "/DEVICE INFO/Setup version";
            SetupLogbookTag = SM_EquipmentID + "/LOGBOOK/Number entries";
            DeviceDateTag = SM_EquipmentID + "/DATE & TIME/Set date";
            DeviceTimeTag = SM_EquipmentID + "/DATE & TIME/Set time";

            OpcSystemGroup = OpcDirectAccessFactory.CreateInstance(OpcServerUrl, this.Alias, 2000, 0);
            if (OpcSystemGroup == null)
                return false;
            // Removing the handler before adding it keeps a single DataUpdate subscription if this
            // method runs more than once.
            OpcSystemGroup.DataUpdate -= OpcSystemGroupDataUpdate;
            OpcSystemGroup.DataUpdate += OpcSystemGroupDataUpdate;
            OpcSystemGroup.OpcStateChanged += OpcSystemGroupOpcStateChanged;

            OpcSystemGroup.AddItem(SetupVersionTag, SetupVersion);
            OpcSystemGroup.AddItem(SetupLogbookTag, 0);
            // Date/time and NTP tags are subscribed only with SoE enabled. Otherwise those
            // branches in OpcSystemGroupDataUpdate never match.
            if (CmmApplication.EnableSoE)
            {
                OpcSystemGroup.AddItem(DeviceDateTag, 0);
                OpcSystemGroup.AddItem(DeviceTimeTag, 0);
                LogbookAlarmSent = false;
                if (NtpServers > 0)
                {
                    // All three tally-code paths are listed, but only the first NtpServers are
                    // subscribed. Each state starts at -1 so the NTP check waits until every used
                    // server has reported.
                    NtpStatus.AddRange(new string[] {
                        CI_EquipmentID + "/TIME_MONITOR_1/Tallycode",
                        CI_EquipmentID + "/TIME_MONITOR_2/Tallycode",
                        CI_EquipmentID + "/TIME_MONITOR_3/Tallycode"
                    });
                    NtpStates.AddRange(new int[] { -1, -1, -1 });
                    for (int i = 0; i < NtpServers; i++)
                        OpcSystemGroup.AddItem(NtpStatus[i], 0);
                }
            }

            return true;
        }

        /// <summary>
        /// This method configures the descriptor well as its child.
        /// </summary>
        /// <param name="owner">The ILogable instance requesting configuration</param>
        /// <returns>The success of the operation</returns>
        public override bool Configure(ILoggable owner)
        {
            if (!base.Configure(owner))
                return false;

            // All four address parts are required. With any one missing, nothing is created,
            // including the timers that Activate and Deactivate use.
            if (string.IsNullOrEmpty(OpcServerUrl) || string.IsNullOrEmpty(SM_EquipmentID) || string.IsNullOrEmpty(CI_EquipmentID) || string.IsNullOrEmpty(IPAddress))
            {
                Logger.Error("Configure() Error: Some address components are empty.");
                Configured = false;
                return Configured;
            }

            bool ok = true;
            // This replaces the initial true. A failed system group makes the result false but
            // does not stop block configuration.
            ok = ConfigureOpcSystemGroup();

            HeartbeatTimer = new Timer(180000);  // 3 Minutes
            HeartbeatTimer.Elapsed += HeartbeatTimerElapsed;
            HeartbeatTimer.AutoReset = false;

            ReconnectTimer = new Timer(10000);  // 10 Seconds
            ReconnectTimer.Elapsed += ReconnectTimerElapsed;
            ReconnectTimer.AutoReset = false;

            // now we process all of our input blocks
            foreach (BaseInputBlock inpBlock in InputBlocks)
            {
                // A block that fails configuration clears ok, but the loop continues so the other
                // blocks are still set up and grouped.
                if (!inpBlock.Configure(this))
                {
                    ok &= false;
                }
                else
                {
                    if (inpBlock is OpcInputBlock)
                    {
                        OpcInputBlock ob = inpBlock as OpcInputBlock;
                        // Only OPC blocks with a non-empty URL are attached to a data group.
                        if (ob.URL.Length > 0)
                        {
                            IOpcDirectAccess sckt = null;

                            // Groups are matched by update rate alone, and the last match wins.
                            // For example, blocks at 1000, 1000 and 500 ms give two groups, and
                            // the second 1000 ms block joins the first block's group with that
                            // block's deadband.
                            foreach (IOpcDirectAccess grp in OpcDataGroups)
                            {
                                if (inpBlock.DeviceUpdateRate == grp.DeviceUpdateRate)
                                    sckt = grp;
                            }

                            if (sckt == null)
                            {
                                sckt = new OpcDirectAccess(ob.URL, "OPC:SM_ID=" + this.ID.ToString() + ", UpdateRate=" + inpBlock.DeviceUpdateRate.ToString() + ", Deadband=" + inpBlock.Deadband.ToString(), inpBlock.DeviceUpdateRate, inpBlock.Deadband);
                                OpcDataGroups.Add(sckt);
                            }

                            // Each block is added to the group's item list through a one-element
                            // list of its own.
                            InputBlockList blkList = new InputBlockList();
                            blkList.Add(inpBlock);
                            sckt.GroupBlocks.Add(inpBlock);
                            sckt.AddItems(blkList);
                        }
                    }

                    // Scalar and discrete blocks go to the fast primary handler whether or not
                    // they are OPC blocks.
                    if (inpBlock is ScalarInputBlock || inpBlock is DiscreteInputBlock)
                        FastPrimaryHandler.InputBlocks.Add(inpBlock);
                }
            }

            // Handlers are attached only after grouping is finished, so each group is subscribed
            // exactly once.
            foreach (OpcDirectAccess sckt in OpcDataGroups)
            {
                sckt.OpcStateChanged += OpcDataSockets_OpcStateChanged;
                sckt.DataUpdate += OpcDataGroupsDataUpdate;
            }

            // The fast primary configuration result is ANDed in. SetupVersion is copied after
            // Configure.
            ok &= FastPrimaryHandler.Configure(this, IPAddress, SmmSlot, false);
            FastPrimaryHandler.SetupVersion = SetupVersion;

            return EndConfigure(ok);
        }

        /// <summary>
        /// Activate the SM.
        /// This involves activating the OPC sockets and setting up events.
        /// </summary>
        /// <returns>True if activation finished successfully</returns>
        public override bool Activate(Common.KTimestamp activateTime)
        {
            if (!base.Activate(activateTime))
                return false;

            Active = true;

            // Add a handler to the SM in order to start up or deactivate the input blocks
            // depending on whether the SM's device attribute setup is VALID or INVALID
            DeviceStatusChanged += UpdateBlockConnectionStatus;

            // If the system group cannot start, the one-shot reconnect timer retries every 10 s
            // until it succeeds or the device is deactivated.
            if (!OpcSystemGroup.Activate())
                ReconnectTimer.Start();

            // Started here so that a server that never sends a system update still raises the
            // disconnect alarm after three minutes.
            HeartbeatTimer.Start();
            InputBlocks.Activate(activateTime);
            if (FastPrimaryHandler.InputBlocks.Count > 0)
                FastPrimaryHandler.Activate();

            // The data-group result is not checked. Activate still returns true when some groups
            // fail.
            ActivateOpcDataGroups(activateTime);
            return true;
        }

        /// <summary>
        /// Deactivate the Device
        /// </summary>
        public override void Deactivate(Common.KTimestamp deactivateTime)
        {
            base.Deactivate(deactivateTime);
            Active = false;
            // The timers are stopped first so their callbacks do not restart the system group or
            // raise the disconnect alarm during shutdown.
            ReconnectTimer.Stop();
            HeartbeatTimer.Stop();

            InputBlocks.Deactivate(deactivateTime);
            DeactivateOpcDataGroups(deactivateTime);
            FastPrimaryHandler.Deactivate();
            FastPrimaryHandler.Close();
            OpcSystemGroup.Deactivate();

            // Handler to start up or deactivate input blocks is removed
            // before the device is deactivated
            DeviceStatusChanged -= UpdateBlockConnectionStatus;
        }

        public bool ActivateOpcDataGroups(KTimestamp activateTime)
        {
            // The flag is set below even when some groups fail, so a repeated call does not retry
            // failed groups.
            if (OpcDataGroupsActive)
                return true;
            
            // Activate data sockets
            Logger.InfoFormat("ActivateOpcDataGroups(): SM {0}.", Alias);
            bool res = true;
            foreach (OpcDirectAccess grp in OpcDataGroups)
            {
                // Every group is activated even after a failure, and res collects whether all of
                // them succeeded.
                bool r = grp.Activate();
                res &= r;
                Logger.InfoFormat("ActivateOpcDataGroups(): SM {0}, Group {1}, result={2}.", Alias, grp.OpcGrp.Name, r);
            }

            OpcDataGroupsActive = true;
            
            return res;
        }

        public void DeactivateOpcDataGroups(KTimestamp deactivateTime)
        {
            if (!OpcDataGroupsActive)
                return;
            
            Logger.InfoFormat("DeactivateOpcDataGroups(): SM {0}", Alias);
            // Deactivate Data Sockets first
            OpcDataGroupsActive = false;
            foreach (OpcDirectAccess sckt in OpcDataGroups)
            {
                if (sckt != null)
                    sckt.Deactivate();
            }
        }

        /// <summary>
        /// Each item is compared with every input block. Every OpcInputBlock whose tag matches
        /// receives its own new KScalarValue.
        /// </summary>
        protected void OpcDataGroupsDataUpdate(OpcDirectAccess socket, ItemValue[] in_items)
        {

            foreach (ItemValue item in in_items)
            {
                // A null quality counts as good.
                qualityBits q = GetQuality(item.Quality);
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug("Socket[" + socket.GroupName + "] Raw value:" + $"Item: {item.ItemName}, Value={(item.Value != null ? item.Value.ToString() : "<null>")}, Quality={q}, ResultID={(item.ResultID != null ? item.ResultID.ToString() : "<null>")}, Timestamp={new KTimestamp(item.Timestamp)}");
                }

                foreach (BaseInputBlock block in InputBlocks)
                {
                    if (block is OpcInputBlock && ((OpcInputBlock)block).OpcTag == item.ItemName)
                    {
                        KScalarValue value = new KScalarValue();
                        // With SoE active, the item's own timestamp, converted to UTC, is used.
                        // Otherwise the time of arrival is used.
                        value.Timestamp = CmmApplication.SoEActive ? new KTimestamp(item.Timestamp.ToUniversalTime()) : KTimestamp.UtcNow;
                        value.NumericValue = 0.0;

                        if (q == qualityBits.good)
                        {
                            value.NumericValue = Convert.ToDouble(item.Value);
                            value.ErrorCode = EErrorCode.OPCGood;
                            // A good quality with a nonzero vendor field is downgraded to
                            // OPCUncertain, and the value is replaced by -1e+37.
                            if ((item.Quality != null) &&           // if item.Quality is null, the quality is good
                                (item.Quality.VendorField != 0))    // if VendorField is nonzero, there is something wrong with the value
                            {
                                value.ErrorCode = EErrorCode.OPCUncertain;
                                value.NumericValue = -1e+37;
                            }
                        }
                        else
                        {
                            // For non-good qualities the mapped error code is kept, but the value
                            // is still converted when possible. A null value becomes 0, while a
                            // non-numeric string fails conversion and becomes -1e+37 with
                            // InvalidOpcValue.
                            value.ErrorCode = ErrorCodeFromOPCQuality(q);
                            try
                            {
                                value.NumericValue = Convert.ToDouble(item.Value);
                            }
                            catch
                            {
                                value.NumericValue = -1e+37;
                                value.ErrorCode = EErrorCode.InvalidOpcValue;
                            }
                        }

                        block.ProcessValue(value);
                    }
                }
            }
        }

        /// <summary>
        /// Any callback counts as a heartbeat, including one with no items, so the heartbeat
        /// restarts before the empty check.
        /// </summary>
        protected void OpcSystemGroupDataUpdate(OpcDirectAccess socket, ItemValue[] items)
        {
            // Update System Input Blocks
            SystemTags_UpdateHeartbeat(true);
            if (items.Length <= 0)
                return;
            foreach (ItemValue item in items)
            {
                // Monitor Device Time Change
                if (item.ItemName == DeviceDateTag || item.ItemName == DeviceTimeTag)
                    SystemTags_MonitorDeviceTime(socket, item);
                if (item.ItemName == SetupVersionTag)
                    SystemTags_UpdateSetupVersion(socket, item);
                if (item.ItemName == SetupLogbookTag)
                    SystemTags_UpdateLogbookCount(socket, item);
                // The NTP check runs after every item in the batch, not only after NTP items. It
                // takes effect only once all used servers have reported.
                if (NtpServers > 0)
                {
                    if (CmmApplication.EnableSoE)
                    {
                        if (NtpStatus.Contains(item.ItemName))
                            SystemTags_UpdateNtpStatus(socket, item);

                        SystemTags_CheckNtpStatus();
                    }
                }
            }
        }

        private void SystemTags_UpdateNtpStatus(OpcDirectAccess socket, ItemValue item)
        {
            // A bad-quality item leaves the stored state unchanged. The name is known to be in
            // NtpStatus, so the offset is not -1.
            if (GetQuality(item.Quality) == qualityBits.good)
            {
                int value = Convert.ToInt32(item.Value);  // Set value to NtpState
                int offset = NtpStatus.IndexOf(item.ItemName);
                if (offset < 3)
                    NtpStates[offset] = value;
            }
        }

        /// <summary>
        /// For example, with NtpServers = 2, states {1, 5} give Valid plus Invalid, so
        /// UpdateNtpStatus(true) is called because any Valid counts. States {1, -1} contain
        /// Undefined, so nothing is reported. Only states 1 and 2 count as in sync.
        /// </summary>
        private void SystemTags_CheckNtpStatus()
        {
            StatusFlags newState = StatusFlags.None;
            for (int i = 0; i < NtpServers; i++)
            {
                if (NtpStates[i] < 0)
                    newState = newState.Insert(StatusFlags.Undefined);
                else if ((NtpStates[i] == 1) || (NtpStates[i] == 2))  // In sync
                    newState = newState.Insert(StatusFlags.Valid);
                else
                    newState = newState.Insert(StatusFlags.Invalid);
            }

            if (!newState.Contains(StatusFlags.Undefined))
            {
                UpdateNtpStatus(newState.Contains(StatusFlags.Valid));
            }
        }

        private void SystemTags_UpdateLogbookCount(OpcDirectAccess socket, ItemValue item)
        {
            // Bad-quality counts leave the alarm state unchanged. With a limit of 18000, a count
            // of 18000 sets the alarm and 17999 clears it, with no band in between.
            if (GetQuality(item.Quality) == qualityBits.good)
            {
                if (Convert.ToInt32(item.Value) >= MaxLogbookEntries)
                {
                    if (!LogbookAlarmSent)
                    {
                        Logger.InfoFormat("Max Logbook entry count in {0} reached for SM {1}. Alarm sent.", SetupLogbookTag, Alias);
                        LastLogbookAlarmValue = SendAlarmToMachines(EErrorCode.OPCAdviceOPCCallbackFailure, EAlarmChange.Set);
                        LogbookAlarmSent = true;
                    }
                }
                else if (LogbookAlarmSent)
                {
                    LogbookAlarmSent = false;
                    LastLogbookAlarmValue = SendAlarmToMachines(EErrorCode.OPCAdviceOPCCallbackFailure, EAlarmChange.Clear);
                    Logger.InfoFormat("Logbook {0} from SM {1} was cleared. Alarm off sent.", SetupLogbookTag, Alias);
                }
            }
        }

        protected void SystemTags_MonitorDeviceTime(OpcDirectAccess socket, ItemValue item)
        {
            // A bad-quality item leaves the stored value unchanged, but the combination below
            // still runs with the last good values.
            if (GetQuality(item.Quality) == qualityBits.good)
            {
                if (item.ItemName == DeviceDateTag)
                {
                    this.DeviceDate = Convert.ToInt32(item.Value);
                }
                else if (item.ItemName == DeviceTimeTag)
                {
                    this.DeviceTime = Convert.ToInt32(item.Value);
                }
            }

            // Times of 10 or less and of 235950 or more are skipped. The date and time are rebuilt
            // after every date or time item, using the latest stored value of the other.
            if (DeviceDate > 0 && DeviceTime > 0 && DeviceTime > 10 && DeviceTime < 235950)
            {
                // Both values are split into two-digit pieces, and the year is offset from 2000.
                // For example, time 143005 gives 14:30:05. A month or day of 0, or any other
                // out-of-range field, makes the DateTime constructor throw
                // ArgumentOutOfRangeException.
                DateTime dt = new DateTime(2000 + DeviceDate / 10000, (DeviceDate / 100) % 100, DeviceDate % 100,
                    DeviceTime / 10000, (DeviceTime / 100) % 100, DeviceTime % 100);

                UpdateTimeStatus((KTimestamp)dt);
            }
        }

        // takes the SMM's setup version from System Tag and updates the 'device attribute setup' text in the DataInfo tag
        private void SystemTags_UpdateSetupVersion(OpcDirectAccess socket, ItemValue item)
        {
            if (GetQuality(item.Quality) == qualityBits.good)
            {
                // Only good-quality items are forwarded, as integers, to UpdateSetupVersion.
                int setup = Convert.ToInt32(item.Value);

                UpdateSetupVersion(setup);
            }
        }

        private void SystemTags_UpdateHeartbeat(bool connected)
        {
            if (!connected)
            {
                if (!SmDisconnectedAlarmSent)
                {
                    Logger.InfoFormat("SM {0} is disconnected now. Alarm sent.", Alias);
                    LastSmDisconnectedAlarmValue = SendAlarmToMachines(EErrorCode.OPCServerConnectionLost, EAlarmChange.Set);
                    SmDisconnectedAlarmSent = true;
                }
            }
            else
            {
                // Stopping and then starting the one-shot timer restarts its full three-minute
                // interval.
                HeartbeatTimer.Stop();
                HeartbeatTimer.Start();

                // Clear is sent only if Set was sent before, so ordinary updates send no alarms.
                if (SmDisconnectedAlarmSent)
                {
                    SmDisconnectedAlarmSent = false;
                    LastSmDisconnectedAlarmValue = SendAlarmToMachines(EErrorCode.OPCServerConnectionLost, EAlarmChange.Clear);
                    Logger.InfoFormat("SM {0} is connected again. Alarm off sent.", Alias);
                }
            }
        }

        /// <summary>
        /// Runs on every device status change but acts only on the Setup flags. Valid starts the
        /// data groups when they are stopped, and Invalid stops them when they are running.
        /// </summary>
        private void UpdateBlockConnectionStatus(object sender, DeviceStatusEventArgs args)
        {
            // Start up input blocks if device attribute setup changed from INVALID to VALID
            if (!OpcDataGroupsActive && DeviceStatus.Setup.Contains(StatusFlags.Valid))
            {
                Logger.InfoFormat("UpdateBlockConnectionStatus(): state={0}, activating Input Blocks", OpcDataGroupsActive);
                // The blank line does not end the if statement: the Activate call below is still
                // its body and runs only when the handler has blocks.
                if (FastPrimaryHandler.InputBlocks.Count > 0)

                    FastPrimaryHandler.Activate();
                ActivateOpcDataGroups(KTimestamp.UtcNow);
            }

            // Deactivate input blocks if device attribute setup changed from VALID to INVALID
            if (OpcDataGroupsActive && DeviceStatus.Setup.Contains(StatusFlags.Invalid))
            {
                Logger.InfoFormat("UpdateBlockConnectionStatus(): state={0}, deactivating Input Blocks", OpcDataGroupsActive);
                DeactivateOpcDataGroups(KTimestamp.UtcNow);
                // Deactivated unconditionally here, whereas activation above depends on the block
                // count.
                FastPrimaryHandler.Deactivate();
            }
        }

        protected void OpcSystemGroupOpcStateChanged(OpcDirectAccess socket, SubscriptionState state)
        {
            Logger.InfoFormat("SystemTags_OpcStateChanged(): {0}, state: {1}", socket.GroupName, state);
        }

        protected void OpcDataSockets_OpcStateChanged(OpcDirectAccess socket, SubscriptionState state)
        {
            Logger.InfoFormat("OpcDataSockets_OpcStateChanged(): {0}, state: {1}", socket.GroupName, state);
            // Only the failed state is acted on. Every other state is just logged.
            if (state == SubscriptionState.failed)
                ReportServerDisconnected(socket.InputBlocks);
        }

        protected void ReportServerDisconnected(ArrayList blocks)
        {
            // No connection-lost values are sent while the data groups are off.
            if (!OpcDataGroupsActive) // do not provide invalid value when device is in SETUP_INVALID state
                return;

            foreach (BaseInputBlock block in blocks)
            {
                KMeasurementValue value = null;
                // Sample blocks are skipped. Every other block receives a value stamped now, with
                // OPCServerConnectionLost as its code and no numeric value set.
                if (!(block is SampleInputBlock))
                {
                    value = new KMeasurementValue();
                    value.Timestamp = (KTimestamp)DateTime.UtcNow;
                    value.ErrorCode = EErrorCode.OPCServerConnectionLost;
                    block.ProcessValue(value);
                }
            }
        }

        protected void ReconnectTimerElapsed(Object sender, ElapsedEventArgs e)
        {
            // A timer event that fires after deactivation does nothing.
            if (Active)
            {
                bool ok = OpcSystemGroup.Activate();
                Logger.InfoFormat("ReconnectTimer_Elapsed(): Reactivating SystemTags in SM {0}, result={1}.", Alias, ok);
                // The one-shot timer is restarted only on failure, which makes retries every 10 s.
                if (!ok)
                    ReconnectTimer.Start();
            }
        }

        protected void HeartbeatTimerElapsed(Object sender, ElapsedEventArgs e)
        {
            // Reached only after three minutes with no system-group update.
            SystemTags_UpdateHeartbeat(false);
        }

        private qualityBits GetQuality(OPCQuality quality)
        {
            // A null quality object counts as good, matching the data-update handling.
            return quality != null ? quality.QualityField : qualityBits.good;
        }

        /// <summary>
        /// Converts the OPC quality description to a CMM error code
        /// </summary>
        public static EErrorCode ErrorCodeFromOPCQuality(qualityBits qual)
        {
            EErrorCode errCode = EErrorCode.OPCGood;
            switch (qual)   
            {
                case qualityBits.good:
                    {
                        errCode = EErrorCode.OPCGood;
                        break;
                    }
                case qualityBits.badCommFailure:
                    {
                        errCode = EErrorCode.OPCCommFailure;
                        break;
                    }
                case qualityBits.badConfigurationError:
                    {
                        errCode = EErrorCode.OPCConfigError;
                        break;
                    }
                case qualityBits.badDeviceFailure:
                    {
                        errCode = EErrorCode.OPCDeviceFailure;
                        break;
                    }
                case qualityBits.badLastKnownValue:
                    {
                        errCode = EErrorCode.OPCLastKnown;
                        break;
                    }
                case qualityBits.badNotConnected:
                    {
                        errCode = EErrorCode.OPCNotConnected;
                        break;
                    }
                case qualityBits.badOutOfService:
                    {
                        errCode = EErrorCode.OPCOutOfService;
                        break;
                    }
                case qualityBits.badSensorFailure:
                    {
                        errCode = EErrorCode.OPCSensorFailure;
                        break;
                    }
                case qualityBits.bad:
                    {
                        errCode = EErrorCode.OPCBad;
                        break;
                    }
                // Every uncertain variant, as well as badWaitingForInitialData below, maps to
                // OPCUncertain. Any quality not listed maps to OPCUnknownFailure.
                case qualityBits.uncertain:
                case qualityBits.uncertainLastUsableValue:
                case qualityBits.uncertainSensorNotAccurate:
                case qualityBits.uncertainEUExceeded:
                case qualityBits.uncertainSubNormal:
                    {
                        errCode = EErrorCode.OPCUncertain;
                        break;
                    }
                case qualityBits.badWaitingForInitialData:
                    {
                        errCode = EErrorCode.OPCUncertain;
                        break;
                    }
                default:
                    {
                        errCode = EErrorCode.OPCUnknownFailure;
                        break;
                    }
            }
            return errCode;
        }

        /// <summary>
        /// Excluded from XML, so the prefix is fixed by the type.
        /// </summary>
        [XmlIgnore]
        public override string LoggerPrefix { get { return "SMM"; } }
    }
}
