/*
 * Applies DC measurement limit defaults chosen by the channel task and, for process inputs, by the
 * sensor type, then resets measuring time and offset. It relies on the Vim base rule for
 * activation, subscriptions and the first run.
 */
using System;

namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
    public class XLVimDCMeasurementDefaultRule : XLVimMeasurementDefaultRules
    {
        public XLVimDCMeasurementDefaultRule()
        {
            ID = "Set Vim DC Measurement Defaults";
            Description = "Sets the DC measurement defaults depending on the channel type.";
        }
    
        public override bool ExecuteRule(object sender, EventArgs args)
        {
            if (!base.ExecuteRule(sender, args))
                return false;
            // Changes from either ChannelTask or SensorType are processed, since both feed the
            // selection below; a null sender is a direct or initial call.
            if (sender != null && sender != (object)this.ChannelTask && sender != (object)this.SensorType)
            {
                this.ShowCallbackTerminated("No relevant change, ignored");
                return false;
            }
            // A missing ChannelTask gives a null id, which falls through to M01:DC:Default.
            switch (this.ChannelTask?.LookupId)
            {
                case "AxialPosition":
                    this.SetLimitDefaults("M01:AxialPosition");
                    break;
                case "ProcessInput":
                    // Uses the process input defaults if SensorType was not found on the channel.
                    switch (this.SensorType?.LookupId)
                    {
                        case "AirGapSensor":
                            this.SetLimitDefaults("M01:AirGapSensor");
                            break;
                        case "MagneticFlux":
                            this.SetLimitDefaults("M01:MagneticFlux");
                            break;
                        case "RotorTemp":
                            this.SetLimitDefaults("M01:RotorTemp");
                            break;
                        case "RunnerGap":
                            this.SetLimitDefaults("M01:RunnerGap");
                            break;
                        default:
                            this.SetLimitDefaults("M01:ProcessInput");
                            break;
                    }
                    break;
                default:
                    this.SetLimitDefaults("M01:DC:Default");
                    break;
            }
            // The offset is reset to 0.0 in the unit read from the Unit lookup, while MeasTime
            // gets 1.0 with a null unit; both are written after, and independently of, the chosen
            // limit list.
            string str = this.GetLookupParameter("Unit").Val;
            this.SetParameterPhysical("MeasTime", null, 1.0);
            this.SetParameterPhysical("Offset", str, 0.0);
            this.ShowCallbackEnded();
            return true;
        }
    }
}
