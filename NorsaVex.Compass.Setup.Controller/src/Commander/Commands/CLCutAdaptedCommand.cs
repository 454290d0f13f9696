/*
 * These commands move adapted measurements through the clipboard, either for a whole channel (all
 * of its machine states) or for a single machine state. Copy serializes the element into a fresh
 * XML document and puts it on the clipboard tagged with the element's type. Cut runs a copy first
 * and then strips the non-virtual measurements, dropping any machine state that ends up empty.
 * Paste reads the element back by type and filters out measurements the target channel cannot
 * take. It then clears the target's non-virtual measurements, builds new measurements from layouts
 * and copies the values into them. Static helpers are shared across the classes, and none of the
 * commands supports undo or redo.
 */
namespace NorsaVex.Compass.Setup.Controller.Commander.Commands {
    using System;
    using System.Xml;
    using NorsaVex.Compass;
    using NorsaVex.Compass.Setup.DataModel;
    using NorsaVex.Compass.Setup.XmlTransmitter;

    /// <summary>
    /// Cuts the adapted measurements from a Channel into the clipboard
    /// </summary>
    
    public class CLCutChannelAdaptedCommand : CLCommandBase {
        private CLChannel Channel;

        /// <summary>
        /// Created anew on each Execute, so the clipboard always reflects the channel at the moment
        /// of cutting.
        /// </summary>
        private CLCopyChannelAdaptedCommand CopyCommand;

        public CLCutChannelAdaptedCommand(IMember channel) {
            Channel         = channel as CLChannel;
        }

        public override int Execute() {
            // The copy has to happen before the removal, so the clipboard receives the non-virtual
            // measurements that are removed next.
            CopyCommand = new CLCopyChannelAdaptedCommand(Channel);
            CopyCommand.Execute();

            RemoveMachineStates(Channel);
            return 0;
        }
        #region styling static methods

        /// <summary>
        /// Prunes the clipboard-side state rather than the target. Virtual measurements are always
        /// dropped. Digital outputs are dropped unless the target channel has VirtualDigitalOutput,
        /// and speed measurements are dropped unless it has VirtualSpeedMeasurement. If either
        /// argument is null, nothing is done.
        /// </summary>
        public static void RemoveUnwantedMeasurements(CLChannel targetChannel, CLMachineState sourceState) {
            if ((targetChannel==null) || (sourceState==null))
                return;
            
            foreach(CLAdaptedMeasurement s in sourceState.ElementList) {
                if (s != null) {
                    if (s.MeasurementFlags(EMeasurementFlags.VirtualMeasurement))
                        sourceState.Remove(s);
                    if ((s.MeasurementType == EAdaptedMeasurementType.DigitalOutput) && !targetChannel.ChannelFlags(EChannelFlags.VirtualDigitalOutput))
                        sourceState.Remove(s);
                    if ((s.MeasurementType == EAdaptedMeasurementType.Speed) && !targetChannel.ChannelFlags(EChannelFlags.VirtualSpeedMeasurement))
                        sourceState.Remove(s);
                }
            }
        }
        /// <summary>
        /// Both loops run backwards, so each Remove does not shift the indices that are still to be
        /// visited. Virtual measurements are kept. A state left with at least one of them survives,
        /// while a state left with nothing is removed from the channel. For example, a state
        /// holding two non-virtual measurements and one virtual one keeps only the virtual one.
        /// </summary>
        public static void RemoveMachineStates(CLChannel channel) {
            for(int i = channel.MachineStateList.Count-1; i >= 0; i--) {
                CLMachineState state = channel.MachineStateList[i] as CLMachineState;
                if (state != null) {
                    for(int j = state.ElementList.Count-1; j >= 0; j--) {
                        CLAdaptedMeasurement measurement = state.ElementList[j] as CLAdaptedMeasurement;

                        if ((measurement != null) && !measurement.MeasurementFlags(EMeasurementFlags.VirtualMeasurement)) {
                            state.Remove(measurement);
                        }
                    }

                    if (state.ElementList.Count <= 0)
                        channel.Remove(state);

                }
            }
        }

        #endregion
        public override bool CanRedo {
            get {
                return false;
            }
        }

        public override bool CanUndo {
            get {
                return false;
            }
        }
    }

    public class CLCopyChannelAdaptedCommand : CLCommandBase {
        private CLChannel Channel;

        public CLCopyChannelAdaptedCommand(IMember channel) {
            // A member that is not a CLChannel leaves Channel null.
            Channel = channel as CLChannel;;
        }

        public override int Execute() {
            XmlDocument     newDocument     = Ctrl.XmlHandler.CreateXmlDocument();
            CLXmlElement    newXmlElement   = new CLXmlElement(newDocument.DocumentElement);
            // Only the channel's adapted data is written into the document's root element. The
            // channel type is passed along so that paste can ask the clipboard for a CLChannel.
            Channel.SaveAdaptedToXml(newXmlElement);
            Ctrl.ClipboardHandler.PutElementIntoClipboard(newDocument, Channel.GetType());
            return 0;
        }

        public override bool CanRedo {
            get {
                return false;
            }
        }

        public override bool CanUndo {
            get {
                return false;
            }
        }
    }

    /// <summary>
    /// Pastes adapted quantities onto a specified channel
    /// </summary>

    public class CLPasteChannelAdaptedCommand : CLCommandBase {
        private CLChannel               TargetChannel;
        public CLPasteChannelAdaptedCommand(IMember targetChannel) {
            TargetChannel = targetChannel as CLChannel;
        }

        /// <summary>
        /// Returns -1 when the clipboard holds no channel. Otherwise it rebuilds each machine state
        /// of the target channel from the clipboard channel and returns 0. It throws when a layout
        /// is missing or a state refuses to copy.
        /// </summary>
        public override int Execute() {
            CLChannel sourceChannel = Ctrl.ClipboardHandler.GetElementFromClipboard(typeof(CLChannel)) as CLChannel;
            if (sourceChannel == null)
                return -1;
          
            // The filtering happens on the clipboard copy, before anything in the target channel
            // is touched.
            foreach(CLMachineState s in sourceChannel.MachineStateList) {
                if (s != null)
                    CLCutChannelAdaptedCommand.RemoveUnwantedMeasurements(TargetChannel, s);
            }
            #region remove all to create
            // After this call, the only target states left are those that still hold virtual
            // measurements. HasMachineState can therefore only find those states.
            CLCutChannelAdaptedCommand.RemoveMachineStates(TargetChannel);

            foreach(IMember c in sourceChannel.MachineStateList) {
                CLMachineState sourceState = c as CLMachineState;

                if (sourceState != null) {
                    // A source state is skipped entirely when the target's machine has no
                    // MachineStateSetup.
                    CLMachineStateSetup machineStateSetup = TargetChannel.Machine.MachineStateSetup;
                    if (machineStateSetup != null) {
                        CLMachineState targetState;

                        // States are matched by MachineStateIndex. An unmatched state is built
                        // fresh from the MachineState layout and bound to the setup. A matched
                        // state is detached here and reinserted later at the source state's
                        // position.
                        if (!HasMachineState(sourceState, out targetState)) {
                            XLSetupBase msLayout = CLController.Instance.LayoutFileProvider.GetLayoutByType(typeof(XLMachineState));
                            if (msLayout == null)
                                throw new BaseException("Layoutfile for MachineState is missing!");

                            targetState = CLXmlSetup.CreateElement(msLayout) as CLMachineState;
                            if (targetState == null)
                                throw new BaseException("Error creating MachineState element!");
                            targetState.MachineStateSetup = machineStateSetup;
                            targetState.IsLoaded = true;
                        } else {
                            TargetChannel.Remove(targetState);
                        }

                        // The sorted order places digital outputs and speed measurements first,
                        // then the remaining types, and VirtualPhase last.
                        System.Collections.ArrayList sorted  =
                            CLPasteMSAdaptedCommand.SortAdaptedToPaste(sourceState);

                        // Maps each target slot to the source measurement whose values belong
                        // there. Hashtable.Add throws if two measurements resolve to the same
                        // slot.
                        System.Collections.Hashtable insertPos = new System.Collections.Hashtable();
                        foreach (IMember i in sorted) {
                            CLAdaptedMeasurement sourceMeasurement = i as CLAdaptedMeasurement;
                            if (sourceMeasurement != null) {
                                XLSetupBase layout = Ctrl.LayoutFileProvider.GetAdaptedMeasurementLayout(sourceMeasurement.MeasurementType);

                                if (layout == null)
                                    throw new System.NotSupportedException("Could not create a new Adapted Measurement to copy to");

                                CLAdaptedMeasurement targetMeasurement = CLXmlSetup.CreateElement(layout) as CLAdaptedMeasurement;
                                targetMeasurement.IsLoaded = true;

                               
                                // Check for stupid Setup
                                int newPos = (targetState.ElementList[sourceMeasurement.Index] == null) 
                                    ?   sourceMeasurement.Index 
                                    :   CLMachine.GetNextFreeSetupNumber(targetState)-1;

                                targetState.Insert(newPos, targetMeasurement);

                                // insertPos stores the new insert location in the target state
                                insertPos.Add(newPos, sourceMeasurement);
                            }
                        }
                        
                        // This step is skipped when the state received nothing, including no kept
                        // virtual measurements. In that case a newly built state is never
                        // attached, and a detached existing one is not reinserted.
                        if (targetState.ElementList.Count > 0) {
 
                    
                            // The source state is laid out again so that each source measurement
                            // sits at the same index as its new counterpart. Each insert uses its
                            // explicit key, so the Hashtable's enumeration order does not matter.
                            sourceState.ElementList.Clear();
                            foreach(System.Collections.DictionaryEntry entry in insertPos)
                                sourceState.Insert((int) entry.Key, (IMember) entry.Value);
                            
                            // create virtual sourceElements (remove virtual measurements from sourceElementList and 
                            // insert a virtual sourceElement at that positions)
                            
                            foreach(IMember i in targetState.ElementList) {
                                CLAdaptedMeasurement sourceElement = i as CLAdaptedMeasurement;

                                if ((sourceElement != null) && sourceElement.MeasurementFlags(EMeasurementFlags.VirtualMeasurement)) {
                                    XLSetupBase layout = Ctrl.LayoutFileProvider.GetVirtualAdaptedMeasurementLayout(sourceElement.MeasurementType);

                                    if (layout == null)
                                        throw new System.NotSupportedException("Could not create a dummy virtual Adapted Measurement to copy from");

                                    CLAdaptedMeasurement targetMeasurement = CLXmlSetup.CreateElement(layout) as CLAdaptedMeasurement;
                                    targetMeasurement.IsLoaded = true;

                                    sourceState.Insert(sourceElement.Index, targetMeasurement);
                                    targetMeasurement.CopyFrom(sourceElement);
                                }
                            }
                            // The state goes in at the source state's index within the channel.
                            TargetChannel.Insert(sourceState.Index, targetState);
                                    
                            if (!targetState.CanCopy(sourceState))
                                throw new System.NotSupportedException("The newly created machine state refuses to copy from the source measurement");

                            targetState.CopyFrom(sourceState);
                        }
                    }
                }
            }
            #endregion
            return 0;
        }

        /// <summary>
        /// Scans the target channel linearly and returns the first state with the same
        /// MachineStateIndex. On a miss, the out value is null.
        /// </summary>
        private bool HasMachineState(CLMachineState sourceMachineState, out CLMachineState targetMachineState) {
            targetMachineState = null;
        
            foreach(object o in TargetChannel.MachineStateList) {
                CLMachineState machineState = o as CLMachineState;
                if ((machineState!=null) && (machineState.MachineStateIndex == sourceMachineState.MachineStateIndex)) {
                    targetMachineState = machineState;
                    return true;
                }
            }
            return false;            
        }         
        public override bool CanRedo {
            get {
                return false;
            }
        }

        public override bool CanUndo {
            get {
                return false;
            }
        }
        /// <summary>
        /// Only the paste commands report true here. Cut and copy keep the base behaviour.
        /// </summary>
        public override bool InvalidateUndos {
            get {
                return true;
            }
        }
    }
    #region state styling

    /// <summary>
    /// The single-state counterpart of the channel cut, with the same order: copy first, then
    /// remove.
    /// </summary>
    public class CLCutMSAdaptedCommand : CLCommandBase {
        private CLMachineState MachineState;

        private CLCopyMSAdaptedCommand CopyCommand;

        public CLCutMSAdaptedCommand(IMember machineState) {
            MachineState    = machineState as CLMachineState;
        }

        public override int Execute() {
            CopyCommand = new CLCopyMSAdaptedCommand(MachineState);
            CopyCommand.Execute();

            RemoveAdaptedMeasurements(MachineState);
            // A state with no virtual measurements left is removed from its owner, which is
            // expected to be a CLChannel.
            if (MachineState.ElementList.Count <= 0)
                (MachineState.Owner as CLChannel).Remove(MachineState);
            return 0;
        }

        /// <summary>
        /// Iterates backwards so removals do not skip elements. Only non-virtual measurements are
        /// removed.
        /// </summary>
        public static void RemoveAdaptedMeasurements(CLMachineState machineState) {
            for(int i=machineState.ElementList.Count-1; i>= 0; i--) {
                CLAdaptedMeasurement measurement = machineState.ElementList[i] as CLAdaptedMeasurement;
    
                if ((measurement != null) && !measurement.MeasurementFlags(EMeasurementFlags.VirtualMeasurement)) {
                    machineState.Remove(measurement);
                }
            }
        }

        public override bool CanRedo {
            get {
                return false;
            }
        }

        public override bool CanUndo {
            get {
                return false;
            }
        }
    }

    public class CLCopyMSAdaptedCommand : CLCommandBase {
        private CLMachineState MachineState;

        public CLCopyMSAdaptedCommand(IMember machineState) {
            MachineState = machineState as CLMachineState;
        }

        public override int Execute() {
            XmlDocument     newDocument     = Ctrl.XmlHandler.CreateXmlDocument();
            CLXmlElement    newXmlElement   = new CLXmlElement(newDocument.DocumentElement);
            // Unlike the channel copy, this saves the whole state, and it is tagged with the
            // state's type for paste.
            MachineState.SaveToXml(newXmlElement);
            Ctrl.ClipboardHandler.PutElementIntoClipboard(newDocument, MachineState.GetType());

            return 0;
        }

        public override bool CanRedo {
            get {
                return false;
            }
        }

        public override bool CanUndo {
            get {
                return false;
            }
        }
    }

    public class CLPasteMSAdaptedCommand : CLCommandBase {

        private CLMachineState          TargetMachineState;

        public CLPasteMSAdaptedCommand(IMember targetMachineState) {
            TargetMachineState = targetMachineState as CLMachineState;
        }

        /// <summary>
        /// Returns -1 when the clipboard holds no machine state. Filtering uses the flags of the
        /// channel that owns the target state. Each source measurement is recreated from its type's
        /// layout, inserted at its source index and then filled with the source's values.
        /// </summary>
        public override int Execute() {
            CLMachineState sourceMachineState = Ctrl.ClipboardHandler.GetElementFromClipboard(typeof(CLMachineState)) as CLMachineState;
            if (sourceMachineState == null)
                return -1;
          
            CLCutChannelAdaptedCommand.RemoveUnwantedMeasurements(TargetMachineState.Owner as CLChannel, sourceMachineState);

            #region remove all to create
            CLCutMSAdaptedCommand.RemoveAdaptedMeasurements(TargetMachineState);

            foreach (CLAdaptedMeasurement sme in SortAdaptedToPaste(sourceMachineState)) {
                if (sme != null) {
                    XLSetupBase layout = Ctrl.LayoutFileProvider.GetAdaptedMeasurementLayout(sme.MeasurementType);
                   
                    if (layout == null)
                        throw new System.NotSupportedException("Could not create a new Adapted Measurement to copy to");

                    CLAdaptedMeasurement tme = CLXmlSetup.CreateElement(layout) as CLAdaptedMeasurement;
                    tme.IsLoaded = true;

                    // Check for stupid Setup. Save index
                    int pos = sme.Index;

                    // If a kept virtual measurement occupies the source index, pos advances to the
                    // first empty slot at or after it. That element is moved there, which frees
                    // the original slot. For example, if slots 1 and 2 are occupied and slot 3 is
                    // empty, pos runs 1, 2, 3 and the element from slot 1 is moved to 3.
                    if (TargetMachineState.ElementList[pos] != null) {
                        CLAdaptedMeasurement curVirtual = TargetMachineState.ElementList[pos] as CLAdaptedMeasurement;
                        while (TargetMachineState.ElementList[pos] != null)
                            pos++;
                        
                        TargetMachineState.Remove(curVirtual);
                        TargetMachineState.Insert(pos, curVirtual);
                    }

                    TargetMachineState.Insert(sme.Index, tme);
                    tme.CopyFrom(sme);
                }
            }
            #endregion

            return 0;
        }

        public override bool CanRedo {
            get {
                return false;
            }
        }

        public override bool CanUndo {
            get {
                return false;
            }
        }
        public override bool InvalidateUndos {
            get {
                return true;
            }
        }

        /// <summary>
        /// Makes three passes over the state and skips nulls, keeping list order within each group.
        /// For example, [Speed, X, VirtualPhase, DigitalOutput], where X is any other type, becomes
        /// [Speed, DigitalOutput, X, VirtualPhase].
        /// </summary>
        public static System.Collections.ArrayList SortAdaptedToPaste(CLMachineState sourceState) {
            System.Collections.ArrayList sorted = new System.Collections.ArrayList();

            foreach(CLAdaptedMeasurement s in sourceState.ElementList) {
                if ((s != null) && ((s.MeasurementType == EAdaptedMeasurementType.DigitalOutput) || (s.MeasurementType == EAdaptedMeasurementType.Speed)))
                    sorted.Add(s);
            }
         
            foreach(CLAdaptedMeasurement s in sourceState.ElementList) {
                if ((s != null) && (s.MeasurementType != EAdaptedMeasurementType.DigitalOutput)
                                && (s.MeasurementType != EAdaptedMeasurementType.VirtualPhase)
                                && (s.MeasurementType != EAdaptedMeasurementType.Speed))
                    sorted.Add(s);
            }
            
            foreach(CLAdaptedMeasurement s in sourceState.ElementList) {
                if ((s != null) && (s.MeasurementType == EAdaptedMeasurementType.VirtualPhase))
                    sorted.Add(s);
            }


            return sorted;
        }
    }
#endregion
} // namespace NorsaVex.Compass.Setup.Controller.Commander.Commands
