/*
 * Sets the unit and 0-based ranges on the display scales, on the single limit TM1_LimitValue and
 * on its hysteresis TM1_Hysteresis. The ranges are applied once at activation and again on each
 * change the base class lets through.
 */
using System;
using NorsaVex.Compass.Setup.DataModel.SetupRules;

namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
    public class XLSingleMonitorRangeRule : XLPhysicalRangeRules
    {

        public XLSingleMonitorRangeRule()
            : base()
        {
            ID = "Single Monitor Unit Propagation";
            Description = "Sets Unit and Value Range in Single Monitor Parameters. Usable only in the TM Pool measurement";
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
            double upperScale = GetUpperScale(unit);
            double upperLimit = GetUpperLimit(unit);

            // Lower bounds are fixed at 0, so for "mm" the scales become 0..10000 and the limit
            // 0..9999.
            SetParameterRange("UpperScale", unit, 0, upperScale);
            SetParameterRange("LowerScale", unit, 0, upperScale);

            SetParameterRange("TM1_LimitValue", unit, 0, upperLimit);
            // The hysteresis bound comes from the offset helper, so temperature units get 0..9999
            // from the "mm" entry.
            SetParameterRange("TM1_Hysteresis", unit, 0, GetUpperOffset(unit));

            ShowCallbackEnded();
            return true;
        }
    }
}
