/*
 * Combines up to five TM state inputs of one measurement into one controlling signal. Each
 * distinct upper or lower limit value of the enabled machine states gets its own input, wrapped in
 * an AllocatedLimit that writes the value into that input's limit parameter and locks its enable
 * and limit-type parameters. Synchronize recounts the distinct values, allocates or frees inputs
 * to match, and marks each state on each child signal: a matching upper limit as Inactive and a
 * matching lower limit as Active. CreateReferences does the reverse, writing each child's stored
 * value back into the state limits. The capacity counter and Verify report when more than five
 * values are needed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.DataModel
{
    public class CLSuperControllingSignal : CLControllingSignal
    {
        /// <summary>
        /// Equals the five TM state parameters listed in StateParameters and is also the threshold
        /// for the capacity error.
        /// </summary>
        private const int MaximumNumberOfLimits = 5;

        /// <summary>
        /// The owner must be a CLPrimaryMeasurement or the cast throws. The empty list makes
        /// SetReference take one free input.
        /// </summary>
        public static CLSuperControllingSignal Create(CLParameterBase referencedParameter)
        {
            return Create((CLPrimaryMeasurement)referencedParameter.Owner, new List<CLControllingSignal>());
        }

        /// <summary>
        /// Groups the inputs by their owning measurement and builds one instance per measurement.
        /// Example: two inputs from measurement A and one from B give two instances, with two
        /// children and one child.
        /// </summary>
        public static IEnumerable<CLSuperControllingSignal> Create(List<ICoderInput> coderInputs)
        {
            var parametersByMeasurement = new Dictionary<CLPrimaryMeasurement, List<ICoderInput>>();

            foreach (var coderInput in coderInputs)
            {
                var measurement = (CLPrimaryMeasurement)coderInput.ReferencedParameter.Owner;
                if (!parametersByMeasurement.ContainsKey(measurement))
                {
                    parametersByMeasurement.Add(measurement, new List<ICoderInput>{ coderInput });
                }
                else
                {
                    parametersByMeasurement[measurement].Add(coderInput);
                }
            }

            var result = new List<CLSuperControllingSignal>();
            foreach (var pair in parametersByMeasurement)
            {
                var controllingSignals = new List<CLControllingSignal>();
                foreach (var coderInput in pair.Value)
                {
                    controllingSignals.Add(CLControllingSignal.Create(coderInput));
                }
                result.Add( Create(pair.Key, controllingSignals) );
            }

            return result;
        }

        /// <summary>
        /// Loads the layout for the super limit value type and fails with NotSupportedException if
        /// it is not an XLControllingMeasurement.
        /// </summary>
        static private CLSuperControllingSignal Create(CLPrimaryMeasurement measurement, IEnumerable<CLControllingSignal> controllingSignals)
        {
            var xml = CLLayoutFileProvider.Instance.GetLayoutByType(typeof(XLControllingMeasurement), ESignalLimitType.SuperLimitValue);
            if (!(xml is XLControllingMeasurement))
            { throw new NotSupportedException(); }

            var result = new CLSuperControllingSignal();
            result.ReadFromXmlClass(xml);

            CLParameterBase referenceParameter = null;
            // The loop does not stop at a match, so the last parameter that qualifies becomes the
            // reference.
            foreach (CLParameterBase parameter in measurement.ParameterList)
            {
                if (CLSmmMachineStateSetup.IsSuperControllingSignal(parameter))
                {
                    referenceParameter = parameter;
                }
            }
            if (referenceParameter == null)
            { throw new Exception(string.Format("Unable to find reference parameter in measurement {0}", measurement.FullName)); }

            result.SetReference(referenceParameter, controllingSignals);
            return result;
        }

        public override int NumberOfRequiredInputs
        {
            get
            {
                // The count of distinct limit values, raised to 1 when there are none.
                return PrepareCapacityForUI(DifferentLimitValues.Count);
            }
        }

        /// <summary>
        /// The UI uses the capacity setting for line count, so make sure there is always at least one row to show.
        /// </summary>
        private int PrepareCapacityForUI(int numberRequiredInputs)
        {
            // Example: 0 values show one row, and 3 values show three.
            if (numberRequiredInputs <= 0)
            {
                return 1;
            }
            return numberRequiredInputs;
        }

        public override CLControllingSignal FirstSignal
        {
            get
            {
                // Falls back to this signal when no input is allocated.
                return allocatedLimits.Count > 0 ? allocatedLimits[0].ControllingSignal : this;
            }
        }

        public override IEnumerable<CLControllingSignal> Children
        {
            get
            {
                // Builds a new list on each call, so callers can't change allocatedLimits through
                // it.
                var list = new List<CLControllingSignal>();
                foreach (var allocatedLimit in allocatedLimits)
                {
                    list.Add(allocatedLimit.ControllingSignal);
                }
                return list;
            }
        }

        /// <summary>
        /// List order matters: in Synchronize, entry i receives the i-th distinct limit value.
        /// </summary>
        private readonly List<AllocatedLimit> allocatedLimits = new List<AllocatedLimit>(MaximumNumberOfLimits);

        /// <summary>
        /// Instances are only made through the Create factories.
        /// </summary>
        private CLSuperControllingSignal()
        {
        }

        /// <summary>
        /// Each given signal is wrapped at once, which locks and overwrites its TM parameters. With
        /// no signals, the lowest-numbered free TM state input is taken so there is at least one
        /// child.
        /// </summary>
        protected void SetReference(CLParameterBase parameterBase, IEnumerable<CLControllingSignal> controllingSignals)
        {
            SetReference(parameterBase);
            foreach (var controllingSignal in controllingSignals)
            {
                var allocatedLimit = new AllocatedLimit(this, controllingSignal);
                allocatedLimits.Add(allocatedLimit);
            }
            if (allocatedLimits.Count == 0)
            {
                var freeControllingSignal = CLControllingSignal.Create(FreeParameter);
                allocatedLimits.Add(new AllocatedLimit(this, freeControllingSignal));
            }
        }

        /// <summary>
        /// For each child, walks its Limits alongside ElementList by position. An Active or
        /// Inactive entry writes that child's stored value into the state's lower or upper limit
        /// parameter. Example: limits [Ignore, Active] with value 42 set element 1's LowerLimit to
        /// 42.
        /// </summary>
        public override void CreateReferences()
        {
            base.CreateReferences();

            foreach (var allocatedLimit in allocatedLimits)
            {
                int index = 0;
                foreach (var allocatedLimitValue in allocatedLimit.ControllingSignal.Limits)
                {
                    CLMachineStateLimit machineStateLimit = ElementList[index] as CLMachineStateLimit;
                    // Elements that are not machine state limits are skipped, but index still
                    // advances so positions stay aligned.
                    if (machineStateLimit != null)
                    {
                        switch (allocatedLimitValue)
                        {
                            case EMachineStateLimit.Ignore:
                                break;
                            case EMachineStateLimit.DontCare:
                                break;
                            case EMachineStateLimit.Inactive:
                            case EMachineStateLimit.Active:
                                machineStateLimit.ParameterList[LimitToName(allocatedLimitValue)].D = allocatedLimit.Value;
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    }
                    index++;
                }
            }

            // Refreshes the counter text after the state limits have been rewritten.
            UpdateCapacity();
        }

        protected override void AllocateCoderInputs()
        {
            foreach (var allocatedLimit in allocatedLimits)
            {
                allocatedLimit.ControllingSignal.Owner = this;
            }
        }

        /// <summary>
        /// Passes all=true so the last input is freed too; each Dispose restores that input's
        /// original texts.
        /// </summary>
        protected override void FreeCoderInputs()
        {
            while (allocatedLimits.Count > 0)
            {
                FreeLimit(true);
            }

            UpdateCapacity();
        }

        private void AllocateLimit()
        {
            // Takes the lowest-numbered TM state input not yet in use and throws once all five are
            // taken.
            var controllingSignal = CLControllingSignal.Create(FreeParameter);
            controllingSignal.Owner  = this;

            allocatedLimits.Add(new AllocatedLimit(this, controllingSignal));
        }

        private void FreeLimit(bool all)
        {
            // Removes only the last entry. With all=false at least one entry stays. The
            // non-short-circuit | here gives the same result as ||.
            if (allocatedLimits.Count > 1 | all)
            {
                var lastLimit = allocatedLimits[allocatedLimits.Count - 1];
                // The child is detached and its parameters restored before the entry leaves the
                // list.
                lastLimit.ControllingSignal.Owner = null;
                lastLimit.Dispose();
                allocatedLimits.Remove(lastLimit);
            }
        }

        private CLParameterBase FreeParameter
        {
            get
            {
                // A new list from StateParameters, so removing entries here leaves the measurement
                // untouched. Example: with TM1 and TM3 in use, TM2 is returned.
                var parameters = StateParameters;
                foreach (var allocatedLimit in allocatedLimits)
                {
                    parameters.Remove(allocatedLimit.ControllingSignal.ReferencedParameter);
                }
                if (parameters.Count == 0)
                { throw new Exception("No limits available anymore."); }
                return parameters[0];
            }
        }

        private IList<CLParameterBase> StateParameters
        {
            get
            {
                // Fixed TM1..TM5 order, which sets the order in which free inputs are handed out.
                return new List<CLParameterBase>()
                {
                    Measurement.ParameterList[EMeasurementParameterNames.TM1_State],
                    Measurement.ParameterList[EMeasurementParameterNames.TM2_State],
                    Measurement.ParameterList[EMeasurementParameterNames.TM3_State],
                    Measurement.ParameterList[EMeasurementParameterNames.TM4_State],
                    Measurement.ParameterList[EMeasurementParameterNames.TM5_State],
                };
            }
        }

        #region Methods for managing the capacity in the gui

        /// <summary>
        /// Only refreshes the counter and raises LimitCountChanged; inputs are reallocated in
        /// Synchronize.
        /// </summary>
        protected override void OnNumericLimitChanged(CLParameterBase changedParameter)
        {
            UpdateCapacity();
            InvokeLimitCountChanged(new EventArgs());
        }

        private void UpdateCapacity()
        {
            int requiredNumberOfLimits;
            var isNumberOfLimitsExceeded = IsNumberOfLimitsExceeded(out requiredNumberOfLimits);

             UpdateCapacity(requiredNumberOfLimits, allocatedLimits.Count(), isNumberOfLimitsExceeded);
        }

        /// <param name="numberOfNeededInputs">Number of limits that need inputs. If higher than 5, limits cannot be updated anymore. </param>
        /// <param name="alreadyAllocated">Number of inputs already used. Use the free CoderIO to use them for new limits.</param>
        /// <param name="isNumberOfLimitsExceeded">Whether or not the number of needed inputs is above five.</param>
        private void UpdateCapacity(int numberOfNeededInputs, int alreadyAllocated, bool isNumberOfLimitsExceeded)
        {
            var counter = Counter;

            // The shown count is raised to 1, so no values shows as "1 of 5".
            numberOfNeededInputs = PrepareCapacityForUI(numberOfNeededInputs);

            counter.Val = string.Format("{0} of {1}\nLimits used", numberOfNeededInputs, MaximumNumberOfLimits);
            // Example: seven distinct values show "7 of 5" together with the too-many-limits error
            // code.
            counter.ErrorCode = isNumberOfLimitsExceeded ? EParameterErrors.ErrSuperControllingSignalsTooMuchDifferentLimits : EParameterErrors.NoError;
        }

        private bool IsNumberOfLimitsExceeded(out int requiredNumberOfLimits)
        {
            requiredNumberOfLimits = DifferentLimitValues.Count();
            // Five values still fit; a sixth sets the flag.
            return requiredNumberOfLimits > MaximumNumberOfLimits;
        }

        #endregion

        private IList<double> DifferentLimitValues
        {
            get
            {
                var values = new HashSet<double>();
                foreach (var elementBase in ElementList)
                {
                    // A direct cast, so any non-null element that is not a CLMachineStateLimit
                    // throws here; the null check only skips null entries.
                    CLMachineStateLimit stateLimit = (CLMachineStateLimit) elementBase;
                    if (stateLimit != null)
                    {
                        var limitParameters = new List<CLParameterBase>();
                        limitParameters.Add(stateLimit.ParameterList[EMachineStateSetupNames.UpperLimit]);
                        limitParameters.Add(stateLimit.ParameterList[EMachineStateSetupNames.LowerLimit]);
                        foreach (var limitParameter in limitParameters)
                        {
                            // Counts a value only for enabled states whose limit text is not
                            // empty. Equal numbers count once, whether they come from upper or
                            // lower limits. Example: upper 10, lower 5, upper 10 give {10, 5}.
                            if (IsStateEnabled(stateLimit.Index) && IsLimitSet(limitParameter) && !values.Contains(limitParameter.D))
                            {
                                values.Add(limitParameter.D);
                            }
                        }
                    }
                }
                // HashSet does not define an enumeration order, and this list order decides which
                // input gets which value.
                return values.ToList();
            }
        }

        private static bool IsLimitSet(CLParameterBase limitParameter)
        {
            // A limit counts as set by its text being non-empty, not by its numeric value.
            return limitParameter.Val != String.Empty;
        }

        public event EventHandler<EventArgs> LimitCountChanged;

        public void InvokeLimitCountChanged(EventArgs e)
        {
            // Copying to a local keeps the delegate from turning null between the check and the
            // call.
            EventHandler<EventArgs> handler = LimitCountChanged;
            if (handler != null) handler(this, e);
        }

        public override void Synchronize(bool updateLimits)
        {
            int requiredLimits;
            var alreadyAllocated = allocatedLimits.Count();
            var exceeded = IsNumberOfLimitsExceeded(out requiredLimits);
            // The difference can be zero or negative when enough inputs are already allocated.
            var isForceSelected = SMM.HasFreeCoderInputs(requiredLimits - alreadyAllocated);

            // When the values exceed five or the coder inputs can't be provided, the allocation is
            // left as it is and only the limits and capacity are refreshed.
            var keepManual = exceeded || !isForceSelected;

            if (!keepManual && Measurement != null)
            {
                var limitValues = DifferentLimitValues;

                // Adds or frees inputs until there is one per distinct value. FreeLimit(false)
                // keeps one input even when there are no values.
                int differenceInLimits = limitValues.Count() - allocatedLimits.Count;
                if (differenceInLimits > 0)
                {
                    for (int i = 0; i < differenceInLimits; i++)
                    {
                        AllocateLimit();
                    }
                }
                else if (differenceInLimits < 0)
                {
                    for (int i = 0; i < Math.Abs(differenceInLimits); i++)
                    {
                        FreeLimit(false);
                    }
                }
                
                foreach (var allocatedLimit in allocatedLimits)
                {
                    // Clears all earlier state marks before the matches are re-applied below.
                    allocatedLimit.ControllingSignal.ResetLimits();
                }

                if (limitValues.Count > 0)
                {
                    int index = 0;
                    foreach (var allocatedLimit in allocatedLimits)
                    {
                        // Safe to index here because the counts were made equal above whenever
                        // there is at least one value.
                        double numericLimitValue = limitValues[index];

                        allocatedLimit.Value = numericLimitValue;

                        foreach (var elementBase in ElementList)
                        {
                            CLMachineStateLimit stateLimit = elementBase as CLMachineStateLimit;
                            if (stateLimit != null)
                            {
                                foreach (var parameterName in new[]
                                                {
                                                    EMachineStateSetupNames.LowerLimit,
                                                    EMachineStateSetupNames.UpperLimit
                                                })
                                {
                                    CLParameterBase limitParameter = stateLimit.ParameterList[parameterName];

                                    // Uses an exact double compare, which matches because both
                                    // sides come from the same parameter values. Example: values
                                    // [10, 20] with state 0 upper 10, state 1 lower 10 and state 2
                                    // upper 20 make child 0 mark state 0 Inactive and state 1
                                    // Active, and child 1 mark state 2 Inactive.
                                    if (IsLimitSet(limitParameter) && limitParameter.D == numericLimitValue)
                                    {
                                        //Found match between signal limit and state limit 
                                        var limit = NameToLimit(parameterName);
                                        allocatedLimit.ControllingSignal.SetLimit(stateLimit.Index, limit);
                                    }
                                }
                            }
                        }
                        index++;
                    }
                }
            }

            if (updateLimits)
            {
                // Runs whether or not the allocation was adjusted.
                UpdateLimits();
            }

            // Uses the count taken before any allocation or freeing.
            UpdateCapacity(requiredLimits, allocatedLimits.Count, exceeded);
        }

        /// <summary>
        /// Inactive maps to the upper limit and Active to the lower one; NameToLimit is the exact
        /// reverse. Ignore and DontCare have no parameter and throw.
        /// </summary>
        private static EMachineStateSetupNames LimitToName(EMachineStateLimit limit)
        {
            switch (limit)
            {
                case EMachineStateLimit.Inactive: return EMachineStateSetupNames.UpperLimit;
                case EMachineStateLimit.Active: return EMachineStateSetupNames.LowerLimit;
                default: throw new Exception(string.Format("No corresponding parameter name for {0}", limit));
            }
        }

        private static EMachineStateLimit NameToLimit(EMachineStateSetupNames limitName)
        {
            switch (limitName)
            {
                case EMachineStateSetupNames.UpperLimit: return EMachineStateLimit.Inactive;
                case EMachineStateSetupNames.LowerLimit: return EMachineStateLimit.Active;
                default: throw new Exception(string.Format("No corresponding limit for parameter {0}", limitName));
            }
        }

        /// <summary>
        /// Matches on the parameter name text and maps TMn_State to TMn_LimitValue; any other
        /// parameter throws.
        /// </summary>
        public static Enum GetLimitParameterName(CLParameterBase referencedParameter)
        {
            if (referencedParameter.Name == EMeasurementParameterNames.TM1_State.ToString())
            {
                return EMeasurementParameterNames.TM1_LimitValue;
            }
            if (referencedParameter.Name == EMeasurementParameterNames.TM2_State.ToString())
            {
                return EMeasurementParameterNames.TM2_LimitValue;
            }
            if (referencedParameter.Name == EMeasurementParameterNames.TM3_State.ToString())
            {
                return EMeasurementParameterNames.TM3_LimitValue;
            }
            if (referencedParameter.Name == EMeasurementParameterNames.TM4_State.ToString())
            {
                return EMeasurementParameterNames.TM4_LimitValue;
            }
            if (referencedParameter.Name == EMeasurementParameterNames.TM5_State.ToString())
            {
                return EMeasurementParameterNames.TM5_LimitValue;
            }

            throw new Exception("Invalid referenced parameter.");
        }

        #region IVerifiable

        /// <summary>
        /// Returns null, not an empty array, when there is no SMM or it is inactive. Otherwise
        /// capacity errors come before the base messages.
        /// </summary>
        public override NorsaVex.Compass.Setup.DataModel.Validation.XLMessage[] Verify()
        {
            if (SMM == null)
                return null;
            if (!SMM.Active)
                return null;

            List<NorsaVex.Compass.Setup.DataModel.Validation.XLMessage> messages = VerifyCapacity();
            NorsaVex.Compass.Setup.DataModel.Validation.XLMessage[] baseMessages = base.Verify();
            if (baseMessages != null)
            {
                messages.AddRange(baseMessages);
            }
            return messages.ToArray();
        }

        private List<NorsaVex.Compass.Setup.DataModel.Validation.XLMessage> VerifyCapacity()
        {
            var messages = new List<NorsaVex.Compass.Setup.DataModel.Validation.XLMessage>();

            int requiredNumberOfLimits;
            if (IsNumberOfLimitsExceeded(out requiredNumberOfLimits))
            {
                // The message text is formatted with the maximum and the reference parameter's
                // value.
                messages.Add(new NorsaVex.Compass.Setup.DataModel.Validation.XLMessage(NorsaVex.Compass.Setup.DataModel.Validation.XTMessageType.Error,
                                                                                    CLTextRepository.Instance.GetTextFormatString("Validate.SuperControllingSignal.NumberOfLimitsExceeded", MaximumNumberOfLimits, RefParameter.Val)));
            }

            return messages;
        }

        #endregion

        /// <summary>
        /// Takes over one TM input while it is allocated. It saves the texts of the limit, enable
        /// and limit-type parameters, locks them from editing and forces enable to "Yes" and type
        /// to "Above". Dispose unlocks the parameters and puts the saved texts back. Value reads
        /// and writes the numeric value of the TM limit parameter.
        /// </summary>
        private class AllocatedLimit : IDisposable
        {
            private readonly CLSuperControllingSignal superCs;
            private readonly CLControllingSignal controllingSignal;
            private readonly CLParameterBase limitParameter;
            private readonly CLParameterBase enableParameter;
            private readonly CLParameterBase limitTypeParameter;

            private string orgLimitValue;
            private string orgLimitType;
            private string orgEnable;

            public double Value
            {
                 get { return limitParameter.D; }
                 set { limitParameter.D = value; }
            }

            public CLControllingSignal ControllingSignal
            {
                get
                {
                    return controllingSignal;
                }
            }

            public AllocatedLimit(CLSuperControllingSignal superCs, CLControllingSignal controllingSignal)
            {
                this.superCs = superCs;
                this.controllingSignal = controllingSignal;

                // Each lookup throws when the referenced parameter is not one of TM1..TM5 State,
                // and this happens before any parameter is changed.
                limitParameter = GetLimitParameter(controllingSignal.ReferencedParameter);
                enableParameter = GetEnableParameter(controllingSignal.ReferencedParameter);
                limitTypeParameter = GetLimitTypeParameter(controllingSignal.ReferencedParameter);

                // Saved before the forced values below; otherwise Dispose would restore "Yes" and
                // "Above".
                orgLimitValue = limitParameter.Val;
                orgEnable = enableParameter.Val;
                orgLimitType = limitTypeParameter.Val;

                limitParameter.PropertyLayout.ValueEnabled = false;
                limitParameter.SMMLayout.ValueEnabled = false;
                enableParameter.PropertyLayout.ValueEnabled = false;
                enableParameter.SMMLayout.ValueEnabled = false;
                // For the limit type, only the property layout is locked, and Dispose unlocks only
                // that layout.
                limitTypeParameter.PropertyLayout.ValueEnabled = false;

                enableParameter.Val = "Yes";
                limitTypeParameter.Val = "Above";
            }

            public void Dispose()
            {
                limitParameter.PropertyLayout.ValueEnabled = true;
                limitParameter.SMMLayout.ValueEnabled = true;
                enableParameter.PropertyLayout.ValueEnabled = true;
                enableParameter.SMMLayout.ValueEnabled = true;
                limitTypeParameter.PropertyLayout.ValueEnabled = true;

                // With no SMM, or while the machine state is updating, the parameters are unlocked
                // but keep their current values.
                if (superCs.SMM != null && !superCs.SMM.IsMachineStateUpdating)
                {
                    limitParameter.Val = orgLimitValue;
                    enableParameter.Val = orgEnable;
                    limitTypeParameter.Val = orgLimitType;
                }
            }

            private CLParameterBase GetLimitParameter(CLParameterBase referencedParameter)
            {
                return superCs.Measurement.ParameterList[
                    CLSuperControllingSignal.GetLimitParameterName(referencedParameter)];
            }
            
            private CLParameterBase GetEnableParameter(CLParameterBase referencedParameter)
            {
                // Compares with == against the measurement's own TMn_State parameters, unlike
                // GetLimitParameterName, which compares names.
                if (referencedParameter == superCs.Measurement.ParameterList[EMeasurementParameterNames.TM1_State])
                {
                    return superCs.Measurement.ParameterList[EMeasurementParameterNames.TM1_Enable];
                }
                else if (referencedParameter == superCs.Measurement.ParameterList[EMeasurementParameterNames.TM2_State])
                {
                    return superCs.Measurement.ParameterList[EMeasurementParameterNames.TM2_Enable];
                }
                else if (referencedParameter == superCs.Measurement.ParameterList[EMeasurementParameterNames.TM3_State])
                {
                    return superCs.Measurement.ParameterList[EMeasurementParameterNames.TM3_Enable];
                }
                else if (referencedParameter == superCs.Measurement.ParameterList[EMeasurementParameterNames.TM4_State])
                {
                    return superCs.Measurement.ParameterList[EMeasurementParameterNames.TM4_Enable];
                }
                else if (referencedParameter == superCs.Measurement.ParameterList[EMeasurementParameterNames.TM5_State])
                {
                    return superCs.Measurement.ParameterList[EMeasurementParameterNames.TM5_Enable];
                }
                else
                {
                    throw new Exception("Invalid limit parameter.");
                }
            }

            private CLParameterBase GetLimitTypeParameter(CLParameterBase referencedParameter)
            {
                if (referencedParameter == superCs.Measurement.ParameterList[EMeasurementParameterNames.TM1_State])
                {
                    return superCs.Measurement.ParameterList[EMeasurementParameterNames.TM1_LimitType];
                }
                else if (referencedParameter == superCs.Measurement.ParameterList[EMeasurementParameterNames.TM2_State])
                {
                    return superCs.Measurement.ParameterList[EMeasurementParameterNames.TM2_LimitType];
                }
                else if (referencedParameter == superCs.Measurement.ParameterList[EMeasurementParameterNames.TM3_State])
                {
                    return superCs.Measurement.ParameterList[EMeasurementParameterNames.TM3_LimitType];
                }
                else if (referencedParameter == superCs.Measurement.ParameterList[EMeasurementParameterNames.TM4_State])
                {
                    return superCs.Measurement.ParameterList[EMeasurementParameterNames.TM4_LimitType];
                }
                else if (referencedParameter == superCs.Measurement.ParameterList[EMeasurementParameterNames.TM5_State])
                {
                    return superCs.Measurement.ParameterList[EMeasurementParameterNames.TM5_LimitType];
                }
                else
                {
                    throw new Exception("Invalid limit parameter.");
                }
            }
        }
    }
}
