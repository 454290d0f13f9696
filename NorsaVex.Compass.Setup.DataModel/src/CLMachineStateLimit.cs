/*
 * Holds the limits of one machine state under a controlling measurement and is named after that
 * state. CreateReferences walks up the owners to the enclosing CLMachineStateSetup and takes the
 * state name for this limit's Index. It also subscribes to the unit parameter of the controlling
 * measurement's measurement, so the lower and upper limit parameters carry the same unit;
 * ReleaseReferences unsubscribes. IsValid decides whether a limit is filled in, and Verify checks
 * only filled Telemetry limits, reporting one whose upper value is not above the lower.
 */
using System;
using System.Xml.Schema;
using NorsaVex.Compass;
using NorsaVex.Compass.Setup;
using NorsaVex.Compass.Setup.DataModel.Validation;
using NorsaVex.Compass.Setup.XmlTransmitter;


namespace NorsaVex.Compass.Setup.DataModel
{
    /// <summary>
    /// Limit of a machine state
    /// </summary>
    [CLXmlNodeName("MachineStateLimit")]
    public class CLMachineStateLimit : CLElementBase, IVerifiable
    {
        /// <summary>
        /// Name shown for this limit, taken from the machine state setup in CreateReferences.
        /// </summary>
        private string _StateName;
        /// <summary>
        /// Unit parameter subscribed to in CreateReferences, kept so that ReleaseReferences can
        /// unsubscribe from the same object.
        /// </summary>
        private CLParameterBase _UnitParam;

        public override void CreateReferences()
        {
            base.CreateReferences();

            // Without at least three levels of owners, no lookup is done, and the name and unit
            // stay unset.
            if (Owner == null || Owner.Owner == null || Owner.Owner.Owner == null)
                return;

            CLElementBase parent = Owner as CLElementBase;
            // Climbs owners until a CLMachineStateSetup is found; when none is found, the name is
            // an empty string.
            while (parent != null && !(parent is CLMachineStateSetup))
                parent = parent.Owner as CLElementBase;

            StateName = parent is CLMachineStateSetup ? (parent as CLMachineStateSetup).GetMachineStateName(Index) : string.Empty;

            // Get updates on unit
            _UnitParam = GetControllingMeasurementUnit(Owner as CLControllingMeasurement);
            if (_UnitParam != null)
            {
                // The handler is called once to copy the current unit before subscribing for later
                // changes.
                ControllingUnitChanged(_UnitParam, EventArgs.Empty);
                _UnitParam.ValueChanged += ControllingUnitChanged;
            }
        }

        public override void ReleaseReferences()
        {
            if (_UnitParam != null)
                _UnitParam.ValueChanged -= ControllingUnitChanged;

            base.ReleaseReferences();
        }

        private CLParameterBase GetControllingMeasurementUnit(CLControllingMeasurement cm)
        {
            // Returns null when the owner is not a controlling measurement or when it has no
            // measurement.
            if (cm == null)
                return null;

            var measurement = cm.Measurement;
            if (measurement == null)
                return null;

            return measurement.ParameterList[EMeasurementParameterNames.Unit];
        }

        /// <summary>
        /// Copies the sender's Val as the unit of the lower and upper limit parameters, each only
        /// when it is a physical parameter; a sender that is not a parameter changes nothing.
        /// </summary>
        private void ControllingUnitChanged(object sender, EventArgs e)
        {
            string unit = string.Empty;
            var param = sender as CLParameterBase;
            if (param != null)
            {
                unit = param.Val;
                var paramLower = ParameterList[EMachineStateSetupNames.LowerLimit] as CLPhysicalParameter;
                if (paramLower != null)
                    paramLower.Unit = unit;

                paramLower = ParameterList[EMachineStateSetupNames.UpperLimit] as CLPhysicalParameter;
                if (paramLower != null)
                    paramLower.Unit = unit;
            }
        }

        public override bool HasNodeKey()
        {
            // Limits take no part in node keys.
            return false;
        }

        /// <summary>
        /// Reads return the state name, but writes go to the base NodeName and do not change what
        /// this getter returns.
        /// </summary>
        public override string NodeName
        {
            get { return _StateName; }
            set 
            {
                base.NodeName = value;
            }
        }
        
        public string StateName
        {
            get { return _StateName; }
            set
            {
                _StateName = value;
            }
        }

        public bool IsValid
        {
            get
            {
                // A limit is valid only under a controlling measurement. Telemetry limits with
                // both values empty, and ChannelLogic limits whose lookup id is Empty, count as
                // not set; all other kinds are valid.
                var cm = Owner as CLControllingMeasurement;
                if (cm == null)
                    return false;

                if (cm.MeasurementType == EMeasurementLimitType.Telemetry)
                {
                    var lowerLimitParam = ParameterList[EMachineStateSetupNames.LowerLimit];
                    var upperLimitParam = ParameterList[EMachineStateSetupNames.UpperLimit];

                    if (lowerLimitParam.Val == "" && upperLimitParam.Val == "")
                        return false;
                }
                else if(cm.MeasurementType == EMeasurementLimitType.ChannelLogic)
                {
                    var logicParam = ParameterList[EMachineStateSetupNames.LogicState] as CLLookupParameter;

                    if (logicParam.LookupId == "Empty")
                        return false;
                }

                return true;
            }
        }

        /// <see cref="CLSetupBase.ReadFromXml" />
        public override void ReadFromXmlClass(XLSetupBase member)
        {
            base.ReadFromXmlClass(member);
        }

        /// <see cref="CLSetupBase.SaveToXml" />
        /// 
        public override void SaveToXml(CLXmlElement element)
        {
            CLXmlElement rnode = element.AppendChild("MachineStateLimit");
            base.SaveToXml(rnode);
        }

        public float GetLowerThenUpperCpmBound(float fallback)
        {
            // Returns the lower limit when set, otherwise the upper, otherwise the fallback. For
            // example, an empty lower and an upper of 1500 give 1500; an empty parameter list
            // gives the fallback.
            if (ParameterList.Count > 0)
            {
                CLParameterBase pB = ParameterList[EMachineStateSetupNames.LowerLimit];
                if (!pB.IsEmpty)
                    return pB.F;
                CLParameterBase pT = ParameterList[EMachineStateSetupNames.UpperLimit];
                if (!pT.IsEmpty)
                    return pT.F;
            }
            return fallback;
        }

        #region IVerifiable implementation

        public XLMessage[] Verify()
        {
            // Limits that are not set produce no message.
            if (!IsValid)
                return null;

            var cm = Owner as CLControllingMeasurement;
            if (cm == null)
                return null;

            // Validate upper limit over lower limit
            if (cm.MeasurementType == EMeasurementLimitType.Telemetry)
            {
                var lowerLimitParam = ParameterList[EMachineStateSetupNames.LowerLimit];
                var upperLimitParam = ParameterList[EMachineStateSetupNames.UpperLimit];

                // Checked only when both values are set. Upper must be strictly greater, so a
                // lower and upper of 10 each is an error.
                if (!upperLimitParam.IsEmpty && !lowerLimitParam.IsEmpty && upperLimitParam.F <= lowerLimitParam.F)
                {
                    var msg = CLTextRepository.Instance.GetText("Validate.MachineState.MinOverMax");
                    return new[] {new XLMessage(XTMessageType.Error, msg)};
                }
            }

            return null;
        }
        #endregion
    }
}
