/*
 * Sets how a channel's Sensitivity, SensitivityUnit, Unit and OK-limit fields are shown, and what
 * they hold, from the chosen SensorType. Activation looks up the parameters and runs the rule
 * once. It then subscribes to SensorType changes. Each run first makes SensitivityUnit,
 * Sensitivity and Unit visible again. It then lets the SensorType LookupId, and for displacement
 * sensors also the SensorType LookupName, pick a SensitivityUnit lookup list, a default
 * sensitivity with its unit, and which OK limits are displayed. Process-style sensors also hand
 * the channel unit to SetProcessChannelUnit.
 */
using System;

/// <summary>
/// Business rules for the XLDefine DataModel.
/// </summary>
namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
	/// <summary>
	/// Sets the SensitivityUnit lookup list depending on the SensorType.
	/// </summary>
	public class XLPropagateVimSensorType : XLChannelUnitRules {

        /// <summary>
        /// The switch in ExecuteRule reads this parameter's LookupId and, for displacement sensors,
        /// also its LookupName.
        /// </summary>
        private CLLookupParameter SensorType;
        private CLLookupParameter SensitivityUnit;
        /// <summary>
        /// Typed as a physical parameter because SetParameterPhysical sets both a unit and a number
        /// on it. The "as" cast in ActivateRule yields null for any other parameter kind, and
        /// activation then stops.
        /// </summary>
        private CLPhysicalParameter Sensitivity;
        /// <summary>
        /// Only used in the process-style branches, where it is passed to SetProcessChannelUnit
        /// together with SensorType.
        /// </summary>
        private CLLookupParameter ChannelUnit;

        public XLPropagateVimSensorType() {
            ID = "Propagate Vim SensorType to SensitivityUnit";
            Description = "Sets the SensitivityUnit LookupList depending on SensorType.";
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
            SensorType  = GetLookupParameter("SensorType");
            SensitivityUnit = GetLookupParameter("SensitivityUnit");
            Sensitivity = GetParameterBase("Sensitivity") as CLPhysicalParameter;
            ChannelUnit = GetLookupParameter("Unit");

            if (SensorType == null || SensitivityUnit == null || Sensitivity == null) {
                ShowActivateTerminated("Mandatory Parameter not accessible");
                _IsActive = false;
                return;                                                         // return when sensorType not found
            }

            // The first run comes before the subscription, so the fields match the current sensor
            // type at once and not only after the next change.
            ExecuteRule(null, EventArgs.Empty);                                 // execute once to set init
            SensorType.ValueChanged += new EventHandler(TriggerRule);           // add SensorType parameter value change event for rule execution
        }

        /// <summary>
        /// Deactivating Rule
        /// </summary>
        public override void DeactivateRule()
        {
            if (!_IsActive) return;

            // A new delegate for the same method on the same instance is equal to the one added in
            // ActivateRule, so this removes that subscription.
            if (SensorType != null) SensorType.ValueChanged -= new EventHandler(TriggerRule);       // remove get SensorType parameter value change event for rule execution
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

            // Restores visibility on every run, so fields that a tacho branch hid come back when
            // the user switches to another sensor type.
            SetParameterDisplayed(SensitivityUnit, true);
            SetParameterDisplayed(Sensitivity, true);
            SetParameterDisplayed("Unit", true);

            // Each case sets the SensitivityUnit list first and the default sensitivity second.
            // For example, "ACSensor" gives the acceleration list with 100.0 mV/g and shows both
            // OK limits.
            switch (SensorType.LookupId) {
                case "ACSensor":
                    SetLookupParameter (SensitivityUnit, "SensitivityUnit Acceleration");
                    SetParameterPhysical(Sensitivity, "mV/g", 100.0);
                    SetParameterDisplayed("OkHigh", true);
                    SetParameterDisplayed("OkLow", true);
                    break;
                case "VS-8HzEQSensor":
                case "VS-15HzEQSensor":
                case "VSnEQSensor":
                    SetLookupParameter(SensitivityUnit, "SensitivityUnit Velocity");
                    SetParameterPhysical(Sensitivity, "mV/mm/s", 100.0);
                    SetParameterDisplayed("OkHigh", true);
                    SetParameterDisplayed("OkLow", true);
                    break;
                case "DisplacementSensor":
                    // LookupName is the name of the lookup list the SensorType value belongs to.
                    // The same "DisplacementSensor" id is handled differently depending on which
                    // list holds it.
                    switch (SensorType.LookupName) {
                        // A displacement sensor under the tacho list is set up like the
                        // "TachoSensor" case below, but it keeps both OK limits visible.
                        case "VimSensorType Tacho":
                            SetParameterDisplayed(SensitivityUnit, false);
                            SetLookupParameter(SensitivityUnit, "SensitivityUnit Tacho", false);
                            SetParameterDisplayed(Sensitivity, false);
                            SetParameterPhysical(Sensitivity, "mV/mV", 1.0, false);
                            SetParameterDisplayed("Unit", false);
                            SetParameterDisplayed("OkHigh", true);
                            SetParameterDisplayed("OkLow", true);
                            break;
                        // Under the plain list the displacement defaults match the fallback
                        // branch. The only difference is that both OK limits are hidden here.
                        case "VimSensorType":
                            SetLookupParameter(SensitivityUnit, "SensitivityUnit Displacement");
                            SetParameterPhysical(Sensitivity, "mV/µm", -8.0);
                            SetParameterDisplayed("OkHigh", false);
                            SetParameterDisplayed("OkLow", false);
                            break;
                        default:
                            SetLookupParameter(SensitivityUnit, "SensitivityUnit Displacement");
                            SetParameterPhysical(Sensitivity, "mV/µm", -8.0);
                            SetParameterDisplayed("OkHigh", true);
                            SetParameterDisplayed("OkLow", true);
                            break;
                    }
                    break;
                // Hides SensitivityUnit, Sensitivity and Unit and fixes the sensitivity at 1.0
                // mV/mV. Both OK limits are hidden as well.
                case "TachoSensor":
                    SetParameterDisplayed(SensitivityUnit, false);
                    SetLookupParameter(SensitivityUnit, "SensitivityUnit Tacho", false);
                    SetParameterDisplayed(Sensitivity, false);
                    SetParameterPhysical(Sensitivity, "mV/mV", 1.0, false);
                    SetParameterDisplayed("Unit", false);
                    SetParameterDisplayed("OkHigh", false);
                    SetParameterDisplayed("OkLow", false);
                    break;
                // Same as "TachoSensor", except that OkHigh stays visible while OkLow is hidden.
                case "TachoDisplacementSensor":
                    SetParameterDisplayed(SensitivityUnit, false);
                    SetLookupParameter(SensitivityUnit, "SensitivityUnit Tacho", false);
                    SetParameterDisplayed(Sensitivity, false);
                    SetParameterPhysical(Sensitivity, "mV/mV", 1.0, false);
                    SetParameterDisplayed("Unit", false);
                    SetParameterDisplayed("OkHigh", true);
                    SetParameterDisplayed("OkLow", false);
                    break;
                // The five process-style cases follow one pattern: the process mV list, an
                // "mV/Unit" sensitivity, and the channel unit from SetProcessChannelUnit. They
                // differ only in the default sensitivity: 200, 500, 5000, 100 and 200.
                case "ProcessSensor":
                    SetLookupParameter(SensitivityUnit, "SensitivityUnit Process mV", false);
                    SetParameterPhysical(Sensitivity, "mV/Unit", 200.0);
                    SetProcessChannelUnit (SensorType, ChannelUnit);
                    SetParameterDisplayed("OkHigh", true);
                    SetParameterDisplayed("OkLow", true);
                    break;
                case "AirGapSensor":
                    SetLookupParameter(SensitivityUnit, "SensitivityUnit Process mV", false);
                    SetParameterPhysical(Sensitivity, "mV/Unit", 500.0);
                    SetProcessChannelUnit(SensorType, ChannelUnit);
                    SetParameterDisplayed("OkHigh", true);
                    SetParameterDisplayed("OkLow", true);
                    break;
                case "MagneticFlux":
                    SetLookupParameter(SensitivityUnit, "SensitivityUnit Process mV", false);
                    SetParameterPhysical(Sensitivity, "mV/Unit", 5000.0);
                    SetProcessChannelUnit(SensorType, ChannelUnit);
                    SetParameterDisplayed("OkHigh", true);
                    SetParameterDisplayed("OkLow", true);
                    break;
                case "RotorTemp":
                    SetLookupParameter(SensitivityUnit, "SensitivityUnit Process mV", false);
                    SetParameterPhysical(Sensitivity, "mV/Unit", 100.0);
                    SetProcessChannelUnit(SensorType, ChannelUnit);
                    SetParameterDisplayed("OkHigh", true);
                    SetParameterDisplayed("OkLow", true);
                    break;
                case "RunnerGap":
                    SetLookupParameter(SensitivityUnit, "SensitivityUnit Process mV", false);
                    SetParameterPhysical(Sensitivity, "mV/Unit", 200.0);
                    SetProcessChannelUnit(SensorType, ChannelUnit);
                    SetParameterDisplayed("OkHigh", true);
                    SetParameterDisplayed("OkLow", true);
                    break;
                // For an unknown id, only the visibility reset at the top of the method takes
                // effect, and the rule still ends successfully.
                default:
                    break;
            }

            ShowCallbackEnded();
            return true;
        }
	}
}
