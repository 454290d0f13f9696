/*
 * Sets vibration measurement limits from the channel task, then fixes the lower and upper limit
 * lookups; it builds on the Vim base rule for activation and the first run.
 */
using System;

namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
    public class XLVimVibMeasurementDefaultRule : XLVimMeasurementDefaultRules
    {
        public XLVimVibMeasurementDefaultRule()
        {
            ID = "Set Vim Vibration Measurement Defaults";
            Description = "Sets the Vibration measurement defaults depending on the channel type.";
        }
    
        public override bool ExecuteRule(object sender, EventArgs args)
        {
            if (!base.ExecuteRule(sender, args))
                return false;
            // SensorType is also subscribed by the base, but its events are turned away here and
            // return false.
            if (sender != null && sender != (object)this.ChannelTask)
            {
                this.ShowCallbackTerminated("No ChannelTask change, ignored");
                return false;
            }
            // Without a ChannelTask, which the base allows, the default limits are used.
            switch (this.ChannelTask?.LookupId)
            {
                case "Single_Case":
                    this.SetLimitDefaults("M01:Vib:Single_Case");
                    break;
                case "Single_Shaft":
                    this.SetLimitDefaults("M01:Vib:Single_Shaft");
                    break;
                default:
                    this.SetLimitDefaults("M01:Vib:Default");
                    break;
            }
            // These two lookups are written after the limit list, so they hold 10.00 and 1000 for
            // every channel task.
            this.SetLookupParameter("LowerLimit", null, "10.00");
            this.SetLookupParameter("UpperLimit", null, "1000");
            this.ShowCallbackEnded();
            return true;
        }
    }
}
