/*
 * Coordinates every OPC action the setup tool runs against VC-6000 racks and their SMM sound
 * modules: reading, writing with a compare afterwards, comparing, verifying, scanning, LAN writes
 * and single device-control writes. Each multi-device action follows the same pattern. A public
 * entry point calls PrepareDialogs and CLController.Instance.StartUpdate, then a recursive *_Start
 * method starts one asynchronous worker per device and counts it in _OperationCounter or
 * _ScanOperationCounter. The wait dialog is then shown. Each *_Completed handler unhooks its
 * events, collects errors into _ErrorDialog and decrements its counter. The handler that brings
 * the counters to zero calls the matching *_Finished method, which hides the wait dialog, shows a
 * summary against _Element and calls EndUpdate. The counters, the dialogs, _Element and the cancel
 * flag are instance state shared by all actions, so only one such action should run on an instance
 * at a time.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.IO;
using System.Net;

using log4net;

using NorsaVex.Compass.Plugin;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.DataModel.Validation;
using NorsaVex.Compass.Setup.XmlTransmitter;
using NorsaVex.Compass.Setup.Controller;
using NorsaVex.Compass.Setup.ModbusEditorCtrl;
using System.Threading;
using NorsaVex.Compass;
using NorsaVex.Common.OPCClient6000; 

namespace NorsaVex.Compass.Setup.Controller.OPCConnection
{
    /// <summary>
    /// Communication with devices via OPC.
    /// </summary>
    public class CLOPCConnector
    {
        #region members

        /// <summary>
        /// Logger named "OPCConnection". It is static, so all connector instances write debug, info
        /// and error traces to the same log.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger("OPCConnection");

        // dialog handling
        private WaitDialog _WaitDialog = null;
        /// <summary>
        /// Acts as a 0/1 flag for whether this connector has the wait dialog open. ShowWaitDialog
        /// only increments it from 0, and HideWaitDialog only tears the dialog down when the count
        /// returns to 0.
        /// </summary>
        private int _WaitDialogCount = 0;

        // number of OPCBaseFunction processes
        private int _OperationCounter = 0;      // for scanning, reading, writing and comparing
        /// <summary>
        /// Counts outstanding namespace scans and rack scans. The read and scan completion handlers
        /// finish only when both this and _OperationCounter are zero. This lets reads that a
        /// running scan starts for each found rack overlap the scan without ending the operation
        /// early.
        /// </summary>
        private int _ScanOperationCounter = 0;  // for scanning
        /// <summary>
        /// Raised once for each writer and each follow-up comparer started by WriteElement, and
        /// lowered in their completion handlers. WriteElement resets it to zero, but PrepareDialogs
        /// does not.
        /// </summary>
        private int _WriteOperationCounter = 0; // for writing only

        // multiple error messages for multiple objects
        private CLMessageListDialog _ErrorDialog = null;

        // Display information in status bar
        private readonly IStatusBarService _StatusBarService;

        // return value 
        private bool _ReturnValue = false;

        // element for read/compare checking
        private CLElementBase _Element = null;

        // Indicate an operation is canceled when wait for a operation.
        private bool _IsCanceled;
        #endregion     

        #region constructor
        /// <summary>
        /// The status bar service may be null. UpdateStatusText checks for that and then silently
        /// skips every status message.
        /// </summary>
        public CLOPCConnector(IStatusBarService statusBarService)
        {
            _StatusBarService = statusBarService;
        }
        #endregion

        #region public methods

        /// <summary>
        /// Write LAN Config onto the device.
        /// </summary>
        public bool WriteLANSettings(CLElementBase element)
        {
            // write  LAN to  VC - 6000  only
            if (!(element is CLVC6000))
            {
                // Only a VC-6000 carries LAN parameters. Any other element returns false without
                // prompting the user or contacting a device.
                return false;
            }
            // The is-check above guarantees this cast is non-null.
            CLVC6000 vc6000Device = element as CLVC6000;
            // ask user to confirm action
            if (MessageBox.Show(
                CLController.Instance.WindowService.ApplicationWindow,
                CLTextRepository.Instance.GetText("OPCConnection.WriteLANSettings.WarnWrite"),
                CLTextRepository.Instance.GetText("MessageBox.Warning.Title"),
                MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
            {
                // Any answer other than Yes, including closing the box, aborts before the device
                // is contacted.
                return false;
            }

            // check if device is online
            CLOPCDeviceFunctions deviceFunctions = new CLOPCDeviceFunctions(vc6000Device);
            // Probes the device first, so an offline rack gives one readable error instead of a
            // failed write. Any result other than NoError is shown through its enum text, and the
            // method returns false.
            EOPCXMLError check = deviceFunctions.CheckDevice();
            // Only NoError lets the write go ahead.
            if (check != EOPCXMLError.NoError)
            {
                MessageBox.Show(
                    CLController.Instance.WindowService.ApplicationWindow,
                    CLTextRepository.Instance.GetEnumText(check),
                    CLTextRepository.Instance.GetText("MessageBox.Error.Title"),
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // build a list of parameters to be written
            ArrayList paramList = new ArrayList();
            // Collects the six LAN parameters: IP address, subnet and gateway for LAN1 and for
            // LAN2. The list is converted to a CLParameterBase[] for WriteParameters, and the same
            // list is reused below to clear the modified flags.
            paramList.Add(vc6000Device.ParameterList[EVC6000ParameterNames.LAN1_IP]);
            paramList.Add(vc6000Device.ParameterList[EVC6000ParameterNames.LAN2_IP]);
            paramList.Add(vc6000Device.ParameterList[EVC6000ParameterNames.LAN1_SubNet]);
            paramList.Add(vc6000Device.ParameterList[EVC6000ParameterNames.LAN2_SubNet]);
            paramList.Add(vc6000Device.ParameterList[EVC6000ParameterNames.LAN1_Gateway]);
            paramList.Add(vc6000Device.ParameterList[EVC6000ParameterNames.LAN2_Gateway]);

            // write all LAN relevant parameters of VC-6000
            try
            {
                // Runs directly on the calling thread under a wait cursor. It does not use the
                // counter and wait-dialog machinery that WriteElement uses.
                Cursor.Current = Cursors.WaitCursor;
                CLOPCElementWriter opcWriter = new CLOPCElementWriter(element);
                opcWriter.WriteParameters(element, (CLParameterBase[])paramList.ToArray(typeof(CLParameterBase)));
            }
            catch (BaseException ex)
            {
                // A BaseException is only logged, with no message box. Other exceptions go to
                // ErrorHandler. Both paths return false before the modified flags are cleared, so
                // the parameters still show as changed.
                _log.Error(ex.Message);
                return false;
            }
            catch (Exception ex)
            {
                ErrorHandler.GetInstance().Error("WriteLANSettings", ex);
                return false;
            }
            finally
            {
                // The finally block restores the default cursor on success and on both failure
                // paths.
                Cursor.Current = Cursors.Default;
            }

            // clear device modified
            foreach (CLParameterBase paramToBeClear in paramList)
            {
                // Reached only after WriteParameters returned without throwing. Only then is each
                // written parameter marked as matching the device.
                paramToBeClear.ClearDeviceModified();
            }
            // show success message
            MessageBox.Show(
                CLController.Instance.WindowService.ApplicationWindow,
                CLTextRepository.Instance.GetText("OPCConnection.WriteLANSettings.EndWrite"),
                CLTextRepository.Instance.GetText("MessageBox.Information.Title"),
                MessageBoxButtons.OK, MessageBoxIcon.Information);
            // Returns true only after a confirmed, completed write and the success message.
            return true;
        }

        /// <summary>
        /// Read log book of a selected sound module from device
        /// </summary>		
        public void ReadLogBook(CLElementBase element)
        {
            // Logbooks exist only on SMM elements. Any other element type does nothing.
            if (!(element is CLSMM))
            {
                return;
            }
			// Opens the logbook dialog modelessly with the application window as owner. The method
			// returns at once, and all reading happens inside the dialog through the
			// CLOPCLogbookReader.
			new LogbookDialog(new CLOPCLogbookReader(element as CLSMM))
            {
                Owner = CLController.Instance.WindowService.ApplicationWindow as Form
            }.Show();
        }

        /// <summary>
        /// Synchronize date & time of sound module with UTC time of this PC.
        /// </summary>
        public void SynchronizeDateTime(CLSMM smm)
        {
            // Every read and write below is a synchronous call on this single device-functions
            // object.
            CLOPCDeviceFunctions deviceFunctions = new CLOPCDeviceFunctions(smm);
            // Any failure stops before the time write. If the date write succeeds and the time
            // write fails, the date stays changed on the device.
            try
            {
                // Taken once, so the date and the time written below come from the same UTC
                // instant.
                DateTime now = DateTime.UtcNow;

                // The device reports the unit of its date and time controls. These unit strings
                // are used as the digit layout to produce.
                string dateFormat = deviceFunctions.ReadString("DATE & TIME/Set date#Unit");
                string timeFormat = deviceFunctions.ReadString("DATE & TIME/Set time#Unit");

                // Without both format strings the device layout is unknown. The thrown
                // BaseException is caught below and shown as an error message box.
                if (dateFormat == null || dateFormat == string.Empty || timeFormat == null || timeFormat == string.Empty)
                {
                    throw new BaseException(CLTextRepository.Instance.GetText("EOpcResult.opcSMMNoFormat"));
                }

                // .NET custom date formats need lowercase y for year and d for day. Uppercase M is
                // kept because it means month. For example, a unit of "YYYYMMDD" becomes
                // "yyyyMMdd".
                dateFormat = dateFormat.Replace('Y', 'y');
                dateFormat = dateFormat.Replace('D', 'd');
                string s = now.ToString(dateFormat);

                // In .NET custom formats, m is minute and s is second, while uppercase H (24-hour
                // hour) is left unchanged. For example, "HHMMSS" becomes "HHmmss", which gives
                // "093015" at 09:30:15 UTC.
                timeFormat = timeFormat.Replace('M', 'm');
                timeFormat = timeFormat.Replace('S', 's');
                string t = now.ToString(timeFormat);

                // The formatted text is sent as an integer, so leading zeros drop: "093015" is
                // written as 93015. A format that yields separators or letters makes
                // Convert.ToInt32 throw a FormatException, which goes to ErrorHandler rather than
                // to a message box.
                deviceFunctions.WriteDeviceControl("DATE & TIME/Set date", Convert.ToInt32(s), true);
                deviceFunctions.WriteDeviceControl("DATE & TIME/Set time", Convert.ToInt32(t), true);
            }
            catch (BaseException ex)
            {
                // A BaseException carries a user-readable message and is shown directly.
                ShowErrorMessageBox(ex.Message);
            }
            catch (Exception ex)
            {
                ErrorHandler.GetInstance().Error("SetDateTime", ex);
            }
        }

        /// <summary>
        /// Reset OK-Relais without password
        /// </summary>
        /// <param name="smm">selected sound module</param>
        public void ResetOKRelay(CLSMM smm)
        {
            // Logs the SMM's node name and equipment id, so each device-control action can be
            // traced in the log.
            _log.Debug(string.Format("ResetOKRelay in '{0}' ({1})", smm.NodeName, smm.EquipmentId));
            try
            {
                // The wait cursor covers only the synchronous write. The finally block restores it
                // even when the catch rethrows.
                Cursor.Current = Cursors.WaitCursor;
                // Writes the value "Yes" to the OK relay reset control. WriteDeviceControl reports
                // its own BaseException and general failures.
                WriteDeviceControl(smm, "OK RELAY/Reset", "Yes");
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Reset device to reset peak values, OK Relais, LEDs, and set devic back into configuration
        /// state
        /// </summary>
        /// <param name="smm">selected sound module</param>
        public void ResetAllRelays(CLSMM smm)
        {
            _log.Debug(string.Format("ResetAllRelays in '{0}' ({1})", smm.NodeName, smm.EquipmentId));
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                // The same "DEVICE INFO/Confirm" control also serves AcknowledgeAllAlarms. The
                // value written ("Reset all" here) selects the action on the device.
                WriteDeviceControl(smm, "DEVICE INFO/Confirm", "Reset all");
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Reset peak values
        /// </summary>
        /// <param name="smm">selected sound module</param>
        public void ResetMinMax(CLSMM smm, CLParameterBase[] paramList)
        {
            // Each entry in paramList supplies the OPC address of one reset control through its
            // OPCUrl.
            _log.Debug(string.Format("ResetMinMax in '{0}' ({1}) in all channels", smm.NodeName, smm.EquipmentId));
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                // An empty array writes nothing. The cursor is still set and then restored.
                for (int i = 0; i < paramList.Length; i++)
                {
                    string ctlUrl = paramList[i].OPCUrl;
                    // Parameters without an OPC address are skipped rather than treated as errors.
                    if (null == ctlUrl || 0 == ctlUrl.Length)
                        continue;
                    // Each control gets "Yes" in array order. WriteDeviceControl reports failures
                    // itself, so one failing control does not stop the remaining ones.
                    WriteDeviceControl(smm, ctlUrl, "Yes");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Acknowledge all alarms in the device
        /// </summary>
        /// <param name="smm">selected sound module</param>
        public void AcknowledgeAllAlarms(CLSMM smm)
        {
            _log.Debug(string.Format("AcknowledgeAlarms in '{0}' ({1})", smm.NodeName, smm.EquipmentId));
            try
            {
                // Writes "Acknowledge all" to the shared confirm control, synchronously through
                // WriteDeviceControl.
                WriteDeviceControl(smm, "DEVICE INFO/Confirm", "Acknowledge all");
                Cursor.Current = Cursors.WaitCursor;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Reset Logbook
        /// </summary>
        /// <param name="smm">selected sound module</param>
        public void ClearLogBook(CLSMM smm)
        {
            // A zero count means the logbook is not full enough to clean. In that case only an
            // information box is shown and nothing is written.
            int count = GetCountForEntriesToBeDeleted(smm);
            if (count > 0)
            {
                // show confirmation first
                _log.Debug(string.Format("Reset Logbook in '{0}' ({1})", smm.NodeName, smm.EquipmentId));
                // The count is inserted into the warning text, so the user sees how many entries
                // will go. Cancel returns before anything is written.
                if (MessageBox.Show(
                            CLController.Instance.WindowService.ApplicationWindow,
                            string.Format(CLTextRepository.Instance.GetText("Logbook.Warning.Clear.Text"), count),
                            CLTextRepository.Instance.GetText("MessageBox.Warning.Title"),
                            MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.Cancel)
                {
                    return;
                }

                // Uses the NoEx variant, which turns an unknown-item OPC error into the localized
                // invalid-tag message.
                WriteDeviceControlNoEx(smm, "LOGBOOK/Start logclean", "active");
            }
            else
            {
                MessageBox.Show(
                    CLController.Instance.WindowService.ApplicationWindow,
                    CLTextRepository.Instance.GetText("Logbook.Information.Clear.Text"),
                    CLTextRepository.Instance.GetText("MessageBox.Information.Title"),
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Get the count to be deleted value
        /// </summary>
        /// <param name="smm">sound module</param>
        /// <returns>count for entries to be deleted</returns>
        private static int GetCountForEntriesToBeDeleted(CLSMM smm)
        {
            // Reads the total number of logbook entries synchronously from the device.
            int totalCount = new CLOPCLogbookReader(smm).GetTotalEntriesCount();
            int deleteCount = 0;
            // The total maps to a fixed deletion count. For example, 10000 gives 0, 12000 gives
            // 5461 and 20000 gives 10922.
            if (totalCount <= 10922)
            {
                deleteCount = 0;
            }
            else if (totalCount >= 10923 && totalCount < 16383)
            {
                deleteCount = 5461;
            }
            else if (totalCount >= 16384)
            {
                deleteCount = 10922;
            }

            return deleteCount;
        }

        /// <summary>
        /// Adjust the zero value of a channel parameter by adding the DC value read from the device.
        /// </summary>
        public bool AdjustZeroValue(CLParameterBase param)
        {           
            // only execute for Adjust Zero !
            if (param == null || !(param.Owner is CLChannel) || !(param.Owner.Owner is CLSMM))
            {
                // Returns true, meaning "nothing to adjust", when the parameter is null or is not
                // a channel parameter under an SMM. False is reserved for an unreachable device or
                // a failed read or parse.
                return true;
            }
            _log.Debug(string.Format("Adjust Zero via '{0}'", param.FullName));

            // The channel's owner is the SMM that is addressed over OPC.
            CLOPCDeviceFunctions opcDeviceFunctions = new CLOPCDeviceFunctions(param.Owner.Owner as CLSMM);

            // get current OPC status
            EOPCXMLError error = opcDeviceFunctions.CheckDevice();

            // An unreachable device is reported with an information box, not an error box, and the
            // method returns false without reading.
            if (error != EOPCXMLError.NoError)
            {
                MessageBox.Show(
                    Form.ActiveForm,
                    CLTextRepository.Instance.GetTextDelegated("AdjustZero.Action.NotAccessible"),
                    CLTextRepository.Instance.GetTextDelegated("MessageBox.Information.Title"),
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }
            // Builds a companion parameter that copies the original, with the same owner, block
            // name and block number. Only its OPC item is set to "DC value", so the reader
            // addresses the DC value of the same channel block.
            CLPhysicalParameter paramDC = new CLPhysicalParameter();
            paramDC.CopyFrom(param);
            paramDC.Owner = param.Owner;
            paramDC.BlockName = param.BlockName;
            paramDC.BlockNumber = param.BlockNumber;
            paramDC.OPCParam = "DC value";

            // get current value of the end module
            CLOPCElementReader reader = new CLOPCElementReader(param.Owner as CLElementBase);
            // Both strings start empty. If a read throws, the method returns before the values are
            // parsed.
            string strValue = string.Empty;
            string strDCValue = string.Empty;
            double dblValue = 0.0, dblDCValue = 0.0;
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                // Reads the configured value, then the measured DC value. If either read throws,
                // the same error box is shown.
                strValue = reader.ReadSingleParameter(param);
                strDCValue = reader.ReadSingleParameter(paramDC);
            }
            catch (Exception)
            {
                // Resets the cursor before the message box. The finally block below would only run
                // after the user closes the box.
                Cursor.Current = Cursors.Default;
                MessageBox.Show(
                    Form.ActiveForm,
                    CLTextRepository.Instance.GetTextDelegated("AdjustZero.Action.Error"),
                    CLTextRepository.Instance.GetTextDelegated("MessageBox.Error.Title"),
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }

            // parse and update it in GUI
            try
            {
                // Both values are parsed in the culture-neutral number format. A parse failure is
                // logged at debug level and shown as the generic adjust-zero error.
                dblValue = CLNumberFormatter.ToNeutralDouble(strValue);
                dblDCValue = CLNumberFormatter.ToNeutralDouble(strDCValue);
            }
            catch (Exception ex)
            {
                ErrorHandler.GetInstance().Debug("CLAdjustZero.Execute got invalid values", ex);
                MessageBox.Show(
                    Form.ActiveForm,
                    CLTextRepository.Instance.GetTextDelegated("AdjustZero.Action.Error"),
                    CLTextRepository.Instance.GetTextDelegated("MessageBox.Error.Title"),
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // if value is already zero then return
            if (dblDCValue == 0.0)
            {
                return true;
            }

            // The DC reading is added to the current value. For example, a value of 1.5 with a DC
            // reading of -0.2 gives 1.3, which is stored back as a neutral string.
            dblValue = dblValue + dblDCValue;
            // The old value is kept so it can be restored if the new value fails validation.
            string oldvalue = param.Val;
            param.Val = CLNumberFormatter.ToNeutralString(dblValue);

            // validity check
            if (param.ErrorCode != EParameterErrors.NoError)
            {
                MessageBox.Show(
                    Form.ActiveForm,
                    CLTextRepository.Instance.GetTextDelegated("AdjustZero.Action.Invalid"),
                    CLTextRepository.Instance.GetTextDelegated("MessageBox.Error.Title"),
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Restores the previous value after the message, so the parameter is never left
                // holding an invalid value.
                param.Val = oldvalue;
                return true;
            }

            return true;
        } // end of AdjustZeroValue

        /// <summary>
        /// Get value of trip multiply
        /// </summary>
        /// <param name="smm">selected sound module</param>
        public string GetTripMultiply(CLSMM smm)
        {
            // Returns an empty string without touching the device when there is no SMM or it has
            // no equipment id.
            if (null == smm || string.IsNullOrEmpty(smm.EquipmentId))
            {
                return string.Empty;
            }

            CLOPCDeviceFunctions opcDeviceFunctions = new CLOPCDeviceFunctions(smm);
            // A synchronous discrete read of the trip multiply control, returned as text.
            return opcDeviceFunctions.ReadDiscrete("DEVICE INFO/Trip Multiply");
        }

        /// <summary>
        /// Get value of trip override
        /// </summary>
        /// <param name="smm">selected sound module</param>
        public string GetTripOverride(CLSMM smm)
        {
            // Uses the same guard as GetTripMultiply: no SMM or no equipment id means an empty
            // result and no device access.
            if (null == smm || string.IsNullOrEmpty(smm.EquipmentId))
            {
                return string.Empty;
            }
            CLOPCDeviceFunctions opcDeviceFunctions = new CLOPCDeviceFunctions(smm);
            // The trip override value comes from the "DEVICE INFO/Monitoring" control.
            return opcDeviceFunctions.ReadDiscrete("DEVICE INFO/Monitoring");
        }

        /// <summary>
        /// Set trip multiply value
        /// </summary>
        /// <param name="smm">selected sound module</param>
        /// <param name="opcval">new value for trip multiply</param>
        public void SetTripMultiply(CLSMM smm, string opcval)
        {
            // A null module is ignored. Nothing is logged or shown.
            if (null == smm)
            {
                return;
            }
            _log.Debug(string.Format("Set Trip Multiply in '{0}' ({1}) to {2}", smm.NodeName, smm.EquipmentId, opcval));
            // The user is warned that the device will reboot. Cancel returns before the dialogs or
            // the controller update are touched.
            if (MessageBox.Show(
                    CLController.Instance.WindowService.ApplicationWindow,
                    CLTextRepository.Instance.GetText("DeviceControls.Reboot.Warning"),
                    CLTextRepository.Instance.GetText("MessageBox.Warning.Title"),
                    MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.Cancel)
            {
                return;
            }

            // PrepareDialogs resets the counters and the error list, and sets CanCancel to true.
            // It must run before StartUpdate and before the write starts.
            PrepareDialogs();
            CLController.Instance.StartUpdate();
            // The cancel button is disabled after PrepareDialogs set its default, because this
            // write cannot be aborted part-way.
            _WaitDialog.CanCancel = false;
            // Starts the asynchronous write, which raises _OperationCounter.
            // WriteDeviceControl_Completed later hides the wait dialog and calls EndUpdate.
            StartWriteDeviceControl(smm, "DEVICE INFO/Trip Multiply", opcval);
            // The else branch keeps StartUpdate and EndUpdate paired if no operation was counted.
            if (_OperationCounter > 0)
            {
                ShowWaitDialog();
            }
            else
            {
                CLController.Instance.EndUpdate();
            }
        }

        /// <summary>
        /// Set trip override value
        /// </summary>
        /// <param name="smm">selected sound module</param>
        /// <param name="opcval">new value for trip override</param>
        public void SetTripOverride(CLSMM smm, string opcval)
        {
            if (null == smm)
            {
                return;
            }
            // Follows the same sequence as SetTripMultiply, but targets the "DEVICE
            // INFO/Monitoring" control.
            _log.Debug(string.Format("Set Trip Override in '{0}' ({1}) to {2}", smm.NodeName, smm.EquipmentId, opcval));
            if (MessageBox.Show(
                    CLController.Instance.WindowService.ApplicationWindow,
                    CLTextRepository.Instance.GetText("DeviceControls.Reboot.Warning"),
                    CLTextRepository.Instance.GetText("MessageBox.Warning.Title"),
                    MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.Cancel)
            {
                return;
            }

            PrepareDialogs();
            CLController.Instance.StartUpdate();
            // Cancel is disabled for this write as well.
            _WaitDialog.CanCancel = false;
            // WriteDeviceControl_Completed reports the result and ends the controller update.
            StartWriteDeviceControl(smm, "DEVICE INFO/Monitoring", opcval);
            if (_OperationCounter > 0)
            {
                ShowWaitDialog();
            }
            else
            {
                CLController.Instance.EndUpdate();
            }
        }

        /// <summary>
        /// Check SMM setup version 
        /// </summary>
        /// <param name="smm">selected sound module</param>
        public void CheckSMM(CLSMM smm)
        {
            // The setup version is read synchronously. Any read failure counts as "not changed",
            // so nothing happens in that case.
            if (HasSMMSetupVersionChanged(smm))
            {
                // Taking the module offline is queued on the thread pool, so CheckSMM returns
                // without waiting for it.
                ThreadPool.QueueUserWorkItem(new WaitCallback(StopOnlineComponent), smm);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread with the SMM passed as the state object. It sets the
        /// module's ActiveState to false.
        /// </summary>
        private void StopOnlineComponent(object state)
        {
            Application.DoEvents();
            (state as CLSMM).ActiveState = false;
        }
        /// <summary>
        /// Scan all existing devices.
        /// </summary>
        public void ScanNameSpace(CLElementBase element)
        {
            // show confirmation
            if (MessageBox.Show(
                CLTextRepository.Instance.GetText("ScanNameSpace.Question"),
                CLTextRepository.Instance.GetText("MessageBox.Warning.Title"),
                MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
            {
                // Only an explicit No aborts. This confirmation box has no owner window.
                return;
            }
            // accept this setting
            PrepareDialogs();
            // Opens a controller update that ScanNameSpace_Completed, or the else branch below,
            // closes.
            CLController.Instance.StartUpdate();
            // A namespace scan cannot be cancelled from the wait dialog.
            _WaitDialog.CanCancel = false;
            // ScanNameSpace_Start always raises _ScanOperationCounter, so the wait dialog is
            // normally shown.
            ScanNameSpace_Start(element);
            if (_ScanOperationCounter > 0)
            {
                ShowWaitDialog();
            }
            else
            {
                CLController.Instance.EndUpdate();
            }
        }
        /// <summary>
        /// The Completed handler is attached before the scan starts, so a fast completion is not
        /// missed.
        /// </summary>
        private void ScanNameSpace_Start(CLElementBase element)
        {
            CLOPCDeviceFunctions opcDeviceFunctions = new CLOPCDeviceFunctions(element);
            opcDeviceFunctions.Completed += ScanNameSpace_Completed;
            // Counted before the background scan starts, so the completion handler's decrement has
            // something to balance.
            _ScanOperationCounter++;
            // Shows the refresh message in the wait dialog before it is opened.
            UpdateWaitDialog(CLTextRepository.Instance.GetTextDelegated("WaitMessage.RefreshDeviceList"));
            // start OPCBaseFunction in background thread
            opcDeviceFunctions.ScanNameSpace();
        }

        /// <summary>
        /// Unhooking first ensures that this functions object never calls the handler a second
        /// time.
        /// </summary>
        private void ScanNameSpace_Completed(object sender, EventArgs e)
        {
            // now first remove the event handler
            CLOPCDeviceFunctions opcDeviceFunctions = sender as CLOPCDeviceFunctions;
            opcDeviceFunctions.Completed -= ScanNameSpace_Completed;
            _ScanOperationCounter--;

            // hide wait dialog
            HideWaitDialog(false);
            CLController.Instance.EndUpdate();

            // A scan error names the OPC server taken from the scanned element.
            if (opcDeviceFunctions.ErrorCount > 0)
            {
                // show OPC error message
                CLOPCServer opcserver = opcDeviceFunctions.Element as CLOPCServer;
                ShowErrorMessageBox(CLTextRepository.Instance.GetTextFormatString("ScanNameSpace.Error", opcserver.OPCServer));
            }
            else
            {
                // Without errors, the user is told either that the action was cancelled or that
                // the refresh succeeded.
                ShowInfoMessageBox(_IsCanceled ? CLTextRepository.Instance.GetText("OPCConnection.Cancel") : CLTextRepository.Instance.GetText("Message.RefreshSuccessfully"));
            }
        }
        #endregion

        #region private methods : scan devices

        /// <summary>
        /// Scan all VC6000 under the current element.
        /// </summary>
        public void ScanElement(CLElementBase element)
        {
            // Uses the same sequence as the other actions. _Element is kept so
            // ReadElement_Finished can name the element in its summary.
            UpdateStatusText(CLTextRepository.Instance.GetText("StatusText.Scan.Start"));
            PrepareDialogs();
            CLController.Instance.StartUpdate();
            _Element = element;
            // Starts a scanner only for an OPC server that has no child elements yet. For any
            // other element the counter stays 0, and the else branch only ends the update.
            ScanElement_Start(element);
            if (_ScanOperationCounter > 0)
            {
                ShowWaitDialog();
            }
            else
            {
                CLController.Instance.EndUpdate();
            }
        }

        private void ScanElement_Start(CLElementBase element)
        {
            // Servers that already list devices are not rescanned by this path.
            if (element is CLOPCServer && element.ElementList.Count == 0)
            {
                CLOPCServer opcserver = element as CLOPCServer;
                UpdateStatusText(CLTextRepository.Instance.GetTextFormatString("StatusText.Scan.OpcServer", element.FullName));
                // The scanner reports progress through the status bar service and signals each
                // rack it finds through OnRackFound.
                CLOPCElementScanner opcScanner = new CLOPCElementScanner(opcserver, _StatusBarService);
                opcScanner.Completed += ScanElement_Completed;
                // The Canceled event asks this connector whether the user has cancelled, through
                // OnAskForCancel.
                opcScanner.Canceled += OnAskForCancel;
                opcScanner.OnRackFound += ScanElement_RackFound;
                UpdateWaitDialog(CLTextRepository.Instance.GetTextDelegated("ScanDevices.ReadVC6000List"));
                // Counted in the scan counter, not in _OperationCounter. This lets the per-rack
                // reads run to zero without ending the whole operation.
                _ScanOperationCounter++;
                CompassDebugger.Debug("OPCConnector", "start scan {0} OP# {1}", element.FullName, _ScanOperationCounter);
                opcScanner.Execute();
                _log.Debug("Started scan opcserver '" + opcserver.OPCServer + "'");
            }
        }

        /// <summary>
        /// Called for each VC-6000 the scanner finds. It starts a full read of that rack at once,
        /// so reads overlap the rest of the scan.
        /// </summary>
        private bool ScanElement_RackFound(CLOPCElementScanner rackScanner, CLVC6000 vc6000)
        {
            // After a cancel, the summary is shown through ReadElement_Finished and false is
            // returned to the scanner instead of starting another read.
            if (IsOperationCanceled)
            {
                ReadElement_Finished();
                return false;
            }
            ReadElement_Start(vc6000);
            return true;
        }

        /// <summary>
        /// Runs when the scanner ends. It may still have rack reads in flight that it must wait
        /// for.
        /// </summary>
        private void ScanElement_Completed(object sender, EventArgs e)
        {
            // now first remove the event handler
            CLOPCElementScanner opcScanner = sender as CLOPCElementScanner;
            // All three handlers are detached, so this scanner can no longer reach the connector.
            opcScanner.Completed -= ScanElement_Completed;
            opcScanner.Canceled -= OnAskForCancel;
            opcScanner.OnRackFound -= ScanElement_RackFound;

            _log.Debug("Scan completed for '" + opcScanner.OPCServer.OPCServer + "'");
            CompassDebugger.Debug("OPCConnector", "Scan Completed {0} OP# {1}", opcScanner.OPCServer.FullName, _ScanOperationCounter);

            // Whatever happens inside, the finally block balances the scan counter.
            try
            {
                // wait for all reads to be complete before scanning and checking bad parameters
                while (_OperationCounter > 0)
                {
                    Thread.Sleep(1000);
                }

                // A cancelled scan skips adding its errors. The finally block below still decides
                // whether to show the summary.
                if (IsOperationCanceled)
                {
                    return;
                }

                // add OPC errors to user message
                AddOPCErrors(opcScanner);
            }
            catch (Exception ex)
            {
                ErrorHandler.GetInstance().Error("Error going online", ex);
            }
            finally
            {
                // The last of the scan and read operations to finish calls ReadElement_Finished.
                // ReadElement_Completed defers while a scan is still counted, so this is usually
                // where the summary appears.
                _ScanOperationCounter--;

                if (0 == _OperationCounter && 0 == _ScanOperationCounter)
                {
                    ReadElement_Finished();
                }
            }
        }

        #endregion

        #region private methods: verification - only version updating

        /// <summary>
        /// Verifies version information only; it does not read the full device configuration.
        /// </summary>
        public bool VerifyElement(CLElementBase element)
        {
            CompassDebugger.Debug("OPCConnector", "VerifyElement {0}", element.FullName);
            UpdateStatusText(CLTextRepository.Instance.GetText("StatusText.Read.StartUpdate"));
            PrepareDialogs();
            CLController.Instance.StartUpdate();
            _Element = element;
            VerifyElement_Start(element);
            // The verifier count decides whether the wait dialog opens. With no VC-6000 or SMM
            // under the element, the update ends at once.
            if (_OperationCounter > 0)
            {
                ShowWaitDialog();
            }
            else
            {
                CLController.Instance.EndUpdate();
            }
            // Returns the flag that VerifyElement_Finished sets. When no verifier started, the
            // field keeps whatever value it already had.
            return _ReturnValue;
        }

        /// <summary>
        /// Recursion stops at the first VC-6000 or SMM, so a VC-6000's modules get no verifiers of
        /// their own here. Servers recurse into their non-null children. All other element types
        /// are ignored.
        /// </summary>
        private void VerifyElement_Start(CLElementBase element)
        {
            if (element is CLVC6000 || element is CLSMM)
            {
                CompassDebugger.Debug("OPCConnector", "VerifyElement_Start {0} OP# {1}", element.FullName, _OperationCounter);
                UpdateWaitDialog(CLTextRepository.Instance.GetTextDelegated("WaitMessage.ReadOPCConfig"));
                string msg;
                if (element is CLVC6000)
                {
                    msg = CLTextRepository.Instance.GetTextFormatString("StatusText.Read.CheckDevice", element.FullName);
                }
                else
                {
                    msg = CLTextRepository.Instance.GetTextFormatString("StatusText.Read.CheckSMM", element.FullName);
                }
                UpdateStatusText(msg);
                // Clears stale difference and soft-error markers before the verifier produces new
                // ones.
                ResetElementMarkers(element);
                // The verifier is created with the flag true; the same flag is passed to the
                // reader, writer and comparer below.
                CLOPCElementVerifier opcVerifier = new CLOPCElementVerifier(element, true);
                opcVerifier.Completed += VerifyElement_Completed;
                opcVerifier.Canceled += OnAskForCancel;
                // The counter is raised before Execute, so a completion that fires quickly cannot
                // bring it to zero while siblings are still being started.
                _OperationCounter++;
                opcVerifier.Execute();
                _log.Debug("Started verify element '" + element.FullName + "'");
            }
            else if (element is CLOPCServer)
            {
                foreach (CLElementBase child in element.ElementList)
                {
                    if (child != null)
                    {
                        VerifyElement_Start(child);
                    }
                }
            }
        }

        /// <summary>
        /// Runs once for each verifier. It collects OPC errors, then element errors, unless the
        /// user has cancelled in between.
        /// </summary>
        private void VerifyElement_Completed(object sender, EventArgs e)
        {
            // now first remove the event handler
            CLOPCElementVerifier opcVerifier = sender as CLOPCElementVerifier;
            opcVerifier.Completed -= VerifyElement_Completed;
            opcVerifier.Canceled -= OnAskForCancel;
            CompassDebugger.Debug("OPCConnector", "VerifyElement_Completed {0} OP# {1}", opcVerifier.Element.FullName, _OperationCounter);
            _log.Debug("Finished verify element '" + opcVerifier.Element.FullName + "'");
            UpdateStatusText(CLTextRepository.Instance.GetTextFormatString("StatusText.UpdateFinished", opcVerifier.Element.FullName));
            try
            {
                // The cancel is checked before each collection step, so a cancelled run adds no
                // further messages.
                if (IsOperationCanceled)
                {
                    return;
                }

                // add OPC errors to user message
                AddOPCErrors(opcVerifier);

                if (IsOperationCanceled)
                {
                    return;
                }

                // check model replacement scenarios                
                AddElementErrors(opcVerifier.Element, true);
            }
            catch (Exception ex)
            {
                ErrorHandler.GetInstance().Error("Error OPCElementVerifier_Completed", ex);
            }
            finally
            {
                // The finally block ensures the decrement, and so the final summary, happens even
                // if error collection throws.
                _OperationCounter--;
                if (0 == _OperationCounter)
                {
                    VerifyElement_Finished();
                }
            }
        }

        /// <summary>
        /// Sets _ReturnValue to true whether or not errors were collected.
        /// </summary>
        private void VerifyElement_Finished()
        {
            CompassDebugger.Debug("OPCConnector", "VerifyElement_Finished");
            _ReturnValue = true;
            HideWaitDialog(false);
            UpdateStatusText(string.Empty);
            CLController.Instance.EndUpdate();
        }

        #endregion

        #region private methods : read

        /// <summary>
        /// Read all information for current device from OPC server under current element.
        /// </summary>
        public void ReadElement(CLElementBase element)
        {
            // Same sequence as VerifyElement, but with full reads.
            UpdateStatusText(CLTextRepository.Instance.GetText("StatusText.Read.StartUpdate"));
            PrepareDialogs();
            CLController.Instance.StartUpdate();
            _Element = element;
            // Starts one reader per VC-6000 or SMM found.
            ReadElement_Start(element);
            if (_OperationCounter > 0)
            {
                ShowWaitDialog();
            }
            else
            {
                CLController.Instance.EndUpdate();
            }
        }

        /// <summary>
        /// Like VerifyElement_Start, recursion descends only from OPC servers and stops at the
        /// first VC-6000 or SMM.
        /// </summary>
        private void ReadElement_Start(CLElementBase element)
        {
            if (element is CLVC6000 || element is CLSMM)
            {
                // Clears old difference markers first, so only results from this read are flagged.
                ResetElementMarkers(element);
                UpdateWaitDialog(CLTextRepository.Instance.GetTextDelegated("WaitMessage.ReadDevice"));
                string msg;
                if (element is CLVC6000)
                {
                    msg = CLTextRepository.Instance.GetTextFormatString("StatusText.Read.UpdateDevice", element.FullName);
                }
                else
                {
                    msg = CLTextRepository.Instance.GetTextFormatString("StatusText.Read.UpdateSMM", element.FullName);
                }
                UpdateStatusText(msg);
                // The reader works on the whole device element. Its results reach the data model
                // only when UpdateDataModel is called in the completion handler.
                CLOPCElementReader opcReader = new CLOPCElementReader(element, true);
                opcReader.Completed += ReadElement_Completed;
                opcReader.Canceled += OnAskForCancel;
                // Uses Interlocked here and in the completion handler. Rack reads started from
                // scanner callbacks can change this counter while other reads finish.
                Interlocked.Increment(ref _OperationCounter);
                CompassDebugger.Debug("OPCConnector", "start read {0}     {1}", element.FullName, _OperationCounter);
                // CorrectRackbench is enabled for reads, as it is for CompareElement.
                opcReader.CorrectRackbench = true;
                opcReader.Execute();
                _log.Debug("Started read element '" + element.FullName + "'");
            }
            else if (element is CLOPCServer)
            {
                foreach (CLElementBase child in element.ElementList)
                {
                    if (child != null)
                    {
                        ReadElement_Start(child);
                    }
                }
            }
        }

        /// <summary>
        /// Per device, the steps run in order: collect OPC errors, apply the read values, collect
        /// parameter errors, read Modbus, update the online state, accept clean values, mark the
        /// machine state as setup.
        /// </summary>
        private void ReadElement_Completed(object sender, EventArgs e)
        {
            // now first remove the event handler
            CLOPCElementReader opcReader = sender as CLOPCElementReader;
            opcReader.Completed -= ReadElement_Completed;
            opcReader.Canceled -= OnAskForCancel;
            _log.Debug("Finished read element '" + opcReader.Element.FullName + "'");
            CompassDebugger.Debug("OPCConnector", "read completed  {0}     {1}", opcReader.Element.FullName, _OperationCounter);
            UpdateStatusText(CLTextRepository.Instance.GetTextFormatString("StatusText.UpdateFinished", opcReader.Element.FullName));
            try
            {
                // Each cancel check skips the remaining steps. The finally block still decrements
                // the counter.
                if (IsOperationCanceled)
                {
                    return;
                }
                // add OPC errors to user message
                AddOPCErrors(opcReader);
                // now update the element
                opcReader.UpdateDataModel();
                if (IsOperationCanceled)
                {
                    return;
                }

                // check model replacement scenarios                
                AddElementErrors(opcReader.Element, true);
                // now sometimes after reading OPC data, we need to read modbus

                if (1 == _OperationCounter)
                {
                    UpdateWaitDialog(CLTextRepository.Instance.GetTextDelegated("WaitMessage.ReadModbus"));
                }
                // Modbus settings are read from the SMMs of the element just read.
                ReadModbus(opcReader, opcReader.Element);

                if (IsOperationCanceled)
                {
                    return;
                }
                // showMessage is true here, so an SMM with setup version 0 produces an information
                // box.
                UpdateActiveState(opcReader, opcReader.Element, true);

                // now reset the OPC value
                ResetOPCVal(opcReader.Element);

                // update machinestate to setup
                UpdateMachineStateSetup(opcReader.Element);
            }
            catch (Exception ex)
            {
                ErrorHandler.GetInstance().Error("Error OPCElementReader_Completed", ex);
            }
            finally
            {
                // The decrement returns the new value atomically. The summary is shown only when
                // no reads remain and no scan is still counted.
                int remaining = Interlocked.Decrement(ref _OperationCounter);

                if (0 == remaining && 0 == _ScanOperationCounter)
                {
                    ReadElement_Finished();
                }
            }
        }

        /// <summary>
        /// Walks the element tree down to SMMs. Each SMM's machine state is updated through
        /// GlobalDelegates.InvokeCall.
        /// </summary>
        private void UpdateMachineStateSetup(CLElementBase elementBase)
        {
            if (elementBase is CLSMM)
            {
                GlobalDelegates.InvokeCall(delegate
                {
                    (elementBase as CLSMM).UpdateMachineStateSetup(true);
                });
            }
            else
            {
                // Recursion reaches SMMs at any depth below servers and racks.
                foreach (var item in elementBase.ElementList)
                {
                    if (item is CLElementBase)
                    {
                        UpdateMachineStateSetup(item as CLElementBase);
                    }
                }
            }
        }
        /// <summary>
        /// Read modbus config for current element from device.
        /// </summary>
        private void ReadModbus(CLOPCElementReader reader, CLElementBase elem)
        {
            // Only SMMs have Modbus settings. Other elements recurse into their children, stopping
            // early on cancel.
            if (elem is CLSMM)
            {
                CompassDebugger.Debug("OPCConnector", "read Modbus  {0}     {1}", elem.FullName, _OperationCounter);
                UpdateStatusText(CLTextRepository.Instance.GetTextFormatString("StatusText.Read.ModbusSettings", elem.NodeName));
                // An SMM whose read already failed is not contacted again for Modbus.
                if(reader.HasElementError(elem))
                {
                    _log.Debug("SMM '" + elem.NodeName + "' has error, don't read Modbus");
                    return;
                }
                // ignore errors, dont break reading other settings
                try
                {
                    CLSMM smm = elem as CLSMM;
                    // The Modbus host is the LAN2 IP address of the owning VC-6000. Without an
                    // owning rack or a non-empty LAN2 IP, the module is skipped silently.
                    CLVC6000 vc6000 = elem.Owner as CLVC6000;
                    if (null == vc6000)
                    {
                        return;
                    }
                    CLParameterBase param = vc6000.ParameterList[EVC6000ParameterNames.LAN2_IP];
                    if (null == param || param.IsEmpty)
                    {
                        return;
                    }
                    _log.Debug("Started read modbus of '" + elem.NodeName + "'");
                    // The editor is bound to this SMM, so the downloaded configuration is stored
                    // on it.
                    ModbusEditor modbusEditor = new ModbusEditor(smm, false);
                    if (IsOperationCanceled)
                    {
                        return;
                    }
                    // The host is probed over HTTP first. That probe can take up to 36 seconds
                    // before an unreachable host is reported.
                    if (TestModbusConnection(param.Val))
                    {
                        // The Modbus unit number is the SMM's zero-based index plus one, so index
                        // 0 is unit 1. A true result from DownloadConfiguration is recorded as
                        // InvalidIPAddress for this SMM.
                        if (modbusEditor.DownloadConfiguration(param.Val, (uint)(elem.Index + 1), CLOPCFunctionHelper.GetDeviceEquipmentId(elem)))
                        {
                            // Every Modbus problem is recorded both in the reader, which affects
                            // HasElementError and the online-state update, and in the error dialog
                            // shown to the user.
                            reader.AddError(smm, EOPCXMLError.InvalidIPAddress);
                            _ErrorDialog.AddElementError(smm, EOPCXMLError.InvalidIPAddress);
                        }
                    }
                    else
                    {
                        // An unreachable Modbus host becomes a per-module error instead of an
                        // exception.
                        reader.AddError(smm, EOPCXMLError.DeviceForModbusNotAvailable);
                        _ErrorDialog.AddElementError(smm, EOPCXMLError.DeviceForModbusNotAvailable);
                    }

                    if (IsOperationCanceled)
                    {
                        return;
                    }
                    // refresh the settings of modbus
                    CLController.Instance.RefreshCurrentModbus();
                    _log.Debug("Finished read modbus of '" + elem.NodeName + "'");
                    CompassDebugger.Debug("OPCConnector", "finish read Modbus  {0}     {1}", elem.FullName, _OperationCounter);
                }
                catch (Exception ex)
                {
                    // Reported as fatal through ErrorHandler, but the loop over sibling modules
                    // still continues.
                    ErrorHandler.GetInstance().FatalError("Error read Modbus", ex);
                }
            }
            else if (null != elem)
            {
                // read recursively
                foreach (CLElementBase child in elem.ElementList)
                {
                    if (IsOperationCanceled)
                    {
                        return;
                    }
                    ReadModbus(reader, child);
                }
            }
        }

        /// <summary>
        /// Treats the Modbus host as reachable when a plain HTTP request to it gets a response.
        /// </summary>
        public static bool TestModbusConnection(string host)
        {
            var uri = "http://" + host;
            const int maxRetries = 3;
            // Up to three attempts, each with a 10-second timeout and a 2-second pause after a
            // failure. The worst case is 3 × (10 + 2) = 36 seconds before false is returned.
            for (int i = 0; i < maxRetries; i++)
            {
                try
                {
                    // Any exception counts as a failed attempt. That includes timeouts, refused
                    // connections and the WebException that GetResponse throws for HTTP error
                    // statuses.
                    var request = WebRequest.Create(uri);
                    // Set timeout
                    request.Timeout = 10 * 1000; // [timeout of 10s]
                                                 // Request Response:
                    request.GetResponse().Close();
                    // Success:
                    return true;
                }
                catch (Exception ex)
                {
                    _log.Info("Connecting modbus at " + host + " is not ready, try again", ex);
                    // The pause also follows the last failed attempt, before false is returned.
                    Thread.Sleep(2 * 1000); // [Wait 2s before retries]
                    continue; // Retry...
                }
            }
            _log.Error("Error connecting modbus at " + host);
            // Failed after number of retries...
            return false;
        }

        /// <summary>
        /// Shows the final result of a read or scan, and must run exactly once per operation. It
        /// closes the controller update opened by the entry point.
        /// </summary>
        private void ReadElement_Finished()
        {
            CompassDebugger.Debug("OPCConnector", "ReadElementFinished");
            HideWaitDialog(false);
            UpdateStatusText(string.Empty);
            // Collected errors are shown in the list dialog with their count and the top element's
            // name. Otherwise a cancel notice or a success message is shown.
            if (_ErrorDialog.ListCount > 0)
            {
                _ErrorDialog.Owner = CLController.Instance.WindowService.ApplicationWindow as Form;
                string caption = CLTextRepository.Instance.GetText("ErrorDialog.Title.Read");
                string msg = CLTextRepository.Instance.GetTextFormatString("ErrorDialog.Msg.ErrorsOccured", _ErrorDialog.ListCount, _Element.FullName);
                _ErrorDialog.Show(caption, msg, DialogButtons.Ok, MessageBoxIcon.Error);
            }
            else
            {
                ShowInfoMessageBox(_IsCanceled ? CLTextRepository.Instance.GetText("OPCConnection.Cancel") : CLTextRepository.Instance.GetTextFormatString("OPCConnection.ReadSuccess", _Element.FullName));
            }
            CLController.Instance.EndUpdate();
        }


        #endregion

        #region private methods : write

        /// <summary>
        /// Write all information for current device to OPC server under current element.
        /// </summary>
        public void WriteElement(CLElementBase element)
        {
            // Same sequence as ReadElement. Writes are followed per device by a compare, which
            // decides the final result.
            UpdateStatusText(CLTextRepository.Instance.GetText("StatusText.Write.StartUpdate"));
            PrepareDialogs();
            CLController.Instance.StartUpdate();
            _Element = element;

            // check the jumper of SMM version of SMM 3250/3350.
            ArrayList smmList = CLOPCElementWriter.GetSMMListToWrite(element);
            if (smmList.Count > 0)
            {
                string smmNameMsg = string.Empty;
                for (int i = 0; i < smmList.Count; ++i)
                {
                    smmNameMsg += (smmList[i] as CLElementBase).FullName;
                    smmNameMsg += "\n";
                }
                // ask user to confirm action
                if (MessageBox.Show(
                    string.Format(CLTextRepository.Instance.GetText("Message.WriteDevice.Warning"), smmNameMsg),
                    CLTextRepository.Instance.GetText("MessageBox.Warning.Title"),
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Warning,
                    MessageBoxDefaultButton.Button1) == DialogResult.No)
                {
                    // Declining clears the status text and ends the update opened above. The wait
                    // dialog was prepared but is never shown.
                    UpdateStatusText(string.Empty);
                    CLController.Instance.EndUpdate();
                    return;
                }
            }

            // The write counter and the writer's static state are reset before any writer of this
            // run is created.
            _WriteOperationCounter = 0;
            CLOPCElementWriter.Reset();
            // Starts one writer per VC-6000 or SMM under the element.
            WriteElement_Start(element);
            // If no VC-6000 or SMM lies under the element, no operation is started.
            if (_OperationCounter > 0)
            {
                ShowWaitDialog();
            }
            else
            {
                CLController.Instance.EndUpdate();
            }
        }

        /// <summary>
        /// Writers are created only for VC-6000 and SMM elements, and OPC servers pass the call on
        /// to their children.
        /// </summary>
        private void WriteElement_Start(CLElementBase element)
        {
            if (element is CLVC6000 || element is CLSMM)
            {
                ResetElementMarkers(element);
                UpdateWaitDialog(CLTextRepository.Instance.GetTextDelegated("WaitMessage.WriteDevice"));
                string msg;
                if (element is CLVC6000)
                {
                    msg = CLTextRepository.Instance.GetTextFormatString("StatusText.Write.UpdateDevice", element.FullName);
                }
                else
                {
                    msg = CLTextRepository.Instance.GetTextFormatString("StatusText.Write.UpdateSMM", element.FullName);
                }
                UpdateStatusText(msg);
                // This writer gets the status bar service and also reports progress text through
                // MessageChanged, which is forwarded to the wait dialog.
                CLOPCElementWriter opcWriter = new CLOPCElementWriter(element, _StatusBarService, true);
                opcWriter.Completed += WriteElement_Completed;
                opcWriter.Canceled += OnAskForCancel;
                opcWriter.MessageChanged += OnMessageChanged;
                // Both counters are raised before StartOperation and Execute, so an early
                // completion cannot end the run.
                _OperationCounter++;
                _WriteOperationCounter++;
                CompassDebugger.Debug("OPCConnector", "start write element  {0}     {1}", element.FullName, _OperationCounter);
                opcWriter.StartOperation();
                opcWriter.Execute();
                _log.Debug("Starting write element of '" + element.FullName + "'");
            }
            else if (element is CLOPCServer)
            {
                foreach (CLElementBase child in element.ElementList)
                {
                    WriteElement_Start(child);
                }
            }
        }

        /// <summary>
        /// After a successful write, the handler records errors, waits for the device, and then
        /// chains a comparer that checks what actually arrived on the device.
        /// </summary>
        private void WriteElement_Completed(object sender, EventArgs e)
        {
            // now first remove the event handler
            CLOPCElementWriter opcWriter = sender as CLOPCElementWriter;
            opcWriter.Completed -= WriteElement_Completed;
            opcWriter.Canceled -= OnAskForCancel;
            opcWriter.MessageChanged -= OnMessageChanged;
            UpdateStatusText(CLTextRepository.Instance.GetTextFormatString("StatusText.UpdateFinished", opcWriter.Element.FullName));
            _log.Debug("Finished write element of '" + opcWriter.Element.FullName + "'");
            try
            {
                if (IsOperationCanceled)
                {
                    return;
                }
                // add OPC errors to user message
                AddOPCErrors(opcWriter);
                // check model replacement scenarios                
                AddElementErrors(opcWriter.Element, true);
                // The writer's share of the write counter is released before the wait for the
                // device.
                _WriteOperationCounter--;
                UpdateWaitDialog(CLTextRepository.Instance.GetTextDelegated("WaitMessage.WaitForDevice"));
                // Waits for the written device before comparing, so the compare reads the device
                // after the write has taken effect.
                opcWriter.WaitForDevice();
                if (IsOperationCanceled)
                {
                    return;
                }

                UpdateWaitDialog(CLTextRepository.Instance.GetTextDelegated("WaitMessage.Compare"));
                UpdateStatusText(CLTextRepository.Instance.GetTextFormatString("StatusText.Compare.Values", opcWriter.Element.FullName));
                // The compare gets the status bar service for its own progress output.
                CLOPCElementComparer opcComparer = new CLOPCElementComparer(opcWriter.Element, _StatusBarService, true);
                opcComparer.Completed += WriteElementCompare_Completed;
                opcComparer.Canceled += OnAskForCancel;
                // The comparer is counted before the finally block below removes the writer's
                // count. For one device the counter goes 1, then 2, then 1, so it never touches
                // zero between write and compare. The comparer's completion then brings it to 0.
                _OperationCounter++;
                _WriteOperationCounter++;
                CompassDebugger.Debug("OPCConnector", "start compare element  {0}     {1}", opcWriter.Element.FullName, _OperationCounter);
                opcComparer.Execute();
                _log.Debug("Starting compare after write element '" + opcWriter.Element.FullName + "'");
            }
            catch (Exception ex)
            {
                ErrorHandler.GetInstance().Error("Error OPCElementWriter_Completed", ex);
            }
            finally
            {
                // On cancel or exception no comparer was counted, so this decrement can reach zero
                // and show the write summary right away.
                _OperationCounter--;
                if (0 == _OperationCounter)
                {
                    WriteElement_Finished();
                }
            }
        }

        /// <summary>
        /// Ends the write-then-compare chain for one device.
        /// </summary>
        private void WriteElementCompare_Completed(object sender, EventArgs e)
        {
            // now first remove the event handler
            CLOPCElementComparer opcComparer = sender as CLOPCElementComparer;
            opcComparer.Completed -= WriteElementCompare_Completed;
            opcComparer.Canceled -= OnAskForCancel;
            _log.Debug("Finished compare after write element '" + opcComparer.Element.FullName + "'");
            UpdateStatusText(CLTextRepository.Instance.GetTextFormatString("StatusText.Compare.Finished", opcComparer.Element.FullName));
            // Compare errors are added before the try block, so they are recorded even if a later
            // step throws.
            AddOPCErrors(opcComparer);
            try
            {
                // check model replacement scenarios                
                AddElementErrors(opcComparer.Element, true);

                if (IsOperationCanceled)
                {
                    return;
                }
                UpdateWaitDialog(CLTextRepository.Instance.GetTextDelegated("WaitMessage.CompareModbus"));
                // Modbus settings are compared after the OPC values, using the same host and unit
                // rules as ReadModbus.
                CompareModbus(opcComparer, opcComparer.Element);

                if (IsOperationCanceled)
                {
                    return;
                }
                _WriteOperationCounter--;
                if (IsOperationCanceled)
                {
                    return;
                }
                // The online-state update and the acceptance of values run under the writer's
                // shared lock, so they cannot interleave with other code that takes the same lock.
                // showMessage is false, so no setup-version information box appears here.
                lock (CLOPCElementWriter.locker)
                {
                    UpdateActiveState(opcComparer, opcComparer.Element, false);
                    ResetOPCVal(opcComparer.Element);
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.GetInstance().Error("Error OPCElementWriteComparer_Completed", ex);
            }
            finally
            {
                // The last comparer to finish shows the write summary.
                _OperationCounter--;
                if (0 == _OperationCounter)
                {
                    WriteElement_Finished();
                }
            }
        }

        /// <summary>
        /// The write summary mirrors ReadElement_Finished but uses the write texts. It must run
        /// once and close the update.
        /// </summary>
        private void WriteElement_Finished()
        {
            CompassDebugger.Debug("OPCConnector", "WriteElementFinished");
            HideWaitDialog(false);
            UpdateStatusText(string.Empty);

            // The message count includes errors and differences from both the write and the
            // following compare.
            if (_ErrorDialog.ListCount > 0)
            {
                _ErrorDialog.Owner = CLController.Instance.WindowService.ApplicationWindow as Form;
                string caption = CLTextRepository.Instance.GetText("ErrorDialog.Title.Write");
                string msg = CLTextRepository.Instance.GetTextFormatString("ErrorDialog.Msg.ErrorsOccured", _ErrorDialog.ListCount, _Element.FullName);
                _ErrorDialog.Show(caption, msg, DialogButtons.Ok, MessageBoxIcon.Error);
            }
            else
            {
				ShowInfoMessageBox(_IsCanceled ? CLTextRepository.Instance.GetText("OPCConnection.Cancel") : CLTextRepository.Instance.GetTextFormatString("OPCConnection.WriteSuccess", _Element.FullName));
            }
            CLController.Instance.EndUpdate();
        }

        #endregion

        #region private methods : compare

        /// <summary>
        /// Compare all information for current device with OPC server settings under current element.
        /// </summary>
        public void CompareElement(CLElementBase element)
        {
            // Same sequence as the other actions, with one comparer per device.
            UpdateStatusText(CLTextRepository.Instance.GetText("StatusText.Compare.Start"));
            PrepareDialogs();
            CLController.Instance.StartUpdate();
            _Element = element;

            CompareElement_Start(element);
            if (_OperationCounter > 0)
            {
                ShowWaitDialog();
            }
            else
            {
                CLController.Instance.EndUpdate();
            }
        }

        /// <summary>
        /// Unlike read and verify, this recursion continues through every element that is not a
        /// device, not only OPC servers. Null children are skipped.
        /// </summary>
        private void CompareElement_Start(CLElementBase element)
        {
            if (element is CLVC6000 || element is CLSMM)
            {
                _log.Debug("CompareElement_Start for '" + element.FullName + "'");
                // Old markers are cleared so the compare reports only current differences.
                ResetElementMarkers(element);
                string msg;
                if (element is CLVC6000)
                {
                    msg = CLTextRepository.Instance.GetTextFormatString("StatusText.Compare.Device", element.FullName);
                }
                else
                {
                    msg = CLTextRepository.Instance.GetTextFormatString("StatusText.Compare.SMM", element.FullName);
                }
                UpdateStatusText(msg);
                UpdateWaitDialog(CLTextRepository.Instance.GetTextDelegated("WaitMessage.Compare"));
                // CorrectRackbench is enabled before Execute, as it is for reads.
                CLOPCElementComparer opcComparer = new CLOPCElementComparer(element, true);
                opcComparer.Completed += CompareElement_Completed;
                opcComparer.Canceled += OnAskForCancel;
                // The counter is raised before Execute, for the same reason as in the other start
                // methods.
                _OperationCounter++;
                CompassDebugger.Debug("OPCConnector", "CompareElement_Start {0} OP# {1}", element.FullName, _OperationCounter);
                opcComparer.CorrectRackbench = true;
                opcComparer.Execute();
            }
            else
            {
                foreach (CLElementBase child in element.ElementList)
                {
                    if (child != null)
                    {
                        CompareElement_Start(child);
                    }
                }
            }
        }

        /// <summary>
        /// Per device, this handler runs OPC errors, the Modbus compare, parameter errors and
        /// differences, the online state, and value acceptance. It has no cancel checks.
        /// </summary>
        private void CompareElement_Completed(object sender, EventArgs e)
        {
            CLOPCElementComparer opcComparer = sender as CLOPCElementComparer;
            opcComparer.Completed -= CompareElement_Completed;
            opcComparer.Canceled -= OnAskForCancel;
            CompassDebugger.Debug("OPCConnector", "CompareElement_Completed {0} OP#  {1}", opcComparer.Element.FullName, _OperationCounter);
            UpdateStatusText(CLTextRepository.Instance.GetTextFormatString("StatusText.Compare.Finished", opcComparer.Element.FullName));
            _log.Debug("CompareElement_Completed for '" + opcComparer.Element.FullName + "'");

            AddOPCErrors(opcComparer);

            // read modbus config
            UpdateWaitDialog(CLTextRepository.Instance.GetTextDelegated("WaitMessage.CompareModbus"));
            // Modbus problems found here become entries in the same error list as the OPC
            // differences.
            CompareModbus(opcComparer, opcComparer.Element);

            // check model replacement scenarios                
            AddElementErrors(opcComparer.Element, true);

            // update active state of current element and its children recursively
            UpdateActiveState(opcComparer, opcComparer.Element, true);

            // now reset the OPC values so that we don't get any warnings in validation
            ResetOPCVal(opcComparer.Element);

            // finish this operation and maybe end it
            _OperationCounter--;
            // Returns while other comparers are still running. Only the last one shows the
            // summary.
            if (_OperationCounter > 0)
            {
                return;
            }
            CompareElement_Finished();
        }

        /// <summary>
        /// Transfer the OPC value of all parameters without errors or with a pending read difference.
        /// </summary>
        /// <param name="elem">current element</param>
        private void ResetOPCVal(CLElementBase elem)
        {
            // Only parameters with no error or a pending read difference accept their device
            // value. Real errors and deleted differences stay marked for the user.
            foreach (CLParameterBase pb in elem.ParameterList)
            {
                if (null != pb)
                {
                    if ((EParameterErrors.OPCDifferenceRead == pb.ErrorCode) || (EParameterErrors.NoError == pb.ErrorCode))
                    {
                        pb.TransferOPCValue(false);
                    }
                }
            }
            // set recursively
            foreach (CLElementBase child in elem.ElementList)
            {
                if (null != child)
                {
                    ResetOPCVal(child);
                }
            }
        }

        /// <summary>
        /// Compare modbus for current element with device.
        /// </summary>
        private void CompareModbus(CLOPCElementComparer opcComparer, CLElementBase elem)
        {
            // Only SMMs have a Modbus configuration. Other elements recurse into their children.
            if (elem is CLSMM)
            {
                // reading modbus for SMM
                UpdateStatusText(CLTextRepository.Instance.GetTextFormatString("StatusText.Compare.Modbus", elem.NodeName));
                CompassDebugger.Debug("OPCConnector", "compare Modbus  {0}", elem.FullName);
                // A module that already failed the OPC compare is not contacted for Modbus.
                if (opcComparer.HasElementError(elem))
                {
                    _log.Debug("SMM '" + elem.NodeName + "' has error, don't compare Modbus");
                    return;
                }
                // ignore errors for modbus, otherwise other comparisions would
                // be messed up
                try
                {
                    // now read modbus ip from VC-6000
                    CLSMM smm = elem as CLSMM;
                    CLVC6000 vc6000 = elem.Owner as CLVC6000;
                    if (null == vc6000)
                    {
                        return;
                    }
                    // The Modbus host is taken from the owning VC-6000's LAN2 IP. Without a rack
                    // or an address, the module is skipped silently.
                    CLParameterBase modbusIpParam = vc6000.ParameterList[EVC6000ParameterNames.LAN2_IP];
                    if (null == modbusIpParam || modbusIpParam.IsEmpty)
                    {
                        return;
                    }
                    ModbusEditor modbusEditor = new ModbusEditor(smm, false);
                    _log.Debug("Started compare modbus for '" + elem.NodeName + "'");
                    // Reachability is probed first, with up to 36 seconds of retries.
                    if (TestModbusConnection(modbusIpParam.Val))
                    {
                        // The unit number is the module index plus one, as in ReadModbus.
                        EParameterErrors error = modbusEditor.CompareConfiguration(
                            modbusIpParam.Val,
                            (uint)(elem.Index + 1),
                            CLOPCFunctionHelper.GetDeviceEquipmentId(elem));

                        // go on if modbus could not be accessed or not installed
                        if (error == EParameterErrors.NoModbusEnvironment ||
                            error == EParameterErrors.OPCDifferenceReadFailed)
                        {
                            opcComparer.AddError(smm, error);
                            _ErrorDialog.AddElementInformation(smm, error);
                        }
                        // refresh the settings of modbus
                        CLController.Instance.RefreshCurrentModbus();
                    }
                    else
                    {
                        // An unreachable host counts as an error for this module, both in the
                        // comparer and in the list.
                        opcComparer.AddError(smm, EOPCXMLError.DeviceForModbusNotAvailable);
                        _ErrorDialog.AddElementError(smm, EOPCXMLError.DeviceForModbusNotAvailable);
                    }
                    _log.Debug("Finished compare modbus for '" + elem.NodeName + "'");
                    CompassDebugger.Debug("OPCConnector", "finish read Modbus  {0}     {1}", elem.FullName, _OperationCounter);
                }
                catch (Exception ex)
                {
                    // Failures are contained per module, so the other modules are still compared.
                    ErrorHandler.GetInstance().FatalError("Error read Modbus", ex);
                }
            }
            else if (null != elem)
            {
                // compare recursively
                foreach (CLElementBase child in elem.ElementList)
                {
                    CompareModbus(opcComparer, child);
                }
            }
        }

        /// <summary>
        /// Compare results are shown with a warning icon, unlike the error icon used for read and
        /// write. The count and element name go into the difference text.
        /// </summary>
        private void CompareElement_Finished()
        {
            CompassDebugger.Debug("OPCConnector", "CompareElementFinished");
            HideWaitDialog(false);
            UpdateStatusText(string.Empty);
            if (_ErrorDialog.ListCount == 0)
            {
                ShowInfoMessageBox(_IsCanceled ? CLTextRepository.Instance.GetText("OPCConnection.Cancel") : CLTextRepository.Instance.GetTextFormatString("Difference.NoDifference.Text", _Element.FullName));
            }
            else
            {
                _ErrorDialog.Owner = CLController.Instance.WindowService.ApplicationWindow as Form;
                string caption = CLTextRepository.Instance.GetTextDelegated("ErrorDialog.Title.Compare");
                string msg = string.Format(CLTextRepository.Instance.GetTextDelegated("Difference.Diff.Text"), _ErrorDialog.ListCount, _Element.FullName);
                _ErrorDialog.Show(caption, msg, DialogButtons.Ok, MessageBoxIcon.Warning);
            }
            CLController.Instance.EndUpdate();
        }
        #endregion
        #region private methods : write device control

        /// <summary>
        /// Starts a single device-control write in the background, counted in _OperationCounter so
        /// the entry point opens the wait dialog.
        /// </summary>
        private void StartWriteDeviceControl(CLElementBase element, string url, string val)
        {
            CLOPCDeviceFunctions opcDeviceFunctions = new CLOPCDeviceFunctions(element);
            // The handler is attached before the counter is raised and the background write
            // starts, so the completion cannot be missed.
            opcDeviceFunctions.Completed += WriteDeviceControl_Completed;
            _OperationCounter++;
            UpdateWaitDialog(CLTextRepository.Instance.GetTextDelegated("WaitMessage.WaitForDevice"));
            // start OPCBaseFunction in background thread
            opcDeviceFunctions.WriteDeviceControlInThread(url, val);
        }

        /// <summary>
        /// Completion of a single control write: detach the handler, release the count, hide the
        /// dialog and end the update before showing the result.
        /// </summary>
        private void WriteDeviceControl_Completed(object sender, EventArgs e)
        {
            // now first remove the event handler
            CLOPCDeviceFunctions opcDeviceFunctions = sender as CLOPCDeviceFunctions;
            opcDeviceFunctions.Completed -= WriteDeviceControl_Completed;
            _OperationCounter--;

            // hide wait dialog
            HideWaitDialog(false);
            CLController.Instance.EndUpdate();

            // The error box shows only how many errors occurred, not their text.
            if (opcDeviceFunctions.ErrorCount > 0)
            {
                // show OPC error message
                ShowErrorMessageBox(
                    CLTextRepository.Instance.GetTextFormatString("WriteDeviceControl.Error",
                                                                  opcDeviceFunctions.ErrorCount));
            }
            else
            {
                ShowInfoMessageBox(_IsCanceled ? CLTextRepository.Instance.GetText("OPCConnection.Cancel") : CLTextRepository.Instance.GetText("WriteDeviceControl.Successful"));
            }
        }

        /// <summary>
        /// Write DeviceControl
        /// </summary>
        /// <param name="smm">sound module</param>
        /// <param name="url">url of device control</param>
        /// <param name="val">new value</param>
        protected void WriteDeviceControl(CLSMM smm, string url, string val)
        {
            // accept this setting
            CLOPCDeviceFunctions opcDeviceFunctions = new CLOPCDeviceFunctions(smm);
            // A synchronous write. It never throws to the caller: a BaseException is shown as a
            // message box and any other exception goes to ErrorHandler.
            try
            {
                opcDeviceFunctions.WriteDeviceControl(url, val, true);
            }
            catch (BaseException ex)
            {
                ShowErrorMessageBox(ex.Message);
            }
            catch (Exception ex)
            {
                ErrorHandler.GetInstance().Error("WriteDeviceControl", ex);
            }
        }

        /// <summary>
        /// Write DeviceControl
        /// </summary>
        /// <param name="smm">sound module</param>
        /// <param name="url">url of device control</param>
        /// <param name="val">new value</param>
        protected void WriteDeviceControlNoEx(CLSMM smm, string url, string val)
        {
            // accept this setting
            CLOPCDeviceFunctions opcDeviceFunctions = new CLOPCDeviceFunctions(smm);
            // Same as WriteDeviceControl, except for the unknown-tag case handled below.
            try
            {
                opcDeviceFunctions.WriteDeviceControl(url, val, true);
            }
            catch (BaseException ex)
            {
                // When the OPC error text contains E_UNKNOWN_ITEM_NAME, the device does not have
                // this control. The user then gets the localized invalid-tag text instead of the
                // raw message.
                if (ex.Message.Contains("ResultId: E_UNKNOWN_ITEM_NAME"))
                {
                    ShowErrorMessageBox(CLTextRepository.Instance.GetText("OPCConnection.InvalidTag"));
                }
                else
                {
                    ShowErrorMessageBox(ex.Message);
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.GetInstance().Error("RunCommand", ex);
            }
        }

        #endregion

        /// <summary>
        /// UpdateActiveState
        /// </summary>
        /// <param name="ebase">OPC function holding the element errors</param>
        /// <param name="elem">element</param>
        /// <param name="showMessage">show message</param>
        private void UpdateActiveState(CLOPCBaseFunctions ebase, CLElementBase elem, bool showMessage)
        {
            // If CLElementBase is a OPCServer, set online of its VC-6000 child.
            if (elem is CLOPCServer)
            {
                // For a server, only its VC-6000 children are updated, each recursively.
                _log.Info("Updating online state all of children of OPC Server '" + elem.NodeName + "'");
                foreach (CLElementBase child in elem.ElementList)
                {
                    if (child is CLVC6000)
                    {
                        UpdateActiveState(ebase, child, showMessage);
                    }
                }
            }
            else if (elem is CLVC6000)
            {
                // A rack whose parameter list has deleted differences keeps its current state,
                // along with all of its modules.
                if (EParameterErrors.OPCDifferenceDeleted == elem.ParameterList.ErrorCode)
                {
                    // if setup comparison fails, or setup is not loaded into device, VC-6000 will be offline
                    _log.Info("No change in online state of VC-6000 '" + elem.NodeName + "', has OPC differences");
                    return;
                }
                // Each SMM is updated before the rack's own state is evaluated, so the check below
                // sees the new module states.
                _log.Info("Updating online state of all children of VC-6000 '" + elem.NodeName + "'");
                // If CLElementBase is a VC-6000, go on its SMM child.
                foreach (CLElementBase child in elem.ElementList)
                {
                    if (child is CLSMM)
                    {
                        UpdateActiveState(ebase, child, showMessage);
                    }
                }

                // If CLElementBase is a VC-6000, and all SMMs are online, set online of VC-6000
                bool hasOfflineModule = false;
                // The rack is marked as matching the device only when every non-null module is
                // active and the rack has no deleted difference or negative error code.
                foreach (CLSMM smm in elem.ElementList)
                {
                    if (null != smm)
                    {
                        if (!smm.ActiveState)
                        {
                            hasOfflineModule = true;
                            break;
                        }
                    }
                }
                if (!hasOfflineModule)
                {
                    if ((elem.ErrorCode != EParameterErrors.OPCDifferenceDeleted) && (elem.ErrorCode >= 0))
                    {
                        elem.ClearDeviceModified();
                    }
                }
            }
            else if (elem is CLSMM)
            {
                CLSMM smm = elem as CLSMM;
                // Any error recorded by the operation on the module, its rack (Owner) or its
                // server (Owner.Owner) leaves the module's state unchanged.
                if (ebase.HasElementError(smm))
                {
                    _log.Info("No change in online state of SMM '" + smm.NodeName + "' (" + smm.EquipmentId + "), SMM has errors");
                    return;
                }
                if (ebase.HasElementError(smm.Owner as CLElementBase))
                {
                    _log.Info("No change in online state of SMM '" + smm.NodeName + "' (" + smm.EquipmentId + "), its VC-6000 has errors");
                    return;
                }
                if (ebase.HasElementError((smm.Owner.Owner as CLElementBase)))
                {
                    _log.Info("No change in online state of SMM '" + smm.NodeName + "' (" + smm.EquipmentId + "), its OPC Server has errors");
                    return;
                }
                // If CLElementBase is a SMM, and SMM.setup == 0, set offline.
                CLParameterBase setupVersionParam = smm.ParameterList[ESMMParameterNames.SMMSetupVersion];
                // A missing setup version parameter, or a version of 0, takes the module offline,
                // with an optional information box.
                if (null == setupVersionParam || setupVersionParam.I == 0)
                {
                    _log.Info("Setting online state of SMM '" + smm.NodeName + "' (" + smm.EquipmentId + ") to false, setup version is 0");
                    smm.ActiveState = false;
                    if (showMessage)
                    {
                        ShowInfoMessageBox(string.Format(CLTextRepository.Instance.GetTextDelegated("Update.SMMSetupVersion"), smm.NodeName));
                    }
                    return;
                }
                // If CLElementBase is a SMM, and SMM.setup != 0, set online and save
                bool activeState = smm != null && smm.ErrorCode >= 0 && smm.ErrorCode != EParameterErrors.OPCDifferenceDeleted;
                _log.Info(string.Format("Changing online state of SMM '{0}' ({1}) from {2} to {3}",
                    smm.NodeName, smm.EquipmentId, smm.ActiveState, activeState));
                // The start time is kept so the log shows how long the state change took,
                // including the one-second pause.
                DateTime start = DateTime.Now;
                // don't allow to do and other activities in current thread by adding sleep
                // the problem is about the sequence of online change and misconfiguration
                Thread.Sleep(1000);
                // The pause above runs before this assignment, on the calling thread.
                smm.ActiveState = activeState;
                _log.Info(string.Format("SMM '{0}' ({1}) is online, change took {2} sec.",
                    smm.NodeName, smm.EquipmentId, (DateTime.Now - start).TotalSeconds));
				// Only a module that goes online has its Modbus change flag, device-modified
				// markers and connection flag reset. A module going offline keeps them.
				if (activeState == true)
				{
					smm.ModbusData.HasChanged = false;
                    smm.ClearDeviceModified(); // need here, otherwise misconfigured channels won't be cleared after online compare
                    smm.HasDeviceConnection = true;
                }
            }
        }

        /// <summary>
        /// HasSMMSetupVersionChanged
        /// </summary>
        /// <param name="smm">sound module</param>
        /// <returns>true - changed false - not changed</returns>
        private bool HasSMMSetupVersionChanged(CLSMM smm)
        {
            // Changed means the setup version stored in the GUI differs, as a string, from the one
            // read from the device. For example, "5" against "5" is unchanged and "5" against "6"
            // is changed.
            _log.Debug("Check SMM setup version in '" + smm.NodeName + "' (" + smm.EquipmentId + ")");
            try
            {
                // read current setup version from SMM
                CLOPCElementReader reader = new CLOPCElementReader(smm);
                string version = reader.ReadSetupVersion(smm);

                // compare it with the current one in the GUI
                CLParameterBase setupVersionParam = smm.ParameterList[ESMMParameterNames.SMMSetupVersion];
                _log.Debug(string.Format("Check SMM setup version in '{0}' ({1}) finished, same version? {2}",
                    smm.NodeName, smm.EquipmentId, setupVersionParam.Val == version));
                // A true result makes CheckSMM take the module offline.
                return setupVersionParam.Val != version;
            }
            catch (BaseException ex)
            {
                // Every failure returns false, so a read error never takes a module offline by
                // itself.
                _log.Error(ex.Message);
                return false;
            }
            catch (OPCClient6000Exception ex)
            {
                _log.Error(ex.Message);
                return false;
            }
            catch (Exception ex)
            {
                ErrorHandler.GetInstance().Debug("ReadSetupVersion", ex);
                return false;
            }
        }

        /// <summary>
        /// Reset all the ErrorCode and show bold to be the error sate.
        /// </summary>
        /// <param name="elem">current element</param>
        private void ResetElementMarkers(CLElementBase elem)
        {
            // Walks all parameters of the element and its subtree.
            ArrayList pbs = elem.RecursiveParameters();
            for (int i = 0; i < pbs.Count; ++i)
            {
                CLParameterBase pb = pbs[i] as CLParameterBase;
                if (null != pb)
                {
                    // Only deleted differences and codes inside the VC-6000 or SMM soft-error
                    // ranges are cleared by taking over the device value. Other errors stay. The
                    // ranges are compared on the enum's underlying values.
                    if (EParameterErrors.OPCDifferenceDeleted == pb.ErrorCode ||
                        EParameterErrors.VC6000SoftErrorStart <= pb.ErrorCode && EParameterErrors.VC6000SoftErrorEnd >= pb.ErrorCode ||
                        EParameterErrors.SMMSoftErrorStart <= pb.ErrorCode && EParameterErrors.SMMSoftErrorEnd >= pb.ErrorCode)
                    {
                        pb.TransferOPCValue(false);
                    }
                }
            }
        }

        #region message & wait dialog handling

        /// <summary>
        /// Must run before every multi-device action. It gives each action an empty error list,
        /// zeroed counters, a cleared cancel flag and a cancellable wait dialog.
        /// </summary>
        private void PrepareDialogs()
        {
            // The previous error dialog is disposed rather than reused, so no messages carry over
            // between actions. The wait dialog instance is reused.
            if (null != _ErrorDialog) { _ErrorDialog.Dispose(); }
            _ErrorDialog = new CLMessageListDialog();
            if (null == _WaitDialog) { _WaitDialog = new WaitDialog(); }
            _WaitDialog.CanCancel = true; // default value;
            _WaitDialogCount = 0;
            _OperationCounter = 0;
            _ScanOperationCounter = 0;
            _IsCanceled = false;
        }

        /// <summary>
        /// Opens the wait dialog through ShowDialog, owned by the application window. The cancel
        /// flag is cleared first, so a cancel from an earlier run does not end this one.
        /// </summary>
        private void ShowWaitDialog()
        {
            if (null == _WaitDialog) { _WaitDialog = new WaitDialog(); }
            // Set to false, otherwise used cancelled before could not be able to wait again
            _IsCanceled = false;
            try
            {
                // The count guard prevents the dialog from being opened a second time while it is
                // already up.
                if (_WaitDialogCount == 0)
                {
                    _WaitDialogCount++;
                    SetCursor(Cursors.WaitCursor);
                    // The cancel handler is attached each time the dialog opens. HideWaitDialog
                    // detaches it when the count returns to zero, so handlers do not pile up.
                    _WaitDialog.CancelRequired += WaitDialog_CancelRequired;
                    _WaitDialog.ResetOperationCompleted();
                    _WaitDialog.ShowDialog(CLController.Instance.WindowService.ApplicationWindow);
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.GetInstance().Debug("ShowWaitDialog", ex);
            }
        }

        /// <summary>
        /// Closes the wait dialog only if this connector opened it. force is used by the cancel
        /// path to close it regardless of the count.
        /// </summary>
        private void HideWaitDialog(bool force)
        {
            if (_WaitDialogCount < 1)
            {
                return;
            }
            if (true == force)
            {
                // With force, the count is set to 1 so the single decrement below always reaches
                // zero.
                _WaitDialogCount = 1;
            }
            _WaitDialogCount--;
            if (0 == _WaitDialogCount && null != _WaitDialog)
            {
                _WaitDialog.CancelRequired -= WaitDialog_CancelRequired;
                // OperationCompleted signals the dialog to close and the default cursor is
                // restored.
                _WaitDialog.OperationCompleted();
                SetCursor(Cursors.Default);
            }
        }

        private void UpdateWaitDialog(string strMessage)
        {
            if (null != _WaitDialog)
            {
                _WaitDialog.StateText = strMessage;
            }
        }

        /// <summary>
        /// Cancel affects the running operation and any operations still to start. Workers see it
        /// through OnAskForCancel, and completion handlers see it through IsOperationCanceled.
        /// </summary>
        private void WaitDialog_CancelRequired(object sender, EventArgs e)
        {
            // cancel for ongoing and comming operations
            _IsCanceled = true;
            UpdateStatusText(string.Empty);
            HideWaitDialog(true);
        }

        /// <summary>
        /// Attached to every worker's Canceled event, so workers ask the connector whether to stop.
        /// </summary>
        private bool OnAskForCancel(object sender)
        {
            return IsOperationCanceled;
        }

        /// <summary>
        /// True only when the user pressed cancel and the wait dialog is no longer visible. The
        /// flag alone is not enough while the dialog is still shown.
        /// </summary>
        private bool IsOperationCanceled
        {
            get { return (null != _WaitDialog && !_WaitDialog.Visible && _IsCanceled); }
        }

        /// <summary>
        /// Forwards progress text from writers to the wait dialog.
        /// </summary>
        private void OnMessageChanged(object sender, string message)
        {
            if (null != _WaitDialog)
            {
                UpdateWaitDialog(message);
            }
        }
        #endregion

        #region exception handling
        /// <summary>
        /// Routed through GlobalDelegates.InvokeCall so the application window's cursor can be
        /// changed from completion handlers.
        /// </summary>
        private void SetCursor(System.Windows.Forms.Cursor cursor)
        {
            GlobalDelegates.InvokeCall(delegate
            {
                CLController.Instance.WindowService.ApplicationWindow.Cursor = cursor;
            });
        }
        /// <summary>
        /// Copies each error the worker recorded, with its element and text, into the shared error
        /// list.
        /// </summary>
        private void AddOPCErrors(CLOPCElementBase opcElementBase)
        {
            if (opcElementBase.ErrorCount > 0)
            {
                for (int i = 0; i < opcElementBase.ErrorCount; i++)
                {
                    _ErrorDialog.AddElementError(opcElementBase.GetErrorElement(i), opcElementBase.GetErrorText(i));
                }
            }
        }

        /// <summary>
        /// For each parameter, a real error is listed. Otherwise its deleted-difference details are
        /// listed. With intoSubElement set, the whole subtree is walked.
        /// </summary>
        private void AddElementErrors(CLElementBase element, bool intoSubElement)
        {
            if (null == element) { return; }
            foreach (CLParameterBase pb in element.ParameterList)
            {
                if (!AddParameterError(pb))
                {
                    AddParameterDifference(pb);
                }
            }
            if (intoSubElement)
            {
                foreach (CLElementBase child in element.ElementList)
                {
                    AddElementErrors(child, intoSubElement);
                }
            }
        }

        /// <summary>
        /// Returns true only when an error message was added. Difference codes and NoError return
        /// false, so the caller checks for differences instead.
        /// </summary>
        private bool AddParameterError(CLParameterBase pb)
        {
            if (EParameterErrors.OPCDifferenceRead == pb.ErrorCode ||
                EParameterErrors.OPCDifferenceDeleted == pb.ErrorCode)
            {
                return false;
            }
            if (pb.ErrorCode != EParameterErrors.NoError)
            {
                // The message text is the localized text of the error code.
                _ErrorDialog.AddMessage(pb, new XLMessage(XTMessageType.Error, CLTextRepository.Instance.GetEnumText(pb.ErrorCode)));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Add differences to message list
        /// </summary>
        /// <param name="pb">CLParameterBase</param>
        private void AddParameterDifference(CLParameterBase pb)
        {
            // do not compare pending parameters
            if (EParameterErrors.OPCDifferenceRead == pb.ErrorCode)
            {
                return;
            }
            else if (EParameterErrors.OPCDifferenceDeleted == pb.ErrorCode)
            {
                // A deleted difference can carry several comparison results. Each non-null one is
                // listed against its own parameter.
                foreach (ComparisonResult message in pb.GetOpcDifferences())
                {
                    if (null != message)
                    {
                        _ErrorDialog.AddMessage(message.Parameter, message.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Show the current updating message in the status bar.
        /// </summary>
        private void UpdateStatusText(string strMessage)
        {
            // Status text is dropped when no status bar service was given.
            if (null == _StatusBarService) { return; }
            _StatusBarService.ShowText(strMessage);
        }

        private void ShowErrorMessageBox(string message)
        {
            // Routed through GlobalDelegates.InvokeCall, owned by the application window, so
            // completion handlers can call it.
            GlobalDelegates.InvokeCall(delegate
            {
                MessageBox.Show(
                    CLController.Instance.WindowService.ApplicationWindow,
                    message,
                    CLTextRepository.Instance.GetText("MessageBox.Error.Title"),
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            });
        }

        private void ShowWarningMessageBox(string message)
        {
            // Uses the same routing as the other message helpers, with the warning title and icon.
            GlobalDelegates.InvokeCall(delegate
            {
                MessageBox.Show(
                    CLController.Instance.WindowService.ApplicationWindow,
                    message,
                    CLTextRepository.Instance.GetText("MessageBox.Warning.Title"),
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            });
        }

        private void ShowInfoMessageBox(string message)
        {
            // Used for success, cancel and setup-version notices, routed the same way as the error
            // box.
            GlobalDelegates.InvokeCall(delegate
            {
                MessageBox.Show(
                    CLController.Instance.WindowService.ApplicationWindow,
                    message,
                    CLTextRepository.Instance.GetText("MessageBox.Information.Title"),
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
            });
        }
        #endregion
    }
}
