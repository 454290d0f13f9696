/*
 * Fills in limit defaults for a process or air-gap measurement whenever the channel's SensorType
 * lookup changes. ActivateRule runs the base activation first. It then resolves the owning
 * measurement's channel and that channel's SensorType, and subscribes TriggerRule to SensorType.
 * If either lookup fails, the rule stays inactive. ExecuteRule maps the four named sensor types to
 * shared Std lists; for any other type it picks an A05 list from the owner's node name. Nothing
 * runs at activation, so defaults are applied only after a sensor type change or a direct call.
 */
using System;

namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
    public class XLA05ProcessMeasurementDefaultRule : XLMeasurementDefaultRules
    {
        protected CLChannel Channel;
        protected CLLookupParameter SensorType;

        public XLA05ProcessMeasurementDefaultRule()
        {
            ID = "A05 Process Measurement Defaults";
            Description = "Sets Defaults in Process/AirGap Measurements in SM-610-A05/2 DC";
        }

        public override void ActivateRule()
        {
            if (_IsActive)
                return;
            base.ActivateRule();
            if (!_IsActive)
                return;

            // The owner must be a CLMeasurement with a channel; any other owner yields null here
            // and aborts activation.
            Channel = (_Owner as CLMeasurement)?.Channel;
            if (Channel == null)
            {
                this.ShowActivateTerminated("Can't reach my own channel");
                _IsActive = false;
                return;
            }

            SensorType = GetLookupParameter(Channel, "SensorType");
            if (SensorType == null)
            {
                this.ShowActivateTerminated("Parameter 'SensorType' not available in channel");
                _IsActive = false;
                return;
            }

            SensorType.ValueChanged += new EventHandler(this.TriggerRule);
        }

        public override void DeactivateRule()
        {
            if (!_IsActive)
                return;
            base.DeactivateRule();

            if (SensorType != null)
                SensorType.ValueChanged -= new EventHandler(this.TriggerRule);
        }

        public override bool ExecuteRule(object sender, EventArgs args)
        {
            if (!base.ExecuteRule(sender, args))
                return false;
            // A null sender counts as a direct call and is processed; a sender other than
            // SensorType returns false without touching any limits.
            if (sender != null && sender != (object)this.SensorType)
            {
                this.ShowCallbackTerminated("No relevant change, ignored");
                return false;
            }
            switch (this.SensorType.LookupId)
            {
                case "AirGapSensor":
                    this.SetLimitDefaults("Std:AirGapSensor");
                    break;
                case "MagneticFlux":
                    this.SetLimitDefaults("Std:MagneticFlux");
                    break;
                case "RotorTemp":
                    this.SetLimitDefaults("Std:RotorTemp");
                    break;
                case "RunnerGap":
                    this.SetLimitDefaults("Std:RunnerGap");
                    break;
                // For unmatched sensor types the node name decides: '1 DC' and '2 DC' each get
                // their own list, so node '2 DC' selects A05:ProcessInput:2DC. Any other node name
                // sets nothing, yet the callback is still reported as ended and true is returned.
                default:
                    if (this._Owner.NodeName == "1 DC")
                    {
                        this.SetLimitDefaults("A05:ProcessInput:1DC");
                        break;
                    }
                    else if (this._Owner.NodeName == "2 DC")
                    {
                        this.SetLimitDefaults("A05:ProcessInput:2DC");
                        break;
                    }
                    break;
            }
            this.ShowCallbackEnded();
            return true;
        }
    }
}
