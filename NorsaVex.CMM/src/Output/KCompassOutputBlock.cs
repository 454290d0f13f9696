/*
 * Sends batches of measurement values to a remote server through the generated CmmServer
 * web-service proxy and reports back, slot by slot, which values were handled. Configure builds
 * the proxy, the shared ServerID, the three padlocks and the optional timers, so it has to run
 * before Activate or any send. Activate reads the system and setup versions through UpdateState,
 * starts the keep-alive and MoD timers and sends startup clear states. OutputData sorts values by
 * kind and output address and sends each kind in chunks, and every request overwrites
 * ServerID.timeStamp. connectionLostFlag, isDbAlive, CurrentState and the static
 * HighestValueTimestamp are shared by the timer callbacks and the output path.
 */
using System;
using System.Collections;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Web.Services.Protocols;
using NorsaVex.CMM.Input;
using NorsaVex.CMM.Common;
using NorsaVex.CMM.Values;
using log4net;
using System.Timers;
using NorsaVex.CMM.cvmWebService;
using Vs = NorsaVex.CMM.cvmWebService.SetupVariable;
using System.Globalization;
using System.Diagnostics;
using CmmPerfmon;
using Timer = System.Timers.Timer;

namespace NorsaVex.CMM.Output
{
    public class KCompassOutputBlock : KBaseOutputBlock
    {
        /// <summary>
        /// Used by every Monitor.TryEnter in this class. When a lock is still held after 5000 ms,
        /// the caller logs and returns without sending. Output values skipped that way keep Handled
        /// false, so they stay queued.
        /// </summary>
        private const int MonitorLockWaitTimeout = 5000; // ms after which the monitor lock will give up

        /// <summary>
        /// UpdateState compares this with BackendCmmIVersion from the about service. Any other
        /// number puts SystemVersionInvalid into the state, and SetCurrentState then raises
        /// OnInvalidVersion.
        /// </summary>
        public const int SystemVersion = 17;
        /// <summary>
        /// A single identity object goes with every request. Each call writes the current time into
        /// its timeStamp first, so KeepAlive, MoD_Check and the output calls all overwrite the same
        /// field even though they hold different locks.
        /// </summary>
        private Id ServerID;
        private CmmServer WebService;

        /// <summary>
        /// Set by LogCVMConnectionLost. Cleared only in UpdateConnectionLostFlag, and only after a
        /// fresh version check finds both versions valid. While it is set and the versions are
        /// valid, OutputData hands every value back unhandled.
        /// </summary>
        private bool connectionLostFlag;
        /// <summary>
        /// Holds the result of the last startup ClearStates call made by Activate or OutputData.
        /// While it is false, each OutputData call retries the startup clear states before it sends
        /// anything.
        /// </summary>
        private bool clearStatesSentFlag;
        /// <summary>
        /// Keeps consecutive ClearStates failures from flooding the log. Only the first failure in
        /// a row logs its error entries, and the next success logs one recovery line and resets the
        /// flag.
        /// </summary>
        private bool clearStatesFailedFlag;
        private Timer KeepAliveTimer;
        private Timer MoDTimer;
        /// <summary>
        /// Time of day parsed from ScheduledExecution in Configure. MoD_Check compares it with the
        /// local clock on every tick.
        /// </summary>
        private TimeSpan scheduledTime;
        /// <summary>
        /// Set when a scheduled MoD run fires and cleared once a check falls outside the 5-second
        /// window. This makes the run fire once per window even though several polls land inside
        /// it.
        /// </summary>
        private bool scheduledFlag;

        /// <summary>
        /// -1 marks both versions as not yet read, and Undefined marks the state as not yet
        /// checked. UpdateState replaces both.
        /// </summary>
        public KCompassOutputBlock()
        {
            this._currentSystemVersion = -1;
            this._currentSetupVersion = -1;
            this._currentState = ServerConnectionState.Undefined;
        }

        [XmlElement]
        public string Server { get; set; }
        [XmlElement]
        public string Database { get; set; }
        [XmlElement("WebService")]
        public string WebServicePath { get; set; }

        public string ServerURL
        {
            get { return "http://" + Server + WebServicePath; }
        }
        [XmlElement]
        public string RequesterID { get; set; }
        [XmlElement]
        public int KeepAliveInterval { get; set; }
        [XmlElement]
        public int WebServiceTimeout { get; set; }
        [XmlElement]
        public string ScheduledExecution { get; set; }
        [XmlArray("MachineList")]
        [XmlArrayItem("NodeKey", IsNullable = false)]
        public List<string> MachineList { get; set; }

        /// <summary>
        /// Static, so all instances share it. It only moves forward. ClearStates stamps its
        /// requests with it, which keeps clear states from being older than any value timestamp
        /// recorded here.
        /// </summary>
        private static KTimestamp HighestValueTimestamp = new KTimestamp(DateTime.MinValue);      

        #region UTIL

        /// <summary>
        /// Update the cached "latest" timestamp if the given measurement timestamp is newer
        /// </summary>
        /// <param name="measurement">Measuremnt to be checked</param>
        /// <returns>True if the cached timestamp was updated, false otherwise</returns>
        private bool UpdateHighestTimestamp(KMeasurementValue measurement)
        {
            // A null measurement counts as not newer and leaves the cache unchanged.
            if (measurement == null)
            {
                return false;
            }
            else
            {
                return UpdateHighestTimestamp(measurement.Timestamp);
            }
        }

        /// <summary>
        /// Update the cached "latest" timestamp if the given timestamp is newer
        /// </summary>
        /// <param name="timestamp">Timestamp to be checked</param>
        /// <returns>True if the cached timestamp was updated, false otherwise</returns>
        private bool UpdateHighestTimestamp(KTimestamp timestamp)
        {
            if (timestamp == null)
            {
                return false;
            }
            else if (HighestValueTimestamp < timestamp)
            {
                // Stores a clone rather than the caller's instance, so the cache is a separate
                // object from the value passed in.
                HighestValueTimestamp = (KTimestamp)timestamp.Clone();
                return true;
            }
            else
            {
                return false;
            }
        }

        private string ConvertDateTime(DateTime TimeStamp)
        {
            // Invariant culture, two fractional digits and no zone suffix. The "ff" specifier
            // truncates, so 12:34:56.789 becomes "12:34:56.78". Callers pass either UTC now or a
            // value's own timestamp.
            return TimeStamp.ToString("yyyy-MM-ddTHH:mm:ss.ff", CultureInfo.InvariantCulture);
        }

        private MeasKindEnum GetCVMMeasKind(EValueType vt)
        {
            // BackendEnumAttribute maps the value type to a backend enum. When no mapping exists,
            // the kind falls back to CMKNOMON, and otherwise the result is cast to MeasKindEnum.
            Enum elem = BackendEnumAttribute.GetEnum(vt);

            if (elem == null)
            {
                return MeasKindEnum.CMKNOMON;
            }
            else
            {
                return (MeasKindEnum)elem;
            }
        }


        private void LogCVMConnectionLost()
        {
            // Logs only on the change from connected to lost, so a run of failures produces one
            // error line. isDbAlive is cleared every time, which makes IsConsumeFifoAllowed return
            // false.
            if (!this.connectionLostFlag)
            {
                Logger.Error("Lost connection to CVM.");
            }

            this.connectionLostFlag = true;

            isDbAlive = false;
        }

        private void LogMsgRequestStarted(string reqType)
        {
            Logger.DebugFormat("Started webservice request for {0}...", reqType);
        }

        private void LogMsgRequestFinished(string reqType)
        {
            Logger.DebugFormat("Finished webservice request for {0}.", reqType);
        }

        private void LogMsgRequestFinished(string reqType, string result)
        {
            Logger.DebugFormat("Finished webservice request for {0} Result: {1}.", reqType, result);
        }

        /// <summary>
        /// Applies one Handled value to a whole batch. Send failures use false so the values stay
        /// queued, and full success uses true.
        /// </summary>
        private void SetHandledStateInValues(ArrayList list, bool state)
        {
            if (list != null && list.Count > 0)
            {
                foreach (ValueItem v in list)
                {
                    v.Handled = state;
                }
            }
        }
        #endregion

        #region Alarm creation util
        /// <summary>
        /// Callers fill in alarmFlag and plantAlarm afterwards. The kind is always CMKNOMON because
        /// the alarm is not tied to a measurement kind.
        /// </summary>
        private Alarm CreateAlarmObject(DateTime timeStamp, string outAddr)
        {
            Alarm alarmObj = new Alarm();
            alarmObj.timeStamp = ConvertDateTime(timeStamp);
            alarmObj.measHeader = new MeasHeader();
            alarmObj.measHeader.nodeKey = outAddr;
            alarmObj.measHeader.kind = MeasKindEnum.CMKNOMON;
            alarmObj.alarmKind = AlarmKindEnum.CAKPlantAlarmKind;
            return alarmObj;
        }
        #endregion

        /// <summary>
        /// Copies each item's Handled flag into the result slot at its original index. Indexes
        /// outside the array are skipped. OutputData never passes the error table here, so
        /// error-value slots keep whatever base.OutputData put in them.
        /// </summary>
        private void SetOutputReturnValues(bool[] retValues, Hashtable valueList)
        {
            if (retValues != null && valueList != null && valueList.Count > 0)
            {
                foreach (ArrayList list in valueList.Values)
                {
                    if (list != null && list.Count > 0)
                    {
                        foreach (ValueItem v in list)
                        {
                            if (v.Index >= 0 && v.Index < retValues.Length)
                            {
                                retValues[v.Index] = v.Handled;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// isDbAlive is set by Activate and by successful keep-alives. It is cleared by
        /// LogCVMConnectionLost and by CECDBNOTALIVE replies.
        /// </summary>
        public override bool IsConsumeFifoAllowed()
        {
            return isDbAlive;
        }

        #region KeepAlive handling
        public void KeepAlive()
        {
            // An inactive block sends nothing. The timer handler also checks Active before it
            // restarts the timer.
            if (!Active)
            {
                return;
            }

            // If a previous KeepAlive still holds the lock after the timeout, this cycle is
            // skipped. The return happens before the try block, so the finally never releases a
            // lock that was not taken.
            if (!Monitor.TryEnter(keepAlivePadlock, MonitorLockWaitTimeout))
            {
                Logger.ErrorFormat("KeepAlive() call timed out after {0} ms", MonitorLockWaitTimeout);
                return;
            }

            try
            {
                Logger.Info("Sending KeepAlive message to compass Webserver");
                ServerID.timeStamp = ConvertDateTime( DateTime.UtcNow );
                LogMsgRequestStarted("KeepAlive");
                // A transport failure surfaces as a WebException and is handled below as a lost
                // connection.
                ErrReturn[] errs = this.WebService.keepalive(ServerID);
                LogMsgRequestFinished("KeepAlive");

                // A null or empty error array counts as success, as does CECALLOK in errs[0];
                // on success reconnection is handled. Only errs[0] is looked at.
                if (errs != null && errs.Length > 0)
                {
                    errEnum e = errs[0].err;
                    if (e != errEnum.CECALLOK)
                    {
                        Logger.WarnFormat("KeepAlive() failed. Error: {0}.", e);
                        LogCVMConnectionLost();

                        // Retrigger Version checking, if the problem is caused by a broken setup version
                        if (e == errEnum.CECSETUPWRONG)
                        {
                            // A wrong-setup reply triggers a fresh version read.
                            // LogCVMConnectionLost above has already set connectionLostFlag, so a
                            // later success must again find both versions valid.
                            UpdateState();
                        }

                        // Reset the states. HandleMeasurementValues will handle connection switch back in case of successfull communication
                        if (e == errEnum.CECDBNOTALIVE)
                        {
                            isDbAlive = false;
                        }
                    }
                    else
                    {
                        // On success the database is treated as alive. UpdateConnectionLostFlag
                        // re-checks the versions only if the connection had been marked lost.
                        isDbAlive = true;
                        UpdateConnectionLostFlag();
                    }
                }
                else
                {
                    isDbAlive = true;
                    UpdateConnectionLostFlag();
                }
            }
            catch (WebException e)
            {
                Logger.ErrorFormat("System.Net.WebException in KeepAlive. Status: {0} Message: {1}", e.Status, e.Message);
                LogMsgRequestFinished("KeepAlive", "WebException");
                LogCVMConnectionLost();
            }
            catch (InvalidOperationException)
            {
                // Logged only. Unlike the other two catches, this leaves the connection state as
                // it was.
                LogMsgRequestFinished("KeepAlive", "InvalidOperationException"); 
            }
            catch (Exception ex)
            {
                // Any other exception goes to the global handler and also counts as a lost
                // connection.
                Logger.Error(string.Format("Exception in KeepAlive. Message: {0} ExceptionType: {1}.", ex.Message, ex.GetType()), ex);
                CmmExceptionHandler.Handler.HandleException( ex );
                LogMsgRequestFinished("KeepAlive", "Exception");
                LogCVMConnectionLost();
            }
            finally
            {
                Monitor.Exit(this.keepAlivePadlock);
            }
        }

        /// <summary>
        /// Runs after each successful keep-alive and MoD poll. It does nothing while the connection
        /// is considered up.
        /// </summary>
        private void UpdateConnectionLostFlag()
        {
            if (this.connectionLostFlag)
            {
                Logger.Warn("KeepAlive(): Connection to CVM reestablished.");

                // Reads both versions again before the lost flag may be cleared.
                UpdateState();

                // The state must equal exactly the two valid flags. Any extra bit, such as an
                // error flag, keeps the connection marked lost, and the next success tries again.
                if (this.CurrentState == (ServerConnectionState.SystemVersionValid | ServerConnectionState.SetupVersionValid))
                {
                    if (this.connectionLostFlag)
                    {
                        Logger.Warn("KeepAlive(): System and Setup Version are valid.");
                    }

                    this.connectionLostFlag = false;
                }
            }
        }

        private void KeepAliveTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Stopping the timer before the call means a slow request cannot overlap the next
            // tick, even though the timer has AutoReset set. The timer is restarted only while the
            // block is active.
            StopKeepAliveTimer();
            KeepAlive();

            if (this.Active)
            {
                StartKeepAliveTimer();
            }
        }

        private void StartKeepAliveTimer()
        {
            if (this.KeepAliveTimer != null)
            {
                this.KeepAliveTimer.Start();
            }
        }

        private void StopKeepAliveTimer()
        {
            if (this.KeepAliveTimer != null)
            {
                this.KeepAliveTimer.Stop();
            }
        }

        /// <summary>
        /// Stopping and then starting a System.Timers.Timer restarts its interval. Successful sends
        /// call this, so a keep-alive goes out only after a full interval without successful
        /// traffic.
        /// </summary>
        private void ResetKeepAliveTimer()
        {
            StopKeepAliveTimer();

            if (this.Active)
            {
                StartKeepAliveTimer();
            }
        }

        #endregion

        #region MoD handling
        private void StartMoDTimer()
        {
            // Starts the timer only if it is not already running, so a running poll cycle is left
            // as it is.
            if (this.MoDTimer != null && !this.MoDTimer.Enabled)
            {
                this.MoDTimer.Start();
            }
        }


        private void StopMoDTimer()
        {
            if (this.MoDTimer != null)
            {
                this.MoDTimer.Stop();
            }
        }

        private void ResetMoDTimer()
        {
            StopMoDTimer();

            if (this.Active)
            {
                StartMoDTimer();
            }
        }

        /// <summary>
        /// Handles two triggers on each tick. One is a local scheduled run at ScheduledExecution,
        /// and the other is the list of node keys returned by GetMoDList. Both end in
        /// CmmApplication.ProcessMoD_Cmd with an input block ID.
        /// </summary>
        public void MoD_Check()
        {
            if (!Monitor.TryEnter(modPadlock, MonitorLockWaitTimeout))
            {
                Logger.ErrorFormat("MoD_Check() call timed out after {0} ms", MonitorLockWaitTimeout);
                return;
            }

            try
            {
                if (!Active)
                {
                    return;
                }

                //scheduled Execution
                if (!string.IsNullOrEmpty(ScheduledExecution))
                {
                    // Local time of day is compared with scheduledTime, and Duration makes the
                    // difference absolute. For example, with a scheduled time of 06:00:00 and a
                    // check at 06:00:03 the difference is 3 s, which is inside the window, so the
                    // run fires.
                    TimeSpan currentTime = DateTime.Now.TimeOfDay;
                    TimeSpan timeDiff = (currentTime - this.scheduledTime).Duration();

                    if (timeDiff < TimeSpan.FromSeconds(5))
                    {
                        if (!this.scheduledFlag)
                        {
                            this.scheduledFlag = true;

                            if (CmmApplication.Instance.MoDNodeKeyTable.Configured)
                            {
                                foreach (Input.CmmInputBlock.NodeKeyItem nkItem in CmmApplication.Instance.MoDNodeKeyTable.NodeKeyItem)
                                {
                                    int iblkid = nkItem.ItemID;
                                    // Only node-key items with a positive ItemID are forwarded as
                                    // input block IDs.
                                    if (iblkid > 0)
                                    {
                                        Logger.InfoFormat("Sending scheduled MoD Request for NodeKey {0} for InputBlock {1} to application", nkItem.NodeKey, iblkid);
                                        CmmApplication.ProcessMoD_Cmd(iblkid);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        this.scheduledFlag = false;
                    }
                }

                ServerID.timeStamp = ConvertDateTime(DateTime.UtcNow);
                // The server is polled on every tick, whether or not the scheduled run fired.
                MoDCommand[] modCommands = this.WebService.GetMoDList(ServerID);

                // Returned commands are ignored unless the MoD node key table is configured.
                if ((modCommands != null) && CmmApplication.Instance.MoDNodeKeyTable.Configured)
                {
                    for (int i = 0; i < modCommands.Length; i++)
                    {
                        // The command text is used as a node key. FindInputBlocks can return
                        // several input blocks, and each one gets its own ProcessMoD_Cmd call.
                        string nodeKey = modCommands[i].command;

                        if (nodeKey != null)
                        {
                            Logger.InfoFormat("MoD Request for NodeKey {0} received", nodeKey);

                            foreach (int iblkid in CmmApplication.Instance.MoDNodeKeyTable.FindInputBlocks(nodeKey))
                            {
                                Logger.InfoFormat("Sending MoD Request for NodeKey {0} for InputBlock {1} to application", nodeKey, iblkid);
                                CmmApplication.ProcessMoD_Cmd(iblkid);
                            }
                        }
                    }
                }

                // A successful poll also serves as a connectivity check and can clear
                // connectionLostFlag.
                UpdateConnectionLostFlag();
            }
            catch(WebException ex)
            {
                Logger.ErrorFormat("System.Net.WebException in MoD_Check. Status: {0} Message: {1}", ex.Status, ex.Message);
                LogMsgRequestFinished("MoD_Check", "WebException");
                LogCVMConnectionLost();
            }
            catch (InvalidOperationException ex)
            {
                Logger.WarnFormat("MoD_Check: InvalidOperationException={0} ({1})", ex.Message, ex);
                LogMsgRequestFinished("MoD_Check", "InvalidOperationException");
            }
            catch (Exception ex)
            {
                // Unlike KeepAlive, a general exception here does not mark the connection as lost.
                Logger.Error(string.Format("Exception in MoD_Check. Message: {0} ExceptionType: {1}.", ex.Message, ex.GetType()), ex);
                CmmExceptionHandler.Handler.HandleException( ex );
                LogMsgRequestFinished("MoD_Check", "Exception");
            }
            finally
            {
                Monitor.Exit(modPadlock);
            }
        }
        #endregion

        #region Clear state Handling
        /// <summary>
        /// Sends one ClearState per MachineList entry, either the startup call or the closedown
        /// call, under outputPadlock. It returns true only when the reply is empty or its first
        /// entry is CECALLOK. A lock timeout, error codes and exceptions all return false.
        /// </summary>
        private bool ClearStates(bool closedown)
        {
            string closingString = closedown ? " Closedown" : " Startup";
            Logger.Info("ClearStates: Sending" + closingString);

            if (!Monitor.TryEnter(outputPadlock, MonitorLockWaitTimeout))
            {
                Logger.ErrorFormat("ClearStates() call timed out after {0} ms", MonitorLockWaitTimeout);
                return false;
            }

            try
            {
                // Pushes the current UTC time into the cache. If a value timestamp is already
                // later, that later time is kept and used, so the clear state is never older than
                // data already recorded.
                if (!UpdateHighestTimestamp(new KTimestamp(DateTime.UtcNow)))
                {
                    // Message if system date time is wrong (!)
                    TimeSpan diff = HighestValueTimestamp - new KTimestamp();
                    // For example, a cached timestamp 30 s ahead gives a difference of 30 s, which
                    // is over the 10 s limit, so an error line reports 30 seconds. A gap of 8 s
                    // stays silent.
                    if (diff > TimeSpan.FromSeconds(10))
                    {
                        Logger.ErrorFormat("ClearStates() had to use future timestamp {0}. Communication will be lost for {1} seconds", HighestValueTimestamp, diff.TotalSeconds);
                    }
                }

                ServerID.timeStamp = ConvertDateTime( HighestValueTimestamp );
                ErrReturn[] errRet;

                // If MachineList is null this line throws. The outer catch logs it and the method
                // returns false.
                ClearState[] cState = new ClearState[this.MachineList.Count];
                for (int i = 0; i < this.MachineList.Count; i++)
                {
                    cState[i] = new ClearState();
                    // Every ClearState shares the ServerID timestamp, which comes from
                    // HighestValueTimestamp.
                    cState[i].timeStamp = ServerID.timeStamp;
                    cState[i].measHeader = new MeasHeader();
                    cState[i].measHeader.nodeKey = this.MachineList[i];
                }

                try
                {
                    LogMsgRequestStarted("ClearStates -" + closingString);

                    if (!closedown)
                    {
                        errRet = this.WebService.clearstateStartup(ServerID, cState);
                    }
                    else
                    {
                        errRet = this.WebService.clearstateClosedown(ServerID, cState);
                    }

                    LogMsgRequestFinished("ClearStates -" + closingString);

                    // The same success rule as SetErrReturnToValues: a null or empty reply, or
                    // CECALLOK in the first entry, counts as success.
                    if (errRet == null || errRet.Length == 0 || errRet[0].err == errEnum.CECALLOK)
                    {
                        // A successful clear state counts as traffic and postpones the next
                        // keep-alive.
                        ResetKeepAliveTimer();
                        // Check after successfull communication
                        if (this.clearStatesFailedFlag)
                        {
                            Logger.ErrorFormat("ClearStates finally succeeded (Not an error).");
                            this.clearStatesFailedFlag = false;
                        }
                        return true;
                    }
                    else
                    {
                        if (!this.clearStatesFailedFlag)
                        {
                            // Each error entry is logged, but only on the first failure of a run.
                            for (int i = 0; i < errRet.Length; i++)
                            {
                                Logger.ErrorFormat("ClearStates failed. Index: {0} ; ErrNum: {1}.", i, errRet[i].err);
                            }
                        }
                        this.clearStatesFailedFlag = true;
                    }
                }
                catch (WebException e)
                {
                    Logger.ErrorFormat("System.Net.WebException in ClearStates. Status: {0}. Message: {1}", e.Status, e.Message);
                    LogMsgRequestFinished("ClearStates -" + closingString, "WebException");
                    LogCVMConnectionLost();
                }
                catch (Exception e)
                {
                    Logger.Error("Exception in ClearStates().", e);
                    CmmExceptionHandler.Handler.HandleException(e);
                    LogMsgRequestFinished("ClearStates -" + closingString, "Exception");
                    LogCVMConnectionLost();
                }
            }
            catch (Exception e)
            {
                Logger.Error("Exception in CompassOutputBlock: ClearStates", e);
                CmmExceptionHandler.Handler.HandleException(e);
            }
            finally
            {
                // Always releases the lock. Every path that does not return true inside the try
                // falls through to the false return below.
                Monitor.Exit(outputPadlock);
            }

            return false;
        }
        #endregion

        #region OutputData Handling
        protected override bool[] OutputData(KMeasurementValue[] measValues)
        {
            // The base result is the starting point. Slots stay as the base set them unless they
            // are overwritten below.
            bool[] retArr = base.OutputData(measValues);

            if (!Configured)
            {
                Logger.Debug("OutputData() was called, but Configure() had failed.");
                return retArr;
            }

            // SetBoolArrayToState marks the whole batch with false. This covers a lost connection
            // while both versions are valid. In the version-invalid case below, retArr is returned
            // untouched.
            if (this.connectionLostFlag && this.CurrentState.Contains(ServerConnectionState.SystemVersionValid | ServerConnectionState.SetupVersionValid))
            {
                // Give up all measurements as we know something isn't working now.
                SetBoolArrayToState(retArr, false);
                return retArr;
            }
            else if (this.connectionLostFlag && this.CurrentState.Contains(ServerConnectionState.SetupVersionInvalid) || this.CurrentState.Contains(ServerConnectionState.SystemVersionInvalid))
            {
                // Don't set return array (and drop measurements), since they may drop out of the measurement Fifo here.
                // Versions might be corrected soon
                return retArr;
            }

            // The startup clear states are retried on each call until one succeeds. Until then,
            // every value in the batch is handed back unhandled.
            if (!this.clearStatesSentFlag)
            {
                this.clearStatesSentFlag = ClearStates(false);

                if (!this.clearStatesSentFlag)
                {
                    SetBoolArrayToState(retArr, false);
                    return retArr;
                }
            }

            // One table per output kind, each keyed by OutputAddress and holding an ArrayList of
            // ValueItem. The Ignore table collects items that are already marked handled, so they
            // are dropped rather than retried.
            Hashtable fillList_Error = new Hashtable();
            Hashtable fillList_Scalar = new Hashtable();
            Hashtable fillList_Alarm = new Hashtable();
            Hashtable fillList_Array = new Hashtable();
            Hashtable fillList_MultiArray = new Hashtable();
            Hashtable fillList_MachineState = new Hashtable();
            Hashtable fillList_Ignore = new Hashtable();

            for (int i = 0; i < measValues.Length; i++)
            {
                KMeasurementValue value = measValues[i];
                Hashtable hashtable = null;
                
                ValueItem item = new ValueItem();
                // Index links the item back to its slot in retArr, and SetOutputReturnValues uses
                // it to write the result.
                item.Index = i;
                item.Value = measValues[i];
                item.Handled = false;

                // Only an invalid KErrorValue is forwarded, and it goes out as a system alarm. Any
                // other invalid value is logged and dropped.
                if (value.ValueState == EValueState.Invalid)
                {
                    if (value is KErrorValue)
                    {
                        UpdateHighestTimestamp(value);
                        hashtable = fillList_Error;
                    }
                    else
                    {
                        Logger.WarnFormat("Type '{0}' of Value unexpected: {1}", value.GetType(), value.DumpString());
                        item.Handled = true;
                        hashtable = fillList_Ignore;
                    }
                }
                else if (value.ValueState == EValueState.Valid || value.ValueState == EValueState.Deactivated)
                {
                    // This test checks the exact type, so only plain KMeasurementValue instances
                    // match here. They are copied into a new KScalarValue carrying the -1e37
                    // marker, while the original value object is left unchanged.
                    if (value.ValueState == EValueState.Deactivated && value.GetType() == typeof(KMeasurementValue))
                    {
                        UpdateHighestTimestamp(value);
                        KScalarValue tmpScal = new KScalarValue(); value.CopyTo(tmpScal);
                        tmpScal.NumericValue = -1e37; // Arbitrary value larger than -3.4e38
                        item.Value = tmpScal;
                        hashtable = fillList_Scalar;
                    }
                    else if (value is KScalarValue)
                    {
                        UpdateHighestTimestamp(value);
                        // A deactivated scalar has its own NumericValue overwritten in place,
                        // unlike the copy made in the branch above.
                        if(value.ValueState == EValueState.Deactivated)
                        {
                            (value as KScalarValue).NumericValue = -1e37; // Arbitrary value larger than -3.4e38
                        }
                        hashtable = fillList_Scalar;
                    }
                    else if (value is KAlarmValue)
                    {
                        UpdateHighestTimestamp(value);
                        hashtable = fillList_Alarm;
                    }
                    else if (value is KMultiArrayValue)
                    {
                        // KMultiArrayValue is tested before KArrayValue, so a value that matches
                        // both goes to the segmented table.
                        UpdateHighestTimestamp(value);
                        hashtable = fillList_MultiArray;
                    }
                    else if (value is KArrayValue)
                    {
                        UpdateHighestTimestamp(value);
                        hashtable = fillList_Array;
                    }
                    else if (value is KMachineStateValue)
                    {
                        UpdateHighestTimestamp(value);
                        KScalarValue vtmp = new KScalarValue(); 
                        value.CopyTo(vtmp);
                        // A machine state is sent as a scalar whose value is MachineStateValue,
                        // and it is later passed through OutputScalar.
                        vtmp.NumericValue = (value as KMachineStateValue).MachineStateValue;
                        item.Value = vtmp;
                        hashtable = fillList_MachineState;
                    }
                    else if (value is KErrorValue)
                    {
                        UpdateHighestTimestamp(value);
                        Logger.WarnFormat("ErrorValue without ErrorCode unexpected: {0}", value.DumpString());
                        item.Handled = true;
                        hashtable = fillList_Ignore;
                    }
                    else
                    {
                        Logger.WarnFormat("Type '{0}' of Value invalid: {1}", value.GetType(), value.DumpString());
                        item.Handled = true;
                        hashtable = fillList_Ignore;
                    }
                }
                else
                {
                    // Values whose state is neither Invalid, Valid nor Deactivated are dropped as
                    // handled.
                    item.Handled = true;
                    hashtable = fillList_Ignore;
                }

                // Items are grouped by the output address of the value being sent, which for
                // converted values is the copy. Hashtable enumeration order is not defined, so
                // items within a kind may be sent in a different order from measValues.
                ArrayList list = hashtable[item.Value.OutputAddress] as ArrayList;
                if (list == null)
                {
                    list = new ArrayList();
                    hashtable.Add(item.Value.OutputAddress, list);
                }
                
                list.Add(item);
            }

            string sendMessage = "Sent {0} items in {1} ms";
            // Started before the error send, so the first timing logged covers both the errors and
            // the scalars.
            Stopwatch sw = Stopwatch.StartNew();

            // First all Errors
            if (fillList_Error.Count > 0)
            {
                // Errors are sent before any data, chunked by the scalar limit, and go out as
                // system alarms through OutputError.
                OutputTable(fillList_Error, MaxSaveCountScalar, OutputError);
            }

            Logger.Debug("Scalars:");
            if (fillList_Scalar.Count > 0)
            {
                OutputTable(fillList_Scalar, MaxSaveCountScalar, OutputScalar);
            }
            sw.Stop(); Logger.Debug(String.Format(sendMessage, fillList_Scalar.Count, sw.ElapsedMilliseconds));

            sw = Stopwatch.StartNew(); 
            Logger.Debug("Alarms:");
            if (fillList_Alarm.Count > 0)
            {
                OutputTable(fillList_Alarm, MaxSaveCountAlarm, OutputAlarm);
            }
            sw.Stop(); Logger.Debug(String.Format(sendMessage, fillList_Alarm.Count, sw.ElapsedMilliseconds));

            sw = Stopwatch.StartNew(); 
            Logger.Debug("Arrays:");
            if (fillList_Array.Count > 0)
            {
                OutputTable(fillList_Array, MaxSaveCountArray, OutputArray);
            }
            sw.Stop(); Logger.Debug(String.Format(sendMessage, fillList_Array.Count, sw.ElapsedMilliseconds));

            sw = Stopwatch.StartNew(); 
            Logger.Debug("MachineStates:");
            if (fillList_MachineState.Count > 0)
            {
                // Machine states reuse the scalar limit and the scalar sender, because they were
                // converted to KScalarValue above.
                OutputTable(fillList_MachineState, MaxSaveCountScalar, OutputScalar);
            }
            sw.Stop(); Logger.Debug(String.Format(sendMessage, fillList_MachineState.Count, sw.ElapsedMilliseconds));

            sw = Stopwatch.StartNew(); 
            Logger.Debug("SegmentedMeas:");
            if (fillList_MultiArray.Count > 0)
            {
                OutputTable(fillList_MultiArray, MaxSaveCountArray, OutputSegmentedMeasurement);
            }
            sw.Stop(); Logger.Debug(String.Format(sendMessage, fillList_MultiArray.Count, sw.ElapsedMilliseconds));

            // By this point the send methods have set each item's Handled flag. This copies those
            // flags into retArr; the error table is not included.
            SetOutputReturnValues(retArr, fillList_Scalar);
            SetOutputReturnValues(retArr, fillList_Alarm);
            SetOutputReturnValues(retArr, fillList_Array);
            SetOutputReturnValues(retArr, fillList_MachineState);
            SetOutputReturnValues(retArr, fillList_Ignore);

            if (MeasurementStatisticsCollector.StatisticsActive)
            {
                // Statistics are collected only for machine states, scalars and arrays, after
                // sending, so the recorded Handled reflects the send result.
                CollectValues(fillList_MachineState);
                CollectValues(fillList_Scalar);
                CollectValues(fillList_Array);
            }

            Logger.Info("OutputData done");
            return retArr;
        }

        /// <summary>
        /// For each item whose SystemInputBlockID resolves to an input block, this counts an
        /// accepted result and stores a one-line summary under the block's alias.
        /// </summary>
        private void CollectValues(Hashtable valueSet)
        {
            foreach (var list in valueSet.Values)
            {
                foreach (ValueItem value in (ArrayList)list)
                {
                    Input.CmmInputBlock.BaseInputBlock bib = CmmApplication.Instance.SystemInputs.InputBlockByID(value.Value.SystemInputBlockID);
                    if (bib != null)
                    {
                        KMeasurementValue wMeasurement = value.Value;
                        MeasurementStatisticsCollector.Instance.IncreaseAcceptedResult(bib.Alias);
                        double tempValue = 0;

                        try
                        {
                            // Records only the first number of the value. An empty array throws
                            // here, which is logged, and the summary is stored with 0.
                            if (wMeasurement is KMultiArrayValue)
                                tempValue = ((KMultiArrayValue)wMeasurement).ChannelData[0][0];
                            else if (wMeasurement is KArrayValue)
                                tempValue = ((KArrayValue) wMeasurement).NumericValue[0];
                            else if (wMeasurement is KScalarValue)
                                tempValue = ((KScalarValue) wMeasurement).NumericValue;
                            else
                                tempValue = 0;
                        }
                        catch (Exception e)
                        {
                            Logger.Error("Error while casting", e);
                        }

                        MeasurementStatisticsCollector.Instance.StoreMeasurementInformation(bib.Alias, 
                            String.Format("Out: V: {0} TS: {1} Handled: {2}", tempValue, wMeasurement.Timestamp, value.Handled));
                    }
                }
            }
        }

        /// <summary>
        /// Flattens all lists in the table and calls sendAction in chunks of maxSaveCount items, so
        /// one chunk can mix addresses. For example, 5 items with a limit of 2 are sent as 2, 2 and
        /// 1. With a limit of 0 the count never matches, so everything goes out in one final call;
        /// Configure treats a 0 limit as not ready.
        /// </summary>
        private void OutputTable(Hashtable table, int maxSaveCount, Action<ArrayList> sendAction)
        {
            if (table == null || table.Count == 0)
                return;

            ArrayList currentList = new ArrayList();
            bool sendOk = false;

            IDictionaryEnumerator ide = table.GetEnumerator();

            while (ide.MoveNext())
            {
                ArrayList iList = ide.Value as ArrayList;
                if (iList != null)
                {
                    foreach (ValueItem value in iList)
                    {
                        // sendOk records whether the last item added completed a chunk. When it
                        // did, the leftover list is empty and no extra call is made.
                        sendOk = false;
                        currentList.Add(value);

                        if (currentList.Count == maxSaveCount)
                        {
                            sendAction(currentList);
                            currentList.Clear();
                            sendOk = true;
                        }
                    }
                }
            }

            if (!sendOk && currentList.Count > 0)
            {
                sendAction(currentList);
                currentList.Clear();
            }
        }

        #region Output scalar or machine state value
        /// <summary>
        /// Converts each KScalarValue to a ScalarData with a float value. The payload is built
        /// before the lock is taken. The reply then decides each item's Handled flag through
        /// SetErrReturnToValues.
        /// </summary>
        private void OutputScalar(ArrayList scalarValues)
        {
            if ((scalarValues == null) || (scalarValues.Count == 0))
            {
                return;
            }

            Logger.InfoFormat("OutputScalar() called, sending {0} values.", scalarValues.Count);
            ArrayList tmpScalarList = new ArrayList();
            Hashtable requestIndexes = new Hashtable();

            foreach(ValueItem v in scalarValues)
            {
                KScalarValue currentScalar = v.Value as KScalarValue;
                
                double dValue = currentScalar.NumericValue;
                ScalarData newScalar = new ScalarData();
                newScalar.timeStamp = ConvertDateTime(currentScalar.Timestamp);
                newScalar.measHeader = new MeasHeader();
                newScalar.measHeader.nodeKey = currentScalar.OutputAddress;
                newScalar.measHeader.kind = GetCVMMeasKind(currentScalar.ValueType);
                // Convert.ToSingle of a double outside float range gives infinity. For example,
                // 1e39 becomes float Infinity, which the check below catches and replaces with
                // -1e37.
                newScalar.val = Convert.ToSingle(currentScalar.NumericValue);
                if (double.IsInfinity(currentScalar.NumericValue) || float.IsInfinity(newScalar.val) ||
                    double.IsNaN(currentScalar.NumericValue) || float.IsNaN(newScalar.val))
                {
                     Logger.ErrorFormat("Scalar value is NaN (or Infinity)! Scalar: {0}, ScalarData: {1}, {2}", dValue, newScalar.val, currentScalar.DumpString());
                     newScalar.val = Convert.ToSingle(-1e37);
                }
                Logger.DebugFormat("OutputScalar: VAL:{0}; TS:{1}; NK:{2}; KIND:{3}).", newScalar.val, newScalar.timeStamp, newScalar.measHeader.nodeKey, newScalar.measHeader.kind);

                int newIndex = tmpScalarList.Add(newScalar);
                requestIndexes.Add(newIndex, v);
            }

            if (tmpScalarList.Count <= 0)
            {
                return;
            }

            ScalarData[] scalars = new ScalarData[tmpScalarList.Count];
            tmpScalarList.CopyTo(scalars);

            // The lock is taken only for the request itself. On timeout the values keep Handled
            // false and stay queued.
            if (!Monitor.TryEnter(outputPadlock, MonitorLockWaitTimeout))
            {
                Logger.ErrorFormat("OutputScalar() call timed out after {0} ms", MonitorLockWaitTimeout);
                return;
            }

            string currentOperation = "ScalarImport";
            try
            {
                // Deactivation can happen while this call waits for the lock. Once inside, an
                // inactive block sends nothing and the values stay unhandled.
                if (!Active)
                {
                    return;
                }

                ServerID.timeStamp = ConvertDateTime(DateTime.UtcNow);

                LogMsgRequestStarted(currentOperation);
                Stopwatch sw = Stopwatch.StartNew();
                ErrReturn[] errors = this.WebService.scalarimport(ServerID, scalars);
                sw.Stop();

                // Counters go up if no error array came back or any returned entry is CECALLOK.
                if (errors == null || errors.Any(errRet => errRet.err == errEnum.CECALLOK))
                {
                    // Counters rise by the batch size when no error array came back or any entry
                    // is CECALLOK. Per-value failures therefore still count the whole batch.
                    this.cmmPerfmon.IncrementBy(CmmMeasurementCounterTypes.TotalOutputScalar, scalars.Count());
                    this.cmmPerfmon.IncrementBy(CmmMeasurementCounterTypes.TotalServerCalls, scalars.Count());
                }
                Logger.DebugFormat("Sent {0} scalar values in {1} ms", scalars.Count(), sw.ElapsedMilliseconds);

                LogMsgRequestFinished(currentOperation);
                // Error indexes in the reply refer to positions in scalarValues, the chunk that
                // was sent, not to slots in retArr.
                SetErrReturnToValues(scalarValues, errors, currentOperation);
            }
            catch (WebException e)
            {
                Logger.ErrorFormat("System.Net.WebException in {0}. Status: {1}. ExMessage: {2}", currentOperation, e.Status, e.Message);
                LogMsgRequestFinished(currentOperation, " WebException");
                LogCVMConnectionLost();
                // Transport failures keep the whole chunk for a later retry and mark the
                // connection as lost.
                SetHandledStateInValues(scalarValues, false);
            }
            catch (InvalidOperationException)
            {
                LogMsgRequestFinished(currentOperation, " InvalidOperationException");
                SetHandledStateInValues(scalarValues, false);
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Exception in {0}. Message: {1} ExceptionType: {2}.", currentOperation, ex.Message, ex.GetType()), ex);
                CmmExceptionHandler.Handler.HandleException( ex );
                LogMsgRequestFinished(currentOperation, " Exception");
                LogCVMConnectionLost();
                SetHandledStateInValues(scalarValues, false);
            }
            finally
            {
                Monitor.Exit(outputPadlock);
            }
        }

        #endregion

        /// <summary>
        /// Evaluate return value from cvm functions for values to reset handled state for values that have errrors
        /// </summary>
        private void SetErrReturnToValues(ArrayList valueItems, ErrReturn[] errors, string currentOperation)
        {
            //If any communication error
            if (errors == null || errors.Length == 0 || errors[0].err == errEnum.CECALLOK) // no errors
            {
                // Full success postpones the next keep-alive and marks every item as handled.
                ResetKeepAliveTimer();
                SetHandledStateInValues(valueItems, true);
                return;
            }

            // An entry with a negative inx is a failure of the whole batch. The first one found
            // keeps every item unhandled and ends the scan. CECSETUPWRONG also marks the
            // connection as lost, and CECDBNOTALIVE clears isDbAlive.
            bool commError = false;
            for (int i = 0; i < errors.Length; i++)
            {
                if (errors[i].inx < 0)
                {
                    Logger.WarnFormat("{0} failed. Error: {1}. Value will be kept for later transmission.", currentOperation, errors[i].err);

                    if (errors[i].err == errEnum.CECSETUPWRONG)
                    {
                        LogCVMConnectionLost();
                    }

                    if (errors[i].err == errEnum.CECDBNOTALIVE)
                    {
                        isDbAlive = false;
                    }

                    this.SetHandledStateInValues(valueItems, false);
                    commError = true;
                    break;
                }
            }

            if (commError == false)
            {
                // With no batch-level error, every item counts as handled, including those named
                // below. Per-value errors are logged and the values are discarded, not retried.
                SetHandledStateInValues(valueItems, true);

                for (int i = 0; i < errors.Length; i++)
                {
                    if (errors[i].inx >= 0)
                    {
                        // For example, 5 items and an entry with inx 3 log item 3 as discarded
                        // while all five stay handled. An inx of 5 or more is only logged as an
                        // invalid index.
                        if (errors[i].inx < valueItems.Count)
                        {
                            ValueItem valueItem = valueItems[errors[i].inx] as ValueItem;

                            if (valueItem != null)
                            {
                                KMeasurementValue measVal = valueItem.Value;
                                if (measVal != null)
                                {
                                    Logger.WarnFormat("{0}: Value {1} failed to save in CVM. Error: {2}. Value will be discarded.", currentOperation, measVal.DumpString(), errors[i].err);
                                }
                                else
                                {
                                    Logger.WarnFormat("{0}: Value with index {1} failed to save in CVM. Error: {2}. Value will be discarded.", currentOperation, errors[i].inx, errors[i].err);
                                }
                            }

                            ValueItem ov = (ValueItem)valueItems[errors[i].inx];
                            if (ov != null)
                            {
                                ov.Handled = true;
                            }
                        }
                        else
                        {
                            Logger.ErrorFormat("{0}: Got error message with invalid index {1}. Error: {2}.", currentOperation, errors[i].inx, errors[i].err);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Evaluate return value from cvm functions for values to reset handled state for values that have errrors
        /// </summary>
        private void SetErrReturnToValues( ErrReturn[] errors, string currentOperation)
        {
            //If any communication error
            if (errors == null || errors.Length == 0 || errors[0].err == errEnum.CECALLOK) // no errors
            {
                // Used for system alarms, whose count does not match the input values, so no
                // Handled flags can be set. The method only logs and adjusts the connection flags.
                ResetKeepAliveTimer();
                return;
            }

            bool commError = false;
            for (int i = 0; i < errors.Length; i++)
            {
                if (errors[i].inx < 0)
                {
                    Logger.WarnFormat("{0} failed. Error: {1}.", currentOperation, errors[i].err);

                    if (errors[i].err == errEnum.CECSETUPWRONG)
                    {
                        LogCVMConnectionLost();
                    }

                    if (errors[i].err == errEnum.CECDBNOTALIVE)
                    {
                        isDbAlive = false;
                    }

                    // A batch-level error ends the scan. The connection flags are set just as in
                    // the overload that takes values.
                    commError = true;
                    break;
                }
            }

            if (commError == false)
            {

                for (int i = 0; i < errors.Length; i++)
                {
                    if (errors[i].inx >= 0)
                    {
                            Logger.WarnFormat("{0}: Value with index = {1} failed to save System Alarm in CVM. Error: {2}. ", currentOperation, i, errors[i].err);

                    }
                }
            }
        }

        #region Send Segmented Measurements
        /// <summary>
        /// Turns each KMultiArrayValue into a SegData carrying speed, rotation direction and the
        /// channel data as floats. It then follows the same pattern as OutputScalar: take the lock,
        /// re-check Active, call SegImport, count, and let SetErrReturnToValues set Handled.
        /// </summary>
        private void OutputSegmentedMeasurement(ArrayList segmenteds)
        {
            if ((segmenteds == null) || (segmenteds.Count <= 0))
            {
                return;
            }

            Logger.InfoFormat(string.Format("OutputSegmentedMeasurement: sending {0} values.", segmenteds.Count));
            List<SegData> tmpSegmented = new List<SegData>();

            foreach (ValueItem v in segmenteds)
            {
                KMultiArrayValue msValue = v.Value as KMultiArrayValue;            

                SegData newSeg = new SegData();
                newSeg.TimeStamp = ConvertDateTime(msValue.Timestamp);
                newSeg.MeasHeader = new MeasHeader();
                newSeg.MeasHeader.nodeKey = msValue.OutputAddress;
                newSeg.MeasHeader.kind = GetCVMMeasKind(msValue.ValueType);
                newSeg.Speed = msValue.Speed;
                newSeg.Direction = msValue.RotationDirection;           

                newSeg.Values = msValue.ChannelDataToFloatArray();

                tmpSegmented.Add(newSeg);
            }

            if (!Monitor.TryEnter(outputPadlock, MonitorLockWaitTimeout))
            {
                Logger.ErrorFormat("OutputSegmentedMeasurement: monitor wait time {0}ms elapsed.", MonitorLockWaitTimeout);
                return;
            }

            try
            {
                if (!Active)
                {
                    return;
                }

                ServerID.timeStamp = ConvertDateTime(DateTime.UtcNow);

                LogMsgRequestStarted("OutputSegmentedMeasurement");

                Stopwatch sw = Stopwatch.StartNew();
                ErrReturn[] errors = this.WebService.SegImport(ServerID, tmpSegmented.ToArray());
                sw.Stop();

                if (errors == null || errors.Any(errRet => errRet.err == errEnum.CECALLOK))
                {
                    // Segmented sends are counted under the same TotalOutputArrays counter as
                    // plain arrays.
                    this.cmmPerfmon.IncrementBy(CmmMeasurementCounterTypes.TotalOutputArrays, tmpSegmented.Count());
                    this.cmmPerfmon.IncrementBy(CmmMeasurementCounterTypes.TotalServerCalls, tmpSegmented.Count());
                }
                Logger.Info(string.Format("Sent {0} seg values in {1} ms", tmpSegmented.Count, sw.ElapsedMilliseconds));

                LogMsgRequestFinished("OutputSegmentedMeasurement");
                SetErrReturnToValues(segmenteds, errors, "OutputSegmentedMeasurement");
                return;
            }
            catch (WebException ex)
            {
                Logger.Error("OutputSegmentedMeasurement: ", ex);
                LogMsgRequestFinished("OutputSegmentedMeasurement", "WebException");
                LogCVMConnectionLost();
                SetHandledStateInValues(segmenteds, false);
            }
            catch (InvalidOperationException ex)
            {
                Logger.Error("OutputSegmentedMeasurement: ", ex);
                LogMsgRequestFinished("OutputSegmentedMeasurement", "InvalidOperationException"); 
                SetHandledStateInValues(segmenteds, false);
            }
            catch (Exception ex)
            {
                Logger.Error("OutputSegmentedMeasurement: ", ex);
                CmmExceptionHandler.Handler.HandleException( ex );
                LogMsgRequestFinished("OutputSegmentedMeasurement", "Exception");
                LogCVMConnectionLost();
                SetHandledStateInValues(segmenteds, false);
            }
            finally
            {
                Monitor.Exit(outputPadlock);
            }
        }
        #endregion

        #region Arrays Handling
        /// <summary>
        /// Turns each KArrayValue into an ArrayData with float values and speed. A KDualArrayValue
        /// also fills values2 from PhaseValue. The batch is then sent through arrayimport under
        /// outputPadlock.
        /// </summary>
        private void OutputArray(ArrayList arrayValues)
        {
            if ((arrayValues == null) || (arrayValues.Count <= 0))
            {
                return;
            }

            Logger.InfoFormat(string.Format("OutputArray() called, sending {0} values.", arrayValues.Count));
            ArrayList tmpArrayList = new ArrayList();
            Hashtable requestIndexes = new Hashtable();

            foreach (ValueItem v in arrayValues)
            {
                KArrayValue currentArray = v.Value as KArrayValue;
                
                ArrayData newArray = new ArrayData();
                newArray.timeStamp = ConvertDateTime(currentArray.Timestamp);
                newArray.measHeader = new MeasHeader();
                newArray.measHeader.nodeKey = currentArray.OutputAddress;
                newArray.measHeader.kind = GetCVMMeasKind(currentArray.ValueType);
                newArray.values = new float[currentArray.NumericValue.Length];
                newArray.speed = currentArray.Speed;
                for (int i = 0; i < currentArray.NumericValue.Length; i++)
                {
                    // Each double is narrowed to float. Values outside float range become infinity
                    // here, and unlike OutputScalar they are not replaced.
                    newArray.values[i] = Convert.ToSingle(currentArray.NumericValue[i]);
                }
                Logger.DebugFormat("OutputArray() - Channel1: Lines:{0}; TS:{1}; NK:{2}; KIND:{3}.", newArray.values.Length, newArray.timeStamp, newArray.measHeader.nodeKey, newArray.measHeader.kind);

                // Only dual arrays fill the second channel. For plain arrays values2 is left
                // unset.
                if (currentArray is KDualArrayValue)
                {
                    KDualArrayValue dualArray = currentArray as KDualArrayValue;
                    newArray.values2 = new float[dualArray.PhaseValue.Length];
                    for (int i = 0; i < dualArray.PhaseValue.Length; i++)
                    {
                        newArray.values2[i] = Convert.ToSingle(dualArray.PhaseValue[i]);
                    }
                    Logger.DebugFormat("OutputArray - Channel2: Lines:{0}; TS:{1}; NK:{2}; KIND:{3}.", newArray.values2.Length, newArray.timeStamp, newArray.measHeader.nodeKey, newArray.measHeader.kind);
                }

                int newIndex = tmpArrayList.Add(newArray);
                requestIndexes.Add(newIndex, v);
            }

            if (tmpArrayList.Count <= 0)
            {
                return;
            }

            ArrayList tmpArrayList2 = new ArrayList();
            for (int i = 0; i < tmpArrayList.Count; i++)
            {
                tmpArrayList2.Add(tmpArrayList[i]);
            }

            if (tmpArrayList2.Count == 0)
            {
                return;
            }

            ArrayData[] arrayData = new ArrayData[tmpArrayList2.Count];
            tmpArrayList2.CopyTo(arrayData);

            if (!Monitor.TryEnter(outputPadlock, MonitorLockWaitTimeout))
            {
                Logger.ErrorFormat("OutputArray() call timed out after {0} ms", MonitorLockWaitTimeout);
                return;
            }

            string currentOperation = "ArrayImport";
            try
            {
                if (!Active)
                {
                    return;
                }

                ServerID.timeStamp = ConvertDateTime(DateTime.UtcNow);
                LogMsgRequestStarted(currentOperation);
                Stopwatch sw = Stopwatch.StartNew();
                ErrReturn[] errors = this.WebService.arrayimport(ServerID, arrayData);
                sw.Stop();

                if (errors == null || errors.Any(errRet => errRet.err == errEnum.CECALLOK))
                {
                    this.cmmPerfmon.IncrementBy(CmmMeasurementCounterTypes.TotalOutputArrays, arrayData.Count());
                    this.cmmPerfmon.IncrementBy(CmmMeasurementCounterTypes.TotalServerCalls, arrayData.Count());
                }
                Logger.DebugFormat("Sent {0} Array values in {1} ms", arrayData.Count(), sw.ElapsedMilliseconds);

                LogMsgRequestFinished(currentOperation);
                // Error indexes refer to positions in arrayValues, which match the order of
                // arrayData because both were filled in one loop.
                SetErrReturnToValues(arrayValues, errors, currentOperation);
            }
            catch (WebException e)
            {
                Logger.ErrorFormat("System.Net.WebException in {0}. Status: {1}. ExMessage: {2}", currentOperation, e.Status, e.Message);
                LogMsgRequestFinished(currentOperation, "WebException");
                LogCVMConnectionLost();
                SetHandledStateInValues(arrayValues, false);
            }
            catch (InvalidOperationException)
            {                
                LogMsgRequestFinished(currentOperation, "InvalidOperationException");
                
                SetHandledStateInValues(arrayValues, false);
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Exception in {0}. Message: {1} ExceptionType: {2}.", currentOperation, ex.Message, ex.GetType()), ex);
                CmmExceptionHandler.Handler.HandleException( ex );
                LogMsgRequestFinished(currentOperation, "Exception");
                LogCVMConnectionLost();
                SetHandledStateInValues(arrayValues, false);
            }
            finally
            {
                Monitor.Exit(outputPadlock);
            }
        }
        #endregion

        #region Alarm Handling

        private void OutputAlarm(ArrayList alarmValues)
        {
            if ((alarmValues == null) || (alarmValues.Count <= 0))
            {
                return;
            }

            Logger.InfoFormat("OutputAlarm() called, sending {0} values.", alarmValues.Count);
            ArrayList alarmList = new ArrayList();
            Hashtable requestIndexes = new Hashtable();

            // Filling request index and alarm array list
            foreach (ValueItem v in alarmValues)
            {
                // One Alarm per value, added in input order, so an error inx from alarmimport
                // points at the same position in alarmValues.
                CreateMeasurementAlarm(v, alarmList, requestIndexes);
            }

            // Don't proceed further if no alarm is valid
            if (alarmList.Count <= 0)
            {
                foreach (ValueItem v in alarmValues)
                {
                    v.Handled = true;
                }

                return;
            }

            ErrReturn[] errors = null;
            Alarm[] alarms = new Alarm[alarmList.Count];
            alarmList.CopyTo(alarms);

            // Actual information exchange
            if (!Monitor.TryEnter(outputPadlock, MonitorLockWaitTimeout))
            {
                Logger.ErrorFormat("OutputAlarm() call timed out after {0} ms", MonitorLockWaitTimeout);
                return;
            }

            try
            {
                if (!Active)
                {
                    return;
                }

                ServerID.timeStamp = ConvertDateTime( DateTime.UtcNow );
                String currentOperation = "AlarmImport";
                LogMsgRequestStarted(currentOperation);

                Stopwatch sw = Stopwatch.StartNew();
                // Measurement alarms and system alarms share alarmimport but are sent in separate
                // calls, each under outputPadlock.
                errors = WebService.alarmimport(ServerID, alarms);
                sw.Stop();

                if (errors == null || errors.Any(errRet => errRet.err == errEnum.CECALLOK))
                {
                    this.cmmPerfmon.IncrementBy(CmmMeasurementCounterTypes.TotalOutputAlarms, alarms.Count());
                    this.cmmPerfmon.IncrementBy(CmmMeasurementCounterTypes.TotalServerCalls, alarms.Count());
                }
                Logger.DebugFormat("Sent {0} Alarm values in {1} ms", alarms.Count(), sw.ElapsedMilliseconds);

                LogMsgRequestFinished(currentOperation);
                SetErrReturnToValues(alarmValues, errors, currentOperation);
            }
            catch (WebException ex)
            {
                Logger.ErrorFormat("System.Net.WebException in {0}. Status: {1}. ExMessage: {2}", "AlarmImport", ex.Status, ex.Message);
                LogMsgRequestFinished("AlarmImport", "WebException");
                LogCVMConnectionLost();
                SetHandledStateInValues(alarmValues, false);
            }
            catch (InvalidOperationException)
            {                
                LogMsgRequestFinished("AlarmImport", "InvalidOperationException"); 
                SetHandledStateInValues(alarmValues, false);
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Exception in {0}. Message: {1} ExceptionType: {2}.", "AlarmImport", ex.Message, ex.GetType()), ex);
                CmmExceptionHandler.Handler.HandleException( ex );
                LogMsgRequestFinished("AlarmImport", "Exception");
                LogCVMConnectionLost();
                SetHandledStateInValues(alarmValues, false);
            }
            finally
            {
                Monitor.Exit(outputPadlock);
            }
        }

        /// <summary>
        /// Builds a plant alarm whose alarmFlag comes from AlarmChange and plantAlarm from
        /// AlarmLevel, both through BackendEnumAttribute. It adds the alarm to tmpAlarmList and
        /// maps its list index to the ValueItem in requestIndexes.
        /// </summary>
        private bool CreateMeasurementAlarm(ValueItem alarm, ArrayList tmpAlarmList, Hashtable requestIndexes)
        {
            KAlarmValue currentAlarm = alarm.Value as KAlarmValue;

            Alarm newAlarm = CreateAlarmObject(currentAlarm.Timestamp, currentAlarm.OutputAddress);
            newAlarm.alarmFlag = (AlarmSetEnum)BackendEnumAttribute.GetEnum(currentAlarm.AlarmChange);
            newAlarm.plantAlarm = (PlantAlarmEnum)BackendEnumAttribute.GetEnum(currentAlarm.AlarmLevel);

            Logger.DebugFormat("OutputAlarm: PA:{0}; AF:{1}; TS:{2}; NK:{3}; KIND:{4}.", newAlarm.plantAlarm, newAlarm.alarmFlag, newAlarm.timeStamp, newAlarm.measHeader.nodeKey, newAlarm.measHeader.kind);

            int newIndex = tmpAlarmList.Add(newAlarm);
            requestIndexes.Add(newIndex, alarm);

            return true;
        }
        #endregion

        /// <summary>
        /// Turns invalid error values into CMM system alarms. A value addressed to PLANT_NODE_KEY
        /// becomes one alarm per MachineList entry, so 3 machines give 3 alarms; any other value
        /// gives one alarm at its own address. Because the alarm count can differ from the value
        /// count, the reply is checked without touching Handled flags.
        /// </summary>
        private void OutputError(ArrayList measValues)
        {
            if ((measValues == null) || (measValues.Count == 0))
                return;

            Logger.InfoFormat("OutputError() called, sending {0} values.", measValues.Count);
            ArrayList sysAlarmList = new ArrayList();
            Hashtable requestIndexes = new Hashtable();

            // Filling request index and alarm array list
            foreach (ValueItem v in measValues)
            {
                KMeasurementValue currentError = v.Value;

                // OutputData only routes invalid KErrorValues here, and this skip keeps any other
                // state out of the alarm list.
                if(currentError.ValueState != EValueState.Invalid)
                {
                    continue;
                }

                if (currentError.OutputAddress == KBaseOutputBlock.PLANT_NODE_KEY)
                {
                    foreach (string nodeKey in MachineList)
                    {
                        Alarm sysAlarm = CreateSystemAlarm(currentError, nodeKey);
                        sysAlarmList.Add(sysAlarm);
                    }
                }
                else
                {
                    Alarm sysAlarm = CreateSystemAlarm(currentError, currentError.OutputAddress);
                    sysAlarmList.Add(sysAlarm);
                }
            }

            // Don't proceed further if no alarm
            if (sysAlarmList.Count == 0)
                return;

            Alarm[] sysAlarms = new Alarm[sysAlarmList.Count];
            sysAlarmList.CopyTo(sysAlarms);

            // Actual information exchange
            if (!Monitor.TryEnter(outputPadlock, MonitorLockWaitTimeout))
            {
                Logger.ErrorFormat("OutputError() call timed out after {0} ms", MonitorLockWaitTimeout);
                return;
            }
            
            try
            {
                if (!Active)
                {
                    return;
                }

                ServerID.timeStamp = ConvertDateTime( DateTime.UtcNow);
                String currentOperation = "SystemAlarmImport";
                LogMsgRequestStarted(currentOperation);
                ErrReturn[] sysErrors = WebService.alarmimport(ServerID, sysAlarms);
                LogMsgRequestFinished(currentOperation);
                // Uses the overload without values, so these error items are never marked handled
                // here.
                SetErrReturnToValues(sysErrors, currentOperation);
            }
            catch (WebException ex)
            {
                Logger.ErrorFormat("System.Net.WebException in {0}. Status: {1}. ExMessage: {2}", "SystemAlarmImport", ex.Status, ex.Message);
                LogMsgRequestFinished("SystemAlarmImport", "WebException");
                // A transport failure marks the connection as lost. The error values are not
                // re-queued by this method.
                LogCVMConnectionLost();
            }
            catch (InvalidOperationException)
            {                
                LogMsgRequestFinished("SystemAlarmImport", "InvalidOperationException");
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Exception in {0}. Message: {1} ExceptionType: {2}.", "SystemAlarmImport", ex.Message, ex.GetType()), ex);
                CmmExceptionHandler.Handler.HandleException( ex );
                LogMsgRequestFinished("SystemAlarmImport", "Exception");
                LogCVMConnectionLost();
            }
            finally
            {
                Monitor.Exit(outputPadlock);
            }
        }

        /// <summary>
        /// System alarms always carry kind CMKNOMON and alarmKind CAKCMMSystemAlarmKind. The flag
        /// comes from ErrorChange and the alarm code from ErrorCode, both mapped through
        /// BackendEnumAttribute.
        /// </summary>
        private Alarm CreateSystemAlarm(KMeasurementValue measVal, string nodeKey)
        {
            string tmp_time = ConvertDateTime(measVal.Timestamp);
            Alarm sysAlarm = new Alarm();
            sysAlarm.timeStamp = tmp_time;
            sysAlarm.measHeader = new MeasHeader();
            sysAlarm.measHeader.nodeKey = nodeKey;
            sysAlarm.measHeader.kind = MeasKindEnum.CMKNOMON;
            sysAlarm.alarmFlag = (AlarmSetEnum)BackendEnumAttribute.GetEnum(measVal.ErrorChange);
            sysAlarm.alarmKind = AlarmKindEnum.CAKCMMSystemAlarmKind;
            sysAlarm.cmmSystemAlarm = (SystemAlarmEnum)BackendEnumAttribute.GetEnum(measVal.ErrorCode);

            Logger.DebugFormat("SystemAlarm(): SA:{0}; AF:{1}; TS:{2}; NK:{3}; KIND:{4}.", sysAlarm.cmmSystemAlarm, sysAlarm.alarmFlag, sysAlarm.timeStamp, sysAlarm.measHeader.nodeKey, sysAlarm.measHeader.kind);

            return sysAlarm;
        }
        #endregion

        #region Configure & Activate & Deactivate
        /// <summary>
        /// Receives the out parameters of the about service's info call. UpdateState checks only
        /// BackendCmmIVersion; the other fields are filled but not read.
        /// </summary>
        internal struct BackendInfo
        {
            public string XplBuildId;
            public string LicenceXpl;
            public double ServerTime;
            public string CompasDbVersion;
            public int BackendInterfaceVersion;
            public int BackendBaseIVersion;
            public int BackendSetupIVersion;
            public int BackendMWIVersion;
            public int BackendCmmIVersion;
        }
        /// <summary>
        /// Collects readiness problems into bReadyToRun but still builds the proxy, locks and
        /// timers, then hands the result to EndConfigure. A failed base Configure returns at once
        /// with the current Configured value.
        /// </summary>
        public override bool Configure(ILoggable owner)
        {
            if (!base.Configure(owner))
                return Configured;

            bool bReadyToRun = true;

            // A limit of 0 for any kind makes the block not ready. OutputTable would otherwise
            // send a whole kind in one request.
            if (MaxSaveCountScalar == 0 || MaxSaveCountArray == 0 || MaxSaveCountAlarm == 0)
            {
                Logger.ErrorFormat("Max Save Counts missing: Scalar={0}, Array={1}, Alarm={2}", MaxSaveCountScalar, MaxSaveCountArray, MaxSaveCountAlarm);
                bReadyToRun = false;
            }

            if (MachineList == null)
            {
                Logger.Error("No MachineList for ClearStates");
                bReadyToRun = false;
            }

            if (!string.IsNullOrEmpty(ScheduledExecution))
            {
                // Parsed with the current culture. For example, "06:30" gives a time of day of
                // 06:30:00, and text that does not parse throws out of Configure.
                scheduledTime = DateTime.Parse(ScheduledExecution).TimeOfDay;
            }
            
            // The locks exist only after Configure. Monitor.TryEnter throws ArgumentNullException
            // on a null object, so the send and keep-alive paths depend on Configure having run.
            outputPadlock = new Object();
            keepAlivePadlock = new Object();
            modPadlock = new Object();

            if (string.IsNullOrEmpty(Server) || string.IsNullOrEmpty(Database))
            {
                Logger.ErrorFormat("Server Name '{0}' or Database Name '{1}' empty!", Server, Database);
                bReadyToRun = false;
            }

            Logger.DebugFormat("Webservice Url: {0}/cmmServer", this.ServerURL);
            this.WebService = new CmmServer();
            this.WebService.Url = this.ServerURL + "/cmmServer";
            if (WebServiceTimeout != 0)
            {
                WebService.Timeout = WebServiceTimeout;
            }
            this.ServerID = new Id();
            this.ServerID.database = this.Database;
            Logger.DebugFormat("Database Name :{0}", Database);
            this.ServerID.requesterid = this.RequesterID;
            Logger.DebugFormat("Requester Id: {0}", RequesterID);
            // Set the version numbers for the use by the compass backend
            this.ServerID.SetupVs = this.SetupVersion;

            if (this.KeepAliveInterval > 0)
            {
                // The interval is in milliseconds. The handler stops and restarts the timer around
                // each call, so AutoReset only matters between calls.
                this.KeepAliveTimer = new Timer(this.KeepAliveInterval);
                this.KeepAliveTimer.AutoReset = true;
                this.KeepAliveTimer.Elapsed += new ElapsedEventHandler(KeepAliveTimer_Elapsed);
            }

            if ((CmmApplication.Instance.MoDNodeKeyTable != null) && (CmmApplication.Instance.MoDNodeKeyTable.NodeKeyItem != null) && (CmmApplication.Instance.MoDNodeKeyTable.NodeKeyItem.Length > 0))
            {
                // The poll interval is raised to at least 1000 ms and written back to the shared
                // table, so other readers of PollInterval see the raised value.
                if (CmmApplication.Instance.MoDNodeKeyTable.PollInterval < 1000)
                {
                    CmmApplication.Instance.MoDNodeKeyTable.PollInterval = 1000;
                }

                this.MoDTimer = new Timer(CmmApplication.Instance.MoDNodeKeyTable.PollInterval);
                this.MoDTimer.AutoReset = true;
                this.MoDTimer.Elapsed += new ElapsedEventHandler(MoDTimer_Elapsed);
            }

            // Seeds the shared timestamp cache with the application start time, so the first clear
            // states are never stamped earlier than that.
            UpdateHighestTimestamp(CmmApplication.CmmStartTime);
            return EndConfigure(bReadyToRun);
        }

        private void MoDTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The same stop, call, restart pattern as the keep-alive timer keeps polls from
            // overlapping.
            StopMoDTimer();
            MoD_Check();

            if (this.Active)
            {
                StartMoDTimer();
            }
        }

        /// <summary>
        /// Resets both versions to -1 and the state to Undetermined, then runs two checks. The
        /// about service supplies the system version, and SetupInfo supplies the setup version
        /// list. Each outcome is written into CurrentState, and early returns leave the setup part
        /// marked as an error.
        /// </summary>
        private void UpdateState()
        {
            this._currentSetupVersion = -1;
            this._currentSystemVersion = -1; 
            
            // Every SetCurrentState call with a new value raises StateChanged, so one check can
            // raise several events.
            SetCurrentState(ServerConnectionState.Undetermined);

            BackendInfo bInfo;
            cvmAboutService.AboutServer asa = new cvmAboutService.AboutServer();
            asa.Url = ServerURL + "/aboutServer";
            // Like the main proxy, a timeout of 0 keeps the proxy's default timeout.
            if (WebServiceTimeout != 0) asa.Timeout = WebServiceTimeout;

            try
            {
                LogMsgRequestStarted("setupInfo");

                asa.info(
                    out bInfo.XplBuildId,
                    out bInfo.LicenceXpl,
                    out bInfo.ServerTime,
                    out bInfo.CompasDbVersion,
                    out bInfo.BackendInterfaceVersion,
                    out bInfo.BackendBaseIVersion,
                    out bInfo.BackendSetupIVersion,
                    out bInfo.BackendMWIVersion,
                    out bInfo.BackendCmmIVersion);

                if (bInfo.BackendCmmIVersion != SystemVersion)
                {
                    Logger.FatalFormat("System version mismatch. Expected {1}, got {0} from About Server.", bInfo.BackendCmmIVersion, SystemVersion);

                    // Replace puts SystemVersionInvalid under SystemVersionMask, and that
                    // SetCurrentState also raises OnInvalidVersion.
                    SetCurrentState(CurrentState.Replace(ServerConnectionState.SystemVersionMask, ServerConnectionState.SystemVersionInvalid));
                }
                else
                {
                    SetCurrentState(CurrentState.Replace(ServerConnectionState.SystemVersionMask, ServerConnectionState.SystemVersionValid));
                }
            }
            catch (Exception ex)
            {
                
                CmmExceptionHandler.Handler.HandleException( ex);
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug("Could not read System Version from the About Service.", ex);
                }
                // A failed about call adds SystemVersionError, but the setup-version query below
                // still runs.
                SetCurrentState(CurrentState.Insert(ServerConnectionState.SystemVersionError));
            }
            finally
            {
                LogMsgRequestFinished("SetupInfo");
            }

            Vs[] vs = null;
            errEnum errnum;

            try
            {
                LogMsgRequestStarted("SetupInfo");

                // Check system and set up versions
                ServerID.timeStamp = ConvertDateTime(DateTime.UtcNow);
                errnum = WebService.SetupInfo(ServerID, out vs);

                switch (errnum)
                {
                    case errEnum.CECNOSUCHCMM:
                        Vs requestMatch = vs.FirstOrDefault();
                        // Logs the requester and setup version that were sent next to the first
                        // entry of the reply.
                        Logger.ErrorFormat("CVM data mismatch. Request ({0}/{1}) <-> Response ({2}/{3})", ServerID.requesterid, ServerID.SetupVs, requestMatch.SetupId, requestMatch.SetupVs);
                        break;
                    case errEnum.CECALLOK:
                        break;
                    case errEnum.CECLiCENSEMISSING:
                    case errEnum.CECLiCENSEINSUFFICIENT:
                        Logger.FatalFormat("The CMM can't start. No 3160 License available.", "SetupInfo");
                        break;
                    default:
                        Logger.InfoFormat("SetupInfo returned an error. '{0}'", errnum);
                        break;
                }
            }
            catch (Exception ex)
            {
                string msg = "Failed to read Setup Version from the CVM Service. Error: " + ex.ToString();
                Logger.Error(msg);
                CmmExceptionHandler.Handler.HandleException( ex );
                // Clearing vs makes the check below record SetupVersionError.
                vs = null;
            }
            finally
            {
                LogMsgRequestFinished("SetupInfo");
            }

            // An empty reply, or a first entry of SNTIllegal, marks the setup version as an error
            // and leaves _currentSetupVersion at -1.
            if (vs == null || vs.Length == 0 || vs[0].snt == SetupNodeType.SNTIllegal)
            {
                Logger.Debug("The cmm web-service gave an unexpected result when querying the setup version. Setup version cannot be evaluated.");

                SetCurrentState(CurrentState.Insert(ServerConnectionState.SetupVersionError));
                return;
            }

            Int32 reqId = 0;
            try
            {
                // A non-numeric RequesterID throws and is caught, leaving 0. Convert.ToInt32 turns
                // a null string into 0. Either way no entry matches and the state gets
                // SetupVersionError.
                reqId = Convert.ToInt32(this.RequesterID);
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Could not convert '{0}' to a valid RequesterId.", RequesterID), ex);
                CmmExceptionHandler.Handler.HandleException( ex );
                reqId = 0;
            }

            if (reqId > 0)
            {
                foreach (var aVs in vs)
                {
                    // Only SNTCmm entries whose SetupId equals the requester ID count. For
                    // example, with requester 12 and entries (SNTCmm, 12, 4) and (SNTCmm, 7, 9),
                    // the version read is 4.
                    if (aVs.snt == SetupNodeType.SNTCmm && reqId == aVs.SetupId)
                    {
                        // This relies on the -1 reset at the top of the method. A second matching
                        // entry is logged and the first version read is kept.
                        if (this._currentSetupVersion > -1)
                        {
                            Logger.Error("The cmm web-service gave duplicate entries when querying the setup version. Setup version cannot be determined.");
                            break;
                        }
                        else
                        {
                            this._currentSetupVersion = aVs.SetupVs;
                        }
                    }
                }
            }

            if (this._currentSetupVersion <= -1)
            {
                SetCurrentState(CurrentState.Insert(ServerConnectionState.SetupVersionError));
                Logger.Error("Could not read Setup Version from the CVM Service.");
                return;
            }

            // A readable but different version puts SetupVersionInvalid into the state, and
            // SetCurrentState then raises OnInvalidVersion.
            if (this._currentSetupVersion != this.SetupVersion)
            {
                SetCurrentState(CurrentState.Replace(ServerConnectionState.SetupVersionMask, ServerConnectionState.SetupVersionInvalid));
                Logger.ErrorFormat("Setup version mismatch. Expected {1}, got {0} from CVM Server. Trying to restart...", this._currentSetupVersion, this.SetupVersion);
                return;
            }

            SetCurrentState(CurrentState.Replace(ServerConnectionState.SetupVersionMask, ServerConnectionState.SetupVersionValid));
            Logger.InfoFormat("Setup version {0} from CVM Server is OK.", this.SetupVersion);
        }

        /// <summary>
        /// Activate the OutputBlock
        /// </summary>
        /// <param name="activateTime">Timestamp when to activate (local)</param>
        public override bool Activate(KTimestamp activateTime)
        {
            if (!base.Activate(activateTime))
            {
                return false;
            }

            // The versions are read before anything starts. The block becomes active only if both
            // valid bits are set after the check.
            UpdateState();

            bool tmpActive = (this.CurrentState & ServerConnectionState.SystemVersionValid) == ServerConnectionState.SystemVersionValid &&
                             (this.CurrentState & ServerConnectionState.SetupVersionValid) == ServerConnectionState.SetupVersionValid;

            if (tmpActive)
            {
                // The timers start before Active is set below. Their handlers restart them only
                // while Active is true.
                StartKeepAliveTimer();
            }

            if (tmpActive)
            {
                StartMoDTimer();
            }

            // Startup clear states are sent whether or not the versions are valid. The result
            // seeds clearStatesSentFlag, so OutputData knows whether to retry.
            this.clearStatesSentFlag = ClearStates(false);

            this.Active = tmpActive;

            // FIFO consumption follows the activation result until keep-alives or failures change
            // it.
            isDbAlive = tmpActive;

            return this.Active;
        }

        /// <summary>
        /// Deactivate the CompassOutputBlock
        /// </summary>
        /// <param name="deactivateTime">Timestamp when to deactivate (local)</param>
        public override void Deactivate(KTimestamp deactivateTime)
        {
            base.Deactivate(deactivateTime);
            // Closedown clear states are sent while the proxy is still usable, before the timers
            // stop. That call can itself wait up to the lock timeout.
            ClearStates(true);
            StopKeepAliveTimer();
            StopMoDTimer();

            if (FIFO.Count > 0)
            {
                Logger.InfoFormat("Still {0} values in Fifo. Will be discarded now.", FIFO.Count);
            }

            // Kill pending web-service requests
            if (Monitor.TryEnter(outputPadlock, MonitorLockWaitTimeout))
            {
                Monitor.Exit(outputPadlock);
            }
            else
            {
                WebService.Abort();
            }

            // The same probe for the keep-alive lock.
            if (Monitor.TryEnter(keepAlivePadlock, MonitorLockWaitTimeout))
            {
                Monitor.Exit(keepAlivePadlock);
            }
            else
            {
                WebService.Abort();
            }
        }
        #endregion Configure & Activate & Deactivate

        #region Fields
        /// <summary>
        /// outputPadlock serializes clear states and all data sends through the shared proxy.
        /// keepAlivePadlock and modPadlock only keep each timer's work from running twice at once.
        /// </summary>
        object outputPadlock;
        object keepAlivePadlock;
        object modPadlock;
        /// <summary>
        /// Written by timer and send threads and read by the FIFO consumer through
        /// IsConsumeFifoAllowed. volatile makes each write visible to readers on other threads.
        /// </summary>
        volatile bool isDbAlive = false;
        /// <summary>
        /// The counter instance is fetched once per block when the object is constructed.
        /// </summary>
        private readonly CmmPerfmon.ICmmPerformanceCounters cmmPerfmon = CmmPerfmon.Util.GetICmmPerformanceCountersInstance();
        /// <summary>
        /// The expected setup version. Configure copies it into ServerID.SetupVs, and UpdateState
        /// compares the server's value against it.
        /// </summary>
        public int SetupVersion = default(int);
        #endregion Fields

        #region CVM Connection Control
        [XmlIgnore]
        public int CurrentSetupVersion
        {
            get { return this._currentSetupVersion; }
        }
        [XmlIgnore]
        public int CurrentSystemVersion
        {
            get { return this._currentSystemVersion; }
        }
        /// <summary>
        /// -1 means not read. UpdateState resets it to -1 before every check.
        /// </summary>
        private int _currentSetupVersion = -1;  // Read only from outside!
        private int _currentSystemVersion = -1; // Read only from outside!

        /// <summary>
        /// Current state of this output block's connection to the CVM. 
        /// </summary>
        [XmlIgnore]
        public ServerConnectionState CurrentState
        {
            get
            {
                return this._currentState;
            }

        }
        /// <summary>
        /// Does nothing when the value is unchanged. Otherwise it stores the state, raises
        /// StateChanged, and raises OnInvalidVersion when either invalid flag is present, so a
        /// repeated invalid state raises nothing.
        /// </summary>
        protected virtual void SetCurrentState(ServerConnectionState value)
        {
            if (value != this._currentState)
            {
                this._currentState = value;
                this.OnStateChanged(new ServerConnectionStateChangeEventArgs(value));
                if (value.Contains(ServerConnectionState.SetupVersionInvalid) || value.Contains(ServerConnectionState.SystemVersionInvalid))
                {
                    this.OnInvalidVersion(EventArgs.Empty);
                }
            }
        }

        private ServerConnectionState _currentState;
        #endregion

        #region Event handling
        /// <summary>
        /// StateChanged event definition.
        /// </summary>
        public event DeviceStateChangeHandler StateChanged;
        /// <summary>
        /// Logs and raises the event only when there are subscribers.
        /// </summary>
        protected virtual void OnStateChanged(ServerConnectionStateChangeEventArgs e)
        {
            if (this.StateChanged != null)
            {
                Logger.InfoFormat("The output block '{0}' changed it's state to: {1}.", this.ID, e.ServerConnectionState);
                this.StateChanged(this, e);
            }
        }

        [XmlIgnore]
        public override string LoggerPrefix
        {
            get { return "COB"; }
        }
        #endregion
    }
}
