/*
 * Applies limit defaults to a fixed process measurement each time its channel's SensorType lookup
 * changes. Activation runs the base first, then requires the owner to be a CLMeasurement whose
 * channel carries a SensorType lookup, and subscribes TriggerRule to that lookup. A failed lookup
 * reports the reason and leaves the rule inactive. Nothing runs at activation, so defaults appear
 * only after a sensor type change or a direct call.
 */
using System;

namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
    public class XLStdProcessMeasurementDefaultRule : XLMeasurementDefaultRules
    {
        protected CLChannel Channel;
        protected CLLookupParameter SensorType;

        public XLStdProcessMeasurementDefaultRule()
        {
            ID = "Standard Process Measurement Defaults";
            Description = "Sets Defaults in fixed Process Measurements (also in SM-610-A01..A03, A05/1 DC)";
        }

        public override void ActivateRule()
        {
            if (_IsActive)
                return;
            base.ActivateRule();
            if (!_IsActive)
                return;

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
            // A null sender stands for a direct call and is processed; events from any other
            // source are reported as ignored and return false.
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
                // Every sensor type besides the four named ones, including an empty lookup id,
                // falls back to Std:ProcessInput, so a limit list is always applied once the
                // sender check passes.
                default:
                    this.SetLimitDefaults("Std:ProcessInput");
                    break;
            }
            this.ShowCallbackEnded();
            return true;
        }
    }
}
