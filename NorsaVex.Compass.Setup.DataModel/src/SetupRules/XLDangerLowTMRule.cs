/*
 * Enables the danger-low TM value only when the danger-low limit is enabled and its limit value
 * has the sign its low limit type names. Otherwise the TM value is disabled, and when the sign
 * does not match it is also forced to 1. ActivateRule resolves the three inputs, applies the rule
 * once, then subscribes to their value changes; DeactivateRule unsubscribes them.
 */
using System;
using NorsaVex.Compass.Setup.DataModel.SetupRules;

namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
    public class XLDangerLowTMRule : XLBusinessRule
    {
        private CLLookupParameter DL_Enable;
        private CLLookupParameter LimitType_Low;
        private CLParameterBase DL_LimitValue;

        public XLDangerLowTMRule()
            : base()
        {
            ID = "Danger Low TM Rule";
            Description = "Enables/Disables Dual Monitor TM Parameter.";
        }
        public override void ActivateRule()
        {
            if (_IsActive) return;
            base.ActivateRule();
            if (!_IsActive) return;

            DL_Enable = GetLookupParameter("DL_Enable");
            LimitType_Low = GetLookupParameter("LimitType_Low");
            DL_LimitValue = GetParameterBase("DL_LimitValue");

            // Any missing input leaves the rule inactive, so the early return in DeactivateRule
            // keeps these null fields from being used.
            if ((DL_Enable == null) ||
                (LimitType_Low == null) ||
                (DL_LimitValue == null))
            {
                _IsActive = false;
                return;
            }
            // Applied once with a null sender before the handlers are attached.
            ExecuteRule(null, EventArgs.Empty);

            DL_Enable.ValueChanged += new EventHandler(TriggerRule);
            LimitType_Low.ValueChanged += new EventHandler(TriggerRule);
            DL_LimitValue.ValueChanged += new EventHandler(TriggerRule);
        }

        public override void DeactivateRule()
        {
            if (!_IsActive) return;

            DL_Enable.ValueChanged -= new EventHandler(TriggerRule);
            LimitType_Low.ValueChanged -= new EventHandler(TriggerRule);
            DL_LimitValue.ValueChanged -= new EventHandler(TriggerRule);

            base.DeactivateRule();
        }

        public override bool ExecuteRule(object sender, EventArgs args)
        {
            if (!base.ExecuteRule(sender, args)) return false;
            if (DL_Enable == null)
            {
                ShowCallbackTerminated("Parameter 'DL_Enable' missing");
                return false;
            }

            // Example: type "Low" with limit -10 passes, and DL_TMValue is enabled when DL_Enable
            // is true. Type "Low" with limit 4 fails, so DL_TMValue is disabled and set to 1. A
            // limit of 0 passes for both types.
            bool valueRangesOK = ((LimitType_Low.LookupId == "Low") && (DL_LimitValue.D <= 0)) ||
                ((LimitType_Low.LookupId == "High") && (DL_LimitValue.D >= 0));

            SetParameterEnabled("DL_TMValue", (DL_Enable.B && valueRangesOK));
            if (!valueRangesOK)
                GetParameterBase("DL_TMValue").D = 1;

            ShowCallbackEnded();
            return true;
        }
    }
}
