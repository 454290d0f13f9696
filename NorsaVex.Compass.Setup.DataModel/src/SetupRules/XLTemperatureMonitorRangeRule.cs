using System;
using NorsaVex.Compass.Setup.DataModel.SetupRules;

namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
    /// <summary>
    /// Sets ranges for temperature measurements. °C, °F and K carry UseDefault, so hysteresis
    /// bounds come from "mm".
    /// </summary>
    public class XLTemperatureMonitorRangeRule : XLPhysicalRangeRules
    {
        public XLTemperatureMonitorRangeRule() : base()
        {
            ID = "Temperature Monitor Unit Propagation";
            Description = "Sets Unit and Value Range in Temperature Measurements.";
        }

        public override void ActivateRule()
        {
            if (_IsActive) return;
            base.ActivateRule();
            if (!_IsActive) return;

            // Applies the ranges once on activation. After that, the base subscriptions trigger
            // the rule again.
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
            double upperScale = GetUpperScale(unit);
            double lowerScale = GetLowerScale(unit);
            double upperLimit = GetUpperLimit(unit);
            double lowerLimit = GetLowerLimit(unit);
            double upperOffset = GetUpperOffset(unit);

            // For example, "°F" gives scales and limits -459.4..3140.6, and "K" gives 0..2000.
            SetParameterRange("UpperScale", unit, lowerScale, upperScale);
            SetParameterRange("LowerScale", unit, lowerScale, upperScale);

            SetParameterRange("DH_LimitValue", unit, lowerLimit, upperLimit);
            SetParameterRange("AH_LimitValue", unit, lowerLimit, upperLimit);

            // The range is set first; the value is set to 1 only on the run at activation, so a
            // later run keeps the entered value. For "°C" the range is 0..9999, taken from "mm".
            SetParameterRange("Hysteresis_High", unit, 0, upperOffset);
            if (sender == null)
                SetParameterDouble("Hysteresis_High", 1);

            SetParameterRange("DL_LimitValue", unit, lowerLimit, upperLimit);
            SetParameterRange("AL_LimitValue", unit, lowerLimit, upperLimit);
            
            // Same as the high side: range 0..upperOffset, and the value 1 only at activation.
            SetParameterRange("Hysteresis_Low", unit, 0, upperOffset);
            if (sender == null)
                SetParameterDouble("Hysteresis_Low", 1);

            ShowCallbackEnded();
            return true;
        }
    }
}
