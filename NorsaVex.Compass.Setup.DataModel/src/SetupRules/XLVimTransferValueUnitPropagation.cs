using System;

/// <summary>
/// Business rules for the XLDefine DataModel.
/// </summary>
namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
	/// <summary>
	/// Channel unit propagation to transfer values.
	/// </summary>
	public class XLVimTransferValueUnitPropagation : XLBusinessRule {

		protected CLLookupParameter Unit;

        public XLVimTransferValueUnitPropagation() {
            ID = "Vim TransferValue Unit Propagation";
            Description = "Copies Channel Unit to Transfer Function parameters.";
        }

        /// <summary>
        /// Activating Rule
        /// </summary>
        public override void ActivateRule()
		{
			if (_IsActive) return;												// return when already active
			base.ActivateRule();

			if (!_IsActive) {
				return;															// return when no channel
			}
			Unit = GetLookupParameter("Unit");
			if (Unit == null) {
				ShowActivateTerminated("Mandatory Parameter not accessible");
				_IsActive = false;
				return;															// return when unit parameter not found
			}

			ExecuteRule(null, EventArgs.Empty);
            Unit.ValueChanged += new EventHandler (TriggerRule);
        }

        /// <summary>
        /// Deactivating Rule
        /// </summary>
        public override void DeactivateRule()
        {
            if (!_IsActive) return;

            // Unlike the other rules, this one calls the base deactivation before the handler is
            // removed.
            base.DeactivateRule();
            if (Unit != null)
                Unit.ValueChanged -= new EventHandler (TriggerRule);       // remove unit parameter value change event for rule execution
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

            string unit = Unit.Val;

            // Only the output points get the channel unit. The input points keep their own unit.
            SetParameterUnit("Transfer_Output1", unit);
            SetParameterUnit("Transfer_Output2", unit);

            return true;
        }
	}
}
