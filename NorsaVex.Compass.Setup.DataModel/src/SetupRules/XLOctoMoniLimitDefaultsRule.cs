using System;

namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
    /// <summary>
    /// Rule to enable or disable the limit parameters according to the channel and limit enables.
    /// </summary>
    public class XLOctoMoniLimitDefaultsRule : XlOctoPhysicalRangeRules
    {
        /// <summary>
        /// No parameters.
        /// </summary>
        public XLOctoMoniLimitDefaultsRule()
        {
            ID = "Octo Monitor Limit Defaults Rule";
            Description = "Enables/disables parameters and enters defaults in disabled monitor limits.";
        }

        /// <summary>
        /// Bind events.
        /// </summary>
        public override void ActivateRule()
        {
            // do nothing if we are already active
            if (_IsActive)
                return;
            // validate finding all params and binding events
            base.ActivateRule();
            if (_IsActive == false)
                return;
            // find the enable params
            foreach (LimitParams lim in OctoLimits)
            {
                CLLookupParameter param = null;
                if (lim.EnableName != null)
                {
                    // The channel enable is searched in the owner's module, while the other
                    // enables come from the rule's own lookup, so it may live outside the block.
                    param = GetLookupParameter(_Owner.Module, lim.EnableName);
                    if (param != null)
                    {
                        // Every enable change re-runs the rule; DeactivateRule removes exactly
                        // these handlers.
                        param.ValueChanged += TriggerRule;
                        lim.EnableParam = param;
                    }
                }
                // danger limits
                if (lim.DangerEnableName != null)
                {
                    param = GetLookupParameter(lim.DangerEnableName);
                    if (param != null)
                    {
                        param.ValueChanged += TriggerRule;
                        lim.DangerEnableParam = param;
                    }
                }
                // find the alert enables
                if (lim.AlertEnableName != null)
                {
                    param = GetLookupParameter(lim.AlertEnableName);
                    if (param != null)
                    {
                        param.ValueChanged += TriggerRule;
                        lim.AlertEnableParam = param;
                    }
                }
                // find the failsafes
                if (lim.FailsafeName != null)
                {
                    param = GetLookupParameter(lim.FailsafeName);
                    // The failsafe is only driven by the rule, not watched, so no handler is
                    // added.
                    if (param != null)
                        lim.FailsafeParam = param;
                }
            }
            // we are all set up trigger ourselves:
            ExecuteRule(null, EventArgs.Empty);
        }

        /// <summary>
        /// Unbind events.
        /// </summary>
        public override void DeactivateRule()
        {
            // do nothing if we are not already active
            if (!_IsActive)
                return;
            // release the enable params
            foreach (LimitParams lim in OctoLimits)
            {
                if (lim.EnableParam != null)
                {
                    lim.EnableParam.ValueChanged -= TriggerRule;
                    lim.EnableParam = null;
                }
                if (lim.DangerEnableParam != null)
                {
                    lim.DangerEnableParam.ValueChanged -= TriggerRule;
                    lim.DangerEnableParam = null;
                }
                // release the alert enables
                if (lim.AlertEnableParam != null)
                {
                    lim.AlertEnableParam.ValueChanged -= TriggerRule;
                    lim.AlertEnableParam = null;
                }
                // release the failsafes
                if (lim.FailsafeParam != null)
                    lim.FailsafeParam = null;
            }
            base.DeactivateRule();
        }

        /// <summary>
        /// Implement basic rule.
        /// </summary>
        public override bool ExecuteRule(object sender, EventArgs args)
        {
            // call base checks first.
            if (base.ExecuteRule(sender, args) == false)
                return false;
            // The unit is not used below, yet a missing unit still stops the enable logic.
            if (MeasurementUnit == null)
                return false;
            // this is a lengthy process
            ShowExecuteCallback(sender);
            // we allow recall as lookups change
            base.ExecuteRule(sender, args);
            // get the target unit string form the MeasurementUnit Lookup parameter
            string targetUnit = MeasurementUnit.LookupId;
            string tUnit = MeasurementUnit.Val;
            // enable or disable the parameters of all our sets:
            foreach (LimitParams lim in OctoLimits)
            {
                // Entries without a channel enable, such as scale and hysteresis, are left as they
                // are.
                if (lim.EnableParam != null)
                {
                    // The channel enable gates everything: a switched-off channel greys out its
                    // enables, limits and failsafe whatever their own values are.
                    bool v = lim.EnableParam.B;
                    if (lim.DangerEnableParam != null)
                    {
                        // The limit enable itself stays editable whenever the channel is on, so
                        // the user can switch it back.
                        lim.DangerEnableParam.IsEnabled = v;
                        if (lim.DangerLimitParam != null)
                            lim.DangerLimitParam.IsEnabled = (v && lim.DangerEnableParam.B);
                        if (lim.FailsafeParam != null)
                            lim.FailsafeParam.IsEnabled = (v && lim.DangerEnableParam.B);
                    }
                    if (lim.AlertEnableParam != null)
                    {
                        lim.AlertEnableParam.IsEnabled = v;
                        if (lim.AlertLimitParam != null)
                            lim.AlertLimitParam.IsEnabled = (v && lim.AlertEnableParam.B);
                    }
                }
            }
            ShowCallbackEnded();
            return true;
        }
    }
}
