using System;

/// <summary>
/// Business rules for the XLDefine DataModel.
/// </summary>
namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
	/// <summary>
	/// Business rule for NTP settings field disabling
    /// </summary>
	public class XLVimNTPSettingsRule : XLBusinessRule {

        private CLLookupParameter NtpEnable;

        public XLVimNTPSettingsRule() {
            ID = "Vim NTP Settings Rule";
            Description = "Enable/Disable NTP Server fields depending on NTP enable.";
        }

        /// <summary>
        /// Activating 
        /// </summary>
		public override void ActivateRule()
		{
			if (_IsActive) return;												// return when already active
			base.ActivateRule();

			if (!_IsActive) {
				return;															// return when no channel
			}
			NtpEnable = GetLookupParameter("NTPEnable");
			// Unlike the other rules, a missing parameter ends activation without a terminated
			// message.
			if (NtpEnable == null) {
				_IsActive = false;
				return;															// return when not found
			}

			// Runs once at activation so the fields match the stored NTPEnable value before any
			// change.
			ExecuteRule(null, EventArgs.Empty);
            NtpEnable.ValueChanged += new EventHandler(TriggerRule);

        }

        /// <summary>
        /// Deactivating Rule
        /// </summary>
        public override void DeactivateRule()
        {
            if (!_IsActive) return;

            if (NtpEnable != null)
                NtpEnable.ValueChanged -= new EventHandler (TriggerRule);       // remove NTP enable parameter value change event for rule execution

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

            // B is read as the switch state. All three server fields follow it together.
            bool enabled = NtpEnable.B;

            SetParameterEnabled("NTPServer1", enabled);
            SetParameterEnabled("NTPServer2", enabled);
            SetParameterEnabled("NTPServer3", enabled);

            ShowCallbackEnded();
            return true;
        }
	}
}
