/*
 * Gathers the measurements of one machine into numbered machine-state buckets and writes them as a
 * MachineMonitor element of the CMM configuration stream. CollectMeasurements fills bucket 8 with
 * the machine's primary measurements, including the machine-state measurement found through the
 * DataSelect reference. It fills buckets 0 to 5 with the adapted measurements of each channel's
 * machine states, then sorts every used bucket with HandlerMeasurementComparer.
 * OutputMachineMonitor then writes the FIFO settings, a RegisterTable and a MachineApplications
 * list, handing each non-empty bucket to the primary or adapted measurement handler and inserting
 * the detector application built by CLMachineStateSetupHandler. The Machine property must be set
 * before any output is requested.
 */
namespace NorsaVex.Compass.Setup.Controller.CMMConnection
{
    using NorsaVex.Compass.CommonDataModel;
    using NorsaVex.Compass.Setup.DataModel;
    using NorsaVex.Compass.Setup.XmlTransmitter;
    using System;
    using System.Collections;
    using System.Collections.Generic;

    public class CLMachineHandler
    {
        /// <summary>
        /// Fixed-size set of buckets indexed by machine-state number. The constructor creates nine
        /// states with IDs 0 to 8, so list index and ID always match. Indices 0 to 5 hold adapted
        /// measurements and index 8 holds the primary ones. Indices 6 and 7 are created, but none
        /// of the accessors below returns them.
        /// </summary>
        public class HandlerMachineStates : List<HandlerMachineState>
        {
            public const int MinAdaptedIndex = 0;
            public const int MaxAdaptedIndex = 5;
            public const int PrimaryIndex = 8;

            public HandlerMachineStates() 
            {
                for (int n = MinAdaptedIndex; n <= PrimaryIndex; n++ )
                {
                    Add(new HandlerMachineState(n));                    
                }
            }

            public IEnumerable<HandlerMachineState> AllStates()
            {
                // Starts one below MinAdaptedIndex so that the first step can yield the primary
                // state at index 8 (MaxAdaptedIndex + 3). The remaining steps yield states 0
                // through 5, giving seven states in the order 8, 0, 1, 2, 3, 4, 5.
                for (int n = MinAdaptedIndex-1; n <= MaxAdaptedIndex; n++)
                {
                    if (n == MinAdaptedIndex - 1)
                    {
                        yield return this[MaxAdaptedIndex + 3];                        
                    }
                    else
                    {
                        yield return this[n];
                    }
                }
            }

            public HandlerMachineState PrimaryState()
            {
                // Index 8 equals PrimaryIndex, and the list always has that entry because the
                // constructor creates all nine states.
                return this[MaxAdaptedIndex + 3];
            }

            /// <summary>
            /// Yields states 0 to 5 in ascending order, which fixes the order in which adapted
            /// register tables and applications are written.
            /// </summary>
            public IEnumerable<HandlerMachineState> AdaptedStates()
            {
                for (int n = MinAdaptedIndex; n <= MaxAdaptedIndex; n++)
                {
                    yield return this[n];
                }
            }
        }

        /// <summary>
        /// One bucket: ID is the machine-state number it was created for, and Measurements collects
        /// the entries to be written for that state.
        /// </summary>
        public class HandlerMachineState
        {
            public int ID;
            public HandlerMeasurements Measurements = new HandlerMeasurements();

            private HandlerMachineState()
            {
            }

            public HandlerMachineState(int id)
            {
                ID = id;
            }
        }

        /// <summary>
        /// Overloads that wrap a primary or adapted measurement in a HandlerMeasurement. Both
        /// default to MeasType.Normal. In CollectMeasurements only the machine-state measurement
        /// and the vector dummy entries are tagged otherwise.
        /// </summary>
        public class HandlerMeasurements: List<HandlerMeasurement>
        {
            public void Add(CLPrimaryMeasurement meas, HandlerMeasurement.MeasType measType = HandlerMeasurement.MeasType.Normal)
            {
                this.Add(new HandlerMeasurement(meas,measType));
            }
            public void Add(CLAdaptedMeasurement meas, HandlerMeasurement.MeasType measType = HandlerMeasurement.MeasType.Normal)
            {
                this.Add(new HandlerMeasurement(meas, measType));
            }
        }

        public class HandlerMeasurement
        {
            /// <summary>
            /// Marks how an entry was added in CollectMeasurements. Normal is used for ordinary
            /// measurements, VectorDummy for the extra copy of the first vector measurement of a
            /// machine state, and MachineState for the measurement found by FindMSMeasurement.
            /// </summary>
            public enum MeasType
            {
                Normal,
                VectorDummy,
                MachineState
            }
            public CLMeasurement Measurement;
            public MeasType MeasurementType;

            private HandlerMeasurement()
            {
            }

            public HandlerMeasurement(CLPrimaryMeasurement meas, MeasType measType = MeasType.Normal)
            {
                Measurement = meas;
                MeasurementType = measType;
            }

            public HandlerMeasurement(CLAdaptedMeasurement meas, MeasType measurementType = MeasType.Normal)
            {
                Measurement = meas;
                MeasurementType = measurementType;
            }

        }

        /// <summary>
        /// Orders entries within one bucket. Primary measurements come before adapted ones. Among
        /// adapted measurements, VectorDummy entries come first, then the rest by
        /// MeasurementPriority. Pairs not settled by these rules fall back to comparing node keys.
        /// </summary>
        public class HandlerMeasurementComparer : Comparer<HandlerMeasurement>
        {
            public override int Compare(HandlerMeasurement a, HandlerMeasurement b)
            {
                CLMeasurement aM = a.Measurement;
                CLMeasurement bM = b.Measurement;

                // PrimaryMeasurement always first:
                if (aM is CLPrimaryMeasurement && bM is CLAdaptedMeasurement)
                {
                    return -1;
                }

                if (aM is CLAdaptedMeasurement && bM is CLPrimaryMeasurement)
                {
                    return 1;
                }

                int compare = 0;
                // Type ranking applies only when a is adapted; a primary a goes straight to the
                // node-key comparison.
                if (aM is CLAdaptedMeasurement)
                {
                    compare = CompareAdaptedTypes(a, b);
                    if (compare != 0)
                    {
                        return compare;
                    }
                }

                return CompareNodeKeys(a, b);
            }

            private int CompareAdaptedTypes(HandlerMeasurement a, HandlerMeasurement b)
            {

                // Example: a VectorDummy entry compared with a Normal adapted entry returns -1, so
                // the dummy sorts ahead of the other adapted entries of the state. Two dummies
                // both get priority 5, compare as 0, and are then ordered by node key.
                if (a.MeasurementType == HandlerMeasurement.MeasType.VectorDummy &&
                    b.MeasurementType != HandlerMeasurement.MeasType.VectorDummy)
                {
                    return -1;
                }
                if (a.MeasurementType != HandlerMeasurement.MeasType.VectorDummy &&
                    b.MeasurementType == HandlerMeasurement.MeasType.VectorDummy)
                {
                    return 1;
                }
                int ap = MeasurementPriority(a);
                int bp = MeasurementPriority(b);
                return ap.CompareTo(bp);
            }

            /// <summary>
            /// Lower numbers sort earlier. Example: a Normal adapted measurement of a plain type
            /// gets 6 and an RPMWorkBased one gets 7, so 6.CompareTo(7) is -1 and the plain one
            /// comes first. ChannelMachineState (8) comes after both.
            /// </summary>
            private int MeasurementPriority(HandlerMeasurement x)
            {
                if (x == null)
                    return 0;

                // Start with the most important measurements across spectrum:
                if (x.Measurement is CLPrimaryMeasurement)
                    return 1;

                // This test precedes the adapted-type switch, so a dummy always ranks 5 whatever
                // its adapted measurement type.
                if (x.MeasurementType == HandlerMeasurement.MeasType.VectorDummy)
                    return 5;

                if (x.Measurement is CLAdaptedMeasurement)
                {
                    switch ((x.Measurement as CLAdaptedMeasurement).MeasurementType)
                    {
                        case EAdaptedMeasurementType.RPMWorkBased:
                            return 7;
                        case EAdaptedMeasurementType.ChannelMachineState:
                            return 8;
                        default:
                            return 6;
                    }
                }

                return 9; //!< Vector, spectra and history as last
            }

            /// <summary>
            /// Builds NodeKey objects from both measurements' node keys and uses their CompareTo as
            /// the final tie-breaker.
            /// </summary>
            private int CompareNodeKeys(HandlerMeasurement a, HandlerMeasurement b)
            {
                CLMeasurement aM = a.Measurement;
                CLMeasurement bM = b.Measurement;

                NodeKey aKey = new NodeKey(aM.NodeKey);
                NodeKey bKey = new NodeKey(bM.NodeKey);

                return aKey.CompareTo(bKey);
            }
        }

        #region Construction
        /// <summary>
        /// Machine being written. The parameterless constructor leaves it null, so it must be
        /// assigned through Machine before OutputMachineMonitor or OutputFIFO is called.
        /// </summary>
        protected CLMachine _Machine;

        public CLMachineHandler(CLMachine member)
        {
            _Machine = member;
        }

        public CLMachineHandler()
        {
        }
        #endregion

        #region Properties
        public CLMachine Machine
        {
            get
            {
                return _Machine;
            }
            set
            {
                _Machine = value;
            }
        }
        #endregion

        internal static readonly log4net.ILog TraceLogger = log4net.LogManager.GetLogger("CMMConfig");

        /// <summary>
        /// Follows the machine's DataSelect parameter and searches the channels of the referenced
        /// element for the first primary measurement whose kind is MachineState. Returns null when
        /// DataSelect does not yield a CLReferenceParameter with a reference, or when no such
        /// measurement exists. Elements that are not channels are passed over. Static, so
        /// CLMachineStateSetupHandler uses it as well.
        /// </summary>
        public static CLPrimaryMeasurement FindMSMeasurement(CLElementBase machine)
        {
            CLReferenceParameter preparedData = machine.ParameterList[EOtherParameterNames.DataSelect] as CLReferenceParameter;
            if (preparedData != null && preparedData.Reference != null)
            {
                foreach (CLElementBase element in preparedData.Reference.ElementList)
                {
                    if (element is CLChannel)
                    {
                        foreach (object o in ((CLChannel)element).ElementList)
                        {
                            if (o is CLPrimaryMeasurement && 
                                ((CLPrimaryMeasurement)o).MeasurementKind == XmlTransmitter.EMeasurementKind.MachineState)
                            {
                                return o as CLPrimaryMeasurement;
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Writes nothing for an inactive machine. Otherwise the element order is Alias, FIFO,
        /// RegisterTable, MachineApplications. Inside both lists the primary bucket is written
        /// before adapted buckets 0 to 5, and empty buckets are skipped.
        /// </summary>
        public void OutputMachineMonitor(CLCMMConfig stream)
        {
            if (!Machine.Active)
            {
                return;
            }

            HandlerMachineStates machineStates = CollectMeasurements(); // Collect all charmeasurments and datasets for this machine state
            if (machineStates == null || machineStates.Count == 0)
            {
                return;
            }

            stream.StartTag("MachineMonitor", "ID", stream.FindIdOfObject(Machine).ToString());

            // Output "human readable" name
            stream.AddTag("Alias", "Machine '" + Machine.NodeName + "'");

            // Output FIFO
            OutputFIFO(stream);

            // Output Register-table
            stream.StartTag("RegisterTable");
            if (machineStates.PrimaryState() != null && machineStates.PrimaryState().Measurements.Count != 0)
            {
                CLPrimaryMeasurementHandler.OutputRegisterTable(stream,machineStates.PrimaryState());
            }
            foreach (HandlerMachineState state in machineStates.AdaptedStates())
            {
                if (state != null && state.Measurements.Count != 0)
                {
                    CLAdaptedMeasurementHandler.OutputRegisterTable(stream, state);
                }
            }
            stream.EndTag();


            // Output MachineApplications
            stream.StartTag("MachineApplications");
            if (machineStates.PrimaryState() != null && machineStates.PrimaryState().Measurements.Count != 0)
            {
                CLPrimaryMeasurementHandler.OutputMachineApplication(stream, machineStates.PrimaryState());
            }

            // The detector application is written for every active machine that reaches this
            // point, placed between the primary and adapted applications, even when the primary
            // bucket is empty.
            CLMachineStateSetupHandler stateSetupHandler = new CLMachineStateSetupHandler(Machine);
            stateSetupHandler.OutputMachineApplication(stream);

            foreach (HandlerMachineState state in machineStates.AdaptedStates())
            {
                if (state != null && state.Measurements.Count != 0)
                {
                    CLAdaptedMeasurementHandler.OutputMachineApplication(stream, state);
                }
            }
            // The first EndTag closes MachineApplications and the second closes the MachineMonitor
            // opened at the start of the method.
            stream.EndTag();
            stream.EndTag();
        }

        /// <summary>
        /// Writes the FIFO element from two CMM parameters of the machine: FifoSize becomes
        /// MaxCount and AlarmBufferLevel becomes AlarmFillLevel.
        /// </summary>
        public void OutputFIFO(CLCMMConfig stream) 
        {
            stream.StartTag("FIFO");
            stream.AddParameter(Machine.CMM, ECMMParameterNames.FifoSize, "MaxCount");
            stream.AddParameter(Machine.CMM, ECMMParameterNames.AlarmBufferLevel, "AlarmFillLevel",1.0);
            stream.EndTag();
        }

        /// <summary>
        /// Returns a fresh HandlerMachineStates holding all nine buckets, filled as below; it never
        /// returns null.
        /// </summary>
        private HandlerMachineStates CollectMeasurements()
        {
            HandlerMachineStates machineStates = new HandlerMachineStates();

            // The channel loop below excludes every MachineState-kind primary measurement, so
            // bucket 8 holds at most this one machine-state entry.
            CLPrimaryMeasurement msMeasurement = FindMSMeasurement(Machine);
            if (msMeasurement != null)
            {
                machineStates[HandlerMachineStates.PrimaryIndex].Measurements.Add(msMeasurement, HandlerMeasurement.MeasType.MachineState);

            }

            // Collect measurements for this machine state
            foreach (CLChannel channel in (CLListBase)Machine.ElementList)
            {
                // Channels that are null, inactive, hidden or Imex contribute neither primary nor
                // adapted measurements.
                if (channel != null && channel.Active && channel.Visible && !channel.IsImexChannel)
                {
                    foreach (CLPrimaryMeasurement meas in (CLListBase)channel.ElementList)
                    {
                        if (meas != null && 
                            meas.MeasurementKind != XmlTransmitter.EMeasurementKind.MachineState && 
                            meas.Active && meas.ResVisible && meas.HierVisible)
                        {
                            machineStates[HandlerMachineStates.PrimaryIndex].Measurements.Add(meas);
                        }
                    }

                    // Collect adapted measurements for this channel
                    foreach (CLMachineState ms in (CLListBase)channel.MachineStateList)
                    {
                        // The machine-state index selects the bucket directly, so an active state
                        // with index 3 from any channel lands in bucket 3. Indices outside 0 to 5
                        // are ignored.
                        if (ms != null && ms.MachineStateSetup != null && ms.Active && ms.Index >= 0 &&
                            ms.Index <= 5)
                        {
                            // start is reset for each machine state of each channel, so the first
                            // active Vector-kind adapted measurement of every such state is added
                            // twice, once as VectorDummy and once as Normal. Example: active
                            // measurements [scalar, vector A, vector B] yield scalar, dummy A, A,
                            // B.
                            bool start = false;
                            foreach (CLAdaptedMeasurement ameas in (CLListBase)ms.ElementList)
                            {
                                if (ameas != null && ameas.Active)
                                {
                                    if (!start && ameas.MeasurementKind == XmlTransmitter.EMeasurementKind.Vector)
                                    {
                                        machineStates[ms.Index].Measurements.Add(ameas, HandlerMeasurement.MeasType.VectorDummy);
                                        start = true;
                                    }
                                    machineStates[ms.Index].Measurements.Add(ameas);
                                }
                            }
                        }
                    }
                }
            }

            // AllStates covers bucket 8 and buckets 0 to 5, the only ones filled above. List.Sort
            // is not stable, so entries the comparer rates equal may end up in any order.
            foreach (HandlerMachineState state in machineStates.AllStates())
            {
                if (state != null && state.Measurements.Count != 0)
                {
                    state.Measurements.Sort(new HandlerMeasurementComparer());
                }
            }


            return machineStates;
        }
    }
}
