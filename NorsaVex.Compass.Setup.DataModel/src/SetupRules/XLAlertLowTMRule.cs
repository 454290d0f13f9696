/*
 * Enables the alert-low TM value only when the alert-low limit is enabled and its limit value has
 * the sign its low limit type names. Otherwise the TM value is disabled, and when the sign does
 * not match it is also forced to 1. Activation resolves the three inputs, applies the rule once
 * and subscribes to their value changes; deactivation removes the handlers.
 */
using System;
using NorsaVex.Compass.Setup.DataModel.SetupRules;

namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
    public class XLAlertLowTMRule : XLBusinessRule
    {
        private CLLookupParameter AL_Enable;
        private CLLookupParameter LimitType_Low;
        private CLParameterBase AL_LimitValue;

        public XLAlertLowTMRule()
            : base()
        {
            ID = "Alert Low TM Rule";
            Description = "Enables/Disables Dual Monitor TM Parameter.";
        }
        public override void ActivateRule()
        {
            if (_IsActive) return;
            base.ActivateRule();
            if (!_IsActive) return;

            AL_Enable = GetLookupParameter("AL_Enable");
            LimitType_Low = GetLookupParameter("LimitType_Low");
            AL_LimitValue = GetParameterBase("AL_LimitValue");

            // A missing input leaves _IsActive false, so the early return in DeactivateRule keeps
            // it from touching these null fields.
            if ((AL_Enable == null) ||
                (LimitType_Low == null) ||
                (AL_LimitValue == null))
            {
                _IsActive = false;
                return;
            }
            // Runs once with a null sender before any handler is attached, so the initial state is
            // set at activation.
            ExecuteRule(null, EventArgs.Empty);

            AL_Enable.ValueChanged += new EventHandler(TriggerRule);
            LimitType_Low.ValueChanged += new EventHandler(TriggerRule);
            AL_LimitValue.ValueChanged += new EventHandler(TriggerRule);
        }

        public override void DeactivateRule()
        {
            if (!_IsActive) return;

            AL_Enable.ValueChanged -= new EventHandler(TriggerRule);
            LimitType_Low.ValueChanged -= new EventHandler(TriggerRule);
            AL_LimitValue.ValueChanged -= new EventHandler(TriggerRule);

            base.DeactivateRule();
        }

        public override bool ExecuteRule(object sender, EventArgs args)
        {
            if (!base.ExecuteRule(sender, args)) return false;
            if (AL_Enable == null)
            {
                ShowCallbackTerminated("Parameter 'AL_Enable' missing");
                return false;
            }

            // A value of 0 passes for both types. Example: type "Low" with limit -3 passes; type
            // "High" with limit -3 fails, so AL_TMValue is disabled and set to 1.
            bool valueRangesOK = ((LimitType_Low.LookupId == "Low") && (AL_LimitValue.D <= 0)) ||
                ((LimitType_Low.LookupId == "High") && (AL_LimitValue.D >= 0));

            SetParameterEnabled("AL_TMValue", (AL_Enable.B && valueRangesOK));
            if (!valueRangesOK)
                GetParameterBase("AL_TMValue").D = 1;

            ShowCallbackEnded();
            return true;
        }
    }
}
