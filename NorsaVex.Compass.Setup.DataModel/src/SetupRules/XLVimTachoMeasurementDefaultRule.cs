/*
 * Resets a tacho measurement to fixed settings on activation and on every ChannelTask change. The
 * default list is loaded first, then the multiplier, divider, timing, trigger and limit values are
 * written over it. SensorType changes are filtered out.
 */
using System;

namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
    /// <summary>
    /// Every ChannelTask change resets the tacho settings to fixed values.
    /// </summary>
    public class XLVimTachoMeasurementDefaultRule : XLVimMeasurementDefaultRules
    {
        public XLVimTachoMeasurementDefaultRule()
        {
            ID = "Set Vim Tachometer Measurement Defaults";
            Description = "Sets the tacho measurement defaults depending on the channel type.";
        }
    
        public override bool ExecuteRule(object sender, EventArgs args)
        {
            if (!base.ExecuteRule(sender, args))
                return false;
            // A null sender is the direct run from activation. SensorType changes, which the base
            // also subscribes to, stop here and return false.
            if (sender != null && sender != (object)this.ChannelTask)
            {
                this.ShowCallbackTerminated("No ChannelTask change, ignored");
                return false;
            }
            // The unit is read after the default list, so both limit values below are written in
            // that unit.
            this.SetLimitDefaults("M01:Tacho:Default");
            string str = this.GetLookupParameter("Unit").Val;
            (this.GetParameterBase("Multiplier") as CLIntegerParameter).I = 1;
            (this.GetParameterBase("Divider") as CLIntegerParameter).I = 1;
            // These doubles are written without a unit, unlike the two limit values at the end.
            this.SetParameterDouble("MeasTime", 0.5);
            this.SetParameterDouble("TimeOut", 1.0);
            // Trigger mode, level, hysteresis and slope are fixed and do not depend on the channel
            // task.
            this.SetLookupParameter("TachoTriggerMode", null, "Auto");
            this.SetParameterDouble("TachoLevel", -15.0);
            this.SetParameterDouble("TachoHysteresis", 1.5);
            this.SetLookupParameter("TachoSignalSlope", null, "Falling");
            this.SetParameterPhysical("AL_LimitValue", str, 100.0);
            this.SetParameterPhysical("DL_LimitValue", str, 30.0);
            this.ShowCallbackEnded();
            return true;
        }
    }
}
