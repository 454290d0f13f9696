using System;

/// <summary>
/// Business rules for the XLDefine DataModel.
/// </summary>
namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
	/// <summary>
	/// Copy the actual channel unit into the measurement unit.
	/// </summary>
	public class XLVimCopyChannelUnitRule : XLBusinessRule {

        protected CLLookupParameter ChannelUnit;
        protected CLLookupParameter MeasurementUnit;

        public XLVimCopyChannelUnitRule() {
            ID = "Copy Vim ChannelUnit to MeasurementUnit";
            Description = "Copies the channel unit to the measurement unit (which is read-only).";
        }

        /// <summary>
        /// Activating Rule
        /// </summary>
        public override void ActivateRule()
        {
            if (_IsActive) return;                                              // return when already active
            base.ActivateRule();

            if (!_IsActive) {
                return;                                                         // return when no channel
            }
            // The channel unit is looked up on the owner's owner, which is the element above the
            // measurement. The measurement's own "Unit" is the target.
            ChannelUnit = GetLookupParameter(_Owner.Owner as CLElementBase, "Unit");
            MeasurementUnit = GetLookupParameter("Unit");
            if (ChannelUnit == null || MeasurementUnit == null) {
                ShowActivateTerminated("Mandatory Parameter not accessible");
                _IsActive = false;
                return;                                                         // return when unit parameters not found
            }

            ExecuteRule(null, EventArgs.Empty);
            ChannelUnit.ValueChanged += new EventHandler (TriggerRule);
        }

        /// <summary>
        /// Deactivating Rule
        /// </summary>
        public override void DeactivateRule()
        {
            if (!_IsActive) return;

            // Not null-checked, which relies on activation having left the rule inactive when
            // ChannelUnit was missing.
            ChannelUnit.ValueChanged -= new EventHandler(TriggerRule);       // reset ChannelUnit parameter value change event for rule execution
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

            // The measurement unit is overwritten on every channel unit change, so edits to it do
            // not last. The description says it is read-only.
            MeasurementUnit.Val = ChannelUnit.Val;

            ShowCallbackEnded();
            return true;
        }

	}
}
