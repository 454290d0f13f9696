/*
 * Adapts a generic machine-state setup to a CLSMM module. It keeps eight local name/enable
 * parameter pairs (MssMachineState) and links each of the module's machine states to one of them
 * through a StateMapper, so that edits flow both ways. It builds controlling-signal elements from
 * the module's occupied coder inputs and sorts them by coder-input index. Synchronize and
 * UpdateLimits fold the signals' per-state limits into one bitmask per state and push the result
 * to the module. InitMachineStateNameList must fill the mappers before CreateReferences, which
 * wires the event handlers that ReleaseReferences removes again. A counter of inputs used, out of
 * ten, is kept on the empty controlling signal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

using NorsaVex.Compass.Setup.DataModel.Validation;
using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.DataModel
{
    /// <summary>
    /// Machine State Setup for being used in special module 'SMM'.
    /// </summary>
    public class CLSmmMachineStateSetup: CLMachineStateSetup
    {
        /// <summary>
        /// Cap on the sum of coder inputs required by all controlling signals.
        /// AddControllingMeasurement refuses once the sum reaches it, while UpdateCounter and
        /// Verify flag only a sum above it.
        /// </summary>
        internal const int MaximumNumberOfCoderInputs = 10;

        /// <summary>
        /// Built lazily by MssMachineStates and then kept for the lifetime of the object.
        /// </summary>
        private List<MssMachineState> stateList;

        /// <summary>
        /// FillTree uses this test to pick the parameter that a measurement offers as its
        /// selectable signal.
        /// </summary>
        public static bool IsSuperControllingSignal(CLParameterBase parameterBase)
        {
            return parameterBase.IsSelectable(15);
        }

        /// <summary>
        /// Any parameter failing this test goes the CLSuperControllingSignal route in
        /// CreateControllingSignals and CreateControllingSignal.
        /// </summary>
        public static bool IsSingleControllingSignal(CLParameterBase parameterBase)
        {
            return parameterBase.IsSelectable(14);
        }

        /// <summary>
        /// Reads the layout registered for XLMachineStateSetup with type CVMHMVSMM. Any other
        /// result, including null, fails the 'is' test and throws NotImplementedException.
        /// </summary>
        public static CLSmmMachineStateSetup Create()
        {
            var layout = CLLayoutFileProvider.Instance.GetLayoutByType(typeof(XLMachineStateSetup),
                EMachineStateSetupType.CVMHMVSMM);

            if (!(layout is XLMachineStateSetup))
            {
                throw new NotImplementedException();
            }

            var machineStateSetup = new CLSmmMachineStateSetup();

            machineStateSetup.ReadFromXmlClass(layout);

            // When the layout holds no elements, an empty signal from
            // CLControllingSignal.CreateEmpty is added. EmptyControllingSignal looks for it, and
            // UpdateCounter writes to its Counter.
            if (machineStateSetup.ElementList.Count == 0)
            {
                var emptyControllingSinal = CLControllingSignal.CreateEmpty();

                machineStateSetup.Add(emptyControllingSinal);
            }

            return machineStateSetup;
        }

        /// <summary>
        /// One mapper per module machine state, in the order of SMM.MachineStates. Positions in
        /// this unfiltered list are the indices that IsStateEnabledInEditor uses.
        /// </summary>
        private readonly List<StateMapper> stateMappers = new List<StateMapper>();

        /// <summary>
        /// Null when Module is not a CLSMM. Most members below dereference it without checking.
        /// </summary>
        protected CLSMM SMM { get { return Module as CLSMM; } }

        /// <summary>
        /// Returns the first controlling signal measured as NotMeasuredAtAll, or null if there is
        /// none.
        /// </summary>
        private CLControllingSignal EmptyControllingSignal
        {
            get
            {
                foreach (CLElementBase item in ElementList)
                {
                    CLControllingSignal controllingSignal = item as CLControllingSignal;

                    if (controllingSignal != null
                        && controllingSignal.MeasurementType == EMeasurementLimitType.NotMeasuredAtAll)
                    {
                        return controllingSignal;
                    }
                }

                return null;
            }
        }


        /// <summary>
        /// Entry i pairs MS(i+1)_Name with MS(i+1)_Enable and carries index i, so the indices run 0
        /// to 7. StateMapper.Initalize matches module states against these indices. The count of
        /// eight also sets the length of the limit array in UpdateLimits.
        /// </summary>
        private IList<MssMachineState> MssMachineStates
        {
            get
            {
                if (stateList == null)
                {
                    stateList = new List<MssMachineState>
                    {
                        new MssMachineState(this, 0,
                            ParameterList[EMachineStateParameterNames.MS1_Name],
                            ParameterList[EMachineStateParameterNames.MS1_Enable]),
                        new MssMachineState(this, 1,
                            ParameterList[EMachineStateParameterNames.MS2_Name],
                            ParameterList[EMachineStateParameterNames.MS2_Enable]),
                        new MssMachineState(this, 2,
                            ParameterList[EMachineStateParameterNames.MS3_Name],
                            ParameterList[EMachineStateParameterNames.MS3_Enable]),
                        new MssMachineState(this, 3,
                            ParameterList[EMachineStateParameterNames.MS4_Name],
                            ParameterList[EMachineStateParameterNames.MS4_Enable]),
                        new MssMachineState(this, 4,
                            ParameterList[EMachineStateParameterNames.MS5_Name],
                            ParameterList[EMachineStateParameterNames.MS5_Enable]),
                        new MssMachineState(this, 5,
                            ParameterList[EMachineStateParameterNames.MS6_Name],
                            ParameterList[EMachineStateParameterNames.MS6_Enable]),
                        new MssMachineState(this, 6,
                            ParameterList[EMachineStateParameterNames.MS7_Name],
                            ParameterList[EMachineStateParameterNames.MS7_Enable]),
                        new MssMachineState(this, 7,
                            ParameterList[EMachineStateParameterNames.MS8_Name],
                            ParameterList[EMachineStateParameterNames.MS8_Enable])
                    };
                }

                return stateList;
            }
        }

        /// <summary>
        /// In non-CVM mode this returns the stateMappers list itself. Otherwise it returns a new
        /// list that keeps the mappers whose IsCvmCompatibleState is true, in their original order.
        /// Positions therefore shift: with mappers 0 to 4 and mapper 2 excluded, filtered position
        /// 2 names mapper 3.
        /// </summary>
        private List<StateMapper> StatesFilteredByMode
        {
            get
            {
                if (IsCvmCompatible == false) return stateMappers;

                var filteredList = new List<StateMapper>();
                foreach (var stateMapper in stateMappers)
                {
                    if (stateMapper.IsCvmCompatibleState)
                        filteredList.Add(stateMapper);
                }
                return filteredList;
            }
        }

        // ------------------------------------------------------------------------
        // Overrides from CLMachineStateSetup

        protected override void InitMachineStateNameList()
        {
            // Module states that are otherwise-states get an OtherwiseStateMapper from
            // StateMapper.Create.
            foreach (MachineStateBase machineState in SMM.MachineStates)
            {
                stateMappers.Add(StateMapper.Create(this, machineState));
            }
        }

        /// <summary>
        /// Keys are positions 0 to n-1 in the mode-filtered list, and values are the module state
        /// names.
        /// </summary>
        public override Hashtable GetMachineStates()
        {
            Hashtable hashTable = new Hashtable();
            List<StateMapper> mappedStates = StatesFilteredByMode;
            for (int i = 0; i < mappedStates.Count; i++)
            {
                var stateMapper = mappedStates[i];
                hashTable.Add(i, stateMapper.Name);
            }
            return hashTable;
        }

        /// <summary>
        /// Indexes the unfiltered mapper list, unlike GetMachineStateName. An index out of range
        /// yields false.
        /// </summary>
        public override bool IsStateEnabledInEditor(int machineStateIndex)
        {
            return 0 <= machineStateIndex && machineStateIndex < stateMappers.Count
                && stateMappers[machineStateIndex].IsEnabledInEditor;
        }

        protected override bool IsMachineStateSelectable(int machineStateIndex)
        {
            // Index 5 is never selectable. Index 3 is selectable only if module state 7 is enabled
            // as well as state 3 itself.
            if (5 == machineStateIndex) return false;
            if (3 == machineStateIndex && !SMM.IsStateEnabled(7)) return false;
            return SMM.IsStateEnabled(machineStateIndex);
        }

        public override bool IsStateEnabledInSmm(int machineStateIndex)
        {
            // Index 5 is answered by module state 7, so IsStateEnabledInSmm(5) returns
            // SMM.IsStateEnabled(7). Every other index passes through unchanged.
            if (5 == machineStateIndex) machineStateIndex = 7;
            return SMM.IsStateEnabled(machineStateIndex);
        }

        public override int NumberOfMachineStates
        {
            get
            {
                // Returns 8 (the count of local states) in non-CVM mode and a fixed 5 in CVM mode.
                if (IsCvmCompatible == false) return MssMachineStates.Count;
                return 5;
            }
        }

        public override string GetMachineStateName(int machineStateIndex)
        {
            // Positions refer to the mode-filtered list. An index outside it returns an empty
            // string.
            if (machineStateIndex >= 0 && machineStateIndex < StatesFilteredByMode.Count)
                return StatesFilteredByMode[machineStateIndex].Name;
            return string.Empty;
        }

        public override bool IsCvmCompatible
        {
            // Reads the local CVMCompatible parameter, not the module flag. CreateReferences and
            // UpdateMachineStateSetup copy the module flag into it, and OnCvmCompatParamChanged
            // copies it back.
            get { return ParameterList[EMachineStateParameterNames.CVMCompatible].B; }
        }

        // ------------------------------------------------------------------------
        // Stuff related to detailed setup

        public void UpdateMachineStateSetup()
        {
            // remove the old ones
            foreach (var element in ElementList)
            {
                // Every controlling signal is handed to Remove, which itself keeps the one
                // measured as NotMeasuredAtAll.
                if (element is CLControllingSignal)
                {
                    Remove(element as IMember);
                }
            }

            // The local flag takes the module's value first, and all eight local states then apply
            // it without renaming. Names are refreshed from the module states before the signals
            // are rebuilt and the counter is recomputed.
            bool cvmCompat = SMM.IsCvmCompatible;
            ParameterList[EMachineStateParameterNames.CVMCompatible].B = cvmCompat;
            foreach (MssMachineState mssState in MssMachineStates)
            {
                mssState.SetCvmCompatible(cvmCompat, false);
            }
            foreach (StateMapper stateMapper in stateMappers)
            {
                stateMapper.UpdateStateName();
            }

            // create the new ones
            CreateControllingSignals();
            UpdateCounter();
        }

        private void CreateControllingSignals()
        {
            List<CLControllingSignal> signalCollector = new List<CLControllingSignal>();

            // create the signals and store them in the signalCollector list
            List<ICoderInput> superSignalParamList = new List<ICoderInput>();
            // Each occupied input whose parameter passes IsSingleControllingSignal becomes its own
            // signal. All the others are collected and handed together to
            // CLSuperControllingSignal.Create, which yields the super signals.
            foreach (CLSMM.StateCoderInput parameter in SMM.OccupiedInputs)
            {
                if (IsSingleControllingSignal(parameter.ReferencedParameter))
                {
                    signalCollector.Add(CLControllingSignal.Create(parameter));
                }
                else
                {
                    superSignalParamList.Add(parameter);
                }
            }

            foreach (CLSuperControllingSignal superControllingSignal in CLSuperControllingSignal.Create(superSignalParamList))
            {
                signalCollector.Add(superControllingSignal);
            }
            
            // sort the master list
            signalCollector.Sort(new ControllingSignalSorter(SMM));

            // attach the new ones
            foreach (CLControllingSignal controllingSignal in signalCollector)
            {
                // Signals are added in the order set by ControllingSignalSorter, that is by the
                // coder-input index of their first signal.
                Add(controllingSignal);
            }
        }

        public void Synchronize()
        {
            // Each controlling signal is synchronized with false, and only afterwards are the
            // combined limits recomputed and pushed to the module.
            foreach (CLElementBase item in ElementList)
            {
                var controllingSignal = item as CLControllingSignal;

                if (controllingSignal != null)
                    controllingSignal.Synchronize(false);
            }
            UpdateLimits();
        }

        public void UpdateStateNames()
        {
            // Without a module this does nothing. Otherwise each of the eight name parameters
            // receives the name that SMM.GetCvmStateName returns for that state.
            if (Module != null)
            {
                foreach (MssMachineState state in MssMachineStates)
                {
                    state.NameParameter.S = SMM.GetCvmStateName(state);
                }
            }
        }

        /// <summary>
        /// Internally called by Synchronize()
        /// </summary>
        public void UpdateLimits()
        {
            // Builds one int per local state, merging into slot k the coder input's bitmask for
            // each child's k-th limit via BitHelper.LimitToBits. Only measured signals count, and
            // only children whose parameter the module references. If any limit is Active or
            // Inactive, slots still at 0 become DisabledBits and the array goes to
            // SetConfiguration. Otherwise SetNoConfiguration is called. For example, if the only
            // set limit is Active in slot 1, slot 1 holds its merged bits and the other seven
            // slots hold DisabledBits.
            if (Module == null) return;

            int[] newLimits = new int[MssMachineStates.Count];
            for (int i = 0; i < newLimits.Length; i++)
            {
                newLimits[i] = 0;
            }

            bool settingEnabled = false;

            foreach (CLElementBase item in ElementList)
            {
                CLControllingSignal controllingSignal = item as CLControllingSignal;

                if (controllingSignal != null &&
                    controllingSignal.MeasurementType != EMeasurementLimitType.NotMeasuredAtAll)
                {
                    // Children are the individual signals of a measured signal, and each carries
                    // its own referenced parameter.
                    foreach (CLControllingSignal signalItem in controllingSignal.Children)
                    {
                        if (SMM.IsReferenced(signalItem.ReferencedParameter))
                        {
                            var coderInput = SMM.GetStateCoderInput(signalItem.ReferencedParameter);

                            // The position of a limit in Limits is the machine-state slot it
                            // contributes to. It restarts at 0 for each child, so children combine
                            // into the same slots.
                            int index = 0;
                            foreach (EMachineStateLimit limitValue in signalItem.Limits)
                            {
                                BitHelper.LimitToBits(coderInput.Bitmask, ref newLimits[index], limitValue);
                                if (EMachineStateLimit.Active == limitValue ||
                                    EMachineStateLimit.Inactive == limitValue)
                                {
                                    settingEnabled = true;
                                }
                                index++;
                            }
                        }
                    }
                }
            }

            if (settingEnabled)
            {
                // Slots that no limit touched are marked disabled, so the module receives an
                // explicit value for every state.
                for (int i = 0; i < newLimits.Length; i++)
                {
                    if (newLimits[i] == 0)
                    {
                        newLimits[i] = BitHelper.DisabledBits;
                    }
                }

                SMM.SetConfiguration(newLimits);
            }
            else
            {
                // no configuration
                SMM.SetNoConfiguration();
            }
        }

        /// <summary>
        /// Called by StateMapper.OnEnableChanged. Only measured signals are touched, so the empty
        /// signal is left alone.
        /// </summary>
        public void EnableLimitsInEditor(int machineStateIndex, bool enable)
        {
            foreach (CLElementBase item in ElementList)
            {
                CLControllingSignal controllingSignal = item as CLControllingSignal;

                if (controllingSignal != null &&
                    controllingSignal.MeasurementType != EMeasurementLimitType.NotMeasuredAtAll)
                {
                    controllingSignal.EnableLimits(machineStateIndex, enable);
                }
            }
        }

        public override void CreateReferences()
        {
            // The local flag and the mapper states are set before the handlers are attached, so
            // these initial writes cannot trigger OnCvmCompatParamChanged.
            base.CreateReferences();

            CLParameterBase cvmCompParameter = ParameterList[EMachineStateParameterNames.CVMCompatible];
            cvmCompParameter.B = SMM.IsCvmCompatible;
            foreach (StateMapper stateMapper in stateMappers)
            {
                stateMapper.UpdateStateName();
                stateMapper.SetCvmCompatible(cvmCompParameter.B, false);
            }

            cvmCompParameter.ValueChanged += OnCvmCompatParamChanged;
            SMM.CoderInputsChanged += OnCoderInputsChanged;
            ElementList.CollectionChanged += OnElementListChanged;
        }

        public override void ReleaseReferences()
        {
            // release machine state parameters
            foreach (StateMapper stateMapper in stateMappers)
            {
                // Dispose detaches each mapper's name and enable handlers. The own handlers,
                // including LimitCountChanged on each super signal that Insert subscribed, are
                // removed before the base releases.
                stateMapper.Dispose();
            }

            ParameterList[EMachineStateParameterNames.CVMCompatible].ValueChanged -= OnCvmCompatParamChanged;
            SMM.CoderInputsChanged -= OnCoderInputsChanged;
            ElementList.CollectionChanged -= OnElementListChanged;
            foreach (var element in ElementList)
            {
                if (element is CLSuperControllingSignal)
                {
                    (element as CLSuperControllingSignal).LimitCountChanged -= OnLimitCountChanged;
                }
            }

            base.ReleaseReferences();
        }

        public override void Insert(int index, IMember member)
        {
            // A member that is not a controlling signal throws here before anything changes. A
            // super signal is subscribed so that changes to its limit count refresh the counter.
            CheckMember(member);

            if (member is CLSuperControllingSignal)
            {
                (member as CLSuperControllingSignal).LimitCountChanged += OnLimitCountChanged;
            }

            base.Insert(index, member);
        }

        public override void Remove(IMember member)
        {
            // A member that is not a controlling signal throws. A super signal has its
            // LimitCountChanged handler detached before the base removes it.
            var controllingSignal = CheckMember(member);

            // The empty controlling signal (measurement type 'NotMeasuredAtAll') is never removed.
            // This way SMM will read an empty string on signal parameter
            // and thus know that we have no machine state configured
            if (controllingSignal.MeasurementType == EMeasurementLimitType.NotMeasuredAtAll)
            {
                return;
            }

            if (member is CLSuperControllingSignal)
            {
                (member as CLSuperControllingSignal).LimitCountChanged -= OnLimitCountChanged;
            }

            base.Remove(member);
        }

        private CLControllingSignal CheckMember(IMember member)
        {
            var controllingSignal = member as CLControllingSignal;
            // A null member also fails the 'is' test and therefore throws the same Exception.
            if (!(member is CLControllingSignal))
            {
                throw new Exception(string.Format("{0} only accepts elements of type {1}",
                    GetType(), typeof(CLControllingSignal)));
            }
            return controllingSignal;
        }

        private void OnCvmCompatParamChanged(object sender, EventArgs e)
        {
            // Reacts to edits of the local flag. It pushes the value to the module, reapplies it
            // to every mapper with renaming, and then resynchronizes the limits.
            bool cvmCompat = ParameterList[EMachineStateParameterNames.CVMCompatible].B;
            SMM.IsCvmCompatible = cvmCompat;
            foreach (StateMapper stateMapper in stateMappers)
            {
                stateMapper.SetCvmCompatible(cvmCompat, true);
            }
            Synchronize();
        }

        private void OnLimitCountChanged(object sender, EventArgs eventArgs)
        {
            UpdateCounter();
        }

        private void OnElementListChanged(object sender, CLExtendedCollectionChangeEventArgs clExtendedCollectionChangeEventArgs)
        {
            UpdateCounter();
        }

        private void OnCoderInputsChanged(object sender, EventArgs eventArgs)
        {
            UpdateCounter();
        }

        /// <summary>
        /// Called when the element list, the module's coder inputs or a super signal's limit count
        /// change. With 7 inputs required the text reads "7 of 10\nInputs used" and the error code
        /// is NoErrors. With 11 the error code becomes ValueOutOfRange, while exactly 10 is still
        /// NoErrors.
        /// </summary>
        private void UpdateCounter()
        {
            string text = "{0} of {1}\nInputs used";
            object[] args = new object[] {NumberOfRequiredInputs, MaximumNumberOfCoderInputs};
            CLParameterBase counterParam = EmptyControllingSignal.Counter;
            counterParam.Val = string.Format(text, args);
            counterParam.ErrorCode = IsInputCapacityExceeded ? EParameterErrors.ValueOutOfRange : EParameterErrors.NoErrors;
        }

        private int NumberOfRequiredInputs
        {
            get
            {
                // Sums the inputs required by every controlling signal in the list, the empty one
                // included.
                int sum = 0;
                foreach (var element in ElementList)
                {
                    CLControllingSignal controllingSignal  = element as CLControllingSignal;
                    if (controllingSignal != null)
                    {
                        sum += controllingSignal.NumberOfRequiredInputs;
                    }
                }
                return sum;
            }
        }

        private bool IsAddingFurtherInputsAllowed
        {
            // Uses a strict comparison, so a total of exactly 10 already blocks adding.
            get { return NumberOfRequiredInputs < MaximumNumberOfCoderInputs; }
        }

        private bool IsInputCapacityExceeded
        {
            // Uses a strict comparison, so only totals above 10 count as exceeded.
            get { return NumberOfRequiredInputs > MaximumNumberOfCoderInputs; }
        }

        public override XLMessage[] Verify()
        {
            // Returns null for a missing or inactive module, and also when neither this check nor
            // the base check produced a message.
            if (Module == null || Module.Active == false) return null;
            List<XLMessage> messageList = new List<XLMessage>();
            if (IsInputCapacityExceeded)
            {
                // The capacity error, when present, comes first, followed by whatever base.Verify
                // returns.
                messageList.Add(new XLMessage(XTMessageType.Error, CLTextRepository.Instance.GetTextFormatString(
                        "Validate.SmmMachineStateSetup.NumberOfInputsExceeded",
                        new object[] {MaximumNumberOfCoderInputs})));
            }
            XLMessage[] baseResults = base.Verify();
            if (baseResults != null) messageList.AddRange(baseResults);
            if (messageList.Count == 0) return null;
            return messageList.ToArray();
        }

        // ------------------------------------------------------------------------
        // IMachineStateSetup interface

        /// <summary>
        /// Initializes the measurement selector
        /// </summary>
        public override void FillTree(TreeView measTree)
        {
            // iterate through channels
            foreach (CLChannel channel in Module.ElementList)
            {
                // Only active channels that are not flagged SMM_Virtual and that have elements are
                // scanned.
                if (channel != null
                    && channel.Active
                    && !channel.ChannelFlags(EChannelFlags.SMM_Virtual)
                    && channel.ElementList.Count > 0)
                {
                    // The channel node is tagged with the channel and added to the tree only if
                    // some measurement node ends up under it.
                    TreeNode channelNode = new TreeNode(channel.NodeName);
                    channelNode.Tag = channel;

                    // iterate through measurements
                    foreach (CLPrimaryMeasurement measurement in channel.ElementList)
                    {
                        // only accept primary measurements
                        if (measurement != null
                            && measurement.Active
                            && measurement.ResVisible)
                        {
                            CLParameterBase descriptionParameter
                                = measurement.ParameterList[EMeasurementParameterNames.Description];

                            // The label reads "NodeName (Description)", with an empty description
                            // when the measurement has no Description parameter.
                            TreeNode treeNode = new TreeNode(
                                string.Format("{0} ({1})",
                                    measurement.NodeName,
                                    descriptionParameter != null ? descriptionParameter.Val : ""));

                            // select machine state input signal
                            CLParameterBase selectedSignal = null;

                            // Parameters are scanned in order, and the first match wins. A
                            // super-signal candidate always qualifies, while a single-signal
                            // candidate qualifies only on a MachineState measurement.
                            foreach (CLParameterBase signal in measurement.ParameterList)
                            {
                                if (IsSuperControllingSignal(signal))
                                {
                                    selectedSignal = signal;
                                    break;
                                }
                                else
                                {
                                    // a machine state measurement is a controlling signal itself
                                    if (measurement.MeasurementType == EPrimaryMeasurementType.MachineState &&
                                        IsSingleControllingSignal(signal))
                                    {
                                        selectedSignal = signal;
                                        break;
                                    }
                                }
                            }

                            // A signal that no existing controlling signal already references
                            // becomes a leaf tagged with that parameter. A fresh node with the
                            // same label is then created for the grouping below.
                            if (selectedSignal != null && !IsSelected(selectedSignal))
                            {
                                treeNode.Tag = selectedSignal;
                                channelNode.Nodes.Add(treeNode);

                                // Start again
                                treeNode = new TreeNode(
                                    string.Format("{0} ({1})",
                                        measurement.NodeName,
                                        descriptionParameter != null ? descriptionParameter.Val : ""));
                            }
                            // The remaining node is tagged with the measurement and is added only
                            // if it gains children. Only CombinedMachineState measurements can
                            // gain children, one for each unused single-signal parameter, so such
                            // a measurement can appear twice: once as a leaf and once as a group.
                            treeNode.Tag = measurement;

                            if (measurement.MeasurementType == EPrimaryMeasurementType.CombinedMachineState)
                            {
                                foreach (CLParameterBase parameter in measurement.ParameterList)
                                {
                                    if (IsSingleControllingSignal(parameter) && !IsSelected(parameter))
                                    {
                                        string signalDesc = CLMachineStateSourceReferenceParameter.GetDisplayString(parameter); 
                                        TreeNode signalNode = new TreeNode(string.Format("{0}", signalDesc));
                                        signalNode.Tag = parameter;
                                        treeNode.Tag = measurement;
                                        treeNode.Nodes.Add(signalNode);
                                    }
                                }
                            }

                            if (treeNode.Nodes.Count > 0)
                            {
                                channelNode.Nodes.Add(treeNode);
                            }
                        }
                    }

                    if (channelNode.Nodes.Count > 0)
                    {
                        measTree.Nodes.Add(channelNode);
                    }
                }
            }
        }

        protected override bool IsSelected(IMember member)
        {
            // ToParameter throws for a member that is not a parameter. The match below compares
            // references, not values.
            var stateParameter = ToParameter(member);

            foreach (CLElementBase element in ElementList)
            {
                if (element is CLControllingSignal
                    && (object)((CLControllingSignal)element).ReferencedParameter == stateParameter)
                {
                    return true;
                }
            }
            return false;
        }

        public override bool IsValidMember(IMember member)
        {
            // Accepts any CLParameterBase, without applying the signal tests used elsewhere.
            return member is CLParameterBase; 
        }

        public override void AddControllingMeasurement(IMember member)
        {
            // The signal is created before the capacity check, so a member that is not a parameter
            // throws even when the capacity is full.
            CLControllingSignal controllingSignal = CreateControllingSignal(member);

            // Only the current total is checked. At 9 inputs, a signal needing 3 is still added,
            // and the resulting 12 is then reported by UpdateCounter and Verify.
            if (!IsAddingFurtherInputsAllowed)
            {
                MessageBox.Show(CLTextRepository.Instance.GetText("MachineStateSetup.Sm.CapacityExceeded.Message"),
                    CLTextRepository.Instance.GetText("MachineStateSetup.Sm.CapacityExceeded.Title"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
                return;
            }

            Add(controllingSignal);
        }

        public override void RemoveControllingMeasurement(CLControllingMeasurement controllingMeasurement)
        {
            // Resynchronizing afterwards makes the module's limit configuration reflect the
            // removal.
            Remove(controllingMeasurement);
            Synchronize();
        }

        public override void ReplaceControllingMeasurement(CLControllingMeasurement controllingMeasurement,
            IMember selectedElement)
        {
            CLControllingSignal newControllingSignal = CreateControllingSignal(selectedElement);
            CLControllingSignal oldControllingSignal = (CLControllingSignal)controllingMeasurement;

            // When the old signal references a parameter, the module swaps that coder input in
            // place.
            if (oldControllingSignal.FirstSignal.ReferencedParameter != null)
            {
                // replace existing coder input
                SMM.ReplaceCoderInput(oldControllingSignal.FirstSignal.ReferencedParameter,
                    newControllingSignal.FirstSignal.ReferencedParameter);
            }
            else
            {
                // replace empty coder input
                CLParameterBase precedessorParameter = null;
                // For an empty slot, the search finds the first later signal, starting at the old
                // one's own position, that references a parameter. That parameter becomes the
                // anchor for SMM.InsertCoderInput, or null is passed if none is found.
                for (int i = oldControllingSignal.Index; i < ElementList.Count; i++)
                {
                    CLControllingSignal controllingSignal = ElementList[i] as CLControllingSignal;
                    if (controllingSignal != null && controllingSignal.FirstSignal.ReferencedParameter != null)
                    {
                        precedessorParameter = controllingSignal.FirstSignal.ReferencedParameter;
                        break;
                    }
                }
                SMM.InsertCoderInput(precedessorParameter, newControllingSignal.FirstSignal.ReferencedParameter);
            }

            int oldIndex = oldControllingSignal.Index;
            // If the old signal is the NotMeasuredAtAll one, Remove keeps it, and the new signal
            // is inserted ahead of it at the same index.
            Remove(oldControllingSignal);
            Insert(oldIndex, newControllingSignal);
        }

        private static CLControllingSignal CreateControllingSignal(IMember member)
        {
            // Throws via ToParameter for a member that is not a parameter. Parameters that fail
            // the single-signal test become super signals.
            CLParameterBase parameter = ToParameter(member);
            if (IsSingleControllingSignal(parameter))
            {
                return CLControllingSignal.Create(parameter);
            }
            else
            {
                return CLSuperControllingSignal.Create(parameter);
            }
        }

        private static CLParameterBase ToParameter(IMember member)
        {
            CLParameterBase parameter = member as CLParameterBase;
            // The 'is' test is false for null as well, and the message reports both the expected
            // type and the actual type.
            if (!(member is CLParameterBase))
            {
                throw new Exception(string.Format("Element was expected to be of type {0} but was {1}",
                    typeof(CLParameterBase), member.GetType()));
            }
            return parameter;
        }

        // ------------------------------------------------------------------------
        // Inner classes

        class StateMapper
        {
            /// <summary>
            /// Links one module machine state to the local MssMachineState with the same Index.
            /// Name edits flow to the module state, and enable edits trigger an update of the
            /// editor limits and the module limits.
            /// </summary>
            private readonly CLSmmMachineStateSetup mss;
            private MssMachineState mssMachineState;
            private readonly MachineStateBase smmMachineState;

            public static StateMapper Create(CLSmmMachineStateSetup mss, MachineStateBase machineState)
            {
                // Otherwise-states get the subclass, which always reports itself as CVM compatible
                // and never as enabled in the editor.
                if (machineState.IsOtherwiseState)
                {
                    return new OtherwiseStateMapper(mss, machineState);
                }
                return new StateMapper(mss, machineState);
            }

            /// <summary>
            /// The index comes from the module state, so EnableLimitsInEditor receives the module's
            /// numbering.
            /// </summary>
            private int Index { get { return smmMachineState.Index; } }

            public string Name { get { return smmMachineState.Name; } }

            public virtual bool IsEnabledInEditor { get { return mssMachineState.Enabled; } }

            public virtual bool IsCvmCompatibleState { get { return mssMachineState.IsCvmCompatibleState; } }

            private StateMapper(CLSmmMachineStateSetup mss, MachineStateBase smmMachineState)
            {
                this.mss = mss;
                this.smmMachineState = smmMachineState;
                // Initalize is virtual and runs inside the base constructor.
                Initalize();
            }

            protected virtual void Initalize()
            {
                // Searches for the local state by index and throws if the module state's index
                // lies outside 0 to 7.
                foreach (var state in mss.MssMachineStates)
                {
                    if (state.Index == smmMachineState.Index)
                    {
                        mssMachineState = state;
                        break;
                    }
                }
                if (mssMachineState == null)
                {
                    throw new Exception(string.Format(
                        "Unable to find corresponding machine state for machine state index {0}.",
                        smmMachineState.Index));
                }

                // The local name is overwritten with the module name before the handlers are
                // attached, so this write cannot reach OnNameChanged.
                mssMachineState.NameParameter.S = smmMachineState.Name;
                mssMachineState.NameParameter.ValueChanged += OnNameChanged;
                mssMachineState.EnableParameter.ValueChanged += OnEnableChanged;
            }

            public void Dispose()
            {
                // Only detaches handlers, with null checks, so it also handles a mapper whose
                // local state was never found.
                if (mssMachineState != null)
                {
                    if (mssMachineState.NameParameter != null)
                    {
                        mssMachineState.NameParameter.ValueChanged -= OnNameChanged;
                    }
                    if (mssMachineState.EnableParameter != null)
                    {
                        mssMachineState.EnableParameter.ValueChanged -= OnEnableChanged;
                    }
                }
            }

            public virtual void UpdateStateName()
            {
                mssMachineState.NameParameter.S = smmMachineState.Name;
            }

            public virtual void SetCvmCompatible(bool isCvmCompatible, bool setNames)
            {
                mssMachineState.SetCvmCompatible(isCvmCompatible, setNames);
            }

            private void OnNameChanged(object sender, EventArgs e)
            {
                // Copies an edited local name onto the module state.
                smmMachineState.Name = mssMachineState.NameParameter.S;
            }

            private void OnEnableChanged(object sender, EventArgs e)
            {
                // Enables or disables that state's limits in every measured signal, then
                // recomputes and pushes the limit bitmasks.
                mss.EnableLimitsInEditor(Index, IsEnabledInEditor);
                mss.UpdateLimits();
            }

            class OtherwiseStateMapper : StateMapper
            {
                public OtherwiseStateMapper(CLSmmMachineStateSetup mss, MachineStateBase smmMachineState)
                    : base(mss, smmMachineState)
                {
                }

                public override bool IsCvmCompatibleState { get { return true; } }

                public override bool IsEnabledInEditor { get { return false; } }

            }
        }

        class MssMachineState : MachineStateBase
        {
            /// <summary>
            /// Holds the name typed before switching to CVM mode, so it can be restored on
            /// switching back. A null or empty value leaves the name unchanged.
            /// </summary>
            private string lastEnteredName;

            public MssMachineState(CLElementBase owner, int index, CLParameterBase nameParameter, CLParameterBase enableParameter) : base(owner, index, nameParameter, enableParameter)
            {
            }

            /// <summary>
            /// Null when the owner is not a CLSmmMachineStateSetup.
            /// </summary>
            private CLSmmMachineStateSetup Mss { get { return _Owner as CLSmmMachineStateSetup; } }

            public CLParameterBase NameParameter { get { return _NameParameter; } }

            public CLParameterBase EnableParameter { get { return _EnableParameter; } }

            /// <summary>
            /// Left empty, so setting the name through the base class has no effect here. Names are
            /// written through NameParameter instead.
            /// </summary>
            protected override void SetName(string name)
            {
            }

            /// <summary>
            /// The name is editable only outside CVM mode. States that are not CVM compatible get
            /// Enable = !isCvmCompatible, so they are disabled in CVM mode, while CVM-compatible
            /// states keep their Enable value. With setNames, switching on saves the current name
            /// and shows the module's CVM name, and switching off restores the saved name.
            /// </summary>
            public void SetCvmCompatible(bool isCvmCompatible, bool setNames)
            {
                NameParameter.SMMLayout.ValueEnabled = !isCvmCompatible;
                if (!IsCvmCompatibleState)
                {
                    EnableParameter.B = !isCvmCompatible;
                }

                if (setNames)
                {
                    if (isCvmCompatible)
                    {
                        lastEnteredName = NameParameter.S;
                        NameParameter.S = Mss.SMM.GetCvmStateName(this);
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(lastEnteredName))
                        {
                            NameParameter.S = lastEnteredName;
                        }
                    }
                }
            }
        }

        class ControllingSignalSorter : IComparer<CLControllingSignal>
        {
            private CLSMM smm;

            public ControllingSignalSorter(CLSMM smm)
            {
                this.smm = smm;
            }

            /// <summary>
            /// Orders signals by the module's coder-input index of their first signal. For example,
            /// indices 2 and 5 give -3, placing x first. Both first signals must map to coder
            /// inputs that the module knows.
            /// </summary>
            public int Compare(CLControllingSignal x, CLControllingSignal y)
            {
                int indexLeft
                    = smm.GetStateCoderInput(x.FirstSignal.ReferencedParameter).Index;

                int indexRight
                    = smm.GetStateCoderInput(y.FirstSignal.ReferencedParameter).Index;

                return indexLeft - indexRight;
            }
        }
    }
}
