/*
 * Base for the Vim measurement default rules. After the shared activation it finds the channel's
 * ChannelTask and SensorType lookups, subscribes TriggerRule to each one that exists, and makes
 * one initial ExecuteRule call that subclasses override to pick their defaults.
 */
using System;

namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
    public class XLVimMeasurementDefaultRules : XLMeasurementDefaultRules
    {
        protected CLLookupParameter ChannelTask;
        protected CLLookupParameter SensorType;

        public XLVimMeasurementDefaultRules()
        {
            ID = "Measurement Defaults for Vim Measurements (This is a basic rule)";
            Description = "Sets Defaults in Measurements in VI-6080 devices";
        }

        public override void ActivateRule()
        {
            if (_IsActive)
                return;

            // Call the base class ActivateRule()
            base.ActivateRule();
            if (!this._IsActive)
                return;

            // The owner must be a CLMeasurement here; both lookups below are optional, and a
            // missing one is simply not subscribed.
            CLChannel channel = (this._Owner as CLMeasurement).Channel;

            this.ChannelTask = this.GetLookupParameter(channel, "ChannelTask");
            if (this.ChannelTask != null)
                this.ChannelTask.ValueChanged += new EventHandler(this.TriggerRule);

            this.SensorType = this.GetParameterBase(channel, "SensorType") as CLLookupParameter;
            if (this.SensorType != null)
                this.SensorType.ValueChanged += new EventHandler(this.TriggerRule);

            // This virtual call reaches the subclass override with a null sender, which each of
            // them treats as a run to process.
            this.ExecuteRule(null, EventArgs.Empty);
        }

        public override void DeactivateRule()
        {
            if (!this._IsActive)
                return;
            if (this.SensorType != null)
                this.SensorType.ValueChanged -= new EventHandler(this.TriggerRule);

            if (this.ChannelTask != null)
                this.ChannelTask.ValueChanged -= new EventHandler(this.TriggerRule);
            base.DeactivateRule();
        }
    }
}
