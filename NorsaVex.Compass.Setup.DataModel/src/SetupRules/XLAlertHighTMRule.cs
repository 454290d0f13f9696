/*
 * Enables the alert-high TM value only when the alert-high limit is enabled and its limit value
 * lies on the side its high limit type names. Otherwise the TM value is disabled, and when the
 * sign does not match it is also forced to 1. ActivateRule resolves the three inputs, applies the
 * rule once and then subscribes to their value changes; DeactivateRule removes those handlers.
 */
using System;
using NorsaVex.Compass.Setup.DataModel.SetupRules;

namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
    public class XLAlertHighTMRule : XLBusinessRule
    {
        private CLLookupParameter AH_Enable;
        private CLLookupParameter LimitType_High;
        private CLParameterBase AH_LimitValue;

        public XLAlertHighTMRule()
            : base()
        {
            ID = "Alert High TM Rule";
            Description = "Enables/Disables Dual Monitor TM Parameter.";
        }
        public override void ActivateRule()
        {
            if (_IsActive) return;
            base.ActivateRule();
            if (!_IsActive) return;

            AH_Enable = GetLookupParameter("AH_Enable");
            LimitType_High = GetLookupParameter("LimitType_High");
            AH_LimitValue = GetParameterBase("AH_LimitValue");

            // With any input missing the rule stays inactive, so DeactivateRule returns early
            // instead of dereferencing null fields.
            if ((AH_Enable == null) ||
                (LimitType_High == null) ||
                (AH_LimitValue == null))
            {
                _IsActive = false;
                return;
            }
            // Applied before subscribing, so the current settings take effect at activation with a
            // null sender.
            ExecuteRule(null, EventArgs.Empty);

            AH_Enable.ValueChanged += new EventHandler(TriggerRule);
            LimitType_High.ValueChanged += new EventHandler(TriggerRule);
            AH_LimitValue.ValueChanged += new EventHandler(TriggerRule);
        }

        public override void DeactivateRule()
        {
            if (!_IsActive) return;

            AH_Enable.ValueChanged -= new EventHandler(TriggerRule);
            LimitType_High.ValueChanged -= new EventHandler(TriggerRule);
            AH_LimitValue.ValueChanged -= new EventHandler(TriggerRule);

            base.DeactivateRule();
        }

        public override bool ExecuteRule(object sender, EventArgs args)
        {
            if (!base.ExecuteRule(sender, args)) return false;
            if (AH_Enable == null)
            {
                ShowCallbackTerminated("Parameter 'AH_Enable' missing");
                return false;
            }

            // Zero satisfies either type, and any LookupId other than "Low" or "High" fails.
            // Example: type "High" with limit 5 passes; type "Low" with limit 5 fails, so
            // AH_TMValue is disabled and set to 1.
            bool valueRangesOK = ((LimitType_High.LookupId == "Low") && (AH_LimitValue.D <= 0)) ||
                ((LimitType_High.LookupId == "High") && (AH_LimitValue.D >= 0));

            SetParameterEnabled("AH_TMValue", (AH_Enable.B && valueRangesOK));
            if (!valueRangesOK)
                GetParameterBase("AH_TMValue").D = 1;

            ShowCallbackEnded();
            return true;
        }
    }
}
