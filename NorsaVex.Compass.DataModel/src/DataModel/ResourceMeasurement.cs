using System;

namespace NorsaVex.Compass.DataModel
{
    public enum ResourceMeasurement
    {
        Alert,
        Danger,
        OK,
        /// <summary>
        /// Used to decide that a traffic light should be red even when the tt conditions are in the
        /// alert position.
        /// </summary>
        Latching, // This is not directly used by the formulas but in deciding that a trafficlight should be red, even if the tt conditions are in the alert position
        TO,
        TM,
        /// <summary>
        /// Values after TM name device information rather than alarm levels.
        /// </summary>
        SerialNumber,
        ApplicationId,
        SetupVersion,
        MachineState,
        // Names the current code uses: the same items under their newer names, and the further
        // items of a module, which have no suffix of their own.
        ApplicationID = ApplicationId, ApplID = ApplicationId, SerNum = SerialNumber, Setup = SetupVersion,
        Temperature = MachineState + 1, Run_Idle, Trigger_Speed, Trigger_Limit, Channel_Speed, RelativePhase,
        Chart, Spectrum, Status, Trend, TimeDomain, TimeView
    }
}
