/*
 * Extends the measurement default rule so that a variable measurement re-applies its defaults
 * whenever the controlling channel's task references or sensor type change. ActivateRule looks
 * those four parameters up on the owner's channel, hooks TriggerRule to each one found, and runs
 * the rule once. DeactivateRule unhooks the same stored instances before handing back to the base
 * class. SetOctoLimitDefaults writes a definition's upper limits into eight parallel MS1 to MS8
 * limit slots.
 */
using System;
using System.Windows;
using NorsaVex.Compass.Setup.DataModel;

namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
    public class XLVariableMeasurementDefaultRules : XLMeasurementDefaultRules
    {
        /// <summary>
        /// Kept after activation so DeactivateRule can unsubscribe from exactly the instances it
        /// subscribed to; each is null when the channel lacks that parameter or it has another
        /// type.
        /// </summary>
        protected CLChannelTaskReferenceParameter MainChannelTask;
        protected CLChannelTaskReferenceParameter SecChannelTask;
        protected CLChannelTaskReferenceParameter AuxChannelTask;
        protected CLLookupParameter SensorType;
       
        public XLVariableMeasurementDefaultRules()
        {
            ID = "Measurement Defaults for Variable Applications (This is a basic rule)";
            Description = "Sets Defaults in Variable Measurements (for SMM)";
        }

        public override void ActivateRule()
        {
            // The guard keeps a second activation from adding TriggerRule to each event again.
            if (_IsActive)
                return;

            base.ActivateRule();
            // The base class may decline to activate, in which case nothing is subscribed or
            // executed.
            if (!_IsActive)
                return;

            // The owner must be a CLMeasurement; the watched parameters belong to its channel, not
            // to the measurement itself.
            var controllerChannel = ((CLMeasurement)_Owner).Channel;
            MainChannelTask = GetParameterBase(controllerChannel, "MainChannelTask") as CLChannelTaskReferenceParameter;
            if (MainChannelTask != null)
                MainChannelTask.ValueChanged += TriggerRule;
            SecChannelTask = GetParameterBase(controllerChannel, "SecChannelTask") as CLChannelTaskReferenceParameter;
            if (SecChannelTask != null)
                SecChannelTask.ValueChanged += TriggerRule;
            AuxChannelTask = GetParameterBase(controllerChannel, "AuxChannelTask") as CLChannelTaskReferenceParameter;
            if (AuxChannelTask != null)
                AuxChannelTask.ValueChanged += TriggerRule;

            SensorType = GetParameterBase(controllerChannel, "SensorType") as CLLookupParameter;
            if (SensorType != null)
                SensorType.ValueChanged += TriggerRule;

            // Runs once right away so defaults are applied without waiting for a parameter change.
            ExecuteRule(null, EventArgs.Empty);
        }

        public override void DeactivateRule()
        {
            if (!_IsActive)
                return;

            if (SensorType != null)
                SensorType.ValueChanged -= TriggerRule;
            if (MainChannelTask != null)
                MainChannelTask.ValueChanged -= TriggerRule;
            if (SecChannelTask != null)
                SecChannelTask.ValueChanged -= TriggerRule;
            if (AuxChannelTask != null)
                AuxChannelTask.ValueChanged -= TriggerRule;
            
            base.DeactivateRule();
        }

        /// <summary>
        /// Returns the empty string for a missing parameter, so callers can compare task ids
        /// without null checks.
        /// </summary>
        protected string GetTaskString(CLChannelTaskReferenceParameter param)
        {
            return param != null ? param.LookupId : string.Empty;
        }

        /// <summary>
        /// Unlike the base-class setters, this writes the Detector parameter unconditionally. It
        /// sets no low limits, reference or deadband. For "um:Vib" it gives UpperScale 200,
        /// LowerScale 0, Hysteresis_High 10, and 125 and 150 in every MSn alert and danger slot.
        /// </summary>
        protected void SetOctoLimitDefaults(String id)
        {
            LimitDefinition l = FindLimitDefaults(id);
            if (l == null)
                return;

            if (!string.IsNullOrEmpty(l.Description))
                GetParameterBase("Description").Val = l.Description;

            // Set Lookup-Parameters
            SetLookupParameter("Unit", l.UnitList, l.Unit);
            SetLookupParameter("Unit", l.UnitList, l.Unit);
            SetLookupParameter("Detector", l.DetectorList, l.Detector);

            var unit = GetLookupParameter("Unit").Val;
            // Set Common Parameters
            SetParameterPhysical("UpperScale", unit, l.Limit.ScaleHigh);
            SetParameterPhysical("LowerScale", unit, 0.0);
            SetParameterPhysical("Hysteresis_High", unit, l.Limit.Hysteresis);

            SetParameterPhysical("MS1_AH_LimitValue", unit, l.Limit.AlertHigh);
            SetParameterPhysical("MS2_AH_LimitValue", unit, l.Limit.AlertHigh);
            SetParameterPhysical("MS3_AH_LimitValue", unit, l.Limit.AlertHigh);
            SetParameterPhysical("MS4_AH_LimitValue", unit, l.Limit.AlertHigh);
            SetParameterPhysical("MS5_AH_LimitValue", unit, l.Limit.AlertHigh);
            SetParameterPhysical("MS6_AH_LimitValue", unit, l.Limit.AlertHigh);
            SetParameterPhysical("MS7_AH_LimitValue", unit, l.Limit.AlertHigh);
            SetParameterPhysical("MS8_AH_LimitValue", unit, l.Limit.AlertHigh);
            SetParameterPhysical("MS1_DH_LimitValue", unit, l.Limit.DangerHigh);
            SetParameterPhysical("MS2_DH_LimitValue", unit, l.Limit.DangerHigh);
            SetParameterPhysical("MS3_DH_LimitValue", unit, l.Limit.DangerHigh);
            SetParameterPhysical("MS4_DH_LimitValue", unit, l.Limit.DangerHigh);
            SetParameterPhysical("MS5_DH_LimitValue", unit, l.Limit.DangerHigh);
            SetParameterPhysical("MS6_DH_LimitValue", unit, l.Limit.DangerHigh);
            SetParameterPhysical("MS7_DH_LimitValue", unit, l.Limit.DangerHigh);
            SetParameterPhysical("MS8_DH_LimitValue", unit, l.Limit.DangerHigh);
        }
 
    }
}
