/*
 * Loads one fixed gap default list on activation and whenever the channel's ChannelTask changes.
 * SensorType changes, which the base also subscribes to, are filtered out before any defaults are
 * written.
 */
using System;

namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
    /// <summary>
    /// Gap limits use one list for every channel task.
    /// </summary>
    public class XLVimGapMeasurementDefaultRule : XLVimMeasurementDefaultRules
    {
        public XLVimGapMeasurementDefaultRule()
        {
            ID = "Set Vim Gap Measurement Defaults";
            Description = "Sets the Gap Value measurement defaults depending on the channel type.";
        }
    
        public override bool ExecuteRule(object sender, EventArgs args)
        {
            if (!base.ExecuteRule(sender, args))
                return false;
            // SensorType changes are ignored.
            if (sender != null && sender != (object)ChannelTask)
            {
                this.ShowCallbackTerminated("No ChannelTask change, ignored");
                return false;
            }
            // The list name is fixed, so every accepted trigger reloads the same defaults,
            // whatever the task is.
            this.SetLimitDefaults("M01:Gap:Default");
            this.ShowCallbackEnded();
            return true;
        }
    }
}
