/*
 * Applies adapted limit defaults to a calculated measurement and keeps its Description parameter
 * in step with the measurement subtype. ActivateRule resolves the channel, the channel's
 * SensorType and Unit lookups, and the measurement's own MeasurementSubtype lookup before running
 * the base activation. It then subscribes TriggerRule to all three lookups and runs once. Each run
 * picks a limit list from subtype, sensor type and unit, then rewrites the description text.
 */
using System;

namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
    public class XLcmAdaptedMeasurementDefaultRule : XLMeasurementDefaultRules
    {
        protected CLChannel Channel;
        protected CLLookupParameter SensorType;
        protected CLLookupParameter ChannelUnit;
        protected CLLookupParameter MeasurementSubtype;

        public XLcmAdaptedMeasurementDefaultRule()
        {
            ID = "Set Calculated Measurement Defaults";
            Description = "Sets Defaults in Calculated Measurement (cm)";
        }

        public override void ActivateRule()
        {
            if (_IsActive)
                return;

            // All four lookups are checked before base.ActivateRule is called, so a missing one
            // stops activation without the base ever being activated.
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

            ChannelUnit = GetLookupParameter(Channel, "Unit");
            if (ChannelUnit == null)
            {
                this.ShowActivateTerminated("Parameter 'ChannelUnit' not available in channel");
                _IsActive = false;
                return;
            }

            MeasurementSubtype = GetLookupParameter("MeasurementSubtype");
            if (MeasurementSubtype == null)
            {
                this.ShowActivateTerminated("No Parameter for MeasurementType found");
                _IsActive = false;
                return;
            }

            // Subscriptions are made only after the base has confirmed activation; if the base
            // clears _IsActive, no handler is attached and nothing runs.
            base.ActivateRule();
            if (!_IsActive)
                return;

            // Subtype, sensor type and channel unit changes all re-run the rule.
            MeasurementSubtype.ValueChanged += new EventHandler(this.TriggerRule);
            SensorType.ValueChanged += new EventHandler(this.TriggerRule);
            ChannelUnit.ValueChanged += new EventHandler(this.TriggerRule);
            ExecuteRule(null, EventArgs.Empty);
        }

        public override void DeactivateRule()
        {
            if (!_IsActive)
                return;
            base.DeactivateRule();

            if (MeasurementSubtype != null)
                MeasurementSubtype.ValueChanged -= new EventHandler(this.TriggerRule);
            if (SensorType != null)
                SensorType.ValueChanged -= new EventHandler(this.TriggerRule);
            if (ChannelUnit != null)
                ChannelUnit.ValueChanged -= new EventHandler(this.TriggerRule);
        }

        public override bool ExecuteRule(object sender, EventArgs args)
        {
            // No sender check follows, so the initial call and every subscribed change go through
            // the full selection; the base check is the only way this method returns false.
            if (!base.ExecuteRule(sender, args))
                return false;

            // The seven magnitude subtypes named here share the default branch with any unknown
            // subtype, so only the two phase subtypes get a list independent of sensor and unit.
            switch (MeasurementSubtype.LookupId)
            {
                // The adapted limit defaults that need separate limits,
                // all others use the same
                case "Minimum":
                case "Maximum":
                case "Average":
                case "RotorRoundness":
                case "StatorRoundness":
                case "RotorOffsetMagn":
                case "StatorOffsetMagn":
                default:
                    switch (SensorType.LookupId)
                    {
                        //
                        // These channel types share defaults
                        //
                        case "AirGapSensor":
                        case "MagneticFlux":
                        case "RotorTemp":
                        case "RunnerGap":
                            // The list name combines the sensor and unit ids, so RunnerGap with
                            // unit lookup id X gives cm:RunnerGap:X, and each sensor-unit pair
                            // needs its own list.
                            string defaultListName = string.Format("cm:{0}:{1}", SensorType.LookupId, ChannelUnit.LookupId);
                            SetAdaptedLimitDefaults(defaultListName);
                            break;
                        // Any other sensor type uses Std:ProcessInput whatever the unit.
                        default:
                            SetAdaptedLimitDefaults("Std:ProcessInput");
                            break;
                    }
                    break;

                // 
                // Phase Rules: The adapted limit defaults that need separate limits
                //
                case "RotorOffsetPhase":
                case "StatorOffsetPhase":
                    // Phase values use one list whatever sensor type or unit the channel has.
                    SetAdaptedLimitDefaults("cm:PhaseValues");
                    break;
            }

            //
            // Ensure the Description Field contains updated content
            //

            ShowProgress("Finding Description for MeasType " +
                         MeasurementSubtype.LookupId);

            // This local shadows the rule's own Description property, so the write below targets
            // the parameter named Description, not the rule's text.
            String Description = String.Empty;
            switch (MeasurementSubtype.LookupId)
            {
                case "Minimum": Description = "Minimum"; break;
                case "Maximum": Description = "Maximum"; break;
                case "Average": Description = "Average"; break;
                case "RotorRoundness": Description = "Rotor Roundness"; break;
                case "StatorRoundness": Description = "Stator Roundness"; break;
                case "RotorOffsetMagn": Description = "Rotor Offset Magn."; break;
                case "RotorOffsetPhase": Description = "Rotor Offset Dir."; break;
                case "StatorOffsetMagn": Description = "Stator Offset Magn."; break;
                case "StatorOffsetPhase": Description = "Stator Offset Dir."; break;
            }
            // An unlisted subtype leaves the text empty, and the existing Description parameter
            // value is then kept.
            if (Description.Length > 0)
                GetParameterBase("Description").Val = Description;

            ShowCallbackEnded();
            return true;
        }
    }
}
