/*
 * Sets the unit and a range starting at 0 on the UpperScale and LowerScale display parameters,
 * using only the upper scale from the base class's table.
 */
using System;
using NorsaVex.Compass.Setup.DataModel.SetupRules;

namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
    public class XLPosDisplayRangeRule : XLPhysicalRangeRules
    {

        public XLPosDisplayRangeRule() : base()
        {
            ID = "Positive Display Range Unit Propagation";
            Description = "Sets Unit and Value Range in Positive Display Range Parameters.";
        }

        public override void ActivateRule()
        {
            if (_IsActive) return;
            base.ActivateRule();
            if (!_IsActive) return;

            // Applies once at activation with a null sender, after the base has subscribed the
            // triggers.
            ExecuteRule (null, EventArgs.Empty);
        }

        public override void DeactivateRule()
        {
            if (!_IsActive) return;
            base.DeactivateRule();
        }

        public override bool ExecuteRule(object sender, EventArgs args)
        {
            // call base rule  and test if meas visible changed
            if (!base.ExecuteRule(sender, args)) return false;

            string unit = MeasurementUnit.Val;
            double upperScale = GetUpperScale(unit);
            // The table's lower scale is ignored, so "°C" gives 0..1727 rather than -273..1727,
            // and "K" gives 0..2000.
            SetParameterRange("UpperScale", unit, 0, upperScale);
            SetParameterRange("LowerScale", unit, 0, upperScale);

            ShowCallbackEnded();
            return true;
        }
    }
}
