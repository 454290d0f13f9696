/*
 * Re-reads the hardware identity of a device and its owner from the device over OPC and updates
 * the matching parameters. Collection accepts only CLVC6000 and CLSMM elements and only the
 * OPC-readable "HardwareVersion" parameter. When the start element is a CLSMM, its owner is
 * collected as well and becomes _Element. Each device then reads the hardware version and, for
 * CLSMM modules with a transferred module-id parameter, the hardware module id. A value that
 * differs from the current OPC value is written with SetOPCValue and TransferOPCValue.
 */
using System;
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
    public class CLOPCElementVerifier : CLOPCElementBase
    {

        /// <summary>
        /// </summary>
        /// <param name="element"></param>
        public CLOPCElementVerifier(CLElementBase element)
            : this(element, false)
        {
        }

        /// <summary>
        /// </summary>
        /// <param name="element"></param>
        public CLOPCElementVerifier(CLElementBase element, bool withSubElements)
            : base(element, withSubElements)
        {
        }

        /// <summary>
        /// Initializes a new instance of the CLOPCElementVerifier class that is used as a 'plug-in'.
        /// </summary>
        public CLOPCElementVerifier(CLElementBase element, IStatusBarService statusBarService, 
            bool withSubElements)
            : base(element, statusBarService, withSubElements)
        {
        }


        #region Private Methods
        /// <summary>
        /// </summary>
        protected override void ExecuteFunction()
        {
            try
            {
                CollectElements(_Element, _WithSubElements);
				// Collection from the module runs while _Element still points to it. Its owner is
				// then collected without sub-elements, and _Element is switched so that connecting
				// and root error reporting target the owner.
				if (_Element is CLSMM)
				{
					CollectElements((_Element as CLMemberBase).Owner as CLElementBase, false);
					_Element = (_Element as CLMemberBase).Owner as CLElementBase;
				}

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
			// Every other element type is excluded from collection.
			if (element is CLVC6000 || element is CLSMM)
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        protected override bool CanCollectParam(CLParameterBase param)
        {
            // Only the HardwareVersion parameter yields read items, so each device's item list
            // holds at most its own hardware-version parameters.
            return (param.Name == "HardwareVersion" && param.OPCRead);
        }
        

        /// <summary>
        /// Connects for _Element, which is the module's owner when the run started from a CLSMM. A
        /// failed client check records the error on that element and reads nothing.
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
                
                // Errors are recorded per device and the loop continues unless the run was
                // canceled.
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
        /// The result carries across loop iterations: after one read fails, later items skip both
        /// reads, and the first failure is returned.
        /// </summary>
        private EOPCXMLError ReadDeviceParameters(OpcDeviceInfo deviceInfo, out string message)
        {
            message = null;
            deviceInfo.OperationSuccessfully = false;
            EOPCXMLError result = EOPCXMLError.NoError;

            string hardwareVersion = null;
            string hwModuleId = null;

            try
            {
                // For each parameter to read
                foreach (OPCItem6000 opcItem6000 in deviceInfo.ParameterList)
                {
                    // The element comes from the parameter's owner, while the reads below use the
                    // device info's equipment id.
                    CLElementBase deviceElement = (opcItem6000.UserTag as CLParameterBase).Owner as CLElementBase;

                    if (result == EOPCXMLError.NoError)
                    {
                        // HardwareVersion: All CLElementBase's
                        CLLookupParameter hwVersionParam = deviceElement.ParameterList[ESMMParameterNames.HardwareVersion] as CLLookupParameter;
                        if (hwVersionParam != null)
                        {
                            result = ReadHardwareVersion(deviceInfo.EquipmentId, out hardwareVersion);
                            // A failure is recorded on _Element as DeviceNotAvailable and also
                            // returned, so the caller records it again on the device.
                            if (result != EOPCXMLError.NoError)
                            {
                                // Cannot read HwV from VC6000 anymore
                                AddError(_Element, EOPCXMLError.DeviceNotAvailable);
                            }
                            else
                            {
                                // Only a changed value is written and transferred, so an unchanged
                                // parameter is left untouched.
                                if (hwVersionParam.GetOPCValue() != hardwareVersion)
                                {
                                    hwVersionParam.SetOPCValue(null, hardwareVersion);
                                    hwVersionParam.TransferOPCValue(true);
                                }
                            }
                        }
                    }

                    if (result == EOPCXMLError.NoError && deviceElement is CLSMM)
                    {
                        // HardwareModuleId: CLSMM only (MTM and HM)
                        CLLookupParameter hwModuleIdParam = deviceElement.ParameterList[ESMMParameterNames.HardwareModuleId] as CLLookupParameter;
                        // The module id is read only when the parameter has an OPC URL and is
                        // already transferred.
                        if (hwModuleIdParam != null && 
                            !string.IsNullOrEmpty(hwModuleIdParam.OPCUrl) &&
                            hwModuleIdParam.IsTransferred)
                        {
                            result = ReadHWModuleId(deviceInfo.EquipmentId, out hwModuleId);
                            if (result != EOPCXMLError.NoError)
                            {
                                AddError(_Element, EOPCXMLError.DeviceNotAvailable);
                            }
                            else
                            {
                                if (hwModuleIdParam.GetOPCValue() != hwModuleId)
                                {
                                    hwModuleIdParam.SetOPCValue(null, hwModuleId);
                                    hwModuleIdParam.TransferOPCValue(true);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged and reported as UnknownError.
                ErrorHandler.GetInstance().Debug("Error checking device configuration", e);
                return EOPCXMLError.UnknownError;
            }

            return result;
        }
        #endregion


    } // CLOPCElementVerifier
} // NorsaVex.Compass.Setup.Controller.OPCConnection
