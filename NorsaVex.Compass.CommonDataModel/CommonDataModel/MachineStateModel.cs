namespace NorsaVex.Compass.CommonDataModel.Model
{
    /// <summary>The classic machine states, numbered as the server's machine-state names are listed.</summary>
    public static class MachineState
    {
        public enum states
        {
            STOPPED = 0,
            SHUTTING_DOWN = 1,
            STARTING_UP = 2,
            RUNNING = 3,
            COASTING_DOWN = 4,
            UNKNOWN = 5
        }
    }
}
