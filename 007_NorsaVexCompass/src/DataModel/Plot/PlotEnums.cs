namespace NorsaVex.Compass.DataModel.Plot
{
    /// <summary>
    /// Explicit values; do not renumber them.
    /// </summary>
    public enum Spectrumtype
    {
        Auto = 0,
        Envelope = 1,
        Ceptrum = 2,
        CPB = 3,
        RUCDAuto = 4,
        DualTime = 5,
    }

    /// <summary>
    /// Explicit values; do not renumber them.
    /// </summary>
    public enum Xtype
    {
        Time = 0,
        Rpm = 1,
        Frequency = 2,
        Quefrency = 3,
        Order = 4,
        Roder = 5,
        CPB70 = 6,
        CPB23 = 7,
        CPB6 = 8,
        AbsTime = 9,
        Revolutions = 10,
        Scatter = 11,
        Scalar = 12,
        TimeOverlay = 13,
    }
}
