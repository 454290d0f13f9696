using System;

namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
    /// <summary>
    /// Business rules to enable OK Limits depending on the sensor type.
    /// </summary>
    public class XLOkLimitRule : XLBusinessRule
    {
        /// <summary>
        /// Required Lookup Param.
        /// </summary>
        private CLLookupParameter SensorType;

        /// <summary>
        /// ctor.
        /// </summary>
        public XLOkLimitRule()
        {
            ID = "OkLimit Rule AMA-642";
            Description = "Controls OK Limit Parameters in AMA 641 Sensor Block.";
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
            // get the sensor type
            SensorType = GetLookupParameter("SensorType");
            // Without a sensor type the rule stays inactive, so DeactivateRule does nothing and no
            // handler is bound.
            if (SensorType == null)
            {
                _IsActive = false;
                return;
            }
            // we are all set up trigger ourselves:
            ExecuteRule(null, EventArgs.Empty);
            // and bind to the sensor type changes
            SensorType.ValueChanged += TriggerRule;
        }

        /// <summary>
        /// Unbind events.
        /// </summary>
        public override void DeactivateRule()
        {
            // do nothing if we are not already active
            if (!_IsActive)
                return;
            // unbind sensor type change event
            if (SensorType != null)
                SensorType.ValueChanged -= TriggerRule;
            base.DeactivateRule();
        }

        /// <summary>
        /// Execute the rule.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="args">Event arguments.</param>
        /// <returns>True if successful; false else</returns>
        public override bool ExecuteRule(object sender, EventArgs args)
        {
            // call base checks first.
            if (base.ExecuteRule(sender, args) == false)
                return false;
            // make sure we have a sensor type
            if (SensorType == null)
            {
                // Reached only if ExecuteRule is called while SensorType is unset; the progress
                // display is closed here with a reason.
                ShowCallbackTerminated("Parameter 'SensorType' missing");
                return false;
            }
            ShowProgress(String.Format("Loading OkLimits for {0}.", SensorType.LookupId));
            // Unknown sensor types match no case and leave all three parameters as they were.
            switch (SensorType.LookupId)
            {
                case "ACSensor":
                    SetParameterEnabled("OkHigh", false);
                    SetParameterEnabled("OkLow", false);
                    SetParameterEnabled("ACSignalRange", true);
                    break;
                case "VS-8HzEQSensor":
                case "VS-15HzEQSensor":
                case "VSnEQSensor":
                    SetParameterEnabled("OkHigh", false);
                    SetParameterEnabled("OkLow", false);
                    SetParameterEnabled("ACSignalRange", true);
                    break;
                case "DisplacementSensor":
                    SetParameterEnabled("OkHigh", true);
                    SetParameterEnabled("OkLow", true);
                    SetParameterEnabled("ACSignalRange", false);
                    break;
                // Tacho displacement keeps only the upper OK limit.
                case "TachoDisplacementSensor":
                    SetParameterEnabled("OkHigh", true);
                    SetParameterEnabled("OkLow", false);
                    SetParameterEnabled("ACSignalRange", false);
                    break;
                // Tacho sensors use no OK limits and no signal range.
                case "TachoSensor":
                    SetParameterEnabled("OkHigh", false);
                    SetParameterEnabled("OkLow", false);
                    SetParameterEnabled("ACSignalRange", false);
                    break;
                case "AC/DCSensor":
                    SetParameterEnabled("OkHigh", true);
                    SetParameterEnabled("OkLow", true);
                    // For AC/DC sensors the signal range also depends on the channel type; without
                    // a ChannelType parameter it stays enabled.
                    CLLookupParameter p = GetLookupParameter("ChannelType");
                    if (p != null)
                    {
                        if (p.LookupId == "Vib.(CCS-ISO-Single)")
                            SetParameterEnabled("ACSignalRange", false);
                        else
                            SetParameterEnabled("ACSignalRange", true);
                    }
                    else
                        SetParameterEnabled("ACSignalRange", true);
                    break;
                // These sensor types share the full OK window without a signal range.
                case "ProcessSensor":
                case "AirGapSensor":
                case "MagneticFlux":
                case "RotorTemp":
                case "RunnerGap":
                    SetParameterEnabled("OkHigh", true);
                    SetParameterEnabled("OkLow", true);
                    SetParameterEnabled("ACSignalRange", false);
                    break;
            }
            ShowCallbackEnded();
            return true;
        }
    }
}
