/*
 * Sets the unit and a symmetric range on the UpperScale and LowerScale display parameters of a
 * measurement. The range is applied once at activation and again on each change the base class
 * lets through.
 */
using System;
using NorsaVex.Compass.Setup.DataModel.SetupRules;

namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
    public class XLBipDisplayRangeRule : XLPhysicalRangeRules
    {

        public XLBipDisplayRangeRule() : base()
        {
            ID = "Bipolar Display Range Unit Propagation";
            Description = "Sets Unit and Value Range in Symmetric Display Range Parameters.";
        }

        public override void ActivateRule()
        {
            if (_IsActive) return;
            base.ActivateRule();
            if (!_IsActive) return;

            // Uses a null sender, so the base check for an unchanged Visible flag does not apply.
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

            // set ranges...
            string unit = MeasurementUnit.Val;
            // Both parameters get the same span. For "mm" on a visible, used measurement that is
            // -10000..10000, while hidden or unlisted units get -100000..100000.
            double upperScale = GetUpperScale(unit);
            double lowerScale = GetLowerScale(unit);

            SetParameterRange("UpperScale", unit, lowerScale, upperScale);
            SetParameterRange("LowerScale", unit, lowerScale, upperScale);

            ShowCallbackEnded();
            return true;
        }
    }
}
