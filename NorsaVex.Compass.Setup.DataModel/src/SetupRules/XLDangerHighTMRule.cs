/*
 * Enables the danger-high TM value only when the danger-high limit is enabled and its limit value
 * lies on the side its high limit type names. Otherwise the TM value is disabled, and when the
 * sign does not match it is also forced to 1. Activation resolves the three inputs, applies the
 * rule once and subscribes to their value changes; deactivation removes them.
 */
using System;
using NorsaVex.Compass.Setup.DataModel.SetupRules;

namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
    public class XLDangerHighTMRule : XLBusinessRule
    {
        private CLLookupParameter DH_Enable;
        private CLLookupParameter LimitType_High;
        private CLParameterBase DH_LimitValue;

        public XLDangerHighTMRule()
            : base()
        {
            ID = "Danger High TM Rule";
            Description = "Enables/Disables Dual Monitor TM Parameter.";
        }
        public override void ActivateRule()
        {
            if (_IsActive) return;
            base.ActivateRule();
            if (!_IsActive) return;

            DH_Enable = GetLookupParameter("DH_Enable");
            LimitType_High = GetLookupParameter("LimitType_High");
            DH_LimitValue = GetParameterBase("DH_LimitValue");

            // If any input is absent the rule stays inactive, and DeactivateRule then returns
            // before reaching the null fields.
            if ((DH_Enable == null) ||
                (LimitType_High == null) ||
                (DH_LimitValue == null))
            {
                _IsActive = false;
                return;
            }
            // The first run comes before the subscriptions and passes a null sender.
            ExecuteRule(null, EventArgs.Empty);

            DH_Enable.ValueChanged += new EventHandler(TriggerRule);
            LimitType_High.ValueChanged += new EventHandler(TriggerRule);
            DH_LimitValue.ValueChanged += new EventHandler(TriggerRule);
        }

        public override void DeactivateRule()
        {
            if (!_IsActive) return;

            // Delegate removal matches target and method, so a new delegate removes the handler
            // added in ActivateRule.
            DH_Enable.ValueChanged -= new EventHandler(TriggerRule);
            LimitType_High.ValueChanged -= new EventHandler(TriggerRule);
            DH_LimitValue.ValueChanged -= new EventHandler(TriggerRule);

            base.DeactivateRule();
        }

        public override bool ExecuteRule(object sender, EventArgs args)
        {
            if (!base.ExecuteRule(sender, args)) return false;
            if (DH_Enable == null)
            {
                ShowCallbackTerminated("Parameter 'DH_Enable' missing");
                return false;
            }

            // 0 passes either way; any unknown LookupId fails. Example: type "High" with limit -2
            // fails, so DH_TMValue is disabled and set to 1, even if DH_Enable is true.
            bool valueRangesOK = ((LimitType_High.LookupId == "Low") && (DH_LimitValue.D <= 0)) ||
                ((LimitType_High.LookupId == "High") && (DH_LimitValue.D >= 0));

            SetParameterEnabled("DH_TMValue", (DH_Enable.B && valueRangesOK));
            if (!valueRangesOK)
                GetParameterBase("DH_TMValue").D = 1;

            ShowCallbackEnded();
            return true;
        }
    }
}
