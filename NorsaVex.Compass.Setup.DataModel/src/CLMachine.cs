/*
 * Represents a machine node in the setup tree whose children are channels. It keeps virtual
 * adapted measurements on those channels in step with a controlling SMM. Setting ControllingSm,
 * inserting a channel or calling UpdateVirtualAdaptedMeasurements walks each channel's machine
 * states. Where the channel belongs to the controlling SMM and has a visible CmHwDSP primary
 * measurement, each state enabled in the SMM gets a virtual adapted measurement; otherwise virtual
 * ones are removed and emptied states are dropped. CreateReferences creates the machine state
 * setup when absent, registers this machine with its CMM and SMM, and subscribes to changes of the
 * SMM parameter; ReleaseReferences undoes these steps. The modified flags, Clear and node keys
 * combine the base element with the machine state setup, and members such as IsModified use that
 * setup without a null check.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using NorsaVex.Compass;
using NorsaVex.Compass.Setup;
using NorsaVex.Compass.Setup.DataModel.Validation;
using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.DataModel
{
    /// <summary>
    /// Maskingen
    /// </summary>
    [CLXmlNodeName("Machine")]
    public class CLMachine : CLElementBase, IVerifiable
    {

        /// <summary>
        /// Machine state setup owned by this machine, created in CreateReferences when not already
        /// present; MachineStateSetup returns it only while no controlling SMM is set.
        /// </summary>
        protected CLMachineStateSetup _MachineStateSetup;

        /// <summary>
        /// Max amount of setupnumbers per machinestate
        /// </summary>
        public const int MaxSetupNumber = 1000;
        /// <summary>
        /// Min amount of setupnumbers per machinestate
        /// first # should be 1 
        /// </summary>
        public const int MinSetupNumber = 1;

        /// <summary>
        /// Starts as an unnamed node with NodeId -1.
        /// </summary>
        public CLMachine()
        {
            Initialize(-1, null);
        }

        /// <summary>
        /// Initialier
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        private void Initialize(int id, string name)
        {
            NodeId = id;
            NodeName = name;
        }

        /// <see cref="CLSetupBase.GetXmlName" />
        public override string GetXmlName() { return "Machine"; }
        /// <summary>
        /// NodeIdStyleType
        /// </summary>
        /// <returns></returns>
        public override bool HasUniqueId() { return true; }
        /// <summary>
        /// Returns which nodes should be unique in the active path
        /// </summary>
        /// <returns>true or false</returns>
        public override bool HasUniqueName() { return true; }

        /// <summary>
        /// Reference to cmm
        /// </summary>
        protected CLReferenceParameter CMMRefParam
        {
            // The as-cast gives null when the CMMName entry is not a CLReferenceParameter; both
            // the getter and the setter of CMM guard against that null.
            get { return ParameterList[EOtherParameterNames.CMMName] as CLReferenceParameter; }
        }

        /// <summary>
        /// Reference to the default cmm used for this machin
        /// </summary>
        public CLCMM CMM
        {
            // Null when there is no reference parameter or when its reference is not a CLCMM.
            get 
            {
                if (CMMRefParam != null)
                   return CMMRefParam.Reference as CLCMM;
                return null;
            }
            set
            {
                // Keeps the link in both directions: this machine is detached from the previously
                // referenced CMM, the new reference is stored, and this machine is added to the
                // new CMM only if IndexOf shows it is not already there, so repeated assignments
                // add no duplicates. When the parameter is absent, the assignment is ignored.
                if (CMMRefParam != null)
                {
                    if (CMMRefParam.Reference != null)
                        CMMRefParam.Reference.Remove(this);

                    CMMRefParam.Reference = value;

                    if ((value != null) && (value.IndexOf(this) < 0))
                        value.Add(this);
                }
            }
        }

        /// <summary>
        /// Reads from this machine's own setup field rather than MachineStateSetup, so a
        /// controlling SMM's setup is not consulted for the name.
        /// </summary>
        public String GetMachineStateName(int machineStateIndex)
        {
            return _MachineStateSetup.GetMachineStateName(machineStateIndex);
        }

        /// <summary>
        /// While a controlling SMM is assigned, its machine state setup replaces this machine's
        /// own, so states and enable flags come from the SMM.
        /// </summary>
        public CLMachineStateSetup MachineStateSetup
        {
            get
            {
                if (ControllingSm == null)
                    return _MachineStateSetup;
                else
                    return ControllingSm.MachineStateSetup;
            }
        }

        public CLSMM ControllingSm
        {
            get { return ControllingSmParameter.Reference as CLSMM; }
            set
            {
                // ControllingSm and CreateReferences use this parameter without a null check, so
                // the ControllingSM entry must exist as a CLReferenceParameter.
                CLReferenceParameter param = ControllingSmParameter;

                // Assigning the current value does nothing. Otherwise the old SMM first drops this
                // machine from its following machines. A new SMM without the MeasuringGroup module
                // flag is reported through the error handler's Debug, the reference is cleared,
                // and the method returns before the virtual measurements are recomputed.
                if (param.Reference == value)
                    return;

                CLSMM oldSmm = param.Reference as CLSMM;
                if (oldSmm != null)
                    oldSmm.RemoveFollowingMachine(this);

                if (value == null)
                    param.Reference = null;
                else
                {
                    if (!value.ModuleFlags(EModuleFlags.MeasuringGroup))
                    {
                        ErrorHandler.GetInstance().Debug(new BaseException(string.Format("{0} is not a controlling smm", value.NodeName)));
                        param.Reference = null;
                        return;
                    }

                    param.Reference = value;
                }

                // Both the setup in use and the set of qualifying channels depend on the
                // controlling SMM, so every channel is reprocessed.
                UpdateVirtualAdaptedMeasurements();
            }
        }

        /// <summary>
        /// Handler for the ValueChanged event of the controlling SMM parameter, subscribed in
        /// CreateReferences. Whenever it fires, it adds this machine to the following machines of
        /// the currently referenced SMM, which the ControllingSm setter itself does not do.
        /// </summary>
        void ControllingSmChanged(object sender, EventArgs e)
        {
            if (ControllingSm != null)
                ControllingSm.AddFollowingMachine(this);
        }

        CLReferenceParameter ControllingSmParameter
        {
            get { return ParameterList[EOtherParameterNames.ControllingSM] as CLReferenceParameter; }
        }

        /// <summary>
        /// Runs the per-channel update for each element that is a CLChannel and skips all other
        /// element types.
        /// </summary>
        public void UpdateVirtualAdaptedMeasurements()
        {
            foreach (var element in ElementList)
            {
                var channel = element as CLChannel;
                if (channel != null)
                    UpdateVirtualAdaptedMeasurements(channel);
            }
        }

        public void UpdateVirtualAdaptedMeasurements(CLChannel channel)
        {
            // Undvik verifiering och kryss för saker som inte laddats; vid laddning uppdateras på nytt.
            if (!IsLoaded)
                return;

            // A channel keeps virtual measurements only if it qualifies under
            // CanHaveVirtualAdaptedMeasurements, a controlling SMM is set, and the channel's
            // Module is that SMM. If any of these fails, virtual measurements are stripped from
            // every machine state of the channel.
            if (!CanHaveVirtualAdaptedMeasurements(channel) || ControllingSm == null || channel.Module != ControllingSm)
            {
                foreach (var entry in channel.MachineStateList)
                {
                    var machineState = entry as CLMachineState;
                    if (machineState != null)
                        RemoveVirtualAdaptedMeasurements(channel, machineState);
                }
            }
            else
            {
                // Each state defined in the setup is visited by its integer key. A state enabled
                // in the SMM gets a virtual measurement at that state index; a disabled state
                // loses its virtual measurements.
                foreach (DictionaryEntry entry in MachineStateSetup.GetMachineStates())
                {
                    int index = (int) entry.Key;

                    if (MachineStateSetup.IsStateEnabledInSmm(index))
                        AddVirtualAdaptedMeasurement(channel, index);
                    else
                        RemoveVirtualAdaptedMeasurements(channel, index);
                }
            }
        }

        /// <summary>
        /// A missing machine state is created from the current MachineStateSetup and inserted into
        /// the channel at machineStateIndex before the measurement slot is chosen.
        /// </summary>
        void AddVirtualAdaptedMeasurement(CLChannel channel, int machineStateIndex)
        {
            var machineState = GetMachineState(channel, machineStateIndex);
            var virtualSetupNumber = -1;

            if (machineState == null)
            {
                machineState = CLMachineState.Create(MachineStateSetup);
                channel.Insert(machineStateIndex, machineState);
            }
            else
            {
                // Existing virtual measurements are removed, and the Index of the last one removed
                // becomes the slot for the new one.
                var machineStatesToRemove = GetVirtualAdaptedMeasurements(machineState);

                // Återanvänd MID om denna redan finns, vilket  behövs för SMM2:s P3021-historik.
                // Detta förutsätter att STLK ger samma MID till motsvarande adapted på kretsnivå varje gång.
                foreach (CLAdaptedMeasurement measurement in machineStatesToRemove)
                {
                    virtualSetupNumber = measurement.Index;
                    machineState.Remove(measurement);
                }
            }

            // When no earlier virtual measurement exists, the first free slot is taken. For
            // example, a state whose ElementList is [m, null, m] gets 2 from
            // GetFirstFreeSetupNumber, which gives list position 1.
            if (virtualSetupNumber == -1)
            {
                // -1 för +1 i GetFirstFreeSetupNumber.
                virtualSetupNumber = GetFirstFreeSetupNumber(machineState) - 1;
            }

            // Only an empty slot receives the new virtual measurement; a slot already holding an
            // element is left as it is.
            if (machineState.ElementList[virtualSetupNumber] == null)
            {
                var adaptedMeasurement = CLAdaptedMeasurement.CreateVirtual();
                machineState.Insert(virtualSetupNumber, adaptedMeasurement);
            }
        }

        /// <summary>
        /// Looks the state up by its index and delegates; a missing state leads to no change.
        /// </summary>
        void RemoveVirtualAdaptedMeasurements(CLChannel channel, int machineStateIndex)
        {
            var machineState = GetMachineState(channel, machineStateIndex);
            RemoveVirtualAdaptedMeasurements(channel, machineState);
        }

        static void RemoveVirtualAdaptedMeasurements(CLChannel channel, CLMachineState machineState)
        {
            if (machineState != null)
            {
                // The virtual measurements are collected into a separate list first, so removing
                // them does not alter the collection being enumerated.
                foreach (var ams in GetVirtualAdaptedMeasurements(machineState))
                    machineState.Remove(ams);

                // A state left with no elements is removed from the channel, so channels keep no
                // empty states.
                if (machineState.ElementList.Count <= 0)
                    channel.Remove(machineState);
            }
        }

        /// <summary>
        /// Returns the adapted measurements carrying the Virtual flag in list order; the list is
        /// empty when there are none.
        /// </summary>
        static IList<CLAdaptedMeasurement> GetVirtualAdaptedMeasurements(CLMachineState machineState)
        {
            var result = new List<CLAdaptedMeasurement>();

            foreach (var entry in machineState.ElementList)
            {
                var measurement = entry as CLAdaptedMeasurement;
                if (measurement != null && measurement.MeasurementFlags(EMeasurementFlags.Virtual))
                    result.Add(measurement);
            }

            return result;
        }

        /// <summary>
        /// Matches on the state's Index property, not its position in MachineStateList; returns
        /// null when nothing matches.
        /// </summary>
        static CLMachineState GetMachineState(CLChannel channel, int machineStateIndex)
        {
            foreach (var entry in channel.MachineStateList)
            {
                var machineState = entry as CLMachineState;
                if (machineState != null && machineState.Index == machineStateIndex)
                    return machineState;
            }

            return null;
        }

        /// <summary>
        /// Treats Index as 0-based and the result as 1-based, so +2 means "one past the highest
        /// used number". For example, a highest Index of 4 (setup 5) gives 6. A null state, or one
        /// with no non-null measurements, gives MinSetupNumber.
        /// </summary>
        public static int GetNextFreeSetupNumber(CLMachineState ms)
        {
            if (ms != null)
            {
                int highestSetup = -1;
                

                foreach (CLAdaptedMeasurement aMeas in ms.ElementList)
                {
                    if (aMeas != null && aMeas.Index > highestSetup)
                        highestSetup = aMeas.Index;
                }

                if (highestSetup < 0)
                    return MinSetupNumber;

                // Caps the result at MaxSetupNumber: a highest Index of 998 gives 1000, and 999
                // also gives 1000.
                if (highestSetup + 2 > MaxSetupNumber)
                    return MaxSetupNumber;
                
                return highestSetup + 2;
            }

            return MinSetupNumber;
        }

        /// <summary>
        /// Returns the 1-based number of the first null slot, or one past the end when no slot is
        /// null. For example, Count 3 with slot 1 null gives 2, and Count 3 fully filled gives 4. A
        /// null state gives MinSetupNumber, and 1000 or more entries give MaxSetupNumber without
        /// scanning.
        /// </summary>
        public static int GetFirstFreeSetupNumber(CLMachineState ms)
        {
            if (ms != null)
            {
                int entryCount = ms.ElementList.Count;
                // 1 kommer adderas så ta bort från check
                if (entryCount + 1 > MaxSetupNumber)
                    return MaxSetupNumber;

                for (int i = 0; i < entryCount; i++)
                {
                    if (ms.ElementList[i] == null)
                        return (i + 1); // Ta bort -1, listan är 0 baserad
                }

                return ms.ElementList.Count + 1;
            }

            return MinSetupNumber;
        }

        #region RefreshFlags

        /// <summary>
        /// Indicates the state of the setup
        /// Concidered transient
        /// Used to represent grey/red/green led on
        /// device concerning setups
        /// </summary>
        public override bool IsModified
        {
          get
          {
            // The element counts as modified when either the machine state setup or the base
            // element is; the same rule applies to the device and layout flags below.
            if(MachineStateSetup.IsModified)
              return true;
            return base.IsModified;
          }
        }

        /// <see cref="CLElementBase.ClearModified" />
        public override void ClearModified()
        {
          // Clears both sources that IsModified consults. While a controlling SMM is set, this
          // clears the flags of the SMM's setup, since that is the object MachineStateSetup
          // returns.
          base.ClearModified();
          MachineStateSetup.ClearModified();
        }

        /// <summary>
        /// Device been changed
        /// </summary>
        public override bool IsDeviceModified
        {
          get
          {
            // Combines the setup's and the base's device flags in the same way as IsModified.
            if(MachineStateSetup.IsDeviceModified)
              return true;
            return base.IsDeviceModified;
          }
        }

        /// <see cref="CLElementBase.ClearDeviceModified" />
        public override void ClearDeviceModified()
        {
          base.ClearDeviceModified();
          MachineStateSetup.ClearDeviceModified();
        }

        /// <summary>
        /// Layout been changed
        /// </summary>
        public override bool IsLayoutModified
        {
          get
          {
            // Combines the setup's and the base's layout flags in the same way as IsModified.
            if(MachineStateSetup.IsLayoutModified)
              return true;
            return base.IsLayoutModified;
          }
        }

        /// <see cref="CLElementBase.ClearLayoutModified" />
        public override void ClearLayoutModified()
        {
          base.ClearLayoutModified();
          MachineStateSetup.ClearLayoutModified();
        }
        #endregion

        #region Referenses

        /// <see cref="CLElementBase.UpdateAllNodeKey" />
        public override void UpdateAllNodeKey()
        {
          base.UpdateAllNodeKey();
          // Also refreshes the keys inside whichever machine state setup is currently in use.
          MachineStateSetup.UpdateAllNodeKey();
        }


        /// <see cref="CLMemberBase.CreateReferences" />
        public override void CreateReferences()
        {

            // Part of initialization, make sure settings is before created referense
            base.CreateReferences();

            // When no setup exists, a new one is created, owned by this machine and marked loaded.
            // An existing setup builds its own references instead.
            if (_MachineStateSetup == null)
            {
              _MachineStateSetup = CLMachineStateSetup.Create();
              _MachineStateSetup.Owner = this;
              _MachineStateSetup.IsLoaded = true;
            }
          else
              _MachineStateSetup.CreateReferences();
            
            // Rules are activated on this machine's own setup in both cases; ReleaseReferences
            // deactivates them.
            _MachineStateSetup.ActivateRules();

            // Registers this machine with its CMM and its controlling SMM, the same links the CMM
            // setter and ControllingSmChanged maintain afterwards.
            if (CMMRefParam.Reference != null)
                CMMRefParam.Reference.Add(this);

            if (ControllingSm != null)
                ControllingSm.AddFollowingMachine(this);

            // Later changes of the controlling SMM reference reach ControllingSmChanged through
            // this subscription; ReleaseReferences removes it.
            ControllingSmParameter.ValueChanged += ControllingSmChanged;
        }


        /// <see cref="CLElementBase.UpdateReferences" />
        public override void UpdateReferences()
        {
            base.UpdateReferences();

            // Only this machine's own setup is updated, and only when it exists; a controlling
            // SMM's setup is not touched here.
            if (_MachineStateSetup != null)
                _MachineStateSetup.UpdateReferences();
        }

        /// <see cref="CLMemberBase.ReleaseReferences" />
        public override void ReleaseReferences()
        {
            // Reverses CreateReferences: rules are turned off and the setup's references released,
            // then this machine is detached from its CMM and controlling SMM and the handler is
            // unsubscribed, all before the base release.
            _MachineStateSetup.DeactivateRules();
            _MachineStateSetup.ReleaseReferences();

            if (CMMRefParam.Reference != null)
                CMMRefParam.Reference.Remove(this);

            if (ControllingSm != null)
                ControllingSm.RemoveFollowingMachine(this);

            ControllingSmParameter.ValueChanged -= ControllingSmChanged;

            // If not calling base, parent will not be release at the end
            base.ReleaseReferences();
        }

        #endregion

        #region Access XML

        /// <see cref="CLSetupBase.Clear" />
        public override void Clear()
        {
          base.Clear();
          // While a controlling SMM is set, this clears the SMM's setup rather than this machine's
          // own.
          MachineStateSetup.Clear();
        }

        /// <see cref="CLElementBase.ReadFromXmlClass" />
        public override void ReadFromXmlClass(XLSetupBase member)
        {
           // Any XML node that is not an XLMachine is ignored and leaves this element unchanged.
           if(!(member is XLMachine))
              return;
         
            base.ReadFromXmlClass(member);
        }

        /// <see cref="CLSetupBase.SaveToXml" />
        /// 
        public override void SaveToXml(CLXmlElement element)
        {
            // Writes a Machine child under the given element and lets the base fill it.
            CLXmlElement rnode = element.AppendChild("Machine");
            base.SaveToXml(rnode);
        }
        #endregion

        #region Edit Actions

        public override bool CanCopy(CLMemberBase source, out string reason)
        {
            // Copying into a machine is always refused with this reason text, and CopyFrom is
            // empty.
            reason = "Paste Settings disabled: This type can not be copied";
            return false;
        }

        public override void CopyFrom(CLMemberBase source)
        {
        }

        public override void Insert(int index, IMember member)
        {
            // Channels bypass base.Insert: they go straight into ElementList, and their virtual
            // measurements are then computed against this machine.
            if (member is CLChannel)
            {
                ElementList.InsertRef(index, member); // Insert in this list until we know that this new channel is valid.
                UpdateVirtualAdaptedMeasurements((CLChannel)member);
            }
            else
                base.Insert(index, member);
        }

        #endregion


        #region IVerifiable implementation

        public XLMessage[] Verify()
        {
            var messages = new List<XLMessage>();

            // A non-default machine without a CMM is an error only when it has at least one
            // channel whose IsImexChannel is false; a machine whose channels are all Imex channels
            // needs no CMM.
            if (!IsDefault && CMM == null)
            {
                bool hasInactiveChannel = false;
                foreach (var channelEntry in ElementList)
                {
                    if (channelEntry is CLChannel &&  !(channelEntry as CLChannel).IsImexChannel)
                    {
                        hasInactiveChannel = true;
                        break;
                    }
                }

                if (hasInactiveChannel)
                    messages.Add(new XLMessage(XTMessageType.Error, CLTextRepository.Instance.GetTextFormatString("Validate.Machine.NoCmm")));
            }

            // With a controlling SMM set, every channel must pass IsChannelValid. Every qualifying
            // channel of that SMM must also have a virtual measurement in each state enabled in
            // the SMM, and each missing one adds an error naming the channel.
            if (ControllingSm != null)
            {
                foreach (var channelEntry in ElementList)
                {
                    var channel = channelEntry as CLChannel;

                    if (channel != null && !IsChannelValid(channel))
                        messages.Add(new XLMessage(XTMessageType.Error, CLTextRepository.Instance.GetTextFormatString("Validate.Machine.InvalidVibrationChannel", channel.NodeName, NodeName)));

                    if (channel != null && channel.Module == ControllingSm && CanHaveVirtualAdaptedMeasurements(channel))
                    {
                        foreach (DictionaryEntry entry in MachineStateSetup.GetMachineStates())
                        {
                            var index = (int)entry.Key;
                            if (MachineStateSetup.IsStateEnabledInSmm(index))
                            {
                                bool hasVirtualMeasurement = false;

                                // The machine state is found by matching Index, as elsewhere.
                                var machineState = GetMachineState(channel, index);
                                if (machineState != null)
                                {
                                    foreach (var measurementEntry in machineState.ElementList)
                                    {
                                        var measurement = measurementEntry as CLAdaptedMeasurement;
                                        if (measurement != null && measurement.MeasurementFlags(EMeasurementFlags.Virtual))
                                        {
                                            hasVirtualMeasurement = true;
                                            break;
                                        }
                                    }
                                }

                                if (!hasVirtualMeasurement)
                                    messages.Add(new XLMessage(XTMessageType.Error, CLTextRepository.Instance.GetTextFormatString("Validate.Machine.MissingVirtual", channel.NodeName)));
                            }
                        }
                    }
                }
            }

            // The machine state setup must also be Cvm compatible while a controlling SMM is set.
            if (ControllingSm != null && !MachineStateSetup.IsCvmCompatible)
                messages.Add(new XLMessage(XTMessageType.Error, CLTextRepository.Instance.GetTextFormatString("Validate.Machine.CvmIncompatible", ControllingSm.NodeName, NodeName)));

            // When no problems are found, the method returns null rather than an empty array.
            if (messages.Count > 0)
                return messages.ToArray();

            return null;
        }

        #endregion

        /// <summary>
        /// A channel that cannot have virtual measurements is always valid. A channel that can must
        /// have the controlling SMM as its Module; with no SMM set, that holds only when its Module
        /// is null.
        /// </summary>
        public bool IsChannelValid(CLChannel channel)
        {
            return !CanHaveVirtualAdaptedMeasurements(channel) || (channel.Module == ControllingSm);
        }

        /// <summary>
        /// A channel qualifies when it has a CmHwDSP primary measurement that is both HierVisible
        /// and ResVisible.
        /// </summary>
        public static bool CanHaveVirtualAdaptedMeasurements(CLChannel channel)
        {
            CLPrimaryMeasurement primaryMeasurement = GetPrimaryForVirtual(channel);
            return primaryMeasurement != null && primaryMeasurement.HierVisible && primaryMeasurement.ResVisible;
        }

        /// <summary>
        /// Returns the first primary measurement in the channel with the CmHwDSP flag, or null when
        /// there is none.
        /// </summary>
        private static CLPrimaryMeasurement GetPrimaryForVirtual(CLChannel channel)
        {
            foreach (var entry in channel.ElementList)
            {
                var m = entry as CLPrimaryMeasurement;
                if (m != null && m.MeasurementFlags(EMeasurementFlags.CmHwDSP))
                    return m;
            }
            return null;
        }

        #region Navigate
        /// <see cref="CLElementBase.Navigate" />
        public override IMember Navigate(CLNavigationPath path)
        {
            if (path == null)
                throw new ArgumentNullException("path");

            IMember retNode = this;
            try
            {
                // An empty path returns this machine. A ChildMarker carries a 1-based index, so 1
                // becomes 0; a PositionMarker's MachineIndex is used as it is. Both pick a channel
                // through ChannelByIndex in name order and continue navigating into it with the
                // rest of the path. Other markers go to the base.
                if (path.Count > 0)
                {
                    CLNavigationPath.Marker uidx = path.Peek;
                    int index = 0;

                    if (uidx is CLNavigationPath.ChildMarker)
                    {
                        index = ((CLNavigationPath.ChildMarker)path.Pop()).Index - 1;

                        // Changed to use chanenlList
                        if (index >= 0 && ChannelByIndex(index) is CLElementBase)
                            retNode = (ChannelByIndex(index) as CLElementBase).Navigate(path);
                        else
                            retNode = null;
                    }
                    else if (uidx is CLNavigationPath.PositionMarker)
                    {
                        index = ((CLNavigationPath.PositionMarker)path.Pop()).MachineIndex;

                        // Changed to use chanenlList
                        if (index >= 0 && ChannelByIndex(index) is CLElementBase)
                            retNode = (ChannelByIndex(index) as CLElementBase).Navigate(path);
                        else
                            retNode = null;
                    }
                    else
                        retNode = base.Navigate(path);
                }
            }
            catch
            {
                // Any exception during navigation makes the result null instead of propagating.
                retNode = null;
            }

            return retNode;
        }
        /// <summary>
        /// Get index by channel name
        /// </summary>
        /// <param name="channel"></param>
        /// <returns></returns>
        public int ChannelIndex(CLElementBase channel)
        {
            // Uses the position in the same sorted name list as ChannelByIndex, and gives -1 when
            // the name is absent. The ElementList fallback is used only when the list holds no
            // non-null elements.
            ArrayList chans = getChannelNames();
            if (chans.Count > 0)
                return chans.IndexOf(channel.NodeName);
            else
                return ElementList.IndexOf(channel);
        }
        /// <summary>
        /// Get CLChannel by index
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public IMember ChannelByIndex(int index)
        {
            // An index inside the sorted name list is resolved by looking up that name with
            // FindNodeByName; any other index falls through to direct ElementList access. For
            // example, channels named B, A, C in list order give A for index 0.
            ArrayList chans = getChannelNames();
            if (index >= 0 && index < chans.Count)
                return ElementList.FindNodeByName(null, chans[index] as string);
            else
                return ElementList[index];
        }

        /// <summary>
        /// Collects the NodeName of each non-null element and sorts the names with the default
        /// comparer; this order defines the channel numbering used in navigation.
        /// </summary>
        private ArrayList getChannelNames()
        {
            ArrayList chanList = new ArrayList();
            foreach (CLElementBase i in ElementList)
            {
                if (i != null)
                    chanList.Add(i.NodeName);
            }
            chanList.Sort();
            return chanList;
        }
        #endregion
    }
}
