using System;

/// <summary>
/// Business rules for the XLDefine DataModel.
/// </summary>
namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{

	/// <summary>
	/// Sets the ChannelUnit lookup list depending on the ChannelTask and the SensitivityUnit.
	/// </summary>
	public class XLPropagateVimSensitivityUnit : XLChannelUnitRules {

        private CLLookupParameter ChannelTask;
        private CLLookupParameter SensorType;
        private CLLookupParameter SensitivityUnit;
        private CLParameterBase Sensitivity;
        private CLLookupParameter ChannelUnit;

        public XLPropagateVimSensitivityUnit() {
            ID = "Propagate Vim SensitivityUnit to ChannelUnit";
            Description = "Sets the ChannelUnit LookupList depending on ChannelTask and SensitivityUnit.";
        }

        /// <summary>
        /// Activating 
        /// </summary>
        public override void ActivateRule()
        {

            if (_IsActive) return;                                              // return when already active
            base.ActivateRule();

            if (!_IsActive) {
                return;                                                         // return when no channel
            }
            ChannelTask = GetLookupParameter("ChannelTask");
            SensorType = GetLookupParameter("SensorType");
            SensitivityUnit = GetLookupParameter("SensitivityUnit");
            Sensitivity = GetParameterBase("Sensitivity");
            ChannelUnit = GetLookupParameter("Unit");

            // SensorType is not required, so it may be null when the "mV/Unit" branch runs.
            if (ChannelTask == null || SensitivityUnit == null || Sensitivity == null || ChannelUnit == null) {
                ShowActivateTerminated("Mandatory Parameter not accessible");
                _IsActive = false;
                return;                                                         // return when channelTask not found
            }

            ExecuteRule(null, EventArgs.Empty);                                 // execute once to set init
            SensitivityUnit.ValueChanged += new EventHandler(TriggerRule);       // add SensitivityUnit parameter value change event for rule execution
            ChannelTask.ValueChanged += new EventHandler(TriggerRule);           // add get ChannelTask parameter value change event for rule execution
        }

        /// <summary>
        /// Deactivating Rule
        /// </summary>
        public override void DeactivateRule()
        {
            if (!_IsActive) return;

            if (SensitivityUnit != null) SensitivityUnit.ValueChanged -= new EventHandler(TriggerRule);                // remove SensitivityUnit parameter value change event for rule execution
            if (ChannelTask != null) ChannelTask.ValueChanged -= new EventHandler(TriggerRule);                // remove get ChannelTask parameter value change event for rule execution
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

            // The sensitivity parameter always takes the text of the selected sensitivity unit
            // before the channel unit list is chosen.
            SetParameterUnit(Sensitivity, SensitivityUnit.Val);

            switch (SensitivityUnit.LookupId) {
                case "mV/g":
                case "mV/m/s2":
                    SetLookupParameter(ChannelUnit, "ChannelUnit Acc");
                    break;
                case "mV/mm/s":
                case "mV/in/s":
                    SetLookupParameter(ChannelUnit, "ChannelUnit Vel");
                    break;
                case "mV/mm":
                case "mV/um":
                case "mV/mil":
                case "mV/in":
                    // For displacement the unit list also depends on the task. Only AxialPosition
                    // gets the larger unit list, and every other task falls back to the small one.
                    switch (ChannelTask.LookupId) {
                        case "AxialPosition":
                            SetLookupParameter(ChannelUnit, "ChannelUnit Displ");
                            break;
                        case "Single_Shaft":
                        default:
                            SetLookupParameter(ChannelUnit, "ChannelUnit Displ small");
                            break;
                    }
                    break;
                case "mV/Unit":
                    SetProcessChannelUnit (SensorType, ChannelUnit);
                    break;
                case "mV/mV":
                    // "mV/mV" forces the unit to "V" and makes it read-only.
                    SetLookupParameter(ChannelUnit, "ChannelUnit Tacho", "V", false);
                    break;
                default:
                    // For an unknown sensitivity unit the current list is kept, and the channel
                    // unit is made editable again.
                    SetParameterEnabled(ChannelUnit, true);
                    break;
            }

            ShowCallbackEnded();
            return true;
        }
	}
}
