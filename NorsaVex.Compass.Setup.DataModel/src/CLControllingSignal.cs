/*
 * Builds a controlling-signal element from a layout, ties it to a referenced parameter, and keeps
 * one logic-state limit per machine state. The factory methods all go through
 * CreateControllingSignal, which loads the layout and then calls SetReference. CreateReferences
 * registers the coder input with SMM and subscribes to the limit parameters' change events for the
 * current MeasurementType. ReleaseReferences undoes both steps, and the isInitialized flag keeps
 * the two calls paired. Limits are stored as lookup strings and converted to and from
 * EMachineStateLimit by ToEnumLimit and ToStringLimit; Verify reports problems only while SMM
 * exists and is active.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NorsaVex.Compass.Setup.DataModel.Validation;
using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.DataModel
{
    /// <summary>
    /// In this base form a signal stands for itself alone: FirstSignal returns this and Children
    /// yields a one-element array, while derived types may override both together with the
    /// coder-input methods.
    /// </summary>
    public class CLControllingSignal : CLControllingMeasurement
    {
        /// <summary>
        /// Set by CreateReferences and cleared by ReleaseReferences, so handlers and the coder
        /// input are added once and removed once, however often either method is called.
        /// </summary>
        private bool isInitialized;

        /// <summary>
        /// Passing null selects the Nominal layout and stores a null reference.
        /// </summary>
        public static CLControllingSignal CreateEmpty()
        {
            return CreateControllingSignal(null);
        }

        public static CLControllingSignal Create(CLParameterBase referencedParameter)
        {
            return CreateControllingSignal(referencedParameter);
        }

        public static CLControllingSignal Create(ICoderInput coderInput)
        {
            // Copies the coder input's limits onto the state limit elements in order. The index
            // advances past every element looked at, so elements without a LogicState lookup
            // are skipped without using one up. Extra limits beyond the element count are dropped.
            var controllingSignal = Create(coderInput.ReferencedParameter);
            // Example: elements [limitA, plainElement, limitB] with state limits [Active,
            // Inactive, Active]: Active goes to limitA and i becomes 1; plainElement is skipped
            // (i=2) and limitB gets Inactive (i=3); the third limit then stops the loop at the
            // count check.
            var i = 0;
            foreach (var stateLimit in coderInput.StateLimits)
            {
                if (i >= controllingSignal.ElementList.Count)
                {
                    break;
                }

                while (i < controllingSignal.ElementList.Count)
                {
                    var machineStateLimit = controllingSignal.ElementList[i] as CLMachineStateLimit;
                    i++;
                    if (machineStateLimit != null)
                    {
                        var clLookupParameter =
                            machineStateLimit.ParameterList[EMachineStateSetupNames.LogicState] as CLLookupParameter;
                        if (clLookupParameter != null)
                        {
                            clLookupParameter.LookupId = ToStringLimit(stateLimit);
                            break;
                        }
                    }
                }
            }
            return controllingSignal;
        }

        private static CLControllingSignal CreateControllingSignal(CLParameterBase referencedParameter)
        {
            // A null reference picks the Nominal layout, and any non-null reference picks the
            // ControllingMeasurement layout.
            var signalLimitType = referencedParameter == null ? ESignalLimitType.Nominal : ESignalLimitType.ControllingMeasurement;
            var xlBase = CLLayoutFileProvider.Instance.GetLayoutByType(
                typeof(XLControllingMeasurement),
                signalLimitType);
            // The `is` test is also false for a null layout, so a missing layout throws here
            // instead of failing later in ReadFromXmlClass.
            if (!(xlBase is XLControllingMeasurement))
            {
                throw new InvalidOperationException("No controlling measurement layout available.");
            }

            var result = new CLControllingSignal();
            // SetReference reads Counter and RefParameter from ParameterList, so it runs only
            // after the layout has been read into this object.
            result.ReadFromXmlClass(xlBase);

            result.SetReference(referencedParameter);
            return result;
        }

        /// <summary>
        /// Returns null when the ControllingMeasurement entry is not a CLReferenceParameter;
        /// ReferencedParameter and SetReference cast the result further to
        /// CLParamReferenceParameter.
        /// </summary>
        protected override CLReferenceParameter RefParameter
        {
            get
            {
                return (ParameterList[EMachineStateSetupNames.ControllingMeasurement] as CLReferenceParameter);
            }
        }

        /// <summary>
        /// Gets the referenced <see cref="CLParameterBase"/>.
        /// </summary>
        /// <value>The referenced <see cref="CLParameterBase"/>.</value>
        public CLParameterBase ReferencedParameter
        {
            get { return ((CLParamReferenceParameter)RefParameter).ReferencedParameter; }
        }

        /// <summary>
        /// Gets the Counter (nb to use).
        /// </summary>
        /// <value> The counter</value>
        public CLParameterBase Counter
        {
            get
            {
                return ParameterList[EMachineStateSetupNames.ControllingMeasurementCounter];
            }
        }

        /// <summary>
        /// Gets the number of required inputs.
        /// </summary>
        /// <value>>The number of required inputs.</value>
        public virtual int NumberOfRequiredInputs
        {
            get
            {
                // A Stabil measurement needs no input; every other measurement type needs exactly
                // one.
                if (MeasurementType == EMeasurementLimitType.Stabil)
                {
                    return 0;
                }
                return 1;
            }
        }

        /// <summary>
        /// Gets the signal.
        /// </summary>
        /// <value>> The signal.</value>
        public virtual CLControllingSignal FirstSignal
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// Gets a list of all child measurements (including this one).
        /// </summary>
        /// <value>> The children measurements.</value>
        public virtual IEnumerable<CLControllingSignal> Children
        {
            get
            {
                return new[] { this };
            }
        }

        protected CLControllingSignal()
        {
        }

        /// <summary>
        /// The counter is hidden from validation in every case. Only non-Stabil types get the value
        /// "1", which matches NumberOfRequiredInputs; a Stabil signal keeps whatever value the
        /// layout gave the counter.
        /// </summary>
        protected void SetReference(CLParameterBase parameterBase)
        {
            var counter = Counter;
            counter.ShowsUpInValidation = false;
            if (MeasurementType != EMeasurementLimitType.Stabil)
            {
                counter.Val = String.Format("{0}", 1);
            }

            ((CLParamReferenceParameter)RefParameter).ReferencedParameter = parameterBase;
        }

        public override void CreateReferences()
        {
            base.CreateReferences();

            // When SMM is still null nothing happens and isInitialized stays false, so a later
            // call can still do the setup once an SMM is present.
            if (!isInitialized && SMM != null)
            {
                isInitialized = true;

                // Registers ReferencedParameter with SMM; FreeCoderInputs removes the same
                // parameter when references are released.
                AllocateCoderInputs();

                switch (MeasurementType)
                {
                    // Stabil signals have no editable limits, so no handlers are attached.
                    case EMeasurementLimitType.Stabil:
                        break;

                    case EMeasurementLimitType.Numerisch:
                        // Numeric types watch the lower and upper limits of each state, then apply
                        // the editor's enabled state so that limits of disabled states cannot be
                        // edited.
                        foreach (var element in ElementList)
                        {
                            if (element is CLMachineStateLimit)
                            {
                                var machineStateLimit = element as CLMachineStateLimit;
                                machineStateLimit.ParameterList[EMachineStateSetupNames.LowerLimit].ValueChanged +=
                                    NumericLimitChanged;
                                machineStateLimit.ParameterList[EMachineStateSetupNames.UpperLimit].ValueChanged +=
                                    NumericLimitChanged;

                                EnableLimits(machineStateLimit.Index, IsStateEnabled(machineStateLimit.Index));
                            }
                        }
                        break;

                    case EMeasurementLimitType.Binaer:
                        // Binary types watch only the LogicState parameter of each state.
                        foreach (var element in ElementList)
                        {
                            if (element is CLMachineStateLimit)
                            {
                                var machineStateLimit = element as CLMachineStateLimit;
                                machineStateLimit.ParameterList[EMachineStateSetupNames.LogicState].ValueChanged +=
                                    BinaryValueChanged;

                                EnableLimits(machineStateLimit.Index, IsStateEnabled(machineStateLimit.Index));
                            }
                        }
                        break;

                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

        }

        protected bool IsStateEnabled(int machineStateIndex)
        {
            // Looks for the machine state setup first in Owner and then in Owner's owner; if
            // neither is a CLMachineStateSetup, every state counts as disabled.
            var mss = Owner as CLMachineStateSetup;
            if (mss == null && Owner != null)
            {
                mss = Owner.Owner as CLMachineStateSetup;
            }

            return mss != null && mss.IsStateEnabledInEditor(machineStateIndex);
        }

        public override void ReleaseReferences()
        {
            // The handlers removed here mirror the ones CreateReferences attached for the same
            // MeasurementType, so MeasurementType must not change between the two calls.
            if (isInitialized)
            {
                isInitialized = false;
                switch (MeasurementType)
                {
                    case EMeasurementLimitType.Numerisch:
                        foreach (var element in ElementList)
                        {
                            if (element is CLMachineStateLimit)
                            {
                                var machineStateLimit = element as CLMachineStateLimit;
                                machineStateLimit.ParameterList[EMachineStateSetupNames.LowerLimit].ValueChanged -=
                                    NumericLimitChanged;
                                machineStateLimit.ParameterList[EMachineStateSetupNames.UpperLimit].ValueChanged -=
                                    NumericLimitChanged;
                            }
                        }
                        break;

                    case EMeasurementLimitType.Binaer:
                        foreach (var element in ElementList)
                        {
                            if (element is CLMachineStateLimit)
                            {
                                var machineStateLimit = element as CLMachineStateLimit;
                                machineStateLimit.ParameterList[EMachineStateSetupNames.LogicState].ValueChanged -=
                                    BinaryValueChanged;
                            }
                        }
                        break;

                    default:
                        throw new ArgumentOutOfRangeException();

                    case EMeasurementLimitType.Stabil:
                        break;
                }

                // Runs after the handlers are detached and before base.ReleaseReferences; the base
                // call happens even when nothing was initialized.
                FreeCoderInputs();
            }

            base.ReleaseReferences();
        }

        /// <summary>
        /// Overriding types that register other inputs must override FreeCoderInputs to remove the
        /// same ones.
        /// </summary>
        protected virtual void AllocateCoderInputs()
        {
            SMM.AddCoderInput(ReferencedParameter);
        }

        protected virtual void FreeCoderInputs()
        {
            // Unlike AllocateCoderInputs, this method tolerates a missing SMM, because
            // ReferenceQuits and ReleaseReferences can reach it without SMM.
            if (SMM != null)
            {
                SMM.RemoveCoderInput(ReferencedParameter);
            }
        }

        /// <summary>
        /// Any change to a binary logic state marks the SMM offline, provided the signal sits under
        /// a CLSmmMachineStateSetup.
        /// </summary>
        private void BinaryValueChanged(object sender, EventArgs eventArgs)
        {
            SetSmmOffline();
        }

        /// <summary>
        /// Non-null only when the direct Owner is a CLSmmMachineStateSetup; IsChildOfSuper is
        /// simply the opposite of that.
        /// </summary>
        private CLSmmMachineStateSetup Mss
        {
            get
            {
                var mssParent = Owner as CLSmmMachineStateSetup;
                if (mssParent != null)
                {
                    return mssParent;
                }
                return null;
            }
        }

        private bool IsChildOfSuper
        {
            get { return Mss == null; }
        }

        /// <summary>
        /// With no Mss owner this does nothing; otherwise the owning setup recomputes its limits.
        /// </summary>
        protected void UpdateLimits()
        {
            if (!IsChildOfSuper)
            {
                Mss.UpdateLimits();
            }
        }

        private void SetSmmOffline()
        {
            if (SMM != null && !IsChildOfSuper)
            {
                SMM.SetOffline();
            }
        }

        /// <summary>
        /// The SMM is set offline first, and the overridable hook runs only when the sender is a
        /// CLParameterBase.
        /// </summary>
        private void NumericLimitChanged(object sender, EventArgs eventArgs)
        {
            SetSmmOffline();
            var changedParameter = sender as CLParameterBase;
            if (changedParameter != null)
            {
                OnNumericLimitChanged(changedParameter);
            }
        }

        /// <summary>
        /// Empty by default; derived types can react to a single changed lower or upper limit here.
        /// </summary>
        protected virtual void OnNumericLimitChanged(CLParameterBase changedParameter)
        {
        }

        /// <summary>
        /// Returns one entry per CLMachineStateLimit that has a LogicState lookup, in element
        /// order. Disabled states report DontCare whatever their stored value is. Example: stored
        /// values "Active" and "Inactive", with the second state disabled, give [Active, DontCare].
        /// A stored string other than the three known values throws.
        /// </summary>
        public IList<EMachineStateLimit> Limits
        {
            get
            {
                var result = new List<EMachineStateLimit>();
                foreach (var element in ElementList)
                {
                    var ms = element as CLMachineStateLimit;
                    if (ms != null)
                    {
                        var lookup = ms.ParameterList[EMachineStateSetupNames.LogicState] as CLLookupParameter;
                        if (lookup != null)
                        {
                            var enumLimit = IsStateEnabled(ms.Index) ? ToEnumLimit(lookup.LookupId) : EMachineStateLimit.DontCare;
                            result.Add(enumLimit);
                        }
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Ignore is written as "Empty", so reading Limits afterwards yields DontCare for every
        /// enabled state.
        /// </summary>
        public void ResetLimits()
        {
            foreach (var element in ElementList)
            {
                var machineStateLimit = element as CLMachineStateLimit;
                if (machineStateLimit != null)
                {
                    var clLookupParameter = machineStateLimit.ParameterList[EMachineStateSetupNames.LogicState] as CLLookupParameter;
                    if (clLookupParameter != null)
                    {
                        clLookupParameter.LookupId = ToStringLimit(EMachineStateLimit.Ignore);
                    }
                }
            }
        }

        /// <summary>
        /// No break: every element with the matching index is updated, and an unknown index changes
        /// nothing.
        /// </summary>
        public void SetLimit(int machineStateIndex, EMachineStateLimit limit)
        {
            foreach (var element in ElementList)
            {
                var machineStateLimit = element as CLMachineStateLimit;
                if (machineStateLimit != null && machineStateLimit.Index == machineStateIndex)
                {
                    var clLookupParameter = machineStateLimit.ParameterList[EMachineStateSetupNames.LogicState] as CLLookupParameter;
                    if (clLookupParameter != null)
                    {
                        clLookupParameter.LookupId = ToStringLimit(limit);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike SetLimit, only the first element with a matching index is changed, and for Stabil
        /// signals the loop stops there without changing anything.
        /// </summary>
        public void EnableLimits(int machineStateIndex, bool enable)
        {
            foreach (var element in ElementList)
            {
                var machineStateLimit = element as CLMachineStateLimit;
                if (machineStateLimit != null && machineStateIndex == machineStateLimit.Index)
                {
                    if (MeasurementType == EMeasurementLimitType.Binaer)
                    {
                        machineStateLimit.ParameterList[EMachineStateSetupNames.LogicState].SMMLayout.ValueEnabled = enable;
                        break;
                    }

                    if (MeasurementType == EMeasurementLimitType.Numerisch)
                    {
                        var lower = machineStateLimit.ParameterList[EMachineStateSetupNames.LowerLimit];
                        var upper = machineStateLimit.ParameterList[EMachineStateSetupNames.UpperLimit];
                        lower.SMMLayout.ValueEnabled = enable;
                        upper.SMMLayout.ValueEnabled = enable;
                        break;
                    }

                    break;
                }
            }

        }

        /// <summary>
        /// Reverse of ToStringLimit, except that "Empty" always maps back to DontCare, because
        /// Ignore and DontCare share that string.
        /// </summary>
        private static EMachineStateLimit ToEnumLimit(string limit)
        {
            if (limit == "Empty")
                return EMachineStateLimit.DontCare;

            if (limit == "Inactive")
                return EMachineStateLimit.Inactive;

            if (limit == "Active")
                return EMachineStateLimit.Active;

            throw new Exception(String.Format("Invalid limit value: {0}", limit));
        }

        /// <summary>
        /// Example: Ignore and DontCare both produce "Empty", so only Inactive and Active survive a
        /// round trip through ToEnumLimit unchanged.
        /// </summary>
        private static string ToStringLimit(EMachineStateLimit limit)
        {
            switch (limit)
            {
                case EMachineStateLimit.Ignore:
                    return "Empty";

                case EMachineStateLimit.DontCare:
                    return "Empty";
                case EMachineStateLimit.Inactive:
                    return "Inactive";
                case EMachineStateLimit.Active:
                    return "Active";
                default:
                    throw new ArgumentOutOfRangeException("limit");
            }
        }

        /// <summary>
        /// Limits are pushed to the owning setup only when asked to and only while a Measurement is
        /// set.
        /// </summary>
        public virtual void Synchronize(bool updateLimits)
        {
            if (updateLimits && Measurement != null)
            {
                UpdateLimits();
            }
        }

        /// <summary>
        /// Frees the coder input and then lets the owning setup recompute limits without this
        /// reference.
        /// </summary>
        public void ReferenceQuits()
        {
            FreeCoderInputs();
            UpdateLimits();
        }

        /// <summary>
        /// Returns null to mean no messages, both when there is nothing to check (no SMM, or an
        /// inactive SMM) and when the checks find nothing.
        /// </summary>
        public override XLMessage[] Verify()
        {
            if (SMM == null)
            {
                return null;
            }

            if (!SMM.Active)
            {
                return null;
            }

            var messages = new ArrayList();

            ValidateMeasurement(messages);
            ValidateLimits(messages);

            // ArrayList.ToArray with the element type produces a typed XLMessage array that can be
            // cast directly.
            return messages.Count > 0 ? (XLMessage[])messages.ToArray(typeof(XLMessage)) : null;
        }

        /// <summary>
        /// Adds one error when the source measurement is inactive or has ResVisible off, or when
        /// its owner is not a CLChannel that is both active and visible; with no Measurement
        /// nothing is added.
        /// </summary>
        protected void ValidateMeasurement(ArrayList messages)
        {
            if (Measurement != null)
            {
                var channel = Measurement.Owner as CLChannel;
                if (!Measurement.Active || !Measurement.ResVisible || channel == null || !channel.Active || !channel.Visible)
                {
                    messages.Add(
                        new XLMessage(
                            XTMessageType.Error,
                            CLTextRepository.Instance.GetTextFormatString("Validate.Reference.MeasurementDisabled", "source measurement", RefParameter.Val)));
                }
            }
        }

        /// <summary>
        /// The text names the referenced parameter through RefParameter.Val, the same value that
        /// ValidateMeasurement puts into its message.
        /// </summary>
        protected override string NoLimitsErrorMessage
        {
            get
            {
                return CLTextRepository.Instance.GetTextFormatString("Validate.MachineState.ControllingSignal.NoLimits", RefParameter.Val);
            }
        }
    }
}
