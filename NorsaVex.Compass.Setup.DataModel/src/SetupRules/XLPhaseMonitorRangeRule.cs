/*
 * Propagates the measurement unit and ranges to the scale and high/low limit parameters of a phase
 * measurement, and gives both hysteresis parameters only the unit. Besides the base triggers it
 * watches the Reference parameter's Changed event. Activation subscribes there first and then
 * applies the rule once with a null sender.
 */
using System;
using NorsaVex.Compass.Setup.DataModel.SetupRules;

namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
    public class XLPhaseMonitorRangeRule : XLPhysicalRangeRules
    {
        /// <summary>
        /// Protected so subclasses can reach the resolved Reference parameter; it stays null until
        /// activation resolves it.
        /// </summary>
        protected CLParameterBase Reference;

        public XLPhaseMonitorRangeRule()
            : base()
        {
            ID = "Phase Monitor Unit Propagation";
            Description = "Sets Unit and Value Range in RotorDynamics Phase Measurements.";
        }

        public override void ActivateRule()
        {
            if (_IsActive) return;
            base.ActivateRule();
            if (!_IsActive) return;

            Reference = GetParameterBase("Reference");
            if (Reference == null) 
            { 
                ShowActivateTerminated("Parameter 'Reference' not available");
                _IsActive = false; 
            }
            if (!_IsActive) return;

            // Only Changed is watched on Reference, not ValueChanged, and this rule sets no range
            // on Reference itself.
            Reference.Changed += new EventHandler(TriggerRule);
            ExecuteRule(null, EventArgs.Empty);
        }

        public override void DeactivateRule()
        {
            if (!_IsActive) return;
            base.DeactivateRule();
        }

        public override bool ExecuteRule(object sender, EventArgs args)
        {
            // call base rule and test if meas visible changed
            if (!base.ExecuteRule(sender, args)) return false;

            // set ranges...
            string unit = MeasurementUnit.Val;
            // Only scale and limit bounds are read; offsets play no part in phase ranges.
            double upperScale = GetUpperScale(unit);
            double lowerScale = GetLowerScale(unit);
            double upperLimit = GetUpperLimit(unit);
            double lowerLimit = GetLowerLimit(unit);

            SetParameterRange("UpperScale", unit, lowerScale, upperScale);
            SetParameterRange("LowerScale", unit, lowerScale, upperScale);

            // Alarm limits use LimitMin..LimitMax, so unit "°" gives -360..360 when the
            // measurement is visible and used.
            SetParameterRange("DH_LimitValue", unit, lowerLimit, upperLimit);
            SetParameterRange("AH_LimitValue", unit, lowerLimit, upperLimit);

            // clear the hysteresis: the value 1 is set only on the run at activation, so a later
            // run keeps the entered value.
            SetParameterUnit("Hysteresis_High", unit);
            if (sender == null)
                SetParameterDouble("Hysteresis_High", 1);

            SetParameterRange("DL_LimitValue", unit, lowerLimit, upperLimit);
            SetParameterRange("AL_LimitValue", unit, lowerLimit, upperLimit);

            // clear the hysteresis (at activation only, as above)
            SetParameterUnit("Hysteresis_Low", unit);
            if (sender == null)
                SetParameterDouble("Hysteresis_Low", 1);

            ShowCallbackEnded();
            return true;
        }
    }
}
