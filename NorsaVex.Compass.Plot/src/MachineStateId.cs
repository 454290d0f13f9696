namespace NorsaVex.Compass.Plot
{
    /// <summary>
    /// Indexes of the machine state names a server gives (MachineState.AsString), as the filtered
    /// orbit menu names its states: stopped, turning (slow roll), run-up, running (steady),
    /// coast-down and otherwise (unknown). The server names only these six, so the two states
    /// beyond them have no name.
    /// </summary>
    public static class MachineStateId
    {
        public const int Stop = 0;
        public const int SlowRollCompensation = 1;
        public const int RunUp = 2;
        public const int Steady = 3;
        public const int StopRunDown = 4;
        public const int UnknownMachineState = 5;
        public const int SlowRollDisturbance = 6;
        public const int StopRunUp = 7;
    }
}
