/*
 * Uses the Vim base activation and subscriptions but sets no defaults: a null sender or a
 * ChannelTask change only reports the callback as ended, while SensorType events are reported as
 * ignored and return false.
 */
using System;

namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
    public class XLVimZeroSpeedMeasurementDefaultRule : XLVimMeasurementDefaultRules
    {
        public XLVimZeroSpeedMeasurementDefaultRule()
        {
            ID = "Set Vim Zero Speed Measurement Defaults";
            Description = "Sets the Zero Speed measurement defaults depending on the channel type.";
        }
    
        public override bool ExecuteRule(object sender, EventArgs args)
        {
            if (!base.ExecuteRule(sender, args))
                return false;
            if (sender != null && sender != (object)this.ChannelTask)
            {
                this.ShowCallbackTerminated("No ChannelTask change, ignored");
                return false;
            }
            this.ShowCallbackEnded();
            return true;
        }
    }
}
