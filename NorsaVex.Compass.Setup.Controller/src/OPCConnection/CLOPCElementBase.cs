/*
 * Runs an OPC operation on a thread-pool thread against a tree of setup elements, then hands off
 * to a subclass through ExecuteFunction. First, any VC6000 or SMM element without an equipment id
 * gets one: the device's LAN IP is matched against IPs read from the server's CI* branches, and
 * that browse is cached per host. CollectElements then walks the element tree and groups OPC
 * parameters by server address, and within each server by device. A device is keyed by equipment
 * id plus the index of the nearest VC6000 or SMM. Each device's item URLs are prefixed with its
 * equipment id, so ids must be resolved before collecting.
 */
using System;
using System.Collections;
using System.Threading;
using System.Collections.Generic;

using NorsaVex.Common.OPCClient6000;
using NorsaVex.Compass.Plugin;
using NorsaVex.Compass.Setup.DataModel;

namespace NorsaVex.Compass.Setup.Controller.OPCConnection
{
	public abstract class CLOPCElementBase : CLOPCBaseFunctions
	{
		/// <summary>
		/// Whether collection descends into child elements; subclasses pass it on to
		/// CollectElements.
		/// </summary>
		protected bool _WithSubElements;
		/// <summary>
		/// Rebuilt on every run (cleared in ExecuteThread) and keyed by OPC server address; filled
		/// only through CollectParameters.
		/// </summary>
		protected OpcServerInfoList _OPCServerInfoList;

		public bool CorrectRackbench
		{
			get;
			set;
		}
		public CLOPCElementBase(CLElementBase element, bool withSubElements)
			: base(element)
		{
			_WithSubElements = withSubElements;
			_OPCServerInfoList = new OpcServerInfoList();
		}

		protected CLOPCElementBase(CLElementBase element, IStatusBarService statusBarService, bool withSubElements)
			: base(element, statusBarService)
		{
			_WithSubElements = withSubElements;
			_OPCServerInfoList = new OpcServerInfoList();
		}

		#region Execute

		/// <summary>
		/// Returns at once, so nothing has been collected or read when the caller continues;
		/// results come back through errors and subclass callbacks.
		/// </summary>
		public void Execute()
		{
			ThreadPool.QueueUserWorkItem(ExecuteInThreadPool, _Element);
		}

		private void ExecuteInThreadPool(object elemObject)
		{
			ExecuteThread();
		}

		/// <summary>
		/// Order matters: state and errors are reset, equipment ids are resolved, and only then
		/// ExecuteFunction runs, because device grouping and item URLs use the equipment id. A null
		/// element records InvalidData and skips ExecuteFunction entirely.
		/// </summary>
		protected virtual void ExecuteThread()
		{
			_OPCServerInfoList.Clear();
			ClearErrors();
			if (_Element == null)
			{
				AddError(_Element, EOPCXMLError.InvalidData);
				return;
			}

			CheckEquipmentId(_Element);
			// For a VC6000 every child also gets its id checked, so SMMs below it are resolvable
			// before collection; for an SMM the owning VC6000 is checked after the SMM itself.
			if (_Element is CLVC6000)
			{
			    foreach (CLElementBase element in _Element.ElementList)
			    {
			        if (element != null)
			        {
			            if (IsCanceled)
			            {
			                break;
			            }
			            CheckEquipmentId(element);
			        }
			    }
			}
			else if (_Element is CLSMM)
			{
				CheckEquipmentId(((CLSMM)_Element).Owner as CLElementBase);
			}
			ExecuteFunction();
		}

		protected abstract void ExecuteFunction();
		
		/// <summary>
		/// Hook for subclasses; rejecting an element also prunes its whole subtree in
		/// CollectElements.
		/// </summary>
		protected virtual bool CanCollectElement(CLElementBase element)
		{
			return true;
		}

		/// <summary>
		/// Depth-first walk: the element's own parameters are collected before its children, and
		/// list entries that are not CLElementBase are skipped. A cancel stops both the current
		/// element and the remaining siblings.
		/// </summary>
		protected void CollectElements(CLElementBase element, bool withChilds)
		{
			if (!CanCollectElement(element))
			{
				return;
			}
			CollectParameters(element);
			if (IsCanceled)
			{
				return;
			}
			if (!withChilds)
			{
				return;
			}
			foreach (Object listElement in element.ElementList)
			{
				if (listElement is CLElementBase)
				{
					CollectElements(listElement as CLElementBase, withChilds);
				}
				if (IsCanceled)
				{
					break;
				}
			}
		}

		/// <summary>
		/// Hook for subclasses, checked after the OPC URL validity test in CollectParameters.
		/// </summary>
		protected virtual bool CanCollectParam(CLParameterBase param)
		{
			return true;
		}

		/// <summary>
		/// Finds or creates the device bucket for this element, then adds each parameter that has a
		/// valid OPC URL and passes CanCollectParam. Elements below a device share their device's
		/// bucket.
		/// </summary>
		private void CollectParameters(CLElementBase element)
		{
			string opcServer = CLOPCFunctionHelper.GetOPCServerAddress(element);
			string equipmentId = CLOPCFunctionHelper.GetDeviceEquipmentId(element);
			string applicationID = CLOPCFunctionHelper.GetDeviceApplicationID(element);
			OpcDeviceInfo deviceInfo = _OPCServerInfoList.GetOPCServerInfo(opcServer).GetDeviceInfo(equipmentId, applicationID, element);
			foreach (CLParameterBase param in element.ParameterList)
			{
				if (IsCanceled)
				{
					break;
				}
				if (!param.ValidOPCUrl)
				{
					continue;
				}
				if (!CanCollectParam(param))
				{
					continue;
				}
				AddOPCParamToList(deviceInfo.ParameterList, param);
			}
			// The SMM setup version is held as a separate item on the device, not in
			// ParameterList, and carries the parameter in UserTag so a later read can write it
			// back.
			if (element is CLSMM)
			{
				CLParameterBase setupversion = element.ParameterList[ESMMParameterNames.SetupVersion];
                if (setupversion != null)
				{
					OPCItem6000 opitem = new OPCItem6000(deviceInfo.EquipmentId + "/" + setupversion.OPCUrl, setupversion.Val);
					opitem.UserTag = setupversion;
					deviceInfo.SetupVersion = opitem;
				}
			}
		}
		
		/// <summary>
		/// The first parameter added for a URL wins; later duplicates are ignored. The item starts
		/// with the parameter's current OPC value.
		/// </summary>
		protected virtual void AddOPCParamToList(OpcParameterList opcParameterList, CLParameterBase param)
		{
			if (!opcParameterList.Contains(param.OPCUrl))
			{
				opcParameterList.Add(param.OPCUrl, param, param.GetOPCValue());
			}
		}
		
		#endregion Execute

		#region Check VC6000

		/// <summary>
		/// A null free-slot list counts as occupied. Example: free slots {2,5} make slot 5 return
		/// false and slot 3 return true.
		/// </summary>
		bool IsSMMInSlot(CLVC6000 vc6000, int slot)
		{
		    int[] freeSlots = vc6000.FreeSlotNumbers;
			if (freeSlots == null)
			{
				return true;
			}
			for (int i = 0; i < freeSlots.Length; i++)
			{
				if (freeSlots[i] == slot)
				{
					return false;
				}
			}
			return true;
		}

		#endregion

		#region General

		public delegate void MessageEventHandler(object sender, string message);
        public MessageEventHandler MessageChanged;
		/// <summary>
		/// An empty equipment id or application id is reported before any connection attempt;
		/// otherwise the base overload is asked with false.
		/// </summary>
		protected EOPCXMLError CheckDeviceConnection(OpcDeviceInfo deviceInfo)
		{
			if (string.IsNullOrEmpty(deviceInfo.EquipmentId))
			{
				return EOPCXMLError.NoDeviceEquipmentId;
			}
			if (string.IsNullOrEmpty(deviceInfo.ApplicationID))
			{
				return EOPCXMLError.WrongApplicationID;
			}
			return CheckDeviceConnection(deviceInfo.Element, false);
		}

		protected void ChangeMessage(string message)
		{
			if (MessageChanged != null)
			{
				MessageChanged(this, message);
			}
		}

		#endregion
		#region EquipmentId

		/// <summary>
		/// Returns false when the element has no server address. The id is read from the device
		/// only when it is null or empty; an existing id is kept.
		/// </summary>
		private bool CheckEquipmentId(CLElementBase element)
		{
			string opcServer = CLOPCFunctionHelper.GetOPCServerAddress(element);
			string equipmentId = CLOPCFunctionHelper.GetDeviceEquipmentId(element);
			if (opcServer == null)
			{
				return false;
			}
			if (equipmentId == null || equipmentId == "")
			{
                _log.Debug("Read id " + _Element.NodeName);
				if (!UpdateEquipmentId(element))
				{
                    return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Index 0 returns the matching CI item name itself. Any other index n reads "&lt;CI
		/// item&gt;/RACK_INFO/Slot&lt;n&gt;" and returns that value. A cache miss clears the cached
		/// results for all hosts before browsing this one. Browse or read failures are logged and
		/// return null.
		/// </summary>
		private string GetSerialFromIPAddress(string ip, int deviceIndex)
		{
			if (_OPCClient == null)
			{
				return null;
			}
			string ipAddressItemName = "/LAN_A/IP_address";
			string deviceSlotNumberItemName = "/RACK_INFO/Slot";
			OPCItem6000Collection ciItems = OPCVC6000List.GetBrowseResult(_OPCClient.HostName);
			if (ciItems == null)
			{
				OPCVC6000List.ResetBrowseResult();
				OPCItem6000Collection items;
				try
				{
					_OPCClient.BrowseBranch(_OPCClient.GetRoot(), "CI*", out items);
				}
				catch (Exception ex)
				{
                    _log.Error("Error browsing the opc server.", ex);
					return null;
				}

				ciItems = new OPCItem6000Collection();

				// Each IP read item keeps its CI browse item in UserTag, so a match can be traced
				// back to the CI name.
				foreach (OPCItem6000 item in items)
				{
					var ioitem = new OPCItem6000(item.ItemName + ipAddressItemName);
					ioitem.UserTag = item;
					ciItems.Add(ioitem);
				}

				try
				{
					_OPCClient.ReadItemlistSync(ciItems, false);
				}
				catch (Exception ex)
				{
                    _log.Error("Error reading EquipmentId.", ex);
					return null;
				}
				OPCVC6000List.AddBrowseResult(_OPCClient.HostName, ciItems);
			}

			// Matching is by string equality of the read IP with the configured one, and the first
			// matching CI wins.
			foreach (OPCItem6000 item in ciItems)
			{
				if (ip == item.ReadValue.ToString())
				{
					var orgitem = item.UserTag as OPCItem6000;
					if (deviceIndex == 0)
					{
						//vc6000
						return orgitem.ItemName;
					}
					else
					{
						//smm
						var smmIoItems = new OPCItem6000Collection();
						smmIoItems.Add(new OPCItem6000(orgitem.ItemName + deviceSlotNumberItemName + deviceIndex));

						_OPCClient.ReadItemlistSync(smmIoItems, false);
						if (smmIoItems.Count > 0)
						{
							return smmIoItems[0].ReadValue.ToString();
						}
					}
				}
			}
            _log.Error("Error reading EquipmentId for ip: " + ip);
			return null;
		}

		/// <summary>
		/// A VC6000 connects to its owning server and uses index 0. An SMM connects to its owner's
		/// owner and uses its slot, Index + 1, with its VC6000's LAN A IP; for example, Index 0
		/// reads Slot1. Any exception is logged and yields false.
		/// </summary>
		protected bool UpdateEquipmentId(CLElementBase element)
		{
			string ipAddress = "";
			bool result = false;
			//Update EquipmentID via SerialNumber
			if (element is CLVC6000)
			{
			    try
				{
					Connect(((CLVC6000)element).Owner as CLOPCServer);
					CLParameterBase parameter = element.ParameterList[EVC6000ParameterNames.LanA_IP_Address];
					if (parameter != null)
					{
						ipAddress = parameter.Val;
					}
					string serial = GetSerialFromIPAddress(ipAddress, 0);
					if (serial == null)
					{
						result = false;
					}
					else
					{
						(element as CLVC6000).EquipmentId = serial;
						result = true;
					}
				}
				catch (Exception ex)
				{
					ErrorHandler.GetInstance().Debug("Error reading equipment id", ex);
					result = false;
				}
			}
			else
			{
			    try
				{
					Connect((((CLSMM)element).Owner.Owner) as CLOPCServer);
					var deviceSlotNumber = (element as CLSMM).Index + 1;
					var parameter = ((CLVC6000)((CLSMM)element).Owner).ParameterList[EVC6000ParameterNames.LanA_IP_Address];
					if (parameter == null)
					{
						result = false;
					}
					else
					{
						ipAddress = parameter.Val;
						string serial = GetSerialFromIPAddress(ipAddress, deviceSlotNumber);
						if (serial == null)
						{
							result = false;
						}
						else
						{
							(element as CLSMM).EquipmentId = serial;
							result = true;
						}
					}
				}
				catch (Exception ex)
				{
					ErrorHandler.GetInstance().Debug("Error reading equipment id", ex);
					result = false;
				}
			}
            return result;
		}

		#endregion

		/// <summary>
		/// GetOPCServerInfo creates a server entry on its first request, so callers always receive
		/// an entry for a new address.
		/// </summary>
		protected class OpcServerInfoList : Hashtable
		{
			public OpcServerInfo GetOPCServerInfo(string opcServerName)
			{
				if (!Contains(opcServerName))
				{
					Add(opcServerName, new OpcServerInfo(opcServerName));
				}
				return this[opcServerName] as OpcServerInfo;
			}
		}

		protected class OpcServerInfo
		{
			public string OPCAddress;
			Hashtable _DeviceList;

			public OpcServerInfo(string opcName)
			{
				OPCAddress = opcName;
				_DeviceList = new Hashtable();
			}
			
			/// <summary>
			/// The element is replaced by its nearest SMM or VC6000 ancestor. Example: equipment id
			/// "E1" and device index 2 give the key "E1_2". The application id and element from the
			/// first call are kept for that key.
			/// </summary>
			public OpcDeviceInfo GetDeviceInfo(string equipmentId, string applicationID, CLElementBase element)
			{
				element = GetMainDevice(element);
				string key = equipmentId + "_" + element.Index;
				if (_DeviceList.Contains(key))
				{
					return _DeviceList[key] as OpcDeviceInfo;
				}
				OpcDeviceInfo deviceInfo = new OpcDeviceInfo(equipmentId, applicationID);
				deviceInfo.OpcServer = this;
				_DeviceList.Add(key, deviceInfo);
				deviceInfo.Element = element;
				if (element is CLVC6000)
				{
					deviceInfo.DeviceType = OpcDeviceInfoType.CI;
				}
				else
				{
					deviceInfo.DeviceType = OpcDeviceInfoType.SMM;
				}
				return deviceInfo;
			}
			
			#region ====== Props ======
			
			/// <summary>
			/// Returns a snapshot array in hashtable order, not in insertion order.
			/// </summary>
			public OpcDeviceInfo[] DeviceInfoList
			{
				get { return (OpcDeviceInfo[])new ArrayList(_DeviceList.Values).ToArray(typeof(OpcDeviceInfo)); }
			}
			
			#endregion
			
			#region ====== Private =====
			
			/// <summary>
			/// Walks up the Owner chain; it returns null when no SMM or VC6000 is found.
			/// </summary>
			private CLElementBase GetMainDevice(CLElementBase elem)
			{
				if (elem == null)
				{
					return null;
				}
				if (elem is CLSMM || elem is CLVC6000)
				{
					return elem;
				}
				return GetMainDevice(elem.Owner as CLElementBase);
			}
			
			#endregion
		}

		protected enum OpcDeviceInfoType
		{
			SMM,
			CI,
		}

		protected class OpcDeviceInfo
		{
			public OpcServerInfo OpcServer;
			public string EquipmentId;
			public string ApplicationID;
			public OpcParameterList ParameterList;
			public OpcDeviceInfoType DeviceType;
			public OPCItem6000 SetupVersion;
			public CLElementBase Element;
            public bool OperationSuccessfully;
			
			public OpcDeviceInfo(string equipmentId, string applicationID)
			{
				EquipmentId = equipmentId;
				ApplicationID = applicationID;
				ParameterList = new OpcParameterList();
				ParameterList.OpcDevice = this;
			}
		}

		/// <summary>
		/// The static table is shared by all instances, so one browse per host serves later lookups
		/// until some miss clears it.
		/// </summary>
		public class OPCVC6000List
		{
			static Hashtable _CIList = new Hashtable();
			
			public static void AddBrowseResult(string opcServer, OPCItem6000Collection ciItems)
			{
				_CIList[opcServer] = ciItems;
			}
			
			public static OPCItem6000Collection GetBrowseResult(string opcServer)
			{
				return _CIList[opcServer] as OPCItem6000Collection;
			}
			
			public static void ResetBrowseResult()
			{
				_CIList.Clear();
			}
		}

		/// <summary>
		/// Item URLs are built as "&lt;equipment id&gt;/&lt;tag&gt;", so OpcDevice must be set
		/// before Add or IndexOf; the OpcDeviceInfo constructor does this.
		/// </summary>
		protected class OpcParameterList : OPCItem6000Collection
		{
			public OpcDeviceInfo OpcDevice;
			
			public new void Add(string tagUrl, CLParameterBase param, object val)
			{
				OPCItem6000 newItem = new OPCItem6000(OpcDevice.EquipmentId + "/" + tagUrl, val);
				newItem.UserTag = param;
				base.Add(newItem);
			}
			
			/// <summary>
			/// Linear scan comparing each item's URL with the prefixed tag URL; returns -1 when
			/// there is no match.
			/// </summary>
			public int IndexOf(string tagUrl)
			{
				string opcUrl = OpcDevice.EquipmentId + "/" + tagUrl;
				for (int i = 0; i < List.Count; i++)
				{
					if ((List[i] as OPCItem6000).GetItemUrl() == opcUrl)
					{
						return i;
					}
				}
				return -1;
			}
			
			public void Remove(string tagUrl)
			{
				int ind = IndexOf(tagUrl);
				if (ind >= 0)
				{
					// Resolves to the integer-index overload, not to this string overload.
					Remove(ind);
				}
			}
			
			public bool Contains(string tagUrl)
			{
				return (IndexOf(tagUrl) >= 0);
			}
		}
	}
}
