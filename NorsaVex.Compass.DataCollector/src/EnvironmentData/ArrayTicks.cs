namespace NorsaVex.Compass.EnvironmentData
{
    /// <summary>The times (ticks) of the stored arrays (spectra) of a node in a time range, as GetArrayTimes returns them.</summary>
    public class ArrayTicks
    {
        public double[] Ticks;
    }
}
