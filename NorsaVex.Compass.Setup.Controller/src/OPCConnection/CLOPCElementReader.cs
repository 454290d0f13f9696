/*
 * Reads parameter values from OPC-connected devices into the setup data model, then applies them.
 * ExecuteFunction collects elements and their OPC-readable parameters through the base class hooks
 * (CanCollectElement, CanCollectParam, AddOPCParamToList), then connects and reads each server's
 * devices. For each item it first queries the parameter type, so discrete values are read through
 * their string form, and it stores each result with SetOPCValue or SetOPCError. UpdateDataModel
 * works on the same _OPCServerInfoList and transfers the read values into the parameters,
 * rebuilding relay task and monitor assignments for modules that support them. ReadSingleParameter
 * and ReadSetupVersion read one value on demand, outside that batch.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using NorsaVex.Common.OPCClient6000;
using NorsaVex.Compass;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.XmlTransmitter;
using NorsaVex.Compass.Plugin;

using Microsoft.Win32;

using NorsaVex.Common;

namespace NorsaVex.Compass.Setup.Controller.OPCConnection
{
    /// <summary>
    /// </summary>
    public class CLOPCElementReader : CLOPCElementBase
    {

        /// <summary>
        /// </summary>
        /// <param name="element"></param>
        public CLOPCElementReader(CLElementBase element)
            : this(element, false)
        {
        }

        /// <summary>
        /// </summary>
        /// <param name="element"></param>
        public CLOPCElementReader(CLElementBase element, bool withSubElements)
            : base(element, withSubElements)
        {
        }

        /// <summary>
        /// Initializes a new instance of the CLOPCElementReader class that is used as a 'plug-in'.
        /// </summary>
        public CLOPCElementReader(CLElementBase element, IStatusBarService statusBarService, 
            bool withSubElements)
            : base(element, statusBarService, withSubElements)
        {
        }


        /// <summary>
        /// </summary>
        public void UpdateDataModel()
        {
            // The server list must already have been filled by a collection run; when it is null,
            // nothing can be transferred.
            if (_OPCServerInfoList == null)
            {
                throw new Exception("No parameters found to process!");
            }
            foreach (OpcServerInfo opcServerInfo in _OPCServerInfoList.Values)
            {
                foreach (OpcDeviceInfo di in opcServerInfo.DeviceInfoList)
                {
					UpdateStatusText(CLTextRepository.Instance.GetTextFormatString(
						"StatusText.Read.SyncDevice", di.Element.NodeName));

					// Devices that recorded an error during the read are skipped, so none of their
					// read values are transferred.
					if (!HasElementError(di.Element))
					{
						// Several OPC items can carry the same parameter in UserTag (a value-pair
						// parameter yields 33 items), so the list is deduplicated and each
						// parameter is transferred once.
						ArrayList parameterList = new ArrayList();
						for (int i = 0; i < di.ParameterList.Count; i++)
						{
							CLParameterBase pb = di.ParameterList[i].UserTag as CLParameterBase;
							if (pb != null && !parameterList.Contains(pb))
							{
								parameterList.Add(pb);
							}
						}

						CLSMM smm = di.Element as CLSMM;
						CLDeviceChannelTaskHelper deviceChannelTaskHelper = new CLDeviceChannelTaskHelper(smm);
						// For relay-capable modules the task assignments and channel types are
						// rebuilt before transfer. The list built above is then replaced by every
						// OPC-readable parameter with a URL found recursively in the module, not
						// only the ones read.
						if (smm != null && smm.ModuleFlags(EModuleFlags.SupportsRelayFeature))
						{
							deviceChannelTaskHelper.SetDeviceTaskAssignments();
							deviceChannelTaskHelper.UpdateChannelTypes();
							// Monitor assignments cleared in CanCollectElement during collection
							// are rebuilt here, together with the DC output assignments.
							if (smm.ModuleFlags(EModuleFlags.SupportsDynamicRelay))
							{
								deviceChannelTaskHelper.SetSingleMonitorAssignments();
								deviceChannelTaskHelper.SetDualMonitorAssignments();
								deviceChannelTaskHelper.SetDCOutputAssignments();
							}
							parameterList.Clear();
							foreach (CLParameterBase child in smm.RecursiveParameters())
							{
								if (child != null &&
									child.OPCRead &&
									!string.IsNullOrEmpty(child.OPCUrl) &&
									!parameterList.Contains(child))
								{
									parameterList.Add(child);
								}
							}
						}

						foreach (CLParameterBase pb in parameterList)
						{
							if (pb is CLReferenceParameter)
							{
								CLReferenceParameter rp = (CLReferenceParameter)pb;
								// Skip Bandpass and Intrusion trip control snapshot value, if channel is not programmed for it
								if (rp.ReferenceType == EReferenceType.HeaderBandpass &&
									rp.Owner != null &&
									rp.Owner is CLChannel &&
									(rp.Owner as CLChannel).ChannelFlags(EChannelFlags.IsMeasHeaderTriggerChannel))
								{
									continue;
								}
							}
							pb.TransferOPCValue(true);
							// A bypass value is also run through the process transfer function
							// when its channel has the BypassTransferFunction flag; this happens
							// after the transfer, so the function sees the new value.
							if (pb.Name == EChannelParameterNames.BypassValue.ToString() || pb.Name == EPrimaryMeasurementParameterNames.BypassValue.ToString())
							{
								CLChannel channel = null;
								// The channel is the parameter's owner or, one level up, the
								// owner's owner; any deeper nesting leaves channel null.
								if (pb.Owner is CLChannel)
								{
									channel = pb.Owner as CLChannel;
								}
								else if (pb.Owner != null && pb.Owner.Owner is CLChannel)
								{
									channel = pb.Owner.Owner as CLChannel;
								}
								if (channel != null && channel.ChannelFlags(EChannelFlags.BypassTransferFunction))
								{
									CLProcessTransferFunction.Execute(pb);
								}

							}
						}

						// Only for this application id does the helper receive the final parameter
						// list, after all values were transferred.
						if (smm != null && smm.ApplicationId == "SM-610-A04") deviceChannelTaskHelper.TransferTriggerToMeasurements(parameterList);
					}
				}
			}
		}


        /// <summary>
        /// </summary>
        /// <param name="pb"></param>
        /// <returns></returns>
        public string ReadSingleParameter(CLParameterBase pb)
        {
            // Connects to the device that owns the parameter and throws a BaseException when the
            // connection check fails.
            CLElementBase device = CLOPCFunctionHelper.GetParentDevice(pb.Owner as CLElementBase);
            Connect(device);

            if (CheckDeviceConnection(device, false) != EOPCXMLError.NoError)
            {
                throw new BaseException("No connection to this device");
            }

            string deviceItemPath = CLOPCFunctionHelper.GetDeviceEquipmentId(device);
            // Two reads are needed. The type query comes first: for device path "Dev1" and URL
            // "Ch1/Gain" the item is "Dev1/Ch1/Gain#Parameter Type". A non-GOOD quality on either
            // read throws a BaseException naming the parameter.
            OPCItem6000 itemRead = new OPCItem6000(deviceItemPath + "/" + pb.OPCUrl + "#Parameter Type");
            ReadSingleItem(ref itemRead);
            if (itemRead.QualityBits == OPCItem6000.EnumOpcQuality.GOOD)
            {
                if (itemRead.ReadValue.ToString() == "Discrete" || itemRead.ReadValue.ToString() == "DiscreteTS")
                {
                    //The parameter value is an element, read the String value to get the guid
                    itemRead = new OPCItem6000(deviceItemPath + "/" + pb.OPCUrl + "#String");
                }
                else
                {
                    itemRead = new OPCItem6000(deviceItemPath + "/" + pb.OPCUrl);
                }
            }
            else
            {
                throw new BaseException("Error reading parameter type, Parameter name: " + pb.Name);
            }
            ReadSingleItem(ref itemRead);
            if (itemRead.QualityBits != OPCItem6000.EnumOpcQuality.GOOD)
            {
                throw new BaseException("Error reading parameter value, Parameter name: " + pb.Name);
            }
            return CLOPCFunctionHelper.ConvertFromDevice(itemRead);
        }

        /// <summary>
        /// Returns null when the device cannot be reached. Unlike ReadSingleParameter, it neither
        /// queries the parameter type nor checks the quality of the value read.
        /// </summary>
        public string ReadSetupVersion(CLSMM smm)
        {
            string deviceItemPath;

            
            Connect(smm);
            
            deviceItemPath = CLOPCFunctionHelper.GetDeviceEquipmentId(smm);
                
            if (!_OPCClient.WaitForDevice(deviceItemPath))
            {
                return null; // no connection to this device!
            }

            CLParameterBase param = smm.ParameterList[ESMMParameterNames.SetupVersion]; 
            OPCItem6000 itemListSetupVersion;
            
            itemListSetupVersion = new OPCItem6000(deviceItemPath + "/" + param.OPCUrl);
            ReadSingleItem(ref itemListSetupVersion);
                
            return CLOPCFunctionHelper.ConvertFromDevice(itemListSetupVersion);
            
        }

        /// <summary>
        /// </summary>
        protected override void ExecuteFunction()
        {
            // Any exception is logged and recorded on the root element as UnknownError.
            // OnCompleted runs in the finally block on success, cancellation and failure.
            try
            {
                CollectElements(_Element, _WithSubElements);

                if (IsCanceled)
                {
                    return;
                }
                ReadAllServerParameters();
            }
            catch (Exception e)
            {
                ErrorHandler.GetInstance().Debug("Error reading!", e);
                AddError(_Element, EOPCXMLError.UnknownError);
            }
            finally
            {
                OnCompleted();
            }
        }


        /// <summary>
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        protected override bool CanCollectElement(CLElementBase element)
        {
            // Accepts every element. As a side effect during collection, it clears the monitor
            // assignments of dynamic-relay modules, which UpdateDataModel later rebuilds.
            if (element is CLSMM &&
                (element as CLSMM).ModuleFlags(EModuleFlags.SupportsDynamicRelay))
            {
                CLDeviceChannelTaskHelper deviceChannelTaskHelper = new CLDeviceChannelTaskHelper(element as CLSMM);
                deviceChannelTaskHelper.ClearAllMonitorAssignments();
            }
            return true;
        }


        /// <summary>
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        protected override bool CanCollectParam(CLParameterBase param)
        {
            // Only parameters flagged for OPC reading become read items.
            return param.OPCRead;
        }


        /// <summary>
        /// </summary>
        /// <param name="opcParameterList"></param>
        /// <param name="param"></param>
        protected override void AddOPCParamToList(OpcParameterList opcParameterList, CLParameterBase param)
        {
            // Check for ValuePair parameters (depends on number of points!)
            if (param is CLValuePairParameter)
            {
                AddOPCValuePairParameter(opcParameterList, param as CLValuePairParameter);
            }
            else
            {
                // Non-value-pair parameters are added once per URL; a second parameter with the
                // same URL is not added.
                if (!opcParameterList.Contains(param.OPCUrl))
                {
                    opcParameterList.Add(param.OPCUrl, param, null);
                }
            }
        }


        /// <summary>
        /// Treats the last character of the URL as the channel index and drops the last two
        /// characters to get the path. For "Curves/3" the index is "3" and the path is "Curves".
        /// That gives "Curves/No. of points 3", then "Curves/Curve 3: X1".."X16" and the matching Y
        /// items: 33 entries, all tagged with the same parameter. Only a single-character index
        /// fits this scheme, and a URL shorter than two characters makes Substring throw.
        /// </summary>
        private void AddOPCValuePairParameter(OpcParameterList opcParameterList, CLValuePairParameter param)
        {
            string s = param.OPCUrl;
            string channelIndex = s.Substring(s.Length - 1, 1);
            string deviceItemPath = s.Substring(0, s.Length - 2);

            s = string.Format("{0}/No. of points {1}", deviceItemPath, channelIndex);
            opcParameterList.Add(s, param, null);

            for (int i = 0; i < 16; i++)
            {
                s = string.Format("{0}/Curve {1}: X{2}", deviceItemPath, channelIndex, i + 1);
                opcParameterList.Add(s, param, null);

                s = string.Format("{0}/Curve {1}: Y{2}", deviceItemPath, channelIndex, i + 1);
                opcParameterList.Add(s, param, null);
            }

        }


        /// <summary>
        /// Connects for the root element and checks the client. On failure, the error is recorded
        /// on the root and no server is read. Cancellation is checked after each server.
        /// </summary>
        private void ReadAllServerParameters()
        {
            Connect(_Element);

            EOPCXMLError checkOpcClientResult;
            checkOpcClientResult = CheckOPCClient();

            if (checkOpcClientResult != EOPCXMLError.NoError)
            {
                AddError(_Element, checkOpcClientResult);
                return;
            }

            foreach (OpcServerInfo opcServerInfo in _OPCServerInfoList.Values)
            {
                ReadOPCServerParameters(opcServerInfo);

                if (IsCanceled)
                {
                    return;
                }
            }
        }

        private void ReadOPCServerParameters(OpcServerInfo opcServerInfo)
        {
            foreach (OpcDeviceInfo deviceInfo in opcServerInfo.DeviceInfoList)
            {
                string message = null;
                
                UpdateStatusText(CLTextRepository.Instance.GetTextFormatString(
					"StatusText.UpdateValues", deviceInfo.Element.NodeName));
                
                // A failing device gets its error recorded and the loop moves on to the next
                // device, unless the run was canceled.
                EOPCXMLError result = ReadDeviceParameters(deviceInfo, out message);
                
                if (result != EOPCXMLError.NoError)
                {
                    AddError(deviceInfo.Element, result, message);
                }

                if (IsCanceled)
                {
                    return;
                }
            }//loop for all server objects

            return;
        }

        /// <summary>
        /// Returns the first failing step's error. OperationSuccessfully is set true only after
        /// every read and parse succeeded.
        /// </summary>
        private EOPCXMLError ReadDeviceParameters(OpcDeviceInfo deviceInfo, out string message)
        {
            message = null;
            deviceInfo.OperationSuccessfully = false;
            EOPCXMLError result = EOPCXMLError.NoError;
            
            // For a CLSMM, the owner's connection is checked first with the extra flag set; only
            // then is the module itself checked.
            if (deviceInfo.Element is CLSMM)  // Special operation for MTM and HM
            {
                // Check the format of the SMM link
                result = CheckDeviceConnection(deviceInfo.Element.Owner as CLElementBase, true, out message); 
                if (result != EOPCXMLError.NoError)
                {
                    return result;
                }   // End if: _Element is CLSMM
            }
            // Check the actual connection to the module
            result = CheckDeviceConnection(deviceInfo.Element, false, out message);
            if (result != EOPCXMLError.NoError)
            {
                return result;
            }

            int deviceType;

            // The device type obtained here is passed to every SetOPCValue call below.
            ReadCodepage(deviceInfo.EquipmentId, out deviceType);

            try
            {
                OPCItem6000Collection initialList = new OPCItem6000Collection();
                OPCItem6000Collection readList = new OPCItem6000Collection();
                int firmwareVersionMajor = -1, firmwareVersionMinor = -1;
                string hardwareVersion = string.Empty;

                if (deviceInfo.Element != null && deviceInfo.Element.ParameterList["HardwareVersion"] != null)
                {
                    hardwareVersion = deviceInfo.Element.ParameterList["HardwareVersion"].Val;
                }

                ParseHardwareVersion(hardwareVersion, out firmwareVersionMajor, out firmwareVersionMinor);

                // First batch: one "#Parameter Type" query per item, each tagged with the original
                // item so the two can be paired again.
                foreach (OPCItem6000 item in deviceInfo.ParameterList)
                {
                    OPCItem6000 toReadItem = new OPCItem6000(item.ItemUrl + "#Parameter Type");
                    toReadItem.UserTag = item;
                    initialList.Add(toReadItem);
                }

                _OPCClient.ReadItemlistSync(initialList, false);

                // Discrete types are re-read through a "#String" item that carries the original
                // item's parameter tag. All other items, including those whose type query failed,
                // are read as they are.
                foreach (OPCItem6000 opcItem6000 in initialList)
                {
                    OPCItem6000 item = opcItem6000.UserTag as OPCItem6000;

                    if (opcItem6000.QualityBits == OPCItem6000.EnumOpcQuality.GOOD &&
                        (opcItem6000.ReadValue.ToString() == "Discrete" || opcItem6000.ReadValue.ToString() == "DiscreteTS"))
                    {
                        OPCItem6000 subItem = new OPCItem6000(item.ItemUrl + "#String");
                        subItem.UserTag = item.UserTag;
                        readList.Add(subItem);
                        continue;
                    }
                    readList.Add(item);
                }

                _OPCClient.ReadItemlistSync(readList, false);

                // parse read parameters
                foreach (OPCItem6000 item in readList)
                {
                    CLParameterBase parameter = item.UserTag as CLParameterBase;
                    string readValue = CLOPCFunctionHelper.ConvertFromDevice(item);
                    string itemUrl = item.ItemUrl;

                    // Cuts everything up to and including the first '/', so "Dev1/Ch1/Gain"
                    // becomes "Ch1/Gain". A URL that starts with '/' or has none is kept whole.
                    if (itemUrl.Length > 0 && itemUrl.IndexOf('/') > 0)
                    {
                        itemUrl = itemUrl.Substring(itemUrl.IndexOf('/') + 1);
                    }

                    // Good values are stored through SetOPCValue; any other quality marks the
                    // parameter with that quality as an error.
                    if (item.QualityBits == OPCItem6000.EnumOpcQuality.GOOD)
                    {
                        parameter.SetOPCValue(itemUrl, deviceType, readValue, item.QualityBits);
                    }
                    else
                    {
                        parameter.SetOPCError(item.QualityBits);
                    }
                }

                // Read additional informations
                if (deviceInfo.DeviceType == OpcDeviceInfoType.SMM)
                {
                    OPCItem6000Collection siList = new OPCItem6000Collection();
                    siList.Add(deviceInfo.SetupVersion);
                    _OPCClient.ReadItemlistSync(siList, false);

                    CLParameterBase param = deviceInfo.SetupVersion.UserTag as CLParameterBase;
                    param.SetOPCValue(param.OPCUrl, deviceInfo.SetupVersion.ReadValue.ToString(), OPCItem6000.EnumOpcQuality.GOOD);
                    param.TransferOPCValue(true);
                    param.OPCVal = param.Val;
                    param.ErrorCode = EParameterErrors.NoError;
                }

                deviceInfo.OperationSuccessfully = true;
                return EOPCXMLError.NoError;
            }
            catch (Exception e)
            {
                // Any exception during reading or parsing is logged and reported as UnknownError,
                // leaving OperationSuccessfully false.
                ErrorHandler.GetInstance().Debug("Error reading parameter", e);
                return EOPCXMLError.UnknownError;
            }

        }
    } // CLOPCElementReader
} // NorsaVex.Compass.Setup.Controller.OPCConnection
