/*
 * Models one SMM module of a setup. It links Modbus settings to the owning VC6000's parameters,
 * reads and writes its XML form (including a Modbus layout and a variable load table), checks its
 * configuration in Verify, and decides whether a paste source is compatible. For the application
 * ids that report emExtendedMachineState, it also keeps eight machine states and ten coder inputs,
 * both built lazily from entries in ParameterList. CreateReferences links the Modbus data, syncs
 * the state enable flags and attaches a new machine-state setup; ReleaseReferences undoes this in
 * reverse and drops the state list. The _IsMachineStateUpdating flag is shared across the
 * machine-state code: while it is set, the editing methods return without changing anything.
 */
#region Using directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;

using NorsaVex.Compass.Setup.XmlTransmitter;
using NorsaVex.Compass.Setup.DataModel.Validation;

#endregion

namespace NorsaVex.Compass.Setup.DataModel
{
   /// <summary>
   /// The class is both a module and an IVerifiable. Verify combines the base messages with its own
   /// load, Modbus and trigger checks. The XML node name given here matches what GetXmlName
   /// returns, which SaveToXml uses for the element it appends.
   /// </summary>
   [CLXmlNodeName("SMM")]
   public class CLSMM : CLModule, IVerifiable
   {
      /// <summary>
      /// Created once in Initialize and never reassigned, so it lives as long as the module.
      /// CreateModbusConnection fills its RS232/RS485 links from the owner and
      /// ReleaseModbusConnection clears them; its layout, registers and HasChanged survive a
      /// release.
      /// </summary>
      private CLModbusData _ModbusData;
      /// <summary>
      /// Each entry is an ArrayList of int counts, one row of allowed loads per SMMLoadTypes
      /// column. ReadFromXmlClass replaces it only when parsing yields at least one row.
      /// VerifySMLoad reads it and treats null as having no allowed row, so with the load-table
      /// flag on, a null table always gives an overload message.
      /// </summary>
      public ArrayList SMMLoadTable;

      /// <summary>
      /// Initialize runs in the constructor, so every instance has a Modbus data object and its
      /// layout-changed handler from the start. If Owner is not yet a CLVC6000 at this point, the
      /// Modbus links stay unset until CreateReferences calls CreateModbusConnection again.
      /// </summary>
      public CLSMM()
      {
         Initialize();
      }

      private void Initialize()
      {
         _ModbusData = new CLModbusData();
         // Through this handler, any false-to-true change of HasChanged sets ActiveState to false,
         // which makes AlarmStatus report Offline.
         _ModbusData.ModbusLayoutHasChanged += _ModbusData_ModbusLayoutHasChanged;
         CreateModbusConnection();
      }

      public CLModbusData ModbusData
      {
         get { return _ModbusData; }
      }

      private void _ModbusData_ModbusLayoutHasChanged(object sender, EventArgs e)
      {
         ActiveState = false;
      }

      /// <summary>
      /// Copies references, not values, to the owner's Modbus format parameters and to the two
      /// slave-address parameters of this module's slot. For example, Index 2 picks Slot3RS232 and
      /// Slot3RS485. Each lookup uses an as-cast, so a parameter of another type leaves that link
      /// null. When Owner is not a CLVC6000 nothing changes, so links set earlier stay in place.
      /// </summary>
      protected void CreateModbusConnection()
      {
         if (_ModbusData == null)
            return;

         if (Owner is CLVC6000)
         {
            CLElementBase vc = Owner as CLElementBase;
            _ModbusData.RS232Format = vc.ParameterList[EVC6000ParameterNames.ModbusRS232] as CLLookupParameter;
            _ModbusData.RS485Format = vc.ParameterList[EVC6000ParameterNames.ModbusRS485] as CLLookupParameter;
            // Only slots 0 to 3 map to slave-address parameters; any other index leaves the
            // addresses unset.
            switch (Index)
            {
               case 0:
                  _ModbusData.RS232SlaveAddress = vc.ParameterList[EVC6000ParameterNames.Slot1RS232] as CLIntegerParameter;
                  _ModbusData.RS485SlaveAddress = vc.ParameterList[EVC6000ParameterNames.Slot1RS485] as CLIntegerParameter;
                  break;
               case 1:
                  _ModbusData.RS232SlaveAddress = vc.ParameterList[EVC6000ParameterNames.Slot2RS232] as CLIntegerParameter;
                  _ModbusData.RS485SlaveAddress = vc.ParameterList[EVC6000ParameterNames.Slot2RS485] as CLIntegerParameter;
                  break;
               case 2:
                  _ModbusData.RS232SlaveAddress = vc.ParameterList[EVC6000ParameterNames.Slot3RS232] as CLIntegerParameter;
                  _ModbusData.RS485SlaveAddress = vc.ParameterList[EVC6000ParameterNames.Slot3RS485] as CLIntegerParameter;
                  break;
               case 3:
                  _ModbusData.RS232SlaveAddress = vc.ParameterList[EVC6000ParameterNames.Slot4RS232] as CLIntegerParameter;
                  _ModbusData.RS485SlaveAddress = vc.ParameterList[EVC6000ParameterNames.Slot4RS485] as CLIntegerParameter;
                  break;
            }
         }
      }

      /// <summary>
      /// Clears only the four links set by CreateModbusConnection. Start and end registers, layout
      /// items and HasChanged are kept, so a later CreateModbusConnection restores the links
      /// without reloading the layout.
      /// </summary>
      protected void ReleaseModbusConnection()
      {
         if (_ModbusData == null)
            return;
         
         _ModbusData.RS232Format = null;
         _ModbusData.RS485Format = null;
         _ModbusData.RS232SlaveAddress = null;
         _ModbusData.RS485SlaveAddress = null;
      }

      /// <summary>
      /// Returns the same node name the class attribute carries. SaveToXml appends a child element
      /// with this name and writes everything beneath it.
      /// </summary>
      public override string GetXmlName()
      {
         return "SMM";
      }

      public override bool HasUniqueId()
      {
         return true;
      }

      public override bool HasUniqueName()
      {
         return true;
      }

      /// <summary>
      /// The setter passes the value to the base unchanged; only the getter applies the ActiveState
      /// rule.
      /// </summary>
      public override EAlarmStates AlarmStatus
      {
         get
         {
            // An inactive module always reports Offline, whatever the base status is.
            if (!ActiveState)
               return EAlarmStates.Offline;
            return base.AlarmStatus;
         }

         set
         {
            base.AlarmStatus = value;
         }
      }


      /// <summary>
      /// Three flags depend only on an exact, case-sensitive match of ApplicationId against two
      /// fixed ids each. emVariableLoadTable depends on whether ParameterList holds a
      /// VariableChannels entry. Any other flag value returns false. HasMachineStateSetup is built
      /// on emExtendedMachineState, so the whole machine-state section is off for every other
      /// application id.
      /// </summary>
      public override bool ModuleFlags(EModuleFlags flags)
      {
         switch (flags)
         {
            case EModuleFlags.emExtendedMachineState:
               return (ApplicationId == "SM-610-A06" ||
                       ApplicationId == "SM-610-A08");
            case EModuleFlags.emIEPEsupply:
               return (ApplicationId == "SM-610-A04" ||
                       ApplicationId == "SM-610-A07");
            case EModuleFlags.emTTL:
               return (ApplicationId == "SM-610-170" ||
                       ApplicationId == "SM-610-T01");
            case EModuleFlags.emVariableLoadTable:
               return (ParameterList[ESMMParameterNames.VariableChannels] != null);
         }
         return false;
      }


      /// <summary>
      /// Overridden only to carry the Slot parameter attribute; get and set pass straight to the
      /// base. CreateModbusConnection uses this value to choose the slot-specific Modbus address
      /// parameters.
      /// </summary>
      [CLParameterName("Slot", IndexOffset = true)]
      public override int Index
      {
         get { return base.Index; }
         set { base.Index = value; }
      }

      private bool _HasDeviceConnection;
      public bool HasDeviceConnection
      {
         get { return _HasDeviceConnection; }
         set { _HasDeviceConnection = value; }
      }

      /// <summary>
      /// Does not call the base. It sets SMRackbench on each parameter in the given list and does
      /// nothing else.
      /// </summary>
      protected override void InternalPropagateRackbench(CLRackbench rackbench, ArrayList all)
      {
         foreach (CLParameterBase paramBase in all)
         {
            paramBase.SMRackbench = rackbench;
         }
      }

      /// <summary>
      /// The base handler runs first. Only parameters with a non-empty OPC URL matter, and
      /// ActiveState is written only while it is true, so repeated changes do not assign it again.
      /// </summary>
      protected override void Parameter_ValueChanged(object sender, CLParameterBase param)
      {
         base.Parameter_ValueChanged(sender, param);
         // A changed value on a parameter that has an OPC URL takes the module offline, the same
         // way a Modbus layout change does.
         if (param.OPCUrl != null && param.OPCUrl.Length > 0 && ActiveState)
            ActiveState = false;
      }

      /// <summary>
      /// An SMM is its own module, so asking this member for its Module returns this instance.
      /// </summary>
      public override CLModule Module
      {
         get { return this; }
      }


      public override EParameterErrors ErrorCode
      {
         get
         {
            EParameterErrors ret = EParameterErrors.epeNoError;
            EParameterErrors low = EParameterErrors.epeNoError;
            EParameterErrors high = EParameterErrors.epeNoError;

            // For example, a negative code from ElementList is returned even when _ParameterList
            // reports a positive one. With two non-negative codes, the largest of the two and
            // epeNoError is returned.
            EParameterErrors check = ElementList.ErrorCode;
            // ret keeps the lowest code and low keeps the highest. Any negative code wins;
            // otherwise the highest non-negative code is returned.
            if (ret > check)
               ret = check;
            if (low < check)
               low = check;

            check = _ParameterList.ErrorCode;
            if (ret > check)
               ret = check;
            if (low < check)
               low = check;

            if (ret < 0)
               return ret;
            return low;
         }
      }

      public const int OtherwiseIndex = 7;

      /// <summary>
      /// Runs after loading, in this order. EquipmentId is assigned to itself, which runs its
      /// setter again. The Codepage parameter takes the plant's codepage, and the Modbus links are
      /// rebuilt. For extended machine states, the enable flags are synced and a new setup object
      /// is attached. The base runs last.
      /// </summary>
      public override void CreateReferences()
      {
         EquipmentId = EquipmentId;
         if (Plant != null)
         {
            // A missing or non-integer Codepage parameter is skipped silently. GetMetafileStrings
            // encodes with Plant.Codepage directly, not with this parameter.
            CLIntegerParameter _Param = ParameterList[ESMMParameterNames.Codepage] as CLIntegerParameter;
            if (_Param != null)
            {
               _Param.I = Plant.Codepage;
            }
         }
         // modbus related
         CreateModbusConnection();

         #region Phase II
         if (ModuleFlags(EModuleFlags.emExtendedMachineState))
         {
            // Enable flags are recomputed from the loaded state bits before the setup object is
            // created.
            foreach (SmmMachineState machineState in MachineStatesInternal)
            {
               machineState.UpdateEnableParameters();
               if (Plant != null && !Plant.VC6000Only && IsCvmCompatible)
               {
                  // Assigning the value it already has writes the parameter, but only when
                  // machine-state updating is not in progress.
                  IsCvmCompatible = true;
                  machineState.NameParameter.S = GetCvmStateName(machineState);
               }
            }
            // A new setup object is created on every call, so each CreateReferences replaces the
            // previous one; ReleaseReferences only clears the old one's Owner.
            _MachineStateSetup = CLSmmMachineStateSetup.Create();
            // While the updating flag is set, SetName, IsCvmCompatible, SetOffline and the
            // coder-input editors all return early, so attaching the owner cannot write back into
            // parameters or set the module offline.
            _IsMachineStateUpdating = true;
            _MachineStateSetup.Owner = this;
            _IsMachineStateUpdating = false;
            // IsLoaded is set only after the owner is attached and the updating flag has been
            // cleared again.
            _MachineStateSetup.IsLoaded = true;
         }
         #endregion

         // The base call comes after all SMM-specific links are in place.
         base.CreateReferences();
      }

      /// <summary>
      /// Undoes CreateReferences in reverse. States unsubscribe from their bits parameters, the
      /// setup loses its owner, following machines are detached, and the state list is dropped so
      /// the next access builds fresh states. The coder-input list is kept. ActiveState is then set
      /// false, the Modbus links are cleared, and the base runs last.
      /// </summary>
      public override void ReleaseReferences()
      {
         #region Phase II
         if (ModuleFlags(EModuleFlags.emExtendedMachineState))
         {
            foreach (var machineState in MachineStatesInternal)
            {
               machineState.Dispose();
            }

            if (_MachineStateSetup != null)
            {
               _MachineStateSetup.Owner = null;
            }
            // If setting ControllingSm calls back into RemoveFollowingMachine, UpdateListenStatus
            // still finds the existing states, because stateList is only dropped on the next line.
            RemoveFollowingMachines();  
            stateList = null;
         }
         #endregion

         ActiveState = false;

         // modbus related
         ReleaseModbusConnection();
         
         base.ReleaseReferences();
      }
      
      /// <summary>
      /// A member of any other type is ignored completely, including the base read. The base read
      /// goes first, so ParameterList already holds the loaded VariableChannels text when the load
      /// table is parsed below.
      /// </summary>
      public override void ReadFromXmlClass(XLSetupBase member)
      {
         if (!(member is XLSMM))
            return;
         XLSMM xlSMM = member as XLSMM;

         base.ReadFromXmlClass(member);

         if (_ModbusData != null && xlSMM.ModbusData != null)
         {
            // Start and end registers are taken from the file only when it has a ModbusData
            // element; otherwise the defaults or earlier values stay.
            _ModbusData.StartRegister = xlSMM.ModbusData.StartRegister;
            _ModbusData.EndRegister = xlSMM.ModbusData.EndRegister;
            // HasChanged only raises ModbusLayoutHasChanged when it goes from false to true.
            // Loading therefore sets ActiveState to false the first time only.
            _ModbusData.HasChanged = true;

            if (xlSMM.ModbusData.ModbusLayout != null &&
                xlSMM.ModbusData.ModbusLayout.ModbusLayoutItem != null)
            {
               // Null items are skipped and the rest keep their file order. sRemarks is not part
               // of the XML, so every loaded item gets an empty remark.
               ArrayList lists = new ArrayList(); 
               for (int i = 0; i < xlSMM.ModbusData.ModbusLayout.ModbusLayoutItem.Length; i++)
               {
                  XLModbusLayout xLModbusLayout = xlSMM.ModbusData.ModbusLayout.ModbusLayoutItem[i];
                  if (xLModbusLayout != null)
                  {
                     MODBUSLAYOUT modbuslayout = new MODBUSLAYOUT();
                     modbuslayout.sOPCBlockName = xLModbusLayout.OPCAddress.BlockName;
                     modbuslayout.sOPCParameterName = xLModbusLayout.OPCAddress.ParameterName;
                     modbuslayout.nNoOfRegisters = xLModbusLayout.ModbusSettings.NoOfRegisters;
                     modbuslayout.nNoOfBits = xLModbusLayout.ModbusSettings.NoOfBits;
                     modbuslayout.sWritable = xLModbusLayout.ModbusSettings.Writable;
                     modbuslayout.nDefaultAddress01 = xLModbusLayout.DefaultAddress.Address01;
                     modbuslayout.nDefaultAddress02 = xLModbusLayout.DefaultAddress.Address02;
                     modbuslayout.nDefaultAddress03 = xLModbusLayout.DefaultAddress.Address03;
                     modbuslayout.nConfiguredAddress01 = xLModbusLayout.ConfiguredAddress.Address01;
                     modbuslayout.nConfiguredAddress02 = xLModbusLayout.ConfiguredAddress.Address02;
                     modbuslayout.nConfiguredAddress03 = xLModbusLayout.ConfiguredAddress.Address03;
                     modbuslayout.sRemarks = String.Empty;
                     lists.Add(modbuslayout);
                  }
               }

               if (lists.Count > 0)
               {
                  // A layout with no usable items leaves the current ModbusLayoutItems unchanged.
                  _ModbusData.ModbusLayoutItems = lists.ToArray(typeof(MODBUSLAYOUT)) as MODBUSLAYOUT[];
               }
            }
         }

         CLParameterBase _Param = ParameterList[ESMMParameterNames.VariableChannels];
         if (_Param != null)
         {
            string rows = _Param.Val;
            if ((rows != null) && (rows.Length > 0))
            {
               ArrayList _SMMLoadTable = new ArrayList();
               int loadEntries = 0;

               // The text is read as groups such as "(1,2,0,1)". Each group becomes one row of
               // allowed counts per load type, and non-empty rows are kept in order. For example,
               // "(2,1),(0,3)" gives rows [2,1] and [0,3].
               Regex rows2 = new Regex(@"\(\s*([0-9,]+)\s*\)\s*,?\s*", RegexOptions.Compiled);
               Regex columns2 = new Regex(@"([0-9]+)\s*,?\s*", RegexOptions.Compiled);
               // Both patterns capture, so Regex.Split also returns the captured text. For
               // "(2,1),(0,3)" the row split gives "", "2,1", "", "0,3", "", and the empty pieces
               // are skipped. Then "2,1" splits into "", "2", "", "1", "", so the numbers arrive
               // as the captured pieces. Text outside any parentheses also comes through as a
               // piece and is parsed like a row.
               foreach (string _Row in rows2.Split(rows))
               {
                  if (_Row.Length > 0)
                  {
                     ArrayList _VariableLoadChannels = new ArrayList();
                     foreach (string _Col in columns2.Split(_Row))
                     {
                        // Only pieces accepted by IsNeutralInteger become counts. A row whose
                        // pieces are all rejected is not added to the table.
                        if ((_Col.Length > 0) && CLNumberFormatter.IsNeutralInteger(_Col))
                        {
                           _VariableLoadChannels.Add(Convert.ToInt32(_Col));
                        }
                     }
                     if (_VariableLoadChannels.Count > 0)
                     {
                        _SMMLoadTable.Add(_VariableLoadChannels);
                        if (loadEntries < _VariableLoadChannels.Count)
                           loadEntries = _VariableLoadChannels.Count;
                     }
                  }
               }

               // An empty or unparsable string keeps the previous SMMLoadTable and does not clear
               // it.
               if (_SMMLoadTable.Count > 0)
               {
                  SMMLoadTable = _SMMLoadTable;
               }
            }
         }
      }

      /// <summary>
      /// Writes the SMM element, lets the base fill it, then appends ModbusData only when there is
      /// at least one layout item. Without items, StartRegister and EndRegister are not written
      /// either, so reloading such a file leaves the registers at their current values.
      /// </summary>
      public override void SaveToXml(CLXmlElement element)
      {
         CLXmlElement _Element = element.AppendChild(GetXmlName());
         base.SaveToXml(_Element);

         if (_ModbusData != null)
         {
            MODBUSLAYOUT[] modbuslayout = _ModbusData.ModbusLayoutItems;
            if (modbuslayout != null && modbuslayout.Length > 0)
            {
               CLXmlElement Node = _Element.AppendChild("ModbusData");
               Node.AppendAttribute("StartRegister", _ModbusData.StartRegister.ToString());
               Node.AppendAttribute("EndRegister", _ModbusData.EndRegister.ToString());

               CLXmlElement ModbusLayoutNode = Node.AppendChild("ModbusLayout");
               for (int index = 0; index < modbuslayout.Length; index++)
               {
                  MODBUSLAYOUT m = modbuslayout[index];
                  // Items without a block name are not written, so they are lost on the next load.
                  if (m.sOPCBlockName != null)
                  {
                     CLXmlElement ModbusLayoutItemNode = ModbusLayoutNode.AppendChild("ModbusLayoutItem");
                     CLXmlElement OPCAddressNode = ModbusLayoutItemNode.AppendChild("OPCAddress");
                     OPCAddressNode.AppendAttribute("BlockName", m.sOPCBlockName.ToString());
                     OPCAddressNode.AppendAttribute("ParameterName", m.sOPCParameterName.ToString());

                     CLXmlElement ModbusSettingsNode = ModbusLayoutItemNode.AppendChild("ModbusSettings");
                     ModbusSettingsNode.AppendAttribute("NoOfRegisters", m.nNoOfRegisters.ToString());
                     ModbusSettingsNode.AppendAttribute("NoOfBits", m.nNoOfBits.ToString());
                     ModbusSettingsNode.AppendAttribute("Writable", m.sWritable);

                     CLXmlElement DefaultAddressNode = ModbusLayoutItemNode.AppendChild("DefaultAddress");
                     DefaultAddressNode.AppendAttribute("Address01", m.nDefaultAddress01.ToString());
                     DefaultAddressNode.AppendAttribute("Address02", m.nDefaultAddress02.ToString());
                     DefaultAddressNode.AppendAttribute("Address03", m.nDefaultAddress03.ToString());

                     CLXmlElement ConfiguredAddressNode = ModbusLayoutItemNode.AppendChild("ConfiguredAddress");
                     ConfiguredAddressNode.AppendAttribute("Address01", m.nConfiguredAddress01.ToString());
                     ConfiguredAddressNode.AppendAttribute("Address02", m.nConfiguredAddress02.ToString());
                     ConfiguredAddressNode.AppendAttribute("Address03", m.nConfiguredAddress03.ToString());
                  }
               }
            }
         }
      }

      /// <summary>
      /// Compares this module with a paste source and returns false with a reason at the first
      /// mismatch. On success, reason holds whatever the last channel check set, or null if no
      /// channel check ran.
      /// </summary>
      public override bool CanCopy(CLMemberBase source, out string reason)
      {
         reason = null;
         // Paste needs the same concrete type, application id, channel count and parameter layout,
         // in that order. The first mismatch sets the reason.
         if (source == null || GetType() != source.GetType())
         {
            reason = "Paste Settings disabled: Source element has a different type.";
            return false;
         }

         CLModule m = source as CLSMM;
         if (ApplicationId != m.ApplicationId)
         {
            reason = "Paste Settings disabled: Source SM has different Application ID.";
            return false;
         }

         if (ElementList.Count != m.ElementList.Count)
         {
            reason = "Paste Settings disabled: Source SM has different channel configuration.";
            return false;
         }

         if (!ParameterList.CanCopy(m.ParameterList))
         {
            reason = "Paste Settings disabled: Source SM has different contents.";
            return false;
         }

         // Both lists have the same count here, so the indices line up. Slot pairs that are both
         // null are skipped, and a slot that is empty here but filled in the source is ignored.
         // When this slot holds a non-channel element, that element's own CanCopy decides, given
         // the source entry as a CLMemberBase or null. The loop stops at the first false, leaving
         // its reason.
         bool canCopy = true;
         for (int i = 0; i < ElementList.Count; i++)
         {
            if (ElementList[i] == null && m.ElementList[i] == null)
               continue;

            CLChannel channel = ElementList[i] as CLChannel;
            CLChannel pasteSource = m.ElementList[i] as CLChannel;
            if (channel != null && pasteSource != null)
            {
               // Channels with rest functions only, or with a fixed speed or position, are skipped
               // and never block the paste.
               if (channel.ChannelFlags(EChannelFlags.ecfRestFunctionsOnly) ||
                   channel.ChannelFlags(EChannelFlags.ecfFixedSpeedOrPos))
               {
                  continue;
               }
               canCopy = channel.CanCopy(pasteSource, out reason);
            }
            else if (ElementList[i] != null)
            {
               canCopy = ElementList[i].CanCopy(m.ElementList[i] as CLMemberBase, out reason);
            }

            if (!canCopy)
            {
               break;
            }
         }

         return canCopy;
      }


      /// <summary>
      /// Sources of another type are ignored. Modbus registers are copied. Layout items are copied
      /// only when the source has at least one; otherwise this module keeps its own. HasChanged and
      /// the RS232/RS485 links are not copied.
      /// </summary>
      public override void CopyFrom(CLMemberBase source)
      {
         CLSMM p = source as CLSMM;
         if (p == null)
            return;

         // Active is copied before base.CopyFrom, so the base copy sees the source's activity.
         Active = p.Active;

         base.CopyFrom(source);

         if (_ModbusData != null && p._ModbusData != null)
         {
            _ModbusData.StartRegister = p._ModbusData.StartRegister;
            _ModbusData.EndRegister = p._ModbusData.EndRegister;

            MODBUSLAYOUT[] modbuslayout = p._ModbusData.ModbusLayoutItems;
            ArrayList arraylist = new ArrayList();
            if (modbuslayout != null && modbuslayout.Length > 0)
            {
               for (int i = 0; i < modbuslayout.Length; i++)
               {
                  // Layout items are cloned so that the two modules never share MODBUSLAYOUT
                  // instances.
                  MODBUSLAYOUT u = modbuslayout[i].Clone();
                  if (u != null)
                  {
                     arraylist.Add(u);
                  }
               }

               if (arraylist.Count > 0)
               {
                  _ModbusData.ModbusLayoutItems = arraylist.ToArray(typeof(MODBUSLAYOUT)) as MODBUSLAYOUT[];
               }
            }
         }
      }

      /// <summary>
      /// Channels are kept in the module's own element list; every other member type is resolved by
      /// the base.
      /// </summary>
      public override IList ListOf(IMember member)
      {
         if (member is CLChannel)
         {
            return _ElementList;
         }
         return base.ListOf(member);
      }
      

      public virtual bool SupportsFirmware(string version)
      {
         return InternalSupportsVersion(version);
      }

      /// <summary>
      /// Tags is null when there is no Name parameter or it is not OPC-readable. Otherwise, each
      /// parameter with a MetafileIndex of 0 or more is encoded at that index with the plant's
      /// codepage. For example, indexes 0 and 5 give eight tags; tags 1 to 4, 6 and 7 are default
      /// instances whose Contents and OPCUrl are null.
      /// </summary>
      public void GetMetafileStrings(out CLMetafileString[] Tags)
      {
         Tags = null;
         CLParameterBase nameParameter = ParameterList[ESMMParameterNames.Name];
         if (nameParameter == null || !nameParameter.OPCRead)
            return;

         int maxIndex = -1;
         Hashtable hashtable = new Hashtable();
         foreach (CLParameterBase param in RecursiveParameters())
         {
            if (param.MetafileIndex >= 0)
            {
               // Hashtable.Add throws when two parameters share one MetafileIndex.
               hashtable.Add(param.MetafileIndex, new CLMetafileString(Plant.Codepage, param.OPCUrl, param.GetOPCValue()));
               if(maxIndex < param.MetafileIndex)
               {
                  maxIndex = param.MetafileIndex;
               }
            }
         }

         // The length is rounded up to the next multiple of 8 above the highest index. For
         // example, maxIndex 5 gives 8, 7 gives 8, 8 gives 16, and -1 gives 0. Unused slots get
         // empty strings.
         maxIndex = (maxIndex + 8) / 8 * 8;
         Tags = new CLMetafileString[maxIndex];
         for (int i = 0; i < maxIndex; i++)
         {
            if (hashtable[i] != null)
            {
               Tags[i] = hashtable[i] as CLMetafileString;
            }
            else
            {
               Tags[i] = new CLMetafileString();
            }
         }
      }



      #region IVerifiable

      /// <summary>
      /// Collects the base messages first, then runs the load-table and Modbus-layout checks, then
      /// a trigger check chosen by an exact ApplicationId match. The result is an array, empty when
      /// there is nothing to report.
      /// </summary>
      public XLMessage[] Verify()
      {
         List<XLMessage> messages = new List<XLMessage>();

         XLMessage[] modbusMessages = base.Verify();
         if (modbusMessages != null)
            messages.AddRange(modbusMessages);

         VerifySMLoad(messages);
         VerifyModbusLayout(messages);

         if (ApplicationId == "SM-610-A04")
         {
            VerifyHarmonicsTrigger(messages);
         }
         if (ApplicationId == "SM-610-A05")
         {
            VerifyAirGapTrigger(messages);
         }
         return messages.ToArray();
      }

      /// <summary>
      /// Counts the load each channel places on the module, one counter per SMMLoadTypes value.
      /// Adds one overload error when no row of SMMLoadTable allows those counts. Returns at once
      /// when the module has no VariableChannels parameter.
      /// </summary>
      private void VerifySMLoad(List<XLMessage> messages)
      {
         bool hasError = false;

         if (!ModuleFlags(EModuleFlags.emVariableLoadTable))
            return;

         // There is one counter per load type. The extra slot at index Count stays 0, so it can
         // never exceed a table value.
         int[] VariableLoadRecord = new int[(int)(SMMLoadTypes.Count) + 1];

         if (VariableLoadRecord.Length <= 6)
         {
            ErrorHandler.GetInstance().Debug(new BaseException("Lazy Programmer: LoadTable too short!"));
         }
         // The foreach casts each element to CLChannel, so the list is expected to hold only
         // channels or nulls. Trip channels count as Speed when they themselves are active and
         // visible. Channels with rest functions only count through the channel they are connected
         // to, which must be active and visible.
         foreach (CLChannel _Channel in ElementList)
         {
            if (_Channel != null)
            {
               if (_Channel.ChannelType == EChannelType.ectTrip)
               {
                  if (_Channel.Active && _Channel.Visible)
                     VariableLoadRecord[(int)(SMMLoadTypes.Speed)]++;
               }
               else if (_Channel.ChannelFlags(EChannelFlags.ecfRestFunctionsOnly))
               {
                  CLReferenceParameter _Param = _Channel.ParameterList[EChannelParameterNames.ConnectedChannel] as CLReferenceParameter;
                  if (_Param != null)
                  {
                     CLChannel _Reference = _Param.Reference as CLChannel;
                     if (_Reference != null && _Reference.Active && _Reference.Visible)
                     {
                        switch (_Channel.ChannelType)
                        {
                           // Tacho channels add no load. Process analog and digital channels count
                           // as VibrationISO, as do the velocity and circular vibration types.
                           case EChannelType.ectTacho:
                              break;
                           case EChannelType.ectKeyPhasor:
                              VariableLoadRecord[(int)(SMMLoadTypes.Speed)]++;
                              break;
                           case EChannelType.ectEccentricity:
                           case EChannelType.ectProcessValue:
                           case EChannelType.ectStaticPosition:
                              VariableLoadRecord[(int)(SMMLoadTypes.Position)]++;
                              break;
                           case EChannelType.ectVibrationVelocity:
                           case EChannelType.ectVibrationCircular:
                              VariableLoadRecord[(int)(SMMLoadTypes.VibrationISO)]++;
                              break;
                           case EChannelType.ectProcessAnalog:
                           case EChannelType.ectProcessDigital:
                              VariableLoadRecord[(int)(SMMLoadTypes.VibrationISO)]++;
                              break;
                           case EChannelType.ectVibrationVariable:
                              VariableLoadRecord[(int)(SMMLoadTypes.VibrationVar)]++;
                              break;
                           case EChannelType.ectProcessFloating:
                           case EChannelType.ectProcessInteger:
                           case EChannelType.ectProcessString:
                              {
                                 // current stays empty when no task points back to this channel,
                                 // so that case also logs the unrecognized-task message and adds
                                 // no load. For example, a lookup id containing "_ISO" counts as
                                 // VibrationISO. The "_ISO" test comes first, so an id containing
                                 // both markers counts as ISO.
                                 string current = string.Empty;
                                 CLChannelTaskReferenceParameter _TaskParam = null;
                                 _TaskParam = _Reference.ParameterList[EChannelParameterNames.MainChannelTask] as CLChannelTaskReferenceParameter;
                                 // The task that points back to this channel is searched for in
                                 // the Main, then Sec, then Aux slots of the referenced channel.
                                 // Its lookup id decides whether the load counts as ISO or Var.
                                 if (_TaskParam == null || _TaskParam.Reference != _Channel)
                                 {
                                    _TaskParam = _Reference.ParameterList[EChannelParameterNames.SecChannelTask] as CLChannelTaskReferenceParameter;
                                 }
                                 if (_TaskParam == null || _TaskParam.Reference != _Channel)
                                 {
                                    _TaskParam = _Reference.ParameterList[EChannelParameterNames.AuxChannelTask] as CLChannelTaskReferenceParameter;
                                 }
                                 if (_TaskParam != null && _TaskParam.Reference == _Channel)
                                 {
                                    current = _TaskParam.LookupId.ToString();
                                 }
                                 else
                                 {
                                    ErrorHandler.GetInstance().Debug(new BaseException("Could not find Task " + _Channel.FullName + " in " + _Reference.FullName));
                                 }

                                 if (current.Contains("_ISO"))
                                 {
                                    VariableLoadRecord[(int)(SMMLoadTypes.VibrationISO)]++;
                                 }
                                 else if (current.Contains("_Var"))
                                 {
                                    VariableLoadRecord[(int)(SMMLoadTypes.VibrationVar)]++;
                                 }
                                 else
                                 {
                                    ErrorHandler.GetInstance().Debug(new BaseException("Could not recognize current task " + current + " in " + _Channel.FullName + " in " + _Reference.FullName));
                                 }
                              }
                              break;
                           case EChannelType.ectHarmonics:
                              VariableLoadRecord[(int)(SMMLoadTypes.Harmonics)]++;
                              break;
                           case EChannelType.ectSumChanShort:
                              VariableLoadRecord[(int)(SMMLoadTypes.Eccentricity)]++;
                              break;
                           default:
                              // Unknown channel types only write a debug message; they add no load
                              // and produce no validation message.
                              ErrorHandler.GetInstance().Debug(new BaseException("The ChannelType " + _Channel.ChannelType.ToString() + " should not be present in a ChannelTask!"));
                              break;
                        }
                     }
                  }
               }
            }
         }

         hasError = false;
         if (SMMLoadTable != null)
         {
            // A table row allows the load only if no counter is greater than that row's value;
            // columns missing from a row count as 0. hasError is true here when some row fits, and
            // an overload is reported only when no row fits, or when there is no table.
            foreach (ArrayList _TableRow in SMMLoadTable)
            {
               // For example, counts [2,0,1,0,0,0,0] fit row [2,1,1], because each counter is at
               // most its column value and missing columns count as 0. They do not fit row
               // [1,3,3], where the first counter, 2, exceeds 1. The first fitting row ends the
               // search.
               for (int i = 0; i < VariableLoadRecord.Length; i++)
               {
                  hasError = true;
                  int value = 0;
                  if (i < _TableRow.Count)
                  {
                     value = (int)(_TableRow[i]);
                  }
                  if (VariableLoadRecord[i] > value)
                  {
                     hasError = false;
                     break;
                  }
               }              
               if (hasError)
                  break;
            }
         }

         if (!hasError)
         {
            messages.Add(new XLMessage(XTMessageType.Error, CLTextRepository.Instance.GetText("Validate.TaskAssignment.overload")));
         }
      }

      /// <summary>
      /// Each layout item with a block name, a parameter name and a first configured address of 0
      /// or more gives the key "block/parameter". A parameter matches only when its OPCUrl equals
      /// that key exactly. Each matched parameter gets at most one message, from the first branch
      /// whose condition holds; only untransferred parameters or invalid OPC URLs are errors, and
      /// the rest are warnings.
      /// </summary>
      private void VerifyModbusLayout(List<XLMessage> messages)
      {
         if (_ModbusData != null)
         {
            MODBUSLAYOUT[] modbusLayout = _ModbusData.ModbusLayoutItems;

            if (modbusLayout != null)
            {
               Hashtable dictModbusParam = new Hashtable();
               foreach (MODBUSLAYOUT modbus in modbusLayout)
               {
                  if (!String.IsNullOrEmpty(modbus.sOPCBlockName) &&
                      !String.IsNullOrEmpty(modbus.sOPCParameterName) &&
                      modbus.nConfiguredAddress01 >= 0)
                  {
                     // Hashtable.Add throws if the layout holds the same block/parameter pair
                     // twice.
                     dictModbusParam.Add(modbus.sOPCBlockName + "/" + modbus.sOPCParameterName, null);
                  }
               }

               foreach (CLParameterBase param in RecursiveParameters())
               {
                  if (param != null && !String.IsNullOrEmpty(param.OPCUrl) &&
                      dictModbusParam.ContainsKey(param.OPCUrl))
                  {
                     // Only the first parameter found for each OPC URL is kept. Entries that match
                     // no parameter stay null and are skipped below.
                     if (dictModbusParam[param.OPCUrl] == null)
                        dictModbusParam[param.OPCUrl] = param;
                  }
               }

               // Hashtable.Values has no defined order, so messages from this loop may come out in
               // any order.
               foreach (CLParameterBase param in dictModbusParam.Values)
               {
                  if (param != null)
                  {
                     if (param.Owner is CLPrimaryMeasurement &&
                         param.Owner.Owner is CLChannel &&
                         ((param.Owner.Owner as CLChannel).ChannelFlags(EChannelFlags.ecfRestFunctionsOnly)))
                     {
                        messages.Add(new XLMessage(XTMessageType.Warning,
                            CLTextRepository.Instance.GetTextFormatString("Validate.Modbus.UnusedParameter", param.FullName)));
                     }
                     else if (param.Owner is CLChannel && !(param.Owner as CLChannel).Visible)
                     {
                        messages.Add(new XLMessage(XTMessageType.Warning,
                           CLTextRepository.Instance.GetTextFormatString("Validate.Modbus.InvisibleParameter", param.FullName)));
                     }
                     else if (param.Owner is CLPrimaryMeasurement && param.Owner.Owner is CLChannel &&
                        !(param.Owner.Owner as CLChannel).Visible)
                     {
                        messages.Add(new XLMessage(XTMessageType.Warning,
                           CLTextRepository.Instance.GetTextFormatString("Validate.Modbus.InvisibleParameter", param.FullName)));
                     }
                     else if (param.Owner is CLPrimaryMeasurement && !(param.Owner as CLPrimaryMeasurement).ResVisible)
                     {
                        messages.Add(new XLMessage(XTMessageType.Warning,
                           CLTextRepository.Instance.GetTextFormatString("Validate.Modbus.InvisibleParameter", param.FullName)));
                     }
                     else if (param.ValidOPCUrl == false || param.IsTransferred == false)
                     {
                        messages.Add(new XLMessage(XTMessageType.Error,
                            CLTextRepository.Instance.GetTextFormatString("Validate.Modbus.UntransferredParameter", param.FullName)));
                     }
                  }
               }
            }
         }
      }

      /// <summary>
      /// Checks only when the owning VC6000 has no master triggers. In that case, a TriggerSource
      /// that resolves to a channel supporting a slave trigger gives the warning. The null enable
      /// name skips the channel-task test in refersSlaveTrigger.
      /// </summary>
      private void VerifyHarmonicsTrigger(List<XLMessage> messages)
      {
         var vc = Owner as CLVC6000;
         var countTrig = vc.CountMasterTriggers();
         if (countTrig > 0)
            return;

         if (refersSlaveTrigger(null, "TriggerSource"))
         {
            messages.Add(new XLMessage(XTMessageType.Warning, CLTextRepository.Instance.GetText("Validate.Trigger.NoMasterTrigger")));
         }
      }

      /// <summary>
      /// Two channel-task and trigger pairs are checked in order. The first pair that points to a
      /// slave trigger adds the only warning.
      /// </summary>
      private void VerifyAirGapTrigger(List<XLMessage> messages)
      {
         var vc = Owner as CLVC6000;
         var countTrig = vc.CountMasterTriggers();
         if (countTrig > 0)
            return;

         if (refersSlaveTrigger("ChannelTask1", "TriggerSource"))
         {
            messages.Add(new XLMessage(XTMessageType.Warning, CLTextRepository.Instance.GetText("Validate.Trigger.NoMasterTrigger")));
            return;
         }
         if (refersSlaveTrigger("ChannelTask2", "TriggerSource2"))
         {
            messages.Add(new XLMessage(XTMessageType.Warning, CLTextRepository.Instance.GetText("Validate.Trigger.NoMasterTrigger")));
            return;
         }
      }
      
      /// <summary>
      /// Returns true only when param names a CLIndexReferenceParameter whose reference has the
      /// slave-trigger flag and is either a channel or a primary measurement owned by a channel.
      /// With a non-null enable name, the named lookup must also read "AirGap"; a missing parameter
      /// or any other value returns false.
      /// </summary>
      private bool refersSlaveTrigger(string enable, string param)
      {
         CLElementBase refEl = null;
         if (enable != null)
         {
            CLLookupParameter enableV = ParameterList[enable] as CLLookupParameter;
            // For air-gap checks, the trigger only counts when the matching channel task is set to
            // "AirGap".
            if (enableV == null || enableV.LookupId != "AirGap")
            {
               return false;
            }
         }

         var _Param = ParameterList[param] as CLIndexReferenceParameter;
         if (_Param == null)
         {
            return false;
         }

         refEl = _Param.Reference;
         if (refEl == null)
         {
            return false;
         }
         if (refEl is CLPrimaryMeasurement)
         {
            refEl = refEl.Owner as CLElementBase;
         }
         // A reference that is not a channel, and not a primary measurement owned by a channel,
         // throws here.
         if ((refEl as CLChannel).ChannelFlags(EChannelFlags.ecfSupportsSlaveTrigger))
         {
            return true;
         }
         return false;
      }

      #endregion

      #region Phase II

      /// <summary>
      /// Lets outside code see whether an update is running; while it is, the editing methods in
      /// this region return without changing anything.
      /// </summary>
      public bool IsMachineStateUpdating { get { return _IsMachineStateUpdating; } }

      /// <summary>
      /// Returns null when the module has no machine-state setup; otherwise the eight states are
      /// returned as their base type, in index order.
      /// </summary>
      public IEnumerable<MachineStateBase> MachineStates
      {
         get
         {
            var states = MachineStatesInternal;
            if (states == null)
            {
               return null;
            }

            return MachineStatesInternal.Cast<MachineStateBase>();
         }
      }

      /// <summary>
      /// The parameter is matched by reference against each state's bits parameter. Without a setup
      /// the method returns null. With a setup but no match, it writes a debug message and returns
      /// an empty string, so callers can tell the two cases apart.
      /// </summary>
      public string GetMachineStateName(CLParameterBase stateBitParameter)
      {
         if (!HasMachineStateSetup)
         {
            return null;
         }

         foreach (var machineState in MachineStatesInternal)
         {
            if (machineState.BitsParameter == stateBitParameter)
            {
               return machineState.Name;
            }
         }
         ErrorHandler.GetInstance().Debug(new BaseException(String.Format("No such a machine state bit parameter, {0}", stateBitParameter)));
         return String.Empty;
      }
      
      #region SmmMachineState
      private IList<SmmMachineState> MachineStatesInternal
      {
         get
         {
            if (!HasMachineStateSetup)
            {
               return null;
            }

            if (stateList == null)
            {
               // The list is built once, on first use after the extended machine-state flag is on,
               // and holds exactly eight states. Each state subscribes to its bits parameter, so
               // ReleaseReferences disposes them.
               stateList = new List<SmmMachineState>
               {
                  new SmmMachineState(this, 0, 
                     ParameterList[EMachineStateParameterNames.MS1_Name], 
                     ParameterList[EMachineStateParameterNames.MS1_Enable],
                     ParameterList[EMachineStateParameterNames.MS1_StateBits]),
                  new SmmMachineState(this, 1, 
                     ParameterList[EMachineStateParameterNames.MS2_Name], 
                     ParameterList[EMachineStateParameterNames.MS2_Enable],
                     ParameterList[EMachineStateParameterNames.MS2_StateBits]),
                  new SmmMachineState(this, 2,
                     ParameterList[EMachineStateParameterNames.MS3_Name], 
                     ParameterList[EMachineStateParameterNames.MS3_Enable],
                     ParameterList[EMachineStateParameterNames.MS3_StateBits]),
                  new SmmMachineState(this, 3,
                     ParameterList[EMachineStateParameterNames.MS4_Name], 
                     ParameterList[EMachineStateParameterNames.MS4_Enable],
                     ParameterList[EMachineStateParameterNames.MS4_StateBits]),
                  new SmmMachineState(this, 4,
                     ParameterList[EMachineStateParameterNames.MS5_Name], 
                     ParameterList[EMachineStateParameterNames.MS5_Enable],
                     ParameterList[EMachineStateParameterNames.MS5_StateBits]),
                  new SmmMachineState(this, 5,
                     ParameterList[EMachineStateParameterNames.MS6_Name], 
                     ParameterList[EMachineStateParameterNames.MS6_Enable],
                     ParameterList[EMachineStateParameterNames.MS6_StateBits]),
                  new SmmMachineState(this, 6,
                     ParameterList[EMachineStateParameterNames.MS7_Name], 
                     ParameterList[EMachineStateParameterNames.MS7_Enable],
                     ParameterList[EMachineStateParameterNames.MS7_StateBits]),
                  new SmmMachineState(this, 7,
                     ParameterList[EMachineStateParameterNames.MS8_Name], 
                     ParameterList[EMachineStateParameterNames.MS8_Enable],
                     ParameterList[EMachineStateParameterNames.MS8_StateBits]),
               };
            }

            return stateList;
         }
      }

      /// <summary>
      /// The enable value read here is kept in step with the state's bits by
      /// UpdateEnableParameters, which runs whenever the bits parameter changes and in
      /// CreateReferences.
      /// </summary>
      public bool IsStateEnabled(int machineStateIndex)
      {
         if (!HasMachineStateSetup)
         {
            return false;
         }
         // This throws when the index is outside 0 to 7.
         return (MachineStatesInternal[machineStateIndex].EnableParameter.B);
      }

      /// <summary>
      /// A class that represents a machine state.
      /// </summary>
      private class SmmMachineState : MachineStateBase, IDisposable
      {
         /// <summary>
         /// Held so the state can unsubscribe in Dispose; the name and enable parameters live in
         /// the base class.
         /// </summary>
         private readonly CLParameterBase _BitsParameter;

         /// <summary>
         /// Subscribes to the bits parameter at once, so every state created must later be
         /// disposed; ReleaseReferences does this for the whole list before dropping it. A null
         /// bits parameter throws here.
         /// </summary>
         public SmmMachineState(CLElementBase element, int index, CLParameterBase nameParameter, CLParameterBase enableParameter, CLParameterBase bitsParameter)
            : base(element, index, nameParameter, enableParameter)
         {
            _BitsParameter = bitsParameter;
            _BitsParameter.ValueChanged += StateBitChanged;
         }

         public void Dispose()
         {
            _BitsParameter.ValueChanged -= StateBitChanged;
         }

         /// <summary>
         /// States are only created by CLSMM with itself as the element, so this cast yields the
         /// owning module.
         /// </summary>
         private CLSMM Smm  { get { return _Owner as CLSMM; } }

         public CLParameterBase NameParameter
         {
            get { return _NameParameter; }
         }

         /// <summary>
         /// While the module is updating, the name passed in is dropped and the name parameter
         /// keeps its value.
         /// </summary>
         protected override void SetName(string stateName)
         {
            if (Smm._IsMachineStateUpdating == true)
            {
               return;
            }
            NameParameter.S = stateName;
         }

         public CLParameterBase EnableParameter
         {
            get { return _EnableParameter; }
         }

         public CLParameterBase BitsParameter
         {
            get { return _BitsParameter; }
         }

         private void StateBitChanged(object sender, EventArgs e)
         {
            UpdateEnableParameters();
         }

         /// <summary>
         /// Enable is true when the bits are 0, the otherwise pattern, or when at least one coder
         /// input has a limit set in them. Any other bits give false.
         /// </summary>
         public void UpdateEnableParameters()
         {
            _EnableParameter.B = IsLimitSet(_BitsParameter.I);
         }

         /// <summary>
         /// States exist only when the setup flag is on, so CoderInputs is not null here.
         /// </summary>
         private bool IsLimitSet(int stateBits)
         {
            // 0 means otherwise state
            if (stateBits == 0)
            {
               return true;
            }

            // checks if at least one limit contains in state bits
            foreach (var item in Smm.CoderInputs)
            {
               if (BitHelper.IsLimitSet(item.Bitmask, stateBits))
               {
                  return true;
               }
            }
            return false;
         }
      }
      #endregion

      #region StateCoderInput
      /// <summary>
      /// The list is built lazily. Building it casts each input parameter to
      /// CLParamReferenceParameter, so a parameter of another type throws here.
      /// </summary>
      private IList<StateCoderInput> CoderInputs
      {
         get
         {
            if (!HasMachineStateSetup)
            {
               return null;
            }

            if (coderInputs == null)
            {
               // There are ten inputs, and each mask sets two bits ten places apart. For example,
               // input 0 has 0x401 = bit 0 plus bit 10, and input 9 has 0x80200 = bit 9 plus bit
               // 19. All twenty bits together make 0xFFFFF.
               coderInputs = new List<StateCoderInput>
               {
                  new StateCoderInput(0, this, 0x401, EMachineStateParameterNames.MS_Input1),
                  new StateCoderInput(1, this, 0x802, EMachineStateParameterNames.MS_Input2),
                  new StateCoderInput(2, this, 0x1004, EMachineStateParameterNames.MS_Input3),
                  new StateCoderInput(3, this, 0x2008, EMachineStateParameterNames.MS_Input4),
                  new StateCoderInput(4, this, 0x4010, EMachineStateParameterNames.MS_Input5),
                  new StateCoderInput(5, this, 0x8020, EMachineStateParameterNames.MS_Input6),
                  new StateCoderInput(6, this, 0x10040, EMachineStateParameterNames.MS_Input7),
                  new StateCoderInput(7, this, 0x20080, EMachineStateParameterNames.MS_Input8),
                  new StateCoderInput(8, this, 0x40100, EMachineStateParameterNames.MS_Input9),
                  new StateCoderInput(9, this, 0x80200, EMachineStateParameterNames.MS_Input10),
               };
            }

            return coderInputs;
         }
      }

      /// <summary>
      /// Builds a new list on each call, in slot order, holding only the inputs that reference a
      /// parameter; returns null without a setup.
      /// </summary>
      public List<StateCoderInput> OccupiedInputs
      {
         get
         {
            if (!HasMachineStateSetup)
            {
               return null;
            }

            List<StateCoderInput> occupiedInputs = new List<StateCoderInput>();

            foreach (var item in CoderInputs)
            {
               if (item.IsAllocated)
               {
                  occupiedInputs.Add(item);
               }
            }
            return occupiedInputs;
         }
      }

      /// <summary>
      /// A class that represents a coder input.
      /// </summary>
      public class StateCoderInput : ICoderInput
      {
         private readonly int index;
         private readonly CLSMM smm;
         private readonly int bitmask;
         private readonly CLParamReferenceParameter referenceParameter;

         /// <summary>
         /// Internal, so only CLSMM creates inputs. The reference parameter is hidden from
         /// validation, and its error code is still reachable through ErrorCode.
         /// </summary>
         internal StateCoderInput(int index, CLSMM smm, int bitmask, EMachineStateParameterNames inputName)
         {
            this.index = index;
            this.smm = smm;
            this.bitmask = bitmask;

            var refParameter = smm.ParameterList[inputName];

            // A direct cast is used, so a missing parameter or one of the wrong type fails at once
            // instead of producing a null reference later.
            this.referenceParameter = (CLParamReferenceParameter)refParameter;
            this.referenceParameter.ShowsUpInValidation = false;
         }

         public EParameterErrors ErrorCode
         {
            get
            {
               return referenceParameter.ErrorCode;
            }
            set
            {
               referenceParameter.ErrorCode = value;
            }
         }

         /// <summary>
         /// An input counts as allocated exactly when its reference parameter points at some
         /// parameter; clearing ReferencedParameter frees the slot.
         /// </summary>
         public bool IsAllocated { get { return referenceParameter.ReferencedParameter != null; } }

         public CLParameterBase RefParameter { get { return referenceParameter; } }

         public int Index { get { return index; } }

         public CLParameterBase ReferencedParameter
         {
            get
            {
               return referenceParameter.ReferencedParameter;
            }

            set
            {
               referenceParameter.ReferencedParameter = value;
            }
         }

         public int Bitmask { get { return bitmask; } }

         /// <summary>
         /// Gives one limit per machine state, in state order, decoded from the two bits of this
         /// input's mask in that state's bits value. A new list is built on every read.
         /// </summary>
         public IEnumerable<EMachineStateLimit> StateLimits
         {
            get
            {
               List<EMachineStateLimit> a = new List<EMachineStateLimit>();

               foreach (var state in this.smm.MachineStatesInternal)
               {
                  a.Add(BitHelper.BitsToLimit(bitmask, state.BitsParameter.I));
               }
               return a;
            }
         }
      }
      #endregion

      /// <summary>
      /// For example, a state with Index 2 that is not the otherwise state gets entry 2; the
      /// otherwise state gets entry 5 whatever its index.
      /// </summary>
      public string GetCvmStateName(MachineStateBase machineState)
      {
         // The otherwise state takes entry 5 of the default definition, states 0 to 4 take their
         // own entry, and higher states get an empty name.
         if (machineState.IsOtherwiseState)
            return (string)CLDataModel.DefaultMachineStateDefinition[5];

         if (machineState.Index > 4)
         {
            return string.Empty;
         }
         return (string)CLDataModel.DefaultMachineStateDefinition[machineState.Index];
      }

      /// <summary>
      /// Both lists are built on first use. stateList is set back to null in ReleaseReferences,
      /// while coderInputs is kept for the life of the module.
      /// </summary>
      private List<SmmMachineState> stateList;
      private List<StateCoderInput> coderInputs;

      public bool HasMachineStateSetup
      {
         get { return ModuleFlags(EModuleFlags.emExtendedMachineState); }
      }

      /// <summary>
      /// MachineStateSetup hides this field when the flag is off, but the editing methods below use
      /// the field directly.
      /// </summary>
      private CLSmmMachineStateSetup _MachineStateSetup;
      public CLSmmMachineStateSetup MachineStateSetup
      {
         get
         {
            if (!HasMachineStateSetup)
            {
               return null;
            }
            return _MachineStateSetup;
         }
      }
      /// <summary>
      /// Set around attaching the setup owner and around the setup update. While it is true,
      /// SetName, the IsCvmCompatible setter, SetOffline, SetNoConfiguration, SetConfiguration and
      /// the four coder-input editors all return early.
      /// </summary>
      private bool _IsMachineStateUpdating;

      public void UpdateMachineStateSetup()
      {
         UpdateMachineStateSetup(false);
      }

      /// <summary>
      /// CheckDeviceParameter runs before the flag is set. It calls SetNoConfiguration, which
      /// returns early while the flag is on, so reversing these steps would stop that reset from
      /// taking effect.
      /// </summary>
      public void UpdateMachineStateSetup(bool checkDeviceParameter)
      {
         if (!HasMachineStateSetup)
         {
            return;
         }

         if (checkDeviceParameter)
         {
            CheckDeviceParameter();
         }

         // The flag guards against re-entry: changes raised during the setup's own update must not
         // reach the parameters or ActiveState. If the update throws, the flag stays set.
         _IsMachineStateUpdating = true;
         MachineStateSetup.UpdateMachineStateSetup();
         _IsMachineStateUpdating = false;
      }

      /// <summary>
      /// Cleans up the coder inputs and state bits before the setup is updated. The steps, in
      /// order: CVM naming and disabling; clearing groups that share a limit; dropping inputs no
      /// state uses; dropping repeated references; resetting when nothing is left; moving later
      /// inputs into gaps along with their bits; and turning limits on empty inputs into DontCare.
      /// </summary>
      private void CheckDeviceParameter()
      {
         // for CVM
         if (Plant != null && !Plant.VC6000Only && ParameterList[EMachineStateParameterNames.CVMCompatible].B == true)
         {
            foreach (var machineState in MachineStatesInternal)
            {
               machineState.NameParameter.S = GetCvmStateName(machineState);

               if (!machineState.IsCvmCompatibleState && !(machineState.IsOtherwiseState))
               {
                  // A state that is neither CVM-compatible nor the otherwise state is marked
                  // unused (0xFFFFF) before the coder inputs are checked.
                  machineState.BitsParameter.I = BitHelper.DisabledBits;
               }
            }  
         }

         // Only allocated inputs whose referenced parameter is not a single controlling signal are
         // grouped, keyed by the owner of that parameter.
         Dictionary<IOwner, List<StateCoderInput>> checkMap = new Dictionary<IOwner, List<StateCoderInput>>();
         foreach (var coderInput in CoderInputs)
         {
            if (coderInput.IsAllocated)
            {
               if (!CLSmmMachineStateSetup.IsSingleControllingSignal(coderInput.ReferencedParameter))
               {
                  IOwner primaryMeasurement = coderInput.ReferencedParameter.Owner;
                  // ContainsKey then Add keeps one list per owner, and inputs are appended in slot
                  // order.
                  if (!(checkMap.ContainsKey(primaryMeasurement)))
                  {
                     checkMap.Add(primaryMeasurement, new List<StateCoderInput>());
                  }
                  checkMap[primaryMeasurement].Add(coderInput);
               }
            }
         }

         // Inputs that come from the same primary measurement must use different limit parameters.
         // If two share one enabled limit, every input from that measurement is unassigned, not
         // just the duplicate.
         foreach (List<StateCoderInput> fromSamePM in checkMap.Values)
         {
            // The name reads opposite to its use: false means a duplicate limit was found and the
            // group must be cleared.
            bool wrong = true;
            HashSet<int> codes = new HashSet<int>();            
            foreach (var coderInput in fromSamePM)
            {
               Enum scsLimitName = CLSuperControllingSignal.GetLimitParameterName(coderInput.ReferencedParameter);
               // For example, two inputs from one measurement whose limit parameters both read 1
               // count as a duplicate, and the whole group is cleared below; readings of 1 and 2
               // keep both.
               int limitEnabled = (coderInput.ReferencedParameter.Owner as CLPrimaryMeasurement).ParameterList[scsLimitName].I;
               if (!codes.Contains(limitEnabled))
               {
                  codes.Add(limitEnabled);
               }
               else
               {
                  wrong = false;
                  break;
               }
            }

            // Clearing only unassigns the references; the freed slots are handled by the later
            // loops in this method.
            if (!wrong)
            {
               foreach (var coderInput in fromSamePM)
               {
                  coderInput.ReferencedParameter = null;
               }
            }
         }

         bool thereIsAtLeastOneCoderInput = false;
         HashSet<CLParameterBase> distinctReferences = new HashSet<CLParameterBase>();
         // The checks run in order for each slot. First an input that no state uses is dropped.
         // Then a second reference to a parameter already seen is dropped. Whatever remains
         // allocated counts toward having at least one input.
         foreach (var coderInput in CoderInputs)
         {
            // An input is kept only if at least one state's bits set a limit under its mask. This
            // also runs for free slots, where clearing changes nothing.
            bool isCoderInputValid = false;
            foreach (var state in MachineStatesInternal)
            {
               if (BitHelper.IsLimitSet(coderInput.Bitmask, state.BitsParameter.I))
               {
                  isCoderInputValid = true;
                  break;
               }
            }
            if (!isCoderInputValid)
            {
               coderInput.ReferencedParameter = null;
            }

            // The first slot holding a parameter keeps it; any later slot pointing at the same
            // parameter is freed.
            if (coderInput.IsAllocated)
            {
               if (distinctReferences.Contains(coderInput.ReferencedParameter))
               {
                  coderInput.ReferencedParameter = null;
               }
               else
               {
                  distinctReferences.Add(coderInput.ReferencedParameter);
               }
            }

            if (coderInput.IsAllocated)
            {
               thereIsAtLeastOneCoderInput = true;
            }
         }

         // With no allocated input left, every state is reset to the not-configured pattern and
         // the bit compaction below is skipped.
         if (!thereIsAtLeastOneCoderInput)
         {
            SetNoConfiguration();
            return;
         }

         foreach (var coderInput in CoderInputs)
         {
            if (!(coderInput.IsAllocated))
            {
               // The inner loop re-tests the same coderInput, so it stops as soon as FillGap has
               // pulled a later reference into this slot; it runs at most once per remaining slot,
               // which bounds the work when every later slot is empty.
               for (int i = coderInput.Index; i < CoderInputs.Count; i++)
               {
                  if (coderInput.IsAllocated)
                  {
                     break;
                  }
                  // For example, with A in slot 0, slot 1 free and C in slot 2, FillGap at slot 1
                  // gives A, C, empty, and each used state's bits are shifted at index 1.
                  FillGap(coderInput);
                  foreach (var state in MachineStatesInternal)
                  {
                     if (state.BitsParameter.I != BitHelper.DisabledBits)
                     {
                        // Each state's bits are shifted in step with the compaction so the limits
                        // keep pointing at the same referenced signals; 0xFFFFF marks a state as
                        // unused and is never shifted.
                        state.BitsParameter.I = BitHelper.ShiftStateBits(coderInput.Index, state.BitsParameter.I);
                     }
                  }
               }
            }
         }

         // Limits on inputs that are no longer allocated are turned into DontCare. A state that is
         // left with no limit set on any input falls back to 0xFFFFF; the otherwise state is
         // always 0.
         foreach (var state in MachineStatesInternal)
         {
            if (state.IsOtherwiseState)
            {
               state.BitsParameter.I = 0;  
            }
            else
            {
               bool isStateEnabled = false;
               int value = state.BitsParameter.I;
               foreach (var input in CoderInputs)
               {
                  EMachineStateLimit limit = BitHelper.BitsToLimit(input.Bitmask, value);
                  if (!input.IsAllocated && limit != EMachineStateLimit.DontCare)
                  {
                     BitHelper.LimitToBits(input.Bitmask, ref value, EMachineStateLimit.DontCare);
                  }
                  // isStateEnabled records whether any input, allocated or not, still has a limit
                  // set after the DontCare rewrite.
                  isStateEnabled |= BitHelper.IsLimitSet(input.Bitmask, value);
               }
               state.BitsParameter.I = isStateEnabled ? value : BitHelper.DisabledBits;
            }
         }
      }

      public void SetOffline()
      {
         if (_IsMachineStateUpdating)
         {
            return;
         }

         if (ActiveState)
         {
            ActiveState = false;
         }
      }

      /// <summary>
      /// Without a setup, the getter returns false and the setter does nothing; during an update
      /// the setter also does nothing. The getter reads the parameter directly, so a write skipped
      /// during an update leaves the old value visible.
      /// </summary>
      public bool IsCvmCompatible
      {
         get
         {
            if (!HasMachineStateSetup)
            {
               return false;
            }

            return ParameterList[EMachineStateParameterNames.CVMCompatible].B;
         }
         set
         {
            if (!HasMachineStateSetup)
            {
               return;
            }

            if (_IsMachineStateUpdating)
            {
               return;
            }

            ParameterList[EMachineStateParameterNames.CVMCompatible].B = value;
         }
      }

      /// <summary>
      /// Filled by AddFollowingMachine, which does not check for duplicates, so the same machine
      /// can appear more than once; List.Remove takes out one occurrence. Each listed machine has
      /// UpdateVirtualAdaptedMeasurements called when any state's enable parameter changes.
      /// </summary>
      private readonly List<CLMachine> _FollowingMachines = new List<CLMachine>();

      /// <summary>
      /// The machine is appended, the state names are refreshed, and the enable handlers are
      /// attached only when this makes the count exactly 1.
      /// </summary>
      public void AddFollowingMachine(CLMachine machine)
      {
         if (!HasMachineStateSetup)
         {
            return;
         }

         _FollowingMachines.Add(machine);
         _MachineStateSetup.UpdateStateNames();
         UpdateListenStatus(true);        
      }

      /// <summary>
      /// State names are refreshed even when the machine was not in the list; handlers are detached
      /// only when the count drops to 0.
      /// </summary>
      public void RemoveFollowingMachine(CLMachine machine)
      {
         if (!HasMachineStateSetup)
         {
            return;
         }

         if (_FollowingMachines.Contains(machine))
         {
            _FollowingMachines.Remove(machine);
            UpdateListenStatus(false);
         }
         _MachineStateSetup.UpdateStateNames();
      }

      private void UpdateListenStatus(bool add)
      {
         // The handler is attached only when the first machine is added, and detached only when
         // the last one is removed, so each enable parameter is never subscribed more than once.
         if (_FollowingMachines.Count == 1 & add == true)
         {
            foreach (var machineState in MachineStatesInternal)
            {
               machineState.EnableParameter.ValueChanged += OnMachineStateStatusChanged;
            }
         }
         else if (_FollowingMachines.Count == 0)
         {
            foreach (var machineState in MachineStatesInternal)
            {
               machineState.EnableParameter.ValueChanged -= OnMachineStateStatusChanged;
            }
         }
      }
      
      /// <summary>
      /// Every following machine refreshes its virtual adapted measurements whenever any of the
      /// eight enable parameters changes.
      /// </summary>
      private void OnMachineStateStatusChanged(object sender, EventArgs e)
      {
         foreach (var machine in _FollowingMachines)
         {
            machine.UpdateVirtualAdaptedMeasurements();
         }
      }

      /// <summary>
      /// Called from ReleaseReferences; each non-null machine has its ControllingSm cleared.
      /// </summary>
      private void RemoveFollowingMachines()
      {
         // The loop runs over a copy of the list, because setting ControllingSm may call back into
         // RemoveFollowingMachine and change the list.
         foreach (CLMachine machine in _FollowingMachines.ToArray())
         {
            if (machine != null)
            {
               machine.ControllingSm = null;
            }
         }
      }

      /// <summary>
      /// Raised only by AddCoderInput and RemoveCoderInput; ReplaceCoderInput and InsertCoderInput
      /// change slots without raising it.
      /// </summary>
      public event EventHandler CoderInputsChanged;

      private void InvokeCoderInputsChanged(EventArgs e)
      {
         if (CoderInputsChanged != null)
         {
            CoderInputsChanged(this, e);
         }
      }

      /// <summary>
      /// Sets the overall configuration of the machine states to "not configured"
      /// i.e. no condition is set
      /// </summary>
      public void SetNoConfiguration()
      {
         // CheckDeviceParameter calls this before UpdateMachineStateSetup sets the flag, so that
         // path is not blocked. Running states get 0 and all others get the disabled pattern.
         if (_IsMachineStateUpdating)
         {
            return;
         }

         foreach (var state in MachineStatesInternal)
         {
            if (state.IsRunningState)
            {
               state.BitsParameter.I = 0;
            }
            else
            {
               state.BitsParameter.I = BitHelper.DisabledBits; 
            }            
         }
      }

      /// <summary>
      /// Sets the overall machine state configuration for the given state bits.
      /// </summary>
      /// <param name="bits">the given state bits</param>
      public void SetConfiguration(int[] bits)
      {
         if (_IsMachineStateUpdating)
         {
            return;
         }

         // The running index follows the state list order, so bits[k] goes to state k. For
         // example, with the otherwise state at position 7, bits[7] is never read.
         int stateIndex = 0;
         foreach (var state in MachineStatesInternal)
         {
            if (state.IsOtherwiseState)
            {
               state.BitsParameter.I = 0;
            }
            else
            {
               // bits is indexed by state position, so it must hold at least eight entries; the
               // otherwise state's entry is ignored.
               state.BitsParameter.I = bits[stateIndex];
            }
            stateIndex ++;
         }
      }

      /// <summary>
      /// Returns true if there are the required number of free coder inputs.
      /// </summary>
      /// <param name="requiredCount">the number of required free slots</param>
      public bool HasFreeCoderInputs(int requiredCount)
      {
         // For example, with free slots 3 and 7 and requiredCount 2, the method returns true on
         // reaching slot 7. A count of 0 or less is always met.
         if (requiredCount <= 0)
         {
            return true;
         }

         int slotCount = 0;
         foreach (var input in CoderInputs)
         {
            if (!input.IsAllocated)
            {
               slotCount++;
               // The method stops as soon as enough free slots are found; they need not be next to
               // each other.
               if (slotCount >= requiredCount)
               {
                  return true;
               }
            }
         }
         return false;
      }

      /// <summary>
      /// Adds a coder input for a referenced parameter.
      /// </summary>
      /// <param name="referencedParameter">the parameter to add as a new coder input</param>
      public bool AddCoderInput(CLParameterBase referencedParameter)
      {
         // Fails during an update, when the parameter is already referenced, or when all ten slots
         // are taken. Otherwise the lowest free slot gets the parameter, the setup's limits are
         // updated, and CoderInputsChanged is raised.
         if (_IsMachineStateUpdating)
         {
            return false;
         }

         if (IsReferenced(referencedParameter))
         {
            return false;
         }

         var coderInput = GetFreeCoderInput();
         if (coderInput == null)
         {
            return false;
         }

         coderInput.ReferencedParameter = referencedParameter;
         _MachineStateSetup.UpdateLimits();

         InvokeCoderInputsChanged(new EventArgs());

         return true;
      }

      /// <summary>
      /// Removes a coder input for a referenced parameter.
      /// </summary>
      /// <param name="referencedParameter">the parameter of the coder input to remove</param>
      public bool RemoveCoderInput(CLParameterBase referencedParameter)
      {
         // The found slot is cleared first, because FillGap never clears it. FillGap then moves
         // each later reference down one slot so the used slots stay together, and after that the
         // limits are updated and the event is raised.
         if (_IsMachineStateUpdating)
         {
            return false;
         }

         var coderInput = GetCoderInput(referencedParameter);

         if (coderInput == null)
         {
            return false;
         }

         coderInput.ReferencedParameter = null;

         FillGap(coderInput);

         _MachineStateSetup.UpdateLimits();

         InvokeCoderInputsChanged(new EventArgs());

         return true;
      }

      /// <summary>
      /// Replaces the referenced parameter of a coder input.
      /// </summary>
      /// <param name="oldReferencedParameter">the old referenced parameter</param>
      /// <param name="newReferencedParameter">the new referenced parameter</param>
      public bool ReplaceCoderInput(CLParameterBase oldReferencedParameter, CLParameterBase newReferencedParameter)
      {
         // The slot position is kept, so state bits that refer to this input now apply to the new
         // parameter. Passing null as the old parameter matches the first free slot.
         if (_IsMachineStateUpdating)
         {
            return false;
         }

         var coderInput = GetCoderInput(oldReferencedParameter);

         if (coderInput == null)
         {
            return false;
         }

         coderInput.ReferencedParameter = newReferencedParameter;
         _MachineStateSetup.UpdateLimits();

         return true;
      }

      public bool InsertCoderInput(CLParameterBase oldReferencedParameter, CLParameterBase newReferencedParameter)
      {
         if (_IsMachineStateUpdating)
         {
            return false;
         }

         // For example, with slots A, B, empty and A as the old parameter, CreateGap gives empty,
         // A, B; the first slot then takes the new parameter, giving new, A, B.
         var coderInput = GetCoderInput(oldReferencedParameter);

         if (coderInput == null)
         {
            return false;
         }

         CreateGap(coderInput);

         coderInput.ReferencedParameter = newReferencedParameter;
         _MachineStateSetup.UpdateLimits();

         return true;
      }

      /// <summary>
      /// This shifts references from coderInput's slot upward by one, stopping at the first empty
      /// slot, so the given slot is free for the caller to fill. If no slot is empty, the last
      /// reference is dropped.
      /// </summary>
      private void CreateGap(StateCoderInput coderInput)
      {
         // Traced for slots A, B, empty, starting at slot 0: slot 0 becomes empty and carries A;
         // slot 1 takes A and carries B; slot 2 takes B and carries nothing, so the loop stops.
         CLParameterBase param = null;
         for (int i = coderInput.Index; i < CoderInputs.Count; i++)
         {
            StateCoderInput input = CoderInputs[i];

            CLParameterBase temp = input.ReferencedParameter;
            input.ReferencedParameter = param;
            param = temp;

            if (param == null)
            {
               break;
            }
         }
      }

      /// <summary>
      /// This shifts every reference after coderInput down by one slot and empties the last slot.
      /// For example, if slots hold A,B,C and the given input is at slot 0, they end up as
      /// B,C,null. It never clears coderInput itself, so callers must set it to null first when
      /// they mean to remove it.
      /// </summary>
      private void FillGap(StateCoderInput coderInput)
      {
         // nullObserved is set only after the given slot's own turn, so copying starts with the
         // next slot: each later value moves into the slot before it, and its own slot is emptied.
         // When the given input is the last slot, nothing moves.
         bool nullObserved = false;
         StateCoderInput prevInput = null;
         foreach (var input in CoderInputs)
         {
            if (nullObserved)
            {
               prevInput.ReferencedParameter = input.ReferencedParameter;
               input.ReferencedParameter = null;
            }

            if (input == coderInput)
            {
               nullObserved = true;
            }

            prevInput = input;
         }
      }

      /// <summary>
      /// Counts through OccupiedInputs, which builds a new list each time; returns 0 without a
      /// setup.
      /// </summary>
      public int NumberOfOccupiedInputs
      {
         get 
         {
            if (!HasMachineStateSetup)
            {
               return 0;
            }

            return OccupiedInputs.Count; 
         }
      }

      /// <summary>
      /// Returns the lowest-index free slot, so new inputs fill gaps before later slots.
      /// </summary>
      private StateCoderInput GetFreeCoderInput()
      {
         foreach (var input in CoderInputs)
         {
            if (!input.IsAllocated)
            {
               return input;
            }
         }
         return null;
      }

      /// <summary>
      /// Exposes the private lookup through the ICoderInput interface; returns null when no slot
      /// holds the parameter.
      /// </summary>
      public ICoderInput GetStateCoderInput(CLParameterBase referencedParameter)
      {
         return GetCoderInput(referencedParameter);
      }

      /// <summary>
      /// Null is rejected first because GetCoderInput(null) matches the first free slot, which
      /// would make null look referenced whenever a slot is free.
      /// </summary>
      public bool IsReferenced(CLParameterBase referencedParameter)
      {
         if (referencedParameter == null)
         {
            return false;
         }
         return (GetCoderInput(referencedParameter) != null);
      }

      /// <summary>
      /// Matches with ==, so a null argument returns the first free slot. Only the first match is
      /// returned; CheckDeviceParameter removes repeated references.
      /// </summary>
      private StateCoderInput GetCoderInput(CLParameterBase referencedParameter)
      {
         foreach (var input in CoderInputs)
         {
            if (referencedParameter == input.ReferencedParameter)
            {
               return input;
            }
         }
         return null;
      }

      #endregion


      #region CLModbusData

      /// <summary>
      /// Holds the Modbus state for one SMM: layout items, the register range, links to the owner's
      /// format and address parameters, and a change flag whose rise raises ModbusLayoutHasChanged.
      /// </summary>
      public class CLModbusData
      {
         private MODBUSLAYOUT[] _ModbusLayoutItems;

         private bool _Overwrite;

         private CLLookupParameter _RS232Format;
         private CLLookupParameter _RS485Format;
         private CLIntegerParameter _RS232SlaveAddress;
         private CLIntegerParameter _RS485SlaveAddress;

         /// <summary>
         /// Nothing in this class sets it back to false, so once it is true, later assignments of
         /// true raise no event; it must be set to false before the event can fire again.
         /// </summary>
         private bool _HasChanged;

         public event EventHandler ModbusLayoutHasChanged;

         public CLModbusData()
         {
         }

         public MODBUSLAYOUT[] ModbusLayoutItems
         {
            get { return _ModbusLayoutItems; }
            set
            {
               if (value == null)
               {
                  _ModbusLayoutItems = null;
               }
               _ModbusLayoutItems = value;
            }
         }

         /// <summary>
         /// The register defaults hold until ReadFromXmlClass or CopyFrom overwrites them.
         /// </summary>
         private int _StartRegister = 10;
         public int StartRegister
         {
            get { return _StartRegister; }
            set { _StartRegister = value; }
         }

         private int _EndRegister = 2046;
         public int EndRegister
         {
            get { return _EndRegister; }
            set { _EndRegister = value; }
         }

         public bool Overwrite
         {
            get { return _Overwrite; }
            set { _Overwrite = value; }
         }

         public CLLookupParameter RS232Format
         {
            get { return _RS232Format; }
            set { _RS232Format = value; }
         }

         public CLLookupParameter RS485Format
         {
            get { return _RS485Format; }
            set { _RS485Format = value; }
         }

         public CLIntegerParameter RS232SlaveAddress
         {
            get { return _RS232SlaveAddress; }
            set { _RS232SlaveAddress = value; }
         }

         public CLIntegerParameter RS485SlaveAddress
         {
            get { return _RS485SlaveAddress; }
            set { _RS485SlaveAddress = value; }
         }

         public bool HasChanged
         {
            get
            {
               return _HasChanged;
            }

            set
            {
               if (_HasChanged != value)
               {
                  _HasChanged = value;
                  if (_HasChanged)
                  {
                     if (ModbusLayoutHasChanged != null)
                        ModbusLayoutHasChanged(this, EventArgs.Empty);
                  }
               }
            }
         }

         public int LastPosition { get; set; }
      }

      #endregion

      #region Helper keypad and labels
      /// <summary>
      /// Holds the encoded bytes and the OPC URL of one metafile tag. The parameterless constructor
      /// leaves both null; GetMetafileStrings uses it for unused tag slots.
      /// </summary>
      public class CLMetafileString
      {
         private string opcUrl;
         private byte[] contents;
         public byte[] Contents { get { return contents; } }
         public string OPCUrl { get { return opcUrl; } }
         public CLMetafileString()
         {
         }

         public CLMetafileString(int codepage, string opcUrl, string contents)
         {
            this.opcUrl = string.IsNullOrEmpty(opcUrl) ? string.Empty : opcUrl;
            // Encoding.GetEncoding throws for a codepage number that the platform does not
            // support.
            var encoding = System.Text.Encoding.GetEncoding(codepage,
               new System.Text.EncoderReplacementFallback("?"),
               new System.Text.DecoderReplacementFallback("?"));

            // Null or empty text gives null contents, not an empty array. Characters the codepage
            // cannot encode become '?'.
            this.contents = (string.IsNullOrEmpty(contents) == true) ? null : this.contents = encoding.GetBytes(contents);
         }
      }
      #endregion

      /// <summary>
      /// The values index both the counters in VariableLoadRecord and the columns of each
      /// SMMLoadTable row. For example, row "(2,1,0,1)" allows 2 VibrationISO, 1 VibrationVar, 0
      /// Position and 1 Speed loads, and 0 Harmonics and Eccentricity because missing columns count
      /// as 0. Count sizes the counter array.
      /// </summary>
      public enum SMMLoadTypes
      {
         VibrationISO = 0,
         VibrationVar = 1,
         Position = 2,
         Speed = 3,
         Harmonics = 4,
         Eccentricity = 5,
         Count = 6
      };
   }
}
