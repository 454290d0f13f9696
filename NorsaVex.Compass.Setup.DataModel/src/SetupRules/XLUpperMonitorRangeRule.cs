using System;
using NorsaVex.Compass.Setup.DataModel.SetupRules;

namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
    /// <summary>
    /// Gives high limits and high hysteresis a range from zero upward. No low limit is ranged here.
    /// </summary>
    public class XLUpperMonitorRangeRule : XLPhysicalRangeRules
    {
        public XLUpperMonitorRangeRule()
            : base()
        {
            ID = "Upper Monitor Unit Propagation";
            Description = "Sets Unit and Value Range in High Monitor Parameters.";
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
            double upperLimit = GetUpperLimit(unit);

            SetParameterRange("UpperScale", unit, 0, upperScale);
            SetParameterRange("LowerScale", unit, 0, upperScale);

            // For example, "mm" gives 0..9999 for both high limits, and "°C" gives 0..1727.
            SetParameterRange("DH_LimitValue", unit, 0, upperLimit);
            SetParameterRange("AH_LimitValue", unit, 0, upperLimit);

            SetParameterRange("Hysteresis_High", unit, 0, GetUpperOffset(unit));
            // Hysteresis_Low gets no range or unit here. Its value is set to 1 only on the run at
            // activation, so a later run keeps the entered value.
            if (sender == null)
                SetParameterDouble("Hysteresis_Low", 1);

            ShowCallbackEnded();
            return true;
        }
    }
}
