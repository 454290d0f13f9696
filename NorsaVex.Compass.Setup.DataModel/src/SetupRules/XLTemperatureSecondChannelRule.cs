/*
 * Keeps the ReferenceMeasurement selection of a temperature measurement in step with the parameter
 * of the same name on its channel. Activation requires the ReferenceMeasurement parameter found
 * without a channel argument. It looks up the channel-side parameter on the owner's owner when
 * that is a CLChannel, runs one sync, then subscribes TriggerRule to both parameters. ExecuteRule
 * copies the reference from whichever side changed to the other.
 */
using System;

namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
    public class XLTemperatureSecondChannelRule : XLBusinessRule
    {
        private CLIndexReferenceParameter ChannelParam;
        private CLIndexReferenceParameter MeasurementParam;

        public XLTemperatureSecondChannelRule()
        {
            ID = "Sync Second Channel Settings";
            Description = "Synchronizes Second Channel Selection in Temperature Channel and Measurement.";
        }

        public override void ActivateRule()
        {
            if (_IsActive)
                return;

            base.ActivateRule();
            if (!_IsActive)
                return;

            MeasurementParam = this.GetParameterBase("ReferenceMeasurement") as CLIndexReferenceParameter;
            if (MeasurementParam == null)
            {
                _IsActive = false;
                return;
            }

            var thisChannel = _Owner.Owner as CLChannel;
            if (thisChannel != null)
                ChannelParam = this.GetParameterBase(thisChannel, "ReferenceMeasurement") as CLIndexReferenceParameter;
            // The initial sync runs before the handlers are attached, so nothing it writes is
            // routed back through TriggerRule; with a null sender the channel side wins.
            ExecuteRule(null, EventArgs.Empty);

            MeasurementParam.ValueChanged += new EventHandler(this.TriggerRule);
            if (ChannelParam != null)
                ChannelParam.ValueChanged += new EventHandler(this.TriggerRule);
        }

        public override void DeactivateRule()
        {
            if (!_IsActive)
                return;

            if (MeasurementParam != null)
                MeasurementParam.ValueChanged -= new EventHandler(this.TriggerRule);
            if (ChannelParam != null)
                ChannelParam.ValueChanged -= new EventHandler(this.TriggerRule);

            base.DeactivateRule();
        }

        public override bool ExecuteRule(object sender, EventArgs args)
        {
            if (!base.ExecuteRule(sender, args))
                return false;

            // Without a channel parameter the measurement's reference is cleared; a sender that is
            // neither parameter changes nothing yet still returns true.
            if (ChannelParam == null)
                MeasurementParam.Reference = null;
            else if (sender == null || sender == ChannelParam)
                MeasurementParam.Reference = ChannelParam.Reference;
            else if (sender == MeasurementParam)
                ChannelParam.Reference = MeasurementParam.Reference;

            return true;
        }
    }
}
