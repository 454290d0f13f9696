/*
 * Condition blocks that each read one value register of the machine monitor and tell, through
 * CheckWithinLimits, whether its current value meets a condition. The base class resolves the
 * register in Configure and checks the shared preconditions: configured, a scalar value, and a
 * valid value state. Subclasses add a logical test, a half-open range test or an exact-value test
 * on top. Configure must succeed before CheckWithinLimits can return true.
 */
using System;
using System.Diagnostics.Contracts;
using System.Xml.Serialization;

using NorsaVex.CMM.Common;
using NorsaVex.CMM.Monitoring;
using NorsaVex.CMM.Values;

namespace NorsaVex.CMM.MachineStateDetector
{
    [XmlInclude(typeof(KLogicalLimit))]
    [XmlInclude(typeof(KPhysicalLimit))]
    [XmlInclude(typeof(KMachineStateLimit))]
    public class KMachineStateInput : CmmBaseBlock
    {
        private int _InputRegisterID = 0;
        [XmlAttribute("RegisterID")]
        public int InputRegisterID
        {
            get { return _InputRegisterID; }
            // Zero and negative values are ignored, so the ID keeps its previous value, 0 by
            // default.
            set { if (0 < value) _InputRegisterID = value; }
        }

        // Actual Value Registers
        protected KValueRegister InputRegister = null;

        public override bool Configure(ILoggable owner)
        {
            if (false == base.Configure(owner))
            {
                return false;
            }

            Configured = true;

            // Configured is cleared here and configuration stops when MachineMonitor is missing.
            if (null == MachineMonitor)
            {
                Configured = false;
                return false;
            }

            // The register is looked up once here; a null result leaves the block unconfigured.
            InputRegister = MachineMonitor.ValueRegisters[InputRegisterID];

            if (null == InputRegister)
            {
                Configured = false;
            }

            return Configured;
        }


        //
        // Return whether the actual value lies within the limits
        //
        public virtual bool CheckWithinLimits()
        {
            if (false == Configured)
            {
                return false;
            }

            // Also fails for a null value, since "is" is false for null.
            if (!(InputRegister.MeasurementValue is KScalarValue))
            {
                return false;
            }

            if (EValueState.Valid != InputRegister.MeasurementValue.ValueState)
            {
                return false;
            }

            return true;
        }
    }

    [XmlInclude(typeof(KLogicalLimit))]
    public class KLogicalLimit : KMachineStateInput
    {
        private Boolean _LogicState = true;
        [XmlElement("LogicState")]
        public Boolean LogicState
        {
            get { return _LogicState; }
            set { _LogicState = value; }
        }

        //
        // Return whether the actual value lies within the limits
        //
        public override bool CheckWithinLimits()
        {
            // We did not find a matching limit.
            if (false == base.CheckWithinLimits())
            {
                return false;
            }

            KScalarValue scalar = InputRegister.MeasurementValue as KScalarValue;
            // Any nonzero number counts as true, e.g. 2.5 matches LogicState true and 0.0 matches
            // false.
            bool value = (0.0 != scalar.NumericValue);

            return LogicState == value;
        }
    }

    [XmlInclude(typeof(KPhysicalLimit))]
    public class KPhysicalLimit : KMachineStateInput
    {
        /// <summary>
        /// Wide defaults mean an unset limit in effect imposes no bound.
        /// </summary>
        private double _LowerLimit = -1.0e+37;
        [XmlElement("LowerLimit")]
        public double LowerLimit
        {
            get { return _LowerLimit; }
            set { _LowerLimit = value; }
        }

        private double _UpperLimit = 1.0e+37;
        [XmlElement("UpperLimit")]
        public double UpperLimit
        {
            get { return _UpperLimit; }
            set { _UpperLimit = value; }
        }

        public override bool Configure(ILoggable owner)
        {
            if (false == base.Configure(owner))
            {
                return false;
            }

            // Equal limits pass this check but give an empty range, because the upper bound is
            // exclusive.
            if (LowerLimit > UpperLimit)
            {
                Configured = false;
            }

            return Configured;
        }

        //
        // Return whether the actual value lies within the limits
        //
        public override bool CheckWithinLimits()
        {
            // We did not find a matching limit.
            if (false == base.CheckWithinLimits())
            {
                return false;
            }
            KScalarValue _scalarValue = InputRegister.MeasurementValue as KScalarValue;
            double value = 0;
            try
            {
                value = _scalarValue.NumericValue;
            }
            catch
            {
                // A failing read is treated as 0, so with the default limits the check still
                // passes.
                value = 0;
            }

            // Half-open range: with limits 10 and 20, a value of 10 matches and 20 does not.
            return (value >= LowerLimit) && (value < UpperLimit);
        }
    }

    [XmlInclude(typeof(KMachineStateLimit))]
    public class KMachineStateLimit : KMachineStateInput
    {
        public KMachineStateLimit()
            : base()
        {
            // With the default of 0, a value that fails to read (treated as 0.0) still matches.
            MachineStateValue = 0;
        }

        /// <summary>
        /// Threshold value that indicates that the machine has a state - will be compared against the latest values
        /// that can be referred to by a register.
        /// </summary>
        [XmlElement("MachineStateValue")]
        public int MachineStateValue { get; set; }

        public override bool Configure(ILoggable owner)
        {
            if (false == base.Configure(owner))
            {
                return false;
            }

            return Configured;
        }

        //
        // Return whether the actual value lies within the limits
        //
        public override bool CheckWithinLimits()
        {
            // We did not find a matching limit.
            if (false == base.CheckWithinLimits())
            {
                return false;
            }
            KScalarValue _scalarValue = InputRegister.MeasurementValue as KScalarValue;
            // Exact equality: 3.0 matches a MachineStateValue of 3, while 2.999 does not.
            double value = 0.0;

            try
            {
                value = _scalarValue.NumericValue;
            }
            catch
            {
                // Falls back to 0.0, which only matches when MachineStateValue is 0.
                value = 0.0;
            }

            // ReSharper disable once CompareOfFloatsByEqualityOperator
            return (value == MachineStateValue);
        }
    }
}
