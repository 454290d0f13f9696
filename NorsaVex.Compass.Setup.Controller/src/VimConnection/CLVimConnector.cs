/*
 * Connects a model element's devices (CLVim objects) to the real devices on the network. It scans
 * for devices, reads each device's activated setup into the model, compares it, writes and
 * activates a new setup, and pushes LAN settings. Each public operation follows one pattern:
 * PrepareDialogs starts a fresh message list, StartUpdate is called on the controller, and every
 * VimItem is processed while its Status records how far it got. At the end either the message list
 * or an info box is shown. AddParameterMessage collects errors and differences, and its boolean
 * result drives both the item status and the overall result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using NorsaVex.Compass.Setup.Controller.VimConnection;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.DataModel.Validation;
using NorsaVex.Common.VimCom;
using NorsaVex.Common.NetworkDiscovery;
using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.Controller.VimConnection
{
	/// <summary>
	/// The device set is fixed at construction. _VimList is filled once by a constructor, while the
	/// dialogs and status bar are prepared again by every public operation.
	/// </summary>
	public class CLVimConnector
	{
		//---------------------------------------------------------------------
		#region static and local 
		//---------------------------------------------------------------------

        private static readonly log4net.ILog _log = log4net.LogManager.GetLogger("VimConnection");

		/// <summary>
		/// Identity and network parameters that AcceptLANSettings passes through
		/// TransferOPCValue(true) and then checks after every read. A name missing from a device's
		/// ParameterList comes back null and is skipped.
		/// </summary>
		private static EVimParameterNames[] HeaderParameters =
		{
			EVimParameterNames.SerialNumber,
			EVimParameterNames.EquipmentId,
			EVimParameterNames.LongHardwareVersion,
			EVimParameterNames.LongFirmwareVersion,
			EVimParameterNames.LongSoftwareVersion,
			EVimParameterNames.MACAddress,
			EVimParameterNames.SubnetMask,
			EVimParameterNames.Gateway,
			EVimParameterNames.Version
		};

		#endregion

		//---------------------------------------------------------------------
		#region private class VimItem
		//---------------------------------------------------------------------
		private class VimItem
		{
			/// <summary>
			/// Built on the first GetFileTransfer call with the address current at that moment. A
			/// later change of the IPAddress value does not rebuild it, which is why the LAN write
			/// opens fresh transfers for both the old and the new address.
			/// </summary>
			NorsaVex.Common.VimCom.VimFileTransfer _Transceiver;
			/// <summary>
			/// Static, so one discovery object is shared by every VimItem and by every connector
			/// instance.
			/// </summary>
			static private DeviceDiscovery _Discovery;

			/// <summary>
			/// Only Vim is set here. EquipmentId, MacAddress and IpAddress stay null until a caller
			/// assigns them.
			/// </summary>
			public VimItem(CLVim vim)
			{
				Vim = vim;
			}

			public CLVim Vim
			{
				get;
				private set;
			}
			public string EquipmentId
			{
				get;
				set;
			}
			public string MacAddress
			{
				get;
				set;
			}
			public string IpAddress
			{
				get;
				set;
			}

			/// <summary>
			/// Reads the Val of the device's IPAddress parameter each time it is called, so the
			/// value changes right after AcceptAddress runs.
			/// </summary>
			public string VimAddress
			{
				get
				{
					return Vim.ParameterList[EVimParameterNames.IPAddress].Val; 
				}
			}

			/// <summary>
			/// The target address for a LAN change. The LAN writers compare it with VimAddress to
			/// tell whether the device should answer somewhere else after activation.
			/// </summary>
			public string NewAddress
			{
				get
				{
					return Vim.ParameterList[EVimParameterNames.NewIPAddress].Val;  
				}
			}

            /// <summary>
            /// Each pass sets this to Current first. WriteElement lowers it to Pending for devices
            /// with changes to send, and any failure sets Error, which later phases skip.
            /// </summary>
            public ItemStatus Status
            {
                get;
                set;
            }

			/// <summary>
			/// The Version counter as it was before WriteElement incremented it, kept so the old
			/// number can be put back if writing or verification fails.
			/// </summary>
			public int OldVersion
			{
				get;
				set;
			}

			public enum ItemStatus
			{
				Pending,
				Current,
				Error
			}

			/// <summary>
			/// Returns null only when the item was built with a null CLVim. Otherwise it returns a
			/// new reader bound to that device.
			/// </summary>
			public CLVimElementReader GetElementReader()
			{
				if (Vim != null)
				{
					return new CLVimElementReader(Vim);
				}
				return null;
			}

			/// <summary>
			/// WriteElement and WriteLANSettings_FileTransfer call CreateVimDocument directly on
			/// this result.
			/// </summary>
			public CLVimElementWriter GetElementWriter()
			{
				if (Vim != null)
				{
					return new CLVimElementWriter(Vim);
				}
				return null;
			}

			/// <summary>
			/// Lazily creates and then reuses one transfer per item. All reads, writes and
			/// activations for the item go through the address captured on the first call.
			/// </summary>
			public NorsaVex.Common.VimCom.VimFileTransfer GetFileTransfer()
			{
				if(_Transceiver == null)
				{
					_Transceiver = new NorsaVex.Common.VimCom.VimFileTransfer(VimAddress);
				}
				return _Transceiver;
			}


			/// <summary>
			/// Lazy creation of the shared discovery object. ScanElement and WriteLANSettings both
			/// obtain it here rather than creating their own.
			/// </summary>
			static public DeviceDiscovery GetDeviceDiscovery()
			{
				if (_Discovery == null)
				{
					_Discovery = new DeviceDiscovery();
				}
				return _Discovery;
			}

			public void AcceptAddress()
			{
				Vim.ParameterList[EVimParameterNames.IPAddress].Val = Vim.ParameterList[EVimParameterNames.NewIPAddress].Val;
			}

			/// <summary>
			/// With changing set to true the descriptor carries NewAddress, which is what the
			/// network configuration change sends. The netmask, gateway, equipment id and MAC are
			/// taken from the model's current contents.
			/// </summary>
			public DeviceDescriptor GetDeviceDescriptor(bool changing)
			{
				if(Vim == null)
				{
					return null;
				}

				return new DeviceDescriptor
				{
					IPAddress = changing ? NewAddress : VimAddress,
					Netmask = Vim.ParameterList.Contents(EVimParameterNames.SubnetMask),
					Gateway = Vim.ParameterList.Contents(EVimParameterNames.Gateway),
					EquipmentId = Vim.ParameterList.Contents(EVimParameterNames.EquipmentId),
					MACAddress = Vim.ParameterList.Contents(EVimParameterNames.MACAddress)
				};
			}

		}

		#endregion

        /// <summary>
        /// Tells AddParameterMessage how to treat a parameter whose model and device values differ.
        /// ErrorsOnly ignores differences, DifferencesToo reports them as warnings, and
        /// DifferencesAsErrors reports them as errors.
        /// </summary>
        private enum ErrorListMode
        {
            ErrorsOnly,
            DifferencesToo,
            DifferencesAsErrors
        }

		/// <summary>
		/// Milliseconds ScanElement blocks while discovery responses arrive. Devices answering
		/// later than this are not listed.
		/// </summary>
		private readonly int VIMSCANWAITTIME = 5000; 
		/// <summary>
		/// Milliseconds of blocking wait after activation or a LAN change before the devices are
		/// contacted again.
		/// </summary>
		private readonly int VIMREBOOTWAITTIME = 5000; 

		//---------------------------------------------------------------------
		#region constructor, attributes

		private CLVimConnector()
		{
		}

		/// <summary>
		/// Walks the element tree from the given element, so a plant or resource group yields every
		/// CLVim beneath it. A CLVim yields just itself.
		/// </summary>
		public CLVimConnector(CLElementBase element)
		{
			_Element = element;
			_VimList = new List<VimItem>();
			CollectVims(_Element, _VimList);
			// Captured once, so switching the diagnostics option later does not affect XML dumping
			// for this connector.
			_DumpXmls = CLController.Instance.ShowDiagnostics;



		}


		/// <summary>
		/// Takes only the CLVim entries that sit directly in the list and does not descend into
		/// groups. The element is still used for names in messages and for the type checks in the
		/// LAN writers.
		/// </summary>
		public CLVimConnector(CLElementBase element, List<CLElementBase> elements)
		{
			_Element = element;
			_VimList = new List<VimItem>();
			CollectVims(elements, _VimList);
			_DumpXmls = CLController.Instance.ShowDiagnostics;
		}


	    #endregion



        /// <summary>
        /// Disposed and recreated by PrepareDialogs, so each operation's message list starts empty.
        /// </summary>
        private CLMessageListDialog _ErrorDialog;

        private WaitDialog _WaitDialog;

        /// <summary>
        /// Set by the wait dialog's cancel handler and read through IsOperationCanceled.
        /// </summary>
        private bool _IsCanceled;

        /// <summary>
        /// Nesting counter for the wait dialog. It only ever moves between 0 and 1.
        /// </summary>
        private int _WaitDialogCount;
 
        private NorsaVex.Compass.Plugin.IStatusBarService _StatusBarService;
        
        /// <summary>
        /// Within the operations, dumps happen only for device reads, writes and correction reads.
        /// </summary>
        private bool _DumpXmls;                 // only for Diagnostics, Dump XML stream in /temp
        
        private CLElementBase _Element;

        private List<VimItem> _VimList;

        /// <summary>
        /// Recreated by every ScanElement call and filled from discovery events while the scan
        /// waits.
        /// </summary>
        private List<string> _DiscoveredVims;
        
        /// <summary>
        /// Runs only for a resource group and returns null otherwise. It also returns null when
        /// messages were collected or when nothing answered. Otherwise it returns the distinct
        /// responding IP addresses, sorted.
        /// </summary>
        public List<string> ScanElement()
        {
            if (_Element is CLResourceGroup == false)
                return null;

            _DiscoveredVims = new List<string>();
            PrepareDialogs();
            CLController.Instance.StartUpdate();
            UpdateStatusText(CLTextRepository.Instance.GetText("StatusText.Scan.Start"));

            DeviceDiscovery discovery = VimItem.GetDeviceDiscovery();
            try
            {
                SetCursor(Cursors.WaitCursor);
                // Subscribed before DiscoverDevices so that no response arriving during the fixed
                // sleep is missed.
                discovery.OnDeviceResponse += new EventHandler<DeviceDescriptor>(ScanElement_DiscoveredVim);
                discovery.DiscoverDevices();
                System.Threading.Thread.Sleep(VIMSCANWAITTIME);
            }
            finally
            {
                // Unsubscribing with a new delegate works because delegates compare equal when
                // they have the same target and method.
                discovery.OnDeviceResponse -= new EventHandler<DeviceDescriptor>(ScanElement_DiscoveredVim);
                discovery.StopOperation();
                System.Threading.Thread.Sleep(200);        // wait for endofrun
                UpdateStatusText(String.Empty);
                SetCursor(Cursors.Default);
            }

            // EndUpdate runs here only after a normal return from the try block. It sits outside
            // the finally.
            CLController.Instance.EndUpdate();
       

            if (ErrorListHasMessages())
            {
                ShowErrorList(CLTextRepository.Instance.GetText("ErrorDialog.Title.Scan"));
                return null;
            }
            else if( _DiscoveredVims.Count > 0)
            {
                _DiscoveredVims.Sort();
                return _DiscoveredVims;
            }
            else
                return null;
        }

        /// <summary>
        /// Discovery can report the same device more than once, so duplicates are dropped by
        /// address.
        /// </summary>
        private void ScanElement_DiscoveredVim(object sender, DeviceDescriptor device)
        {
            if (!_DiscoveredVims.Contains(device.IPAddress))
                _DiscoveredVims.Add(device.IPAddress);
        }

        /// <summary>
        /// Reads each device's activated setup into the model. Returns true without doing anything
        /// when no devices were collected. Returns false if any device failed, or if any error or
        /// difference was listed.
        /// </summary>
        public bool ReadElement()
        {
            if (HasVims() == false)
                return true;

            bool result = true;
            PrepareDialogs();
            CLController.Instance.StartUpdate();
            UpdateStatusText(CLTextRepository.Instance.GetText("StatusText.Read.StartUpdate"));

            try
            {
                SetCursor(Cursors.WaitCursor);
                foreach (VimItem item in _VimList)
                {
                    {
                        UpdateStatusText(CLTextRepository.Instance.GetTextFormatString("StatusText.Read.Vim", item.Vim.FullName, item.Vim.IPAddress));
                        item.Status = VimItem.ItemStatus.Current;

                        // Clears markers left by an earlier operation before new device values are
                        // read in.
                        ResetParameterMarkers(item.Vim);

                        // The dump is written before the null check, so a failed read leaves a
                        // dump file containing only the null marker.
                        MemoryStream inputStream = item.GetFileTransfer().GetActivatedSetup();
                        DumpStream(inputStream, item.Vim.FullName + "_read.xml");

                        if (inputStream == null)
                        {
                            AddElementError(item.Vim, CLTextRepository.Instance.GetText("VimConnection.Error.NoConnection"));
                            item.Status = VimItem.ItemStatus.Error;
                            result = false;
                            continue;
                        }

                        CLVimElementReader reader = new CLVimElementReader(item.Vim);
                        reader.ReadVimDocument(inputStream);

                        // A failure here marks the item as an error but does not skip it. The
                        // checks below then stop all further processing of that item.
                        if (AcceptLANSettings(item) == false)
                        {
                            item.Status = VimItem.ItemStatus.Error;
                            result = false;

                        }




                        // First pass, with ErrorsOnly: only real parameter errors are listed,
                        // before any values are transferred.
                        if (item.Status == VimItem.ItemStatus.Current)
                        {
                            foreach (CLParameterBase pb in item.Vim.RecursiveParameters())
                            {
                                if (AddParameterMessage(pb, ErrorListMode.ErrorsOnly) == false)
                                {
                                    item.Status = VimItem.ItemStatus.Error;
                                    result = false;
                                }
                            }
                        }

                        // The values are transferred with true and then checked again, so any
                        // difference left afterwards is listed as a warning.
                        if (item.Status == VimItem.ItemStatus.Current)
                        {
                            foreach (CLParameterBase pb in item.Vim.RecursiveParameters())
                            {
                                pb.TransferOPCValue(true);
                            }

                            foreach (CLParameterBase pb in item.Vim.RecursiveParameters())
                            {
                                if (AddParameterMessage(pb, ErrorListMode.DifferencesToo) == false)
                                {
                                    item.Status = VimItem.ItemStatus.Error;
                                    result = false;
                                }
                            }
                        }
                        // The modified flag is cleared only for a device that passed every check,
                        // so a failed device still shows as changed.
                        if (item.Status == VimItem.ItemStatus.Current)
                        {
                            item.Vim.ClearDeviceModified();
                        }
                    }
                }
            }
            finally
            {
                UpdateStatusText(String.Empty);
                SetCursor(Cursors.Default);
            }

            // Any message, even a single warning, turns the result false and replaces the success
            // box with the message list.
            if (ErrorListHasMessages())
            {
                ShowErrorList(CLTextRepository.Instance.GetText("ErrorDialog.Title.Read"));
                result = false;
            }
            else
                ShowInfoMessageBox(CLTextRepository.Instance.GetTextFormatString("OPCConnection.ReadSuccess", _Element.FullName));

            CLController.Instance.EndUpdate();
            return result;
        }

        

		/// <summary>
		/// Like ReadElement, but differences are listed before any transfer. The transfer uses
		/// false, and the modified flag is left alone.
		/// </summary>
		public bool CompareElement()
		{
			if (HasVims() == false)
				return true;

			bool result = true;
			PrepareDialogs();
			CLController.Instance.StartUpdate();
			UpdateStatusText(CLTextRepository.Instance.GetText("StatusText.Compare.Start"));

			try
			{
				SetCursor(Cursors.WaitCursor);
				foreach (VimItem item in _VimList)
				{
					{
						UpdateStatusText(CLTextRepository.Instance.GetTextFormatString("StatusText.Compare.Vim", item.Vim.FullName, item.Vim.IPAddress));
						item.Status = VimItem.ItemStatus.Current;

						ResetParameterMarkers(item.Vim);

						MemoryStream inputStream = item.GetFileTransfer().GetActivatedSetup();
						DumpStream(inputStream, item.Vim.FullName + "_read.xml");

						if (inputStream == null)
						{
							AddElementError(item.Vim, CLTextRepository.Instance.GetText("VimConnection.Error.NoConnection"));
							item.Status = VimItem.ItemStatus.Error;
                            result = false;
							continue;
						}

						CLVimElementReader reader = new CLVimElementReader(item.Vim);
						reader.ReadVimDocument(inputStream);

						if (AcceptLANSettings(item) == false)
						{
							item.Status = VimItem.ItemStatus.Error; 
							result = false;

						}

						// DifferencesToo here means every parameter that differs from the device
						// turns the result false and is listed as a warning.
						if (item.Status == VimItem.ItemStatus.Current)
						{
							foreach (CLParameterBase pb in item.Vim.RecursiveParameters())
							{
								if (AddParameterMessage(pb, ErrorListMode.DifferencesToo) == false)
								{
									item.Status = VimItem.ItemStatus.Error;
									result = false;
								}
							}
						}

						// Runs only when the device matched the model completely.
						if (item.Status == VimItem.ItemStatus.Current)
						{
							foreach (CLParameterBase pb in item.Vim.RecursiveParameters())
							{
								pb.TransferOPCValue(false);
							}
						}
					}
				}
			}
			finally
			{
				UpdateStatusText(String.Empty);
				SetCursor(Cursors.Default);
			}

            // This decides on result alone rather than on the message count, unlike ReadElement.
            // ShowErrorList itself does nothing when the list is empty.
            if (result)
				ShowInfoMessageBox(CLTextRepository.Instance.GetTextFormatString("Difference.NoDifference.Text", _Element.FullName));
			else
			{
				ShowErrorList(CLTextRepository.Instance.GetText("ErrorDialog.Title.Compare"));
                result = false;
			}

			CLController.Instance.EndUpdate();
			return result;
		}



		/// <summary>
		/// Runs in phases. First every device is read and marked Pending if it has values to send.
		/// The user confirms the pending devices. Each pending device then receives the new setup
		/// and is checked against the correction read. All pending devices are activated, and after
		/// one wait each is re-read with differences counted as errors.
		/// </summary>
		public bool WriteElement()
		{
			
			if (HasVims() == false)
			{
				return true;
			}





			PrepareDialogs();
			CLController.Instance.StartUpdate();
            UpdateStatusText(CLTextRepository.Instance.GetText("StatusText.Write.StartUpdate"));
			bool result = true;
			bool noUpdateNeeded = true;
			
			 
			try
			{
				SetCursor(Cursors.WaitCursor);
				// Shared across all phases and overwritten by each read, write or re-read.
				MemoryStream inputStream = null;
				foreach (VimItem item in _VimList)
				{
					item.Status = VimItem.ItemStatus.Current;

					UpdateStatusText(CLTextRepository.Instance.GetTextFormatString("StatusText.Write.Vim", item.Vim.FullName, item.VimAddress));

					// Lets the UI process pending messages, such as the status text update, before
					// the blocking network call.
					Application.DoEvents();
					// Reset Markers 
					ResetParameterMarkers(item.Vim);

					inputStream = item.GetFileTransfer().GetActivatedSetup();
					DumpStream(inputStream, item.Vim.FullName + "_read.xml");

					if (inputStream == null)
					{
						AddElementError(item.Vim, CLTextRepository.Instance.GetText("VimConnection.Error.NoConnection"));
						item.Status = VimItem.ItemStatus.Error;
						result = false;
						continue;
					}

					CLVimElementReader reader = new CLVimElementReader(item.Vim);
					reader.ReadVimDocument(inputStream);

					if (AcceptLANSettings(item) == false)
					{
						item.Status = VimItem.ItemStatus.Error; 
						result = false;
					}

					// One parameter that is either INVALID_TO_SEND or CONNECTED is enough to mark
					// the device Pending, so the scan stops at the first one.
					if (item.Status == VimItem.ItemStatus.Current)
					{
						foreach (CLParameterBase pb in item.Vim.RecursiveParameters())
						{
							if (pb.ErrorCode == EParameterErrors.INVALID_TO_SEND || pb.ErrorCode == EParameterErrors.CONNECTED)
							{
								item.Status = VimItem.ItemStatus.Pending;
                                noUpdateNeeded = false;
								break;
							}
						}
						// This block is entered while the status is Current, so the transfer runs
						// for both clean and Pending items.
						foreach (CLParameterBase pb in item.Vim.RecursiveParameters())
						{
							pb.TransferOPCValue(false);
						}
					}
					if (item.Status == VimItem.ItemStatus.Current)
					{
						item.Vim.ClearDeviceModified();
					}
				}//for

				UpdateStatusText(String.Empty);
 

				SetCursor(Cursors.Default);
				// A failure while reading any device skips the confirmation, the write and the
				// activation for all devices. The error list is then shown with the no-activation
				// note.
				if (result)
				{
					// No device needs an update, so EndUpdate is called before the early return,
					// which bypasses the ending of the method.
					if (noUpdateNeeded)
					{
						CLController.Instance.EndUpdate();
						ShowInfoMessageBox(CLTextRepository.Instance.GetTextFormatString("OPCConnection.Write.NoUpdateNeeded", _Element.FullName));						
						return true;
					}
					
						string invalid = string.Empty;
						


						// Collects the names of Pending devices, one per line, for the
						// confirmation text.
						foreach (VimItem item in _VimList)
						{
							if (item.Status == VimItem.ItemStatus.Pending)
							{
								invalid += item.Vim.FullName + "\n";
							}

							

						}

						if (invalid.Length > 0)
						{
							
							// Answering No ends the operation with true and sends nothing. Devices
							// already read stay in their read state.
							if (System.Windows.Forms.MessageBox.Show(String.Format(CLTextRepository.Instance.GetText("Message.WriteDevice.Warning"), invalid), CLTextRepository.Instance.GetText("MessageBox.Warning.Title"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1) == DialogResult.No)
							{
								CLController.Instance.EndUpdate();
								return true;
							}
						}

					
				}

							

				if (result)
				{
					SetCursor(Cursors.WaitCursor);
					foreach (VimItem item in _VimList)
					{
						if(item.Status == VimItem.ItemStatus.Pending)
						{
							UpdateStatusText(CLTextRepository.Instance.GetTextFormatString("StatusText.Write.Vim", item.Vim.FullName, item.VimAddress));
							Application.DoEvents();
							// fix I value
							CLParameterBase parameterI = item.Vim.ParameterList[EVimParameterNames.Version];
							if (parameterI != null)
							{
								item.OldVersion = parameterI.I;
								parameterI.I++;
							}
                            // Reset markers mentioned below
							ResetParameterMarkers(item.Vim);
							MemoryStream outputStream = item.GetElementWriter().CreateVimDocument();
							if (outputStream == null)
							{
								AddElementError(item.Vim, CLTextRepository.Instance.GetText("VimConnection.Error.WriteXml"));
								item.Status = VimItem.ItemStatus.Error; 
								result = false;
								continue;
							}

							DumpStream(outputStream, item.Vim.FullName + "_write.xml");

							// Write and Correction Read
							inputStream = item.GetFileTransfer().WriteSetup(outputStream);
							if (inputStream == null)
							{
								AddElementError(item.Vim, CLTextRepository.Instance.GetText("VimConnection.Error.NoConnection"));
								item.Status = VimItem.ItemStatus.Error;
								result = false;
								continue;
							}
							DumpStream(inputStream, item.Vim.FullName + "_corr.xml");

							CLVimElementReader reader = new CLVimElementReader(item.Vim);
							reader.ReadVimDocument(inputStream);

							foreach (CLParameterBase pb in item.Vim.RecursiveParameters())
							{
								if (AddParameterMessage(pb, ErrorListMode.DifferencesToo) == false)
								{
									item.Status = VimItem.ItemStatus.Error; 
									result = false;
								}
							}
						}
					}
				}

				// Activation starts only if every write and correction read succeeded. Each
				// pending device is told to begin activating, and there is one shared wait
				// afterwards.
				if (result)
				{
					foreach (VimItem item in _VimList)
					{
						if (item.Status == VimItem.ItemStatus.Pending)
						{
							UpdateStatusText(CLTextRepository.Instance.GetTextFormatString("StatusText.Activate.Vim", item.Vim.FullName, item.VimAddress));
							Application.DoEvents();
							item.GetFileTransfer().BeginActivateSetup();
						}
					}

					// One fixed wait for all devices, whatever their number.
					System.Threading.Thread.Sleep(VIMREBOOTWAITTIME);


				}
				if (result)
				{
					foreach (VimItem item in _VimList)
					{
						if (item.Status == VimItem.ItemStatus.Pending)
						{

							// The setup is read back after activation to confirm that the device
							// is now running what was written.
							inputStream = item.GetFileTransfer().GetActivatedSetup();
							if (inputStream == null)
							{
								AddElementError(item.Vim, CLTextRepository.Instance.GetText("VimConnection.Error.NoConnection"));
								item.Status = VimItem.ItemStatus.Error;
								result = false;
								CLParameterBase parameterI = item.Vim.ParameterList[EVimParameterNames.Version];
								// Restores the old number only when it was above zero, so a device
								// whose version started at 0 keeps the incremented value.
								if (parameterI != null && item.OldVersion > 0)
								{
									parameterI.I = item.OldVersion;
								}
								continue;
							}

							DumpStream(inputStream, item.Vim.FullName + "_comp.xml");
							CLVimElementReader reader = new CLVimElementReader(item.Vim);
							reader.ReadVimDocument(inputStream);




							foreach (CLParameterBase pb in item.Vim.RecursiveParameters())
							{
								// Any remaining difference after activation counts as an error and
								// makes the whole write fail.
								if (AddParameterMessage(pb, ErrorListMode.DifferencesAsErrors) == false)
								{
									item.Status = VimItem.ItemStatus.Error; 
									result = false;
								}
							}



							if (item.Status == VimItem.ItemStatus.Error)
							{
								CLParameterBase parameterI = item.Vim.ParameterList[EVimParameterNames.Version];
								if (parameterI != null && item.OldVersion > 0)
								{
									parameterI.I = item.OldVersion;
								}
							}
							if (item.Status != VimItem.ItemStatus.Error)
							{
								item.Vim.ClearDeviceModified();
							}


						}
					}
				}







				
			}
			finally
			{
				UpdateStatusText(String.Empty);
				SetCursor(Cursors.Default);
			}

			// Passing true appends the no-activation note to the summary shown in the message
			// list.
			if (!result)
            {
				
                ShowErrorList(CLTextRepository.Instance.GetText("ErrorDialog.Title.Write"), true);
            }
			else
				ShowInfoMessageBox(CLTextRepository.Instance.GetTextFormatString("OPCConnection.WriteSuccess", _Element.FullName));
			
			
			
			
			CLController.Instance.EndUpdate();
			return result;
		}

        /// <summary>
        /// Sends the new network configuration through device discovery. This runs only when the
        /// connector was built for a CLVim and the user confirms the warning. The model's addresses
        /// are switched to the new ones only if every device was sent its change.
        /// </summary>
        public bool WriteLANSettings()
		{
			if (_Element is CLVim == false)
			{
				return true;
			}
			if (System.Windows.Forms.MessageBox.Show(CLController.Instance.WindowService.ApplicationWindow, CLTextRepository.Instance.GetText("OPCConnection.WriteLANSettings.WarnWrite"), CLTextRepository.Instance.GetText("MessageBox.Warning.Title"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
			{
				return true;
			}

			PrepareDialogs();
			CLController.Instance.StartUpdate();
			UpdateStatusText(CLTextRepository.Instance.GetText("StatusText.Write.StartUpdate"));
			bool result = true;
			try
			{
				SetCursor(Cursors.WaitCursor);
				foreach (VimItem item in _VimList)
				{
					// Stays Pending if the descriptor cannot be built, so AcceptAddress below
					// skips that device.
					item.Status = VimItem.ItemStatus.Pending;
					UpdateStatusText(CLTextRepository.Instance.GetTextFormatString("StatusText.Write.Vim", item.Vim.FullName, item.VimAddress));

					// Reset Markers 
					ResetParameterMarkers(item.Vim);

					// The descriptor is built with true, so it carries NewAddress.
					DeviceDescriptor device = item.GetDeviceDescriptor(true);
					if (device == null)
					{
						AddElementError(item.Vim, CLTextRepository.Instance.GetText("VimConnection.Error.WriteXml"));
						result = false;
                        continue;
					}
					List<DeviceDescriptor> list = new List<DeviceDescriptor>();
					list.Add(device);

                    DeviceDiscovery discovery = VimItem.GetDeviceDiscovery();
					// Each device is sent its change on its own, and the shared discovery is
					// stopped after every call.
					discovery.ChangeNetworkConfiguration(list);
					discovery.StopOperation();

                    item.Status = VimItem.ItemStatus.Current;
				}
                // Nothing reads the devices back here. Success means only that every change was
                // sent, and after the wait the model simply adopts the new addresses.
                if (result == true)
                {
                    System.Threading.Thread.Sleep(VIMREBOOTWAITTIME);
                    foreach (VimItem item in _VimList)
                    {
                        if (item.Status == VimItem.ItemStatus.Current)
                        {
                            item.AcceptAddress();
                        }
                    }
                }
			}
			finally
			{
				UpdateStatusText(String.Empty);
				SetCursor(Cursors.Default);
			}

			if (!result)
            {
				ShowErrorList(CLTextRepository.Instance.GetText("ErrorDialog.Title.Write"), true);
            }
            else
                ShowInfoMessageBox(CLTextRepository.Instance.GetTextFormatString("OPCConnection.WriteSuccess", _Element.FullName));
			
			CLController.Instance.EndUpdate();
			return result;
		}





		/// <summary>
		/// Changes LAN settings by writing the whole setup document through file transfer, then
		/// activating it. Afterwards each device is re-read at its new address, falling back to the
		/// old one to tell the user whether the device vanished or kept its old address.
		/// </summary>
		public bool WriteLANSettings_FileTransfer()
		{
			if (_Element is CLVim == false)
			{
				return true;
			}
			if (System.Windows.Forms.MessageBox.Show(CLController.Instance.WindowService.ApplicationWindow, CLTextRepository.Instance.GetText("OPCConnection.WriteLANSettings.WarnWrite"), CLTextRepository.Instance.GetText("MessageBox.Warning.Title"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
			{
				return true;
			}

			PrepareDialogs();
			CLController.Instance.StartUpdate();
			UpdateStatusText(CLTextRepository.Instance.GetText("StatusText.Write.StartUpdate"));
			bool result = true;
			try
			{
				SetCursor(Cursors.WaitCursor);
				MemoryStream inputStream = null;
				foreach (VimItem item in _VimList)
				{
					
					item.Status = VimItem.ItemStatus.Current;
					
					UpdateStatusText(CLTextRepository.Instance.GetTextFormatString("StatusText.Write.Vim", item.Vim.FullName, item.VimAddress));

					// Reset Markers 
					ResetParameterMarkers(item.Vim);
					
					// The document is built from the model, including the NewIPAddress value the
					// device should take on.
					MemoryStream outputStream = item.GetElementWriter().CreateVimDocument();
					if (outputStream == null)
					{
						AddElementError(item.Vim, CLTextRepository.Instance.GetText("VimConnection.Error.WriteXml"));
						item.Status = VimItem.ItemStatus.Error;
						// This skip sets the result to false, so no device is activated.
						result = false;
						continue;
					}
					DumpStream(outputStream, item.Vim.FullName + "_write.xml");

					// Write and Correction Read
					inputStream = item.GetFileTransfer().WriteSetup(outputStream);
					if (inputStream == null)
					{
						AddElementError(item.Vim, CLTextRepository.Instance.GetText("VimConnection.Error.NoConnection"));
						item.Status = VimItem.ItemStatus.Error; 
						result = false;
						continue;
					}
					DumpStream(inputStream, item.Vim.FullName + "_corr.xml");

					CLVimElementReader reader = new CLVimElementReader(item.Vim);
					reader.ReadVimDocument(inputStream);

					foreach (CLParameterBase pb in item.Vim.RecursiveParameters())
					{
						if (AddParameterMessage(pb, ErrorListMode.DifferencesToo) == false)
						{
							item.Status = VimItem.ItemStatus.Error; 
							result = false;
						}
					}
				}
				

				// Only items still Current are activated, but by this point result is true only if
				// every item passed.
				if (result)
				{
					foreach (VimItem item in _VimList)
					{
						if (item.Status == VimItem.ItemStatus.Current)
						{
							UpdateStatusText(CLTextRepository.Instance.GetTextFormatString("StatusText.Activate.Vim", item.Vim.FullName, item.VimAddress));
							item.GetFileTransfer().BeginActivateSetup();
						}
					}
					/* Change IP address */

					System.Threading.Thread.Sleep(VIMREBOOTWAITTIME);


				}
				if (result)
				{
					foreach (VimItem item in _VimList)
					{
						if (item.Status == VimItem.ItemStatus.Current)
						{
							// The cached transfer is still bound to the old address, so a fresh
							// transfer is opened to the new address.
							if (item.VimAddress != item.NewAddress)
							{
								inputStream = new NorsaVex.Common.VimCom.VimFileTransfer(item.NewAddress).GetActivatedSetup();
							
								// No answer at the new address, so the old address is tried to
								// tell a vanished device from one that did not switch.
								if (inputStream == null)
								{
									// Check Vim with old IP
									inputStream = new NorsaVex.Common.VimCom.VimFileTransfer(item.VimAddress).GetActivatedSetup();

									if (inputStream == null)
									{
										// These branches set only the item status. The check at
										// the end of the loop turns that into a false result.
										item.Status = VimItem.ItemStatus.Error; 
										AddElementError(item.Vim, CLTextRepository.Instance.GetText("VimConnection.Error.DeviceDisappeared"));
									}
									else
									{
										item.Status = VimItem.ItemStatus.Error; 
										AddElementError(item.Vim, CLTextRepository.Instance.GetText("VimConnection.Error.DeviceHasOldAddress"));
									}
								}
								else
								{
									DumpStream(inputStream, item.Vim.FullName + "_read.xml");

									CLVimElementReader reader = new CLVimElementReader(item.Vim);
									reader.ReadVimDocument(inputStream);

									foreach (CLParameterBase pb in item.Vim.RecursiveParameters())
									{
										if (AddParameterMessage(pb, ErrorListMode.DifferencesToo) == false)
										{
											item.Status = VimItem.ItemStatus.Error; 
											result = false;
										}
									}
									if (item.Status == VimItem.ItemStatus.Current)
									{
										// The header values are taken over and the model's current
										// address is switched to the one the device now answers
										// on.
										AcceptLANSettings(item);
										item.AcceptAddress();
									}
								}
							}
							else
							{
								// The address is unchanged, but a fresh transfer is still used
								// rather than the item's cached one.
								inputStream = new NorsaVex.Common.VimCom.VimFileTransfer(item.VimAddress).GetActivatedSetup();
								if (inputStream == null)
								{
									item.Status = VimItem.ItemStatus.Error; 
									AddElementError(item.Vim, CLTextRepository.Instance.GetText("VimConnection.Error.DeviceDisappeared"));
								}
								else
								{
									DumpStream(inputStream, item.Vim.FullName + "_read.xml");

									CLVimElementReader reader = new CLVimElementReader(item.Vim);
									reader.ReadVimDocument(inputStream);

									foreach (CLParameterBase pb in item.Vim.RecursiveParameters())
									{
										if (AddParameterMessage(pb, ErrorListMode.DifferencesToo) == false)
										{
											item.Status = VimItem.ItemStatus.Error; 
											result = false;
										}
									}
									if (item.Status == VimItem.ItemStatus.Current)
									{
										AcceptLANSettings(item);
									}
								}
							}
							// Makes any item not left Current fail the whole operation, including
							// the not-found cases above that did not set result themselves.
							if (item.Status != VimItem.ItemStatus.Current)
							{
								result = false;
							}
						}
					}
				}







				
			}
			finally
			{
				UpdateStatusText(String.Empty);
				SetCursor(Cursors.Default);
			}

			if (!result)
            {
				
                ShowErrorList(CLTextRepository.Instance.GetText("ErrorDialog.Title.Write"), true);
            }
			else
				ShowInfoMessageBox(CLTextRepository.Instance.GetTextFormatString("OPCConnection.WriteSuccess", _Element.FullName));
			
			CLController.Instance.EndUpdate();
			return result;
		}


		/// <summary>
		/// Uses &amp;= so every header parameter is transferred and checked even after one fails,
		/// and all their messages are listed.
		/// </summary>
		private bool AcceptLANSettings(VimItem item)
		{
			bool result = true;
			CLParameterBase parameter = null;
			foreach(EVimParameterNames name in HeaderParameters)
			{
				parameter = item.Vim.ParameterList[name];
				if(parameter != null)
				{
					parameter.TransferOPCValue(true);
					result &= AddParameterMessage(parameter, ErrorListMode.DifferencesToo);
				}
			}
			return result;
		}



        #region local member functions
		
		/// <summary>
		/// Recursion stops at a CLVim and descends only into plants and resource groups, so devices
		/// under other element types are not collected. It returns whether any device was found,
		/// though the constructors ignore this.
		/// </summary>
		private bool CollectVims(CLElementBase elem, List<VimItem> list)
		{
			bool result = false;
			if (elem is CLVim)
			{
				list.Add(new VimItem(elem as CLVim));
				result = true;
			}
			else
			{
				if (elem is CLPlant || elem is CLResourceGroup)
				{
					foreach (CLElementBase e in elem.ElementList)
						result |= CollectVims(e, list);
				}
			}
			return result;
		}

		/// <summary>
		/// Flat variant: only the list's own entries are checked, with no descent.
		/// </summary>
		private bool CollectVims(List<CLElementBase> elems, List<VimItem> list)
		{
			bool result = false;
			foreach (CLElementBase elem in elems)
			{
                if (elem is CLVim)
                {
                    list.Add(new VimItem(elem as CLVim));
                    result = true;
                }
			}
			return result;
		}

		private bool HasVims()
		{
			return (_VimList.Count() > 0);
		}

		/// <summary>
		/// Writes to the directory named by the Temp environment variable, replacing any file of
		/// the same name. MemoryStream.WriteTo copies the whole buffer whatever the stream's
		/// Position is.
		/// </summary>
		private void DumpStream(MemoryStream stream, string filename)
		{
			
			if (_DumpXmls)
			{
				FileStream fileStream = new FileStream(Path.Combine(System.Environment.GetEnvironmentVariable("Temp"), filename), FileMode.Create, FileAccess.Write, FileShare.None);
				using (fileStream)
				{
					// A failed transfer is recorded as the text null marker, so the dump still
					// shows that the step happened.
					if (stream == null)
					{
						StreamWriter writer = new StreamWriter(fileStream);
						writer.Write("<null>");
						writer.Flush();
						return;
					}
					stream.WriteTo(fileStream);
				}
			}
		}

		/// <summary>
		/// Calls TransferOPCValue(false) on CONNECTED parameters and on those whose error code lies
		/// strictly between the named enum members. This depends on the numeric order of
		/// EParameterErrors.
		/// </summary>
		private void ResetParameterMarkers(CLElementBase elem)
		{
			ArrayList parameters = elem.RecursiveParameters();
			for (int i = 0; i < parameters.Count; i++)
			{
				CLParameterBase pb = parameters[i] as CLParameterBase;
				if (pb != null)
				{
					if (pb.ErrorCode == EParameterErrors.CONNECTED 
						|| (pb.ErrorCode > EParameterErrors.INVALID_ITEM && pb.ErrorCode < EParameterErrors.INVALID_UNIT) 
						|| (pb.ErrorCode > EParameterErrors.INVALID_RANGE && pb.ErrorCode < EParameterErrors.INVALID_UNIT))
					{
						pb.TransferOPCValue(false);
					}
				}
			}
		}

		#endregion


        #region Dialogs

		/// <summary>
		/// Must run before anything is added to the list, because the add methods drop messages
		/// when no dialog exists. The status bar service is looked up once, while the wait dialog
		/// is kept and only its state is reset.
		/// </summary>
		private void PrepareDialogs()
		{
			if (_StatusBarService == null)
			{
                _StatusBarService = CLControllerPlugin.Instance.StatusBarService;
			}
			if (_ErrorDialog != null)
			{
				_ErrorDialog.Dispose();
			}
			_ErrorDialog = new CLMessageListDialog();
			_ErrorDialog.Owner = CLController.Instance.WindowService.ApplicationWindow as Form;
			if (_WaitDialog == null)
			{
				_WaitDialog = new WaitDialog();
			}
			_WaitDialog.CanCancel = true;
			_WaitDialogCount = 0;
			_IsCanceled = false;
		}

		/// <summary>
		/// Always returns false, so a caller can use the call itself as a failure value. When no
		/// dialog has been prepared, the message is dropped.
		/// </summary>
		private bool AddElementError(CLElementBase element, Enum message)
		{
			if (_ErrorDialog == null)
				return false;

			_ErrorDialog.AddElementError(element, message);
			return false;
		}

		private bool AddElementError(CLElementBase element, string message)
		{
			if (_ErrorDialog == null)
				return false;

			_ErrorDialog.AddElementError(element, message);
			return false;



		}


		/// <summary>
		/// Returns true for LOCKED_OFF and for NONE. Any other code apart from CONNECTED is listed
		/// as an error and returns false. A CONNECTED parameter is checked for differences only
		/// outside ErrorsOnly, and only its first non-null difference is listed before returning
		/// false.
		/// </summary>
		private bool AddParameterMessage(CLParameterBase pb, ErrorListMode mode)
		{
			if (pb.ErrorCode == EParameterErrors.LOCKED_OFF)			// not an error because parameter is 'READ ONLY'
				return true;

			if (pb.ErrorCode != EParameterErrors.NONE && pb.ErrorCode != EParameterErrors.CONNECTED)
			{
				_ErrorDialog.AddMessage(pb, new XLMessage(XTMessageType.Error, CLTextRepository.Instance.GetEnumText(pb.ErrorCode)));
				return false;
			}
			if (mode != ErrorListMode.ErrorsOnly && pb.ErrorCode == EParameterErrors.CONNECTED )
			{
				foreach (ComparisonResult item in pb.GetOpcDifferences())
				{
					if (item != null)
					{
						if (mode == ErrorListMode.DifferencesAsErrors)
						{
							_ErrorDialog.AddMessage(pb, new XLMessage(XTMessageType.Error, item.Message.MessageString));
						}
						else
							_ErrorDialog.AddMessage(pb, new XLMessage(XTMessageType.Warning, item.Message.MessageString));
                         return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// True even when the list holds only warnings.
		/// </summary>
		private bool ErrorListHasMessages()
		{
			return (_ErrorDialog != null && _ErrorDialog.ListCount > 0);
		}

		/// <summary>
		/// Picks the summary text by counting. If every entry is an error, it uses the errors text;
		/// if errors and warnings are mixed, the combined text; if there are only warnings, the
		/// difference text with a warning icon. For example, a ListCount of 3 with an ErrorCount of
		/// 1 uses the combined text.
		/// </summary>
		private void ShowErrorList(string caption, bool discarded = false)
		{
            if (_ErrorDialog == null || _ErrorDialog.ListCount == 0)
			{
                return;
			}
			string msg;
            if (_ErrorDialog.ErrorCount > 0)
			{
                if (_ErrorDialog.ListCount == _ErrorDialog.ErrorCount)
                {
                    msg = CLTextRepository.Instance.GetTextFormatString("ErrorDialog.Msg.ErrorsOccured", _ErrorDialog.ListCount, _Element.FullName);
                }
                else
					msg = CLTextRepository.Instance.GetTextFormatString("ErrorDialog.Msg.ErrorsOrDifferences", _ErrorDialog.ListCount, _Element.FullName);

				if (discarded)
				{
					msg = msg +  " " +
						CLTextRepository.Instance.GetText("ErrorDialog.Msg.NoActivation");
				}
				_ErrorDialog.Show(caption, msg, DialogButtons.YesNo, MessageBoxIcon.Error);
			}
				


            else
			{
                msg = CLTextRepository.Instance.GetTextFormatString("Difference.Diff.Text", _ErrorDialog.ListCount, _Element.FullName);
				if (discarded)
				{
					msg = msg +  " " +
						CLTextRepository.Instance.GetText("ErrorDialog.Msg.NoActivation");
				}
				_ErrorDialog.Show(caption, msg, DialogButtons.YesNo, MessageBoxIcon.Warning);
			}
				
		}

		/// <summary>
		/// Shows the dialog only when the counter is at zero, so nested calls do nothing.
		/// ShowDialog blocks until the dialog closes, and failures are passed to the debug handler
		/// rather than thrown.
		/// </summary>
		private void ShowWaitDialog()
		{
			if (_WaitDialog == null)
			{
                _WaitDialog = new WaitDialog();
			}
			_IsCanceled = false;
			try
			{
				if (_WaitDialogCount == 0)
				{
					_WaitDialogCount++;
					SetCursor(Cursors.WaitCursor);
					// handle the async cancel set by user
                    _WaitDialog.CancelRequired += new EventHandler(WaitDialog_CancelRequested);
                    _WaitDialog.ResetOperationCompleted();
					_WaitDialog.ShowDialog(CLController.Instance.WindowService.ApplicationWindow);
				}
			}
			catch (Exception e)
			{
                NorsaVex.Compass.ErrorHandler.GetInstance().Debug("ShowWaitDialog", e);
			}
		}

		/// <summary>
		/// With force set, the counter is set to 1 so the single decrement reaches zero and the
		/// dialog is closed whatever the nesting.
		/// </summary>
		private void HideWaitDialog(bool force)
		{
			if (_WaitDialogCount < 1)
			{
				return;
			}
			if (force)
			{
				_WaitDialogCount = 1;
			}
			_WaitDialogCount--;
			if (_WaitDialogCount == 0)
			{
				if (_WaitDialog != null)
				{
                    _WaitDialog.CancelRequired -= new EventHandler(WaitDialog_CancelRequested);
                    _WaitDialog.OperationCompleted();
					SetCursor(Cursors.Default);
				}
			}
		}

		private void UpdateWaitDialog(string strMessage)
		{
			if (_WaitDialog != null)
			{
				_WaitDialog.StateText = strMessage;
			}
		}

		#endregion

		#region Wait Dialog cancel handling

		/// <summary>
		/// A cancel request closes the wait dialog immediately and clears the status text.
		/// </summary>
		private void WaitDialog_CancelRequested(object sender, System.EventArgs e)
		{
			_IsCanceled = true;
            UpdateStatusText(string.Empty);
            HideWaitDialog(true);
		}

		private bool OnAskForCancel(object sender)
		{
			return IsOperationCanceled;
		}

		/// <summary>
		/// Counts as cancelled only once the flag is set and the dialog is no longer visible.
		/// </summary>
		private bool IsOperationCanceled
		{
			get
			{
				return _WaitDialog != null && !_WaitDialog.Visible && _IsCanceled;
			}
		}

		private void OnMessageChanged(object sender, string message)
		{
			if (_WaitDialog != null)
			{
				UpdateWaitDialog(message);
			}
		}
		#endregion


		// Helper functions

		private void SetCursor(Cursor cursor)
		{
			// The cursor is set on the application window through GlobalDelegates.InvokeCall.
			GlobalDelegates.InvokeCall(() =>
				{
                    CLController.Instance.WindowService.ApplicationWindow.Cursor = cursor;
				});
		}

        private void UpdateStatusText(string strMessage)
        {
            if (_StatusBarService != null)
            {
                _StatusBarService.ShowText(strMessage);
            }
        }

		private void ShowErrorMessageBox(string message)
		{
			GlobalDelegates.InvokeCall(() =>
				MessageBox.Show(CLController.Instance.WindowService.ApplicationWindow, message, CLTextRepository.Instance.GetText("MessageBox.Error.Title"), MessageBoxButtons.OK, MessageBoxIcon.Error));
		}

		private void ShowWarningMessageBox(string message)
		{
			GlobalDelegates.InvokeCall(() =>
				MessageBox.Show(CLController.Instance.WindowService.ApplicationWindow, message, CLTextRepository.Instance.GetText("MessageBox.Warning.Title"), MessageBoxButtons.OK, MessageBoxIcon.Warning));
		}

		private void ShowInfoMessageBox(string message)
		{
			GlobalDelegates.InvokeCall(() =>
				MessageBox.Show(CLController.Instance.WindowService.ApplicationWindow, message, CLTextRepository.Instance.GetText("MessageBox.Information.Title"), MessageBoxButtons.OK, MessageBoxIcon.Information));
		}

        /// <summary>
        /// Uses a character-by-character comparison under the invariant culture and returns the
        /// first matching item, or null when no item matches.
        /// </summary>
        private VimItem FindVimByAddress(List<VimItem> list, string ipAddress)
        {
            foreach (VimItem item in list)
            {
                if (String.Compare(ipAddress, item.VimAddress, StringComparison.InvariantCulture) == 0)
                {
                    return item;
                }
            }
            return null;
        }

		/// <summary>
		/// Copies through the S property rather than Val, unlike AcceptAddress. It does nothing
		/// unless both parameters exist.
		/// </summary>
		private void AcceptIPAddress(VimItem item)
		{
			CLParameterBase ipParameter = item.Vim.ParameterList[EVimParameterNames.IPAddress];
			CLParameterBase newIpParameter = item.Vim.ParameterList[EVimParameterNames.NewIPAddress];
			if (ipParameter != null && newIpParameter != null)
			{
				ipParameter.S = newIpParameter.S;
			}
		}

		
	}
}
