/*
 * Machine states with display texts; MinAdapted and MaxAdapted share values with the states at the
 * ends of range 0 to 5.
 */
namespace NorsaVex.CMM.MachineStateDetector {
    using NorsaVex.CMM.Common;

    public enum EMachineState {
        MinAdapted = 0,
        [EnumText("Stopped")]
        Stopped = 0,
        [EnumText("Turning")]
        Turning = 1,
        [EnumText("Run_Up")]
        RunUp = 2,
        [EnumText("Running")]
        Running = 3,
        [EnumText("Coast_Down")]
        CoastDown = 4,
        [EnumText("Otherwise")]
        Otherwise = 5,
        /// <summary>
        /// Equals Otherwise, so range checks must include both bounds.
        /// </summary>
        MaxAdapted = 5,
        [EnumText("Invalid")]
        Invalid = 7,
        [EnumText("Primary")]
        Primary = 8
    }
}
