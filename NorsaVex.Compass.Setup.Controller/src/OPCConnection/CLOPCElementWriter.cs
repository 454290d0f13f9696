/*
 * Writes the parameters of an element tree to its devices, either as OPC item writes or, when the
 * first device of a server reports binary mode support, as a direct VC6000 login/write/logout
 * sequence. ExecuteFunction first collects the elements to write, then WriteAllServerData walks
 * _OPCServerInfoList and picks WriteVC6000Data or WriteOPCServerData for each server. The static
 * counters _OperationCounter and _ModbusOperationCounter act as a barrier shared by every writer
 * instance. StartOperation raises the counter, each server write lowers it and then polls until it
 * reaches zero, and Reset zeroes both counters. Most failures are recorded per element through
 * AddError instead of being thrown; WriteParameters is the exception.
 */
using System;
using System.Diagnostics;
using System.Collections;

using NorsaVex.Compass.Setup.XmlTransmitter;
using NorsaVex.Common.OPCClient6000;
using NorsaVex.Common.VC6000ComLib.VC6000Data;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.ModbusEditorCtrl;


namespace NorsaVex.Compass.Setup.Controller.OPCConnection
{
    /// <summary>
    /// writes <c>Element</c> with all subelements to Test Server
    /// </summary>
    public class CLOPCElementWriter : CLOPCElementBase
    {
        #region Constructors

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="element">root element</param>
        public CLOPCElementWriter(CLElementBase element)
            : base(element, false)
        {
        }


        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="element">root element</param>
        /// <param name="withSubElements">true write subelment, false write only param of this element</param>
        public CLOPCElementWriter(CLElementBase element, bool withSubElements)
            : base(element, withSubElements)
        { 
        }


        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="element">root element</param>
        /// <param name="statusBarService">status bar service in which to write the status</param>
        /// <param name="withSubElements">true write subelment, false write only param of this element</param>
        public CLOPCElementWriter(CLElementBase element, Compass.Plugin.IStatusBarService statusBarService, bool withSubElements)
            : base(element, statusBarService, withSubElements)
        { 
        }


        #endregion


        #region Public Members

        /// <summary>
        /// Set to true only in WriteOPCServerParameters, when a device write there returns NoError.
        /// ExecuteFunction sets it back to false at its start, and the direct VC6000 path never
        /// assigns it, so it only reflects OPC item writes from the latest run.
        /// </summary>
        public bool AnyParameterEffected
        {
            get { return _AnyParameterEffected; }
        }

        /// <summary>
        /// Waits until all affected devices are ready.
        /// </summary>
        public void WaitForDevice()
        {
            // The list is null until a run has gathered servers, so calling this before
            // ExecuteFunction returns without waiting.
            if (_OPCServerInfoList != null)
            {
                foreach (OpcServerInfo serverInfo in _OPCServerInfoList.Values)
                {
                    foreach (OpcDeviceInfo deviceInfo in serverInfo.DeviceInfoList)
                    {
                        // Only devices with an equipment id and OperationSuccessfully set are
                        // waited for. WriteDeviceParameters sets that flag to false first and to
                        // true only after its write step has run, so a device whose write threw is
                        // skipped here.
                        if (deviceInfo.EquipmentId != String.Empty && deviceInfo.OperationSuccessfully)
                        {
                            UpdateStatusText(CLTextRepository.Instance.GetTextFormatString("StatusText.Write.WaitForDevice", deviceInfo.Element.NodeName));
                            // Devices are waited for one after another, so the total wait is the
                            // sum of the individual waits, and the status text shows the device
                            // currently being waited for.
                            _OPCClient.WaitForDevice(deviceInfo.EquipmentId);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Waits until VC6000 is ready.
        /// </summary>
        public void WaitForDevice(CLElementBase element)
        {
            // The equipment id is passed to the client as resolved, without the empty check that
            // WriteParameters applies.
            string equipmentId = CLOPCFunctionHelper.GetDeviceEquipmentId(element);
            _OPCClient.WaitForDevice(equipmentId);
        }


        /// <summary>
        /// Waits until the parent device of the given element is ready
        /// </summary>
        /// <param name="element">element</param>
        public void WaitForParent(CLElementBase element)
        {
            // A null element or an owner that is not a CLElementBase (for example a root element
            // with no owner) makes this a no-op instead of an error.
            if (element == null)
            {
                return;
            }

            CLElementBase owner = element.Owner as CLElementBase;

            if (owner == null)
            {
                return;
            }

            string equipmentId = CLOPCFunctionHelper.GetDeviceEquipmentId(owner);
            _OPCClient.WaitForDevice(equipmentId);
        }


        /// <summary>
        /// GetSMMListToWrite
        /// </summary>
        /// <returns>List containing the SMM Elements to write</returns>
        public static ArrayList GetSMMListToWrite(CLElementBase elem)
        {
            // The list starts empty and is filled by the recursive walk below, so an unmodified
            // tree returns an empty list, not null.
            ArrayList list = new ArrayList();
            AddElementToWrite(list, elem);
            return list;
        }


        /// <summary>
        /// Adds the given element recursive to a list if the element is modified
        /// </summary>
        /// <param name="list">list</param>
        /// <param name="elem">element (can be null)</param>
        public static void AddElementToWrite(ArrayList list, CLElementBase elem)
        {
            // A modified VC6000 is added and its children are still visited, while an unmodified
            // one is skipped but its children are still visited. Example: VC6000 (modified) with
            // SMM1 (modified) and SMM2 (connected, unmodified) yields [VC6000, SMM1].
            if (elem is CLVC6000) 
            {
                CLVC6000 vc6000 = elem as CLVC6000;

                if (vc6000.IsThisDeviceModified)
                    list.Add(vc6000);
            }
            else if (elem is CLSMM)
            {
                CLSMM smm = elem as CLSMM;

                // An SMM with no device connection is always listed, whatever its modified state,
                // because there is no device state to compare against.
                if (!smm.HasDeviceConnection || smm.IsDeviceModified)
                    list.Add(smm);

                // The walk stops at an SMM, so elements below an SMM are never examined.
                return;
            } 

            // Elements that are neither VC6000 nor SMM only pass the walk on to their children.
            // Null children are skipped.
            foreach (CLElementBase subElem in elem.ElementList)
            {
                if (subElem != null)
                    AddElementToWrite(list, subElem);
            }
        }


        /// <summary>
        /// Writes parameter to OPC
        /// </summary>
        /// <returns>number of parameters which are written</returns>
        public int WriteParameters(CLElementBase elem, CLParameterBase[] pbList)
        {
            // Only a null array is rejected. An empty array runs the same steps with no items and
            // returns 0.
            if (pbList == null)
            {
                throw new BaseException("WriteParameters: Empty parameter list");
            }

            // build write OPC item list
            Connect(_Element);
            // Connect uses the writer's root element, while the item URLs are built from the
            // equipment id of the elem argument. A blank or whitespace-only id skips all OPC
            // traffic and returns 0.
            string equipmentId = CLOPCFunctionHelper.GetDeviceEquipmentId(elem);

            if (equipmentId.Trim() != String.Empty)
            {
                OPCItem6000Collection items = new OPCItem6000Collection();
                foreach (CLParameterBase pb in pbList)
                {
                    // The item URL is the device equipment id joined to the parameter's OPC path,
                    // for example "E1" and "Setup/Gain" give "E1/Setup/Gain". UserTag keeps the
                    // source parameter so it can be traced through the conversions in
                    // GetToWriteItems.
                    OPCItem6000 item = new OPCItem6000(equipmentId + "/" + pb.OPCUrl, pb.GetOPCValue());
                    item.UserTag = pb;
                    items.Add(item);
                }

                // GetToWriteItems reads the parameter types, converts the values and keeps only
                // the items that VerifyItemlist marks versInvalidValue. Only those are written,
                // and only they are counted in the return value.
                OPCItem6000Collection pbListToUse = GetToWriteItems(_Element, items);

                if (pbListToUse.Count > 0)
                {
                    try
                    {
                        // The write is synchronous, so the method returns only after the client
                        // call has completed or thrown.
                        _OPCClient.WriteItemlistSync(pbListToUse, "1000");
                    }
                    catch (Exception)
                    {
                        // Any client exception is replaced by a BaseException with a fixed
                        // message, so the original exception details do not reach the caller.
                        throw new BaseException("Error writing parameter list");
                    }
                }

                // The result is the number of items sent to the server, which can be lower than
                // pbList.Length after the verification filter.
                return pbListToUse.Count;
            }

            return 0;
        }


        #endregion Public Members



        #region Protected Members

        /// <summary>
        /// Execute Function
        /// </summary>
        protected override void ExecuteFunction()
        {
            // Cleared before collecting, so the flag describes this run only, even when the run is
            // canceled or fails.
            _AnyParameterEffected = false;

            try
            {
                // Collection runs before any write and honours the sub-element flag given to the
                // constructor. A cancel during collection returns through the finally block, so
                // OnCompleted still runs.
                CollectElements(_Element, _WithSubElements);
                if (IsCanceled)
                {
                    return;
                }

                // build list of cv6000 item in deviceInfoList
                WriteAllServerData();
            }
            catch (Exception exc)
            {
                // Exceptions from collection or writing are logged and turned into an UnknownError
                // on the root element instead of reaching the caller. OnCompleted in the finally
                // block runs on success, cancel and error alike.
                ErrorHandler.GetInstance().Debug("Error writing into device", exc);
                AddError(_Element, EOPCXMLError.UnknownError);
            }
            finally
            {
                // add more info from OPC server for errors
                OnCompleted();
            }
        }


        /// <summary>
        /// Can collect element in read operation
        /// </summary>
        /// <param name="element">element to be checked</param> 
        /// <returns>true : if element can be collected</returns>
        protected override bool CanCollectElement(CLElementBase element)
        {
            // The writer does not filter elements. Every element offered during collection is
            // accepted, and the parameter filter below decides what is written.
            return true;
        }


        /// <summary>
        /// Can collect parameter in read operation
        /// </summary>
        /// <param name="param">parameter to be checked</param>
        /// <returns>true : if element can be collected</returns>
        protected override bool CanCollectParam(CLParameterBase param)
        {
            // Only parameters flagged for OPC writing are collected, so read-only parameters never
            // reach a write list.
            return param.OPCWrite;
        }


        /// <summary>
        /// add parameter to open list
        /// </summary>
        /// <param name="opcParameterList">parameters which are read from server</param>
        /// <param name="param">param to be added</param>
        protected override void AddOPCParamToList(OpcParameterList opcParameterList, CLParameterBase param)
        {
            // A value-pair parameter is always expanded into several entries, without a duplicate
            // check. Other parameters are added once per OPC URL, and a second parameter with the
            // same URL is ignored.
            if (param is CLValuePairParameter)
            {
                CreateOPCValuePairParams(opcParameterList, param as CLValuePairParameter);
            }
            else if (!opcParameterList.Contains(param.OPCUrl))
            {
                // A double parameter whose value is in neutral number format is converted with
                // ToNeutralDouble before it is stored. Every other value is stored exactly as
                // GetOPCValue returns it.
                if ((param is CLDoubleParameter) && (CLNumberFormatter.IsNeutralDouble(param.GetOPCValue())))
                {
                    opcParameterList.Add(param.OPCUrl, param, CLNumberFormatter.ToNeutralDouble(param.GetOPCValue()));
                }
                else
                {
                    opcParameterList.Add(param.OPCUrl, param, param.GetOPCValue());
                }
            }
        }


        /// <summary>
        /// creates param list for ValuePair parameter
        /// </summary>
        /// <param name="opcParameterList">parameters which are read from server</param>
        /// <param name="param">ValuePair parameter</param>
        private void CreateOPCValuePairParams(OpcParameterList opcParameterList, CLValuePairParameter param)
        {
            // cut last '/'
            String parameterPath = param.OPCUrl;
            // The last character of the URL becomes the curve suffix, and the URL minus its last
            // two characters becomes the base path. Example: "X/Conv/1" gives suffix "1" and base
            // "X/Conv". A URL shorter than two characters makes Substring throw.
            String parameterPrefix = parameterPath.Substring(parameterPath.Length - 1, 1);
            String parameterPathPrefix = parameterPath.Substring(0, parameterPath.Length - 2);

            ArrayList convList = param.Points;
            int pointsCount = convList.Count;

            String parameterName;
            String parameterValue;

            // The point count item comes first, for example "X/Conv/No. of points 1". Its value is
            // the Count of the whole points list.
            parameterName = String.Format("{0}/No. of points {1}", parameterPathPrefix, parameterPrefix);
            parameterValue = pointsCount.ToString();
            opcParameterList.Add(parameterName, param, parameterValue);
            // Each point yields an X item and a Y item with 1-based numbering, for example
            // "X/Conv/Curve 1: X1" and "X/Conv/Curve 1: Y1" for the first point. A null entry
            // writes neither item, but it still takes up its index.
            for (int i = 0; i < pointsCount; i++)
            {
                CLValuePairParameter.CLValuePair pair = (CLValuePairParameter.CLValuePair)convList[i];
                if (pair != null)
                {
                    parameterName = String.Format("{0}/Curve {1}: X{2}", parameterPathPrefix, parameterPrefix, i + 1);
                    opcParameterList.Add(parameterName, param, pair.X);
                    parameterName = String.Format("{0}/Curve {1}: Y{2}", parameterPathPrefix, parameterPrefix, i + 1);
                    opcParameterList.Add(parameterName, param, pair.Y);
                }
            }
        }


        #endregion Protected Members



        #region Private Members

        /// <summary>
        /// write all OPCServerData (classes with device references)
        /// </summary>
        private void WriteAllServerData()
        {   
            // A failed connection check records the error on the root element and writes nothing
            // for any server.
            Connect(_Element);

            // check connection
            EOPCXMLError Err = CheckOPCClient();
            if (Err != EOPCXMLError.NoError)
            {
                AddError(_Element, Err);
                return;
            }

            // The decision between direct binary writing and OPC item writing is made separately
            // for each server.
            foreach (OpcServerInfo opcServer in _OPCServerInfoList.Values)
            {
                // DirectDeviceAccess answers from the first SMM or CI device of the server that
                // has a usable connection descriptor. If that descriptor is missing or binary mode
                // is unsupported, the whole server is written through OPC.
                if (DirectDeviceAccess(opcServer))
                    WriteVC6000Data(opcServer);
                else
                    WriteOPCServerData(opcServer);

                // Cancel is checked only between servers. A server write that has started is left
                // to its own cancel checks.
                if (IsCanceled)
                {
                    return;
                }
            }
        }


        /// <summary>
        /// write single OPCServerData (classes with device references)
        /// </summary>
        /// <param name="opcServer">reference to opc server device with list of devices to write</param>
        private void WriteOPCServerData(OpcServerInfo opcServer)
        {
            // Check whether the device is still online
            CheckDevice(opcServer);

            // The Modbus counter is raised before the operation counter is lowered, so the second
            // barrier below cannot open before this writer has finished its Modbus phase. Both
            // counters are static and therefore shared by every writer instance.
            System.Threading.Interlocked.Increment(ref _ModbusOperationCounter);
            System.Threading.Interlocked.Decrement(ref _OperationCounter);

            if (IsCanceled)
            {
                // On cancel the Modbus counter is lowered again, so writers waiting at the second
                // barrier are not held by this one.
                System.Threading.Interlocked.Decrement(ref _ModbusOperationCounter);
                return;
            }

            // wait till operation event is set
            while (!_OperationStarted || _OperationCounter > 0)
            {
                // release resources
                System.Threading.Thread.Sleep(50);
                // This barrier opens once StartOperation has run on this instance and every
                // started writer has lowered _OperationCounter to zero. Example: three writers
                // started gives 3, and the last one to arrive brings it to 0. Polling every 50 ms
                // keeps the loop from spinning.
                if (IsCanceled)
                {
                    System.Threading.Interlocked.Decrement(ref _ModbusOperationCounter);
                    return;
                }
            }

            ChangeMessage(CLTextRepository.Instance.GetTextDelegated("WaitMessage.WriteModbus"));

            // The Modbus assignments of all SMMs of this server are uploaded before any parameter
            // is written.
            WriteModbus(opcServer);

            System.Threading.Interlocked.Decrement(ref _ModbusOperationCounter);

            if (IsCanceled)
            {
                return;
            }

            // This second barrier waits until every OPC-path writer has lowered
            // _ModbusOperationCounter, so no parameter write starts while another writer is still
            // uploading Modbus data. Writers on the direct VC6000 path never touch this counter.
            while (!_OperationStarted || _ModbusOperationCounter > 0)
            {
                // release resources
                System.Threading.Thread.Sleep(50);
                if (IsCanceled)
                {
                    return;
                }
            }

            ChangeMessage(CLTextRepository.Instance.GetTextDelegated("WaitMessage.WriteDevice"));

            _log.Debug("Start write opc");

            // Parameter writing starts only after both barriers have opened.
            WriteOPCServerParameters(opcServer);
        }


        /// <summary>
        /// Checks whether all devices are present and have a serial number
        /// </summary>
        /// <param name="deviceInfo">device info</param>
        private void CheckDevice(OpcServerInfo opcServerInfo)
        {
            // CheckDeviceConnection is called with true for VC6000 elements and false for SMMs.
            // Each failure is recorded with its message, but the loop goes on, and this method
            // stops no write.
            foreach (OpcDeviceInfo deviceInfo in opcServerInfo.DeviceInfoList)
            {
                CLElementBase element = deviceInfo.Element;
                // The out message from the connection check is attached to the recorded error for
                // the element.
                EOPCXMLError error = CheckDeviceConnection(element, element is CLVC6000, out string message);
                if (error != EOPCXMLError.NoError)
                    AddError(deviceInfo.Element, error, message);
            }
        }


        /// <summary>
        /// write single SMM modbus assignments
        /// </summary>
        /// <param name="deviceInfo">device info</param>
        private void WriteModbus(OpcServerInfo opcServerInfo)
        {
            foreach (OpcDeviceInfo deviceInfo in opcServerInfo.DeviceInfoList)
            {
                // Only entries typed SMM whose element really is a CLSMM take part in the Modbus
                // upload. CI entries and mismatched entries are ignored.
                if (deviceInfo.DeviceType == OpcDeviceInfoType.SMM
                    && deviceInfo.Element is CLSMM)
                {
                    CLSMM tmpSmm = deviceInfo.Element as CLSMM;

                    // An SMM in the active state is skipped here, just as it is skipped for the
                    // parameter write in WriteOPCServerParameters.
                    if (tmpSmm.ActiveState)
                    {
                        _log.Debug(string.Format("SMM {0} is online, no need to update modbus", deviceInfo.Element.NodeName));
                        continue;
                    }

                    WriteModbus(deviceInfo.Element as CLSMM);
                    if (IsCanceled)
                    {
                        return;
                    }
                }
            }
        }


        /// <summary>
        /// write SMM modbus assignment
        /// </summary>
        /// <param name="smm">smm</param>
        private void WriteModbus(CLSMM smm)
        {                
            // The guards run in order: an error already recorded for the element, an owner that is
            // not a VC6000, a missing equipment id, then a missing or empty CI IP address. Each of
            // these returns silently, without adding a new error.
            if (HasElementError(smm))
            {
                _log.Info($"Error while writing SMM '{smm.NodeName}', so no modbus update");
                return;
            }

            CLVC6000 vc6000 = smm.Owner as CLVC6000;
            if (vc6000 == null)
                return;

            if (string.IsNullOrEmpty(smm.EquipmentId))
            {
                _log.Debug($"SMM '{smm.NodeName}' has no serial number, so no modbus update");
                return;
            }

            // The IP address comes from the owning CI, because the SMM itself has no address
            // parameter and is reached through the CI.
            CLParameterBase ip = vc6000.ParameterList[EVC6000ParameterNames.ci_ip_address];
            if (ip == null || ip.IsEmpty)
            {
                _log.Debug($"CI '{vc6000.NodeName}' has no IP address");
                return;
            }

            ModbusEditor modbusEditor = new ModbusEditor(smm, false);

            // An unreachable Modbus endpoint is the only early exit here that records an error
            // (DeviceForModbusNotAvailable).
            if(!modbusEditor.TestConnection(ip.Val))
            {
                AddError(smm, EOPCXMLError.DeviceForModbusNotAvailable);
                return;
            }

            if (IsCanceled)
            {
                return;
            }

            _log.Debug(string.Format("Wait for smm to start write modbus: {0}", smm.NodeName));

            // The Modbus slot index is 1-based: an SMM with Index 0 is addressed as 1. This
            // matches the slot that GetConDesc builds for SMMs.
            uint index = (uint)smm.Index + 1;
            // Any comparison result other than smmModbusAssignmentsChanged, including error
            // results, ends the method without uploading.
            EParameterErrors res = modbusEditor.CompareConfiguration(ip.Val, index, CLOPCFunctionHelper.GetDeviceEquipmentId(smm));
            if (res != EParameterErrors.smmModbusAssignmentsChanged)
            {
                _log.Debug(string.Format("Compare modbus and see no changes, so we do nothing (ala Robin): {0}", smm.NodeName));
                return;
            }

            // check again if canceled
            if (IsCanceled)
            {
                return;
            }

            DateTime beginModbus = DateTime.Now;
            _log.Debug(string.Format("Start write modbus now : {0}   on {1}", smm.NodeName, ip.Val));
            // The upload counts as successful only when it returns smmXmlConfigurationSet. Any
            // other result records ErrorUpdateModbus on the SMM. The elapsed time is logged either
            // way.
            if(modbusEditor.UploadConfiguration(ip.Val, index) != EParameterErrors.smmXmlConfigurationSet)
                AddError(smm, EOPCXMLError.ErrorUpdateModbus);
       
            _log.Debug(string.Format("Finish write modbus: {0}     after: {1}", smm.NodeName, (DateTime.Now-beginModbus).TotalSeconds));            
        }


        /// <summary>
        /// write single OPCServerData parameters
        /// </summary>
        /// <param name="opcServer">reference to opc server device with list of devices to write</param>
        private void WriteOPCServerParameters(OpcServerInfo opcServerInfo)
        {
            // The work runs in two passes over the same array. All SMM entries are written first,
            // then all CI entries, so a CI is updated only after every SMM of the server.
            OpcDeviceInfo[] deviceInfoList = opcServerInfo.DeviceInfoList;
            foreach (OpcDeviceInfo deviceInfo in deviceInfoList)
            {
                if (deviceInfo.DeviceType == OpcDeviceInfoType.SMM)
                {
                    if (IsCanceled)
                    {
                        return;
                    }

                    // An SMM in the active state is skipped without an error and does not set
                    // AnyParameterEffected.
                    if (deviceInfo.Element is CLSMM && (deviceInfo.Element as CLSMM).ActiveState)
                    {
                        _log.Debug(string.Format("SMM {0} is online, no need to update", deviceInfo.Element.NodeName));
                        continue;
                    }

                    // NoError sets the writer-wide flag. Any other result is recorded on the
                    // device element, and the loop goes on with the next device.
                    EOPCXMLError result = WriteDeviceParameters(deviceInfo);
                    if (result == EOPCXMLError.NoError)
                    {
                        _AnyParameterEffected = true;
                    }
                    else
                    {
                        AddError(deviceInfo.Element, result);
                    }

                    if (IsCanceled)
                    {
                        return;
                    }
                }
            }

            // write CIs
            foreach (OpcDeviceInfo deviceInfo in deviceInfoList)
            {
                // Update the CI
                if (deviceInfo.DeviceType == OpcDeviceInfoType.CI)
                {
                    // CI entries have no active-state check and no cancel check before the write,
                    // only the cancel check after it.
                    EOPCXMLError result = WriteDeviceParameters(deviceInfo);
                    if (result == EOPCXMLError.NoError)
                    {
                        _AnyParameterEffected = true;
                    }
                    else
                    {
                        AddError(deviceInfo.Element, result);
                    }

                    if (IsCanceled)
                    {
                        return;
                    }
                }
            }
        }


        /// <summary>
        /// write parameters for single device
        /// </summary>
        /// <param name="deviceInfo">device info</param>
        private EOPCXMLError WriteDeviceParameters(OpcDeviceInfo deviceInfo)
        {
            // Cleared first, so WaitForDevice skips this device unless the write step below
            // completes without throwing.
            deviceInfo.OperationSuccessfully = false;

            _log.Debug(string.Format("Start write device:   {0} [{1}]", deviceInfo.Element.NodeName, deviceInfo.EquipmentId));
            try
            {
                // build write OPC item list
                OPCItem6000Collection pbListToUse = GetToWriteItems(deviceInfo.Element, deviceInfo.ParameterList);

                // The items come from GetToWriteItems, which keeps only entries that
                // VerifyItemlist marked versInvalidValue.
                bool updateNeeded = false;

                // For an SMM the current setup version is read and the value to write is that
                // version plus one. Because ReadValue is cast with (double), a value that is not a
                // boxed double throws InvalidCastException, which the catch below reports as
                // ErrorUpdateSettings.
                if (deviceInfo.DeviceType == OpcDeviceInfoType.SMM)
                {
                    // read current setup version
                    ReadCurrentSetupVersion(deviceInfo.SetupVersion);
                    // increment setup version
                    deviceInfo.SetupVersion.WriteValue = (double)deviceInfo.SetupVersion.ReadValue + 1;

                    // The setup version item is appended last, after the parameter items in the
                    // same list.
                    pbListToUse.Add(deviceInfo.SetupVersion);

                    // update only if there is something serious
                    if (pbListToUse.Count > 1 || (double)deviceInfo.SetupVersion.ReadValue == 0)
                    {
                        // The count includes the setup version item, so more than one item means
                        // at least one real parameter. Example: version 7 with no changed items
                        // gives count 1, so nothing is written. Version 0 with no changed items
                        // writes version 1 alone.
                        updateNeeded = true;
                    }
                }
                else if (pbListToUse.Count > 0)
                {
                    updateNeeded = true;
                }

                // A cancel at this point still returns NoError, before OperationSuccessfully is
                // set.
                if (IsCanceled)
                {
                    return EOPCXMLError.NoError;
                }

                if (updateNeeded)
                {
                    UpdateStatusText(CLTextRepository.Instance.GetTextFormatString("StatusText.UpdateValues", deviceInfo.Element.NodeName));

                    // The status text is updated only when a write really happens. The write is
                    // synchronous.
                    _OPCClient.WriteItemlistSync(pbListToUse, "1000");
                }

                // Also reached when no update was needed, so a device with nothing to change still
                // counts as successful.
                deviceInfo.OperationSuccessfully = true;
                return EOPCXMLError.NoError;
            }
            catch (Exception exc)
            {
                // Any exception from reading, converting or writing is logged and returned as
                // ErrorUpdateSettings instead of thrown, and OperationSuccessfully stays false.
                ErrorHandler.GetInstance().Debug("Error writing into device", exc);
                return EOPCXMLError.ErrorUpdateSettings;
            }
        }


        /// <summary>
        /// reads current setup version from OPC
        /// </summary>
        /// <param name="item">current setup version opc item</param>
        private void ReadCurrentSetupVersion(OPCItem6000 item)
        {
            // The item is wrapped in a one-element collection because the client reads
            // collections. The caller then takes the result from item.ReadValue.
            OPCItem6000Collection items = new OPCItem6000Collection();

            items.Add(item);

            _OPCClient.ReadItemlistSync(items, false);
        }


        /// <summary>
        /// The filter runs in three round trips: read each item's parameter type, read the typed
        /// items, then verify them. Only the items that the verification marks versInvalidValue are
        /// returned.
        /// </summary>
        private OPCItem6000Collection GetToWriteItems(CLElementBase elem, OPCItem6000Collection pbList)
        {
            OPCItem6000Collection itemsToWrite = new OPCItem6000Collection();
            OPCItem6000Collection itemsToConvert = new OPCItem6000Collection();
            OPCItem6000Collection verifyItems = new OPCItem6000Collection();

            int hw_major = -1, hw_minor = -1;

            // Get current HW version for smm
            string hwVersion = string.Empty;
            if (elem.ParameterList["HardwareVersion"] != null)
            {
                hwVersion = elem.ParameterList["HardwareVersion"].Val;
            }
            ParseHardwareVersion(hwVersion, out hw_major, out hw_minor);

            foreach (OPCItem6000 item in pbList)
            {
                // First read the parameter type, for writing in the correct format
                OPCItem6000 type = new OPCItem6000(item.ItemUrl + "#Parameter Type");
                type.UserTag = item;
                itemsToWrite.Add(type);
            }

            // Read the parameter types
            _OPCClient.ReadItemlistSync(itemsToWrite, false);

            // Determine write type
            foreach (OPCItem6000 itemType in itemsToWrite)
            {
                // Every type item maps back to exactly one item to convert, so itemsToConvert ends
                // up with the same number of entries as pbList.
                OPCItem6000 origItem = itemType.UserTag as OPCItem6000;

                OPCItem6000 itemToConvert = origItem;
                // Manipulate the conversion type if parameter is a Discrete type
                // Transmit as string
                if (itemType.QualityBits == CL6000Constants.QualityBits.Good)
                {
                    // A Discrete or DiscreteTS parameter is replaced by a "<url>#String" item that
                    // carries the original write value and the original UserTag, so the value is
                    // sent as text.
                    if (itemType.ReadValue.ToString() == "Discrete" ||
                        itemType.ReadValue.ToString() == "DiscreteTS")
                    {
                        itemToConvert = new OPCItem6000(origItem.ItemUrl + "#String", origItem.WriteValue);
                        itemToConvert.UserTag = origItem.UserTag;
                    }
                }
                else
                {
                    // Check whether the parameter type could be read, but this should not happen after the
                    // pre tests
                    _log.Warn($"Read parameter item receive bad quality, URL: {itemType.ItemUrl}");
                }

                // If the type read had bad quality, only a warning is logged and the original item
                // is kept, so the write still goes ahead in its original format.
                itemsToConvert.Add(itemToConvert);
            }

            // Read the correctly typed item for conversion
            _OPCClient.ReadItemlistSync(itemsToConvert, false);

            // Convert values 
            foreach (OPCItem6000 itemToVerify in itemsToConvert)
            {
                if (itemToVerify.DataType == typeof(double))
                {
                    // convert from opc to neutral (cl_old)
                    if (!(itemToVerify.WriteValue is double))
                    {
                        // A write value that is not already a double is parsed with ToOPCDouble. A
                        // parse failure records InvalidData on the element but keeps the item with
                        // its unconverted value.
                        try
                        {
                            itemToVerify.WriteValue = CLNumberFormatter.ToOPCDouble(itemToVerify.WriteValue.ToString());
                        }
                        catch
                        {
                            AddError(elem, EOPCXMLError.InvalidData);
                        }
                    }
                }
                else if (itemToVerify.DataType == typeof(System.Byte[]))
                {
                    // Each character becomes one byte, for example "AB" becomes {65, 66}.
                    // Convert.ToByte throws OverflowException for any character above U+00FF, and
                    // nothing in this method catches it.
                    String opcString = itemToVerify.WriteValue.ToString();
                    Byte[] opcByteList = new Byte[opcString.Length];
                    if (opcString.Length > 0)
                    {
                        char[] charList = opcString.ToCharArray();
                        for (int i = 0; i < charList.Length; i++)
                        {
                            opcByteList[i] = Convert.ToByte(charList[i]);
                        }
                    }
                    itemToVerify.WriteValue = opcByteList;
                }
            }

            // Verification runs on the converted items. The loop below keeps only those with
            // status versInvalidValue and drops every other status.
            _OPCClient.VerifyItemlist(itemsToConvert);

            foreach (OPCItem6000 itemToVerify in itemsToConvert)
            {
                if (itemToVerify.VerificationStatus == OPCItem6000.EnumVerifyError.versInvalidValue)
                {
                    verifyItems.Add(itemToVerify);
                }
            }

            return verifyItems;
        }


        /// <summary>
        /// Gets a connection consisting of server name & port from a device
        /// </summary>
        /// <param name="device">device</param>
        /// <returns>connection descrioptionr</returns>
        private ConnectionDescriptor GetConDesc(CLElementBase element)
        {
            // Any exception, such as an SMM without a VC6000 owner, a missing parameter, a
            // non-numeric port or an element of another type, is logged and produces null instead
            // of throwing.
            ConnectionDescriptor retVal = null;

            try
            {
                // An SMM is reached through its owning CI's IP address and port B, using slot
                // Index + 1. Example: Index 2 gives slot 3.
                if (element is CLSMM)
                {
                    CLVC6000 owner = (element as CLSMM).Owner as CLVC6000;

                    CLParameterBase ip = owner.ParameterList[EVC6000ParameterNames.ci_ip_address];
                    CLParameterBase port = owner.ParameterList[EVC6000ParameterNames.ci_portB];
                    retVal = new ConnectionDescriptor(ip.Val, Convert.ToInt32(port.Val), (element as CLSMM).Index + 1);
                }
                else
                {
                    // A CI uses its own IP address and port B with the fixed slot 5, which is also
                    // the last of the five write slots in WriteVC6000Data.
                    CLVC6000 vc6000 = element as CLVC6000;

                    CLParameterBase ip = vc6000.ParameterList[EVC6000ParameterNames.ci_ip_address];
                    CLParameterBase port = vc6000.ParameterList[EVC6000ParameterNames.ci_portB];
                    retVal = new ConnectionDescriptor(ip.Val, Convert.ToInt32(port.Val), 5);
                }
            }
            catch (Exception exc)
            {
                // The log text names the element when one exists.
                if (element == null)
                {
                    _log.Error(new StackFrame().GetMethod().Name + " cannot get connection descriptor exception " + exc.Message);
                }
                else
                {
                    _log.Error(new StackFrame().GetMethod().Name + " cannot get connection descriptor for " + element.NodeName + " exception " + exc.Message);
                }
                retVal = null;
            }
            finally
            {
                // Create invalid connections for invalid port and/or slot numbers
                if (retVal != null)
                {
                    // A port or slot of -1 turns a descriptor that parsed correctly into null, so
                    // callers treat it as having no connection.
                    if (retVal.Port == -1 || retVal.Slot == -1)
                    {
                        retVal = null;
                    }
                }
            }

            return retVal;
        }


        /// <summary>
        /// determines whether direct data writing is possible
        /// </summary>
        /// <param name="opcServer">opc server device</param>
        /// <returns>true if direct data writing fof all devices is possible</returns>
        private bool DirectDeviceAccess(OpcServerInfo opcServer)
        {
            // The result stays false for a null or empty device list and for lists without any SMM
            // or CI entry, and false sends the server to the OPC path.
            bool retVal = false;

            if (opcServer.DeviceInfoList != null)
            {
                ConnectionDescriptor conDesc;
                foreach (OpcDeviceInfo deviceInfo in opcServer.DeviceInfoList)
                {
                    if  (deviceInfo.DeviceType == OpcDeviceInfoType.SMM
                        || deviceInfo.DeviceType == OpcDeviceInfoType.CI
                        || deviceInfo.Element is CLSMM
                        || deviceInfo.Element is CLVC6000)
                    {
                        // Every branch below breaks out of the loop, so only the first SMM or CI
                        // entry is ever examined.
                        conDesc = GetConDesc(deviceInfo.Element);
                        if (conDesc != null)
                        {
                            // A connection that answers false is removed from the connector before
                            // the OPC path is taken for this server.
                            retVal = _VC6000Connector.IsBinaryModeSupported(conDesc);

                            _log.Info(new StackFrame().GetMethod().Name + ": " + conDesc.Server + ":" + conDesc.Port + "): " + retVal);
                            if (retVal)
                            {
                                break;
                            }
                            else
                            {
                                // get rid of connection which does not support binary writing
                                _VC6000Connector.RemoveConnection(conDesc);
                                // The break also ends the loop when binary mode is unsupported, so
                                // later devices are not tried.
                                break;
                            }
                        }
                        else
                        {
                            _log.Info(new StackFrame().GetMethod().Name + ": " + deviceInfo.Element.NodeName + " [" + deviceInfo.EquipmentId + "] bin mode: " + retVal);
                            break;
                        }
                    }
                }
            }

            return retVal;
        }


        /// <summary>
        /// disconnects VC6000-direct-access session
        /// </summary>
        /// <param name="opcServer">opc server info</param>
        private void DisconnectVC6000(OpcServerInfo opcServer)
        {
            // Only the connection of the first device that yields a descriptor is removed. The
            // loop ends right after that.
            if (opcServer.DeviceInfoList != null)
            {
                ConnectionDescriptor conDesc;
                foreach (OpcDeviceInfo deviceInfo in opcServer.DeviceInfoList)
                {
                    if  (deviceInfo.DeviceType == OpcDeviceInfoType.SMM
                        || deviceInfo.Element is CLSMM
                        || deviceInfo.DeviceType == OpcDeviceInfoType.CI 
                        || deviceInfo.Element is CLVC6000)
                    {
                        conDesc = GetConDesc(deviceInfo.Element);
                        if (conDesc != null)
                        {
                            _log.Debug(new StackFrame().GetMethod().Name + ": " + conDesc + " check existing connection");
                            _VC6000Connector.RemoveConnection(conDesc);
                            break;
                        }
                    }
                }
            }

            return;
        }


        /// <summary>
        /// Direct binary write for one server: check the devices, pass the shared barrier, read the
        /// device trees, build the write data, then log in to all devices, write to all, log out of
        /// all, and finally run a long rescan. Exceptions are logged and recorded as an error on
        /// the root element.
        /// </summary>
        private void WriteVC6000Data(OpcServerInfo opcServer)
        {
            string deviceName = GetToplevelDeviceName(opcServer);

            DateTime startTime = DateTime.Now;

            _log.Debug(new StackFrame().GetMethod().Name + ": start direct write operation for " + opcServer.OPCAddress + "/" + deviceName);

            try
            {
                // write directly to VC6000 device with VC6000 driver (OPC Com server uses the same access)
                // all this stuff is somewhat complex for speed improvements
                ConnectionDescriptors operatingDevices = new ConnectionDescriptors();
                // conDesc is reused by each loop below and set again by every GetConDesc or
                // IsDeviceReady call.
                ConnectionDescriptor conDesc = null;
                VC6000Device[] vc6000 = null;
                // The five write slots are indexed by connection slot minus one: SMMs use Index +
                // 1, and the CI uses slot 5.
                VC6000WriteData[] writeData = new VC6000WriteData[5];

                // Devices are checked before the barrier, so their errors are recorded before
                // IsDeviceReady tests HasElementError.
                CheckDevice(opcServer);

                // Same barrier as on the OPC path, but this path lowers only _OperationCounter and
                // never takes part in the Modbus barrier.
                System.Threading.Interlocked.Decrement(ref _OperationCounter);

                if (IsCanceled)
                {
                    return;
                }

                // wait till operation event is set
                while (!_OperationStarted || _OperationCounter > 0)
                {
                    // release resources
                    System.Threading.Thread.Sleep(50);
                    // The barrier waits until StartOperation has run on this instance and all
                    // started writers have lowered the shared counter to zero.
                    if (IsCanceled)
                    {
                        return;
                    }
                }

                ChangeMessage(CLTextRepository.Instance.GetTextDelegated("WaitMessage.WriteValues"));

                // The five slots are filled up front, so the slot-indexed lookups below never meet
                // a null write data object.
                for (int i = 1; i <= 5; i++)
                {
                    writeData[i - 1] = new VC6000WriteData();
                }
                
                // build conDescs by getting all devices (ms, ci) of opcServer
                if (opcServer.DeviceInfoList != null)
                {
                    foreach (OpcDeviceInfo deviceInfo in opcServer.DeviceInfoList)
                    {
                        if  (deviceInfo.DeviceType == OpcDeviceInfoType.SMM
                            || deviceInfo.Element is CLSMM
                            || deviceInfo.DeviceType == OpcDeviceInfoType.CI 
                            || deviceInfo.Element is CLVC6000)
                        {
                            // Only devices that pass every readiness check are added, each
                            // descriptor once. Devices that fail are left out without stopping the
                            // others.
                            if (IsDeviceReady(deviceInfo, out conDesc))
                            {
                                if (!operatingDevices.Contains(conDesc))
                                {
                                    operatingDevices.Add(conDesc);
                                }
                            }
                        }
                    }

                    // Cancel possible existing scan first
                    _VC6000Connector.CancelReadDevices(operatingDevices);

                    // A scan already running on these connections is canceled first, then the
                    // device trees are read. Only a cancelled result ends the method. Other
                    // results go on, and everything after depends on vc6000 not being null.
                    MSG_ERROR result = _VC6000Connector.ReadDevices(operatingDevices, READ_DEVICE_TIMEOUT, out vc6000);
                    if (result == MSG_ERROR.MSG_CANCELLED)
                    {
                        return;
                    }

                    if (vc6000 != null)
                    {
                        // reset operation devices list, read devices can modify device connections, remove risky connections
                        operatingDevices.Clear();
                        // The operating list is rebuilt from the slots that returned a device
                        // tree, using the descriptors the connector returned, so a device that did
                        // not answer drops out of every later phase.
                        for (int i = 1; i <= 5; i++)
                        {
                            if (vc6000[i - 1] != null)
                            {
                                operatingDevices.Add(vc6000[i - 1].ConDesc);
                            }
                        }

                        _log.Debug(new StackFrame().GetMethod().Name + ": devices present for " + opcServer.OPCAddress + "/" + deviceName
                            + " after " + string.Format("{0} s", (DateTime.Now - startTime).TotalSeconds));

                        if (IsCanceled)
                        {
                            return;
                        }

                        // create passwords, settings, configurations and metadata
                        foreach (OpcDeviceInfo deviceInfo in opcServer.DeviceInfoList)
                        {
                            if  (deviceInfo.DeviceType == OpcDeviceInfoType.SMM
                                || deviceInfo.Element is CLSMM
                                || deviceInfo.DeviceType == OpcDeviceInfoType.CI 
                                || deviceInfo.Element is CLVC6000)
                            {

                                // The descriptor is computed again from the element and must match
                                // one left in the operating list, so a device that dropped out
                                // earlier is skipped.
                                conDesc = GetConDesc(deviceInfo.Element);

                                if (conDesc != null)
                                {
                                    if (operatingDevices.Contains(conDesc))
                                    {
                                        // GetWriteData reports true only for missing arguments.
                                        // That drops the device with ErrorUpdateSettings. A device
                                        // whose write data holds no values is dropped without an
                                        // error.
                                        if (GetWriteData(conDesc, deviceInfo, vc6000[conDesc.Slot - 1], writeData[conDesc.Slot - 1]))
                                        {
                                            // exception due to invalid password, configuration, ...
                                            AddError(deviceInfo.Element, EOPCXMLError.ErrorUpdateSettings);

                                            operatingDevices.Remove(conDesc);
                                        }
                                        else if (!writeData[conDesc.Slot - 1].ContainsValues)
                                        {
                                            // all data empty -> mark it as already updated
                                            {
                                                operatingDevices.Remove(conDesc);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // log in
                        foreach (OpcDeviceInfo deviceInfo in opcServer.DeviceInfoList)
                        {
                            if  (deviceInfo.DeviceType == OpcDeviceInfoType.SMM
                                || deviceInfo.Element is CLSMM
                                || deviceInfo.DeviceType == OpcDeviceInfoType.CI 
                                || deviceInfo.Element is CLVC6000)
                            {
                                conDesc = GetConDesc(deviceInfo.Element);

                                if (conDesc != null)
                                {
                                    if (operatingDevices.Contains(conDesc))
                                    {
                                        // Login uses the slot's write data, which holds the
                                        // password. A failed login records an error and removes
                                        // the device, so it is neither written to nor logged out.
                                        MSG_ERROR loginError = _VC6000Connector.Login(conDesc, writeData[conDesc.Slot - 1]);
                                        if (loginError != MSG_ERROR.MSG_ERROR_SUCCESS)
                                        {
                                            // exception due to invalid password
                                            AddError(deviceInfo.Element, EOPCXMLError.ErrorUpdateSettings);

                                            operatingDevices.Remove(conDesc);
                                        }
                                    }
                                }
                            }
                        }

                        // write parameters, configuration, metadata but no SetupVersion before everything has been written
                        // so at least you have a correct full download
                        foreach (OpcDeviceInfo deviceInfo in opcServer.DeviceInfoList)
                        {
                            if  (deviceInfo.DeviceType == OpcDeviceInfoType.SMM
                                || deviceInfo.Element is CLSMM
                                || deviceInfo.DeviceType == OpcDeviceInfoType.CI 
                                || deviceInfo.Element is CLVC6000)
                            {
                                conDesc = GetConDesc(deviceInfo.Element);

                                if (conDesc != null)
                                {
                                    if (operatingDevices.Contains(conDesc))
                                    {
                                        // write parameters of device without learning
                                        MSG_ERROR writeError = _VC6000Connector.WriteDevice(conDesc, writeData[conDesc.Slot - 1]);
                                        // A failed write records an error but leaves the device in
                                        // the list, so it is still logged out.
                                        if (writeError != MSG_ERROR.MSG_ERROR_SUCCESS)
                                        {
                                            AddError(deviceInfo.Element, EOPCXMLError.ErrorUpdateSettings);
                                        }
                                    }
                                }
                            }
                        }

                        foreach (OpcDeviceInfo deviceInfo in opcServer.DeviceInfoList)
                        {
                            if  (deviceInfo.DeviceType == OpcDeviceInfoType.SMM
                                || deviceInfo.Element is CLSMM
                                || deviceInfo.DeviceType == OpcDeviceInfoType.CI 
                                || deviceInfo.Element is CLVC6000)
                            {
                                conDesc = GetConDesc(deviceInfo.Element);

                                if (conDesc != null)
                                {
                                    if (operatingDevices.Contains(conDesc))
                                    {
                                        // log out of devices
                                        MSG_ERROR logoutError = _VC6000Connector.Logout(conDesc);
                                        // A failed logout is recorded as ErrorUpdateSettings on
                                        // the device element.
                                        if (logoutError != MSG_ERROR.MSG_ERROR_SUCCESS)
                                        {
                                            AddError(deviceInfo.Element, EOPCXMLError.ErrorUpdateSettings);
                                        }
                                    }
                                }
                            }
                        }

                        _log.Debug(new StackFrame().GetMethod().Name + ": start waiting for " + opcServer.OPCAddress + "/" + deviceName
                            + " after " + string.Format("{0} s", (DateTime.Now - startTime).TotalSeconds));

                        if (IsCanceled)
                        {
                            return;
                        }
                    
                        // Allow learning for connections which are the same. They may be final
                        _VC6000Connector.CancelReadDevices(operatingDevices);
                        // The final scan uses the long SCAN_TIMEOUT, and its result is not
                        // checked. Any previous scan on these connections is canceled first.
                        _VC6000Connector.ReadDevices(operatingDevices, SCAN_TIMEOUT, out vc6000);
                    }
                }

            }
            catch(Exception exc)
            {
                _log.Error(new StackFrame().GetMethod().Name + ": " + opcServer.OPCAddress + "/" + deviceName
                    + " exception during write operation " + exc.Message);
                AddError(_Element, EOPCXMLError.UnknownError);
            }

            // Early returns inside the try block skip this log line. It is written only after a
            // full run or after an exception was caught.
            _log.Debug(new StackFrame().GetMethod().Name + ": finished direct write operation for " + opcServer.OPCAddress + "/" + deviceName
                + " after " + string.Format("{0} s", (DateTime.Now - startTime).TotalSeconds));

            return;
        }


        /// <summary>
        /// determines the top level device name
        /// </summary>
        /// <param name="opcServer">opc server device</param>
        /// <returns>top level device name</returns>
        private string GetToplevelDeviceName(OpcServerInfo opcServer)
        {
            // The returned name is used only in the log messages of the direct write path.
            CLElementBase topLevelElement = null;
            if (opcServer.DeviceInfoList != null)
            {
                // A single device is taken directly if it is an SMM or a CI. With several devices,
                // the first CI or VC6000 entry is taken, so SMMs alone give an empty name.
                if (opcServer.DeviceInfoList.Length == 1)
                {
                    if  (opcServer.DeviceInfoList[0].DeviceType == OpcDeviceInfoType.SMM
                        || opcServer.DeviceInfoList[0].DeviceType == OpcDeviceInfoType.CI
                        || opcServer.DeviceInfoList[0].Element is CLSMM
                        || opcServer.DeviceInfoList[0].Element is CLVC6000)
                    {
                        topLevelElement = opcServer.DeviceInfoList[0].Element;
                    }
                }
                else
                {
                    foreach (OpcDeviceInfo deviceInfo in opcServer.DeviceInfoList)
                    {
                        if (deviceInfo.DeviceType == OpcDeviceInfoType.CI
                            || deviceInfo.Element is CLVC6000)
                        {
                            topLevelElement = deviceInfo.Element;
                            break;
                        }
                    }
                }

                if (topLevelElement != null)
                {
                    if (topLevelElement.NodeName != null)
                    {
                        return topLevelElement.NodeName;
                    }
                }
            }

            return string.Empty;
        }


        /// <summary>
        /// checks device for required info (presence, serial number, ip-address, port)
        /// </summary>
        /// <param name="deviceInfo">device to be checked</param>
        /// <param name="conDesc">connection description</param>
        /// <returns>true if device is ready (needs element validation afterwards / config check (IP))</returns>
        private bool IsDeviceReady(OpcDeviceInfo deviceInfo, out ConnectionDescriptor conDesc)
        {
            // Checks run in order and the first failure returns false. Some failures only log,
            // while others also record an error on the element. A null deviceInfo returns false
            // with no log.
            CLVC6000 ownerCi = null;
            CLParameterBase ip = null, port = null;
            conDesc = null;

            if (deviceInfo != null)
            {
                // A null or empty equipment id on the device info only logs, without recording an
                // error.
                if (deviceInfo.EquipmentId == null)
                {
                    _log.Error("no serial number available (" + new StackFrame().GetMethod().Name + ")");
                    return false;
                }
                if (deviceInfo.EquipmentId == string.Empty)
                {
                    _log.Error("no serial number available (" + new StackFrame().GetMethod().Name + ")");
                    return false;
                }
                // An element with an error already recorded, for example from CheckDevice, is left
                // out of the direct write.
                if (HasElementError(deviceInfo.Element))
                {
                    _log.Info(deviceInfo.Element.NodeName + " [" + deviceInfo.EquipmentId + "] has parameter errors -> no update");
                    return false;
                }
                // The SMM branch is taken by type or by element class. The element is then cast
                // with as, so an SMM-typed entry whose element is not a CLSMM fails at the
                // ActiveState access.
                if (deviceInfo.DeviceType == OpcDeviceInfoType.SMM || deviceInfo.Element is CLSMM)
                {
                    CLSMM smm = deviceInfo.Element as CLSMM;

                    // An active SMM is skipped without an error, just as on the OPC path.
                    if (smm.ActiveState)
                    {
                        _log.Info(deviceInfo.Element.NodeName + " [" + deviceInfo.EquipmentId + "] is online -> no update");
                        return false;
                    }

                    // Missing equipment id, missing application id and an owner that is null or
                    // not a VC6000 each record an error, unlike the earlier checks.
                    if (string.IsNullOrEmpty(smm.EquipmentId))
                    {
                        _log.Info(deviceInfo.Element.NodeName + " [" + deviceInfo.EquipmentId + "] has no serial no. -> no update");
                        AddError(deviceInfo.Element, EOPCXMLError.NoDeviceEquipmentId);
                        return false;
                    }
                    if (smm.ApplicationId == null)
                    {
                        _log.Info(deviceInfo.Element.NodeName + " [" + deviceInfo.EquipmentId + "] has no application id -> no update");
                        AddError(deviceInfo.Element, EOPCXMLError.WrongApplicationID);
                        return false;
                    }
                    if (smm.ApplicationId == string.Empty)
                    {
                        _log.Info(deviceInfo.Element.NodeName + " [" + deviceInfo.EquipmentId + "] has no application id -> no update");
                        AddError(deviceInfo.Element, EOPCXMLError.WrongApplicationID);
                        return false;
                    }
                    if (smm.Owner == null)
                    {
                        _log.Error(deviceInfo.Element.NodeName + " [" + deviceInfo.EquipmentId + "] has no owner -> no update");
                        AddError(deviceInfo.Element, EOPCXMLError.UnknownError);
                        return false;
                    }
                    if (!(smm.Owner is CLVC6000))
                    {
                        _log.Error(deviceInfo.Element.NodeName + " [" + deviceInfo.EquipmentId + "] has wrong owner -> no update");
                        AddError(deviceInfo.Element, EOPCXMLError.UnknownError);
                        return false;
                    }
                    // The IP address and port of an SMM come from its owning CI.
                    ownerCi = smm.Owner as CLVC6000;
                    if (ownerCi != null)
                    {
                        ip = ownerCi.ParameterList[EVC6000ParameterNames.ci_ip_address];
                        port = ownerCi.ParameterList[EVC6000ParameterNames.ci_portB];
                    }
                }
                else if (deviceInfo.DeviceType == OpcDeviceInfoType.CI || deviceInfo.Element is CLVC6000)
                {
                    // A CI uses its own IP address and port after its own equipment id has been
                    // checked.
                    ownerCi = deviceInfo.Element as CLVC6000;
                    if (ownerCi != null)
                    {
                        if (ownerCi.EquipmentId == null || ownerCi.EquipmentId == string.Empty)
                        {
                            _log.Info(deviceInfo.Element.NodeName + " [" + deviceInfo.EquipmentId + "] has no serial no. -> no update");
                            AddError(deviceInfo.Element, EOPCXMLError.NoDeviceEquipmentId);
                            return false;
                        }
                        ip = ownerCi.ParameterList[EVC6000ParameterNames.ci_ip_address];
                        port = ownerCi.ParameterList[EVC6000ParameterNames.ci_portB];
                    }
                }
                else
                {
                    // Entries that are neither SMM nor CI are rejected here, but the callers'
                    // filters already let only SMM and CI entries through.
                    _log.Error("attempt to write to unsupported device type");
                    return false;
                }
                // Empty IP or port values are rejected before GetConDesc is called. GetConDesc
                // then also rejects a port that does not parse, or a port or slot of -1.
                if (ip == null || ip.Val == string.Empty)
                {
                    _log.Info(deviceInfo.Element.NodeName + " [" + deviceInfo.EquipmentId + "] has no ip address assigned -> no update");
                    return false;
                }
                if (port == null || port.Val == string.Empty)
                {
                    _log.Info(deviceInfo.Element.NodeName + " [" + deviceInfo.EquipmentId + "] has no ip port B assigned -> no update");
                    return false;
                }

                conDesc = GetConDesc(deviceInfo.Element);

                if (conDesc == null)
                {
                    _log.Info(deviceInfo.Element.NodeName + " [" + deviceInfo.EquipmentId + "] has invalid connection info assigned -> no update");
                    return false;
                }

                _log.Debug(deviceInfo.Element.NodeName + " [" + deviceInfo.EquipmentId + "] is valid");
                return true;
            }

            return false;
        }


        /// <summary>
        /// determines write data for VC6000 for given element and (sub)devices
        /// </summary>
        /// <param name="conDesc">connection info</param>
        /// <param name="deviceInfo">device info</param>
        /// <param name="device">device tree from VC6000</param>
        /// <param name="writeData">write data</param>
        /// <returns>true if error</returns>
        private bool GetWriteData(ConnectionDescriptor conDesc, OpcDeviceInfo deviceInfo, VC6000Device device, VC6000WriteData writeData)
        {
            // The write data is filled in a fixed order: password and device tree, parameters,
            // Modbus configuration, metadata, and the setup version last, because AddSetupVersion
            // decides from the three parts filled before it.
            CLElementBase element = deviceInfo.Element;

            VC6000Params parametersToWrite = null;
            VC6000ModbusConfiguration ModbusConfiguration = null;
            VC6000MetaEntries metaEntries = null;

            // determine write data for parameters, Modbus configuration and metadata

            if (conDesc != null && deviceInfo != null && device != null)
            {
                // Every device is given the same fixed password from CLOPCFunctionHelper.
                writeData.Password = CLOPCFunctionHelper.PASSWORD;
                writeData.Device = device;

                // GetWriteParameters always supplies a collection, which may be empty.
                GetWriteParameters(conDesc, device, deviceInfo, out parametersToWrite);
                writeData.Parameters = parametersToWrite;

                // When the Modbus step reports an error, the parameters are cleared and false is
                // returned, so WriteVC6000Data records no ErrorUpdateSettings here. Metadata and
                // setup version are then not set for this device.
                if (GetModbusConfiguration(conDesc, deviceInfo, out ModbusConfiguration))
                {
                    writeData.Parameters = null;
                    return false;
                }
                else
                {
                    writeData.ModbusConfiguration = ModbusConfiguration;
                }

                GetMetaData(conDesc, device, deviceInfo, out metaEntries);
                writeData.MetaEntries = metaEntries;

                // The setup version is decided after parameters, Modbus configuration and metadata
                // are known, so it is raised only when something else is written or the device
                // reports version 0.
                AddSetupVersion(conDesc, device, deviceInfo, writeData);

                if (writeData.Parameters != null)
                {
                    _log.Debug(new StackFrame().GetMethod().Name + ": " + deviceInfo.Element.NodeName + " [" + deviceInfo.EquipmentId + "] (" + conDesc + ") " + parametersToWrite.Count.ToString() + " params(s) to be WRITTEN");
                }
                else
                {
                    _log.Info(new StackFrame().GetMethod().Name + ": " + deviceInfo.Element.NodeName + " [" + deviceInfo.EquipmentId + "] (" + conDesc + ") NO params to be WRITTEN");
                }

                _log.Debug(new StackFrame().GetMethod().Name + ": " + deviceInfo.Element.NodeName + " [" + deviceInfo.EquipmentId + "] (" + conDesc + ") " + (writeData.ModbusConfiguration != null ? "Modbus config. to be WRITTEN" : "NO Modbus config. to be WRITTEN"));
                _log.Debug(new StackFrame().GetMethod().Name + ": " + deviceInfo.Element.NodeName + " [" + deviceInfo.EquipmentId + "] (" + conDesc + ") " + (writeData.MetaEntries != null ? "metadata to be WRITTEN" : "NO metadata to be WRITTEN"));

                // false means no error, even when nothing is to be written. The caller then checks
                // ContainsValues.
                return false;
            }

            // Reached when the descriptor, the device info or the device tree is null, for example
            // when ReadDevices returned no tree for this slot.
            _log.Error(new StackFrame().GetMethod().Name + ": error in arguments");
            return true;
        }


        /// <summary>
        /// adds setup version higher than current setup version to write data
        /// </summary>
        /// <param name="conDesc">connection description</param>
        /// <param name="device">VC6000 device</param>
        /// <param name="deviceInfo">device info from opc</param>
        /// <param name="writeData">data to be written</param>
        private void AddSetupVersion(ConnectionDescriptor conDesc, VC6000Device device, OpcDeviceInfo deviceInfo, VC6000WriteData writeData)
        {
            // Only SMM entries carry a setup version. For CIs the write data is left unchanged.
            try
            {
                if (deviceInfo.DeviceType == OpcDeviceInfoType.SMM)
                {
                    // The version is taken from the device tree just read, looked up by the OPC
                    // item's full name, not from the OPC server.
                    VC6000Param setupVersion = (VC6000Param)device.ParamsByName[deviceInfo.SetupVersion.FullItemName];
                    if (setupVersion != null && setupVersion.ValueString != null && setupVersion.ValueString != string.Empty)
                    {
                        // A value that is not numeric throws FormatException. The catch records
                        // InvalidData and leaves the write data as it was.
                        int setup = Convert.ToInt32(setupVersion.ValueString);
                        if (writeData.Parameters != null)
                        {
                            // Example: device version 4 with 3 changed parameters appends version
                            // 5 as a fourth entry. Version 4 with nothing else to write clears the
                            // parameters. Version 0 always writes 1.
                            if (setup == 0 || writeData.Parameters.Count > 0 || writeData.ModbusConfiguration != null || writeData.MetaEntries != null)
                            {
                                // The new version is added after all other parameters, so it
                                // follows the values it stands for.
                                setupVersion.ValueString = (setup + 1).ToString();
                                writeData.Parameters.Add(setupVersion);

                                _log.Debug(new StackFrame().GetMethod().Name + ": " + deviceInfo.Element.NodeName + " [" + deviceInfo.EquipmentId + "] (" + conDesc + ") new setup version: " + (setup + 1).ToString());
                            }
                            else
                            {
                                // do not write SetupVersion if no else data to write
                                writeData.Parameters = null;
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                _log.Error(new StackFrame().GetMethod().Name + ": " + deviceInfo.Element.NodeName + " [" + deviceInfo.EquipmentId + "] (" + conDesc + ") exception during adding setup version number " + exc.Message);
                AddError(deviceInfo.Element, EOPCXMLError.InvalidData);
            }
        }


        /// <summary>
        /// retrieves parameters to write for VC6000 device tree
        /// </summary>
        /// <param name="device">VC6000 device</param>
        /// <param name="deviceInfo">device info from opc</param>
        /// <param name="parametersToWrite">parameters to write for device</param>
        private void GetWriteParameters(ConnectionDescriptor conDesc, VC6000Device device, OpcDeviceInfo deviceInfo, out VC6000Params parametersToWrite)
        {
            // The collection is created before the try block, so the caller always receives a
            // non-null collection, holding whatever was added before any exception.
            parametersToWrite = new VC6000Params();
            try
            {
                _log.Debug(new StackFrame().GetMethod().Name + ": " + deviceInfo.Element.NodeName + " [" + deviceInfo.EquipmentId + "] (" + conDesc);

                // Each OPC item is matched to the device tree by its full item name. Items the
                // tree lacks, and items with a null value on either side, are skipped.
                if (deviceInfo.ParameterList != null)
                {
                    VC6000Param param;
                    foreach (OPCItem6000 opcParam in deviceInfo.ParameterList)
                    {
                        // Items are matched by full item name. A name missing from the tree gives
                        // a null param and is skipped.
                        param = (VC6000Param)device.ParamsByName[opcParam.FullItemName];
                        if (param != null)
                        {
                            if (param.ValueString != null && opcParam.WriteValue != null)
                            {
                                // A double is turned into its neutral text form with OpcToNeutral.
                                // The new value replaces WriteValue on the shared OPC item in
                                // deviceInfo.ParameterList.
                                if (opcParam.WriteValue is double)
                                {
                                    // scale to display value
                                    opcParam.WriteValue = CLNumberFormatter.OpcToNeutral(opcParam.WriteValue.ToString());
                                }
                                else if (opcParam.DataType == typeof(System.Byte[]))
                                {
                                    // Each character becomes one byte, as in GetToWriteItems, and
                                    // the byte array replaces the item's WriteValue.
                                    String opcString = opcParam.WriteValue.ToString();
                                    Byte[] opcByteList = new Byte[opcString.Length];
                                    if (opcString.Length > 0)
                                    {
                                        char[] charList = opcString.ToCharArray();
                                        for (int i = 0; i < charList.Length; i++)
                                        {
                                            opcByteList[i] = Convert.ToByte(charList[i]);
                                        }
                                    }
                                    opcParam.WriteValue = opcByteList;
                                }
                                // Only parameters whose text differs from the device's current
                                // ValueString are updated in the tree and collected, so unchanged
                                // values are not sent.
                                if (param.ValueString != opcParam.WriteValue.ToString())
                                {
                                    param.ValueString = opcParam.WriteValue.ToString();
                                    parametersToWrite.Add(param);
                                }
                            }
                        }
                    }
                }
            }
            catch(Exception exc)
            {
                // An exception records InvalidData on the element. Parameters added before it stay
                // in the collection and are still written.
                _log.Error(new StackFrame().GetMethod().Name + ": " + deviceInfo.Element.NodeName + " [" + deviceInfo.EquipmentId + "] (" + conDesc + ") exception during retrieving write parameters " + exc.Message);
                AddError(deviceInfo.Element, EOPCXMLError.InvalidData);
            }
        }


        /// <summary>
        /// tests modbus connection and retrieves difference to modbus configuration tree if connection present
        /// </summary>
        /// <param name="deviceInfo">device info from opc</param>
        /// <param name="ModbusConfiguration">Modbus configuration to write to VC6000 device tree</param>
        /// <returns>true if error</returns>
        private bool GetModbusConfiguration(ConnectionDescriptor conDesc, OpcDeviceInfo deviceInfo, out VC6000ModbusConfiguration ModbusConfiguration)
        {
            // The result starts as true (error), so an exception, after recording InvalidData,
            // also reports an error to GetWriteData.
            bool retVal = true;
            byte[] modbusConfiguration = null;
            ModbusConfiguration = null;
            try
            {
                // Only entries that are both typed SMM and of class CLSMM have a Modbus
                // configuration. All others return false with no configuration.
                if (deviceInfo.Element is CLSMM && deviceInfo.DeviceType == OpcDeviceInfoType.SMM)
                {
                    _log.Debug(new StackFrame().GetMethod().Name + ": " + deviceInfo.Element.NodeName + " [" + deviceInfo.EquipmentId + "] (" + conDesc);
                    CLSMM smm = deviceInfo.Element as CLSMM;

                    ModbusEditor modbusEditor = new ModbusEditor(smm, false);
                    // The Modbus endpoint is the descriptor's server, which is the owning CI's IP
                    // address.
                    if(!modbusEditor.TestConnection(conDesc.Server))
                    {
                        _log.Error(new StackFrame().GetMethod().Name + ": " + deviceInfo.Element.NodeName + " [" + deviceInfo.EquipmentId + "] (" + conDesc + ") Modbus connection not available");
                        AddError(smm, EOPCXMLError.DeviceForModbusNotAvailable);
                        return true;
                    }
                    int index = smm.Index + 1;
                    // conDesc.Slot equals smm.Index + 1 for SMMs, as built in GetConDesc, so this
                    // uses the same 1-based index as the OPC path.
                    EParameterErrors res = modbusEditor.CompareConfiguration(conDesc.Server, (uint)conDesc.Slot, CLOPCFunctionHelper.GetDeviceEquipmentId(smm));
                    // No change means no error and a null configuration, so only parameters and
                    // metadata are written.
                    if (res == EParameterErrors.smmModbusAssignmentsNotChanged)
                    {
                        _log.Info(new StackFrame().GetMethod().Name + ": " + deviceInfo.Element.NodeName + " [" + deviceInfo.EquipmentId + "] (" + conDesc + ") no differences in Modbus configuration");
                        return false;
                    }
                    // A wrong IP address returns true without recording an error on the element.
                    if (res == EParameterErrors.XmlWrongIpAddress)
                    {
                        _log.Info(new StackFrame().GetMethod().Name + ": " + deviceInfo.Element.NodeName + " [" + deviceInfo.EquipmentId + "] (" + conDesc + ") invalid IP address");
                        return true;
                    }
                    // Every other comparison result, including a change, leads to fetching the
                    // configuration file. Only smmXmlConfigurationGet counts as success.
                    if (modbusEditor.GetModbusConfigurationFile(conDesc.Server, (uint)conDesc.Slot, ref modbusConfiguration) != EParameterErrors.smmXmlConfigurationGet)
                    {
                        _log.Error(new StackFrame().GetMethod().Name + ": " + deviceInfo.Element.NodeName + " [" + deviceInfo.EquipmentId + "] (" + conDesc + ") error in Modbus configuration -> no update");
                        AddError(smm, EOPCXMLError.ErrorUpdateModbus);
                        return true;
                    }
                    // The fetched bytes are wrapped together with the descriptor for the
                    // connector's write.
                    ModbusConfiguration = new VC6000ModbusConfiguration(conDesc, modbusConfiguration);
                    retVal = false;
                }
                else
                {
                    retVal = false;
                }
            }
            catch(Exception exc)
            {
                _log.Error(new StackFrame().GetMethod().Name + ": " + deviceInfo.Element.NodeName + " [" + deviceInfo.EquipmentId + "] (" + conDesc + ") exception during retrieving Modbus configuration " + exc.Message);
                AddError(deviceInfo.Element, EOPCXMLError.InvalidData);
            }

            return retVal;
        }


        /// <summary>
        /// retrieves a list of meta data to be written to the VC6000 device tree
        /// </summary>
        /// <param name="device">VC6000 device</param>
        /// <param name="deviceInfo">device info</param>
        /// <param name="metaEntries">list of meta data to be written</param>
        private void GetMetaData(ConnectionDescriptor conDesc, VC6000Device device, OpcDeviceInfo deviceInfo, out VC6000MetaEntries metaEntries)
        {
            CLSMM.CLMetafileString[] metaFileStrings;
            VC6000Param param = null;
            // metaEntries stays null unless at least one entry differs from the device, so
            // unchanged metadata is never written.
            metaEntries = null;

            try
            {
                // Only entries that are both typed SMM and of class CLSMM carry metadata.
                if (deviceInfo.Element is CLSMM && deviceInfo.DeviceType == OpcDeviceInfoType.SMM)
                {
                    _log.Debug(new StackFrame().GetMethod().Name + ": " + deviceInfo.Element.NodeName + " [" + deviceInfo.EquipmentId + "] (" + conDesc);
                    CLSMM smm = deviceInfo.Element as CLSMM;

                    // Entries with a null URL, entries missing from the device tree, and entries
                    // with null contents on either side are not compared.
                    smm.GetMetafileStrings(out metaFileStrings);
                    if (metaFileStrings != null)
                    {
                        foreach (CLSMM.CLMetafileString metaFileString in metaFileStrings)
                        {
                            if (metaFileString.OPCUrl != null)
                            {
                                param = (VC6000Param)device.ParamsByName[metaFileString.OPCUrl];
                                if (param != null && param.ValueBytes != null && metaFileString.Contents != null)
                                {
                                    // The first difference found makes the whole set of entries be
                                    // written, not just the one that differs.
                                    if (!CompareByteArrays(param.ValueBytes, metaFileString.Contents))
                                    {
                                        metaEntries = CopyMetaFileStrings(metaFileStrings);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch(Exception exc)
            {
                _log.Error(new StackFrame().GetMethod().Name + ": " + deviceInfo.Element.NodeName + " [" + deviceInfo.EquipmentId + "] (" + conDesc + ") exception during writing " + exc.Message);
                AddError(deviceInfo.Element, EOPCXMLError.InvalidData);
            }

            return;
        }


        /// <summary>
        /// efficient copy from list of metafile strings list of metadata to be written to the VC6000 device tree
        /// </summary>
        /// <param name="metaFileStrings">special array of metadata</param>
        /// <returns>list of metadata for VC6000 device tree</returns>
        private VC6000MetaEntries CopyMetaFileStrings(CLSMM.CLMetafileString[] metaFileStrings)
        {
            // Every entry is copied, including those that were skipped in the comparison.
            VC6000MetaEntries metaEntries = new VC6000MetaEntries();

            if (metaFileStrings != null)
            {
                foreach (CLSMM.CLMetafileString metaFileString in metaFileStrings)
                {
                    metaEntries.Add(new VC6000MetaEntry(metaFileString.OPCUrl, metaFileString.Contents));
                }
            }
            // An empty result becomes null, so callers read null as nothing to write.
            if (metaEntries.Count == 0)
            {
                metaEntries = null;
            }

            return metaEntries;
        }


        /// <summary>
        /// compares two byte arrays for equal size and content
        /// </summary>
        /// <param name="array1">first array</param>
        /// <param name="array2">second array</param>
        /// <returns>true if arrays are equal in size and content</returns>
        private bool CompareByteArrays(byte[] array1, byte[] array2)
        {
            // A length mismatch returns false before any byte is read. Both arrays must be
            // non-null, as GetMetaData checks before calling.
            if (array1.Length != array2.Length)
            {
                return false;
            }
            for (int i = 0; i < array1.Length; i++)
            {
                if (array1[i] != array2[i])
                {
                    return false;
                }
            }

            return true;
        }

        #endregion Private Members



        #region Fields

        internal static object locker = new object();
        /// <summary>
        /// Written only by ExecuteFunction and WriteOPCServerParameters, and read through
        /// AnyParameterEffected.
        /// </summary>
        private bool _AnyParameterEffected = false;
        /// <summary>
        /// Static, so shared by all writer instances. Each OPC-path server write raises it before
        /// its Modbus upload and lowers it afterwards, or lowers it on cancel.
        /// </summary>
        private static int _ModbusOperationCounter;
        /// <summary>
        /// Static, so shared by all writer instances. StartOperation raises it once per call, and
        /// each server write lowers it once. The barriers wait for zero.
        /// </summary>
        private static int _OperationCounter;
        /// <summary>
        /// Per instance, and set only by StartOperation. Until then both barrier loops keep polling
        /// and are left only through cancel.
        /// </summary>
        private bool _OperationStarted = false;

        /// <summary>
        /// Passed to the connector's ReadDevices for the first device scan in WriteVC6000Data.
        /// </summary>
        private const int READ_DEVICE_TIMEOUT = 5000;
        /// <summary>
        /// Passed to the connector's ReadDevices for the final scan in WriteVC6000Data.
        /// </summary>
        private const int SCAN_TIMEOUT = 120000;

        #endregion Fields

        /// <summary>
        /// Zeroes both shared counters but not _OperationStarted. Run between batches. A call while
        /// a writer is polling changes the value its loop sees.
        /// </summary>
        public static void Reset()
        {
            _ModbusOperationCounter = 0;
            _OperationCounter = 0;
        }

        /// <summary>
        /// Call once on every writer taking part before any of them starts executing. Example:
        /// three writers started gives a counter of 3, which the three server writes then bring
        /// back to 0, opening the barrier for all of them.
        /// </summary>
        public void StartOperation()
        {
            System.Threading.Interlocked.Increment(ref _OperationCounter);
            _OperationStarted = true;
        }
    }
}
