/*
 * Propagates the unit and ranges to the high side of a monitor: offsets, display scales, the
 * danger and alert high limits and Hysteresis_High. Activation relies on the base to resolve and
 * subscribe its inputs, then applies the ranges once with a null sender.
 */
using System;
using NorsaVex.Compass.Setup.DataModel.SetupRules;

namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
    public class XLDualMonitorRangeRule : XLPhysicalRangeRules
    {
        public XLDualMonitorRangeRule()
            : base()
        {
            ID = "Dual Monitor Unit Propagation";
            Description = "Sets Unit and Value Range in switchable High Monitor Parameters.";
        }

        public override void ActivateRule()
        {
            if (_IsActive) return;
            base.ActivateRule();
            if (!_IsActive) return;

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
            // Example for "°F" on a visible, used measurement: scale and limits -459.4..3140.6,
            // and offsets -9999..9999 from the "mm" entry.
            double upperScale = GetUpperScale(unit);
            double lowerScale = GetLowerScale(unit);
            double upperLimit = GetUpperLimit(unit);
            double lowerLimit = GetLowerLimit(unit);
            double upperOffset = GetUpperOffset(unit);
            double lowerOffset = GetLowerOffset(unit);

            SetParameterRange("Offset", unit, lowerOffset, upperOffset);
            SetParameterRange("DisplacementZeroOffset", unit, lowerOffset, upperOffset);

            SetParameterRange("UpperScale", unit, lowerScale, upperScale);
            SetParameterRange("LowerScale", unit, lowerScale, upperScale);

            SetParameterRange("DH_LimitValue", unit, lowerLimit, upperLimit);
            SetParameterRange("AH_LimitValue", unit, lowerLimit, upperLimit);

            // The lower bound is fixed at 0 whatever the unit, so hysteresis cannot go negative
            // even for bipolar units.
            SetParameterRange("Hysteresis_High", unit, 0, upperOffset);

            ShowCallbackEnded();
            return true;
        }
    }
}
