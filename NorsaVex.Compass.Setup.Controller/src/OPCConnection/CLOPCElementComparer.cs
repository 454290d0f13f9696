/*
 * Reads the current parameter values from devices through OPC and writes them into the matching
 * setup parameters so they can be compared. Elements and parameters are filtered while collecting,
 * and value-pair parameters expand into curve point items. For each device, the connection is
 * checked, each item's "#Parameter Type" is read to decide between the plain item and its
 * "#String" form, and then the values are read. Good values go into the parameters and bad
 * qualities become parameter errors. For SMM devices the setup version is read last.
 */
using System;
using System.Collections.Generic;

using NorsaVex.Common.OPCClient6000;
using NorsaVex.Compass.Plugin;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.Controller.OPCConnection
{
	public class CLOPCElementComparer : CLOPCElementBase
	{
		/// <summary>
		/// Create a new instance of the comparer class to compare the element espected with the element found.
		/// </summary>
		/// <param name="element"></param>
		public CLOPCElementComparer(CLElementBase element)
			: this(element, false)
		{
		}
		
		public CLOPCElementComparer(CLElementBase element, bool withSubElements)
			: base(element, withSubElements)
		{
		}

		public CLOPCElementComparer(CLElementBase element, IStatusBarService statusBarService, bool withSubElements)
			: base(element, statusBarService, withSubElements)
		{
		}
		
		#region Execute
		
		/// <summary>
		/// Any exception becomes UnknownError on the root element, and OnCompleted runs in every
		/// case, including after a cancel.
		/// </summary>
		protected override void ExecuteFunction()
		{
			try
			{
				CollectElements(_Element, _WithSubElements);

				if (IsCanceled)
				{
					return;
				}

				ReadAllServerParameters();
			}
			catch (Exception ex)
			{
				ErrorHandler.GetInstance().Debug("Error reading!", ex);
				AddError(_Element, EOPCXMLError.UnknownError);
			}
			finally
			{
				OnCompleted();
			}
		}
		/// <summary>
		/// Skips primary measurements on a used channel of an SMM whose application id is not
		/// "SM-610-A04", which also prunes their subtrees.
		/// </summary>
		protected override bool CanCollectElement(CLElementBase element)
		{
			CLPrimaryMeasurement meas = element as CLPrimaryMeasurement;

			if (meas != null)
			{
				CLSMM smm = meas.Module as CLSMM;
				var ch = meas.Owner as CLChannel;
				if (smm != null && (ch.ChannelFlags(EChannelFlags.CH_USED) && smm.ApplicationId != "SM-610-A04"))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Only parameters flagged for OPC comparison are read. On used channels of an "SM-610-A04"
		/// module, only the names accepted by CanCollectParameterForA04 are read.
		/// </summary>
		protected override bool CanCollectParam(CLParameterBase param)
		{
			if (!param.OPCCompare)
			{
				return false;
			}

			CLPrimaryMeasurement meas = param.Owner as CLPrimaryMeasurement;
            var ch = meas != null ? param.Owner.Owner as CLChannel : null;

			if (meas != null && (ch.ChannelFlags(EChannelFlags.CH_USED) && meas.Module.ApplicationId == "SM-610-A04" && !CanCollectParameterForA04(param.Owner as CLPrimaryMeasurement, param)))
			{
				return false;
			}
			
			return true;
		}

		/// <summary>
		/// Only "ConnectedChannel" passes; every other name is rejected.
		/// </summary>
		protected bool CanCollectParameterForA04(CLPrimaryMeasurement meas, CLParameterBase param)
		{
			string name = param.Name;
			switch (name)
			{
				case "ConnectedChannel":
					return true;
				default:
					return false;
			}
		}
		
		#endregion
		#region OPCServer Callback
		
		/// <summary>
		/// Unlike the base version, a later parameter replaces an earlier one with the same URL.
		/// Items start with a null value because they are only read, not written.
		/// </summary>
		protected override void AddOPCParamToList(OpcParameterList opcParameterList, CLParameterBase param)
		{
			if (param is CLValuePairParameter)
			{
				AddOPCValuePairParameter(opcParameterList, param as CLValuePairParameter);
				return;
			}
			if (opcParameterList.Contains(param.OPCUrl))
			{
				opcParameterList.Remove(param.OPCUrl);
			}
			
			opcParameterList.Add(param.OPCUrl, param, null);
		}
		
		/// <summary>
		/// Drops the last two characters and keeps the final one as the curve number. Example:
		/// "A/B_1" gives base "A/B" and postfix "1", producing "A/B/No. of points 1" plus "Curve 1:
		/// X1..X16" and "Y1..Y16", 33 items in all, each tagged with the same parameter.
		/// </summary>
		private void AddOPCValuePairParameter(OpcParameterList opcParameterList, CLValuePairParameter param)
		{
			string opcUrl = param.OPCUrl;
			string postFix = opcUrl.Substring(opcUrl.Length - 1, 1);
			string opcUrlBase = opcUrl.Substring(0, opcUrl.Length - 2);
			opcUrl = string.Format("{0}/No. of points {1}", opcUrlBase, postFix);
			
			opcParameterList.Add(opcUrl, param, null);
			for (int i = 0; i < 16; i++)
			{
				opcUrl = string.Format("{0}/Curve {1}: X{2}", opcUrlBase, postFix, i + 1);
				opcParameterList.Add(opcUrl, param, null);
				opcUrl = string.Format("{0}/Curve {1}: Y{2}", opcUrlBase, postFix, i + 1);
				opcParameterList.Add(opcUrl, param, null);
			}
		}
		
		#endregion
		#region Read device parameters
		
		/// <summary>
		/// A failing client check records the error on the root element and stops all servers.
		/// </summary>
		private void ReadAllServerParameters()
		{
			Connect(_Element);
			
			EOPCXMLError res = CheckOPCClient();
			if (res != EOPCXMLError.NoError)
			{
			    AddError(_Element, res);
				return;
			}
			foreach (OpcServerInfo opcServerInfo in _OPCServerInfoList.Values)
			{
				ReadOPCServerParameters(opcServerInfo);
				if (IsCanceled)
				{
					break;
				}
			}
		}
		
		private void ReadOPCServerParameters(OpcServerInfo opcServerInfo)
		{
			foreach (OpcDeviceInfo deviceInfo in opcServerInfo.DeviceInfoList)
			{
				UpdateStatusText(CLTextRepository.Instance.GetTextFormatString("StatusText.Compare.Values", new object[] { deviceInfo.Element.NodeName }));
				string message;
				EOPCXMLError res = ReadDeviceParameters(deviceInfo, out message);
				if (res != EOPCXMLError.NoError)
				{
					AddError(deviceInfo.Element, res, message);
				}
				if (IsCanceled)
				{
					break;
				}
			}
			return;
		}
		
		/// <summary>
		/// For an SMM, its VC6000 is checked first with true. The device is then checked, and its
		/// code page is read to convert string values.
		/// </summary>
		private EOPCXMLError ReadDeviceParameters(OpcDeviceInfo deviceInfo, out string message)
		{
			message = null;
			EOPCXMLError ret = EOPCXMLError.NoError;
			//--- make sure, that the device id is valid ---
			if (deviceInfo.Element is CLSMM)
			{
                ret = CheckDeviceConnection((deviceInfo.Element as CLSMM).Owner as CLElementBase, true, out message);
				if (ret != EOPCXMLError.NoError)
				{
					return ret;
				}
			}
			ret = CheckDeviceConnection(deviceInfo.Element, false, out message);
			if (ret != EOPCXMLError.NoError)
			{
				return ret;
			}
			
			int codePage;
			ReadCodepage(deviceInfo.EquipmentId, out codePage);
			
			try
			{
				OPCItem6000Collection tmpIOItems = new OPCItem6000Collection();
				OPCItem6000Collection ioItems = new OPCItem6000Collection();
				foreach (OPCItem6000 opcItem in deviceInfo.ParameterList)
				{
					OPCItem6000 newItem = new OPCItem6000(opcItem.ItemUrl + "#Parameter Type");
					newItem.UserTag = opcItem;
					tmpIOItems.Add(newItem);
				}
				
				// The first pass reads only the type of each item. Items whose type quality is not
				// good are dropped without a parameter error.
				_OPCClient.ReadItemlistSync(tmpIOItems, false);
				
				foreach (OPCItem6000 tmpItem in tmpIOItems)
				{
					OPCItem6000 opcItem = tmpItem.UserTag as OPCItem6000;
					if (tmpItem.QualityBits == OPCItem6000.EnumOpcQuality.OPC_QUALITY_GOOD)
					{
						// Discrete types are read through the "#String" variant, whose UserTag is
						// the parameter itself rather than the original item.
						if (tmpItem.ReadValue.ToString() == "Discrete" || tmpItem.ReadValue.ToString() == "DiscreteTS")
						{
							OPCItem6000 newItem = new OPCItem6000(opcItem.ItemUrl + "#String");
							newItem.UserTag = opcItem.UserTag;
							ioItems.Add(newItem);
						}
						else
						{
							ioItems.Add(opcItem);
						}
					}
				}
				
				_OPCClient.ReadItemlistSync(ioItems, false);

				foreach (OPCItem6000 opcItem in ioItems)
				{
					CLParameterBase param = opcItem.UserTag as CLParameterBase;
					string val = CLOPCFunctionHelper.ConvertFromDevice(opcItem);
					
					// Cut device name from opc node path
					string opcUrl = opcItem.ItemUrl;
					// Strips the equipment id prefix. Example: "E1/Ch/Gain" becomes "Ch/Gain", the
					// form SetOPCValue expects.
					if (opcUrl.Length > 0 && opcUrl.IndexOf('/') > 0)
					{
						opcUrl = opcUrl.Substring(opcUrl.IndexOf('/') + 1);
					}
					if (opcItem.QualityBits == OPCItem6000.EnumOpcQuality.OPC_QUALITY_GOOD)
					{
						param.SetOPCValue(opcUrl, codePage, val, opcItem.QualityBits);
					}
					else
					{
						param.SetOPCError(opcItem.QualityBits);
					}
				}
				// The setup version is written as good regardless of the read quality, transferred
				// to the value, mirrored into OPCVal, and its error is cleared.
				if (deviceInfo.DeviceType == OpcDeviceInfoType.SMM)
				{
					OPCItem6000Collection setupItems = new OPCItem6000Collection();

					setupItems.Add(deviceInfo.SetupVersion);
					
					_OPCClient.ReadItemlistSync(setupItems, false);
					
					CLParameterBase param = deviceInfo.SetupVersion.UserTag as CLParameterBase;
					
					param.SetOPCValue(param.OPCUrl, setupItems[0].ReadValue.ToString(), OPCItem6000.EnumOpcQuality.OPC_QUALITY_GOOD);
					param.TransferOPCValue(true);
					param.OPCVal = param.Val;
					param.ErrorCode = EParameterErrors.OK;
				}

				return EOPCXMLError.NoError;
			}
			catch (Exception ex)
			{
				ErrorHandler.GetInstance().Debug("Error reading parameter", ex);
				return EOPCXMLError.UnknownError;
			}
		}

		#endregion
	}
}
