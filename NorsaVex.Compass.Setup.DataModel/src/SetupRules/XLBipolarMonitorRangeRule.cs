/*
 * Propagates the measurement unit and ranges to a bipolar monitor: offsets, display scales, high
 * and low alarm limits and both hysteresis parameters, all taken from the base class's unit table.
 * The base activation resolves and subscribes the triggers, and this class then applies the ranges
 * once.
 */
using System;
using NorsaVex.Compass.Setup.DataModel.SetupRules;

namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
    public class XLBipolarMonitorRangeRule : XLPhysicalRangeRules
    {
        public XLBipolarMonitorRangeRule()
            : base()
        {
            ID = "Bipolar Monitor Unit Propagation";
            Description = "Sets Unit and Value Range in High and Low Monitor Parameters.";
        }

        public override void ActivateRule()
        {
            if (_IsActive) return;
            base.ActivateRule();
            if (!_IsActive) return;

            // Runs with a null sender, so the base check for an unchanged Visible flag does not
            // apply.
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
            // Example for "µm" on a visible, used measurement: scale -100000..100000, limits
            // -99999..99999, offsets -99999..99999.
            double upperScale = GetUpperScale(unit);
            double lowerScale = GetLowerScale(unit);
            double upperLimit = GetUpperLimit(unit);
            double lowerLimit = GetLowerLimit(unit);
            double upperOffset = GetUpperOffset(unit);
            double lowerOffset = GetLowerOffset(unit);

            // Details about setting Offset according to measurement unit
            SetParameterRange("Offset", unit, lowerOffset, upperOffset);
            SetParameterRange("DisplacementZeroOffset", unit, lowerOffset, upperOffset);

            // details about setting Hysteresis according to measurement unit
            SetParameterRange("UpperScale", unit, lowerScale, upperScale);
            SetParameterRange("LowerScale", unit, lowerScale, upperScale);

            // High and low limits share the same span, so either side may take negative or
            // positive values.
            SetParameterRange("DH_LimitValue", unit, lowerLimit, upperLimit);
            SetParameterRange("AH_LimitValue", unit, lowerLimit, upperLimit);
            // Hysteresis runs from 0 to the upper offset. For "°C" that is 0..9999, borrowed from
            // the "mm" entry.
            SetParameterRange("Hysteresis_High", unit, 0, upperOffset);

            SetParameterRange("DL_LimitValue", unit, lowerLimit, upperLimit);
            SetParameterRange("AL_LimitValue", unit, lowerLimit, upperLimit);
            SetParameterRange("Hysteresis_Low", unit, 0, upperOffset);

            ShowCallbackEnded();
            return true;
        }
    }
}
