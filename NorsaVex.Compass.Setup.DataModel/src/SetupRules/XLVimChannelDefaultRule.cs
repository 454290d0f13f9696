/*
 * Applies a set of channel defaults whenever the ChannelTask of a channel changes. Activation
 * needs five channel parameters, runs the rule once and subscribes to three of them. ExecuteRule
 * proceeds only on the initial call or on a ChannelTask change. A run first switches the channel's
 * five primary measurements visible or hidden for the task. It then looks up the task's entry in a
 * shared static table and writes the sensor type list, sensor type, OK limits, offset and the
 * visibility of the transfer and angle fields. A "ProcessInput" task additionally gets fixed
 * transfer-function points.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
    /// <summary>
    /// Sets Channel defaults when ChannelTask changes.
    /// </summary>
    public class XLVimChannelDefaultRule : XLChannelUnitRules {

        /// <summary>
        /// Used as both the switch key and the only event sender that ExecuteRule accepts.
        /// </summary>
        private CLLookupParameter ChannelTask;
        private CLLookupParameter SensorType;
        private CLLookupParameter SensitivityUnit;
        private CLPhysicalParameter Sensitivity;
        /// <summary>
        /// Read in SetChannelDefaults to derive the MeasuringRange unit.
        /// </summary>
        private CLLookupParameter ChannelUnit;

        /// <summary>
        /// Initialize 
        /// </summary>
        public XLVimChannelDefaultRule()
        {
            ID = "Set VimChannel Defaults";
            Description = "Set Channel defaults when the ChannelTask is changing.";
        }

        /// <summary>
        /// Activating Rule
        /// </summary>
        public override void ActivateRule() {

            if (_IsActive) return;                                                  // return when already active
            base.ActivateRule();
            if (!_IsActive) return;                                                 // return when no channel

            ChannelTask = GetLookupParameter("ChannelTask");
            SensorType = GetLookupParameter("SensorType");
            SensitivityUnit = GetLookupParameter("SensitivityUnit");
            Sensitivity = GetParameterBase("Sensitivity") as CLPhysicalParameter;
            ChannelUnit = GetLookupParameter("Unit");

            // All five parameters are required here, because SetChannelDefaults uses SensorType
            // and ChannelUnit directly.
            if (ChannelTask == null || SensorType == null || SensitivityUnit == null || Sensitivity == null || ChannelUnit == null) {
                ShowActivateTerminated("Mandatory Parameter not accessible");
                _IsActive = false;
                return;                                                             // return when channeltask not found
            }

            // Runs before any subscription, with a null sender, so the sender check in ExecuteRule
            // lets this first run through.
            ExecuteRule(null, EventArgs.Empty);                                     // execute once to set init
            ChannelTask.ValueChanged += new EventHandler(TriggerRule);              // add ChannelTask parameter value change event for rule execution
            SensorType.ValueChanged += new EventHandler(TriggerRule);               // add SensorType parameter value change event for rule execution
            // SensorType and SensitivityUnit changes also reach ExecuteRule, but the sender check
            // there makes those runs stop without changing anything.
            SensitivityUnit.ValueChanged += new EventHandler(TriggerRule);          // add SensitivityUnit parameter value changeevent for rule execution
        }

        /// <summary>
        /// Deactivating Rule
        /// </summary>
        public override void DeactivateRule() {

            if (!_IsActive) return;

            // Each removal uses a new delegate for TriggerRule on this instance, which compares
            // equal to the delegate added in ActivateRule.
            if (ChannelTask != null) ChannelTask.ValueChanged -= new EventHandler(TriggerRule);     // remove ChannelTask parameter value change event for rule execution
            if (SensorType != null) SensorType.ValueChanged -= new EventHandler(TriggerRule);       // remove SensorType parameter value change event for rule execution
            if (SensitivityUnit != null) SensitivityUnit.ValueChanged -= new EventHandler(TriggerRule); // remove sensitivity unit parameter value change event for rule execution
            base.DeactivateRule();
        }
        
        #region ChannelDefaults

        /// <summary>
        /// One row of the defaults table. Its fields are public and are only set by the
        /// constructor. SetChannelDefaults reads SensorTypeList, SensorType, SensorTypeEnabled,
        /// OkHigh, OkLow, Offset, OffsetDisplayed, AngleEnabled and ProcessEnabled.
        /// </summary>
        protected class ChannelDefault {

            public ChannelDefault(
                string sensorTypeList,
                string sensorType,
                bool sensorTypeEnabled,

                double okHigh,
                bool okHighDisplayed,
                double okLow,
                bool okLowDisplayed,
                double offset,
                bool offsetDisplayed,

                bool angleEnabled,
                bool processEnabled
            ) {
                this.SensorTypeList = sensorTypeList;
                this.SensorType = sensorType;
                this.SensorTypeEnabled = sensorTypeEnabled;
                this.OkHigh = okHigh;
                this.OkHighDisplayed = okHighDisplayed;
                this.OkLow = okLow;
                this.OkLowDisplayed = okLowDisplayed;
                this.Offset = offset;
                this.OffsetDisplayed = offsetDisplayed;
                this.AngleEnabled = angleEnabled;
                this.ProcessEnabled = processEnabled;
            }

            /// <summary>
            /// Name of the lookup list passed to SetLookupParameter along with the SensorType id.
            /// The sensor-type rule reads it back as LookupName to tell tacho displacement sensors
            /// apart.
            /// </summary>
            public string SensorTypeList;
            public string SensorType;
            public bool SensorTypeEnabled;

            public double OkHigh;
            public bool OkHighDisplayed;
            public double OkLow;
            public bool OkLowDisplayed;

            /// <summary>
            /// Offset is written together with OffsetDisplayed through the private
            /// SetParameterDouble overload, so the value is set even when the field is hidden.
            /// </summary>
            public double Offset;
            public bool OffsetDisplayed;

            /// <summary>
            /// AngleEnabled controls whether SensorAngle is shown. ProcessEnabled controls the
            /// transfer title, the two caption fields and the four transfer points.
            /// </summary>
            public bool AngleEnabled;
            public bool ProcessEnabled;
        }

        /// <summary>
        /// Static, so all rule instances share this table. It is keyed by ChannelTask LookupId. For
        /// example, "Single_Case" selects the "VimSensorType Acc-Vel" list with "ACSensor" enabled,
        /// OkHigh -0.5 and OkLow -24.0, and an offset of 0.0 that is hidden.
        /// </summary>
        protected static Hashtable ChannelDefaults = new Hashtable
        {
            {"AxialPosition",
             new ChannelDefault (
                "VimSensorType Displacement",
                "DisplacementSensor", false,
                -2.0, true,
                -20.0, true,
                -10.0, true,
                false, false) },
            {"ProcessInput",
             new ChannelDefault (
                "VimSensorType Process",
                "ProcessSensor", true,
                10.5, true,
                1.5, true,
                00.0, true,
                true, true) },
            {"TachoInput",
             new ChannelDefault (
                "VimSensorType Tacho",
                "TachoSensor", true,
                02.0, true,
                -22.0, true,
                00.0, true,
                true, false) },
            {"Single_Shaft",
             new ChannelDefault (
                "VimSensorType Displacement",
                "DisplacementSensor", false,
                -2.0, true,
                -20.0, true,
                -10.0, true,
                true, false) },
            {"Single_Case",
             new ChannelDefault (
                "VimSensorType Acc-Vel",
                "ACSensor", true,
                -0.5, true,
                -24.0, true,
                00.0, false,
                true, false) },
            {"EmptyChannel",
             new ChannelDefault (
                "VimSensorType",
                "DisplacementSensor", false,
                -0.5, false,
                 -22.5, false,
                00.0, false,
                false, false) },
        };

        #endregion

        /// <summary>
        /// Rule callback function for value changes in one parameter
        /// </summary>
        /// <param name="sender">Event sender, calling callback.</param>
        /// <param name="args">empty arguments of the event invokation.</param>
        /// <returns>true on success.</returns>
        public override bool ExecuteRule(Object sender, EventArgs args) {

            if (!base.ExecuteRule(sender, args))
                return false;                                                                       // must continue base.Execute is not intend to continue

            // A null sender means the activation run. Any other non-null sender ends the run here
            // and returns false, so only ChannelTask changes apply defaults.
            if (sender != null && sender != ChannelTask) {
                ShowCallbackTerminated("No ChannelTask change");
                return false;                                                                       // Terminate silently when another parameter change is announced
            }

            // Visibility is set before the defaults and uses the owning channel, not the cached
            // parameters. A cast that yields a null channel makes the call return without doing
            // anything.
            SetMeasurementVisibility (_Owner as CLChannel);

            // Every case reaches FindChannelDefaults with a key that exists in the table. An
            // unknown task returns false before any defaults are written.
            switch (ChannelTask.LookupId) {
                case "AxialPosition":
                    SetChannelDefaults(FindChannelDefaults("AxialPosition"));
                    break;
                case "ProcessInput":
                    SetChannelDefaults(FindChannelDefaults("ProcessInput"));
                    // Two transfer points: input 2.0 maps to output 10.0 and input 10.0 maps to
                    // output 50.0. They are set after the defaults, which make these fields
                    // visible for "ProcessInput".
                    SetParameterDouble("Transfer_Input1", 2.0);
                    SetParameterDouble("Transfer_Output1", 10.0);
                    SetParameterDouble("Transfer_Input2", 10.0);
                    SetParameterDouble("Transfer_Output2", 50.0);
                    break;
                case "TachoInput":
                    SetChannelDefaults(FindChannelDefaults("TachoInput"));
                    break;
                case "Single_Shaft":
                    SetChannelDefaults(FindChannelDefaults("Single_Shaft"));
                    break;
                case "Single_Case":
                    SetChannelDefaults(FindChannelDefaults("Single_Case"));
                    break;
                // An empty task id is treated like "EmptyChannel", both here and in
                // SetMeasurementVisibility.
                case "":
                case "EmptyChannel":
                    SetChannelDefaults(FindChannelDefaults("EmptyChannel"));
                    break;
                default:
                    ShowCallbackTerminated("Could not recognize ChannelTask " + ChannelTask.LookupId);
                    return false;
            }

            ShowCallbackEnded();
            return true;
        }

        /// <summary>
        /// Returns null, and reports the missing key, when the id is not in the table.
        /// SetChannelDefaults then does nothing.
        /// </summary>
        protected ChannelDefault FindChannelDefaults (string id) {
            if (ChannelDefaults.ContainsKey (id)) {
                ShowProgress(": Found ChannelDefault for " + id);
                return (ChannelDefault) ChannelDefaults[id];
            }
            ShowProgress(": Couldn't find ChannelDefault for " + id);
            return null;
        }

        /// <summary>
        /// A null row leaves every parameter unchanged.
        /// </summary>
        protected void SetChannelDefaults (ChannelDefault def) {
            if (def == null)
                return;

            // Sets the list and the value in one call, then whether the user can change the sensor
            // type. For "AxialPosition", the list is "VimSensorType Displacement" with
            // "DisplacementSensor", which is locked.
            SetLookupParameter(SensorType, def.SensorTypeList, def.SensorType);
            SetParameterEnabled(SensorType, def.SensorTypeEnabled);
            // A channel unit of "mV" gives the measuring range the unit "V". Any other channel
            // unit, such as "g", is copied as it is.
            SetParameterUnit ("MeasuringRange", (ChannelUnit.Val != "mV") ? ChannelUnit.Val : "V");
            SetParameterDouble("OkHigh", def.OkHigh);
            SetParameterDouble("OkLow", def.OkLow);
            SetParameterDouble("Offset", def.Offset, def.OffsetDisplayed);
            // With ProcessEnabled false, all seven transfer-related fields are hidden, though
            // their values stay as they were.
            SetParameterDisplayed("TransferTitle", def.ProcessEnabled);
            SetParameterDisplayed("InputCaption", def.ProcessEnabled);
            SetParameterDisplayed("OutputCaption", def.ProcessEnabled);
            SetParameterDisplayed("Transfer_Input1", def.ProcessEnabled);
            SetParameterDisplayed("Transfer_Output1", def.ProcessEnabled);
            SetParameterDisplayed("Transfer_Input2", def.ProcessEnabled);
            SetParameterDisplayed("Transfer_Output2", def.ProcessEnabled);
            SetParameterDisplayed("SensorAngle", def.AngleEnabled);
        }

        /// <summary>
        /// Writes the value and then the visibility. The visibility uses the name for the shown or
        /// hidden flag that the row passes in.
        /// </summary>
        private void SetParameterDouble (string name, double val, bool enabled) {
            SetParameterDouble(name, val);
            SetParameterDisplayed(name, enabled);
        }

        /// <summary>
        /// Static and public, so it can be called with any channel. It returns without changes when
        /// the channel is null or has no ChannelTask lookup parameter. The element indexes 0 to 4
        /// are fixed positions in the channel's ElementList.
        /// </summary>
        public static void SetMeasurementVisibility (CLChannel channel) {

            // The null-conditional call gives null for a null channel. The "as" cast gives null
            // for a parameter that is not a lookup parameter.
            var par = channel?.ParameterList["ChannelTask"] as CLLookupParameter;
            if (par == null)
                return;

            // For example, "Single_Case" shows only element 1. "TachoInput" shows elements 2, 3
            // and 4, but keeps element 3 out of the hierarchy view.
            switch (par.LookupId) {
                case "AxialPosition":
                case "ProcessInput":
                    // Passing null for the fourth argument is the same as leaving it out: the
                    // hierarchy flag then follows the result flag, here true.
                    SetMeasurementVibility(channel, 0, true, null);   // VDC
                    SetMeasurementVibility(channel, 1, false);        // ADirect
                    SetMeasurementVibility(channel, 2, false);        // ADemod
                    SetMeasurementVibility(channel, 3, false);        // VDemod
                    SetMeasurementVibility(channel, 4, true);         // DC
                    break;
                case "TachoInput":
                    SetMeasurementVibility(channel, 0, false);        // VDC
                    SetMeasurementVibility(channel, 1, false);        // ADirect
                    SetMeasurementVibility(channel, 2, true);         // ADemod
                    SetMeasurementVibility(channel, 3, true, false);  // VDemod
                    SetMeasurementVibility(channel, 4, true);         // DC
                    break;
                case "Single_Shaft":
                    SetMeasurementVibility(channel, 0, false);        // VDC
                    SetMeasurementVibility(channel, 1, true);         // ADirect
                    SetMeasurementVibility(channel, 2, false);        // ADemod
                    SetMeasurementVibility(channel, 3, false);        // VDemod
                    SetMeasurementVibility(channel, 4, true);         // DC
                    break;
                case "Single_Case":
                    SetMeasurementVibility(channel, 0, false);        // VDC
                    SetMeasurementVibility(channel, 1, true);         // ADirect
                    SetMeasurementVibility(channel, 2, false);        // ADemod
                    SetMeasurementVibility(channel, 3, false);        // VDemod
                    SetMeasurementVibility(channel, 4, false);        // DC
                    break;
                case "":
                case "EmptyChannel":
                    SetMeasurementVibility(channel, 0, false);        // VDC
                    SetMeasurementVibility(channel, 1, false);        // ADirect
                    SetMeasurementVibility(channel, 2, false);        // ADemod
                    SetMeasurementVibility(channel, 3, false);        // VDemod
                    SetMeasurementVibility(channel, 4, false);        // DC
                    break;
                // For an unknown task the measurement flags keep their previous values.
                default:
                    break;
            }
        }

        /// <summary>
        /// Sets the result visibility from the third argument. The hierarchy visibility takes the
        /// fourth argument when one is given and otherwise copies the third. Elements that are not
        /// primary measurements are skipped.
        /// </summary>
        protected static void SetMeasurementVibility (CLChannel channel, int idx, bool res, bool? hier=null) {
            CLPrimaryMeasurement pm = channel?.ElementList[idx] as CLPrimaryMeasurement;
            if (pm != null) {
                pm.ResVisible = res;
                // For example, (channel, 3, true, false) gives a result that is visible but hidden
                // in the hierarchy, while (channel, 1, false) hides both.
                pm.HierVisible = hier ?? res;
            }
        }
    }
}
