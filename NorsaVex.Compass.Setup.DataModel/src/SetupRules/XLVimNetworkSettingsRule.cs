using System;

/// <summary>
/// Business rules for the XLDefine DataModel.
/// </summary>
namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
	/// <summary>
	/// Business rule for network settings field disabling
    /// </summary>
	public class XLVimNetworkSettingsRule : XLBusinessRule {

        private CLLookupParameter EnableDiscovery;

        public XLVimNetworkSettingsRule() {
            ID = "Vim Network Settings Rule";
            Description = "Enable/Disable Network Settings fields depending on EnableDiscovery.";
        }

        /// <summary>
        /// Activating 
        /// </summary>
		public override void ActivateRule()
		{
			if (_IsActive) return;
			base.ActivateRule();
			if (!_IsActive) {
				return;
			}
			EnableDiscovery = GetLookupParameter("EnableDiscovery");
			// A missing EnableDiscovery leaves the rule inactive without a message, so the fields
			// stay in their stored state.
			if (EnableDiscovery == null) {
				_IsActive = false;
				return;
			}

			// Runs once at activation so the fields match the current EnableDiscovery value.
			ExecuteRule(null, EventArgs.Empty);
            EnableDiscovery.ValueChanged += new EventHandler(TriggerRule);
        }

        /// <summary>
        /// Deactivating Rule
        /// </summary>
        public override void DeactivateRule()
        {
            if (!_IsActive) return;

            if (EnableDiscovery != null)
                EnableDiscovery.ValueChanged -= new EventHandler (TriggerRule);       // remove EnableDiscovery parameter value change event for rule execution

            base.DeactivateRule();
        }

        /// <summary>
        /// Rule callback function for value changes in one parameter
        /// </summary>
        /// <param name="sender">Event sender, calling callback.</param>
        /// <param name="args">empty arguments of the event invokation.</param>
        /// <returns>true on success.</returns>
        public override bool ExecuteRule(Object sender, EventArgs args)
        {
            if (!base.ExecuteRule (sender, args))
                return false;                                                                       // must continue base.Execute is not intend to continue

            // All four network fields, including the update action, are enabled or disabled
            // together from B.
            bool enabled = EnableDiscovery.B;

            SetParameterEnabled("NewIPAddress", enabled);
            SetParameterEnabled("Netmask", enabled);
            SetParameterEnabled("Gateway", enabled);
            SetParameterEnabled("UpdateLanSettings", enabled);

            ShowCallbackEnded();
            return true;
        }
	}
}
